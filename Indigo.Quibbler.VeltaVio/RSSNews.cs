using System.Collections.Generic;
namespace Indigo.Quibbler.VeltaVio
{
    /// <summary>
    /// Items read from one category's feed; PubDate holds the first item's server sync time and
    /// becomes the category's lastSyncTime.
    /// </summary>
    public class RSSNews
    {
        public string Category { get; set; }
        public string PubDate { get; set; }
        public List<NewsItem> Items { get; set; }
    }
}
