/*
 * One subscribed publication as parsed from list.xml: title, library subfolder, main feed URL, and
 * category URL for each feed kind.
 */
namespace Indigo.Quibbler.Library
{
    public class Publication
    {
        public string Title { get; set; }
        public string Folder { get; set; }
        public string Url { get; set; }
        public string NewsCategoryUrl { get; set; }
        public string PhotoCategoryUrl { get; set; }
        public string VideoCategoryUrl { get; set; }
    }
}
