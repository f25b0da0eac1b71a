/*
 * Runs PHP's built-in web server with server.php on a free loopback port, passing the data folder,
 * user and password through environment variables, and waits until the port accepts connections.
 * CreateClient builds clients aimed at it, and Dispose kills the process and removes the data
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;

namespace QuaraNo.Common.WebDav.Tests
{
    /// <summary>
    /// Starts the Nextcloud stand-in (stubs/nextcloud/server.php) on a free port of 127.0.0.1
    /// over a temporary data folder, and stops it at the end.
    /// </summary>
    public class NextcloudFixture : IDisposable
    {
        public const string User = "alice";

        public const string Password = "app-password";

        /// <summary>
        /// A random folder under the temp path; the tests' files go into its User subfolder.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private readonly Process _server;

        public string BaseUri { get; }

        /// <summary>
        /// The folder of the user's files on the stand-in.
        /// </summary>
        public string UserFolder => Path.Combine(_dataFolder, User);

        public NextcloudFixture()
        {
            // Port 0 lets the system pick a free port; the listener is stopped right away so PHP
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The client appends the username and path to this base.
            BaseUri = $"http://127.0.0.1:{port}/remote.php/dav/files/";
            // -S starts the built-in server with server.php as the router; server.php must sit in
            // the test output folder.
            var startInfo = new ProcessStartInfo("php", $"-q -S 127.0.0.1:{port} server.php")
            {
                WorkingDirectory = AppContext.BaseDirectory
            };
            startInfo.Environment["NEXTCLOUD_DATA"] = _dataFolder;
            startInfo.Environment["NEXTCLOUD_USER"] = User;
            startInfo.Environment["NEXTCLOUD_APP_PASSWORD"] = Password;
            _server = Process.Start(startInfo);

            // Attempts 0 to 99 swallow the SocketException and wait 100 ms; at attempt 100 the
            // filter is false and the exception escapes, so construction fails after about ten
            // seconds.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    // A successful connect means the server listens; the probe connection is
                    // closed at once.
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The default password matches the server's; any other gives a client that fails
        /// authentication.
        /// </summary>
        public NextcloudWebdavClient CreateClient(string password = Password)
        {
            var settings = new TestSettings { BaseUri = BaseUri, AccountUsername = User, AccountAppPassword = password };
            return new NextcloudWebdavClient(NullLogger<NextcloudWebdavClient>.Instance, settings);
        }

        public void Dispose()
        {
            // Waiting for exit lets the process release the folder before the recursive delete.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_dataFolder, true);
        }
    }
}
