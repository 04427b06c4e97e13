namespace Indigo.Quibbler.Downloader
{
    /// <summary>
    /// State of a stored file as the Downloader records it.
    /// </summary>
    public enum Status
    {
        Completed,
        Failed
    }
}
