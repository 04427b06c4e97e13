/*
 * Keeps a subscription list and each publication's downloaded feed files under a Library folder in
 * the data store, and runs one feed download at a time through an RssReader. The constructor reads
 * item counts and paths from app settings, then recreates list.xml holding a single publication
 * built from those settings. Every lookup by title goes through _GetPublications, which parses
 * that document again on each call. The three Download methods share the _IsBusy flag and the
 * _rssReader field and forward the reader's progress and completion to their own events.
 * Completion of a news or photo download starts a search-index rebuild on a new thread, and
 * CleanUp prunes old items from every publication folder's feed files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Indigo.Quibbler.VeltaVio;
using System.Xml;
using System.Linq;
using Indigo.Quibbler.Downloader;
using System.Configuration;

namespace Indigo.Quibbler.Library
{
    public class LibManager : IManager
    {
        /// <summary>
        /// Shared by the news, photo and video downloads. It is set just before a read starts and
        /// cleared in each complete handler. While it is true, new download requests are answered
        /// with a cancelled completion event and CleanUp returns false.
        /// </summary>
        private bool _IsBusy = false;
        /// <summary>
        /// Maximum item counts handed to RssReader for each feed kind; the constructor fills them
        /// from app settings, with defaults of 10, 10 and 20.
        /// </summary>
        private int _NewsItemCount { get; set; }
        private int _PhotoItemCount { get; set; }
        private int _VideoItemCount { get; set; }
        /// <summary>
        /// After the constructor this always ends in a backslash, because later paths are built by
        /// plain string concatenation.
        /// </summary>
        private string _DataStorePath { get; set; }
        private string _TempStorage { get; set; }
        private string _LibraryPath { get; set; }
        private string _SubcriptionFileName { get; set; }
        /// <summary>
        /// In-memory copy of list.xml, with a &lt;subscriptions&gt; root holding
        /// &lt;publication&gt; elements; it is read by _GetPublications and written by
        /// AddSubscription.
        /// </summary>
        private XmlDocument _SubcriptionDoc { get; set; }        
        /// <summary>
        /// Reader of the most recently started download of any kind; each Download call replaces
        /// it, and CancelDownloadNewsDataAsync acts on it.
        /// </summary>
        private RssReader _rssReader { get; set; }
        public event System.ComponentModel.ProgressChangedEventHandler DownloadNewsProgressChange;
        public event DownloadDataCompleteHandler DownloadNewsDataComplete;

        public event System.ComponentModel.ProgressChangedEventHandler DownloadPhotoProgressChange;
        public event DownloadDataCompleteHandler DownloadPhotoFeedComplete;

        public event System.ComponentModel.ProgressChangedEventHandler DownloadVideoProgressChange;
        public event DownloadDataCompleteHandler DownloadVideoFeedComplete;

        /// <summary>
        /// Construction has side effects on disk: it creates the Library folder if needed and
        /// overwrites list.xml.
        /// </summary>
        public LibManager()
        {
            // A missing or empty setting gives the default. A non-numeric or overflowing value
            // makes Convert.ToInt32 throw, and the catch falls back to the same default, so "abc"
            // becomes 10. A negative number such as "-5" is kept as it is.
            try
            {
                if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings["NewsItemCount"]))
                {
                    _NewsItemCount = Convert.ToInt32(ConfigurationSettings.AppSettings["NewsItemCount"]); 
                }
                else
                {
                    _NewsItemCount = 10;
                }
            }
            catch
            {
                _NewsItemCount = 10;        
            }
            try
            {
                if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings["PhotoItemCount"]))
                {
                    _PhotoItemCount = Convert.ToInt32(ConfigurationSettings.AppSettings["PhotoItemCount"]);
                }
                else
                {
                    _PhotoItemCount = 10;
                }
            }
            catch
            {
                _PhotoItemCount = 10;
            }
            // Video uses 20 as its default where news and photo use 10.
            try
            {
                if (!String.IsNullOrEmpty(ConfigurationSettings.AppSettings["VideoItemCount"]))
                {
                    _VideoItemCount = Convert.ToInt32(ConfigurationSettings.AppSettings["VideoItemCount"]);
                }
                else
                {
                    _VideoItemCount = 20;
                }
            }
            catch
            {
                _VideoItemCount = 20;
            }
            // Without a DataStorePath setting, the store goes under the user's roaming
            // application-data folder.
            _DataStorePath = ConfigurationSettings.AppSettings["DataStorePath"];
            if (String.IsNullOrEmpty(_DataStorePath))
            {
                _DataStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Universal News Reader\DataStore\"); 
            }
            // Example: "C:\Data" becomes "C:\Data\", so _LibraryPath is "C:\Data\Library\" rather
            // than "C:\DataLibrary\".
            if (!_DataStorePath.EndsWith(@"\"))
            {
                _DataStorePath = _DataStorePath + @"\"; 
            }
            _LibraryPath = _DataStorePath + "Library" + @"\";
            DirectoryInfo di = new DirectoryInfo(_LibraryPath);
            if (!di.Exists)
            {
                di.Create(); 
            }
            _SubcriptionFileName = String.Format(_LibraryPath + "list.xml");
            _SubcriptionDoc = new XmlDocument();
            // Any existing list.xml is deleted and rewritten with an empty <subscriptions> root,
            // so subscriptions do not carry over between instances. After construction the list
            // holds just the configured publication.
            FileInfo fi = new FileInfo(_SubcriptionFileName);
            if (fi.Exists)
            {
                fi.Delete();
            }
            XmlTextWriter xw = new XmlTextWriter(_SubcriptionFileName, System.Text.Encoding.UTF8);
            xw.Formatting = Formatting.Indented;
            xw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            xw.WriteStartElement("subscriptions");
            xw.Close();
            // The document must be loaded before AddSubscription, which appends to its
            // DocumentElement.
            _SubcriptionDoc.Load(_SubcriptionFileName);
            
            // The folder is fixed to "Pub", so this publication's feeds live in Library\Pub\. A
            // missing setting passes null, which leaves that element empty, and _GetPublications
            // then reads "" for it.
            AddSubscription(ConfigurationSettings.AppSettings["PublicationTitle"],
                    "Pub",
                    ConfigurationSettings.AppSettings["RssUrl"],
                    ConfigurationSettings.AppSettings["CategoryUrl"],
                    ConfigurationSettings.AppSettings["PhotoGalleryUrl"],
                    ConfigurationSettings.AppSettings["VideoGalleryUrl"]
                );
        }

        /// <summary>
        /// Returns new Publication objects parsed from the subscription document on each call.
        /// </summary>
        public Publication[] GetPublications()
        {
            return _GetPublications().ToArray();
        }

        /// <summary>
        /// For every publication whose title matches, this loads the category list for the given
        /// feed kind. Any kind other than News and PhotoGallery uses the video URL. Any exception,
        /// such as a failed load or a missing attribute, is swallowed by the outer catch, which
        /// ends the whole call and returns only the categories gathered so far, possibly none.
        /// </summary>
        public Category[] GetCategories(string publicationTitle, RSSType categoryType)
        {
            List<Category> _Categories = new List<Category>();
            try
            {
                List<Publication> _Publications = _GetPublications();
                foreach (Publication item in _Publications)
                {
                    if (item.Title == publicationTitle)
                    {
                        Downloader.Downloader d = new Downloader.Downloader();
                        string url = String.Empty;
                        if (categoryType == RSSType.News)
                        {
                            url = item.NewsCategoryUrl;
                        }
                        else if (categoryType == RSSType.PhotoGallery)
                        {
                            url = item.PhotoCategoryUrl;
                        }
                        else
                        {
                            url = item.VideoCategoryUrl;
                        }
                        try
                        {
                            // The Downloader's file for this URL is deleted before the load and
                            // again after it; failures of either delete are ignored.
                            d.DeleteFile(url);
                        }
                        catch
                        {
                        }
                        string localPath = d.GetLocalPath(url,url);
                        XmlDocument categoryFeed = new XmlDocument();
                        // With no resolver, external DTDs and entities referenced by the feed are
                        // not fetched while loading.
                        categoryFeed.XmlResolver = null;
                        categoryFeed.Load(localPath);
                        // Expects a <publication> root with <category> children carrying
                        // callBackName and categoryName attributes. An element lacking either
                        // attribute throws, and the outer catch ends the call.
                        XmlNodeList categoryNodes = categoryFeed.SelectNodes("publication/category");
                        foreach (XmlNode categoryNode in categoryNodes)
                        {
                            _Categories.Add(new Category()
                            {
                                CallbackName = categoryNode.Attributes["callBackName"].Value,
                                Name = categoryNode.Attributes["categoryName"].Value
                            });
                        }
                        try
                        {
                            d.DeleteFile(url);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return _Categories.ToArray();
        }

        /// <summary>
        /// Returns the full path of feed.xml, photofeed.xml or videofeed.xml in
        /// Library\&lt;Folder&gt;\ for the first matching publication whose file exists; otherwise
        /// it returns String.Empty. Example: folder "Pub" with News gives
        /// "...\Library\Pub\feed.xml".
        /// </summary>
        public string GetDownloadedData(string publicationTitle, RSSType rssType)
        {
            List<Publication> _Publications = _GetPublications();
            foreach (Publication item in _Publications)
            {
                if (item.Title == publicationTitle)
                {
                    FileInfo result;
                    if (rssType == RSSType.News)
                    {
                        result = new FileInfo(String.Format(_LibraryPath + item.Folder + @"\" + "feed.xml"));
                    }
                    else if (rssType == RSSType.PhotoGallery)
                    {
                        result = new FileInfo(String.Format(_LibraryPath + item.Folder + @"\" + "photofeed.xml"));
                    }
                    else
                    {
                        result = new FileInfo(String.Format(_LibraryPath + item.Folder + @"\" + "videofeed.xml"));
                    }
                    if (result.Exists)
                    {
                        return result.FullName;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Starts an asynchronous news download for the first publication with the given title. If
        /// no title matches, nothing starts, no event is raised and _IsBusy stays false.
        /// </summary>
        public void DownloadNewsDataAsync(string publicationTitle, Category[] categories)
        {
            // When refused while busy, the completion args carry Cancelled = true and an Error,
            // but Categories stays null.
            if (_IsBusy)
            {
                if (DownloadNewsDataComplete != null)
                {
                    this.DownloadNewsDataComplete(this, new Library.DownloadCompleteEventArgs()
                    {
                        Cancelled = true,
                        Error = new Exception("Another Update process in progress")
                    });
                }
                return;
            }
            List<VeltaVio.Category> _TimesCategories = new List<VeltaVio.Category>();
            // Converts the library categories to the reader's own Category type. A null or empty
            // array leaves the list empty, which selects the category-URL overload below.
            if (categories != null)
            {
                if (categories.Length > 0)
                {
                    foreach (Category item in categories)
                    {
                        _TimesCategories.Add(new Indigo.Quibbler.VeltaVio.Category()
                        {
                            CallbackName = item.CallbackName,
                            Name = item.Name
                        });
                    }
                }
            }
            List<Publication> _Publications = _GetPublications();
            foreach (Publication item in _Publications)
            {
                if (item.Title == publicationTitle)
                {
                    // A fresh reader is made for each download, with this class's news handlers
                    // attached.
                    _rssReader = new RssReader();
                    _rssReader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(rssReader_ProgressChanged);
                    _rssReader.ReadTimesRssComplete += new RssReader.ReadTimesRssCompleteHandler(rssReader_ReadTimesRssComplete);
                    // Set before the read starts, so any request arriving from now on is refused
                    // until a complete handler clears the flag.
                    _IsBusy = true;
                    // With no categories given, the reader gets the publication's news category
                    // URL; otherwise it gets the chosen categories. Output goes to
                    // Library\<Folder>\feed.xml, limited to _NewsItemCount items.
                    if (_TimesCategories.Count == 0)
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, item.NewsCategoryUrl, String.Format(_LibraryPath + item.Folder), "feed.xml", _NewsItemCount, RssType.News);
                    }
                    else
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, _TimesCategories.ToArray(), String.Format(_LibraryPath + item.Folder), "feed.xml", _NewsItemCount, RssType.News);
                    }
                    // Only the first publication with a matching title is downloaded.
                    break;
                }
            }
        }

        /// <summary>
        /// Same flow as the news download, but with the photo events, PhotoCategoryUrl,
        /// photofeed.xml and _PhotoItemCount.
        /// </summary>
        public void DownloadPhotoFeedAsync(string publicationTitle, Category[] categories)
        {
            if (_IsBusy)
            {
                if (DownloadPhotoFeedComplete != null)
                {
                    this.DownloadPhotoFeedComplete(this, new Library.DownloadCompleteEventArgs()
                    {
                        Cancelled = true,
                        Error = new Exception("Another Update process in progress")
                    });
                }
                return;
            }
            List<VeltaVio.Category> _TimesCategories = new List<VeltaVio.Category>();
            if (categories != null)
            {
                if (categories.Length > 0)
                {
                    foreach (Category item in categories)
                    {
                        _TimesCategories.Add(new Indigo.Quibbler.VeltaVio.Category()
                        {
                            CallbackName = item.CallbackName,
                            Name = item.Name
                        });
                    }
                }
            }
            List<Publication> _Publications = _GetPublications();
            foreach (Publication item in _Publications)
            {
                if (item.Title == publicationTitle)
                {
                    _rssReader = new RssReader();
                    _rssReader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(rssReader_PhotoGalleryProgressChanged);
                    _rssReader.ReadTimesRssComplete += new RssReader.ReadTimesRssCompleteHandler(rssReader_PhotoGalleryComplete);
                    _IsBusy = true;
                    if (_TimesCategories.Count == 0)
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, item.PhotoCategoryUrl, String.Format(_LibraryPath + item.Folder), "photofeed.xml", _PhotoItemCount, RssType.PhotoGallery);
                    }
                    else
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, _TimesCategories.ToArray(), String.Format(_LibraryPath + item.Folder), "photofeed.xml", _PhotoItemCount, RssType.PhotoGallery);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Same flow as the news download, but with the video events, VideoCategoryUrl,
        /// videofeed.xml and _VideoItemCount; its completion starts no index rebuild.
        /// </summary>
        public void DownloadVideoFeedAsync(string publicationTitle, Category[] categories)
        {
            if (_IsBusy)
            {
                if (DownloadVideoFeedComplete != null)
                {
                    this.DownloadVideoFeedComplete(this, new Library.DownloadCompleteEventArgs()
                    {
                        Cancelled = true,
                        Error = new Exception("Another Update process in progress")
                    });
                }
                return;
            }
            List<VeltaVio.Category> _TimesCategories = new List<VeltaVio.Category>();
            if (categories != null)
            {
                if (categories.Length > 0)
                {
                    foreach (Category item in categories)
                    {
                        _TimesCategories.Add(new Indigo.Quibbler.VeltaVio.Category()
                        {
                            CallbackName = item.CallbackName,
                            Name = item.Name
                        });
                    }
                }
            }
            List<Publication> _Publications = _GetPublications();
            foreach (Publication item in _Publications)
            {
                if (item.Title == publicationTitle)
                {
                    _rssReader = new RssReader();
                    _rssReader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(rssReader_VideoProgressChanged);
                    _rssReader.ReadTimesRssComplete += new RssReader.ReadTimesRssCompleteHandler(rssReader_VideoGalleryComplete);
                    _IsBusy = true;
                    if (_TimesCategories.Count == 0)
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, item.VideoCategoryUrl, String.Format(_LibraryPath + item.Folder), "videofeed.xml", _VideoItemCount, RssType.VideoGallery);
                    }
                    else
                    {
                        _rssReader.ReadTimesRSSAsync(item.Url, _TimesCategories.ToArray(), String.Format(_LibraryPath + item.Folder), "videofeed.xml",_VideoItemCount, RssType.VideoGallery);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Relays the reader's progress with this manager as the sender.
        /// </summary>
        void rssReader_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (DownloadNewsProgressChange != null)
            {
                DownloadNewsProgressChange(this, e);
            }
        }

        void rssReader_PhotoGalleryProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (DownloadPhotoProgressChange != null)
            {
                DownloadPhotoProgressChange(this, e);
            }
        }

        /// <summary>
        /// Unlike the news and photo relays, this passes the reader's own sender through rather
        /// than this manager.
        /// </summary>
        void rssReader_VideoProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (DownloadVideoProgressChange != null)
            {
                DownloadVideoProgressChange(sender, e);
            }
        }

        /// <summary>
        /// Completion of a news download, relayed with the reader's Categories copied into an
        /// array.
        /// </summary>
        void rssReader_ReadTimesRssComplete(object sender, Indigo.Quibbler.VeltaVio.DownloadCompleteEventArgs e)
        {
            // Cleared before the event is raised, so a subscriber may start the next download from
            // inside its handler.
            _IsBusy = false;
            try
            {
                // The news index is rebuilt on a separate thread, concurrently with the event
                // subscribers, so they may run before the rebuild finishes. If creating or
                // starting the thread throws, the rebuild runs synchronously instead.
                System.Threading.Thread t = new System.Threading.Thread(ReBuildNewsIndex);
                t.Start();
            }
            catch
            {
                ReBuildNewsIndex();
            }
            if (DownloadNewsDataComplete != null)
            {
                this.DownloadNewsDataComplete(this, new Library.DownloadCompleteEventArgs()
                {
                    Cancelled = e.Cancelled,
                    Error = e.Error,
                    Categories = e.Categories.ToArray()
                });
            }
        }
        /// <summary>
        /// Photo counterpart of the news completion; it rebuilds the photo-gallery index.
        /// </summary>
        void rssReader_PhotoGalleryComplete(object sender, Indigo.Quibbler.VeltaVio.DownloadCompleteEventArgs e)
        {
            _IsBusy = false;
            try
            {
                System.Threading.Thread t = new System.Threading.Thread(ReBuildPhotosIndex);
                t.Start();
            }
            catch
            {
                ReBuildPhotosIndex();
            }
            if (DownloadPhotoFeedComplete != null)
            {
                this.DownloadPhotoFeedComplete(this, new Library.DownloadCompleteEventArgs()
                {
                    Cancelled = e.Cancelled,
                    Error = e.Error,
                    Categories = e.Categories.ToArray()
                });
            }
        }
        /// <summary>
        /// Video completion only clears the busy flag and relays the result; it rebuilds no index.
        /// </summary>
        void rssReader_VideoGalleryComplete(object sender, Indigo.Quibbler.VeltaVio.DownloadCompleteEventArgs e)
        {
            _IsBusy = false;
            if (DownloadVideoFeedComplete != null)
            {
                this.DownloadVideoFeedComplete(this, new Library.DownloadCompleteEventArgs() 
                {
                    Cancelled = e.Cancelled,
                    Error = e.Error,
                    Categories = e.Categories.ToArray()
                });
            }
        }

        /// <summary>
        /// Cancels whatever reader was started last, whether news, photo or video, and does nothing
        /// if no download has been started yet.
        /// </summary>
        public void CancelDownloadNewsDataAsync()
        {
            if (_rssReader != null)
            {
                _rssReader.ReadTimesRSSCancel();
            }
        }
        
        /// <summary>
        /// Returns false when noOfDays is zero or negative, while a download is busy, or when an
        /// exception escapes (it is logged). Otherwise it returns true, even if nothing was
        /// removed, because Clean's result is not used.
        /// </summary>
        public bool CleanUp(int noOfDays)
        {
            if (noOfDays <= 0)
            {
                return false;
            }
            if (_IsBusy)
            {
                return false;
            }
            try
            {
                // Only immediate subfolders of Library are visited, and each is checked for all
                // three feed files. A missing Library folder throws here and ends in the catch
                // below.
                List<DirectoryInfo> _Folders = _GetFolders(_LibraryPath);
                foreach (DirectoryInfo item in _Folders)
                {
                    Clean(item.FullName + @"\feed.xml", noOfDays, RSSType.News);
                    Clean(item.FullName + @"\photofeed.xml", noOfDays, RSSType.PhotoGallery);
                    Clean(item.FullName + @"\videofeed.xml", noOfDays, RSSType.VideoGallery);
                }
            }
            catch (Exception ex)
            {
                Utilities.Log("Error in clean up", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if at least one item was removed. A missing file gives false, and a file
        /// that fails to load also gives false without being saved. Exceptions outside the guarded
        /// calls, such as a missing syncTime element, propagate to CleanUp and stop the remaining
        /// folders.
        /// </summary>
        private bool Clean(string file, int noOfDays, RSSType rssType)
        {
            bool result = false;
            // Both helpers are created on every call, even when the file does not exist.
            SearchManager _SearchManager = new SearchManager();
            Downloader.Downloader _Downloader = new Indigo.Quibbler.Downloader.Downloader();
            FileInfo fileInfo = new FileInfo(file);
            if (fileInfo.Exists)
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(fileInfo.FullName);
                }
                catch
                {
                    return result;
                }
                XmlNodeList channelList = doc.SelectNodes("pub/channel");
                // The channels are copied into a list first, because ReplaceChild below swaps
                // channel nodes in the live tree during the loop.
                foreach (XmlNode channel in channelList.Cast<XmlNode>().ToList())
                {
                    XmlNodeList itemList = channel.SelectNodes("item");
                    if (itemList != null)
                    {
                        foreach (XmlElement itemNode in itemList.Cast<XmlElement>().ToList())
                        {
                            // syncTime holds DateTime ticks. Example with noOfDays = 7: an item
                            // synced 8.5 days ago gives 8.5 > 7 and is removed, while one synced
                            // exactly 7.0 days ago stays.
                            if ((DateTime.Now - new DateTime(long.Parse(itemNode["syncTime"].InnerText))).TotalDays > noOfDays)
                            {
                                try
                                {
                                    // Only news and photo items have search-index entries removed;
                                    // video items are just dropped from the file. Index failures
                                    // are ignored, so the item is removed either way.
                                    if (rssType == RSSType.News)
                                    {
                                        _SearchManager.RemoveIndexItem(itemNode["title"].InnerText, SearchManager.SearchIndexType.News);
                                    }
                                    else if (rssType == RSSType.PhotoGallery)
                                    {
                                        _SearchManager.RemoveIndexItem(itemNode["title"].InnerText, SearchManager.SearchIndexType.PhotoGallery);
                                    }
                                }
                                catch
                                {

                                }
                                // Each slideshow image URL is deleted through the Downloader, and
                                // each failure is ignored.
                                foreach (XmlNode node in itemNode.SelectNodes("slideShow/image"))
                                {
                                    try
                                    {
                                        _Downloader.DeleteFile(node["url"].InnerText);
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Safe during the loop because it walks a copy of the SelectNodes
                                // list, which is read from the live tree as it goes.
                                channel.RemoveChild(itemNode);
                                result = true;
                            }
                        }
                    }
                    // Any channel left without items, including one that was already empty, is
                    // replaced by a deep clone whose lastSyncTime text is the literal "null".
                    itemList = channel.SelectNodes("item");
                    if (itemList == null || itemList.Count == 0)
                    {
                        XmlNode node = channel.CloneNode(true);
                        node["lastSyncTime"].InnerText = "null";
                        doc.DocumentElement.ReplaceChild(node, channel);
                    }
                }
                // The file is rewritten whenever it loaded, even if nothing changed; the result
                // still says false in that case.
                doc.Save(fileInfo.FullName);
            }
            return result;
        }

        #region Private Methods
        /// <summary>
        /// Every &lt;publication&gt; must have all six child elements, or this throws.
        /// AddSubscription always creates all six, empty when a value is null or empty, so an empty
        /// value reads as "".
        /// </summary>
        private List<Publication> _GetPublications()
        {
            XmlNodeList nodes = _SubcriptionDoc.SelectNodes("subscriptions/publication");
            List<Publication> result = new List<Publication>();
            foreach (XmlNode item in nodes)
            {
                Publication p = new Publication();
                p.Title = item["title"].InnerText;
                p.Folder = item["folder"].InnerText;
                p.Url = item["url"].InnerText;
                p.NewsCategoryUrl = item["categoryUrl"].InnerText;
                p.PhotoCategoryUrl = item["photoFeedUrl"].InnerText;
                p.VideoCategoryUrl = item["videoFeedUrl"].InnerText;
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// The publication's folder under Library is created before the entry is appended, and
        /// list.xml is saved at once, so the file on disk matches the in-memory document.
        /// </summary>
        private void AddSubscription(string title, string folder, string url, string categoryUrl, string photogalleryUrl, string videogalleryUrl)
        {
            XmlElement publicationElement = _CreateNewNode(_SubcriptionDoc, "publication", null);
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "title", title));
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "folder", folder));
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "url", url));
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "categoryUrl", categoryUrl));
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "photoFeedUrl", photogalleryUrl));
            publicationElement.AppendChild(_CreateNewNode(_SubcriptionDoc, "videoFeedUrl", videogalleryUrl));
            DirectoryInfo di = new DirectoryInfo(_LibraryPath + folder);
            if (!di.Exists)
            {
                di.Create();
            }
            _SubcriptionDoc.DocumentElement.AppendChild(publicationElement);
            _SubcriptionDoc.Save(_SubcriptionFileName);
        }

        /// <summary>
        /// A null or empty value leaves the element with no text content, so its InnerText later
        /// reads as "".
        /// </summary>
        private XmlElement _CreateNewNode(XmlDocument xmlDoc, string nodeName, string nodeInnerValue)
        {
            XmlElement result = xmlDoc.CreateElement(nodeName);
            if (!String.IsNullOrEmpty(nodeInnerValue))
            {
                result.InnerText = nodeInnerValue;
            }
            return result;
        }

        /// <summary>
        /// Throws DirectoryNotFoundException if the path is gone; otherwise returns only the
        /// immediate subdirectories.
        /// </summary>
        private List<DirectoryInfo> _GetFolders(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException();
            }
            return dir.GetDirectories().ToList();
        }

        /// <summary>
        /// This runs on a plain thread, where an escaping exception would end the process; the
        /// empty catch keeps index failures silent.
        /// </summary>
        private void ReBuildNewsIndex()
        {
            try
            {
                SearchManager sm = new SearchManager();
                sm.BuildIndex(SearchManager.SearchIndexType.News);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Photo-gallery counterpart of ReBuildNewsIndex, with the same silent catch.
        /// </summary>
        private void ReBuildPhotosIndex()
        {
            try
            {
                SearchManager sm = new SearchManager();
                sm.BuildIndex(SearchManager.SearchIndexType.PhotoGallery);
            }
            catch
            {
            }
        }
        #endregion
    }
}
