/*
 * Checks that MergeUriUserAndPath joins base URI, username and path with single slashes and a
 * trailing slash, whatever slashes the ends carry; a null path gives the user's folder.
 */
using Xunit;

namespace QuaraNo.Common.WebDav.Tests
{
    public class MergeUriUserAndPathTests
    {
        [Theory]
        [InlineData("http://host/remote.php/dav/files", "a/b", "http://host/remote.php/dav/files/alice/a/b/")]
        [InlineData("http://host/remote.php/dav/files/", "/a/b/", "http://host/remote.php/dav/files/alice/a/b/")]
        [InlineData("http://host/remote.php/dav/files/", null, "http://host/remote.php/dav/files/alice/")]
        public void GivesOneSlashBetweenPartsAndATrailingSlash(string baseUri, string path, string expected)
        {
            var settings = new TestSettings { BaseUri = baseUri, AccountUsername = "alice" };
            // A null logger is enough, as only the URI is built.
            var client = new NextcloudWebdavClient(null, settings);

            Assert.Equal(expected, client.MergeUriUserAndPath(path));
        }
    }
}
