/*
 * Backs the VE Drive browse view. It keeps the user name and two splitter sizes in the property
 * store, along with the list of cached server queries, the browse tree root and the selected node.
 * Nearly every server call follows one pattern: set Status, raise IsCommunicating, fetch XML from
 * the client, hand it to VEDriveXML, post a status-bar message, and finally lower IsCommunicating
 * and clear Status. Login fills the cached queries, Search adds one, and LoadQuery builds a root
 * node whose callback fetches content and descends into branches through GetQueryList. The View
 * methods reuse a matching completed activity, or else fetch content and create a structure
 * activity whose files go into the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveCommon.Model;

namespace UnifiedGUI.VEDrive.Model
{
  internal class VEDriveModel : PropertyNotifyBase
  {
    public const string NAME = "VE Drive";
    public const string ICON = "weblink_2_16.png";
    private const string VEDRIVE = "VEDrive.";
    /// <summary>
    /// Keys in the property store; the values they name persist across runs.
    /// </summary>
    private const string USER_NAME = "VEDrive.UserName";
    private const string QUERY_SPLIT = "VEDrive.QuerySplit";
    private const string TREE_SPLIT = "VEDrive.TreeSplit";

    private readonly IActivities _translations;
    private readonly IVEDriveClientService _VEDriveClient;
    /// <summary>
    /// Search and UpdateCachedQueries add to this list through the dispatcher, while LogOut and
    /// RemoveQuery change it directly.
    /// </summary>
    private readonly ObservableCollection<ICachedQuery> _cachedQueries = new ObservableCollection<ICachedQuery>();
    private readonly ObservableCollection<IVEDriveTreeItem> _VEDriveRoot = new ObservableCollection<IVEDriveTreeItem>();

    private bool _isCommunicating;
    /// <summary>
    /// Counts the calls in progress, so nested calls such as Login running UpdateCachedQueries keep
    /// IsCommunicating true until the outermost one ends.
    /// </summary>
    private int _communicationCount;
    private string _status;
    private string _userName;
    private GridLength _querySplitLength;
    private GridLength _treeSplitLength;
    /// <summary>
    /// Set by LoadQuery to the new root node and read by GetDragData to choose the drag action.
    /// </summary>
    private IVEDriveTreeItem _selectedPath;

    public VEDriveModel(IActivities translations, IVEDriveClientService client)
    {
      _translations = translations;
      _VEDriveClient = client;
      _userName = ServiceLocator.Property.Get(USER_NAME, String.Empty);
      // Only the numeric value is persisted. Both splits are restored as star lengths, 1.0 each by
      // default, so the panes start out equal.
      _querySplitLength = new GridLength(ServiceLocator.Property.Get(QUERY_SPLIT, 1.0), GridUnitType.Star);
      _treeSplitLength = new GridLength(ServiceLocator.Property.Get(TREE_SPLIT, 1.0), GridUnitType.Star);
    }

    public string UserName
    {
      get { return _userName; }
      set
      {
        if (value != _userName)
        {
          _userName = value;
          ServiceLocator.Property.Set(USER_NAME, _userName);
        }
      }
    }

    /// <summary>
    /// Gets the collection of queries that have been submitted.
    /// </summary>
    public ObservableCollection<ICachedQuery> CachedQueries
    {
      get
      {
        return _cachedQueries;
      }
    }

    /// <summary>
    /// Gets the root of the browse tree.
    /// </summary>
    public ObservableCollection<IVEDriveTreeItem> VEDriveRoot
    {
      get
      {
        return _VEDriveRoot;
      }
    }

    /// <summary>
    /// Gets or sets the currently selected navigation path.
    /// </summary>
    public IVEDriveTreeItem SelectedPath
    {
      get
      {
        return _selectedPath;
      }
      set
      {
        // Always raises a change, even when the same node is set again.
        _selectedPath = value;
        OnPropertyChanged("SelectedPath");
      }
    }

    public bool IsCommunicating
    {
      get { return _communicationCount > 0; }
      // Each true must be paired with a false. Example: Login sets the count to 1 and
      // UpdateCachedQueries to 2; the inner false drops it to 1 with no event, and Login's false
      // drops it to 0 and raises the change. _isCommunicating only prevents a repeated
      // notification while the count rises.
      private set
      {
        if (value)
        {
          Interlocked.Increment(ref _communicationCount);

          if (!_isCommunicating)
          {
            _isCommunicating = true;
            OnPropertyChanged("IsCommunicating");
          }
        }
        else
        {
          if (Interlocked.Decrement(ref _communicationCount) == 0)
          {
            _isCommunicating = false;
            OnPropertyChanged("IsCommunicating");
          }
        }
      }
    }

    public string Status
    {
      get { return _status; }
      private set
      {
        _status = value;
        OnPropertyChanged("Status");
      }
    }

    public GridLength QuerySplitLength
    {
      get
      {
        return _querySplitLength;
      }
      set
      {
        if (value != _querySplitLength)
        {
          // Only a changed length is saved and announced; the constructor reads the saved value
          // back.
          _querySplitLength = value;
          ServiceLocator.Property.Set(QUERY_SPLIT, _querySplitLength.Value);
          OnPropertyChanged("QuerySplitLength");
        }
      }
    }

    public GridLength TreeSplitLength
    {
      get
      {
        return _treeSplitLength;
      }
      set
      {
        if (value != _treeSplitLength)
        {
          _treeSplitLength = value;
          ServiceLocator.Property.Set(TREE_SPLIT, _treeSplitLength.Value);
          OnPropertyChanged("TreeSplitLength");
        }
      }
    }

    public bool Login(string userName, string password)
    {
      Status = String.Format("Connecting to VE Drive as user {0}...", userName);
      IsCommunicating = true;

      try
      {
        // Returns false without loading queries when the client rejects the login, and the finally
        // block still resets the busy state. UpdateCachedQueries clears Status before Login's own
        // finally does.
        if (!_VEDriveClient.Login(userName, password))
        {
          return false;
        }
        UpdateCachedQueries();
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
      return true;
    }

    public void LogOut()
    {
      _VEDriveClient.Logout();
      _VEDriveRoot.Clear();
      for (var iq = _cachedQueries.Count - 1; iq >= 0; iq--)
      {
        // The queries are disposed from last to first; the list itself is left untouched until the
        // Clear below.
        _cachedQueries[iq].Dispose();
      }          
      _cachedQueries.Clear();      
    }

    public void Search(string keyWord)
    {
      Status = String.Format("Requesting search for query: {0}...", keyWord);
      IsCommunicating = true;

      try
      {
        ServiceLocator.Status.StatusMessage("Obtaining data from the VE Drive Web Service ...");
        var xml = _VEDriveClient.Query(keyWord);
        // A blank reply is reported as no data. A reply that fails to parse is logged and shown on
        // the status bar rather than thrown to the caller.
        if (!String.IsNullOrWhiteSpace(xml))
        {
          try
          {
            // if query is successful a Query ID should be returned
            var queryInfo = VEDriveXML.ProcessQueryInfo(xml);

            // The three parsed values build the cached query, which is given a way to ask the
            // client for its completion status by id. Invoke adds the query through the dispatcher
            // and waits for it.
            var cachedQuery = new CachedQuery(queryInfo.Item1, queryInfo.Item2, queryInfo.Item3);
            cachedQuery.AddStatusUpdateFunc(id => _VEDriveClient.GetCompletionStatus(id));

            ServiceLocator.Dispatcher.Invoke(new Action(() => _cachedQueries.Add(cachedQuery)));
            ServiceLocator.Status.StatusMessage("Ready");
          }
          catch (Exception ex)
          {
            ServiceLocator.Log.Exception("Failed to load VE Drive data", ex);
            ServiceLocator.Status.StatusMessage("Failed to process data.");
          }
        }
        else
        {
          ServiceLocator.Status.StatusMessage("No data available.");
        }
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
    }

    /// <summary>
    /// Load the query ultimately performing the search and populating the tree based on the search results.
    /// </summary>
    public void LoadQuery(int Id, string refFile, string keyWord)
    {
       // The callback receives the node itself as r. It fetches the content for Id and refFile,
       // lets ProcessQuery fill the node, and passes each child branch that ProcessQuery reports
       // on to GetQueryList.
       var queryNode = new VEDriveQueryNode(keyWord, (r) =>
      {
        Status = String.Format("Loading query (id={0}, keyword={1})...", Id, keyWord);
        IsCommunicating = true;

        try
        {
          ServiceLocator.Status.StatusMessage("Obtaining data from the VE Drive Web Service ...");
          var xml = _VEDriveClient.GetContent(Id, refFile);
          if (!String.IsNullOrWhiteSpace(xml))
          {
            try
            {
              // process query should create list of query items, each representing a file from the query results.
              VEDriveXML.ProcessQuery(xml, r as VEDriveQueryNode, (p) =>
              {
                GetQueryList(p);
              });
              ServiceLocator.Status.StatusMessage("Ready");
            }
            catch (Exception ex)
            {
              ServiceLocator.Log.Exception("Failed to load VE Drive data", ex);
              ServiceLocator.Status.StatusMessage("Failed to process data.");
            }
          }
          else
          {
            ServiceLocator.Status.StatusMessage("No data available.");
          }
        }
        finally
        {
          IsCommunicating = false;
          Status = String.Empty;
        }
      });

      // The new node replaces the whole tree, becomes the selection and is marked expanded.
      _VEDriveRoot.Clear();
      _VEDriveRoot.Add(queryNode);

      this.SelectedPath = queryNode;
      queryNode.IsExpanded = true;
    }

    public void ClearQuery()
    {
      _VEDriveRoot.Clear();
    }

    public void GetQueryList(IVEDriveTreeBranch parent)
    {
      Status = String.Format("Loading query data: {0}...", parent.Name);
      IsCommunicating = true;

      try
      {
        ServiceLocator.Status.StatusMessage("Obtaining data from the VE Drive Web Service ...");
        var queryList = _VEDriveClient.GetContent(parent.GetQueryID(), parent.GetReference());
        if (!String.IsNullOrWhiteSpace(queryList))
        {
          try
          {
            // Each child branch that ProcessQueryList reports is loaded by calling this method
            // again for that branch.
            VEDriveXML.ProcessQueryList(queryList, parent, (p) =>
            {
              GetQueryList(p);
            });
            ServiceLocator.Status.StatusMessage("Ready");
          }
          catch (Exception ex)
          {
            ServiceLocator.Log.Exception("Failed to load VE Drive Query List data", ex);
            ServiceLocator.Status.StatusMessage("Failed to process data.");
          }
        }
        else
        {
          ServiceLocator.Status.StatusMessage("No data available.");
        }
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
    }

    public bool CanSearch(string keyWord)
    {
      // Allowed only when no call is running, the keyword is not blank, and it contains none of <
      // > ! " '. For example, bolt passes and bolt< fails.
      return
        (!IsCommunicating)
        && (!String.IsNullOrWhiteSpace(keyWord))
        && (keyWord.IndexOfAny(new char[] { '<', '>', '!', '"', '\'' }) == -1);
    }

    public void ViewAssembly(IVEDriveTreeItem item)
    {
      // An activity already completed for this item's name and query id is shown again instead of
      // fetching the structure.
      var activity = _translations.FindCompleted(ActivityType.VEDrive, item.Name, null, null, null, item.GetQueryID()) as VEDriveStructureActivityModel;
      if (activity != null)
      {
        // Already imported and active, so just show it
        // Must show using BeginInvoke to ensure the tab appears, after the original tab disappears.
        ServiceLocator.Dispatcher.BeginInvoke(new Action(() => ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity)));
      }
      else
      {
        Status = String.Format("Loading assembly structure data: {0}...", item.Name);
        IsCommunicating = true;

        try
        {
          ServiceLocator.Status.StatusMessage("Obtaining structure data from the VE Drive Web Service ...");
          // A blank reply shows no view and creates no activity.
          var assemblyStructure = _VEDriveClient.GetContent(item.GetQueryID(), item.GetReference());
          if (!String.IsNullOrWhiteSpace(assemblyStructure))
          {
            try
            {
              // The activity is registered before its structure file is written to the cache path
              // for its ID and the view is shown.
              activity = new VEDriveStructureActivityModel(item.Name, item.GetQueryID());
              _translations.Activities.Add(activity);

              VEDriveXML.ProcessFile(assemblyStructure, ServiceLocator.Cache.GetStructureFile(activity.ID));
              ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
              ServiceLocator.Status.StatusMessage("Ready");
            }
            catch (Exception ex)
            {
              ServiceLocator.Log.Exception("Failed to process structure data", ex);
              ServiceLocator.Status.StatusMessage("Failed to process data.");
            }
          }
          else
          {
            ServiceLocator.Status.StatusMessage("No data available.");
          }
        }
        finally
        {
          IsCommunicating = false;
          Status = String.Empty;
        }
      }
    }

    public Action<int, string, string> GetLoadComponentAction()
    {
      // Returns a closure over query id q, reference r and target file f, and any non-empty reply
      // is written to f. Unlike the other calls, it posts no status-bar message and catches no
      // exceptions, so a failure reaches whoever runs it.
      return (q, r, f) =>
      {
        Status = String.Format("Loading component data: {0}...", r);
        IsCommunicating = true;

        try
        {
          // The file, multiple files, or assembly file, can be loaded and are
          // imported or linked into the corresponding component, which get merged into the scene.
          var modelFile = _VEDriveClient.GetContent(q, r);
          if (!String.IsNullOrEmpty(modelFile))
          {
            // process file creates the sesion file
            VEDriveXML.ProcessFile(modelFile, f);
          }
        }
        finally
        {
          IsCommunicating = false;
          Status = String.Empty;
        }
      };
    }

    public void ViewModel(IVEDriveTreeItem item)
    {
      // Same lookup as ViewAssembly: a matching completed activity is shown instead of downloading
      // the model again.
      var activity = _translations.FindCompleted(ActivityType.VEDrive, item.Name, null, null, null, item.GetQueryID()) as VEDriveStructureActivityModel;
      if (activity != null)
      {
        // Already imported and active, so just show it
        // Must show using BeginInvoke to ensure the tab appears, after the original tab disappears.
        ServiceLocator.Dispatcher.BeginInvoke(new Action(() => ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity)));
      }
      else
      {
        Status = String.Format("Loading model data: {0}...", item.Name);
        IsCommunicating = true;

        try
        {
          ServiceLocator.Status.StatusMessage("Obtaining model data from the VE Drive Web Service ...");
          var modelData = _VEDriveClient.GetContent(item.GetQueryID(), item.GetReference());
          if (!String.IsNullOrWhiteSpace(modelData))
          {
            try
            {
              activity = new VEDriveStructureActivityModel(item.Name, item.GetQueryID());

              // Unlike ViewAssembly, this adds the activity to Activities through the dispatcher
              // rather than directly.
              ServiceLocator.Dispatcher.BeginInvoke(new Action(() => _translations.Activities.Add(activity)));

              // create a session file
              var fileName = System.IO.Path.GetFileNameWithoutExtension(item.Name);
              // The item name without its extension names the component file, so item pump.prt
              // asks for component pump.
              var componentFile = ServiceLocator.Cache.GetComponentFile(activity.ID, fileName);
              var structureFile = ServiceLocator.Cache.GetStructureFile(activity.ID);
              // Both cache paths for the activity's ID are passed to ProcessModelFile, together
              // with the bare name.
              VEDriveXML.ProcessModelFile(modelData, componentFile, fileName, structureFile);
                
              // Must show using BeginInvoke to ensure the tab appears, after the original tab disappears.
              ServiceLocator.Dispatcher.BeginInvoke(new Action(() => ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity)));
              ServiceLocator.Status.StatusMessage("Ready");
              
            }
            catch (Exception ex)
            {
              ServiceLocator.Log.Exception("Failed to process Model data", ex);
              ServiceLocator.Status.StatusMessage("Failed to process data.");
            }
          }
          else
          {
            ServiceLocator.Status.StatusMessage("No data available.");
          }
        }
        finally
        {
          IsCommunicating = false;
          Status = String.Empty;
        }
      }
    }

    public string ViewDocument(IVEDriveTreeItem item)
    {
      string localName = null;
      Status = String.Format("Loading document: {0}...", item.Name);
      IsCommunicating = true;

      try
      {
        ServiceLocator.Status.StatusMessage("Obtaining file data from the VE Drive Web Service ...");
        var document = _VEDriveClient.GetContent(item.GetQueryID(), item.GetReference());
        if (!String.IsNullOrWhiteSpace(document))
        {
          try
          {
            // Path.Combine returns item.Name itself when it is rooted, and a name with .. parts
            // can resolve to another folder. The result is kept only if it lies inside the temp
            // folder and ProcessFile reports success; otherwise null is returned.
            localName = Path.Combine(Paths.TempPath, item.Name);
            if (!IsInsideFolder(Paths.TempPath, localName) || !VEDriveXML.ProcessFile(document, localName))
            {
              localName = null;
            }
          }
          catch (Exception ex)
          {
            localName = null;
            ServiceLocator.Log.Exception("Failed to process file data", ex);
            ServiceLocator.Status.StatusMessage("Failed to process data.");
          }
        }
        else
        {
          ServiceLocator.Status.StatusMessage("No data available.");
        }
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
      // Null means no local copy: the reply was blank, the path was rejected, the write failed or
      // the data could not be parsed.
      return localName;
    }

    public QueryTableModel GetTableData(VEDriveTableNode tableNode)
    {
      Status = String.Format("Loading table data: {0}...", tableNode.Name);
      IsCommunicating = true;
      QueryTableModel result = null;
      try
      {
        ServiceLocator.Status.StatusMessage("Obtaining table data from the VE Drive Web Service ...");
        var xml = _VEDriveClient.GetContent(tableNode.GetQueryID(), tableNode.GetReference());
        if (!String.IsNullOrWhiteSpace(xml))
        {
          try
          {
            result = VEDriveXML.ProcessTable(xml);
            ServiceLocator.Status.StatusMessage("Ready");
          }
          catch (Exception ex)
          {
            ServiceLocator.Log.Exception("Failed to process Query Table data", ex);
            ServiceLocator.Status.StatusMessage("Failed to process data.");
          }
        }
        else
        {
          ServiceLocator.Status.StatusMessage("No data available.");
        }
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
      // Null when the reply is blank or the table could not be parsed.
      return result;
    }

    public void RemoveQuery(ICachedQuery query)
    {
      Status = String.Format("Removing query (id={0})...", query.Id);
      IsCommunicating = true;
      try
      {
        // The query leaves the list and is disposed at once. The server removal runs on a separate
        // task that is not awaited, so the busy state covers only the local steps.
        _cachedQueries.Remove(query);
        Task.Factory.StartNew(() => _VEDriveClient.RemoveQuery(query.Id));
        query.Dispose();
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
    }

    public object GetDragData(string format)
    {
      // Only the EXTERNAL format yields data: a selected VEDriveModelNode maps to ViewModel and a
      // VEDrivePSObjectNode to ViewPSObject. Anything else gives null.
      if (format == "EXTERNAL" && SelectedPath != null)
      {                    
        if (SelectedPath is VEDriveModelNode)
        {
          return new ExternalViewData(VEDriveModel.NAME, "ViewModel");
        }
        if (SelectedPath is VEDrivePSObjectNode)
        {
          return new ExternalViewData(VEDriveModel.NAME, "ViewPSObject");
        }        
      }
      return null;
    }

    private static bool IsInsideFolder(string folder, string path)
    {
      // An empty folder means the current directory. The trailing separator stops a sibling such
      // as C:\Temp2\a from matching the base C:\Temp, and the comparison ignores case.
      var baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
      if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        baseFull += Path.DirectorySeparatorChar;
      }
      var full = Path.GetFullPath(path);
      return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }

    private void UpdateCachedQueries()
    {
      Status = "Updating query list...";
      IsCommunicating = true;

      try
      {
        // Make sure the CachedQueries is empty
        if (_cachedQueries.Count != 0)
        {
          ServiceLocator.Log.Debug("NOTE: CachedQueries is not empty!");
          ServiceLocator.Dispatcher.Invoke(new Action(() => _cachedQueries.Clear()));
        }

        // Load the query list
        var queries = _VEDriveClient.GetCachedQueries();
        // A blank reply leaves the list empty and posts no status message.
        if (!String.IsNullOrWhiteSpace(queries))
        {

          try
          {
            foreach (var cachedQuery in VEDriveXMLUtil.ProcessCachedQueries(queries))
            {
              // Only queries not yet completed get the status poll function. Each query is added
              // through the dispatcher in the order the parser yields it.
              if (!cachedQuery.IsCompleted)
              {
                cachedQuery.AddStatusUpdateFunc(id => _VEDriveClient.GetCompletionStatus(id));
              }

              ServiceLocator.Dispatcher.Invoke(new Action(() => _cachedQueries.Add(cachedQuery)));
            }

            ServiceLocator.Status.StatusMessage("Ready");
          }
          catch (Exception ex)
          {
            ServiceLocator.Log.Exception("Failed to update cached queries", ex);
            ServiceLocator.Status.StatusMessage("Failed to update query data.");
          }
        }
      }
      finally
      {
        IsCommunicating = false;
        Status = String.Empty;
      }
    }
  }
}
