#region NameSpaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Indigo.Quibbler.Library;
using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using System.Threading; 
#endregion

namespace Indigo.Quibbler.Library {
    /// <summary>
    /// Builds, replaces, searches and deletes the Lucene indexes for news feeds and photo feeds.
    /// Each kind has a live folder, which searches read, and a backup folder, where the index is
    /// rebuilt before being copied over the live one.
    /// </summary>
    public class SearchManager {
        #region Properties
        private string _NewsIndexStorePath { get; set; }
        private string _PhotoIndexStorePath { get; set; }
        private string _BackupNewsIndexStorePath { get; set; }
        private string _BackupPhotoIndexStorePath { get; set; }
        private string _DataStorePath { get; set; }
        #endregion

        #region CTOR
        public SearchManager() {
            // The configured data store path wins. The per-user application data folder is used
            // only when the setting is missing or empty.
            _DataStorePath = System.Configuration.ConfigurationSettings.AppSettings["DataStorePath"];

            if (string.IsNullOrEmpty(_DataStorePath)) {
                _DataStorePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Universal News Reader\\DataStore\\");
            }

            // Every index and library path below is built by plain string concatenation, so the
            // trailing backslash is required. Without it "C:\Data" would become
            // "C:\DataSearchIndex\News".
            if (!_DataStorePath.EndsWith("\\")) {
                _DataStorePath += "\\";
            }
            // string.Format only echoes the concatenated path here. A brace in the data store path
            // would make it throw.
            _NewsIndexStorePath = string.Format(_DataStorePath + "SearchIndex\\News");
            _PhotoIndexStorePath = string.Format(_DataStorePath + "SearchIndex\\Photo");
            _BackupNewsIndexStorePath = string.Format(_DataStorePath + "SearchIndex\\BackupNews");
            _BackupPhotoIndexStorePath = string.Format(_DataStorePath + "SearchIndex\\BackupPhoto");
        }
        #endregion

        #region Build Index
        /// <summary>
        /// Build index of newsfeed and photofeed
        /// from the existing category items having the news and photofeed files
        /// </summary>
        public void BuildIndex() {
            // An empty backup index is created for both kinds so the per-file builds below can
            // open it without creating it. Any failure, including a missing Library folder, is
            // logged and ends the loop early.
            try {                
                _CreateIndex(_BackupNewsIndexStorePath);
                _CreateIndex(_BackupPhotoIndexStorePath);

                string DirectoryPath = string.Format(_DataStorePath + "Library");
                List<DirectoryInfo> FolderList = _GetFolders(DirectoryPath);

                FileInfo newsFile;
                FileInfo photoFile;
                // Each subfolder of Library is one category that may hold a feed.xml, a
                // photofeed.xml, or both.
                foreach (DirectoryInfo folder in FolderList) {
                    //build news index
                    newsFile = new FileInfo(folder.FullName + @"\feed.xml");
                    if (newsFile.Exists) {
                        BuildIndex(newsFile.FullName, SearchIndexType.News);
                    }
                    //build photo index
                    photoFile = new FileInfo(folder.FullName + @"\photofeed.xml");
                    if (photoFile.Exists) {
                        BuildIndex(photoFile.FullName, SearchIndexType.PhotoGallery);
                    }
                }
            } catch (Exception ex) {
                Utilities.Log("Error in building search index", ex);
            }
        }
        /// <summary>
        /// Build index of newsfeed or photofeed
        /// from the existing category items 
        /// having the news and photofeed file
        /// </summary>
        /// <param name="searchIndexType">Type of search index required i.e news or PhotoGallery</param>
        public void BuildIndex(SearchIndexType searchIndexType) {
            try {
                // Both backup indexes are created even when only one type is requested.
                _CreateIndex(_BackupNewsIndexStorePath);
                _CreateIndex(_BackupPhotoIndexStorePath);

                string DirectoryPath = string.Format(_DataStorePath + "Library");
                List<DirectoryInfo> FolderList = _GetFolders(DirectoryPath);

                FileInfo feedFile;
                foreach (DirectoryInfo folder in FolderList) {
                    //build news index
                    if (searchIndexType == SearchIndexType.News) {
                        feedFile = new FileInfo(folder.FullName + @"\feed.xml");
                        if (feedFile.Exists) {
                            BuildIndex(feedFile.FullName, SearchIndexType.News);
                        }
                    }
                    //build photo index
                    if (searchIndexType == SearchIndexType.PhotoGallery) {
                        feedFile = new FileInfo(folder.FullName + @"\photofeed.xml");
                        if (feedFile.Exists) {
                            BuildIndex(feedFile.FullName, SearchIndexType.PhotoGallery);
                        }
                    }
                }
            } catch (Exception ex) {
                Utilities.Log("Error in building search index", ex);
            }
        }

        /// <summary>
        /// Build index of given file of newsfeed or photofeed to be searched
        /// </summary>
        /// <param name="feedFileName">Name of news feed or photo feed file name to be indexed</param>
        /// <param name="searchType">Type of search index required i.e news or PhotoGallery</param>
        public bool BuildIndex(string feedFileName, SearchIndexType searchType) {
            IndexModifier ind = null;
            try {
                // The live and backup paths are chosen by type. Any value other than News falls
                // back to the photo paths.
                string StorePath = string.Empty; //original location of search index
                string BackupStorePath = string.Empty; //backup location of search index
                //set paths according to the given searchType
                if (searchType == SearchIndexType.News) {
                    StorePath = _NewsIndexStorePath;
                    BackupStorePath = _BackupNewsIndexStorePath;
                } else {
                    StorePath = _PhotoIndexStorePath;
                    BackupStorePath = _BackupPhotoIndexStorePath;
                }
                //initialize the analyzer
                Lucene.Net.Analysis.Standard.StandardAnalyzer analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer();

                //delete old backup index files
                DirectoryInfo BackupFolder = new DirectoryInfo(BackupStorePath);
                // The backup is deleted before each feed is written and then starts as a copy of
                // the live index, so the other feeds' items stay. The copy below overwrites
                // same-named files in the live folder.
                try {
                    if (BackupFolder.Exists) {
                        BackupFolder.Delete(true);
                    }
                    // Refresh is needed because DirectoryInfo caches Exists. Without it the check
                    // below would still see the deleted folder.
                    BackupFolder.Refresh();
                } catch (Exception exx) {
                    Utilities.Log("Error in deleting backup search index", exx);
                }
                DirectoryInfo LiveFolder = new DirectoryInfo(StorePath);
                if (LiveFolder.Exists) {
                    _CopyAll(LiveFolder, BackupFolder);
                    BackupFolder.Refresh();
                }

                //build new index
                // Without a live index to copy, an empty index is created first, because
                // IndexModifier is opened with create=false and would fail on a missing index.
                if (!BackupFolder.Exists) {
                    _CreateIndex(BackupStorePath);
                    ind = new IndexModifier(BackupStorePath, analyzer, false);
                } else {
                    ind = new IndexModifier(BackupStorePath, analyzer, false);
                }
                // This feed's items from an earlier build are replaced by the ones added below.
                ind.DeleteDocuments(new Term("feedFileName", feedFileName));

                //create XML document
                XmlDocument articleXML = new XmlDocument();                
                // An unreadable or malformed feed returns false before anything is added. The
                // empty backup is left in place and the live index is untouched.
                try {
                    StreamReader reader = new StreamReader(feedFileName);
                    string fileContent = reader.ReadToEnd();
                    reader.Close();
                    articleXML.LoadXml(fileContent);
                } catch {
                    Console.WriteLine("Error in Loading XML File ");
                    ind.Close();
                    return false;
                }

                //get list of channel elements (one channel = one category)
                XmlNodeList channelList = articleXML.GetElementsByTagName("channel");

                //iterate the list
                foreach (XmlElement channel in channelList) {
                    //get category of the category item
                    string category = string.Empty;
                    // Photo gallery categories read as "PhotoGallery/<name>/...", so the second
                    // segment is kept. Other categories keep the first segment. A photo category
                    // with no slash throws here and fails the whole file.
                    if (channel["category"].InnerText.StartsWith("PhotoGallery")) {
                        category = channel["category"].InnerText.Split('/')[1];
                    } else {
                        category = channel["category"].InnerText.Split('/').First();//format of category => Publication_Title/Category_Title/Sub_Category_Title
                    }

                    //get list of item elements (one item = one story)
                    XmlNodeList storyList = channel.GetElementsByTagName("item");

                    //iterate the list
                    foreach (XmlElement story in storyList) {
                        //initialize text of all other elements in the story
                        StringBuilder sbBodyText = new StringBuilder();

                        //append story title
                        if (!string.IsNullOrEmpty(story["title"].InnerText)) {
                            sbBodyText.Append(story["title"].InnerText);
                            sbBodyText.Append(" "); //separator
                        }
                        //append story synopsis
                        if (!string.IsNullOrEmpty(story["caption"].InnerText)) {
                            sbBodyText.Append(story["caption"].InnerText);
                            sbBodyText.Append(" "); //separator
                        }
                        //append full text of story
                        if (!string.IsNullOrEmpty(story["article"].InnerText)) {
                            sbBodyText.Append(story["article"].InnerText);
                            sbBodyText.Append(" "); //separator
                        }
                        //append the text of all children elements from <slideShow> (valid for photofeed)
                        if (channel["category"].InnerText.StartsWith("PhotoGallery")) {
                            // Photo items must have a slideShow element, and every image in it
                            // must have a caption element.
                            XmlNodeList list = story["slideShow"].SelectNodes("image");
                            foreach (XmlElement elem in list) {
                                if (!string.IsNullOrEmpty(elem["caption"].InnerText)) {
                                    sbBodyText.Append(elem["caption"].InnerText);
                                    sbBodyText.Append(" "); //separator
                                }
                            }
                        }

                        //get the text of all <keyword> children elements
                        StringBuilder sbKeywordText = new StringBuilder();
                        // keywords is optional. When it is present, each keyword becomes
                        // comma-separated text in the "tags" field, which keyword search reads.
                        if (story["keywords"] != null && story["keywords"].SelectNodes("keyword") != null) {
                            XmlNodeList list = story["keywords"].SelectNodes("keyword");
                            foreach (XmlElement elem in list) {
                                sbKeywordText.Append(elem.InnerText);
                                sbKeywordText.Append(", "); //separator
                            }
                        }

                        //raw_text contains raw xml attributes (used for full text search)                        
                        string raw_text = string.Format("<item><category>{0}</category>{1}</item>", channel["category"].InnerText, story.InnerXml);
                        
                        //add the document to index
                        ind.AddDocument(_CreateDoc(story["title"].InnerText, category, sbBodyText.ToString(), sbKeywordText.ToString(), raw_text, feedFileName));
                    }
                }

                //optimize
                ind.Optimize();

                //close the indexer
                ind.Close();

                //copy all files from backup to original location
                DirectoryInfo ToBeCopied = new DirectoryInfo(StorePath);
                // The live folder may be held open by a searcher. Up to three delete attempts are
                // made, 200 ms apart. If all fail, the copy still overwrites the files in place.
                const int Attempts = 3;
                for (int i = 0; i < Attempts; i++) {
                    if (!ToBeCopied.Exists) {
                        break;
                    }

                    try {
                        ToBeCopied.Delete(true);
                        ToBeCopied.Refresh();
                        break;
                    } catch (Exception ex) {
                        Thread.Sleep(200);
                        Utilities.Log("Error in deleting old Search Index", ex);
                    }
                }
                _CopyAll(BackupFolder, ToBeCopied);

                return true;
            } catch {
                // The index is released, so that a later build can open it.
                if (ind != null) {
                    ind.Close();
                }
                return false;
            }
        }
        #endregion

        #region Remove Index Item
        /// <summary>
        /// Remove an item from search index 
        /// </summary>
        /// <param name="title">Title of the item to remove</param>
        /// <param name="searchIndexType"></param>
        public void RemoveIndexItem(string title, SearchIndexType searchIndexType) {
            // Documents are removed from the live index directly; no backup is used. The title is
            // matched exactly because the title field is not tokenised.
            string StorePath = string.Empty; //original location of search index
            //set paths according to the given Type
            if (searchIndexType == SearchIndexType.News) {
                StorePath = _NewsIndexStorePath;
            } else {
                StorePath = _PhotoIndexStorePath;
            }

            //initialize the analyzer
            Lucene.Net.Analysis.Standard.StandardAnalyzer analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer();

            DirectoryInfo folder = new DirectoryInfo(StorePath);
            // Opening with create=false throws when the live index does not exist. That exception
            // is outside the try block, so it reaches the caller.
            IndexModifier ind = new IndexModifier(StorePath, analyzer, false);
            try {                
                ind.DeleteDocuments(new Term("title", title));
            } catch {
                ind.Close();
                throw;
            }

            //flush the modified index and close the indexer
            ind.Flush();
            
            //optimize
            ind.Optimize();
            
            ind.Close();
        }

        #endregion

        #region Search
        /// <summary>
        /// Search the indexed data of all publications, for a given string
        /// </summary>
        /// <param name="stringToSearch">String to search for</param>
        /// <returns>Search results</returns>
        public string[] Search(string stringToSearch, string category, SearchType searchType, SearchIndexType searchIndexType) {
            // stringToSearch uses Lucene query syntax. Input that fails to parse throws before the
            // index is opened.
            QueryParser qp = null;
            Query q = null;
            StandardAnalyzer analyzer = new StandardAnalyzer();
            string SearchPath = string.Empty;
            if (searchIndexType == SearchIndexType.News) {
                SearchPath = _NewsIndexStorePath;
            } else {
                SearchPath = _PhotoIndexStorePath;
            }

            DirectoryInfo SearchFolder = new DirectoryInfo(SearchPath);
            // A live folder that is missing or nearly empty may still be getting copied in, so
            // this waits once for 500 ms.
            if (!SearchFolder.Exists || SearchFolder.GetFiles().Count() <= 2) {
                Thread.Sleep(500);
            }
            // Five or more files are taken to mean an index that is still being copied or has not
            // been optimised, and the search is refused.
            if (SearchFolder.GetFiles().Count() >= 5) {
                throw new OperationCanceledException("Search Index is in building progress");
            }

            //search tags field i.e keywords
            qp = new Lucene.Net.QueryParsers.QueryParser("tags", analyzer);
            q = qp.Parse(stringToSearch);

            Hits hits = null;
            IndexSearcher s = new IndexSearcher(SearchPath);
            const int Attempt = 3;
            // The bound is inclusive, so this makes up to four attempts. If every attempt fails,
            // hits stays null and _RemoveDuplicates throws.
            for (int i = 0; i <= Attempt; i++) {
                try {
                    hits = s.Search(q);
                } catch (Exception ex) {
                    try {
                        Utilities.Log("Error in searching Lucene", ex);
                    } catch { }

                    //wait for 200ms
                    Thread.Sleep(200);
                    continue;
                }

                break;
            }

            //process results, remove duplicates, filter according to category
            Dictionary<string, string> d = new Dictionary<string, string>();
            // A null category means no category filter, just like an empty or all-whitespace one.
            if (category == null) {
                category = string.Empty;
            }
            d = _RemoveDuplicates(d, category, hits);

            //for full text search, also search in the document text itself
            if (searchType == SearchType.FullText) {
                qp = new Lucene.Net.QueryParsers.QueryParser("text", analyzer);
                q = qp.Parse(stringToSearch);
                hits = s.Search(q);

                //process results
                d = _RemoveDuplicates(d, category, hits);
            }

            s.Close();
            return d.Values.ToArray();
        }
        #endregion

        #region Delete Index
        /// <summary>
        /// Remove the search index completly
        /// </summary>
        /// <returns>true if index is deleted, false if an exception occurs while deleting index</returns>
        public bool DeleteIndex() {
            // News is deleted first. If that fails, the photo index is not attempted.
            if (DeleteIndex(SearchIndexType.News) && DeleteIndex(SearchIndexType.PhotoGallery)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remove the search index completly
        /// </summary>
        /// <param name="indexType">Type of indexes to delete i.e news or photofeeds</param>
        /// <returns>true if index is deleted, false if an exception occurs while deleting index</returns>
        public bool DeleteIndex(SearchIndexType indexType) {
            try {
                string StorePath = string.Empty;
                if (indexType == SearchIndexType.News) {
                    StorePath = _NewsIndexStorePath;
                } else {
                    StorePath = _PhotoIndexStorePath;
                }

                DirectoryInfo folder = new DirectoryInfo(StorePath);
                if (folder.Exists) {
                    // Deleting recursively removes the whole live index. Later searches or
                    // modifications need it rebuilt, since IndexModifier is opened with
                    // create=false.
                    folder.Delete(true);
                }
            } catch (Exception ex) {
                try {
                    Utilities.Log("Error in deleting old index files", ex);
                } catch { }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Remove the indexed items of a feed file from the search index
        /// </summary>
        /// <param name="feedFileName">The feed file whose indexed items are to be removed</param>
        /// <param name="indexType">Type of index i.e news or photofeeds</param>
        /// <returns>true if items are removed, false if an exception occurs while removing them</returns>
        public bool DeleteIndex(string feedFileName, SearchIndexType indexType) {
            string StorePath = string.Empty;
            //set paths according to the given searchType
            if (indexType == SearchIndexType.News) {
                StorePath = _NewsIndexStorePath;
            } else {
                StorePath = _PhotoIndexStorePath;
            }

            try {
                //initialize the analyzer
                Lucene.Net.Analysis.Standard.StandardAnalyzer analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer();

                //remove the item from index
                IndexModifier ind = new IndexModifier(StorePath, analyzer, false);
                // Every document whose stored feed file path equals this string exactly is
                // removed, so the path must be written the same way it was during the build.
                ind.DeleteDocuments(new Term("feedFileName", feedFileName));

                //flush the modified index and close the indexer
                ind.Flush();
                ind.Optimize();
                ind.Close();
                return true;
            } catch (Exception ex) {
                try {
                    Utilities.Log("Error in flushing old indexed data", ex);
                } catch { }

                return false;
            }
        }
        #endregion

        #region Supporting Methods
        /// <summary>
        /// Create an index of a given path
        /// </summary>
        /// <param name="path"></param>
        private void _CreateIndex(string path) {
            //initialize the analyzer
            Lucene.Net.Analysis.Standard.StandardAnalyzer analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer();

            DirectoryInfo IndexFolder = new DirectoryInfo(path);
            IndexModifier ind = null;
            // A new empty index is written only where none exists. A folder that already holds
            // files is left as it is, even if those files are not a valid index.
            if (!IndexFolder.Exists || IndexFolder.GetFiles().Count() == 0) {
                ind = new IndexModifier(path, analyzer, true);
                ind.Optimize();
                ind.Close();
            }
        }
        /// <summary>
        /// Create document object in form of string
        /// </summary>
        /// <param name="title">title of the document</param>
        /// <param name="category">category of the document</param>
        /// <param name="textToIndex">body of the string</param>
        /// <param name="tags">keywords of string</param>
        /// <param name="raw_Item">Entire xml item of the document</param>
        /// <returns>The document that contains the given data</returns>
        private Document _CreateDoc(string title, string category, string textToIndex, string tags, string raw_Item, string feedFileName) {
            Lucene.Net.Documents.Document doc = new Lucene.Net.Documents.Document();
            // text and tags are read from a reader, so they are tokenised for searching but not
            // stored. Only the four fields below can be read back from a hit.
            doc.Add(new Field("text", new System.IO.StringReader(textToIndex)));
            doc.Add(new Field("tags", new System.IO.StringReader(tags)));
            doc.Add(new Field("category", category, Field.Store.YES, Field.Index.UN_TOKENIZED));
            doc.Add(new Field("feedFileName", feedFileName, Field.Store.YES, Field.Index.UN_TOKENIZED));
            // title serves as the identity. Removal matches on it, and duplicate detection keeps
            // one result per title.
            doc.Add(new Field("title", title, Field.Store.YES, Field.Index.UN_TOKENIZED));
            doc.Add(new Field("raw_text", raw_Item, Field.Store.YES, Field.Index.UN_TOKENIZED));
            return doc;
        }
        /// <summary>
        /// Removal of duplicate search results
        /// </summary>
        /// <param name="category">category of the document</param>
        /// <param name="hits">search hits</param>
        /// <returns>dictionary containing unique results</returns>
        private Dictionary<string, string> _RemoveDuplicates(Dictionary<string, string> results, string category, Hits hits) {
            for (int i = 0; i < hits.Length(); i++) {
                // Only the first hit per title is kept, so same-titled stories from different
                // feeds collapse into one result.
                if (!results.ContainsKey(hits.Doc(i).GetValues("title")[0])) {
                    if (string.IsNullOrEmpty(category.Trim()) 
                        || hits.Doc(i).GetValues("category")[0] == category) {
                        results.Add(hits.Doc(i).GetValues("title")[0], hits.Doc(i).GetValues("raw_text")[0]);
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Get child directories from a directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<DirectoryInfo> _GetFolders(string path) {
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists) {
                throw new DirectoryNotFoundException();
            }
            return directory.GetDirectories().ToList();
        }
        /// <summary>
        /// Get Child Files from a Directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<FileInfo> _GetFiles(string path) {
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists) {
                throw new DirectoryNotFoundException();
            }
            return directory.GetFiles().ToList();
        }
        /// <summary>
        /// Copy all files and Directories
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private static void _CopyAll(DirectoryInfo source, DirectoryInfo target) {
            // Files are overwritten and subfolders are merged, so files already in the target that
            // are absent from the source survive.
            if (!Directory.Exists(target.FullName)) {
                Directory.CreateDirectory(target.FullName);
            }
            foreach (FileInfo fi in source.GetFiles()) {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories()) {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                _CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
        #endregion

        #region Enums
        /// <summary>
        /// Search Type requested
        /// FULL Text = full text search
        /// KeyWord = keyword search
        /// </summary>
        public enum SearchType {
            FullText = 1,
            Keyword = 2
        }
        /// <summary>
        /// Type of Search Index
        /// News = news article feed
        /// PhotoGallery = photofeed
        /// </summary>
        public enum SearchIndexType {
            News = 1,
            PhotoGallery = 2
        } 
        #endregion        
    }
}
