using System.Collections.Generic;

namespace UnifiedGUI.TALLANEX.Model
{
    /// <summary>
    /// Represents an object in a PSO hierarchy.  Objects can contain multiple child PSOInstance nodes.
    /// </summary>
    public class PSOObject : PSOBase
    {
        /// <summary>
        /// Initializes a new instance of the PSOObject class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public PSOObject(string name)
            : base(name)
        {
        }

        #region Properties

        /// <summary>
        /// Gets a list of child instances for this object.
        /// </summary>
        public List<PSOInstance> Children
        {
            get { return _children; }
        }

        public IList<string> AttachedFiles
        {
            // A read-only wrapper; files can only be added through AttachFile, which rejects
            // duplicates.
            get { return _attachedFiles.AsReadOnly(); }
        }

        /// <summary>
        /// Gets or sets the file associated with this object.
        /// </summary>
        public string File
        {
            get
            {
                return _file;
            }
            set
            {
                // A second assignment throws even when it repeats the same value, since each
                // object may define File only once.
                if (_file != null)
                {
                    throw new System.Exception("The File attribute for object '" + Name + "' has been defined more than once.");

                }

                _file = value;
            }
        }

        #endregion // Properties

        #region PSOBase Overrides

        /// <summary>
        /// Returns true if this is a parent object.
        /// </summary>
        public override bool HasChildren()
        {
            return _children.Count > 0;
        }

        /// <summary>
        /// Gets a value indicating whether this node has attached files.
        /// </summary>
        /// <returns>A value of true if there are attached files, and false otherwise.</returns>
        public bool HasAttachedFiles()
        {
            return _attachedFiles.Count > 0;
        }

        public void AttachFile(string fileName)
        {
            // The duplicate test is case-sensitive, so names differing only in case are both kept.
            if (_attachedFiles.Contains(fileName))
            {
                throw new System.ArgumentException("Cannot attach a duplicate file: " + fileName);
            }

            _attachedFiles.Add(fileName);
        }

        #endregion // PSOBase Overrides

        #region Fields

        private string _file;
        
        // Children (Instances)
        private readonly List<PSOInstance> _children = new List<PSOInstance>();

        // Attached files
        private readonly List<string> _attachedFiles = new List<string>();
        #endregion // Fields
    }
}
