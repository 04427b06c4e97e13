namespace Indigo.Quibbler.VeltaVio
{
    /// <summary>
    /// Kind of feed read; it picks the local feed file whose lastSyncTime is sent back.
    /// </summary>
    public enum RssType
    {
        News,
        PhotoGallery,
        VideoGallery
    }
}
