/*
 * Keeps a product-structure tree for the selected translation activity or file, and mirrors its
 * state to and from an optional CADviewer. Selecting an activity stops any running load and clears
 * the tree and viewer. It then reads the cached structure file on a worker, adds the root node on
 * the dispatcher, and starts a thread that feeds cached component geometry to the viewer as a
 * ComponentProcessor reports each component. Viewer callbacks return through one delegate
 * registered in the constructor, which finds nodes by ID and updates their loaded, visible,
 * highlighted and transparent flags and the progress percentage. Four ManualResetEvents let
 * StopLoading wait up to five seconds each for the translation read, structure read, component
 * processing and viewer clear to finish. Clipboard operations store only a node ID, so a paste
 * resolves it against the live tree or the held cut copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.CADviewer.Model;
using CADViewerContract;
using UnifiedGUI.CADviewer;

namespace UnifiedGUI.TALLANEX.Model
{
   /// <summary>
   /// Defines a data model for viewing TALLANEX structure and geometry.
   /// </summary>
   internal class TALLANEXTreeModel: PropertyNotifyBase, IDXNTreeModel, ISearchableTree
   {
      /// <summary>
      /// View name passed to ViewPanel.ShowView and used as the title of the error dialogs shown
      /// from here.
      /// </summary>
      public const string NAME = "Product Structure";
      public const string ICON = "assembly_structure_16.png";

      /// <summary>
      /// Property key under which the show-on-load choice persists; the constructor reads it with a
      /// default of true.
      /// </summary>
      private const string TALLANEX_SHOWONLOAD = "TALLANEX.ShowOnLoad";
      /// <summary>
      /// Milliseconds (five seconds) that each ManualResetEvent wait allows; a timeout is only
      /// logged and the caller carries on.
      /// </summary>
      private const int EVENT_TIMEOUT = 5 * 1000;

      private readonly IActivities _translations;
      private readonly ITranslators _translators;
      private readonly ICADviewerController _CADViewer;

      /// <summary>
      /// Placeholder entry kept at index 0 of the file list; choosing it means no activity is
      /// loaded.
      /// </summary>
      private readonly EmptyActivity _EmptyActivity = new EmptyActivity();

      /// <summary>
      /// Holds the placeholder plus every IComponentActivity from the activity list, kept in step
      /// by the CollectionChanged handler set up in the constructor.
      /// </summary>
      private readonly ObservableCollection<Object> _PSOFiles = new ObservableCollection<Object>();
      /// <summary>
      /// Only LoadStructure adds to this collection, one root per load, and the rest of the class
      /// treats element 0 as the root; Clear empties it.
      /// </summary>
      private readonly ObservableCollection<TALLANEXTreeNode> _TALLANEXTree = new ObservableCollection<TALLANEXTreeNode>();

      private Object _selectedPSOFile;
      /// <summary>
      /// Detached copy of the last cut node, kept because the original is deleted from the tree; a
      /// paste of cut data can resolve its ID only against this copy.
      /// </summary>
      private TALLANEXTreeNode _cutNode;
      /// <summary>
      /// Translation activity currently reading structure; StopLoading kills it if it has not
      /// completed, and ReadCompletedHandler sets it back to null.
      /// </summary>
      private IActivityModel _loadingActivity;
      private ComponentProcessor _componentProcessor;
      private StructureFile _structure;
      /// <summary>
      /// Signalled by ReadCompletedHandler and waited on by StopLoading after killing a
      /// translation; reset before a read is started.
      /// </summary>
      private readonly ManualResetEvent _generatingFilesEvent = new ManualResetEvent(false);
      /// <summary>
      /// Reset just before the component processor starts and set by its completion delegate, so
      /// StopLoading can wait for a stopped processor to wind down.
      /// </summary>
      private readonly ManualResetEvent _generatingComponentsEvent = new ManualResetEvent(false);
      /// <summary>
      /// Set when a structure read finishes or when no structure file exists; ReadCompletedHandler
      /// resets it before selecting the read result, which starts a new structure load.
      /// </summary>
      private readonly ManualResetEvent _loadingStructureEvent = new ManualResetEvent(false);
      /// <summary>
      /// Reset by Clear before it tells the viewer to clear, and set by the viewer's Cleared
      /// callback, letting Clear wait for the viewer.
      /// </summary>
      private readonly ManualResetEvent _clearViewerEvent = new ManualResetEvent(false);
      /// <summary>
      /// Both helpers are handed to StructureFile and TreeNodeFactory during a load; the instance
      /// helper also supplies unique names for pasted nodes.
      /// </summary>
      private readonly NameHelper _instanceNameHelper = new NameHelper();
      private readonly NameHelper _objectNameHelper = new NameHelper();

      private bool _isLoadingStructure;
      private bool _isLoadingComponents;
      private bool _isViewing;
      private bool _isShowOnViewerLoad;
      private int _componentTotal;
      private int _instanceCount;
      private int _componentCount;
      private int _componentsProcessed;
      private double _componentPercent;
      private string _mainImage;
      private IFindModel _findModel;

      /// <summary>
      /// Holds the last TS_ATTR_READ_LEG_CODE attribute found on the root; it is assigned only when
      /// a match exists, so a value from an earlier export stays if the current root lacks one.
      /// </summary>
      private PSOAttribute readCode;  

     
      /// <summary>
      /// Guards updates to _componentTotal, which both the ComponentCount event and ViewComponent
      /// change.
      /// </summary>
      private Object _componentTotalLock = new Object();




      /// <summary>
      /// Create an instance of TALLANEXTreeModel.
      /// </summary>
      public TALLANEXTreeModel(IActivities translations, ITranslators translators, ICADviewerController cadViewer)
      {
         _translations = translations;
         _translators = translators;

         _CADViewer = cadViewer;
         _isViewing = false;
         // Restores the persisted show-on-load choice; true when nothing has been stored.
         _isShowOnViewerLoad = ServiceLocator.Property.Get<bool>(TALLANEX_SHOWONLOAD, true);

         // The placeholder goes in first so index 0 is the default selection; only component
         // activities follow, filtered by type.
         _PSOFiles.Add(_EmptyActivity);
         foreach (IActivityModel activityModel in translations.Activities)
         {
            if (activityModel is IComponentActivity)
               _PSOFiles.Add(activityModel);
         }
         _selectedPSOFile = _PSOFiles[0];

         // Mirrors later changes to the activity list: removed and added items are applied
         // separately, and only IComponentActivity items are touched, so the placeholder is never
         // removed by this handler.
         translations.Activities.CollectionChanged += delegate(Object sender, NotifyCollectionChangedEventArgs args)
         {
             if (args.OldItems != null)
             {
                 foreach (IActivityModel activity in args.OldItems)
                 {
                     if (activity is IComponentActivity)
                         _PSOFiles.Remove(activity);
                 }
             }
             if (args.NewItems != null)
             {
                 foreach (IActivityModel activity in args.NewItems)
                 {
                     if (activity is IComponentActivity)
                         _PSOFiles.Add(activity);
                 }
             }
         };
         // The viewer is optional; without it no callbacks are registered and CanView always
         // returns false.
         if (_CADViewer != null)
         {
             _CADViewer.RegisterEvent(delegate(Object s, CADviewerEventArgs e)
             {
                 ServiceLocator.Log.Debug("CADviewer callback: " + s + " - " + e.Type + ": " + (e.IDs != null && e.IDs.Length > 0 ? String.Join(",", e.IDs) : " <no ids>"));

                 // Events that need no node IDs are handled first; every other type falls through
                 // to the per-ID handling at the end.
                 if (e.Type == CADviewerEventType.Cleared)
                 {
                     _clearViewerEvent.Set();
                 }
                 else if (e.Type == CADviewerEventType.Help)
                 {
                     ServiceLocator.Dialog.ShowHelp("CADviewer.htm");
                 }
                 else if (e.Type == CADviewerEventType.Settings)
                 {
                     ServiceLocator.ViewPanel.ShowView(NAME, false, "ViewerSettings");

                 }
                 else if (e.Type == CADviewerEventType.Export)
                 {
                     // Export needs the IDs of the components to export; they reach the Export
                     // view only when CanExport finds a tree, write translators and a PSO reader.
                     if (e.IDs != null && e.IDs.Length != 0)
                     {
                         if (CanExport())
                         {
                             ServiceLocator.ViewPanel.ShowView(NAME, false, "Export", e.IDs);
                         }
                         else
                         {
                             ServiceLocator.Status.StatusMessage("No CADverters found for export!");
                         }
                     }
                     else
                     {
                         ServiceLocator.Status.StatusMessage("No data found to export!");
                         ServiceLocator.Log.Warning("Missing ID values for CADviewer event type: " + e.Type.ToString());
                     }

                 }
                 else if (e.Type == CADviewerEventType.BoxZoomCompleted)
                 {
                     // Turns the box-zoom mode off once the viewer reports that the zoom is done.
                     _CADViewer.IsBoxZoom = false;
                 }
                 else
                 {
                     // Each ID is resolved by a depth-first search from the root; an ID missing
                     // from the tree is logged and skipped without stopping the rest.
                     if (e.IDs != null && e.IDs.Length != 0)
                     {
                         foreach (Int32 id in e.IDs)
                         {
                             IComponentNode node = FindNodeByID(id);
                             if (node != null)
                             {
                                 switch (e.Type)
                                 {
                                     // Loading finished: the node's visibility follows the
                                     // show-on-load setting and the progress counter moves up by
                                     // one.
                                     case CADviewerEventType.Loaded:
                                         node.IsProcessing = false;
                                         node.IsLoadedInViewer = true;
                                         node.IsVisible = _isShowOnViewerLoad;
                                         // The percentage scales to 100 once the ComponentCount
                                         // event has set a non-zero component count, and to 50
                                         // before that. With a total of 12 and the third component
                                         // loaded, 100*3/12 gives 25, or 12.5 on the 50 scale. The
                                         // arithmetic is floating point, so a zero total gives
                                         // infinity rather than an exception, and the setter then
                                         // ends loading.
                                         if (_componentCount > 0)
                                             this.ComponentPercent = 100.0f * (++_componentsProcessed) / _componentTotal;
                                         else
                                             this.ComponentPercent = 50.0f * (++_componentsProcessed) / _componentTotal;
                                         break;

                                     // A failed load still counts toward progress so the
                                     // percentage can reach 100; the node is flagged as failed
                                     // instead of loaded.
                                     case CADviewerEventType.NotLoaded:
                                         node.IsProcessing = false;
                                         node.HasLoadFailed = true;
                                         if (_componentCount > 0)
                                             this.ComponentPercent = 100.0f * (++_componentsProcessed) / _componentTotal; 
                                         else
                                             this.ComponentPercent = 50.0f * (++_componentsProcessed) / _componentTotal;
                                         ServiceLocator.Log.Warning("Viewer could not display node: " + node.DisplayName);
                                         break;

                                     case CADviewerEventType.Hide:
                                         node.IsVisible = false;
                                         break;

                                     // Expands only the immediate parent before scrolling the node
                                     // into view.
                                     case CADviewerEventType.Highlight:
                                         if (node.Parent != null)
                                             node.Parent.IsExpanded = true;

                                         node.IsHighlighted = true;
                                         node.BringNodeIntoView();
                                         break;

                                     case CADviewerEventType.Show:
                                         node.IsVisible = true;
                                         break;

                                     case CADviewerEventType.Unhighlight:
                                         node.IsHighlighted = false;
                                         break;

                                     case CADviewerEventType.Transparent:
                                         node.IsTransparent = true;
                                         break;

                                     case CADviewerEventType.Opaque:
                                         node.IsTransparent = false;
                                         break;

                                     // Opens the properties view by passing the node itself to
                                     // ShowView.
                                     case CADviewerEventType.Properties:
                                         ServiceLocator.ViewPanel.ShowView(NAME, false, node);
                                         break;

                                     default:
                                         ServiceLocator.Log.Warning("Unsupported CADviewer event type: " + e.Type.ToString());
                                         break;
                                 }
                             }
                             else
                             {
                                 ServiceLocator.Log.Warning("Could not find node from CADviewer, id=" + id);
                             }
                         }
                     }
                     else
                     {
                         ServiceLocator.Log.Warning("Missing ID values for CADviewer event type: " + e.Type.ToString());
                     }

                 }

             }
             );
         }
      }
      /// <summary>
      /// Gets the assembly name.
      /// </summary>
      public string AssemblyName
      {
         get
         {
            // Returns the selected activity's model name, or an empty string while the placeholder
            // is selected.
            if (_selectedPSOFile is IActivityModel)
                return (_selectedPSOFile as IActivityModel).ModelName;

            return "";
             
         }
      }

      /// <summary>
      /// Gets the writer CAD family.
      /// </summary>
      public string FamilyName
      {
         get
         {
            // Null while the placeholder is selected or when the activity has no CADverter;
            // otherwise the CAD family from its config definition.
            if (_selectedPSOFile is IActivityModel)
            {
               ICADverter exporter = (_selectedPSOFile as IActivityModel).CADverter;
               if (exporter != null)
                  return exporter.ConfigDefinition.CADFamily;
            }
            return null;
         }
      }

      /// <summary>
      /// Gets the exclude write settings.
      /// </summary>
      public string ExcludeWriteFamily
      {
         get
         {
            // Same lookup as FamilyName, returning the ExcludeWrite setting instead, and null in
            // the same cases.
            if (_selectedPSOFile is IActivityModel)
            {
               ICADverter exporter = (_selectedPSOFile as IActivityModel).CADverter;
               if (exporter != null)
                  return exporter.ConfigDefinition.ExcludeWrite;
            }
            return null;
         }
      }

      /// <summary>
      /// Gets or sets whether components are shown when loaded into the viewer.
      /// </summary>
      public bool ShowOnViewerLoad 
      {
         get 
         {
            return _isShowOnViewerLoad;
         } 
         set 
         {
            _isShowOnViewerLoad = value;
            // Persists the choice immediately; it applies to components loaded afterwards and to
            // later Loaded callbacks, not to components already in the viewer.
            ServiceLocator.Property.Set<bool>(TALLANEX_SHOWONLOAD, _isShowOnViewerLoad);
         }
      }

      /// <summary>
      /// Gets the data tree.
      /// </summary>
      public ObservableCollection<TALLANEXTreeNode> TALLANEXTree
      {
         get
         {
            return _TALLANEXTree;
         }
      }
      /// <summary>
      /// Gets true if viewer is loading the structure.
      /// </summary>
      public bool IsLoadingStructure
      {
         get
         {
            return _isLoadingStructure;
         }
         private set
         {
            if (_isLoadingStructure != value)
            {
               _isLoadingStructure = value;
               OnPropertyChanged("IsLoadingStructure");
            }
         }
      }
      /// <summary>
      /// Gets true if viewer is loading the components.
      /// </summary>
      public bool IsLoadingComponents
      {
         get
         {
            return _isLoadingComponents;
         }
         private set
         {
            if (_isLoadingComponents != value)
            {
               _isLoadingComponents = value;
               OnPropertyChanged("IsLoadingComponents");
            }
         }
      }
      /// <summary>
      /// Gets the percentage of components loaded into the viewer.
      /// </summary>
      public double ComponentPercent
      {
         get
         {
            return _componentPercent;
         }
         private set
         {
            // Unlike the boolean flags, this raises a notification on every set, even for an
            // unchanged value; reaching 100 or more clears IsLoadingComponents.
            _componentPercent = value;
            OnPropertyChanged("ComponentPercent");
            if (_componentPercent >= 100)
               this.IsLoadingComponents = false;
         }
      }
      /// <summary>
      /// Gets the viewer status.
      /// </summary>
      public bool IsViewing
      {
         get
         {
            return _isViewing;
         }
         private set
         {
            if (_isViewing != value)
            {
               _isViewing = value;
               OnPropertyChanged("IsViewing");
               // Mirrors the viewing state onto the viewer's IsShowing flag, so Clear also hides
               // the viewer.
               if (_CADViewer != null)
                  _CADViewer.IsShowing = value;
            }
         }
      }
      /// <summary>
      /// Gets the activity being loaded.
      /// </summary>
      public IActivityModel LoadingActivity
      {
         get
         {
            return _loadingActivity;
         }
         private set
         {
            _loadingActivity = value;
            OnPropertyChanged("LoadingActivity");
         }
      }
      /// <summary>
      /// Gets the original assembly file path.
      /// </summary>
      public string OriginalAssemblyPath
      {
         get
         {
            // Directory part of the selected activity's file name; an empty string for the
            // placeholder.
            if (_selectedPSOFile is IActivityModel)
                return Path.GetDirectoryName((_selectedPSOFile as IActivityModel).FileName);
            return "";
         }
      }
      /// <summary>
      /// Gets a collection of activities or strings with PSO data.
      /// </summary>
      public ObservableCollection<Object> PSOFiles
      {
         get
         {
            return _PSOFiles;
         }
      }
      /// <summary>
      /// Gets or sets the activity containing PSO data to display or a path to a PSOXML file.
      /// </summary>
      public Object SelectedPSOFile
      {
         get
         {
            return _selectedPSOFile;
         }
         set
         {
            // Selecting the current item again does nothing, so it is not reloaded.
            if (_selectedPSOFile != value)
            {
               // Leaving the placeholder only flips its label; leaving an activity stops every
               // load, clears the tree and viewer, and unlocks that activity.
               if (_selectedPSOFile is EmptyActivity)
               {
                  (_selectedPSOFile as EmptyActivity).IsSelected = false;
               }
               else
               {
                  StopLoading();
                  (_selectedPSOFile as IActivityModel).Locked = false;
               }

               _selectedPSOFile = value;
               // A newly selected activity is locked and its cached structure loaded at once;
               // selecting the placeholder only changes its label.
               if (_selectedPSOFile is IActivityModel)
               {
                  (_selectedPSOFile as IActivityModel).Locked = true;
                  LoadStructure(_selectedPSOFile as IActivityModel);
               }
               else if (_selectedPSOFile is EmptyActivity)
               {
                  (_selectedPSOFile as EmptyActivity).IsSelected = true;
               }
               OnPropertyChanged("SelectedPSOFile");
            }
         }
      }
      /// <summary>
      /// Gets the find data model.
      /// </summary>
      public IFindModel FindModel
      {
         get
         {
            // Created on first use and bound to this model; LoadStructure sets its root to null at
            // the start of a load and to the new root on success.
            if (_findModel == null)
               _findModel = new FindModel(this);
            return _findModel;
         }
      }
      /// <summary>
      /// Gets the CADviewer instance.
      /// </summary>
      public ICADviewerController CADviewer
      {
         get
         {
            return _CADViewer;
         }
      }
      /// <summary>
      /// Gets or sets the image to display in the view.
      /// </summary>
      public string MainImage
      {
         get
         {
            return _mainImage;
         }
         set
         {
            if (_mainImage != value)
            {
               _mainImage = value;
               OnPropertyChanged("MainImage");
            }
         }
      }
      /// <summary>
      /// Adds an external file to the specified node. This converts the specified node and component to an assembly folder.
      /// </summary>
      public bool AddExternalFile(TALLANEXTreeNode node, string fileName)
      {
         // Converting first turns a plain part into a sub-assembly, so the file becomes a child of
         // a folder node; the selection must be an activity because its ID locates the resolved
         // file.
         ConvertToSubAssy(node);
         return node.AddExternalFile(ExternalFileHandler.ResolveFile(fileName, (_selectedPSOFile as IActivityModel).ID));
      }
      /// <summary>
      /// Returns false if the specified node cannot have an external file added to it.
      /// </summary>
      public bool CanAddExternalFile(IDXNTreeNode node)
      {
         if (node is TALLANEXTreeNode)
            return true;
         return false;
      }
      /// <summary>
      /// Returns false if the specified node cannot be copied.
      /// </summary>
      public bool CanCopy(IDXNTreeNode node)
      {
         // The root (a tree node with no parent) cannot be copied; nodes of other types, such as
         // external files, always can.
         return (!(node is TALLANEXTreeNode) || (node as TALLANEXTreeNode).Parent != null);
      }
      /// <summary>
      /// Returns false if the specified node cannot be cut.
      /// </summary>
      public bool CanCut(IDXNTreeNode node)
      {
         // Cutting deletes the node, so it follows the same rule as deleting.
         return CanDelete(node);
      }
      /// <summary>
      /// Returns false if the specified node cannot be deleted.
      /// </summary>
      public bool CanDelete(IDXNTreeNode node)
      {
         // The root cannot be deleted, since DeleteNode removes a tree node through its parent.
         return (!(node is TALLANEXTreeNode) || (node as TALLANEXTreeNode).Parent != null);
      }
      /// <summary>
      /// Returns false if no geometry nodes can be exported.
      /// </summary>
      public bool CanExport()
      {
         // Export needs a loaded tree, at least one write translator and a PSO read translator,
         // which ExportFile also passes to the translation model.
         return (_TALLANEXTree.Count > 0 && _translators.WriteLegs.Count > 0 && _translators.GetPSORead() != null);
      }
      /// <summary>
      /// Returns false if the XR commands are not available or the current binfile is not loaded into CADviewer.
      /// </summary>
      public bool CanExporttoXR()
      {

         Boolean isValid = false;
         // The configured XR command must exist as a file before anything else is checked.
         if (!File.Exists(ServiceLocator.SolreliaProps.GetProperty("Solrelia.XRCommand")))
         {
            return false;
         }

         // The launcher directory comes from TSBINLAUNCHERPATH with environment variables
         // expanded; if it is unset or empty the result is false.
         String path = Environment.GetEnvironmentVariable("TSBINLAUNCHERPATH");

         if (!String.IsNullOrEmpty(path))
         {
            path = Environment.ExpandEnvironmentVariables(path);
            String binFileName;

            // While a translation activity is set, its input file's base name picks the .bin file:
            // an activity file named pump.stp leads to pump.bin in that directory. Otherwise the
            // root node's object name is used.
            if (_loadingActivity != null)
            {
               binFileName = System.IO.Path.GetFileNameWithoutExtension(_loadingActivity.FileName);
               if (File.Exists(path + @"\" + binFileName + ".bin"))
               {
                  isValid = true;
               }
            }

            else if (_TALLANEXTree.Count > 0 && File.Exists(path + @"\" + _TALLANEXTree[0].ObjectName + ".bin"))
            {
               isValid = true;
            }

         }

         return isValid;

      }
      /// <summary>
      /// Returns false if the Clipboard doesn't contain nodes.
      /// </summary>
      public bool CanPasteNodes(TALLANEXTreeNode node)
      {
         if (node != null)
         {
            // Any file drop list can be pasted, as external files; node data is refused when
            // HasAncestor reports the copied node's ID above the target, which keeps a node from
            // being pasted inside its own subtree.
            if (System.Windows.Clipboard.ContainsFileDropList())
            {
               return true;
            }
            else if (System.Windows.Clipboard.ContainsData("TALLANEX.Node"))
            {
               ClipNodeData nodeData = System.Windows.Clipboard.GetData("TALLANEX.Node") as ClipNodeData;
               return (node.HasAncestor(nodeData.ID) == false);
            }
         }
         return false;
      }
      /// <summary>
      /// Returns true if there are nodes that can be saved.
      /// </summary>
      public bool CanSave()
      {
         // Only the root's modified flag is checked.
         return (_TALLANEXTree.Count > 0 && _TALLANEXTree[0].IsModified);
      }
      /// <summary>
      /// Returns false if no geometry nodes can be viewed.
      /// </summary>
      public bool CanView(TALLANEXTreeNode node)
      {
         // A node qualifies only when it is neither loaded nor loading and either its geometry is
         // cached or the selected data can be translated.
         return (_CADViewer != null && node != null && node.IsProcessing == false && node.IsLoadedInViewer == false && (HasFile(node) || CanTranslate()));
      }
      /// <summary>
      /// Centre the camera on the specified.
      /// </summary>
      public void Centre(TALLANEXTreeNode node)
      {
         // The viewer must be present; this method calls it directly.
         _CADViewer.ComponentCentre(new int[] { node.ID });
      }
      /// <summary>
      /// Remove the visible flag for the specified node and its children.
      /// </summary>
      public void HideNode(IComponentNode node)
      {
         // Changes only the model flags for the node and its descendants; nothing is sent to the
         // viewer.
         if (node.IsVisible == true)
         {
            node.IsVisible = false;
         }
         if (node is TALLANEXTreeNode)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode)
                  HideNode(child as IComponentNode);
            }
         }
      }
      /// <summary>
      /// Copies the specified node to the Clipboard.
      /// </summary>
      public void CopyNode(IDXNTreeNode node, bool isCopy = true)
      {
         // The clipboard is cleared first so old file or node data never sits beside the new
         // entry.
         System.Windows.Clipboard.Clear();

         // A plain copy forgets any earlier cut, since the clipboard no longer refers to it;
         // CutNode passes false so the copy it just made is kept.
         if (isCopy)
         {
            _cutNode = null;
         }

         // External files go on the clipboard as a file drop list, which other applications can
         // also read; tree nodes go as a ClipNodeData holding only the ID and the copy flag.
         if (node is ExternalFileTreeNode)
         {
            System.Collections.Specialized.StringCollection files = new System.Collections.Specialized.StringCollection();
            files.Add((node as ExternalFileTreeNode).FileName);
            System.Windows.Clipboard.SetFileDropList(files);
            ServiceLocator.Status.StatusMessage("File copied to clipboard");
         }
         else
         {
            System.Windows.Clipboard.SetData("TALLANEX.Node", ConvertToClipData(node as TALLANEXTreeNode, isCopy));
            ServiceLocator.Status.StatusMessage("Node copied to clipboard");
         }
      }
      /// <summary>
      /// Copies the specified node to the Clipboard and deletes the node.
      /// </summary>
      public void CutNode(IDXNTreeNode node)
      {
         if (node is TALLANEXTreeNode)
         {
            // The copy taken before deletion keeps the subtree available to PasteNode, which finds
            // it by ID through GetCutNodeByID.
            _cutNode = TreeNodeFactory.CopyTreeNode(node, null) as TALLANEXTreeNode;
 
            CopyNode(_cutNode, false);
         }
         else
         {
            _cutNode = null;
            CopyNode(node, false);
         }
         // Deletion comes last, after the clipboard already holds the entry.
         DeleteNode(node);
      }
      /// <summary>
      /// Deletes the specified node.
      /// </summary>
      public void DeleteNode(IDXNTreeNode node)
      {
         if (node is ExternalFileTreeNode)
         {
            ExternalFileTreeNode nodeFile = node as ExternalFileTreeNode;
            // The external file is removed through the handler before the node leaves its parent.
            ExternalFileHandler.RemoveFile(nodeFile.FileName);
            (nodeFile.Parent as TALLANEXTreeNode).RemoveChildNode(node);
         }
         else if (node is TALLANEXTreeNode)
         {
            TALLANEXTreeNode nodeData = node as TALLANEXTreeNode;
            // Children are deleted from the last index down, so each removal leaves the unvisited
            // indexes in place; each descendant is unloaded from the viewer as it goes.
            for (Int32 i = nodeData.Children.Count - 1; i >= 0; i--)
            {
               DeleteNode(nodeData.Children[i]);
            }
            nodeData.Parent.RemoveChildNode(node);

            // Only nodes loaded in the viewer are unloaded there.
            if (nodeData.IsLoadedInViewer)
               _CADViewer.ComponentUnload(new int[] { nodeData.ID });
         }
      }
      /// <summary>
      /// Deletes all highlighted nodes;
      /// </summary>
      public void DeleteHighlightedNodes()
      {
         List<Int32> ids = new List<Int32>();
         List<IComponentNode> nodes = new List<IComponentNode>();
         // Requires a loaded tree, since the walk starts from element 0.
         GetHighlightedNodes(_TALLANEXTree[0], ids, nodes);

         foreach (IComponentNode node in nodes)
         {
            // Deleting a sub-assembly first deletes its children, so later entries in the list may
            // already be gone; the check skips nodes that their parent no longer contains.
            if (node.Parent.Contains(node))
            {
               DeleteNode(node);
            }
         }
      }
      /// <summary>
      /// Export the specified node to a PSO object. 
      /// If nodeToExport is null then export the entire assembly.
      /// </summary>
      public PSOObject GetExportedPSOObject(ExportNodeOption nodesToExport, Boolean isAssemblySpace, TALLANEXTreeNode node, int[] ids)
      {
         // Scans every root attribute; if several match, the last one wins.
         foreach(PSOAttribute attr in TALLANEXTree[0].ObjectAttributes)
         {
            if (attr.Name == "TS_ATTR_READ_LEG_CODE")
            {
               readCode = attr;
            }
         }

         // A null node exports from the root, that is, the whole assembly.
         if (node == null)
            node = TALLANEXTree[0];
            
         return node.ExportToPSOObject(nodesToExport, isAssemblySpace, ids, readCode);
      }
      /// <summary>
      /// Export the full structure to the specified file.
      /// </summary>
      public void ExportFile(string xmlFile, ExportContentType contentType, ICADverter writeCADverter, IUserOptions config, string exportFile, Boolean isBatchMode)
      {


         // The model gets the PSO reader and the chosen writer; the user options replace its write
         // config only when given.
         CADverterTranslationModel structureModel = new CADverterTranslationModel(_translations, _translators.GetPSORead(), writeCADverter, xmlFile);

         if (config != null)
         {
            structureModel.WriteConfig = config;
         }
         // The export is keyed by the selected activity's ID, so an activity must be selected.
         structureModel.ExportStructure(exportFile, (_selectedPSOFile as IActivityModel).ID, contentType, isBatchMode);
      }
      /// <summary>
      /// Returns a BackgroundWorker that export nodes to PSO.
      /// See RunWorkerAsync(Object).
      /// </summary>
      public BackgroundWorker GetExportWorker(PSOObject exportPSO, string xmlFile)
      {
         return ExportStructure(exportPSO, xmlFile);
      }
      /// <summary>
      /// Returns the instance name helper.
      /// </summary>
      public NameHelper GetInstanceNameHelper()
      {
         return _instanceNameHelper;
      }
      /// <summary>
      /// Returns a BackgrounWorker that save PSO to PSOXML.
      /// See RunWorkerAsync(Object).
      /// </summary>
      public BackgroundWorker GetSaveWorker()
      {
         TALLANEXTreeNode root = _TALLANEXTree[0];
         // Writes back to the activity's cached structure file; after a save that is not cancelled
         // the root's modified flags are cleared, so CanSave returns false until the next edit.
         StructureFile structure = new StructureFile(ServiceLocator.Cache.GetStructureFile((_selectedPSOFile as IActivityModel).ID), root.ConvertToPSOObject(), null, null, delegate(Object s, RunWorkerCompletedEventArgs a)
         {
            if (a.Cancelled == true)
            {
               ServiceLocator.Status.StatusMessage("Assembly save cancelled.");
            }
            else
            {
               root.ClearModified();
               ServiceLocator.Status.StatusMessage("Assembly structure saved.");
            }
         });
         return structure.GetSaveWorker();
      }
      /// <summary>
      /// Returns a BackgroundWorker that save PSO to PSOXML in the specified file.
      /// See RunWorkerAsync(Object).
      /// </summary>
      public BackgroundWorker GetSaveAsWorker(string fileName)
      {
         // Writes to the given file; unlike GetSaveWorker, the modified flags stay set, so the
         // cached structure still counts as unsaved.
         StructureFile structure = new StructureFile(fileName, _TALLANEXTree[0].ConvertToPSOObject(), null, null, delegate(Object s, RunWorkerCompletedEventArgs a)
         {
            if (a.Cancelled == true)
            {
               ServiceLocator.Status.StatusMessage("Assembly save cancelled.");
            }
            else
            {
               ServiceLocator.Status.StatusMessage("Assembly structure saved.");
            }
         });
         return structure.GetSaveWorker();
      }
      /// <summary>
      /// Returns true if the specified node and its children is visible in the viewer.
      /// </summary>
      public bool HasViewedNodes(TALLANEXTreeNode node)
      {
         if (_TALLANEXTree.Count == 0)
            return false;
         if (node == null)
            node = _TALLANEXTree[0];

         // IsVisible is nullable; any value other than false, including null, counts as viewed,
         // both here and in AreAnyViewed.
         return (node.IsVisible != false || AreAnyViewed(node));
      }
      /// <summary>
      /// Returns true if the specified node and its children are highlighted in the viewer.
      /// </summary>
      public bool HasHighligtedNodes(TALLANEXTreeNode node)
      {
         if (_TALLANEXTree.Count == 0)
            return false;
         if (node == null)
            node = _TALLANEXTree[0];

         return (node.IsHighlighted || AreAnyHighlighted(node));
      }
      /// <summary>
      /// Returns true if any geometry files exist.
      /// </summary>
      public bool HasGeometry()
      {
         // Same test as CanTranslate: external data, or a loaded tree whose activity has system
         // "GCO" or a CADverter.
         return CanTranslate();
      }
      /// <summary>
      /// Returns true if structure information for this assembly exists.
      /// </summary>
      public bool HasStructure()
      {
         // Structure exists only when the root node is a sub-assembly; a single-part root does not
         // count.
         return (_TALLANEXTree.Count > 0 && _TALLANEXTree[0].IsSubAssy);
      }
      /// <summary>
      /// Returns true if the specified node is visible in the viewer.
      /// </summary>
      public bool IsViewed(TALLANEXTreeNode node)
      {
         if (node == null)
            return false;
         return node.IsLoadedInViewer;
      }
      /// <summary>
      /// Paste the information on the Clipboard to the specified node.
      /// </summary>
      public bool PasteNode(TALLANEXTreeNode node)
      {
         if (System.Windows.Clipboard.ContainsFileDropList())
         {
            // Each dropped file is added as an external file under the target, which is converted
            // to a sub-assembly first.
            StringCollection files = System.Windows.Clipboard.GetFileDropList();
            foreach (String fileName in files)
            {
               AddExternalFile(node, fileName);
            }
         }
         else if (System.Windows.Clipboard.ContainsData("TALLANEX.Node"))
         {
            ClipNodeData nodeData = System.Windows.Clipboard.GetData("TALLANEX.Node") as ClipNodeData;
            // A copy resolves its ID against the live tree, a cut against the detached copy held
            // since CutNode; either lookup fails if the node was deleted or another cut replaced
            // it.
            TALLANEXTreeNode pasteData = nodeData.IsCopy ? (FindNodeByID(nodeData.ID) as TALLANEXTreeNode) : GetCutNodeByID(nodeData.ID);
             

            // An unresolvable entry is dropped from the clipboard together with any cut copy, so
            // the paste commands stop offering it.
            if (pasteData == null)
            {
               _cutNode = null;
               System.Windows.Clipboard.Clear();
               return false;
            }

            // The target becomes a sub-assembly, the source subtree is copied under it, then names
            // are made unique and its geometry is loaded into the viewer.
            ConvertToSubAssy(node);
            TALLANEXTreeNode newNode = TreeNodeFactory.CopyTreeNode(pasteData, node) as TALLANEXTreeNode;
            node.AddChild(newNode);

            // Pasted names that clash with other nodes, or that belong to edited nodes, are
            // replaced by unique names from the instance helper.
            ValidatePastedNode(newNode);

            LoadNode(newNode);
            
            // A cut can be pasted once: the copy and the clipboard are cleared afterwards, while
            // copied data stays for further pastes.
            if (!nodeData.IsCopy)
            {
               _cutNode = null;
               System.Windows.Clipboard.Clear();
            }
         }
         else
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Change the visible state for this node and all its children.
      /// </summary>
      public void SetVisibility(IComponentNode node, bool? isSelected)
      {
         // Sub-assembly nodes are not shown or hidden themselves; only other component nodes are
         // sent to the viewer, and their model flag changes only when the viewer call succeeds. A
         // null isSelected changes nothing at any level but still walks the children.
         if (!(node is TALLANEXTreeNode) || !(node as TALLANEXTreeNode).IsSubAssy)
         {
            if (isSelected == true && node.IsVisible == false)
            {
               if (_CADViewer.ComponentShow(new int[] { node.ID }))
               {
                  node.IsVisible = true;
               }
               else
               {
                  ServiceLocator.Log.Warning("Viewer plug-in failed to show node.");
               }

            }
            else if (isSelected == false)
            {
               if (node.IsVisible == true)
               {
                  if (_CADViewer.ComponentHide(new int[] { node.ID }))
                  {
                     node.IsVisible = false;
                  }
                  else
                  {
                     // After a failed hide the node ends marked visible, matching the viewer; the
                     // property is written false and then true.
                     node.IsVisible = false;
                     node.IsVisible = true;
                     ServiceLocator.Log.Warning("Viewer plug-in failed to hide node.");
                  }
               }

            }
         }
         // The recursion covers every descendant that is a component node, whatever happened at
         // this level.
         if (node is TALLANEXTreeNode && (node as TALLANEXTreeNode).HasChildren)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode)
                  SetVisibility(child as IComponentNode, isSelected);
            }
         }
      }
      /// <summary>
      /// Cancel any loading and return to the default state.
      /// </summary>
      public void StopLoading()
      {
         // Flags are cleared first so the UI stops showing progress while the waits below run.
         IsLoadingStructure = false;
         IsLoadingComponents = false;

         // Stages are stopped in order (translation, structure read, component processor) and each
         // is given up to five seconds to signal; a timeout is only logged.
         if (_loadingActivity != null && _loadingActivity.HasCompleted == false)
         {
            _loadingActivity.Kill();
            if (_generatingFilesEvent.WaitOne(EVENT_TIMEOUT) == false)
            {
               ServiceLocator.Log.Debug("Time-out waiting for _generatingFilesEvent");
            }
         }

         try
         {
            // Exceptions from stopping the reader or processor, or from waiting on them, are
            // caught and ignored, so Clear is still reached.
            if (_structure != null)
            {
               _structure.Stop();
               if (_loadingStructureEvent.WaitOne(EVENT_TIMEOUT) == false)
               {
                  ServiceLocator.Log.Debug("Time-out waiting for _loadingStructureEvent");
               }
            }
         }
         catch { }
         try
         {
            if (_componentProcessor != null)
            {
               _componentProcessor.Stop();
               if (_generatingComponentsEvent.WaitOne(EVENT_TIMEOUT) == false)
               {
                  ServiceLocator.Log.Debug("Time-out waiting for _generatingComponentsEvent");
               }
            }
         }
         catch { }
         // Clear runs even after timeouts, so the tree and viewer are emptied regardless.
         Clear();
      }
      /// <summary>
      /// Change the highlighted state for the specified node and its children.
      /// </summary>
      public void ToggleHighlight(IComponentNode node)
      {
         if (node is TALLANEXTreeNode && (node as TALLANEXTreeNode).IsSubAssy)
         {
            // For a sub-assembly the target is the opposite of its own flag, and only children
            // that differ from it are toggled, so all descendants converge on that target; the
            // sub-assembly's own flag is not set here. With one child highlighted and one not,
            // only the second is toggled, leaving both highlighted.
            Boolean state = !node.IsHighlighted;
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode && (child as IComponentNode).IsHighlighted != state)
                  ToggleHighlight(child as IComponentNode);
            }
         }
         else if (node.IsHighlighted)
         {
            // The model flag changes only after the viewer accepts the call; on failure it is
            // logged and the flag stays as it was.
            if (_CADViewer.ComponentUnhighlight(new int[] { node.ID }))
            {
               node.IsHighlighted = false;
            }
            else
            {
               ServiceLocator.Log.Warning("Viewer plug-in failed to remove highlight.");
              
            }
            
         }
         else
         {
            // A part not loaded in the viewer is left unhighlighted, so toggling it does nothing.
            if (node.IsLoadedInViewer)
            {
               if (_CADViewer.ComponentHighlight(new int[] { node.ID }))
               {
                  node.IsHighlighted = true;
               }
               else
               {
                  ServiceLocator.Log.Warning("Viewer plug-in failed to highlight node.");
               }
            }
         }
      }
      /// <summary>
      /// Remove highlight from all nodes.
      /// </summary>
      public void ClearHighlights()
      {
         List<Int32> ids = new List<Int32>();
         List<IComponentNode> nodes = new List<IComponentNode>();
         // Collects every highlighted node and, separately, the IDs of those loaded in the viewer;
         // requires a loaded tree.
         GetHighlightedNodes(_TALLANEXTree[0], ids, nodes);

         if (ids.Count > 0)
         {
            // One batched viewer call unhighlights all loaded IDs; on failure no model flag is
            // cleared. When no highlighted node is loaded, the list stays empty and unloaded nodes
            // keep their flags.
            if (_CADViewer.ComponentUnhighlight(ids.ToArray()))
            {
               foreach (IComponentNode node in nodes)
               {
                  node.IsHighlighted = false;
               }
            }
            else
            {
               ServiceLocator.Log.Warning("Viewer plug-in failed to remove highlights.");
            }
         }
         // A root highlighted without being loaded in the viewer is not collected above, so its
         // flag is cleared directly.
         if (_TALLANEXTree[0].IsHighlighted && !_TALLANEXTree[0].IsLoadedInViewer)
         {
            _TALLANEXTree[0].IsHighlighted = false;
         }
      }
      /// <summary>
      /// Update the viewer with the position of the node.
      /// </summary>
      public void UpdateViewerTransform(IComponentNode node)
      {
         if (node.IsLoadedInViewer)
         {
            // Loaded nodes are sent to ComponentLoad again with their current global transform and
            // visibility, a null visibility counting as hidden; the walk visits every descendant,
            // loaded or not.
            _CADViewer.ComponentLoad(node.ID, string.Empty, node.GetGlobalTransform(), node.IsVisible.GetValueOrDefault(), null);
         }
         if (node is TALLANEXTreeNode)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode)
                  UpdateViewerTransform(child as IComponentNode);
            }
         }
      }
            
      /// <summary>
      /// Check if the following CADverter translators can translate and visualise the specified file into CADviewer.
      /// </summary>
      public bool CanViewFile(string file)
      {
         ICADverter translator = _translators.GetReadLegForFile(file);
         // Viewable when a read translator matches the file or the file is PSOXML, the same test
         // that ViewFile applies.
         return (translator != null || CADverterService.IsPSOXML(file));
      }
      /// <summary>
      /// Returns false if the specified activity does not contain data that can be viewed.
      /// </summary>
      public bool CanViewActivity(IActivityModel activity)
      {
         // Mirrors the branches of ViewActivity without side effects; the activity already
         // selected returns false, since ViewActivity takes no action for it.
         if (_selectedPSOFile != activity)
         {
            // Structure and external data need a cached structure file; exports need a read
            // translator for their system; writes need their output file; anything else needs a
            // cached viewer file or an input file that a translator can read.
            if (activity.IsStructure || activity is IExternalData)
            {
               if (ServiceLocator.Cache.HasStructureFile(activity.ID))
               {
                  return true;

               }
            }
            else if (activity.IsExport)
            {
               if (_translators.GetReadLegForName(activity.System) != null)
               {
                  return true;
               }
            }
            else if (activity.IsWrite)
            {
               if (File.Exists(activity.OutputName))
               {
                  return true;
               }
            }
            else
            {
               if (ServiceLocator.Cache.HasViewerFile(activity.ID))
               {
                  return true;
               }
               else if (File.Exists(activity.FileName) && _translators.GetReadLegForFile(activity.FileName) != null)
               {
                  return true;
               }
            }

         }
         return false;

      }
      /// <summary>
      /// Load activity model ID into the viewer.
      /// </summary>
      public bool ViewActivity(IActivityModel activity, out String error)
      {
         if (_selectedPSOFile != activity)
         {
            // Any current load is stopped and the structure flag raised before the branch-specific
            // work; branches that fail lower it again.
            StopLoading();
            IsLoadingStructure = true;
            if (activity.IsStructure || activity is IExternalData)
            {
               // Selecting the activity runs LoadStructure at once; the cache check after it only
               // decides the returned error.
               SelectedPSOFile = activity;
               if (ServiceLocator.Cache.HasStructureFile(activity.ID) == false)
               {
                  error = "The structure data for the translation does not exist.";
                  IsLoadingStructure = false;
                  return false;
               }
            }
            else if (activity.IsExport)
            {
               if (_translators.GetReadLegForName(activity.System) == null)
               {
                  error = "You do not have a translator that can read this file (Format=" + string.Join(", ", CADverterService.GetFileCADFamily(activity.System)) + ")";
                  IsLoadingStructure = false;
                  return false;
               }
               // The export's data is read through a new translation model built with no reader or
               // writer; ReadCompletedHandler selects the read result when it finishes.
               LoadingActivity = new CADverterTranslationModel(_translations, null, null, activity).ReadStructure(ReadCompletedHandler);
            }
            else if (activity.IsWrite)
            {
               if (System.IO.File.Exists(activity.OutputName))
               {


                  // A write activity is viewed by reading its output file as a plain file through
                  // ViewFile.
                  return ViewFile(activity.OutputName, out error);
               }
               error = "The output file for the translation does not exist.";
               IsLoadingStructure = false;
               IsViewing = false;
               return false;
            }
            else
            {
               // Without cached viewer data, the input file is viewed directly if it still exists.
               if (!ServiceLocator.Cache.HasViewerFile(activity.ID))
               {
                  if (File.Exists(activity.FileName))
                  {

                     return ViewFile(activity.FileName, out error);
                  }

                  error = "The input file for the translation could not be found.";
                  IsLoadingStructure = false;
                  IsViewing = false;
                  return false;
               }
               // The activity is tracked as loading, and the files event is reset so that
               // StopLoading can wait for ReadCompletedHandler.
               LoadingActivity = activity;

               _generatingFilesEvent.Reset();
               new CADverterTranslationModel(_translations, null, null, activity).ReadStructure(ReadCompletedHandler);
            }
         }
         // Reaching this point, including when the activity is already selected, reports success
         // with an empty error.
         error = "";
         return true;
      }
      /// <summary>
      /// Load file into the viewer.
      /// </summary>
      public bool ViewFile(string file, out String error)
      {
         ICADverter readCADverter = _translators.GetReadLegForFile(file);
         // The translator check comes before StopLoading, so an unreadable file leaves the current
         // view untouched.
         if (readCADverter == null && CADverterService.IsPSOXML(file) == false)
         {
            error = "You do not have a translator that can read this file (Format=" + string.Join(", ", CADverterService.GetFileCADFamily(file)) + ")";
            return false;
         }
         StopLoading();
         // Selecting the placeholder unlocks any previous activity; the read result is selected
         // later by ReadCompletedHandler.
         SelectedPSOFile = _EmptyActivity;
         IsLoadingStructure = true;
         _generatingFilesEvent.Reset();

         // The file is read with the matching translator, which is null for PSOXML input.
         LoadingActivity = new CADverterTranslationModel(_translations, readCADverter, null, file).ReadStructure(ReadCompletedHandler);
         error = "";
         return true;
      }
      /// <summary>
      /// Gets the first node to search.
      /// </summary>
      public TALLANEXTreeNode StartSearch()
      {
         // Earlier highlights are cleared so only the new results stay highlighted; requires a
         // loaded tree.
         ClearHighlights();
         return _TALLANEXTree[0];
      }
      /// <summary>
      /// Show the results of the search.
      /// </summary>
      public void SearchResult(TALLANEXTreeNode node)
      {
         if (node != null)
         {
            if (node.Parent != null && node.Parent.IsExpanded == false)
               node.Parent.IsExpanded = true;
            node.BringNodeIntoView();
            ToggleHighlight(node);
            // ToggleHighlight leaves sub-assemblies and unloaded parts unflagged and turns off a
            // highlight that was already on; forcing the flag makes every result end highlighted
            // in the tree.
            if (!node.IsHighlighted)
               node.IsHighlighted = true;
         }
      }
      /// <summary>
      /// Show the results of the search.
      /// </summary>
      public void SearchResult(TALLANEXTreeNode[] nodes)
      {
         foreach (TALLANEXTreeNode node in nodes)
         {
            if (node.Parent != null && node.Parent.IsExpanded == false)
               node.Parent.IsExpanded = true;

            // SetHighlight only adds highlights, so results already highlighted stay that way; the
            // view scrolls only to the first result.
            SetHighlight(node);

            if (!node.IsHighlighted)
               node.IsHighlighted = true;
         }
         if (nodes.Length > 0)
            nodes[0].BringNodeIntoView();
      }
      /// <summary>
      /// Highlight the nodes that come from the specified file.
      /// </summary>
      public void SelectFile(string fileName)
      {
         if (_TALLANEXTree.Count > 0)
         {
            List<TALLANEXTreeNode> nodes = new List<TALLANEXTreeNode>();
            // Matching stops at the first node on each branch whose file equals the name, ignoring
            // case; an empty tree changes nothing.
            GetNodesByFile(fileName, _TALLANEXTree[0], nodes);
            SearchResult(nodes.ToArray());
         }
      }
      
      /// <summary>
      /// Empties the viewer, the tree and any node data on the clipboard, then waits for the
      /// viewer's Cleared callback. StopLoading calls it, so every new load starts from an empty
      /// tree.
      /// </summary>
      private void Clear()
      {
         IsViewing = false;
         if (_CADViewer != null)
         {
            // The event is reset before the viewer is told to clear, so a Cleared callback that
            // arrives quickly is not lost.
            _clearViewerEvent.Reset();
            _CADViewer.Clear();
         }

         // The tree collection is changed only through the dispatcher, here as in LoadStructure.
         ServiceLocator.Dispatcher.Invoke(new Action(() =>
         {
            _TALLANEXTree.Clear();
         }));

         // Clipboard node data holds only node IDs, which no longer match anything once the tree
         // is emptied, so it is dropped; a clipboard holding only files is left alone.
         if (System.Windows.Clipboard.ContainsData("TALLANEX.Node"))
            System.Windows.Clipboard.Clear();
         NodeID.Reset();
         if (_CADViewer != null)
         {
            // The wait comes last, so the tree and clipboard work runs while the viewer clears.
            if (_clearViewerEvent.WaitOne(EVENT_TIMEOUT) == false)
            {
               ServiceLocator.Log.Debug("Time-out waiting for _clearViewerEvent");
            }
         }
      }
      /// <summary>
      /// Sends a pasted subtree's cached geometry to the viewer. A sub-assembly's own geometry is
      /// cached under its object name plus "_geom" and loaded through a component node it adds; a
      /// part loads under its own ID. A node without a cached file is skipped, but the children of
      /// a sub-assembly are still visited.
      /// </summary>
      private void LoadNode(IDXNTreeNode node)
      {
         if (node is TALLANEXTreeNode)
         {
            TALLANEXTreeNode nodeData = node as TALLANEXTreeNode;
            String objectName = nodeData.ObjectName + (nodeData.IsSubAssy ? "_geom" : "");
            String geometryFile = ServiceLocator.Cache.GetComponentFile((_selectedPSOFile as IActivityModel).ID, objectName);
            if (File.Exists(geometryFile))
            {
               IComponentNode componentNode = nodeData.IsSubAssy ? nodeData.AddComponentNode() : nodeData;
               // The node stays marked as processing until the viewer's Loaded or NotLoaded
               // callback clears it.
               if (_CADViewer.ComponentLoad(componentNode.ID, geometryFile, componentNode.GetGlobalTransform(), _isShowOnViewerLoad, null))
               {
                  componentNode.IsProcessing = true;
               }
               else
               {
                  ServiceLocator.Log.Warning(String.Format("Failed to load component into viewer (Name: {0}, ID: {1})", nodeData.ObjectName, componentNode.ID));
               }
            }
            if (nodeData.IsSubAssy)
            {
               foreach (IDXNTreeNode child in nodeData.Children)
               {
                  LoadNode(child);
               }
            }
         }
      }
      /// <summary>
      /// Runs on its own thread after a structure load. It resets the progress counters, then lets
      /// a ComponentProcessor walk the root's object and report each component name, which
      /// ViewComponent sends to the viewer. An empty tree or a missing viewer makes it do nothing.
      /// </summary>
      private void LoadViewerFromCache()
      {
         if (_TALLANEXTree.Count > 0 && _CADViewer != null)
         {
            IsLoadingComponents = true;
            ComponentPercent = 0;
            _componentCount = 0;
            _instanceCount = 0;
            _componentTotal = 0;
            _componentsProcessed = 0;
            // The completion delegate ends the loading flag only on cancel or error, because on
            // success progress reaching 100 ends it; in every case it releases the processor and
            // signals StopLoading.
            _componentProcessor = new ComponentProcessor(_selectedPSOFile as IComponentActivity, _TALLANEXTree[0].PSOInstance.Child, delegate(Object s, RunWorkerCompletedEventArgs a)
            {
               if (a.Cancelled == true || a.Error != null)
               {
                  IsLoadingComponents = false;
               }
               _componentProcessor = null;
               _generatingComponentsEvent.Set();
            });
            _componentProcessor.ComponentProcessed += delegate(Object s2, ComponentProcessedEventArgs a2)
            {
               ViewComponent(a2.Name);
            };
            // The total is the component count plus the extra instances already counted by
            // ViewComponent: 10 components and one component placed 4 times so far gives 10 + 3 =
            // 13. If some components are already processed, the percentage is recomputed on the
            // 100 scale.
            _componentProcessor.ComponentCount += delegate(Object s3, ComponentCountEventArgs a3)
            {
               _componentCount = a3.Count;
               lock (_componentTotalLock)
               {
                  _componentTotal = _componentCount + _instanceCount;
               }
               if (_componentsProcessed > 0)
                  ComponentPercent = 100.0f * _componentsProcessed / _componentTotal;
               // With no components at all there is nothing to wait for, so loading ends here.
               if (_componentCount == 0)
                  IsLoadingComponents = false;
            };
            // The event is reset before Start, so a StopLoading during this run waits for its
            // completion.
            _generatingComponentsEvent.Reset();
            _componentProcessor.Start();
         }
      }
      /// <summary>
      /// Loads the activity's cached structure file into a new tree. The field is set and announced
      /// directly rather than through SelectedPSOFile, then StopLoading runs on the dispatcher to
      /// clear the old tree and viewer. The reader's completion delegate builds the root node, adds
      /// it on the dispatcher, points FindModel at it and starts LoadViewerFromCache on a new
      /// thread.
      /// </summary>
      private void LoadStructure(IActivityModel activity)
      {
         _selectedPSOFile = activity;
         OnPropertyChanged("SelectedPSOFile");
         ServiceLocator.Dispatcher.Invoke(new Action(() =>
         {
            StopLoading();
         }));
         // Search is detached from the old tree before the new one is built.
         FindModel.SetRoot(null);

         if (File.Exists(ServiceLocator.Cache.GetStructureFile(activity.ID)))
         {
            // The root instance and object are created up front; the reader fills the object, and
            // the instance is linked to it before reading starts.
            PSOInstance rootInst = new PSOInstance(activity.FileName);
            PSOObject rootObj = new PSOObject(activity.ModelName);
            _structure = new StructureFile(ServiceLocator.Cache.GetStructureFile(activity.ID), rootObj, _instanceNameHelper, _objectNameHelper, delegate(Object s, RunWorkerCompletedEventArgs a)
            {
               try
               {
                  IsLoadingStructure = false;
                  // Cancel clears the viewing flag, a missing or false result shows an error
                  // dialog, and only a result whose text parses as true builds the tree.
                  if (a.Cancelled == true)
                  {
                     IsViewing = false;
                     ServiceLocator.Status.StatusMessage("Assembly load cancelled.");
                  }
                  else if (a.Result == null || bool.Parse(a.Result.ToString()) == false)
                  {
                     IsViewing = true;
                     ServiceLocator.Status.StatusMessage("Failed to load assembly.");
                     ServiceLocator.Dialog.ShowErrorMessage(null, NAME, "A problem was detected while loading the structure for:\n" + activity.DisplayName + "\n\nPlease refer to the Event Viewer for details.");
                  }
                  else
                  {
                     TALLANEXTreeNode rootNode = TreeNodeFactory.CreateTreeNode(_instanceNameHelper, _objectNameHelper, rootInst, activity.ID, null);
                     rootNode.IsExpanded = true;

                     // The root is added on the dispatcher, and the event is set in a finally
                     // block, so the wait below ends even if Add throws.
                     ManualResetEvent treeRootLoadedEvent = new ManualResetEvent(false);

                     ServiceLocator.Dispatcher.Invoke(new Action(() =>
                     {
                        try
                        {
                           _TALLANEXTree.Add(rootNode);

                        }
                        finally
                        {

                           treeRootLoadedEvent.Set();
                        }
                     }));
                     ServiceLocator.Status.StatusMessage("Assembly structure loaded.");

                     if (treeRootLoadedEvent.WaitOne(EVENT_TIMEOUT) == false)
                     {
                        ServiceLocator.Log.Debug("Time-out waiting for treeRootLoadedEvent");
                     }

                     // Search is attached only to a root that was built successfully.
                     FindModel.SetRoot(rootNode);
                  }
                  // The component thread starts after every outcome, including cancel and failure;
                  // LoadViewerFromCache returns at once when no root was added.
                  Thread thread = new Thread(new ThreadStart(LoadViewerFromCache));
                  thread.Start();
               }
               finally
               {
                  // Signals StopLoading and drops the reader however the completion ends.
                  _loadingStructureEvent.Set();
                  _structure = null;
               }
            });
            try
            {
               // IsLoading is cleared on the instance only if Load returns without throwing; an
               // exception from it is caught and ignored.
               rootInst.Child = rootObj;
               _structure.Load();
               rootInst.IsLoading = false;
            }
            catch { }
         }
         else
         {
            // Without a structure file nothing is read, so the flag is lowered and the event set
            // by hand, keeping StopLoading from waiting the full timeout.
            IsLoadingStructure = false;
            _loadingStructureEvent.Set();
            ServiceLocator.Dialog.ShowErrorMessage(null, NAME, "No structure data is available for:\n" + activity.DisplayName + "\n\nPlease refer to the translator Log for details.");
         }
         // Viewing is switched on in both branches, before any asynchronous read has completed.
         IsViewing = true;
      }
      /// <summary>
      /// Builds a StructureFile that writes the given object to the XML file and returns its save
      /// worker; the completion only reports cancel or success in the status bar.
      /// </summary>
      private BackgroundWorker ExportStructure(PSOObject exportPSO, string xmlFile)
      {
         StructureFile exportFactory = new StructureFile(xmlFile, exportPSO, null, null, delegate(Object s, RunWorkerCompletedEventArgs a)
         {
            if (a.Cancelled == true)
            {
               ServiceLocator.Status.StatusMessage("Export cancelled.");
            }
            else
            {
               ServiceLocator.Status.StatusMessage("Created data for export.");
            }
         });
         return exportFactory.GetSaveWorker();
      }
      /// <summary>
      /// Called for each component name that the processor reports. It loads the cached file into
      /// the viewer once for every node with that object name, then adjusts the progress total by
      /// the instances it found.
      /// </summary>
      private void ViewComponent(string name)
      {
         ServiceLocator.Log.Debug("ViewComponent: " + name);
         Int32 componentCount = 0;

         // Get the IV version if it exists.  If not default to the dev3d version.
         string fileName = ServiceLocator.Cache.GetIVComponentFile((_selectedPSOFile as IActivityModel).ID, name);
         if (!File.Exists(fileName))
            fileName = ServiceLocator.Cache.GetComponentFile((_selectedPSOFile as IActivityModel).ID, name);

         if (File.Exists(fileName))
         {
            // componentCount is still zero here, so the check after the loop is true exactly when
            // no node was loaded.
            int oldComponentCount = componentCount;
            foreach (IComponentNode nodeData in EnumerateNodesByObjectName(name))
            {
               ServiceLocator.Log.Debug(" ViewComponent - loading node: " + nodeData.DisplayName);
               if (_CADViewer.ComponentLoad(nodeData.ID, fileName, nodeData.GetGlobalTransform(), _isShowOnViewerLoad, null))
               {
                  nodeData.IsProcessing = true;
                  componentCount++;
               }
               else
               {
                  ServiceLocator.Log.Warning(String.Format("Failed to load component into viewer (Name: {0}, ID: {1})", name, nodeData.ID));
               }
            }
            if (oldComponentCount == componentCount)
            {
               ServiceLocator.Log.Debug(" ViewComponent - failed to find any nodes!");
            }
         }
         else
         {
            ServiceLocator.Log.Warning("Failed to find component: " + fileName);
         }
         // Every loaded node after the first is an extra instance; when no node loads this
         // subtracts one. Once the ComponentCount event has counted each component, only the
         // extras are added to the total; before that event fires, all loaded nodes are added.
         // With a known count, 4 loaded nodes add 3.
         _instanceCount += componentCount - 1;
         Int32 count = _componentCount == 0 ? componentCount : (componentCount - 1);
         if (count != 0)
         {
            lock (_componentTotalLock)
            {
               _componentTotal += count;
            }
            // A positive total uses the same 100 or 50 scale as the Loaded callback; a total of
            // zero or less sets 100 and so ends loading.
            if (_componentTotal > 0)
            {
               if (_componentCount > 0)
                  ComponentPercent = 100.0f * _componentsProcessed / _componentTotal;
               else
                  ComponentPercent = 50.0f * _componentsProcessed / _componentTotal;
            }
            else
            {
               ComponentPercent = 100;
            }
         }
      }
      /// <summary>
      /// Runs when a translation read finishes. It clears the loading activity, resets the
      /// structure event, and selects the read result if its full read succeeded, which starts
      /// LoadStructure. The files event is signalled last, so StopLoading's wait ends only after
      /// the selection.
      /// </summary>
      private void ReadCompletedHandler(Object sender, ProcessMonitorEventArgs args)
      {
         LoadingActivity = null;
         _loadingStructureEvent.Reset();

         // A non-null result activity is cast to IStructureActivity, so it must implement that
         // interface.
         if (args.Activity != null && (args.Activity as IStructureActivity).FullReadResult == CADverterResult.Success)
         {
            SelectedPSOFile = args.Activity;
         }
         else
         {
            IsViewing = false;
            ServiceLocator.Status.StatusMessage("Failed to load structure.");
         }
         IsLoadingStructure = false;
         _generatingFilesEvent.Set();
      }

      /// <summary>
      /// Only the ID and the copy flag are stored; PasteNode finds the node again from the ID.
      /// </summary>
      private ClipNodeData ConvertToClipData(TALLANEXTreeNode node, bool isCopy = true)
      {
         ClipNodeData clipData = new ClipNodeData();
         clipData.ID = node.ID;
         clipData.IsCopy = isCopy;
         return clipData;
      }
      /// <summary>
      /// Depth-first search from the root that returns the first component node with the ID; an
      /// empty tree or no match gives null.
      /// </summary>
      private IComponentNode FindNodeByID(Int32 id, IComponentNode node = null)
      {
         if (node == null)
         {
            if (_TALLANEXTree.Count == 0 || _TALLANEXTree[0] == null)
               return null;
            node = _TALLANEXTree[0];
         }
         if (node.ID == id)
            return node;
         if (node is TALLANEXTreeNode)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode)
               {
                  IComponentNode result = FindNodeByID(id, child as IComponentNode);
                  if (result != null)
                     return result;
               }
            }
         }
         return null;
      }
      /// <summary>
      /// Finds a different node with the same instance name by skipping the node with the given ID;
      /// the search is depth-first from the root, so the tree must not be empty.
      /// </summary>
      private TALLANEXTreeNode FindFirstNodeByInstanceName(String name, Int32 id, TALLANEXTreeNode node = null)
      {
         if (node == null)
         {
            node = _TALLANEXTree[0];
         }
         if (node.ID != id && node.InstanceName == name)
            return node;

         foreach (IDXNTreeNode child in node.Children)
         {
            if (child is TALLANEXTreeNode)
            {
               TALLANEXTreeNode result = FindFirstNodeByInstanceName(name, id, child as TALLANEXTreeNode);
               if (result != null)
                  return result;
            }
         }
         return null;
      }
      /// <summary>
      /// Lazily yields the component nodes whose geometry is named by name. Under a node with
      /// children, a "_geom" name matching its object name yields the geometry node it adds; leaves
      /// match on their object name. A childless root is yielded whatever the name, so a tree made
      /// of one part always receives the loaded file.
      /// </summary>
      private IEnumerable<IComponentNode> EnumerateNodesByObjectName(String name, TALLANEXTreeNode node = null)
      {
         if (node == null)
         {
            node = _TALLANEXTree[0];
         }
         if (node.HasChildren)
         {
            if (name.EndsWith("_geom") && node.ObjectName + "_geom" == name)
            {
               yield return node.AddComponentNode();
            }
            foreach (IDXNTreeNode child in node.Children)
            {
               if (child is TALLANEXTreeNode)
               {
                  foreach (IComponentNode result in EnumerateNodesByObjectName(name, child as TALLANEXTreeNode))
                  {
                     yield return result;
                  }
               }
            }
         }
         else if (node.ObjectName == name)
         {
            yield return node;
         }
         else if (node == _TALLANEXTree[0])
         {
            yield return node;
         }
      }
      /// <summary>
      /// A node without a file of its own takes its nearest ancestor's, so the search stops at the
      /// first match on each branch; highlighting a sub-assembly covers its children.
      /// </summary>
      private void GetNodesByFile(String fileName, TALLANEXTreeNode node, List<TALLANEXTreeNode> nodes)
      {
         if (String.Equals(node.File, fileName, StringComparison.OrdinalIgnoreCase))
         {
            nodes.Add(node);
            return;
         }
         foreach (IDXNTreeNode child in node.Children)
         {
            if (child is TALLANEXTreeNode)
               GetNodesByFile(fileName, child as TALLANEXTreeNode, nodes);
         }
      }
      /// <summary>
      /// Only the most recent cut can be resolved; any other ID returns null.
      /// </summary>
      private TALLANEXTreeNode GetCutNodeByID(Int32 id)
      {
         if (_cutNode != null && _cutNode.ID == id)
            return _cutNode;

         return null;
      }
      /// <summary>
      /// Depth-first; returns true at the first tree-node descendant whose visibility is not false;
      /// children of other types, such as external files, are ignored.
      /// </summary>
      private bool AreAnyViewed(TALLANEXTreeNode node)
      {
         foreach (IDXNTreeNode child in node.Children)
         {
            if (child is TALLANEXTreeNode)
            {
               if ((child as TALLANEXTreeNode).IsVisible != false)
                  return true;
               if (AreAnyViewed(child as TALLANEXTreeNode))
                  return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Same walk as AreAnyViewed, testing the highlighted flag instead.
      /// </summary>
      private bool AreAnyHighlighted(TALLANEXTreeNode node)
      {
         foreach (IDXNTreeNode child in node.Children)
         {
            if (child is TALLANEXTreeNode)
            {
               if ((child as TALLANEXTreeNode).IsHighlighted)
                  return true;
               if (AreAnyHighlighted(child as TALLANEXTreeNode))
                  return true;
            }
         }
         return false;
      }
      /// <summary>
      /// The root is collected only when it is highlighted and loaded; descendants are collected
      /// when highlighted, with their IDs added only if loaded. Only children that have children
      /// are recursed into, and a recursive call cannot collect its start node twice because that
      /// node has a parent.
      /// </summary>
      private void GetHighlightedNodes(IComponentNode node, List<int> ids, List<IComponentNode> nodes)
      {
         if (node.Parent == null && node.IsHighlighted && node.IsLoadedInViewer)
         {
            ids.Add(node.ID);
            nodes.Add(node);
         }
         if (node is TALLANEXTreeNode)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               IComponentNode childData = child as IComponentNode;
               if (childData != null)
               {
                  if (childData.IsHighlighted)
                  {
                     if (childData.IsLoadedInViewer)
                     {
                        ids.Add(childData.ID);
                     }
                     nodes.Add(childData);
                  }
                  if (childData is TALLANEXTreeNode && (childData as TALLANEXTreeNode).HasChildren)
                  {
                     GetHighlightedNodes(childData, ids, nodes);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Shaped like ToggleHighlight, but it only adds highlights: a sub-assembly passes it to
      /// children not yet highlighted, and a part not loaded in the viewer is flagged in the model
      /// without a viewer call.
      /// </summary>
      private void SetHighlight(IComponentNode node)
      {
         if (node is TALLANEXTreeNode && (node as TALLANEXTreeNode).IsSubAssy)
         {
            foreach (IDXNTreeNode child in (node as TALLANEXTreeNode).Children)
            {
               if (child is IComponentNode && (child as IComponentNode).IsHighlighted == false)
                  SetHighlight(child as IComponentNode);
            }
         }
         else if (!node.IsHighlighted)
         {
            if (node.IsLoadedInViewer)
            {
               if (_CADViewer.ComponentHighlight(new int[] { node.ID }))
               {
                  node.IsHighlighted = true;
               }
               else
               {
                  ServiceLocator.Log.Warning("Viewer plug-in failed to highlight node.");
               }
            }
            else
            {
               node.IsHighlighted = true;
            }
         }
      }
      /// <summary>
      /// Walks the pasted subtree and renames every node whose instance name fails
      /// IsNodeInstanceNameValid.
      /// </summary>
      private void ValidatePastedNode(TALLANEXTreeNode node)
      {
         if (IsNodeInstanceNameValid(node) == false)
         {
            node.InstanceName = _instanceNameHelper.GetUniqueName(node.InstanceName);
         }
         if (node.HasChildren)
         {
            foreach (IDXNTreeNode child in node.Children)
            {
               if (child is TALLANEXTreeNode)
                  ValidatePastedNode(child as TALLANEXTreeNode);
            }
         }
      }
      /// <summary>
      /// A name not shared is valid. A shared name is valid only for an unmodified node, and, when
      /// another node in the tree has that name, only if that node has the same object name and PSO
      /// instance.
      /// </summary>
      private bool IsNodeInstanceNameValid(TALLANEXTreeNode node)
      {
         if (_instanceNameHelper.IsNameShared(node.InstanceName))
         {
            TALLANEXTreeNode result = FindFirstNodeByInstanceName(node.InstanceName, node.ID);
            if (result == null)
            {
               return (!node.IsModified);
            }
            return (!node.IsModified && result.ObjectName == node.ObjectName && result.PSOInstance == node.PSOInstance);
         }
         return true;
      }
      /// <summary>
      /// A node has geometry when a component file is cached for its object name, or when the tree
      /// is a single root and a viewer file is cached for the activity.
      /// </summary>
      private bool HasFile(TALLANEXTreeNode node)
      {
         return ServiceLocator.Cache.HasComponentFile((_selectedPSOFile as IActivityModel).ID, node.ObjectName) || (_TALLANEXTree.Count == 1 && ServiceLocator.Cache.HasViewerFile((_selectedPSOFile as IActivityModel).ID));
      }
      /// <summary>
      /// Translation is possible for external data, or for a loaded tree whose activity has system
      /// "GCO" or a CADverter; the cast requires the selection to be an activity.
      /// </summary>
      private bool CanTranslate()
      {
         return (_selectedPSOFile is IExternalData || (_TALLANEXTree.Count > 0 && ((_selectedPSOFile as IActivityModel).System == "GCO" || (_selectedPSOFile as IActivityModel).CADverter != null)));
      }
      /// <summary>
      /// Turns a part into a sub-assembly: its viewer instance is unloaded, its cached file is
      /// copied to the "_geom" name that LoadNode looks up for sub-assemblies, and a component node
      /// is added and loaded with the original file. A sub-assembly is left alone, and without a
      /// cached file no component node is added.
      /// </summary>
      private void ConvertToSubAssy(TALLANEXTreeNode node)
      {
         if (node.IsSubAssy == false)
         {
            if (node.IsLoadedInViewer)
               _CADViewer.ComponentUnload(new int[] { node.ID });

            String objectName = node.ObjectName;
            String fileName = ServiceLocator.Cache.GetComponentFile((_selectedPSOFile as IActivityModel).ID, objectName);
            if (File.Exists(fileName))
            {
               String geometryFile = ServiceLocator.Cache.GetComponentFile((_selectedPSOFile as IActivityModel).ID, objectName + "_geom");
               if (!File.Exists(geometryFile))
               {
                  File.Copy(fileName, geometryFile);
               }
               IComponentNode componentNode = node.AddComponentNode();
               if (_CADViewer.ComponentLoad(componentNode.ID, fileName, componentNode.GetGlobalTransform(), _isShowOnViewerLoad, null))
               {
                  componentNode.IsProcessing = true;
               }
            }
         }
      }

      /// <summary>
      /// Placeholder for the file list; its label asks for a file while selected and offers to
      /// clear the view otherwise.
      /// </summary>
      private class EmptyActivity : PropertyNotifyBase
      {
         private bool _isSelected = true;

         public EmptyActivity()
         {
         }
         public String DisplayName
         {
            get
            {
               if (_isSelected)
                  return "(select a file to view)";
               else
                  return "(clear view)";
            }
         }
         public bool IsSelected
         {
            get
            {
               return _isSelected;
            }
            set
            {
               _isSelected = value;
               // The label depends on the flag, so the notification is raised for DisplayName
               // rather than IsSelected.
               OnPropertyChanged("DisplayName");
            }
         }
      }
   }
}
