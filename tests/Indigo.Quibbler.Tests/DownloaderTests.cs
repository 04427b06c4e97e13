/*
 * Tests the Downloader's local store using file: URIs of files written under
 * TestEnvironment.StorePath. A fetched copy must survive new Downloader instances and changes to
 * its source until DeleteFile drops it. DeleteFileByTag must remove only files fetched under that
 * tag, and fetching a source that does not exist must throw. Each test calls TestEnvironment.Reset
 * first.
 */
using System;
using System.IO;
using Xunit;

namespace Indigo.Quibbler.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// Writes the text under a source folder of the store path and returns the file's file:
        /// URI, the url form GetLocalPath is given.
        /// </summary>
        private string _MakeFile(string name, string text)
        {
            string path = Path.Combine(TestEnvironment.StorePath, "source", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void StoredCopyIsReturnedUntilDeleted()
        {
            TestEnvironment.Reset();
            string url = _MakeFile("a.txt", "first");
            Downloader.Downloader downloader = new Downloader.Downloader();

            string localPath = downloader.GetLocalPath(url, "tag");
            // Changing the source after the first fetch means reading "first" back shows the
            // stored copy was returned, not a fresh fetch.
            File.WriteAllText(new Uri(url).LocalPath, "second");
            Assert.Equal(localPath, new Downloader.Downloader().GetLocalPath(url, "tag"));
            Assert.Equal("first", File.ReadAllText(localPath));

            downloader.DeleteFile(url);
            Assert.False(File.Exists(localPath));
            // Once deleted, the same url is fetched again and gives the changed text.
            Assert.Equal("second", File.ReadAllText(downloader.GetLocalPath(url, "tag")));
        }

        [Fact]
        public void DeleteFileByTagRemovesOnlyTaggedFiles()
        {
            TestEnvironment.Reset();
            Downloader.Downloader downloader = new Downloader.Downloader();
            string tagged = downloader.GetLocalPath(_MakeFile("a.txt", "a"), "old");
            string other = downloader.GetLocalPath(_MakeFile("b.txt", "b"), "new");

            // A new instance does the deleting, so tags must be found by any instance, not just
            // the one that fetched.
            new Downloader.Downloader().DeleteFileByTag("old");

            Assert.False(File.Exists(tagged));
            Assert.True(File.Exists(other));
            Assert.StartsWith(TestEnvironment.StorePath, Path.GetFullPath(new Downloader.Downloader().DataStorePath));
        }

        [Fact]
        public void FailedFetchThrows()
        {
            TestEnvironment.Reset();
            // File: URI of a file that is never written.
            string url = new Uri(Path.Combine(TestEnvironment.StorePath, "missing.txt")).AbsoluteUri;
            Assert.ThrowsAny<Exception>(() => new Downloader.Downloader().GetLocalPath(url, "tag"));
        }
    }
}
