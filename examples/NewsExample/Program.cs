using System;
using System.Threading;
using Indigo.Quibbler.Library;

namespace Indigo.Quibbler.NewsExample
{
    /// <summary>
    /// Prints the publication and its news categories, downloads the news and searches it for the
    /// word given on the command line. Start the feed server stand-in first.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string searchText = args.Length > 0 ? args[0] : "climate";
            LibManager manager = new LibManager();
            Publication publication = manager.GetPublications()[0];
            Console.WriteLine("Publication: {0} ({1})", publication.Title, publication.Url);
            foreach (Category category in manager.GetCategories(publication.Title, RSSType.News))
            {
                Console.WriteLine("Category: {0}", category.Name);
            }

            ManualResetEvent done = new ManualResetEvent(false);
            manager.DownloadNewsProgressChange += (sender, e) => Console.WriteLine("Progress: {0}%", e.ProgressPercentage);
            manager.DownloadNewsDataComplete += (sender, e) =>
            {
                Console.WriteLine("Downloaded: {0}", e.Error != null ? e.Error.Message : String.Join(", ", e.Categories));
                done.Set();
            };
            manager.DownloadNewsDataAsync(publication.Title, null);
            done.WaitOne();
            Console.WriteLine("Stored feed: {0}", manager.GetDownloadedData(publication.Title, RSSType.News));

            // The search index is rebuilt on a thread of its own after the download, so the search
            // is tried again until the index is there.
            string[] results = null;
            for (int i = 0; results == null && i < 20; i++)
            {
                try
                {
                    results = new SearchManager().Search(searchText, null, SearchManager.SearchType.FullText, SearchManager.SearchIndexType.News);
                }
                catch
                {
                    Thread.Sleep(500);
                }
            }
            foreach (string result in results ?? new string[0])
            {
                Console.WriteLine("Found: {0}", System.Xml.Linq.XElement.Parse(result).Element("title").Value);
            }
        }
    }
}
