using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Indigo.Quibbler.Downloader
{
    /// <summary>
    /// Fetches files into DataStorePath and records each one as a DownloadStatus in the store's
    /// status file, so a new instance finds what an earlier one stored.
    /// </summary>
    public class Downloader
    {
        private const string StatusFileName = "DownloadStatus.xml";
        // One lock for all instances, so two of them never write the status file at once.
        private static object _statusLock = new object();
        private string _dataStorePath;

        /// <summary>
        /// The store follows the DataStorePath setting, else the application data folder.
        /// </summary>
        public Downloader()
        {
            string dataStorePath = ConfigurationSettings.AppSettings["DataStorePath"];
            if (String.IsNullOrEmpty(dataStorePath))
            {
                dataStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Universal News Reader\DataStore\");
            }
            DataStorePath = dataStorePath;
        }

        /// <summary>
        /// Paths are built by concatenation, so the folder always ends with a backslash; it is
        /// made when missing.
        /// </summary>
        public string DataStorePath
        {
            get
            {
                return _dataStorePath;
            }
            set
            {
                _dataStorePath = value.EndsWith(@"\") ? value : value + @"\";
                DirectoryInfo dirInfo = new DirectoryInfo(_dataStorePath);
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }
            }
        }

        /// <summary>
        /// Returns the stored copy of the url's file, fetching it first when there is none; the
        /// tag is added to its record. A failed fetch is recorded and thrown to the caller.
        /// </summary>
        public string GetLocalPath(string url, string tag)
        {
            lock (_statusLock)
            {
                List<DownloadStatus> statusList = _LoadStatus();
                DownloadStatus status = statusList.FirstOrDefault(s => s.FileUrl == url);
                if (status == null)
                {
                    status = new DownloadStatus() { FileUrl = url, FileName = _GetFileName(url) };
                    statusList.Add(status);
                }
                if (!status.Tags.Contains(tag))
                {
                    status.Tags.Add(tag);
                }

                string localPath = _dataStorePath + status.FileName;
                try
                {
                    if (status.Status != Status.Completed || !File.Exists(localPath))
                    {
                        status.TryCount++;
                        status.TimeStamp = DateTime.Now;
                        status.Status = Status.Failed;
                        new WebClient().DownloadFile(url, localPath);
                        status.Status = Status.Completed;
                    }
                }
                finally
                {
                    _SaveStatus(statusList);
                }
                return localPath;
            }
        }

        /// <summary>
        /// Removes the stored file of the url and its record; an unknown url is ignored.
        /// </summary>
        public void DeleteFile(string url)
        {
            _Delete(s => s.FileUrl == url);
        }

        /// <summary>
        /// Removes every stored file whose record carries the tag.
        /// </summary>
        public void DeleteFileByTag(string tag)
        {
            _Delete(s => s.Tags != null && s.Tags.Contains(tag));
        }

        #region Private Methods
        private void _Delete(Func<DownloadStatus, bool> match)
        {
            lock (_statusLock)
            {
                List<DownloadStatus> statusList = _LoadStatus();
                foreach (DownloadStatus status in statusList.Where(match).ToList())
                {
                    File.Delete(_dataStorePath + status.FileName);
                    statusList.Remove(status);
                }
                _SaveStatus(statusList);
            }
        }

        /// <summary>
        /// A missing or unreadable status file reads as no records.
        /// </summary>
        private List<DownloadStatus> _LoadStatus()
        {
            try
            {
                using (FileStream stream = File.OpenRead(_dataStorePath + StatusFileName))
                {
                    return (List<DownloadStatus>)new XmlSerializer(typeof(List<DownloadStatus>)).Deserialize(stream);
                }
            }
            catch
            {
                return new List<DownloadStatus>();
            }
        }

        private void _SaveStatus(List<DownloadStatus> statusList)
        {
            using (FileStream stream = File.Create(_dataStorePath + StatusFileName))
            {
                new XmlSerializer(typeof(List<DownloadStatus>)).Serialize(stream, statusList);
            }
        }

        /// <summary>
        /// The MD5 of the url in hex, so any url gives a valid file name of fixed length.
        /// </summary>
        private string _GetFileName(string url)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(url));
            return BitConverter.ToString(hash).Replace("-", String.Empty);
        }
        #endregion
    }
}
