/*
 * Result of a library download: cancelled flag, error, and the reader's category names.
 */
using System;
using Indigo.Quibbler.VeltaVio;

namespace Indigo.Quibbler.Library
{
    public class DownloadCompleteEventArgs : EventArgs
    {
        public bool Cancelled { get; set; }
        public Exception Error { get; set; }
        public string[] Categories { get; set; }
    }
}
