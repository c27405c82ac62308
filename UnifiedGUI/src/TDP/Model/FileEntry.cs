using System.Xml.Serialization;

namespace UnifiedGUI.TDP.Model
{
    /// <summary>
    /// FileEntry is serialized data in the manifest xml file.
    /// </summary>
    [System.Serializable]
    public class FileEntry
    {
        /// <summary>
        /// Name of the entry file.
        /// </summary>
        [XmlAttribute]
        public string Name { set; get; }

        /// <summary>
        /// Flag indicating if this file is a root file.
        /// </summary>        
        [XmlAttribute("RootFlag")]
        public bool IsRoot { set; get; }

        /// <summary>
        /// isAttached indicates this entry is "attached" mode.
        /// </summary>
        [XmlAttribute("AttachFlag")]
        public bool isAttached { set; get; }
    }
}
