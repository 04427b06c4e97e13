/*
 * Holds the state of one download as a plain mutable record: a status, an attempt counter, URL and
 * file name strings, a timestamp and a tag list, with no checks in any accessor.
 */
using System;
using System.Collections.Generic;

namespace Indigo.Quibbler.Downloader
{
    public class DownloadStatus
    {
        private Status status;
        /// <summary>
        /// Starts at zero, and the setter accepts any int, including negatives.
        /// </summary>
        private int tryCount;
        /// <summary>
        /// Stays null until it is assigned, as does fileName.
        /// </summary>
        private string fileUrl;
        private string fileName;
        /// <summary>
        /// Until it is set, this holds default(DateTime), which is DateTime.MinValue.
        /// </summary>
        private System.DateTime timeStamp;

        public Status Status
        {
            get
            {
                return status;
            }
            set
            {
                this.status = value;
            }
        }
        public int TryCount
        {
            get
            {
                return this.tryCount;
            }
            set
            {
                this.tryCount = value;
            }
        }
        public string FileUrl
        {
            get
            {
                return this.fileUrl;
            }
            set
            {
                this.fileUrl = value;
            }
        }
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }
        public System.DateTime TimeStamp
        {
            get
            {
                return this.timeStamp;
            }
            set
            {
                this.timeStamp = value;
            }
        }
        /// <summary>
        /// A public field, not a property: each instance starts with its own empty list, but
        /// callers can replace it or share one list between instances.
        /// </summary>
        public List<string> Tags = new List<string>();
    }
}
