/*
 * Runs one round trip against a Nextcloud WebDAV server: it checks the connection, makes sure the
 * remote folder exists, uploads a local file into it, lists the folder, checks that the file is
 * there, downloads it into memory and prints it, then deletes it. The settings read the
 * environment variables anew on each property access. The order matters: the listing, existence
 * check, download and delete all rely on the upload that comes before them.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

namespace QuaraNo.Common.WebDav.Example
{
    /// <summary>
    /// Settings from the environment variables NEXTCLOUD_BASE_URI, NEXTCLOUD_USER and NEXTCLOUD_APP_PASSWORD.
    /// </summary>
    public class EnvironmentSettings : INextcloudWebdavSettings
    {
        /// <summary>
        /// An unset variable gives null here rather than an exception.
        /// </summary>
        public string BaseUri => Environment.GetEnvironmentVariable("NEXTCLOUD_BASE_URI");

        public string AccountUsername => Environment.GetEnvironmentVariable("NEXTCLOUD_USER");

        public string AccountAppPassword => Environment.GetEnvironmentVariable("NEXTCLOUD_APP_PASSWORD");
    }

    public static class Program
    {
        /// <summary>
        /// Uploads a local file into a remote folder, lists the folder, downloads the file and deletes it again.
        /// </summary>
        /// <param name="args">The remote folder and the local file.</param>
        /// <returns></returns>
        public static int Main(string[] args)
        {
            // The first argument is the remote folder and the second is the local path; with fewer
            // than two arguments the indexing throws IndexOutOfRangeException.
            var folder = args[0];
            // Only the name part is used remotely, so "/tmp/notes.txt" is stored as "notes.txt".
            var filename = Path.GetFileName(args[1]);

            using (var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole()))
            using (var client = new NextcloudWebdavClient(loggerFactory.CreateLogger<NextcloudWebdavClient>(), new EnvironmentSettings()))
            {
                // Checking first turns bad settings into exit code 1 with a message, instead of a
                // failure partway through.
                if (!client.Test())
                {
                    Console.WriteLine("The connection to the Nextcloud server failed: check NEXTCLOUD_BASE_URI, NEXTCLOUD_USER and NEXTCLOUD_APP_PASSWORD.");
                    return 1;
                }

                client.ValidateExistenceDirectory(folder);
                using (var stream = File.OpenRead(args[1]))
                    client.AddFile(folder, stream, filename);

                foreach (var node in client.ListDirectory(folder))
                    Console.WriteLine($"{node.Name}\tfolder: {node.IsFolder}\tmodified: {node.ModifiedOn}");

                // FileExists takes one joined path, while AddFile, DownloadFile and Delete take
                // the folder and name separately.
                Console.WriteLine($"{filename} exists: {client.FileExists(folder + "/" + filename)}");

                var content = new MemoryStream();
                client.DownloadFile(folder, content, filename);
                Console.WriteLine(Encoding.UTF8.GetString(content.ToArray()));

                // Only the file is removed; the folder made by ValidateExistenceDirectory stays.
                client.Delete(folder, filename);
            }
            return 0;
        }
    }
}
