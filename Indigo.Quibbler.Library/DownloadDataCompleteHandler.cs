/*
 * Delegate type for IManager's news, photo and video download-complete events.
 */
namespace Indigo.Quibbler.Library
{
    public delegate void DownloadDataCompleteHandler(object sender, DownloadCompleteEventArgs e);
}
