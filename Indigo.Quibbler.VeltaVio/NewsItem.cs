/*
 * Plain data types that hold parsed feed content: a news item with its keyword, image, video and
 * paragraph lists, plus the category descriptor and the completion arguments that the reader fills
 * in and raises. The list properties of NewsItem start as empty lists, so a reader that never
 * assigns one still gets an empty list rather than null.
 */
using System.Collections.Generic;
namespace Indigo.Quibbler.VeltaVio
{
    public class NewsImage
    {
        public string Title { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// A public field, not a property; it stays false unless something sets it, and the reader
        /// writes it out as the isDownloaded element.
        /// </summary>
        public bool IsDownloaded;
    }

    public class DownloadCompleteEventArgs : System.EventArgs
    {
        public bool Cancelled { get; set; }

        public System.Exception Error { get; set; }

        /// <summary>
        /// The reader fills this with the category text of each category that returned at least one
        /// item during the run.
        /// </summary>
        public List<string> Categories { get; set; }
    }

    public class Category
    {
        /// <summary>
        /// Path segment placed after the base URL when a category's request URL is built; Name is
        /// what the stored feed file's channels are matched against, ignoring case.
        /// </summary>
        public string CallbackName { get; set; }
        public string Name { get; set; }
    }

    public class NewsItem
    {
        private List<string> _keywords = new List<string>();
        private List<NewsImage> _image = new List<NewsImage>();
        private List<NewsVideo> _videos = new List<NewsVideo>();
        private List<string> _article = new List<string>();

        public string NewsId { get; set; }
        public string Title { get; set; }
        public string Guid { get; set; }
        public string Author { get; set; }
        public string SubHeadlines { get; set; }
        public string PubDate { get; set; }
        public string SyncTime { get; set; }
        public string ServerSyncTime { get; set; }
        public string Rating { get; set; }

        public List<string> Keywords
        {
            get { return _keywords; }
            set { _keywords = value; }
        }

        public List<NewsImage> Images
        {
            get { return _image; }
            set { _image = value; }
        }

        public List<NewsVideo> Videos
        {
            get { return _videos; }
            set { _videos = value; }
        }

        public List<string> Article
        {
            get { return _article; }
            set { _article = value; }
        }
    }

    public class Link
    {
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class NewsVideo
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
