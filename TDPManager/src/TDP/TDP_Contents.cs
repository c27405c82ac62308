/*
 * Root object of the manifest XML; each FileEntry is written as a repeated FileEntry element
 * directly beneath it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TDPManager.TDP
{
    [Serializable]
    public class TDP_Contents
    {
        public TDP_Contents()
        {
        }

        [XmlElement("FileEntry")]
        public List<FileEntry> FileEntries
        {
            get;
            set;
        }
    }
}
