/*
 * Tests LibManager against the emptied store and the local feed server that TestEnvironment.Reset
 * prepares before each test. Downloads are asynchronous: a test attaches handlers to the progress
 * and completion events, starts the download, and then blocks on a TaskCompletionSource that the
 * completion handler fills. The search index is rebuilt on a thread of its own after a download,
 * so searches made right after one go through TestEnvironment.SearchWhenIndexed. Some tests edit
 * the served data file or the stored feed file between calls and then run the manager again to
 * check merging, clean-up and error logging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Indigo.Quibbler.Library;
using Xunit;

namespace Indigo.Quibbler.Tests
{
    public class LibManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// manager, and the handlers a test attaches stay on that manager only.
        /// </summary>
        private LibManager _manager;

        public LibManagerTests()
        {
            // Reset runs before the manager is built, so the manager starts on an empty store and
            // on a fresh copy of the served data file.
            TestEnvironment.Reset();
            _manager = new LibManager();
        }

        /// <summary>
        /// Runs one news download to the end and returns its completion arguments. The handlers are
        /// never removed, so a second call on the same manager adds a second pair. The first call's
        /// progress list then keeps growing during later downloads, and its source is already set,
        /// which is why TrySetResult is used instead of SetResult, since SetResult would throw.
        /// </summary>
        private DownloadCompleteEventArgs _DownloadNews(List<int> progress)
        {
            TaskCompletionSource<DownloadCompleteEventArgs> done = new TaskCompletionSource<DownloadCompleteEventArgs>();
            // Progress events may arrive on another thread, so the list is only touched under its
            // own lock.
            _manager.DownloadNewsProgressChange += (sender, e) => { lock (progress) { progress.Add(e.ProgressPercentage); } };
            _manager.DownloadNewsDataComplete += (sender, e) => done.TrySetResult(e);
            // A null category array is used; the news test expects all three listed categories
            // back from such a call.
            _manager.DownloadNewsDataAsync(TestEnvironment.Title, null);
            return TestEnvironment.Await(done);
        }

        private static XElement _Channel(string feedFile, string category)
        {
            // Single throws when no channel or more than one channel has the category, so a
            // missing or duplicated channel also fails the test. A channel without a category
            // element casts to null and never matches.
            return XElement.Load(feedFile).Elements("channel").Single(c => (string)c.Element("category") == category);
        }

        [Fact]
        public void SubscriptionListHoldsThePublicationOfTheSettings()
        {
            // A separate manager is used here, so the result does not depend on anything done to
            // _manager.
            Publication publication = new LibManager().GetPublications().Single();

            Assert.Equal(TestEnvironment.Title, publication.Title);
            Assert.Equal("Pub", publication.Folder);
            Assert.Equal("http://127.0.0.1:8732/feed/", publication.Url);
            Assert.Equal("http://127.0.0.1:8732/categories/news", publication.NewsCategoryUrl);
            Assert.Equal("http://127.0.0.1:8732/categories/photo", publication.PhotoCategoryUrl);
            Assert.Equal("http://127.0.0.1:8732/categories/video", publication.VideoCategoryUrl);
            // The publication list is written into the store's Library folder with exactly one
            // publication element.
            Assert.Single(XElement.Load(Path.Combine(TestEnvironment.StorePath, "Library", "list.xml")).Elements("publication"));
        }

        [Fact]
        public void CategoriesComeFromTheListOfTheirType()
        {
            Assert.Equal(new[] { "World", "Business", "Sports" }, _manager.GetCategories(TestEnvironment.Title, RSSType.News).Select(c => c.Name));
            Assert.Equal("nature", _manager.GetCategories(TestEnvironment.Title, RSSType.PhotoGallery)[0].CallbackName);
            Assert.Equal(2, _manager.GetCategories(TestEnvironment.Title, RSSType.VideoGallery).Length);
            // An unknown title gives an empty array, not an exception.
            Assert.Empty(_manager.GetCategories("Unknown", RSSType.News));

            // Cutting the served data file down to an unclosed root makes the category list
            // unreadable; GetCategories then still returns an empty array.
            File.WriteAllText(TestEnvironment.DataFile, "<feeds>");
            Assert.Empty(_manager.GetCategories(TestEnvironment.Title, RSSType.News));
        }

        [Fact]
        public void NewsDownloadStoresMergesAndIndexesTheFeeds()
        {
            // Before any download there is no feed file, and the call returns an empty string.
            Assert.Equal(String.Empty, _manager.GetDownloadedData(TestEnvironment.Title, RSSType.News));
            List<int> progress = new List<int>();
            DownloadCompleteEventArgs first = _DownloadNews(progress);

            Assert.Null(first.Error);
            Assert.Equal(new[] { "World", "Business", "Sports" }, first.Categories);
            Assert.Equal(100, progress.Max());
            string feedFile = _manager.GetDownloadedData(TestEnvironment.Title, RSSType.News);
            // The path handed back is the publication's feed.xml, which shows where the manager
            // stores the news feed.
            Assert.Equal(File.ReadAllText(TestEnvironment.PubFile("feed.xml")), File.ReadAllText(feedFile));
            Assert.Equal("", _manager.GetDownloadedData("Unknown", RSSType.News));
            Assert.Equal(3, _Channel(feedFile, "World").Elements("item").Count());
            Assert.Single(TestEnvironment.SearchWhenIndexed("summit", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));

            // w2 comes again changed and w4 is new; w1 and w3 are not sent again.
            Dictionary<string, string> guids = _Channel(feedFile, "World").Elements("item").ToDictionary(i => (string)i.Element("id"), i => (string)i.Element("guid"));
            // Edits the file the feed server serves. The first category element is World.
            XDocument data = XDocument.Load(TestEnvironment.DataFile);
            XElement world = data.Root.Elements("category").First();
            XElement changed = world.Elements("item").Single(i => (string)i.Element("id") == "w2");
            changed.Element("caption").Value = "Water levels fall";
            changed.Element("syncTime").Value = "20261202080000";
            // Copies w2 after its caption change, so the new item w4 shares that caption and gets
            // its own id, title and a later syncTime.
            XElement added = new XElement(changed);
            added.Element("id").Value = "w4";
            added.Element("title").Value = "Bridge reopens";
            added.Element("syncTime").Value = "20261202090000";
            world.Add(added);
            data.Save(TestEnvironment.DataFile);

            // A fresh progress list is passed, so the Max check above is not affected by this run.
            DownloadCompleteEventArgs second = _DownloadNews(new List<int>());

            // Only World is reported, since no other category has new or changed items.
            Assert.Equal(new[] { "World" }, second.Categories);
            XElement channel = _Channel(feedFile, "World");
            // The channel's lastSyncTime becomes w4's value, the latest syncTime of the items just
            // received.
            Assert.Equal("20261202090000", (string)channel.Element("lastSyncTime"));
            // The ids are sorted before comparing, so the test does not depend on where merged
            // items are placed.
            Assert.Equal(new[] { "w1", "w2", "w3", "w4" }, channel.Elements("item").Select(i => (string)i.Element("id")).OrderBy(id => id));
            Assert.Equal("Water levels fall", (string)channel.Elements("item").Single(i => (string)i.Element("id") == "w2").Element("caption"));
            // An item that was not sent again keeps its guid, while the resent w2 gets a new one,
            // as the next assert checks.
            Assert.Equal(guids["w1"], (string)channel.Elements("item").Single(i => (string)i.Element("id") == "w1").Element("guid"));
            Assert.NotEqual(guids["w2"], (string)channel.Elements("item").Single(i => (string)i.Element("id") == "w2").Element("guid"));
        }

        [Fact]
        public void PhotoAndVideoDownloadsStoreTheirFeeds()
        {
            TaskCompletionSource<DownloadCompleteEventArgs> photoDone = new TaskCompletionSource<DownloadCompleteEventArgs>();
            int photoProgress = 0;
            // The highest percentage seen is kept; reaching 100 is what the test checks.
            _manager.DownloadPhotoProgressChange += (sender, e) => photoProgress = Math.Max(photoProgress, e.ProgressPercentage);
            _manager.DownloadPhotoFeedComplete += (sender, e) => photoDone.TrySetResult(e);
            // With null categories both galleries are read. Their category names carry the
            // PhotoGallery/ prefix.
            _manager.DownloadPhotoFeedAsync(TestEnvironment.Title, null);
            Assert.Equal(new[] { "PhotoGallery/Nature", "PhotoGallery/Cities" }, TestEnvironment.Await(photoDone).Categories);
            Assert.Equal(100, photoProgress);
            Assert.Equal(2, _Channel(TestEnvironment.PubFile("photofeed.xml"), "PhotoGallery/Cities").Elements("item").Count());
            // The search category "Nature" finds items of the "PhotoGallery/Nature" channel, and
            // the image caption text is found by a full text search.
            Assert.Single(TestEnvironment.SearchWhenIndexed("heron", "Nature", SearchManager.SearchType.FullText, SearchManager.SearchIndexType.PhotoGallery));

            TaskCompletionSource<DownloadCompleteEventArgs> videoDone = new TaskCompletionSource<DownloadCompleteEventArgs>();
            int videoProgress = 0;
            _manager.DownloadVideoProgressChange += (sender, e) => videoProgress = Math.Max(videoProgress, e.ProgressPercentage);
            _manager.DownloadVideoFeedComplete += (sender, e) => videoDone.TrySetResult(e);
            // A given category array limits the download to those categories.
            _manager.DownloadVideoFeedAsync(TestEnvironment.Title, new[] { new Category() { CallbackName = "interviews", Name = "Interviews" } });
            Assert.Equal(new[] { "Interviews" }, TestEnvironment.Await(videoDone).Categories);
            Assert.Equal(100, videoProgress);
            // For VideoGallery, GetDownloadedData returns the path of the stored video feed.
            XElement video = _Channel(_manager.GetDownloadedData(TestEnvironment.Title, RSSType.VideoGallery), "Interviews").Elements("item").First();
            Assert.EndsWith("vi2.mp4", (string)video.Element("videos").Element("video").Element("url"));
        }

        [Fact]
        public void RequestsDuringADownloadAreRefusedAndCancelStopsIt()
        {
            TaskCompletionSource<DownloadCompleteEventArgs> newsDone = new TaskCompletionSource<DownloadCompleteEventArgs>();
            TaskCompletionSource<DownloadCompleteEventArgs> photoDone = new TaskCompletionSource<DownloadCompleteEventArgs>();
            _manager.DownloadNewsDataComplete += (sender, e) => newsDone.TrySetResult(e);
            _manager.DownloadPhotoFeedComplete += (sender, e) => photoDone.TrySetResult(e);

            // The photo request is made while the news download is still running.
            _manager.DownloadNewsDataAsync(TestEnvironment.Title, null);
            _manager.DownloadPhotoFeedAsync(TestEnvironment.Title, null);
            // CleanUp returns false while a download is in progress.
            Assert.False(_manager.CleanUp(1));
            _manager.CancelDownloadNewsDataAsync();

            // The refused photo request still raises its completion event, marked cancelled and
            // carrying an error.
            DownloadCompleteEventArgs refused = TestEnvironment.Await(photoDone);
            Assert.True(refused.Cancelled);
            Assert.NotNull(refused.Error);
            Assert.True(TestEnvironment.Await(newsDone).Cancelled);
            // The cancelled news download leaves no feed behind, so the feed path is still an
            // empty string.
            Assert.Equal(String.Empty, _manager.GetDownloadedData(TestEnvironment.Title, RSSType.News));
        }

        [Fact]
        public void CleanUpRemovesOldItemsTheirIndexEntriesAndImages()
        {
            // With nothing downloaded yet, CleanUp returns false.
            Assert.False(_manager.CleanUp(0));
            _DownloadNews(new List<int>());
            string feedFile = TestEnvironment.PubFile("feed.xml");
            Assert.Single(TestEnvironment.SearchWhenIndexed("summit", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));

            XDocument feed = XDocument.Load(feedFile);
            XElement world = feed.Root.Elements("channel").First(c => (string)c.Element("category") == "World");
            foreach (XElement item in world.Elements("item"))
            {
                // The stored items' syncTime is written in DateTime ticks. Only the World items
                // are set ten days back, which is past the seven days that CleanUp(7) is given
                // below, so Sports keeps its three items.
                item.Element("syncTime").Value = DateTime.Now.AddDays(-10).Ticks.ToString();
            }
            feed.Save(feedFile);
            // The first image's URL and its local path are taken before the clean-up, so the test
            // can check afterwards that the file is gone.
            string imageUrl = (string)world.Element("item").Element("slideShow").Element("image").Element("url");
            string image = new Downloader.Downloader().GetLocalPath(imageUrl, "image");

            // CleanUp returns true once it has removed items.
            Assert.True(_manager.CleanUp(7));

            Assert.Empty(_Channel(feedFile, "World").Elements("item"));
            // Once the channel is empty, its lastSyncTime is set to the literal text "null".
            Assert.Equal("null", (string)_Channel(feedFile, "World").Element("lastSyncTime"));
            Assert.Equal(3, _Channel(feedFile, "Sports").Elements("item").Count());
            Assert.False(File.Exists(image));
            // The search is run once without polling, because the index entries are already gone
            // when CleanUp returns.
            Assert.Empty(new SearchManager().Search("summit", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));
        }

        [Fact]
        public void ErrorsAreLoggedAndAFailingLogDoesNotThrow()
        {
            // The log file is named after the assembly, beside the folder that LogsDirPath names.
            string logsDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Universal News Reader\Logs\");
            // logsDirPath ends in a separator, so GetDirectoryName returns that Logs folder
            // itself, and logFile is a file inside it.
            string logFile = Path.Combine(Path.GetDirectoryName(logsDirPath), "Indigo.Quibbler.Library.log");
            // The old log is deleted first, so the Contains check below only sees entries from
            // this test.
            File.Delete(logFile);
            // Removing the Library folder makes the clean-up fail, which gives an error to log.
            Directory.Delete(Path.Combine(TestEnvironment.StorePath, "Library"), true);

            Assert.False(_manager.CleanUp(1));
            Assert.Contains("Error in clean up", File.ReadAllText(logFile));

            File.Delete(logFile);
            // A directory at the log file's path makes writing the log fail; CleanUp still returns
            // false instead of throwing.
            Directory.CreateDirectory(logFile);
            try
            {
                Assert.False(_manager.CleanUp(1));
            }
            finally
            {
                // Removes the directory so that later tests can write the log again.
                Directory.Delete(logFile);
            }
        }
    }
}
