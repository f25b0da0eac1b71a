/*
 * Contract for remote file storage operations addressed by slash-separated paths under an account
 * root; implementations are disposable and answer each call synchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuaraNo.Common.WebDav
{
    public interface IRemoteFileService : IDisposable
    {
        /// <summary>
        /// The WebDAV client creates each missing path segment in turn, from the top down.
        /// </summary>
        bool ValidateExistenceDirectory(string path);

        bool AddFile(string path, Stream stream, string filename);

        List<RemoteFileNode> ListDirectory(string path);

        bool DownloadFile(string path, Stream stream, string filename);

        bool FileExists(string filepath);

        bool Delete(string path);

        bool Delete(string path, string filename);
    }
}
