/*
 * Each test prepares files or folders straight on disk in the server's data folder, calls one
 * client method, and checks the result on disk or in the returned values. The server is shared by
 * every test in the class, so each test works in its own subfolder; xUnit makes a new class
 * instance per test, giving each test a fresh client.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace QuaraNo.Common.WebDav.Tests
{
    /// <summary>
    /// One test a job, through a real NextcloudWebdavClient against the Nextcloud stand-in.
    /// </summary>
    public class NextcloudWebdavClientTests : IClassFixture<NextcloudFixture>
    {
        private readonly NextcloudFixture _nextcloud;

        private readonly NextcloudWebdavClient _client;

        public NextcloudWebdavClientTests(NextcloudFixture nextcloud)
        {
            _nextcloud = nextcloud;
            _client = nextcloud.CreateClient();
        }

        /// <summary>
        /// Maps a path relative to the user's remote root onto the local disk.
        /// </summary>
        private string Local(string path)
        {
            return Path.Combine(_nextcloud.UserFolder, path);
        }

        [Fact]
        public void TestAnswersTrueOnlyWithTheRightPassword()
        {
            Assert.True(_client.Test());
            // A second client with the wrong password must fail the same check.
            Assert.False(_nextcloud.CreateClient("wrong").Test());
        }

        [Fact]
        public void ValidateExistenceDirectoryCreatesEachMissingLevel()
        {
            // Only "tree/a" exists beforehand, so the client must create both "b" and "c".
            Directory.CreateDirectory(Local("tree/a"));

            Assert.True(_client.ValidateExistenceDirectory("tree/a/b/c"));

            Assert.True(Directory.Exists(Local("tree/a/b/c")));
            // An empty path throws a plain Exception with the message "Invalid path".
            Assert.Equal("Invalid path", Assert.Throws<Exception>(() => _client.ValidateExistenceDirectory("")).Message);
        }

        [Fact]
        public void AddFilePutsTheStreamAtPathAndFilename()
        {
            Directory.CreateDirectory(Local("upload"));

            // A name with a space must arrive on disk unchanged.
            Assert.True(_client.AddFile("upload", new MemoryStream(Encoding.UTF8.GetBytes("hello")), "my file.txt"));

            Assert.Equal("hello", File.ReadAllText(Local("upload/my file.txt")));
        }

        [Fact]
        public void DownloadFileWritesTheRemoteBytesIntoTheStream()
        {
            Directory.CreateDirectory(Local("download"));
            File.WriteAllText(Local("download/file.txt"), "content");
            var stream = new MemoryStream();

            Assert.True(_client.DownloadFile("download", stream, "file.txt"));

            Assert.Equal("content", Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void ListDirectoryGivesTheChildrenButNotTheFolderItself()
        {
            // Whole seconds in UTC, so the value can survive the trip as text and compare equal to
            // ModifiedOn.
            var modifiedOn = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Directory.CreateDirectory(Local("list/sub folder"));
            File.WriteAllText(Local("list/a file.txt"), "a");
            File.SetLastWriteTimeUtc(Local("list/a file.txt"), modifiedOn);
            Directory.SetLastWriteTimeUtc(Local("list/sub folder"), modifiedOn);

            // Sorting by name avoids relying on the server's order; "a file.txt" comes before "sub
            // folder".
            var nodes = _client.ListDirectory("list").OrderBy(node => node.Name).ToList();

            // Two entries show that the listed folder itself is not among the results.
            Assert.Equal(2, nodes.Count);
            Assert.Equal("a file.txt", nodes[0].Name);
            // Path is server-absolute, includes the user, and keeps the space unescaped.
            Assert.Equal("/remote.php/dav/files/alice/list/a file.txt", nodes[0].Path);
            Assert.False(nodes[0].IsFolder);
            Assert.Equal(modifiedOn, nodes[0].ModifiedOn);
            Assert.Equal("sub folder", nodes[1].Name);
            Assert.True(nodes[1].IsFolder);
            Assert.Equal(modifiedOn, nodes[1].ModifiedOn);
        }

        [Fact]
        public void FileExistsAnswersWhetherTheFileIsThere()
        {
            Directory.CreateDirectory(Local("exists"));
            File.WriteAllText(Local("exists/file.txt"), "x");

            Assert.True(_client.FileExists("exists/file.txt"));
            // A missing file gives false rather than an exception.
            Assert.False(_client.FileExists("exists/missing.txt"));
        }

        [Fact]
        public void DeleteRemovesAFileOrAFolderWithItsContent()
        {
            Directory.CreateDirectory(Local("delete/folder"));
            File.WriteAllText(Local("delete/file.txt"), "x");
            File.WriteAllText(Local("delete/folder/inner.txt"), "x");

            Assert.True(_client.Delete("delete", "file.txt"));
            // With only a path, Delete removes a folder together with its content; with folder and
            // name it removes a file.
            Assert.True(_client.Delete("delete/folder"));

            // Both removals leave the test folder empty.
            Assert.Empty(Directory.GetFileSystemEntries(Local("delete")));
        }
    }
}
