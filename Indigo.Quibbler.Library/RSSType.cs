#region NameSpaces
using System;
#endregion

namespace Indigo.Quibbler.Library {
    /// <summary>
    /// Type of RSS
    /// </summary>
    public enum RSSType {
        /// <summary>
        /// The values match the numbering of SearchIndexType for News and PhotoGallery.
        /// </summary>
        News = 1,
        PhotoGallery = 2,
        VideoGallery = 3
    }
}
