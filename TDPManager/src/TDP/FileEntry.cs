/*
 * One manifest record per package entry, holding its name plus root and attachment flags, which
 * XmlSerializer writes as the attributes Name, RootFlag and AttachFlag.
 */
using System;
using System.Xml.Serialization;

namespace TDPManager.TDP
{
    [Serializable]
    public class FileEntry
    {
        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute("RootFlag")]
        public bool IsRoot
        {
            get;
            set;
        }

        [XmlAttribute("AttachFlag")]
        public bool isAttached
        {
            get;
            set;
        }
    }
}
