/*
 * Checks that RssReader reads the news feed from the local feed server into news.xml in a given
 * folder, either for the categories that the category URL lists or for a category array passed in.
 * _Read attaches a completion handler, starts the matching ReadTimesRSSAsync overload, and blocks
 * until the completion event fires.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Indigo.Quibbler.VeltaVio;
using Xunit;

namespace Indigo.Quibbler.Tests
{
    public class RssReaderTests
    {
        /// <summary>
        /// Each call adds a new handler to the reader with a new completion source, so one reader
        /// can be used for several reads.
        /// </summary>
        private static DownloadCompleteEventArgs _Read(RssReader reader, Category[] categories, string folder)
        {
            TaskCompletionSource<DownloadCompleteEventArgs> done = new TaskCompletionSource<DownloadCompleteEventArgs>();
            reader.ReadTimesRssComplete += (sender, e) => done.TrySetResult(e);
            if (categories == null)
            {
                // The 2 matches the two newest items per category that the test expects in each
                // channel.
                reader.ReadTimesRSSAsync(ConfigurationSettings.AppSettings["RssUrl"], ConfigurationSettings.AppSettings["CategoryUrl"], folder, "news.xml", 2, RssType.News);
            }
            else
            {
                reader.ReadTimesRSSAsync(ConfigurationSettings.AppSettings["RssUrl"], categories, folder, "news.xml", 2, RssType.News);
            }
            return TestEnvironment.Await(done);
        }

        [Fact]
        public void ReadsTheListedOrGivenCategoriesIntoTheFeedFile()
        {
            // The class has no constructor, so the test resets the store and the served data file
            // itself.
            TestEnvironment.Reset();
            string folder = Path.Combine(TestEnvironment.StorePath, "Reader");
            RssReader reader = new RssReader();
            int progress = 0;
            reader.ProgressChanged += (sender, e) => progress = Math.Max(progress, e.ProgressPercentage);

            Assert.Equal(new[] { "World", "Business", "Sports" }, _Read(reader, null, folder).Categories);
            Assert.Equal(100, progress);
            XElement feed = XElement.Load(Path.Combine(folder, "news.xml"));
            Assert.Equal(3, feed.Elements("channel").Count());
            // Two items of each category, the newest ones.
            Assert.Equal(new[] { "w3", "w2" }, feed.Elements("channel").First().Elements("item").Select(i => (string)i.Element("id")));

            // "none" is not a listed category and is dropped from the result. The file still holds
            // three channels, so reading Sports alone does not remove the other channels.
            DownloadCompleteEventArgs given = _Read(new RssReader(), new[] { new Category() { CallbackName = "sports", Name = "Sports" }, new Category() { CallbackName = "none", Name = "None" } }, folder);
            Assert.Equal(new[] { "Sports" }, given.Categories);
            Assert.Equal(3, XElement.Load(Path.Combine(folder, "news.xml")).Elements("channel").Count());
        }
    }
}
