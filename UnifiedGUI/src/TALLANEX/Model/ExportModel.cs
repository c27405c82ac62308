/*
 * Holds the choices for one export: which nodes, what content, coordinate space, target writer and
 * output file. The constructor derives every default from its arguments and settings, collects the
 * qualifying writers from ServiceLocator's write legs, and throws if none qualifies. The boolean
 * option properties act like radio buttons over single enum fields. Changing the selected writer
 * rewrites the file name's extension through FileName, the only property that raises a change
 * notification. CanExport and GetFileNameError validate the current file name each time they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedGUI.Services;
using System.IO;

namespace UnifiedGUI.TALLANEX.Model
{
    internal class ExportModel : PropertyNotifyBase, IExportModel
    {
        private List<ICADverter> _exportCADverters = new List<ICADverter>();
        private bool _hasHighlighted;
        private bool _hasViewed;
        private bool _hasGeometry;
        private bool _hasStructure;
        private ExportNodeOption _nodesToExport;
        private ExportContentType _contentType;
        private bool _isGlobalSpace;
        private ICADverter _selectedCADverter;
        private IUserOptions _exportConfig;
        private string _fileName;
        private IDXNTreeNode _nodeFrom;
        private bool _isFromViewer;

        public ExportModel(bool hasHighlighted, bool hasViewed, bool hasGeometry, bool hasStructure, string path, string name, TALLANEXTreeNode node, bool isFromViewer, string readFamily, string excludeWriteFamily)
        {
            this._hasHighlighted = hasHighlighted;
            this._hasViewed = hasViewed;
            this._hasGeometry = hasGeometry;
            this._hasStructure = hasStructure;
            this._nodesToExport = ExportNodeOption.AllNodes;
            // Content defaults to what is available: both flags give GeometryAndStructure,
            // geometry alone gives GeometryOnly, and every other case, including neither flag,
            // gives StructureOnly.
            this._contentType = _hasGeometry && _hasStructure ? ExportContentType.GeometryAndStructure :
               _hasGeometry ? ExportContentType.GeometryOnly : ExportContentType.StructureOnly;
            // Global space starts on only when structure is present.
            this._isGlobalSpace = hasStructure;
            this._nodeFrom = node;
            this._isFromViewer = isFromViewer;

            this.IsBatchMode = CADverter.Model.PropertyData.IsBatchMode;

            // A configured output path takes precedence; the path argument is used only when that
            // setting is blank.
            string dir = CADverter.Model.PropertyData.OutputPath;
            if (string.IsNullOrWhiteSpace(dir))
                dir = path;

            // A source node's object name replaces the name argument, so that argument only
            // matters when no node is given.
            if (node != null)
                name = node.ObjectName;

            // Each character the platform forbids in file names becomes '_', e.g. on Windows
            // "Part:A/1" becomes "Part_A_1".
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
            {
                if (name.Contains(invalidChar.ToString()))
                    name = name.Replace(invalidChar, '_');
            }

            foreach (var CAD in ServiceLocator.Translators.WriteLegs)
            {
                // && binds tighter than ||: with no read family every writer qualifies; otherwise
                // a writer qualifies only if AcceptFamily(readFamily) is false and its Family
                // differs from excludeWriteFamily.
                if (string.IsNullOrEmpty(readFamily) ||
                    !CAD.AcceptFamily(readFamily) && excludeWriteFamily != CAD.Family)
                {
                    _exportCADverters.Add(CAD);
                }
            }

            if (_exportCADverters.Count == 0)
            {
                throw new Exception("There are no CADverters available to export from this CAD system.");
            }

            // The first qualifying writer is the default, and its extension is appended unless
            // blank, e.g. dir "C:\out", name "Part_A", ext "stp" gives "C:\out\Part_A.stp".
            _selectedCADverter = _exportCADverters[0];

            var ext = _selectedCADverter.ConfigDefinition.GetFileExtension();
            _fileName = Path.Combine(dir, name + (string.IsNullOrWhiteSpace(ext) ?
                "" : ("." + ext)));
        }

        public ExportContentType ContentType
        {
            get { return this._contentType; }
        }

        public ExportNodeOption NodesToExport
        {
            get { return this._nodesToExport; }
        }

        public bool IsAllNodes
        {
            get { return _nodesToExport == ExportNodeOption.AllNodes; }
            set
            {
                // Radio-style: true selects this option and false is ignored, so deselecting one
                // button never leaves the field without a value; these option setters raise no
                // notifications.
                if (value)
                    _nodesToExport = ExportNodeOption.AllNodes;
            }
        }

        public bool IsHighlightedNodes
        {
            get { return _nodesToExport == ExportNodeOption.HighlightedNodes; }
            set
            {
                if (value)
                    _nodesToExport = ExportNodeOption.HighlightedNodes;
            }
        }

        public bool IsViewedNodes
        {
            get { return _nodesToExport == ExportNodeOption.VisibleNodes; }
            set
            {
                if (value)
                    _nodesToExport = ExportNodeOption.VisibleNodes;
            }
        }

        public bool HasHighlightedNodes
        {
            get { return this._hasHighlighted; }
        }

        public bool HasViewedNodes
        {
            get { return this._hasViewed; }
        }

        public bool HasGeometry
        {
            get { return this._hasGeometry; }
        }

        public bool HasStructure
        {
            get { return this._hasStructure; }
        }

        public bool IsFromNode
        {
            get { return this._nodeFrom != null; }
        }

        public bool IsFromViewer
        {
            get { return this._isFromViewer; }
        }

        public string NodeName
        {
            // Only meaningful when IsFromNode is true, since it reads the source node directly.
            get { return this._nodeFrom.DisplayName; }
        }

        public bool IsGeometryOnly
        {
            get { return _contentType == ExportContentType.GeometryOnly; }
            set
            {
                if (value)
                    _contentType = ExportContentType.GeometryOnly;
            }
        }

        public bool IsStructureOnly
        {
            get { return _contentType == ExportContentType.StructureOnly; }
            set
            {
                if (value)
                    _contentType = ExportContentType.StructureOnly;
            }
        }

        public bool IsGeometryAndStructure
        {
            get { return _contentType == ExportContentType.GeometryAndStructure; }
            set
            {
                if (value)
                    _contentType = ExportContentType.GeometryAndStructure;
            }
        }

        public bool IsGlobalSpace
        {
            get { return this._isGlobalSpace; }
            set { this._isGlobalSpace = value; }
        }

        public bool IsBatchMode { get; set; }

        public IList<ICADverter> CADverters
        {
            get { return this._exportCADverters;}
        }

        public ICADverter SelectedCADverter
        {
            get { return this._selectedCADverter; }
            set
            {
                // Only a different writer instance triggers the rename, which keeps the directory
                // and base name and swaps the extension, e.g. "C:\out\Part_A.stp" with "igs"
                // becomes "C:\out\Part_A.igs", or "C:\out\Part_A" if the new extension is empty;
                // assigning through FileName raises its notification.
                if (!Object.ReferenceEquals(this._selectedCADverter, value))
                {
                    this._selectedCADverter = value;

                    var ext = this._selectedCADverter.ConfigDefinition.GetFileExtension();
                    FileName = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName) +
                        (string.IsNullOrEmpty(ext) ? "" : ("." + ext)));
                }
            }
        }

        public IUserOptions ExportConfig
        {
            get { return this._exportConfig; }
            set { this._exportConfig = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set 
            { 
                this._fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string GetFileNameError()
        {
            string errorMsg;

            // The validity result is discarded; only the message from the out parameter is
            // returned.
            Paths.IsFileNameValid(_fileName, out errorMsg);

            return errorMsg;
        }

        public bool CanExport()
        {
            string errorMsg;

            // The current name is checked again on every call, so edits made through FileName take
            // effect at once.
            return Paths.IsFileNameValid(_fileName, out errorMsg);

        }
    }
}
