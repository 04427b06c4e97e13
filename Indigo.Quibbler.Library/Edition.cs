using System;
using System.Xml.Serialization;

namespace Indigo.Quibbler.Library
{
    /// <summary>
    /// Plain data holder for one edition; nothing in the library reads or writes it.
    /// </summary>
    public class Edition
    {        
        public string Icon { get; set; }
        public DateTime Date { get; set; }
        public string File { get; set; }
    }
}
