using System;
using System.ComponentModel;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.CADviewer.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.TALLANEX.Model
{
    #region Properties

    /// <summary>
    /// Types of attribute values
    /// </summary>
    public enum AttributeType
    {
        /// <summary>
        /// Scalar types run from 1 to 6, and each array type is its scalar plus 10. For example,
        /// Int = 2 and Ints = 12, Double = 6 and Doubles = 16. Keep that offset when adding a type.
        /// </summary>
        String = 1,
        Int = 2,
        Char = 3,
        Short = 4,
        Float = 5,
        Double = 6,
        Strings = 11,
        Ints = 12,
        Chars = 13,
        Shorts = 14,
        Floats = 15,
        Doubles = 16
    }

    /// <summary>
    /// Strongly typed set of export options
    /// </summary>
    public enum ExportContentType
    {
        /// <summary>
        /// Exactly one of these is chosen. IExportModel exposes the same three choices as
        /// IsGeometryOnly, IsStructureOnly and IsGeometryAndStructure.
        /// </summary>
        GeometryOnly,
        StructureOnly,
        GeometryAndStructure
    }
    
    /// <summary>
    /// Defines the instances that are exported from a full assembly
    /// </summary>
    public enum ExportNodeOption
    {
        /// <summary>
        /// These match the IsAllNodes, IsHighlightedNodes and IsViewedNodes choices on
        /// IExportModel.
        /// </summary>
        AllNodes,
        HighlightedNodes,
        VisibleNodes
    }

    #endregion Properties

    #region Inner Types

    /// <summary>
    /// An interface to the model that defines a component node
    /// </summary>
    public interface IComponentNode : IDXNTreeNode
    {
        /// <summary>Gets the viewer ID</summary>
        int ID { get; }
        
        /// <summary>Gets the parent node (can be null if root)</summary>
        TALLANEXTreeNode Parent { get; }

        /// <summary>Gets/sets a flag to indicate if this node is processing</summary>
        bool IsProcessing { get; set; }
        
        /// <summary>Gets/sets a flag to indicate if this part has been loaded in the viewer</summary>
        bool IsLoadedInViewer { get; set; }
        
        /// <summary>Gets/sets a flag to indicate if this node has had a LoadToViewer error</summary>
        bool HasLoadFailed { get; set; }
        
        /// <summary>Gets/sets the visibility (a null value means display but not selected)</summary>
        bool? IsVisible { get; set; }

        /// <summary>Gets/sets the highlight state (only applies if isVisible is true)</summary>
        bool IsHighlighted { get; set; }
        
        /// <summary>
        /// Gets/sets the transparency state (only applies if isVisible is true)
        /// </summary>
        bool IsTransparent { get; set; }
        
        /// <summary>
        /// Does this node provide a transform
        /// </summary>
        bool IsSelectable { get; }

        /// <summary>
        /// Returns the transform in the same flat double array form that
        /// ICADviewerController.ComponentLoad takes.
        /// </summary>
        double[] GetGlobalTransform();

        void BringNodeIntoView();
    }

    /// <summary>
    /// An interface to the model that defines a TALLANEX tree
    /// </summary>
    public interface IDXNTreeModel : INotifyPropertyChanged
    {
        /// <summary>Gets/sets the main image of this activity</summary>
        string MainImage { get; set; }
        
        /// <summary>Gets the root node name</summary>
        string AssemblyName { get; }
        
        /// <summary>Gets the family name of the structure data</summary>
        string FamilyName { get; }

        /// <summary>
        /// Used by the Viewer to track current exclusions
        /// </summary>
        string ExcludeWriteFamily { get; }
        
        /// <summary>Gets/sets the preference on load images visibility</summary>
        bool ShowOnViewerLoad { get; set; }
        
        /// <summary>Gets the tree data</summary>
        System.Collections.ObjectModel.ObservableCollection<TALLANEXTreeNode> TALLANEXTree { get; }
        
        /// <summary>Is a load of a structure underway?</summary>
        bool IsLoadingStructure { get; }
        
        /// <summary>Is there a component load underway?</summary>
        bool IsLoadingComponents { get; }
        
        /// <summary>Is there anything loaded in the viewer?</summary>
        bool IsViewing { get; }
        
        /// <summary>Gets the percentage completed in loading</summary>
        double ComponentPercent { get; }
        
        /// <summary>Gets the load activity that is in action (or null if none)</summary>
        IActivityModel LoadingActivity { get; }
        
        /// <summary>
        /// Gets the original path of the loaded assembly, not the current path (which may be temporary)
        /// </summary>
        string OriginalAssemblyPath { get; }
        
        /// <summary>Gets a list of the click selectable objects</summary>
        System.Collections.ObjectModel.ObservableCollection<object> PSOFiles { get; }
        
        /// <summary>Gets/sets a flag to indicate the currently selected badged item</summary>
        object SelectedPSOFile { get; set; }
        
        /// <summary>Gets the find model</summary>
        IFindModel FindModel { get; }
        
        /// <summary>Gets the viewer Model</summary>
        ICADviewerController CADviewer { get; }

        /// <summary>
        /// Adding needs the concrete TALLANEXTreeNode, while the CanAddExternalFile check accepts
        /// any IDXNTreeNode.
        /// </summary>
        bool AddExternalFile(TALLANEXTreeNode node, string fileName);
        bool CanAddExternalFile(IDXNTreeNode node);
        /// <summary>
        /// Each Can... method pairs with the action of the same stem. The UI can ask first and
        /// enable the command only when the answer is true.
        /// </summary>
        bool CanViewActivity(IActivityModel activity);
        bool CanViewFile(string file);
        bool CanCopy(IDXNTreeNode node);
        bool CanCut(IDXNTreeNode node);
        bool CanDelete(IDXNTreeNode node);
        bool CanExport();
        bool CanExporttoXR();
        bool CanPasteNodes(TALLANEXTreeNode node);
        bool CanSave();
        bool CanView(TALLANEXTreeNode node);
        void Centre(TALLANEXTreeNode node);
        void ClearHighlights();
        /// <summary>
        /// The default isCopy = true is taken from the static type at each call site. Changing it
        /// here does not affect calls made through the implementing class, and callers must be
        /// recompiled to see it.
        /// </summary>
        void CopyNode(IDXNTreeNode node, bool isCopy = true);
        void CutNode(IDXNTreeNode node);
        void DeleteHighlightedNodes();
        void DeleteNode(IDXNTreeNode node);
        /// <summary>
        /// Runs the export with the chosen content type, write CADverter and options set. In batch
        /// mode, isBatchMode is passed straight through.
        /// </summary>
        void ExportFile(string xmlFile, ExportContentType contentType, ICADverter writeCADverter,
                        IUserOptions config, string exportFile, bool isBatchMode);
        /// <summary>
        /// The ids are viewer IDs, as returned by IComponentNode.ID. isAssemblySpace selects the
        /// coordinate space of the exported transforms.
        /// </summary>
        PSOObject GetExportedPSOObject(ExportNodeOption nodesToExport, bool isAssemblySpace, TALLANEXTreeNode node, int[] ids);
        /// <summary>
        /// The save and export operations are handed back as BackgroundWorker objects. The caller
        /// attaches handlers and starts them.
        /// </summary>
        BackgroundWorker GetExportWorker(PSOObject exportPSO, string xmlFile);
        /// <summary>
        /// Returns the concrete NameHelper, which implements the INameHelper rules for shared and
        /// unique instance names.
        /// </summary>
        NameHelper GetInstanceNameHelper();
        BackgroundWorker GetSaveWorker();
        BackgroundWorker GetSaveAsWorker(string fileName);
        bool HasViewedNodes(TALLANEXTreeNode node);
        bool HasHighligtedNodes(TALLANEXTreeNode node);
        bool HasGeometry();
        bool HasStructure();
        bool IsViewed(TALLANEXTreeNode node);
        bool PasteNode(TALLANEXTreeNode node);
        void SelectFile(string fileName);
        /// <summary>
        /// isSelected is tri-state like IComponentNode.IsVisible, with null meaning displayed but
        /// not selected.
        /// </summary>
        void SetVisibility(IComponentNode node, bool? isSelected);
        void StopLoading();
        void ToggleHighlight(IComponentNode node);
        void UpdateViewerTransform(IComponentNode node);
        /// <summary>
        /// On failure the reason is returned through the error out parameter alongside false.
        /// </summary>
        bool ViewActivity(IActivityModel activity, out string error);
        bool ViewFile(string file, out string error);
    }
    
    /// <summary>
    /// An interface to the model that defines a TALLANEX tree node
    /// </summary>
    public interface IDXNTreeNode
    {
        /// <summary>Gets the display name</summary>
        string DisplayName { get; }
        
        /// <summary>Gets/sets the expanded state</summary>
        bool IsExpanded { get; set; }

        /// <summary>Gets/sets a flag to indicate the selected state</summary>
        bool IsTreeViewItemSelected { get; set; }
        
        /// <summary>
        /// Gets/sets a flag to indicate when a dragged item is over this the item
        /// </summary>
        bool IsDragOver { get; set; }
    }

    /// <summary>
    /// An interface to the model that defines an export state
    /// </summary>
    public interface IExportModel : INotifyPropertyChanged
    {
        /// <summary>Gets the collection of available write systems</summary>
        System.Collections.Generic.IList<ICADverter> CADverters { get; }
        
        /// <summary>Gets/sets the filename for export</summary>
        string FileName { get; set; }
        
        /// <summary>Is there any highlighted nodes?</summary>
        bool HasHighlightedNodes { get; }
        
        /// <summary>Is there any viewed items?</summary>
        bool HasViewedNodes { get; }
        
        /// <summary>Does the current assembly have any geometry?</summary>
        bool HasGeometry { get; }
        
        /// <summary>Does the current assembly have any structure?</summary>
        bool HasStructure { get; }
        
        /// <summary>Is this export from a node?</summary>
        bool IsFromNode { get; }
        
        /// <summary>Is this export from the viewer?</summary>
        bool IsFromViewer { get; }
        
        /// <summary>Gets the name of the node for export (null if N/A)</summary>
        string NodeName { get; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we are exporting the whole tree</summary>
        bool IsAllNodes { get; set; }
        
        /// <summary>Gets/sets a flag to indicate batch mode</summary>
        bool IsBatchMode { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we want to write structure and geometry</summary>
        bool IsGeometryAndStructure { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we want to write geometry only</summary>
        bool IsGeometryOnly { get; set; }
        
        /// <summary>Gets/sets a flag to output in global space</summary>
        bool IsGlobalSpace { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we export highlighted nodes</summary>
        bool IsHighlightedNodes { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we want to write structure only</summary>
        bool IsStructureOnly { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree that we export viewer items</summary>
        bool IsViewedNodes { get; set; }
        
        /// <summary>Gets/sets the currently selected CADverter model</summary>
        ICADverter SelectedCADverter { get; set; }
        
        /// <summary>Gets/sets a flag to tell the TALLANEX tree which CADverter to use</summary>
        IUserOptions ExportConfig { get; set; }
        
        /// <summary>Gets an optional error message about the filename</summary>
        string GetFileNameError();
        
        /// <summary>
        /// Can the file be exported?
        /// </summary>
        bool CanExport();
    }

    /// <summary>
    /// Defines the viewer communication
    /// </summary>
    internal interface IExternalData
    {
        /// <summary>
        /// Callback on component load request (the viewer will attempt to read raw data if callback is null)
        /// </summary>
        /// <param name="name">The file name</param>
        /// <param name="data">The raw data (optional)</param>
        /// <param name="callback">The callback when able to read the component</param>
        void ReadComponent(string name, object data, EventHandler<ProcessMonitorEventArgs> callback);
    }

    /// <summary>
    /// An interface to the model that defines a search of a TALLANEX tree
    /// </summary>
    public interface IFindModel : INotifyPropertyChanged
    {
        /// <summary>Gets/sets the find text</summary>
        string Text { get; set; }

        /// <summary>Gets/sets a flag to indicate searches should include node names</summary>
        bool IsSearchingNodeNames { get; set; }

        /// <summary>Gets/sets a flag to indicate searches should include property names</summary>
        bool IsSearchingPropertyNames { get; set; }

        /// <summary>Gets/sets a flag to indicate searches should include property values</summary>
        bool IsSearchingPropertyValues { get; set; }

        /// <summary>Gets/sets a flag to indicate searches should include all properties</summary>
        bool IsSearchingAllProperties { get; set; }

        /// <summary>Gets the available property names</summary>
        System.Collections.Generic.IEnumerable<string> PropertyNames { get; }

        /// <summary>Gets/sets the property name</summary>
        string PropertyName { get; set; }

        /// <summary>Gets/sets a flag to indicate searches should match case</summary>
        bool IsCaseMatched { get; set; }

        /// <summary>Gets a flag to indicate if there are no search results</summary>
        bool IsNoMatch { get; }

        /// <summary>
        /// Searches run over the subtree under the root given here, so call it before FindNext,
        /// FindPrevious or FindAll.
        /// </summary>
        void SetRoot(TALLANEXTreeNode root);

        /// <summary>Is a search possible?</summary>
        bool CanSearch();
        
        void FindNext();
        
        void FindPrevious();
        
        void FindAll();
    }

    /// <summary>
    /// Interface for the instance name helper utility
    /// </summary>
    public interface INameHelper
    {
        /// <summary>
        /// Adds a name with a new reference
        /// </summary>
        void AddName(string name, bool addReference = true);

        /// <summary>
        /// Adds a name reference
        /// </summary>
        void AddReference(string name);

        /// <summary>
        /// Gets a unique name
        /// </summary>
        string GetUniqueName(string name);

        /// <summary>
        /// Is the name in use more than once
        /// </summary>
        bool IsNameShared(string name);

        /// <summary>
        /// Is the name unique?
        /// </summary>
        bool IsNameUnique(string name);
        
        /// <summary>
        /// Removes a name reference
        /// </summary>
        void RemoveReference(string name);
    }

    /// <summary>
    /// Interface for TALLANEX tree UI that provides search functions
    /// </summary>
    internal interface ISearchableTree
    {
        /// <summary>
        /// Gives the node a search starts from. The SearchResult overloads then report either a
        /// single match or all matches.
        /// </summary>
        TALLANEXTreeNode StartSearch();
        
        void SearchResult(TALLANEXTreeNode node);

        void SearchResult(TALLANEXTreeNode[] nodes);
    }

    /// <summary>
    /// Each state is its own bit, so states combine: Viewed | Highlighted = 3, and Modified |
    /// LoadFailed = 384. The values 8, 32 and 64 are unused, so a new state can take one of them
    /// without clashing.
    /// </summary>
    [Flags]
    public enum NodeStates
    {
        /// <summary>
        /// HasFlag(None) is always true, so test for None by comparing with 0.
        /// </summary>
        None = 0,
        Viewed = 1,
        Highlighted = 2,
        Transparent = 4,
        Processing = 16,
        Modified = 128,
        LoadFailed = 256
    }
    #endregion Inner Types
}
