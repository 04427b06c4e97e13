#region NameSpaces
using System.ComponentModel; 
#endregion

namespace Indigo.Quibbler.Library {
    /// <summary>
    /// Defines the interface methods for the manager
    /// </summary>
    public interface IManager {
        Publication[] GetPublications();
        Category[] GetCategories(string publicationTitle, RSSType categoryType);
        string GetDownloadedData(string publicationTitle, RSSType rssType);
        /// <summary>
        /// Initiates download of all downloadable items of given publication
        /// </summary>
        void DownloadNewsDataAsync(string publicationTitle, Category[] categories);
        /// <summary>
        /// Initiates download of the photo feeds of given publication
        /// </summary>
        void DownloadPhotoFeedAsync(string publicationTitle, Category[] categories);
        /// <summary>
        /// Cancels the download of publication items initiated by manager
        /// </summary>
        void CancelDownloadNewsDataAsync();
        /// <summary>
        /// Occurs when download news progress is changed
        /// </summary>
        event ProgressChangedEventHandler DownloadNewsProgressChange;
        /// <summary>
        /// Occurs when download news data is completed
        /// </summary>
        event DownloadDataCompleteHandler DownloadNewsDataComplete;
        /// <summary>
        /// Occurs when download photo progress is changed
        /// </summary>
        event ProgressChangedEventHandler DownloadPhotoProgressChange;
        /// <summary>
        /// Occurs when download photo feed is completed
        /// </summary>
        event DownloadDataCompleteHandler DownloadPhotoFeedComplete;
        /// <summary>
        /// Occurs when download video progress is changed
        /// </summary>
        event ProgressChangedEventHandler DownloadVideoProgressChange;
        /// <summary>
        /// Occurs when download video feed is completed
        /// </summary>
        event DownloadDataCompleteHandler DownloadVideoFeedComplete;
    }
}
