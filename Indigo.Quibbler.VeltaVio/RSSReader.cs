/*
 * Downloads one XML feed per category on a BackgroundWorker, turns each response into NewsItem
 * objects and merges them into a feed file under the library folder, raising progress and
 * completion events. A ReadTimesRSSAsync overload packs its arguments into RssReaderParams and
 * starts the worker. StartReadingRSS then resolves the categories, builds each request URL from
 * the lastSyncTime that the feed file holds for that category, parses items with the _Get helpers
 * and passes them to _GenerateXML, which rebuilds item elements with the _Create helpers. The
 * store paths and the downloader are instance fields set by the worker, so one reader runs one
 * download at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Threading;
using Indigo.Quibbler.Downloader;

namespace Indigo.Quibbler.VeltaVio
{
    public class RssReader
    {
        /// <summary>
        /// Set by ReadTimesRSSCancel and read only between categories in StartReadingRSS, so a
        /// category already downloading finishes before the stop takes effect; each start resets
        /// it.
        /// </summary>
        private bool IsCancelled;
        /// <summary>
        /// Created anew by each run on the worker thread, with its DataStorePath set to the temp
        /// folder.
        /// </summary>
        private Downloader.Downloader _downloader;
        public delegate void ReadTimesRssCompleteHandler(object sender, DownloadCompleteEventArgs e);
        /// <summary>
        /// Created lazily on the first start and reused for every later run, which is why the
        /// handlers are detached and reattached on each start.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Both paths are filled in by StartReadingRSS from the run's parameters and end with a
        /// backslash; _GetLatestDateTime and _GenerateXML build their feed and backup file paths
        /// from the library one.
        /// </summary>
        private string _TempDataStorePath { get; set; }
        private string _EdtnDataStorePath { get; set; }


        public event ProgressChangedEventHandler ProgressChanged;
        public event ReadTimesRssCompleteHandler ReadTimesRssComplete;

        /// <summary>
        /// Argument bundle handed to RunWorkerAsync; one overload sets CategoryUrl and the other
        /// sets Categories.
        /// </summary>
        private class RssReaderParams
        {
            public string BaseURL { get; set; }
            public Category[] Categories { get; set; }
            public string CategoryUrl { get; set; }
            public string TempDataStorePath { get; set; }
            public string LibStorePath { get; set; }
            public string FeedFileName { get; set; }
            /// <summary>
            /// Chooses which stored file (feed.xml, photofeed.xml or videofeed.xml) supplies the
            /// last sync time used in each category URL.
            /// </summary>
            public RssType RSSType = RssType.News;
            /// <summary>
            /// Number of items requested per category; it becomes the last segment of each request
            /// URL.
            /// </summary>
            public int ItemCount = 10;
        }


        /// <summary>
        /// Starts a run whose category list is fetched from categoryUrl on the worker thread, and
        /// returns at once. While an earlier run is still in progress the call does nothing and
        /// raises no event.
        /// </summary>
        public void ReadTimesRSSAsync(string baseUrl, string categoryUrl, string libStorePath, string feedFileName,int itemCountToDownload, RssType rssType)
        {
            if (bgWorker == null)
            {
                bgWorker = new BackgroundWorker();
            }

            // A start made during a run is dropped, not queued.
            if (!bgWorker.IsBusy)
            {
                // Removing before adding leaves exactly one subscription per handler even though
                // the same worker is reused across runs; removing a handler that is not attached
                // has no effect.
                bgWorker.DoWork -= new DoWorkEventHandler(StartReadingRSS);
                bgWorker.DoWork += new DoWorkEventHandler(StartReadingRSS);
                bgWorker.ProgressChanged -= new ProgressChangedEventHandler(bgWorker_ProgressChanged);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ReadingRSSComplete);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadingRSSComplete);


                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;

                // Normalising here puts the temp folder inside the library folder: C:\lib becomes
                // C:\lib\ and the temp path C:\lib\temp.
                if (!libStorePath.EndsWith(@"\"))
                {
                    libStorePath += @"\";
                }


                //The feed xml and photo feed xml all go in temp diectory
                string tempDataStorePath = libStorePath + @"temp";

                // Reset before starting, so that a cancel from an earlier run does not stop this
                // one.
                IsCancelled = false;
                bgWorker.RunWorkerAsync(new RssReaderParams(){LibStorePath = libStorePath,
                                                              BaseURL = baseUrl,
                                                              CategoryUrl = categoryUrl,
                                                              TempDataStorePath = tempDataStorePath,
                                                              FeedFileName = feedFileName,
                                                              RSSType = rssType,
                                                              ItemCount = itemCountToDownload});
            }
        }

        /// <summary>
        /// Same as the other overload, but the caller supplies the categories. A null or empty
        /// array makes the worker fall back to CategoryUrl, which this overload does not set.
        /// </summary>
        public void ReadTimesRSSAsync(string baseUrl, Category[] categories, string libStorePath, string feedFileName, int itemCountToDownload, RssType rssType)
        {
            if (bgWorker == null)
            {
                bgWorker = new BackgroundWorker();
            }

            if (!bgWorker.IsBusy)
            {
                bgWorker.DoWork -= new DoWorkEventHandler(StartReadingRSS);
                bgWorker.DoWork += new DoWorkEventHandler(StartReadingRSS);
                bgWorker.ProgressChanged -= new ProgressChangedEventHandler(bgWorker_ProgressChanged);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ReadingRSSComplete);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadingRSSComplete);

                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = true;

                if (!libStorePath.EndsWith(@"\"))
                {
                    libStorePath += @"\";
                }


                //The feed xml and photo feed xml all go in temp diectory
                string tempDataStorePath = libStorePath + @"temp";

                IsCancelled = false;
                bgWorker.RunWorkerAsync(new RssReaderParams()
                {
                    LibStorePath = libStorePath,
                    BaseURL = baseUrl,
                    Categories = categories,
                    TempDataStorePath = tempDataStorePath,
                    FeedFileName = feedFileName,
                    RSSType = rssType,
                    ItemCount = itemCountToDownload
                });
            }
        }


        /// <summary>
        /// Requests a stop. The worker sees it only when it reaches the next category, and the
        /// completion event then carries Cancelled = true. Before the first start this does
        /// nothing.
        /// </summary>
        public void ReadTimesRSSCancel()
        {
            if (bgWorker != null)
            {
                bgWorker.CancelAsync();
                IsCancelled = true;
            }
        }

        /// <summary>
        /// Body of the worker thread. Every exception is caught and stored in the result's Error,
        /// and e.Cancel is never set, so the completed arguments expose Result without throwing. A
        /// run stopped by cancel returns before _GenerateXML, so the categories it has already
        /// parsed are not saved.
        /// </summary>
        private void StartReadingRSS(object sender, DoWorkEventArgs e)
        {
            // Built up during the run and handed back through e.Result in every outcome.
            DownloadCompleteEventArgs doneEvents = new DownloadCompleteEventArgs();
            doneEvents.Cancelled = false;
            doneEvents.Error = null;
            doneEvents.Categories = new List<string>();

            try
            {
                RssReaderParams param = e.Argument as RssReaderParams;

                // Categories are fetched only when none were passed in; a failed fetch yields an
                // empty array, and the run then downloads nothing.
                if (param.Categories == null || param.Categories.Length == 0)
                {
                    param.Categories = _GetCategories(param.CategoryUrl);
                }


                // Kept in fields because _GetLatestDateTime and _GenerateXML read them without
                // parameters.
                _TempDataStorePath = param.TempDataStorePath;
                _EdtnDataStorePath = param.LibStorePath;

                if (!_TempDataStorePath.EndsWith(@"\"))
                {
                    _TempDataStorePath += @"\";
                }
                if (!_EdtnDataStorePath.EndsWith(@"\"))
                {
                    _EdtnDataStorePath += @"\";
                }

                // The temp folder, the library folder and its Images subfolder are created if
                // absent before anything is downloaded.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(_TempDataStorePath);
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                dirInfo = new System.IO.DirectoryInfo(_EdtnDataStorePath);
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                dirInfo = new System.IO.DirectoryInfo(_EdtnDataStorePath + "Images");
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                //Downloader.DataStorePath is used as TempDataStorePath
                _downloader = new Downloader.Downloader();
                _downloader.DataStorePath = _TempDataStorePath;

                try
                {
                    _downloader.DeleteFile(param.BaseURL);
                }
                catch { }

                // One document is reused for every category, and each Load replaces its whole
                // content. A null XmlResolver stops external DTDs and entities from being fetched
                // while loading.
                XmlDocument resultDoc = new XmlDocument();
                resultDoc.XmlResolver = null;
                List<RSSNews> rssNewsList = new List<RSSNews>();
                // Each category's share of the 0-100 range; for example, 4 categories give 25
                // each. With no categories the loop never runs, so the infinite result of dividing
                // by zero is never used.
                Double percentPerCategory = (1 / Convert.ToDouble(param.Categories.Length)) * 100;
                // Starts at -1 because it is incremented at the top of each pass, which gives the
                // first category index 0.
                int curCatIndex = -1;
                Double lastPercentage = 0;

                foreach (Category category in param.Categories)
                {
                    curCatIndex++;


                    // Checked once per category. Returning here leaves the already parsed
                    // rssNewsList unsaved.
                    if (IsCancelled)
                    {
                        doneEvents.Cancelled = true;
                        e.Result = doneEvents;
                        return;
                    }
                    string resultURL = string.Empty;
                    // The URL is BaseURL + CallbackName + "/" + last sync time + "/" + ItemCount.
                    // For example, base B/, callback top, no stored time and 10 items give
                    // B/top/null/10, because _GetLatestDateTime returns the text null when it has
                    // nothing.
                    resultURL = string.Format(param.BaseURL + category.CallbackName + "/" + _GetLatestDateTime(category.Name, param.RSSType) + "/" + param.ItemCount);

                    string documentDataStorePath = string.Empty;

                    try
                    {

                        _downloader.DeleteFile(resultURL);
                    }
                    catch { }
                    try
                    {
                        _downloader.DataStorePath = _TempDataStorePath;
                        // GetLocalPath receives the URL as both arguments and returns the local
                        // file path. Any exception skips this category, so its share of the
                        // progress is never reported.
                        documentDataStorePath = _downloader.GetLocalPath(resultURL, resultURL);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Only the underlying file stream reaches XmlDocument, which works out the
                    // encoding from the file's bytes and declaration.
                    System.IO.Stream stream = new System.IO.StreamReader(documentDataStorePath, System.Text.Encoding.Unicode).BaseStream;
                    // A response that is not valid XML is skipped; the stream is closed once
                    // it is read, either way.
                    try
                    {
                        resultDoc.Load(stream);
                    }
                    catch
                    {
                        stream.Close();
                        continue;
                    }
                    stream.Close();

                    // The response must have a pub root with a channel child. Without one,
                    // categoryNode is null, the next line throws, and the outer catch ends the
                    // whole run with Error set.
                    XmlNode categoryNode = resultDoc.SelectSingleNode("pub/channel");
                    RSSNews rssNews = new RSSNews();
                    rssNews.Category = _GetInnerValue(categoryNode["category"]);
                    List<NewsItem> newsItemList = new List<NewsItem>();
                    rssNews.Items = newsItemList;
                    // Items are read in document order. Progress divides by this count, which is
                    // above zero whenever the loop body runs.
                    XmlNodeList itemsNodeList = categoryNode.SelectNodes("item");
                    Double newsCount = 0;

                    foreach (XmlNode itemNode in itemsNodeList)
                    {
                        NewsItem newsItem = new NewsItem();
                        newsItem.Title = _GetInnerValue(itemNode["title"]);
                        newsItem.NewsId = _GetInnerValue(itemNode["id"]);
                        // A new Guid is made for every parsed item on every run, so an item
                        // replaced in the feed file gets a different guid each time.
                        newsItem.Guid = System.Guid.NewGuid().ToString();
                        newsItem.SubHeadlines = _GetInnerValue(itemNode["caption"]);
                        newsItem.PubDate = _GetInnerValue(itemNode["pubDate"]);
                        newsItem.ServerSyncTime = _GetInnerValue(itemNode["syncTime"]);

                        // Without a rating element Rating stays null, which _CreateNewsItemNode
                        // later writes as an empty rating element.
                        if (itemNode["rating"] != null)
                        {
                            newsItem.Rating = _GetInnerValue(itemNode["rating"]);
                        }
                        newsItem.Author = _GetInnerValue(itemNode["byLine"]);
                        // The _Get helpers return an empty list for a missing element. However,
                        // _GetImages and _GetVideos throw when an image or video lacks url or
                        // caption, and that ends the run through the outer catch.
                        newsItem.Article = _GetArticle(itemNode["description"]);
                        newsItem.Images = _GetImages(itemNode["slideShow"]);

                        // Without a videos element the item keeps the empty list from NewsItem's
                        // field initializer.
                        if (itemNode["videos"] != null)
                        {
                            newsItem.Videos = _GetVideos(itemNode["videos"]);
                        }

                        newsItem.Keywords = _GetKeywords(itemNode["keywords"]);
                        newsItemList.Add(newsItem);

                        newsCount++;

                        // Overall percent = items done in this category / category item count *
                        // share + share * category index; with 4 categories, item 5 of 10 in the
                        // third gives 0.5*25 + 25*2 = 62.5, reported as 62. It is rounded to six
                        // places first, so that a last item's 99.99999999999999 is reported as 100.
                        Double currentPercentage = (((newsCount / itemsNodeList.Count) * percentPerCategory) + (percentPerCategory * curCatIndex));

                        if (lastPercentage != currentPercentage)
                        {
                            lastPercentage = currentPercentage;
                            // ReportProgress throws unless WorkerReportsProgress is true, which
                            // both start methods set.
                            bgWorker.ReportProgress((int)Math.Round(currentPercentage, 6));
                        }
                    }

                    // A category with no items is left out of both the result and the feed file.
                    // Its stored lastSyncTime stays unchanged, so the next run's URL for it
                    // carries the same time again.
                    if (rssNews.Items != null && rssNews.Items.Count > 0)
                    {
                        // The first item's server sync time becomes the channel's lastSyncTime in
                        // _GenerateXML, and through it the time segment of this category's next
                        // request URL.
                        rssNews.PubDate = rssNews.Items.First().ServerSyncTime;
                        rssNewsList.Add(rssNews);
                        doneEvents.Categories.Add(rssNews.Category);
                    }
                    // Unlike the earlier deletes this one is not wrapped in a try, so an exception
                    // here ends the remaining categories through the outer catch.
                    _downloader.DeleteFile(resultURL);
                }

                //Generate XML
                _GenerateXML(rssNewsList, param.FeedFileName);

            }
            catch (Exception ex)
            {
                // Exceptions from _GenerateXML also land here. Because it saves per category, the
                // categories it merged before the failure stay written.
                doneEvents.Error = ex;
                e.Result = doneEvents;
            }

            e.Result = doneEvents;
        }

        /// <summary>
        /// Re-raises worker progress with this reader as the sender. BackgroundWorker delivers it
        /// through the synchronisation context captured when the run started, so UI handlers
        /// receive it on the starting thread when that thread has one.
        /// </summary>
        void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Passes on the DownloadCompleteEventArgs built by StartReadingRSS; Cancelled and Error on
        /// the BackgroundWorker's own arguments are not consulted.
        /// </summary>
        private void ReadingRSSComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ReadTimesRssComplete != null)
            {
                ReadTimesRssComplete(this, e.Result as DownloadCompleteEventArgs);
            }
        }

        /// <summary>
        /// Downloads the category list and reads the callBackName and categoryName attributes of
        /// each publication/category element. Every failure is swallowed: the method returns the
        /// categories read before the failure, or an empty array. An element missing either
        /// attribute therefore ends the reading at that element.
        /// </summary>
        private Category[] _GetCategories(string categoryUrl)
        {
            List<Category> categories = new List<Category>();
            try
            {
                // This downloader is given no DataStorePath, unlike the one used for the category
                // feeds.
                Downloader.Downloader downloader = new Downloader.Downloader();
                try
                {
                    downloader.DeleteFile(categoryUrl);
                }
                catch { }
                string localPath = downloader.GetLocalPath(categoryUrl, categoryUrl);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(localPath);

                XmlNodeList xmlNodes = xmlDoc.SelectNodes("publication/category");
                foreach (XmlNode node in xmlNodes)
                {
                    categories.Add(new Category() { CallbackName = node.Attributes["callBackName"].Value, Name = node.Attributes["categoryName"].Value });
                }

                try
                {
                    downloader.DeleteFile(categoryUrl);
                }
                catch { }
            }
            catch
            {
            }

            return categories.ToArray();
        }

        /// <summary>
        /// Loads an existing feed file, calls DeleteFileByTag with the guid text of each item in
        /// every channel, then deletes the file. A file that does not parse is left in place and
        /// nothing is deleted. A failure for one item is ignored, and the other items continue.
        /// </summary>
        private void _DeleteFile(string fileName)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            if (fileInfo.Exists)
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(fileInfo.FullName);
                }
                catch
                {
                    return;
                }

                XmlNodeList categoryNodeList = xmlDoc.SelectNodes("pub/channel");

                foreach (XmlNode categoryNode in categoryNodeList)
                {
                    XmlNodeList itemNodes = categoryNode.SelectNodes("item");
                    foreach (XmlElement itemNode in itemNodes)
                    {
                        Downloader.Downloader downloader = new Downloader.Downloader();
                        try
                        {
                            downloader.DeleteFileByTag(itemNode["guid"].InnerText);
                        }
                        catch { }
                    }
                }
                fileInfo.Delete();
            }
        }



        /// <summary>
        /// Returns the lastSyncTime text stored for a category in the file chosen by rssType. When
        /// the file is missing or unreadable, or has no matching channel, it returns the literal
        /// text null. The result goes straight into the request URL.
        /// </summary>
        private string _GetLatestDateTime(string category, RssType rssType)
        {
            string fileName = string.Empty;
            // Any other RssType value leaves the file name empty, so Load throws and the text null
            // is returned.
            if (rssType == RssType.News)
            {
                fileName = string.Format(_EdtnDataStorePath + @"feed.xml");
            }
            else if (rssType == RssType.PhotoGallery)
            {
                fileName = string.Format(_EdtnDataStorePath + @"photofeed.xml");
            }
            else if (rssType == RssType.VideoGallery)
            {
                fileName = string.Format(_EdtnDataStorePath + @"videofeed.xml");
            }

            //Check if file exists but it empty
            XmlDocument feedXmlDoc = new XmlDocument();

            try
            {
                feedXmlDoc.Load(fileName);
            }
            catch
            {
                return "null";
            }

            XmlNodeList categoryNodes = feedXmlDoc.DocumentElement.SelectNodes("channel");
            XmlNode categoryNode = GetCategoryNode(categoryNodes, category);

            if (categoryNode == null)
            {
                return "null";
            }

            // A matching channel without a lastSyncTime child makes the indexer return null, and
            // this line then throws.
            return categoryNode["lastSyncTime"].InnerText;
        }

        /// <summary>
        /// A linear search on the text of each channel's category child, ignoring case; the first
        /// match wins, and a channel without that child throws.
        /// </summary>
        private XmlNode GetCategoryNode(XmlNodeList xmlNodeList, string category)
        {
            foreach (XmlElement node in xmlNodeList)
            {
                if (node["category"].InnerText.ToUpper() == category.ToUpper())
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// One string per paragraph child, in document order; a missing description gives an empty
        /// list.
        /// </summary>
        private List<string> _GetArticle(XmlElement descriptionNode)
        {
            List<string> article = new List<string>();
            if (descriptionNode == null)
            {
                return article;
            }
            XmlNodeList paragraphNodes = descriptionNode.SelectNodes("paragraph");

            foreach (XmlNode paragraphNode in paragraphNodes)
            {
                article.Add(paragraphNode.InnerText);
            }
            return article;
        }

        /// <summary>
        /// Each image needs url and caption children. IsDownloaded is left false for every image
        /// parsed here.
        /// </summary>
        private List<NewsImage> _GetImages(XmlElement slideShowNode)
        {
            List<NewsImage> images = new List<NewsImage>();
            if (slideShowNode == null)
            {
                return images;
            }
            XmlNodeList imageNodes = slideShowNode.SelectNodes("image");
            foreach (XmlNode imageNode in imageNodes)
            {
                NewsImage image = new NewsImage();
                image.Url = imageNode["url"].InnerText;
                image.Title = imageNode["caption"].InnerText;
                images.Add(image);
            }
            return images;
        }

        /// <summary>
        /// Each video needs url and caption children; a missing videos element gives an empty list.
        /// </summary>
        private List<NewsVideo> _GetVideos(XmlElement videosNode)
        {
            if (videosNode == null)
            {
                return new List<NewsVideo>();
            }
            List<NewsVideo> videos = new List<NewsVideo>();
            XmlNodeList videoNodes = videosNode.SelectNodes("video");

            foreach (XmlNode videoNode in videoNodes)
            {
                NewsVideo video = new NewsVideo();
                video.Url = videoNode["url"].InnerText;
                video.Title = videoNode["caption"].InnerText;
                videos.Add(video);
            }
            return videos;
        }

        /// <summary>
        /// Keyword elements with empty text are dropped, so they are not carried into the feed
        /// file.
        /// </summary>
        private List<string> _GetKeywords(XmlElement keywordsNode)
        {
            List<string> keywords = new List<string>();

            if (keywordsNode != null)
            {
                XmlNodeList keywordNodes = keywordsNode.SelectNodes("keyword");

                foreach (XmlNode keywordNode in keywordNodes)
                {
                    if (!string.IsNullOrEmpty(keywordNode.InnerText))
                    {
                        keywords.Add(keywordNode.InnerText);
                    }
                }
            }
            return keywords;
        }

        /// <summary>
        /// Turns a missing element into an empty string by catching the null dereference. This
        /// keeps NewsId, Title and SubHeadlines non-null for the Trim calls in _GenerateXML.
        /// </summary>
        private string _GetInnerValue(XmlElement xmlElement)
        {
            try
            {
                return xmlElement.InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A null or empty value leaves the element with no text, and its InnerText then reads back
        /// as an empty string.
        /// </summary>
        private XmlElement _CreateNewNode(XmlDocument xmlDoc, string nodeName, string nodeInnerValue)
        {
            XmlElement xmlElement = xmlDoc.CreateElement(nodeName);
            if (!string.IsNullOrEmpty(nodeInnerValue))
            {
                xmlElement.InnerText = nodeInnerValue;
            }
            return xmlElement;
        }


        /// <summary>
        /// Rebuilds an item under the element names the feed file uses: byLine is written as author
        /// and description as article. syncTime holds the local write time in DateTime ticks, while
        /// serverSyncTime keeps the server's value. keywords and slideShow are written even when
        /// empty, but videos only when there is at least one.
        /// </summary>
        private XmlElement _CreateNewsItemNode(XmlDocument xmlDoc, NewsItem newsItem)
        {
            XmlElement itemNode = _CreateNewNode(xmlDoc, "item", null);
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "id", newsItem.NewsId));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "title", newsItem.Title));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "guid", newsItem.Guid));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "caption", newsItem.SubHeadlines));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "author", newsItem.Author));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "pubDate", newsItem.PubDate));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "syncTime", DateTime.Now.Ticks.ToString()));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "serverSyncTime", newsItem.ServerSyncTime));
            itemNode.AppendChild(_CreateNewNode(xmlDoc, "rating", newsItem.Rating));

            XmlElement keywordsNode = _CreateNewNode(xmlDoc, "keywords", null);
            if (newsItem.Keywords != null)
            {
                foreach (string keyWord in newsItem.Keywords)
                {
                    keywordsNode.AppendChild(_CreateNewNode(xmlDoc, "keyword", keyWord));
                }
            }
            itemNode.AppendChild(keywordsNode);

            XmlElement articleNode = _CreateNewNode(xmlDoc, "article", null);
            foreach (string paragraph in newsItem.Article)
            {
                articleNode.AppendChild(_CreateNewNode(xmlDoc, "paragraph", paragraph));
            }
            itemNode.AppendChild(articleNode);

            XmlElement slideShowNode = _CreateNewNode(xmlDoc, "slideShow", null);
            if (newsItem.Images != null)
            {
                foreach (NewsImage image in newsItem.Images)
                {
                    slideShowNode.AppendChild(_CreateImageNode(xmlDoc, image));
                }
            }
            itemNode.AppendChild(slideShowNode);

            if (newsItem.Videos != null && newsItem.Videos.Count > 0)
            {
                XmlElement videoNode = _CreateNewNode(xmlDoc, "videos", null);
                foreach (NewsVideo video in newsItem.Videos)
                {
                    videoNode.AppendChild(_CreateVideoNode(xmlDoc, video));
                }
                itemNode.AppendChild(videoNode);
            }
            return itemNode;
        }

        private XmlNode _CreateVideoNode(XmlDocument xmlDoc, NewsVideo video)
        {

            XmlElement videoNode = _CreateNewNode(xmlDoc, "video", null);
            if (video != null)
            {
                videoNode.AppendChild(_CreateNewNode(xmlDoc, "url", video.Url));
                videoNode.AppendChild(_CreateNewNode(xmlDoc, "caption", video.Title));
            }
            return videoNode;
        }

        private XmlElement _CreateImageNode(XmlDocument xmlDoc, NewsImage image)
        {
            XmlElement imageNode = _CreateNewNode(xmlDoc, "image", null);
            if (image != null)
            {
                imageNode.AppendChild(_CreateNewNode(xmlDoc, "url", image.Url));
                imageNode.AppendChild(_CreateNewNode(xmlDoc, "caption", image.Title));
                // Written as True or False by bool.ToString.
                imageNode.AppendChild(_CreateNewNode(xmlDoc, "isDownloaded", image.IsDownloaded.ToString()));
            }
            return imageNode;
        }

        /// <summary>
        /// Loads or creates the feed file, merges each category's items into its channel element,
        /// then saves the document to the backup file and copies that over the feed file. The save
        /// and copy run once per category inside the loop, so an exception partway through leaves
        /// the earlier categories already written.
        /// </summary>
        private void _GenerateXML(List<RSSNews> rssNewsList, string feedFileName)
        {
            if (feedFileName == null)
            {
                feedFileName = "feed.xml";
            }

            // feedFileName is appended to the library path as given: feed.xml becomes
            // C:\lib\feed.xml, and its backup C:\lib\backUpfeed.xml.
            string feedFilePath = string.Format(_EdtnDataStorePath + feedFileName);

            XmlDocument xmlDoc = new XmlDocument();

            // Counts only failed deletes and general load errors; a successful delete of a corrupt
            // file does not count.
            int retryCount = 0;
            // The backup is restored only on the first corrupt load. If the feed and the backup
            // are both corrupt, pass one deletes the feed and copies the backup in, pass two finds
            // the copy corrupt and deletes it, and pass three finds no file and creates an empty
            // pub document.
            Boolean isFirstTime = true;

            // Missing file: a file with only an empty "pub" root is created and loaded. Corrupt
            // XML: the file is deleted and, the first time only, restored from the backup; a
            // failed delete counts as a retry. Other errors: retried up to 10 times, 200 ms apart.
            do
            {
                try
                {
                    xmlDoc.Load(feedFilePath);
                }
                catch (System.IO.FileNotFoundException)
                {
                    // XmlTextWriter.Close writes the end of the still open pub element, so the new
                    // file holds a complete, empty root.
                    System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(feedFilePath, System.Text.Encoding.UTF8);
                    writer.Formatting = Formatting.Indented;

                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='ISO-8859-1'");
                    writer.WriteStartElement("pub");
                    writer.Close();

                    xmlDoc.Load(feedFilePath);
                    // continue jumps to the while test with retryCount unchanged, so the next pass
                    // loads the new file and breaks out.
                    continue;
                }
                catch (System.Xml.XmlException)
                {
                    try
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(feedFilePath);
                        fileInfo.Delete();
                        if (isFirstTime)
                        {
                            isFirstTime = false;
                            string backUpFileName = string.Format(_EdtnDataStorePath + "backUp" + feedFileName);
                            fileInfo = new System.IO.FileInfo(backUpFileName);
                            if (fileInfo.Exists)
                            {
                                fileInfo.CopyTo(feedFilePath);
                            }
                        }
                    }
                    catch
                    {
                        retryCount = retryCount + 1;
                    }
                    continue;
                }
                catch
                {
                    retryCount = retryCount + 1;
                    // Any other failure, such as the file being locked, waits 200 ms before the
                    // next attempt.
                    Thread.Sleep(200);
                    continue;
                }
                break;
            } while (retryCount < 10);

            // If all ten attempts fail, xmlDoc has no pub root, rootNode is null, and the next
            // line throws into StartReadingRSS's catch.
            XmlNode rootNode = xmlDoc.SelectSingleNode("pub");

            XmlNodeList categoryNodes = rootNode.SelectNodes("channel");
            foreach (RSSNews rssNews in rssNewsList)
            {
                // Matched ignoring case, so names that differ only in case share one channel.
                XmlNode categoryNode = GetCategoryNode(categoryNodes, rssNews.Category);

                if (categoryNode == null)
                {
                    // A new category gets a channel with category and lastSyncTime children, the
                    // two children that GetCategoryNode and _GetLatestDateTime read.
                    categoryNode = rootNode.AppendChild(_CreateNewNode(xmlDoc, "channel", null));
                    categoryNode.AppendChild(_CreateNewNode(xmlDoc, "category", rssNews.Category));
                    categoryNode.AppendChild(_CreateNewNode(xmlDoc, "lastSyncTime", rssNews.PubDate));
                }
                else
                {
                    // Overwritten without comparison, using the first item's server sync time.
                    categoryNode["lastSyncTime"].InnerText = rssNews.PubDate;
                }

                foreach (NewsItem currItem in rssNews.Items)
                {
                    //Id is present(NewsML)
                    if (!string.IsNullOrEmpty(currItem.NewsId.Trim()))
                    {
                        // Existing items are matched by id text, ignoring case. Only the first
                        // match is replaced, and it is replaced in place, so its position in the
                        // channel is kept.
                        IEnumerable<XmlNode> idList = from XmlNode nodeItem in categoryNode.SelectNodes("item") select nodeItem;

                        var results = from XmlNode nodeItem in idList where nodeItem.SelectSingleNode("id").InnerText.Equals(currItem.NewsId, StringComparison.OrdinalIgnoreCase) select nodeItem;

                        //Update the existing NewsML item
                        if (results.ToList<XmlNode>().Count > 0)
                        {
                            categoryNode.ReplaceChild(_CreateNewsItemNode(xmlDoc, currItem), results.ToList<XmlNode>()[0]);
                        }
                        //Create a new NewsML item
                        else
                        {
                            categoryNode.AppendChild(_CreateNewsItemNode(xmlDoc, currItem));
                        }

                    }
                    //ID is not present(NewsML) and title is present(NewsML)
                    else if (!string.IsNullOrEmpty(currItem.Title.Trim()))
                    {
                        // A whitespace-only caption is reduced to empty so that it equals the
                        // empty caption element stored for it; a caption of two spaces is written
                        // and compared as empty.
                        if (string.IsNullOrEmpty(currItem.SubHeadlines.Trim()))
                        {
                            currItem.SubHeadlines = string.Empty;
                        }

                        IEnumerable<XmlNode> titleList = from XmlNode nodeItem in categoryNode.SelectNodes("item") select nodeItem;

                        // Without an id, the title and caption together identify an item, both
                        // compared ignoring case.
                        var results = from XmlNode nodeItem in titleList where nodeItem.SelectSingleNode("title").InnerText.Equals(currItem.Title, StringComparison.OrdinalIgnoreCase) && nodeItem.SelectSingleNode("caption").InnerText.Equals(currItem.SubHeadlines, StringComparison.OrdinalIgnoreCase) select nodeItem;
                        //Update the existing NewsML item
                        if (results.ToList<XmlNode>().Count > 0)
                        {
                            categoryNode.ReplaceChild(_CreateNewsItemNode(xmlDoc, currItem), results.ToList<XmlNode>()[0]);
                        }
                        //Create a new NewsML item
                        else
                        {
                            categoryNode.AppendChild(_CreateNewsItemNode(xmlDoc, currItem));
                        }

                    }
                    //Title or ID is not present(NewsML) then add it without any check
                    else
                    {
                        // With nothing to match on, each such item is appended again on every run.
                        categoryNode.AppendChild(_CreateNewsItemNode(xmlDoc, currItem));
                    }
                }

                //Save it in backup file.
                string backupPath = string.Format(_EdtnDataStorePath + "backUp" + feedFileName);
                // The merged document goes to the backup first and is then copied over the feed
                // file, so the backup holds the last completed save that the corrupt-file recovery
                // above restores from.
                xmlDoc.Save(backupPath);

                System.IO.FileInfo backUpfileInfo = new System.IO.FileInfo(backupPath);

                retryCount = 0;
                do
                {
                    try
                    {
                        // Overwrites the feed file, trying up to 10 times 200 ms apart and logging
                        // each failure. After the tenth failure the feed file keeps its old
                        // content while the backup holds the new one.
                        backUpfileInfo.CopyTo(feedFilePath, true);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Utilities.Log("Error in copying feed from temp to original file", ex);
                        retryCount = retryCount + 1;
                        Thread.Sleep(200);
                    }
                } while (retryCount < 10);
            }
        }
    }
}
