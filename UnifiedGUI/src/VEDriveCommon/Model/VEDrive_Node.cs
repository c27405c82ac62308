/*
 * Nodes of the VE Drive query result tree shown in the view. VEDriveTreeItem holds the parent
 * link, display name and icon path that every node shares. VEDriveTreeBranch adds an observable
 * child list that starts with a placeholder and is filled on first expansion by a loadQueryList
 * delegate. The root VEDriveQueryNode ends the parent chain and answers the query ID for all nodes
 * below it. The other classes pick an icon and, for silos, a match-count label and a file
 * reference.
 */
using System;
using System.Collections.ObjectModel;

using UnifiedGUI.Framework;
using ITreeItem = UnifiedGUI.ViewExtensions.ITreeItem;



namespace UnifiedGUI.VEDriveCommon.Model
{
   internal class VEDriveDataSiloNode : VEDriveTreeBranch
   {
      private readonly string _fileName;
      private readonly int _matches;
      private readonly int _indirect;

      public VEDriveDataSiloNode(IVEDriveTreeBranch parent, string name, string fileName, int matches, int indirect, Action<IVEDriveTreeBranch> loadQueryList)
         : base(parent, name, "database_16.png", loadQueryList)
      {
         _fileName = fileName;
         _matches = matches;
         _indirect = indirect;

         // With no direct matches the placeholder is removed, so the silo shows no expander and
         // cannot be expanded.
         if (matches == 0) { Children.Clear(); }
      }

      public override string Name
      {
         get
         {
            // E.g. name "Parts" with 1 match and 0 indirect gives "Parts(1 match)", and 3 matches
            // with 2 indirect give "Parts(3 matches, plus 2 indirect)".
            return _name + "(" + _matches.ToString() +
                   (_matches == 1 ? " match" : " matches") +
                   (_indirect == 0 ? ")" : ", plus " + _indirect.ToString() + " indirect)");
         }
      }

      public int Matches
      {
         // Returns the sum of direct and indirect matches, while the label shows them apart.
         get { return _matches + _indirect; }
      }

      public string ImageOpen
      {
         get { return IMAGE_PATH + "database_open_16.png"; }
      }

      /// <summary>
      /// Silos are referenced by their file rather than their display name.
      /// </summary>
      public override string GetReference()
      {
         return _fileName;
      }
   }



   internal class VEDriveDocumentNode : VEDriveTreeItem
   {
      public VEDriveDocumentNode(IVEDriveTreeBranch parent, string name)
         : base(parent, name, "open_file_16.png")
      {
      }
   }



   internal class VEDriveListNode : VEDriveTreeBranch
   {
      public VEDriveListNode(IVEDriveTreeBranch parent, string name, Action<IVEDriveTreeBranch> loadQueryList)
         : base(parent, name, "close_16.png", loadQueryList)
      {
      }

      public string ImageOpen
      {
         get { return IMAGE_PATH + "open_file_16.png"; }
      }
   }



   /// <summary>
   /// Leaf for a model file in a query list (any file type the list does not name otherwise);
   /// it is viewed in Product Structure and can be dragged to other panels.
   /// </summary>
   internal class VEDriveModelNode : VEDriveTreeItem
   {
      public VEDriveModelNode(IVEDriveTreeBranch parent, string name)
         : base(parent, name, "render_wire_frame_3_16.png")
      {
      }
   }



   internal class VEDrivePSObjectNode : VEDriveTreeItem
   {
      public VEDrivePSObjectNode(IVEDriveTreeBranch parent, string name)
         : base(parent, name, "assembly_structure_16.png")
      {
      }
   }



   internal class VEDriveQueryNode : VEDriveTreeBranch
   {
      /// <summary>
      /// -1 means the ID has not arrived yet, and Name shows a loading text until then.
      /// </summary>
      private int _id = -1;

      public VEDriveQueryNode(string name, Action<IVEDriveTreeBranch> loadQuery)
         : base(null, name, "key_16.png", loadQuery)
      {
      }

      public override string Name
      {
         get
         {
            // E.g. ID 42 and name "bolt" read "Result for Query 42 (bolt)".
            return _id != -1 ?
                   string.Format("Result for Query {0} ({1})", _id, _name) :
                   string.Format("Loading VE Drive Query: {0} ...", _name);
         }
      }

      public void SetQueryID(int id, string name)
      {
         // The name is replaced before the once-only check, so it changes even when the call
         // throws.
         if (_name != name) { _name = name; }

         if (_id != -1)
            throw (new Exception(string.Format("Query ID (value={0}) cannot be set more than once (new value={1})", _id, id)));

         _id = id;

         OnPropertyChanged("Name");
      }

      /// <summary>
      /// Ends the upward GetQueryID walk, since this root has no parent.
      /// </summary>
      public override int GetQueryID()
      {
         return _id;
      }
   }



   /// <summary>
   /// Leaf for a table in a query list; its rows are fetched when the table is viewed.
   /// </summary>
   internal class VEDriveTableNode : VEDriveTreeItem
   {
      public VEDriveTableNode(IVEDriveTreeBranch parent, string name)
         : base(parent, name, "table_16.png")
      {
      }
   }



   internal abstract class VEDriveTreeBranch : VEDriveTreeItem, IVEDriveTreeBranch, IVEDriveTreeItem, ITreeItem
   {
      private readonly ObservableCollection<IVEDriveTreeItem> _children = new ObservableCollection<IVEDriveTreeItem>();
      private readonly Action<IVEDriveTreeBranch> _loadQueryList;
      private bool _isExpanded;

      public VEDriveTreeBranch(IVEDriveTreeBranch parent, string name, string image, Action<IVEDriveTreeBranch> loadQueryList)
         : base(parent, name, image)
      {
         _loadQueryList = loadQueryList;

         // The placeholder makes the view show an expander before anything is loaded; LoadChildren
         // removes it.
         _children.Add(DummyChild);
      }

      public ObservableCollection<IVEDriveTreeItem> Children
      {
         get { return _children; }
      }

      public void AddChild(IVEDriveTreeItem child)
      {
          // The add is queued on the dispatcher, so the collection changes only on the
          // dispatcher's thread and does not yet hold the child when this returns.
          UnifiedGUI.Services.ServiceLocator.Dispatcher.BeginInvoke(new Action(delegate { Children.Add(child); }));
      }

      public override bool IsExpanded
      {
         get { return _isExpanded; }
         set
         {
            // Collapsing is always accepted, but expanding needs at least one child or the
            // placeholder, so an emptied branch stays collapsed.
            if (value != _isExpanded && (!value || _children.Count > 0))
            {
               _isExpanded = value;

               // Loads only while the lone placeholder is present and no load is running, which in
               // practice means on the first expansion.
               if (_isExpanded && !IsProcessing && _children.Count == 1 && _children[0] == DummyChild)
               {
                  LoadChildren();
               }
            }
         }
      }

      private void LoadChildren()
      {
         IsProcessing = true;
         // Removes the placeholder so the loaded children are the only entries.
         Children.Clear();

         // The callback runs on a thread-pool thread; the children it adds arrive through the
         // dispatcher, so the completion is queued there too and runs after them.
         _loadQueryList.BeginInvoke(this, r => UnifiedGUI.Services.ServiceLocator.Dispatcher.BeginInvoke(new Action(delegate
         {
            // The branch stays expanded only if the load added children. The setter raises no
            // change event, hence the explicit notification below.
            IsExpanded = _children.Count > 0;
            IsProcessing = false;
            OnPropertyChanged("IsExpanded");
         })), null);
      }

      /// <summary>
      /// One placeholder is shared by all branches and recognised by reference.
      /// </summary>
      private static IVEDriveTreeItem DummyChild = new DummyChildClass();
      private class DummyChildClass : IVEDriveTreeItem, ITreeItem
      {
         public string Name
         {
            get { return null; }
         }
         public string Image
         {
            get { return null; }
         }
         public bool IsExpanded
         {
            get { return false; }
            set { ; }
         }
         public bool IsProcessing
         {
            get { return false; }
         }
         public int GetQueryID()
         {
            return 0;
         }
         public string GetReference()
         {
            return null;
         }
         public bool IsAncestorOf(object childItem)
         {
            return false;
         }
      }
   }



   internal abstract class VEDriveTreeItem : PropertyNotifyBase, IVEDriveTreeItem, ITreeItem
   {
      /// <summary>
      /// Pack URI of the application's image folder; each node's image name is appended to it.
      /// </summary>
      protected const string IMAGE_PATH = "pack://Application:,,,/UnifiedGUI;component/Images/";

      private readonly IVEDriveTreeBranch _parent;
      private readonly string _image;
      protected string _name;
      private bool _isProcessing;

      public VEDriveTreeItem(IVEDriveTreeBranch parent, string name, string image)
      {
         _parent = parent;
         _name = name;
         _image = image;
      }

      public virtual string Name
      {
         get { return _name; }
      }

      public virtual string Image
      {
         get { return IMAGE_PATH + _image; }
      }

      /// <summary>
      /// Leaves never expand; branches override this.
      /// </summary>
      public virtual bool IsExpanded
      {
         get { return false; }
         set { ; }
      }

      public bool IsProcessing
      {
         get { return _isProcessing; }
         protected set { _isProcessing = value; OnPropertyChanged("IsProcessing"); }
      }

      public virtual int GetQueryID()
      {
         // Asks the parent, so the call climbs to the root query node, which overrides this.
         return _parent.GetQueryID();
      }

      public virtual string GetReference()
      {
         return _name;
      }

      protected IVEDriveTreeBranch Parent
      {
         get { return _parent; }
      }

      /// <summary>
      /// Returns true when childItem is this node or lies below it, found by walking the parent
      /// links up from childItem. The walk stops at a node that is not a VEDriveTreeItem, such as
      /// the placeholder.
      /// </summary>
      public bool IsAncestorOf(object childItem)
      {
         IVEDriveTreeItem treeItem = childItem as IVEDriveTreeItem;

         while (treeItem != null)
         {
            if (treeItem == this) { return true; }

            VEDriveTreeItem driveTreeItem = treeItem as VEDriveTreeItem;
            treeItem = driveTreeItem == null ? null : driveTreeItem._parent;
         }

         return false;
      }
   }



   internal class VEDriveURLNode : VEDriveTreeItem
   {
      public VEDriveURLNode(IVEDriveTreeBranch parent, string name)
         : base(parent, name, "weblink_2_16.png")
      {
      }
   }
}
