using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Xml;

namespace QuaraNo.Common.WebDav
{
    /// <summary>
    /// WebDAV client for one Nextcloud account. Every URL is built by MergeUriUserAndPath from
    /// BaseUri, AccountUsername and a relative path. The synchronous methods block on the async
    /// HTTP calls.
    /// </summary>
    public class NextcloudWebdavClient : IRemoteFileService
    {
        public readonly ILogger Logger;

        public readonly INextcloudWebdavSettings Settings;

        protected readonly HttpClient _client;

        public NextcloudWebdavClient(
            ILogger<NextcloudWebdavClient> logger,
            INextcloudWebdavSettings settings)
        {
            Logger = logger;
            Settings = settings;
            _client = new HttpClient();
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Check the existance of a remote directory path
        /// 
        /// For more information:
        /// https://docs.nextcloud.com/server/latest/developer_manual/client_apis/WebDAV/basic.html#receiving-collection-contents
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected virtual bool DirectoryExists(string path)
        {
            Logger?.LogInformation($"Validate existance of {path}");

            // Calculate full url
            var uri = MergeUriUserAndPath(path);

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("PROPFIND"), uri);
            AppendAuthentication(requestMessage);

            // Any failure counts as "does not exist", including a non-success status and XML that
            // cannot be parsed.
            try
            {
                // Receive a response
                var response = GetResponse(requestMessage);

                // Deserialize response
                var deserializeResponse = new XmlHelper().Deserialize<MultiStatus>(response);

                // Validate response
                return deserializeResponse.response.Count > 0;
            }
            catch
            {
                Logger?.LogWarning($"Directory {path} doesnt seem to exist");
                return false;
            }
        }

        /// <summary>
        /// Test if the connection with the user and the extra data is correct
        /// </summary>
        /// <returns></returns>
        public virtual bool Test()
        {
            // Calculate full url
            var uri = MergeUriUserAndPath(null);

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("PROPFIND"), uri);
            AppendAuthentication(requestMessage);

            // Succeeds only if the account root answers PROPFIND with a body that deserializes.
            // Errors are logged and reported as false.
            try
            {
                // Receive a response
                var response = GetResponse(requestMessage);

                // Deserialize response
                new XmlHelper().Deserialize<MultiStatus>(response);

                // Validate
                return !string.IsNullOrEmpty(response);
            }
            catch (Exception ex)
            {
                Logger?.LogError("Test failed with message {ExMessage}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Validate the path, and if a part is missing then create a folder at this location.
        /// </summary>
        /// <param name="path"></param>
        public virtual bool ValidateExistenceDirectory(string path)
        {
            var pathString = new StringBuilder();

            // A null or empty path is rejected, so the account root itself is never created here.
            if (string.IsNullOrEmpty(path))
                throw new Exception("Invalid path");

            var pathList = SplitPath(path)
                .ToList();

            // Walks the path one segment at a time. For example, "a/b/c" checks "a", then "a/b",
            // then "a/b/c", and creates each missing level with MKCOL. The order matters because a
            // parent must exist before its child can be created.
            while (true)
            {
                var pathPart = pathList.PopFirstOrDefault();
                if (pathPart == null)
                {
                    break;
                }

                if (pathString.Length > 0)
                    pathString.Append("/");
                pathString.Append(pathPart);

                if (!DirectoryExists(pathString.ToString()))
                {
                    var uri = MergeUriUserAndPath(pathString.ToString());

                    var requestMessage = new HttpRequestMessage(new HttpMethod("MKCOL"), uri);
                    AppendAuthentication(requestMessage);
                    
                    // A failed MKCOL throws from GetResponse, which stops the walk before any
                    // deeper level is attempted.
                    GetResponse(requestMessage);
                }
            }
            // Reached only when no exception escaped; failures never return false.
            return true;
        }

        protected virtual string[] SplitPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            // Strips one leading and one trailing slash so Split yields no empty edge segments:
            // "/a/b/" gives ["a","b"]. A lone "/" gives one empty segment, which maps to the
            // account root.
            var hasPrefix = path.StartsWith("/");
            var hasSuffix = path.Length > 1 && path.EndsWith("/");

            return path.Substring(
                hasPrefix ? 1 : 0,
                path.Length - (hasPrefix ? 1 : 0) - (hasSuffix ? 1 : 0)
            ).Split('/');
        }

        public virtual bool AddFile(string path, Stream stream, string filename)
        {
            return AddFileAsync(path, stream, filename).GetAwaiter().GetResult();
        }

        public virtual async Task<bool> AddFileAsync(string path, Stream stream, string filename)
        {
            // MergeUriUserAndPath always ends in '/', so the filename is appended directly. For
            // example, path "docs" and filename "a.txt" give ".../bob/docs/a.txt". A filename
            // starting with '/' would produce a double slash.
            var uri = MergeUriUserAndPath(path) + filename;
            
            var requestMessage = new HttpRequestMessage(new HttpMethod("PUT"), uri);
            AppendAuthentication(requestMessage);
            // The stream is uploaded from its current position.
            requestMessage.Content = new StreamContent(stream);

            var response = await _client.SendAsync(requestMessage);
            
            // A non-success status throws HttpRequestException instead of returning false.
            response.EnsureSuccessStatusCode();
            
            return true;
        }

        public virtual string MergeUriUserAndPath(string path)
        {
            var stringBuilder = new StringBuilder();

            // BaseUri must be without trailing slash, but when concatenate
            // with accountUsername and path then make sure no duplicate 
            // slashes in baseuri.
            stringBuilder.Append(Settings.BaseUri);
            // For example, BaseUri ".../files/", user "bob" and path "a/b" give
            // ".../files/bob/a/b/".
            if (!Settings.BaseUri.EndsWith('/'))
                stringBuilder.Append("/");

            stringBuilder.Append(Settings.AccountUsername);

            if (!string.IsNullOrEmpty(path))
            {
                if (!path.StartsWith('/'))
                    stringBuilder.Append("/");

                stringBuilder.Append(path);
            }

            // The result always ends with '/'. Callers that append a filename rely on this, and
            // FileExists strips it again.
            if (stringBuilder[stringBuilder.Length - 1] != '/')
                stringBuilder.Append("/");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Get a remote file list
        /// For more information:
        /// https://docs.nextcloud.com/server/latest/developer_manual/client_apis/WebDAV/basic.html#listing-files-in-a-directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual List<RemoteFileNode> ListDirectory(string path)
        {
            // Calculate full uri
            var uri = MergeUriUserAndPath(path);

            Logger?.LogInformation($"Attempt to call {uri}");

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("PROPFIND"), uri);
            AppendAuthentication(requestMessage);

            // Receive a response
            var response = GetResponse(requestMessage);

            // Deserialize response
            var deserializeResponse = new XmlHelper().Deserialize<MultiStatus>(response);
            // PROPFIND on a collection returns the collection itself along with its children. The
            // entry whose decoded href ends the request URI is dropped, as are entries without an
            // absolute href. Path is the full decoded server path, not a path relative to the
            // account.
            return deserializeResponse
                .response
                .Select(node => {
                    if (node.href?.StartsWith('/') == true)
                    {
                        // The href is percent-encoded. It is decoded before comparing it with the
                        // request URI and before taking the name from its last non-empty segment.
                        var href = HttpUtility.UrlDecode(node.href);
                        if (href != null && !uri.EndsWith(href))
                        {
                            var hrefParts = href
                                .Split('/')
                                .Where(s => s.Length > 0)
                                .ToList();
                            return new RemoteFileNode
                            {
                                Name = hrefParts.Last(),
                                Path = href,
                                IsFolder = !string.IsNullOrEmpty(node.propstat.prop?.resourcetype?.collection) || href.EndsWith('/'),
                                ModifiedOn = node.propstat.prop?.getlastmodified
                            };
                        }
                    }
                    return null;
                })
                .Where(node => node != null)
                .ToList();
        }

        /// <summary>
        /// Sends the request message and returns the response body content.
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        protected virtual string GetResponse(HttpRequestMessage requestMessage)
        {
            // Blocks on the send. A non-success status throws HttpRequestException, and the
            // callers that wrap this in try/catch turn that into false.
            var response = _client
                .SendAsync(requestMessage)
                .Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Sends the request message and copy the response body to the 
        /// output stream.
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <param name="stream"></param>
        protected virtual async Task GetResponseAsync(HttpRequestMessage requestMessage, Stream stream)
        {
            using (var response = await _client.SendAsync(requestMessage))
            {
                response.EnsureSuccessStatusCode();
            
                // The body is copied before the response is disposed. The caller keeps ownership
                // of the target stream.
                var sourceStream = response.Content.ReadAsStreamAsync().Result;
                sourceStream.CopyTo(stream);
            }
        }

        /// <summary>
        /// Options:
        /// 
        ///     * Use the username and password, but not optimal for this kind
        ///     * of connection.
        ///     * Use the mail address as username and the app password. 
        ///     * Generate that password at your Nextcloud instance. Much better
        ///     * option.
        /// 
        /// </summary>
        /// <param name="requestMessage"></param>
        protected virtual void AppendAuthentication(HttpRequestMessage requestMessage)
        {
            var password = Settings.AccountAppPassword;
            if (!string.IsNullOrEmpty(password))
            {
                // Only the app password is sent, as a Bearer token; no username goes into the
                // header.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer", 
                    password
                );
            }
        }

        public virtual bool DownloadFile(string path, Stream stream, string filename)
        {
            // Calculate full uri
            var uri = MergeUriUserAndPath(path) + filename;
            

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("GET"), uri);
            AppendAuthentication(requestMessage);

            // Blocks until the body has been copied. Failures surface as an AggregateException
            // from Wait, never as a false result.
            GetResponseAsync(requestMessage, stream).Wait();
            return true;
        }

        /// <summary>
        /// https://docs.nextcloud.com/server/latest/developer_manual/client_apis/WebDAV/basic.html#checking-if-a-file-has-been-changed-by-another-client
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual bool FileExists(string filePath)
        {
            string uri = MergeUriUserAndPath(filePath);
            // Drops the trailing slash so the file's own URL is queried rather than a collection
            // URL. Any error, including a 404, returns false.
            uri = uri.Substring(0, uri.Length - 1);

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("PROPFIND"), uri);
            AppendAuthentication(requestMessage);

            try
            {
                // Receive a response
                var response = GetResponse(requestMessage);

                // Deserialize response
                var deserializeResponse = new XmlHelper().Deserialize<MultiStatus>(response);

                return deserializeResponse.response.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// https://docs.nextcloud.com/server/latest/developer_manual/client_apis/WebDAV/basic.html#deleting-a-directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool Delete(string path)
        {
            // Calculate full uri
            var uri = MergeUriUserAndPath(path);

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("DELETE"), uri);
            AppendAuthentication(requestMessage);

            // Without a filename the URL ends in '/' and addresses the folder. A WebDAV DELETE on
            // a collection also removes everything inside it.
            var response = _client
                .SendAsync(requestMessage)
                .Result;

            response.EnsureSuccessStatusCode();

            return true;
        }

        /// <summary>
        /// https://docs.nextcloud.com/server/latest/developer_manual/client_apis/WebDAV/basic.html#deleting-a-directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool Delete(string path, string filename)
        {
            // Calculate full uri
            var uri = MergeUriUserAndPath(path) + filename;

            // Create request message and append authentication
            var requestMessage = new HttpRequestMessage(new HttpMethod("DELETE"), uri);
            AppendAuthentication(requestMessage);

            // A non-success status throws instead of returning false.
            var response = _client
                .SendAsync(requestMessage)
                .Result;

            response.EnsureSuccessStatusCode();

            return true;
        }
    }
}
