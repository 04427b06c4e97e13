using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Indigo.Quibbler.Library;
using Xunit;

// The tests share the store and the feed server of the settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Indigo.Quibbler.Tests
{
    /// <summary>
    /// The store of the settings, emptied for each test, and the feed server stand-in on the port
    /// of the settings, serving a copy of its data file that a test may change.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string StorePath = Path.GetFullPath(ConfigurationSettings.AppSettings["DataStorePath"]);
        public static readonly string DataFile = Path.GetFullPath("feeds.test.xml");
        public static readonly string Title = ConfigurationSettings.AppSettings["PublicationTitle"];
        private static FeedServer.FeedServer _server;

        /// <summary>
        /// An index rebuild that an earlier test started may still be writing into the store, so
        /// the store is deleted after a pause, and again until that works.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < 10 && Directory.Exists(StorePath); i++)
            {
                Thread.Sleep(500);
                try
                {
                    Directory.Delete(StorePath, true);
                }
                catch (IOException)
                {
                }
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feeds.xml"), DataFile, true);
            if (_server == null)
            {
                _server = new FeedServer.FeedServer(new Uri(ConfigurationSettings.AppSettings["RssUrl"]).Port, DataFile);
                _server.Start();
            }
        }

        public static string PubFile(string fileName)
        {
            return Path.Combine(StorePath, "Library", "Pub", fileName);
        }

        public static T Await<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(30000), "no completion event");
            return done.Task.Result;
        }

        /// <summary>
        /// The index is rebuilt on a thread of its own after a download, so the search is tried
        /// until it finds something or time runs out.
        /// </summary>
        public static string[] SearchWhenIndexed(string text, string category, SearchManager.SearchType searchType, SearchManager.SearchIndexType indexType)
        {
            string[] results = new string[0];
            for (int i = 0; i < 40 && results.Length == 0; i++)
            {
                try
                {
                    results = new SearchManager().Search(text, category, searchType, indexType);
                }
                catch
                {
                    Thread.Sleep(250);
                }
            }
            return results;
        }
    }
}
