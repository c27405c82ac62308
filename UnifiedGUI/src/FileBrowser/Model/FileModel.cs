using System;
using System.IO;

namespace UnifiedGUI.FileBrowser.Model
{
    /// <summary>
    /// File node in the file browser's file list. It has no children of its own; size and
    /// modified figures come from the file's information.
    /// </summary>
    class FileModel : BrowserItemBase
    {
        public FileModel(BrowserItemBase parent, FileInfo file)
            : base(parent, file.Name, file.FullName)
        {
            Info = file;
            // Reading attributes can throw for files without access; the node keeps the default
            // attributes then.
            try { _attributes = Info.Attributes; } catch { }
        }

        public FileInfo Info { get; private set; }

        public override Int64 Size { get { return Info.Length; } }

        public override string SizeText { get { return GetSizeText(Info.Length); } }

        public override string SizeKBText { get { return GetKBSizeText(Info.Length); } }

        public override DateTime? Modified { get { return Info.LastWriteTime; } }

        public override string ModifiedText { get { return Info.LastWriteTime.ToString("g"); } }

        public override string ToString()
        {
            return Info.FullName;
        }
    }
}
