/*
 * Tests SearchManager by writing feed files straight into the store, laid out as RssReader writes
 * them: a pub root with one channel per category, each holding a category, a lastSyncTime and
 * items. Each test builds an index of one type, searches it, and checks the titles of the hits.
 * Search returns each hit as an item's XML text; _Titles parses out the title and sorts the
 * titles, so the checks do not depend on hit order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Indigo.Quibbler.Library;
using Xunit;

namespace Indigo.Quibbler.Tests
{
    public class SearchManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own SearchManager after
        /// Reset has emptied the store.
        /// </summary>
        private SearchManager _searchManager;

        public SearchManagerTests()
        {
            TestEnvironment.Reset();
            _searchManager = new SearchManager();
        }

        /// <summary>
        /// Only the title, keyword, paragraph and image caption change between items. Each item
        /// gets a new guid and the current time in ticks as its syncTime.
        /// </summary>
        private static XElement _Item(string title, string keyword, string paragraph, string imageCaption)
        {
            return new XElement("item",
                new XElement("id"), new XElement("title", title), new XElement("guid", Guid.NewGuid()), new XElement("caption", title + " caption"),
                new XElement("author"), new XElement("pubDate"), new XElement("syncTime", DateTime.Now.Ticks), new XElement("serverSyncTime"), new XElement("rating"),
                new XElement("keywords", new XElement("keyword", keyword)),
                new XElement("article", new XElement("paragraph", paragraph)),
                new XElement("slideShow", new XElement("image", new XElement("url", "http://127.0.0.1/x.jpg"), new XElement("caption", imageCaption), new XElement("isDownloaded", "False"))));
        }

        /// <summary>
        /// Writes a feed file as RssReader does, one channel a category.
        /// </summary>
        private static string _WriteFeed(string folder, string fileName, params XElement[] channels)
        {
            // The file goes under the store's Library folder, in the named publication folder,
            // which is created if it is missing.
            string path = Path.Combine(TestEnvironment.StorePath, "Library", folder, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("pub", channels).Save(path);
            return path;
        }

        private static XElement _Channel(string category, params XElement[] items)
        {
            // Every channel gets the same lastSyncTime of "1"; it plays no part in the searches
            // here.
            return new XElement("channel", new XElement("category", category), new XElement("lastSyncTime", "1"), items);
        }

        private string[] _Titles(string text, string category, SearchManager.SearchType searchType, SearchManager.SearchIndexType indexType)
        {
            return _searchManager.Search(text, category, searchType, indexType).Select(r => (string)XElement.Parse(r).Element("title")).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void KeywordSearchReadsTheTagsAndFullTextAlsoTheStory()
        {
            // "Summit ends" appears in both channels with the same keyword, which the first assert
            // depends on.
            _WriteFeed("Pub", "feed.xml",
                _Channel("World", _Item("Summit ends", "climate", "Leaders met in the capital", ""), _Item("Floods rise", "weather", "The river climate changed", "")),
                _Channel("Sports", _Item("Cup final", "football", "A late goal in the capital", ""), _Item("Summit ends", "climate", "The same title again", "")));
            _searchManager.BuildIndex();

            // Two items have the title "Summit ends", yet one hit comes back, so this test expects
            // items with the same title to collapse into one entry.
            Assert.Equal(new[] { "Summit ends" }, _Titles("climate", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));
            // "capital" appears only in paragraphs, so a keyword search does not find it.
            Assert.Empty(_Titles("capital", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));
            // A full text search also reads the story, so "Floods rise" matches on "climate" in
            // its paragraph.
            Assert.Equal(new[] { "Floods rise", "Summit ends" }, _Titles("climate", null, SearchManager.SearchType.FullText, SearchManager.SearchIndexType.News));
            // A whitespace-only category gives the same hits as no category.
            Assert.Equal(new[] { "Cup final", "Summit ends" }, _Titles("capital", " ", SearchManager.SearchType.FullText, SearchManager.SearchIndexType.News));
            Assert.Equal(new[] { "Cup final" }, _Titles("capital", "Sports", SearchManager.SearchType.FullText, SearchManager.SearchIndexType.News));
            // Each hit's XML carries the category of the channel it came from.
            Assert.Equal("World", (string)XElement.Parse(_searchManager.Search("weather", "World", SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News)[0]).Element("category"));

            // A second folder's feed is indexed beside the first one.
            _WriteFeed("Other", "feed.xml", _Channel("Business", _Item("Markets rally", "markets", "", "")));
            // BuildIndex with no arguments also picks up the new feed in the "Other" folder, and a
            // query with two words matches items that have either word.
            _searchManager.BuildIndex();
            Assert.Equal(new[] { "Cup final", "Markets rally" }, _Titles("football markets", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));
        }

        [Fact]
        public void PhotoIndexKeepsTheGalleryNameAndTheImageCaptions()
        {
            string photoFeed = _WriteFeed("Pub", "photofeed.xml",
                _Channel("PhotoGallery/Nature", _Item("Autumn", "leaves", "", "A grey heron")),
                _Channel("PhotoGallery/Cities", _Item("Harbour", "night", "", "Boats at night")));
            _WriteFeed("Pub", "feed.xml", _Channel("World", _Item("Summit ends", "climate", "", "")));
            // Only the photo index is built, so the News index folder does not exist and a News
            // search throws DirectoryNotFoundException.
            _searchManager.BuildIndex(SearchManager.SearchIndexType.PhotoGallery);

            // The category "Nature" matches the channel "PhotoGallery/Nature", and the image
            // caption is part of the full text.
            Assert.Equal(new[] { "Autumn" }, _Titles("heron", "Nature", SearchManager.SearchType.FullText, SearchManager.SearchIndexType.PhotoGallery));
            Assert.Empty(_Titles("heron", "Cities", SearchManager.SearchType.FullText, SearchManager.SearchIndexType.PhotoGallery));
            Assert.Throws<DirectoryNotFoundException>(() => _searchManager.Search("climate", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));

            // A raw item longer than a Lucene term is still stored and returned.
            string longText = new string('x', 40000);
            _WriteFeed("Pub", "photofeed.xml", _Channel("PhotoGallery/Nature", _Item("Long", "long", longText, "")));
            // Building from one named feed file returns true when it succeeds.
            Assert.True(_searchManager.BuildIndex(photoFeed, SearchManager.SearchIndexType.PhotoGallery));
            // The hit's XML holds the full 40000-character paragraph.
            Assert.Contains(longText, _searchManager.Search("long", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.PhotoGallery).Single());
        }

        [Fact]
        public void ItemsAndIndexesAreRemoved()
        {
            // A malformed feed fails its build and leaves the index free for the next one.
            string feed = _WriteFeed("Pub", "feed.xml");
            // Overwrites the empty feed just written with an unclosed root, so the file cannot be
            // parsed.
            File.WriteAllText(feed, "<pub>");
            Assert.False(_searchManager.BuildIndex(feed, SearchManager.SearchIndexType.News));
            _WriteFeed("Pub", "feed.xml", _Channel("World", _Item("Summit ends", "climate", "", ""), _Item("Floods rise", "climate", "", "")));
            // This build succeeds right after the failed one.
            Assert.True(_searchManager.BuildIndex(feed, SearchManager.SearchIndexType.News));

            // Items are removed from the index by their title.
            _searchManager.RemoveIndexItem("Floods rise", SearchManager.SearchIndexType.News);
            Assert.Equal(new[] { "Summit ends" }, _Titles("climate", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));

            // Deleting with a path that was never indexed still returns true and removes nothing,
            // as the next assert shows.
            Assert.True(_searchManager.DeleteIndex(feed + ".other", SearchManager.SearchIndexType.News));
            Assert.Single(_Titles("climate", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));
            Assert.True(_searchManager.DeleteIndex(feed, SearchManager.SearchIndexType.News));
            Assert.Empty(_Titles("climate", null, SearchManager.SearchType.Keyword, SearchManager.SearchIndexType.News));

            // DeleteIndex with no arguments removes all of the indexes, including the News index
            // folder.
            Assert.True(_searchManager.DeleteIndex());
            Assert.False(Directory.Exists(Path.Combine(TestEnvironment.StorePath, "SearchIndex", "News")));
            // Once the index folder is gone, deleting by feed path returns false.
            Assert.False(_searchManager.DeleteIndex(feed, SearchManager.SearchIndexType.News));
        }
    }
}
