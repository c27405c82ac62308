/*
 * Exposes a PDM-Exchange web-service client to the user interface as bindable state: sign-in, a
 * project tree, the file list of the selected project, a VE Drive query tree, uploads, downloads,
 * structure views and ShapeSpace searches. Work runs on the caller's thread, on thread-pool items
 * or on two one-shot timers that re-arm themselves after each tick, and anything bound to the UI
 * is replaced through the dispatcher. Every service call is bracketed by IsCommunicating
 * true/false and a Status message, so overlapping calls share one busy counter. Login must succeed
 * first, because it builds the project tree and creates both timers; LogOut disposes them. The
 * file list is shared between the background loader and the contents poll and is only changed
 * under _projectFilesLock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.VEDriveCommon.Model;

namespace UnifiedGUI.PDMExchange.Model
{
  /// <summary>
  /// Change notifications are raised with property names as literal strings, so renaming a property
  /// means updating the matching string passed to OnPropertyChanged.
  /// </summary>
  class PDMExchangeModel : PropertyNotifyBase
	{
    #region Public definitions

    /// <summary>
    /// Raised only from the IsSignedIn setter when the value actually changes; nothing in this
    /// class assigns IsSignedIn, so the event fires only when a caller sets it.
    /// </summary>
    public event EventHandler<ConnectionChangedEventArgs> UserConnectionChanged;

    /// <summary>
    /// Also used by GetDragData as the owner name in the ExternalViewData it returns.
    /// </summary>
    public const string NAME = @"PDM-Exchange";
    public const string ICON = @"weblink_2_16.png";

    /// <summary>
    /// The setter saves the value in the property store under USER_NAME, and the constructor reads
    /// it back with an empty-string default, so the name survives restarts.
    /// </summary>
    public string UserName
		{
			get { return _userName; }
			set
			{
				if (value != _userName)
				{
					_userName = value;
					ServiceLocator.Property.Set<string>(USER_NAME, _userName);
					OnPropertyChanged(@"UserName");
				}
			}
		}

		/// <summary>
		/// No change notification is raised here; UpdateProjectStructure swaps in the first tree,
		/// and later polls edit that tree in place through SynchroniseTreeNodes so bound tree views
		/// keep their node objects.
		/// </summary>
		public ProjectNode ProjectsTreeRoot
		{
			get { return _projectTreeRoot; }
			set { _projectTreeRoot = value; }
		}

		/// <summary>
		/// Always the same collection instance; its contents are replaced from background threads
		/// under _projectFilesLock, never by swapping the collection.
		/// </summary>
		public ObservableCollection<ProjectFile> ProjectFiles { get { return _projectFiles; } }

		/// <summary>
		/// Compared by reference, so selecting the same node again does nothing; any new non-null
		/// selection starts a background reload, while setting null only notifies.
		/// </summary>
		public IProjectNode SelectedProject
		{
			get { return _selectedProject; }
			set
			{
				if (!ReferenceEquals(_selectedProject,value))
				{
					_selectedProject = value;
					OnPropertyChanged(@"SelectedProject");
					if (_selectedProject != null)
						LoadContentsInBackground(_selectedProject.Id);
				}
			}
		}

		/// <summary>
		/// Holds at most one query root, because LoadQuery clears it before adding; LogOut empties
		/// it.
		/// </summary>
		public ObservableCollection<IVEDriveTreeItem> VEDriveRoot {	get { return _VEDriveRoot; } }

		/// <summary>
		/// Notifies on every assignment, even when the same item is set again.
		/// </summary>
		public IVEDriveTreeItem SelectedVEDrivePath
		{
			get { return _selectedVEDrivePath; }
			set
			{
				_selectedVEDrivePath = value;
				OnPropertyChanged(@"SelectedVEDrivePath");
			}
		}

		public bool IsSignedIn
		{
			get { return _isSignedIn; }
			set
			{
				if (_isSignedIn != value)
				{
					_isSignedIn = value;
					if (UserConnectionChanged != null)
						UserConnectionChanged(this, new ConnectionChangedEventArgs(_isSignedIn));
				}
			}
		}

		public bool IsVEDriveData
		{
			get { return _isVEDriveData; }
			set
			{
				if (_isVEDriveData != value)
				{
					_isVEDriveData = value;
					OnPropertyChanged(@"IsVEDriveData");
				}
			}
		}

		/// <summary>
		/// Backed by a counter rather than a flag: each true increments and each false decrements,
		/// and the getter reports busy while the count is above zero. Example: two overlapping
		/// calls go 0→1 (notify), 1→2 (silent), 2→1 (silent), 1→0 (notify). Every true must be
		/// matched by a false, which is why each caller here resets it in a finally block.
		/// </summary>
		public bool IsCommunicating
    {
			get { return (_communicationCount > 0); }
			private set
      {
				if (value)
				{
					// Interlocked is needed because this setter runs on the UI thread, thread-pool
					// items and timer callbacks at the same time.
					Interlocked.Increment(ref _communicationCount);
					if (!_isCommunicating)
          {
            _isCommunicating = true;
            OnPropertyChanged(@"IsCommunicating");
          }
        }
        else
				{
					// Only the call that brings the count back to zero clears the flag and
					// notifies, so the busy indicator stays on until the last overlapping
					// operation ends.
					if (Interlocked.Decrement(ref _communicationCount) == 0)
          {
            _isCommunicating = false;
            OnPropertyChanged(@"IsCommunicating");
          }
				}
      }
    }

    /// <summary>
    /// Each operation sets a progress message here and clears it to empty in its finally block; the
    /// status-bar messages go through ServiceLocator.Status instead.
    /// </summary>
    public string Status
    {
      get { return _status; }
      private set { _status = value; OnPropertyChanged(@"Status"); }
    }

   /// <summary>
   /// Only the numeric Value is persisted; the constructor always rebuilds it as a Star length, so
   /// a pixel or Auto length set here would be restored as a star ratio (e.g. 0.5*).
   /// </summary>
   public GridLength ProjectTreeSplitLength
		{
			get { return _projectsSplitLength; }
			set
			{
				if (value != _projectsSplitLength)
				{
					_projectsSplitLength = value;
					ServiceLocator.Property.Set<double>(PROJECTS_SPLIT, _projectsSplitLength.Value);
					OnPropertyChanged(@"ProjectTreeSplitLength");
				}
			}
		}

		public GridLength ProjectContentSplitLength
		{
			get { return _contentSplitLength; }
			set
			{
				if (value != _contentSplitLength)
				{
					_contentSplitLength = value;
					ServiceLocator.Property.Set<double>(CONTENT_SPLIT, _contentSplitLength.Value);
					OnPropertyChanged(@"ProjectContentSplitLength");
				}
			}
		}

		/// <summary>
		/// Persists the width like the split lengths but raises no PropertyChanged, so bound
		/// columns are not told about changes made through this setter.
		/// </summary>
		public DataGridLength NameColumnWidth
		{
			get { return _nameColumnWidth; }
			set
			{
				if (value != _nameColumnWidth)
				{
					_nameColumnWidth = value;
					ServiceLocator.Property.Set<double>(NAME_WIDTH, _nameColumnWidth.Value);
				}
			}
		}

		public DataGridLength TypeColumnWidth
		{
			get { return _typeColumnWidth; }
			set
			{
				if (value != _typeColumnWidth)
				{
					_typeColumnWidth = value;
					ServiceLocator.Property.Set<double>(TYPE_WIDTH, _typeColumnWidth.Value);
				}
			}
		}

    /// <summary>
    /// Returns false when the client rejects the credentials, or true once the project tree has
    /// been read and the poll timers started. The tree is read synchronously on the calling thread.
    /// An exception from the client propagates to the caller after the finally block has reset the
    /// busy state.
    /// </summary>
    public bool Login(string userName, SecureString password)
    {
      Status = string.Format("Connecting to PDM-Exchange as user {0}...", userName);
      IsCommunicating = true;
      try
      {
        // If sign-in failed then return early
        if (!_PDMExchangeClient.Login(userName, password))
          return false;

        // Sign-in succeeded so schedule an update to the project structure
        UpdateProjectStructure();
      }
      finally
      {
        IsCommunicating = false;
        Status = string.Empty;
      }
      return true;
    }

    /// <summary>
    /// Disposal errors are swallowed so the logout and tree clearing always run. The file list and
    /// selected project are left as they are.
    /// </summary>
    public void LogOut()
    {
			try
			{
				if (_contentsUpdateTimer != null)
				  _contentsUpdateTimer.Dispose();
				if (_projectUpdateTimer != null)
				{
					// Nulling the field stops a project poll that is already running from
					// re-arming itself, because UpdateProjectsTree only calls Change when the
					// field is non-null.
					_projectUpdateTimer.Dispose();
					_projectUpdateTimer = null;
				}			
			}
			catch
			{

			}

      _PDMExchangeClient.Logout();

			_VEDriveRoot.Clear();
      ProjectsTreeRoot = null;
    }

		/// <summary>
		/// Cancels earlier loads, stops the contents poll and then loads the new selection on a
		/// thread-pool thread, passing the new CancellationTokenSource as the work item's state.
		/// </summary>
		public void LoadContentsInBackground(string projectId)
		{
			// Each outstanding source is cancelled so an earlier load stops filling _projectFiles
			// with another project's files; the catch tolerates sources that were already disposed
			// or cancelled.
			for (int i=0; i<loadCancelTokens.Count; i++)
			{
				try
				{
					loadCancelTokens[i].Cancel();
				}
				catch
				{
				}
			}

			// The contents poll is stopped so it does not merge results into the list while it is
			// being reloaded; a new timer is created after the load finishes.
			try
			{
				if (_contentsUpdateTimer != null)
				  _contentsUpdateTimer.Dispose();
			}
			catch
			{

			}
			
			CancellationTokenSource token = new CancellationTokenSource();

			loadCancelTokens.Add(token);

			ThreadPool.QueueUserWorkItem((t) =>
			{
				try
				{
					// Reads the selection current when the work item runs, not when it was queued.
					// Names starting with "Query" are VE Drive queries whose reference file is the
					// rest of the name plus ".xml", e.g. "QueryParts" → Substring(5) "Parts" →
					// "Parts.xml".
					if (_selectedProject.Name.StartsWith(@"Query"))
					{
						IsVEDriveData = true;
						LoadQuery(projectId, _selectedProject.Name.Substring(5) + ".xml");
					}
					else
					{
						IsVEDriveData = false;
						LoadProjectContents(projectId, t as CancellationTokenSource);
						// A one-shot timer; UpdateProjectFiles re-arms it at the end of every
						// tick, so polls never overlap.
						_contentsUpdateTimer = new Timer(UpdateProjectFiles, null, CONTENTS_UPDATE_POLL_MS, Timeout.Infinite);
					}
				}
				catch
				{

				}
				
			}, token);
		}

		/// <summary>
		/// Clears the list, fetches and sorts the files, then adds them one by one, checking
		/// cancellation before each add so a newer selection stops this load part way. The finally
		/// block always removes the token from loadCancelTokens.
		/// </summary>
		void LoadProjectContents(string projectId, CancellationTokenSource token)
		{
			try
			{
				if (!token.IsCancellationRequested)
				{
					// Clearing first means the view goes empty while the fetch is in progress.
					lock(_projectFilesLock)
						_projectFiles.Clear();
						
					List<ProjectFile> files = UpdateProjectContents(projectId);

					if (!token.IsCancellationRequested)
					{
						lock (_projectFilesLock)
						{
							for (int i = 0; i < files.Count && !token.IsCancellationRequested; i++)
								_projectFiles.Add(files[i]);
						}

						if (!token.IsCancellationRequested)
						{
							// The status message is chosen from the list as it stands after the
							// adds: "No data available." for zero files, otherwise "Ready.".
							if (_projectFiles.Count == 0)
								ServiceLocator.Status.StatusMessage(@"No data available.");
							else
								ServiceLocator.Status.StatusMessage(@"Ready.");
						}
					}
				}
			}
			finally
			{
				loadCancelTokens.Remove(token);
			}
		}

    /// <summary>
    /// Reads the whole local file into memory and sends it to the service under uploadName.
    /// Failures are logged and shown in the status bar, not thrown. An empty response produces no
    /// status message.
    /// </summary>
    public void UploadFile(string projectId, string fileName, string uploadName)
    {
      Status = string.Format("Uploading file: {0}...", uploadName);
      IsCommunicating = true;
      try
      {
        ServiceLocator.Status.StatusMessage(@"Uploading file data to the PDM-Exchange Web Service ...");
				byte[] fileData;
				// FileShare.ReadWrite allows reading a file that another process still has open
				// for writing.
				using (System.IO.FileStream fStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					int length = (int)fStream.Length;
					int offset = 0;

					fileData = new byte[length];

					// Read may return fewer bytes than requested, so this loops until the buffer
					// is full; a zero read ends the loop early and leaves the rest of the buffer
					// as zeros. Example: 10 bytes read as 6 then 4 gives offset 6, then 10, with
					// length 0.
					while (length > 0)
					{
						int n = fStream.Read(fileData, offset, length);
						if (n == 0)
							break;
						offset += n;
						length -= n;
					}
				}
				string response = _PDMExchangeClient.SendContent(projectId, uploadName, fileData);

				// The service answers a failed upload with a reply starting "Error", shown as it is.
				if (!string.IsNullOrEmpty(response))
          ServiceLocator.Status.StatusMessage(response.StartsWith("Error", StringComparison.CurrentCultureIgnoreCase) ? response : "File Uploaded: " + uploadName);
      }
      catch (Exception e)
      {
				ServiceLocator.Log.Exception("Failed to upload file data", e);
				ServiceLocator.Status.StatusMessage(@"Failed to upload data.");
      }
      finally
      {
        IsCommunicating = false;
        Status = string.Empty;
      }
    }

		/// <summary>
		/// Same flow as UploadFile, but opens the file without write sharing, sends it with
		/// originalID, and uploads it as name + ".psobject".
		/// </summary>
		public void UploadAssembly(string originalID, string projectId, string name, string fileName)
		{
			Status = string.Format("Uploading assembly: {0}...", name);
			IsCommunicating = true;
			try
			{
				ServiceLocator.Status.StatusMessage(@"Uploading file data to the PDM-Exchange Web Service ...");
				byte[] fileData;
				using (System.IO.FileStream fStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					int length = (int)fStream.Length;
					int offset = 0;

					fileData = new byte[length];

					while (length > 0)
					{
						int n = fStream.Read(fileData, offset, length);
						if (n == 0)
							break;
						offset += n;
						length -= n;
					}
				}
				string response = _PDMExchangeClient.UploadAssembly(originalID, projectId, name + ".psobject", fileData);

				if (!string.IsNullOrEmpty(response))
					ServiceLocator.Status.StatusMessage(response.StartsWith("Error", StringComparison.CurrentCultureIgnoreCase) ? response : "File Uploaded: " + name);
			}
			catch (Exception e)
			{
				ServiceLocator.Log.Exception("Failed to upload file data", e);
				ServiceLocator.Status.StatusMessage(@"Failed to upload data.");
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
		}

		/// <summary>
		/// Expects exactly one table with exactly one row, decodes its "Base64" column and writes
		/// the bytes to saveFileName, overwriting any existing file. Decode or write errors are
		/// reported in the status bar; an exception from GetContent itself propagates after the
		/// busy state is reset.
		/// </summary>
		public void DownloadFile(string projectId, string fileName, string saveFileName)
    {
      Status = string.Format("Downloading file: {0}...", saveFileName);
      IsCommunicating = true;
      try
      {
        ServiceLocator.Status.StatusMessage("Obtaining file data from the PDM-Exchange Web Service ...");
				DataSet ds = _PDMExchangeClient.GetContent(projectId, fileName, false);

				if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
				{
					try
					{
						byte[] fileData = Convert.FromBase64String(ds.Tables[0].Rows[0]["Base64"].ToString());
						using (FileStream fileStream = new FileStream(saveFileName, FileMode.Create, FileAccess.Write))
							fileStream.Write(fileData, 0, fileData.Length);
						ServiceLocator.Status.StatusMessage("File Downloaded: " + saveFileName);
					}
					catch (Exception e)
					{
						fileName = null;
						ServiceLocator.Log.Exception("Failed to process file data", e);
						ServiceLocator.Status.StatusMessage("Failed to process data.");
					}
				}
				else
					ServiceLocator.Status.StatusMessage(@"No data available.");
      }
      finally
      {
        IsCommunicating = false;
        Status = string.Empty;
      }
    }

		/// <summary>
		/// A depth-first search that starts at the tree root when no node is given. Each child's Id
		/// is checked before the search descends into that child, and the first match's name is
		/// returned, or null when no node has the id.
		/// </summary>
		public string GetProjectName(string projectId, IProjectNode node = null)
		{
			if (node == null)
				node = _projectTreeRoot;

			for (int i = 0; i < node.Children.Count; i++)
			{
				if (node.Children[i].Id == projectId)
					return node.Children[i].Name;
				else
				{
					string name = GetProjectName(projectId, node.Children[i]);
					if (name != null)
						return name;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new query root whose loader action fetches refFile and fills the branch it
		/// receives through VEDriveXML.ProcessQuery; when that action runs is up to
		/// VEDriveQueryNode. The root is then put into the bound collection on the UI thread,
		/// selected and expanded.
		/// </summary>
		public void LoadQuery(string Id, string refFile)
		{
			VEDriveQueryNode root = new VEDriveQueryNode(@"VE Drive Query: " + refFile, new Action<IVEDriveTreeBranch>((r) =>
			{
				Status = string.Format("Loading project: {0}...", refFile);
				IsCommunicating = true;
				try
				{
					ServiceLocator.Status.StatusMessage("Obtaining data from the PDM-Exchange Web Service ...");
					DataSet ds = _PDMExchangeClient.GetContent(Id, refFile, false);

					if (ds != null)
					{
						string xml = ds.GetXml();

						if (!string.IsNullOrWhiteSpace(xml))
						{
							try
							{
								// Branches created from the query receive GetQueryList as their
								// loader, so each level fetches its own children when it is
								// loaded.
								VEDriveXML.ProcessQuery(xml, r as VEDriveQueryNode, new Action<IVEDriveTreeBranch>((p) =>
								{
									GetQueryList(p);
								}));

								ServiceLocator.Status.StatusMessage("Ready");
							}
							catch (Exception e)
							{
								ServiceLocator.Log.Exception("Failed to load PDM-Exchange data", e);
								ServiceLocator.Status.StatusMessage("Failed to process data.");
							}
						}
						else
							ServiceLocator.Status.StatusMessage(@"No data available.");
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				finally
				{
					IsCommunicating = false;
					Status = string.Empty;
				}
			}));
			ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
			{
				_VEDriveRoot.Clear();
				_VEDriveRoot.Add(root);
				SelectedVEDrivePath = root;
				root.IsExpanded = true;
			}));
		}

		/// <summary>
		/// Fetches the list for one branch with the currently selected project id and the branch's
		/// reference, then hands the same loader to the branches it creates, so the tree loads
		/// level by level. Errors are reported in the status bar and logged, not thrown.
		/// </summary>
		public void GetQueryList(IVEDriveTreeBranch parent)
		{
			Status = string.Format("Loading VE Drive items: {0}...", parent.Name);
			IsCommunicating = true;
			try
			{
				ServiceLocator.Status.StatusMessage("Obtaining data from the PDM-Exchange Web Service ...");
				DataSet ds = _PDMExchangeClient.GetContent(_selectedProject.Id, parent.GetReference(), false);

				if (ds != null)
				{
					string xml = ds.GetXml();

					if (!string.IsNullOrWhiteSpace(xml))
					{
						try
						{
							VEDriveXML.ProcessQueryList(xml, parent, new Action<IVEDriveTreeBranch>((p) =>
							{
								GetQueryList(p);
							}));

							ServiceLocator.Status.StatusMessage("Ready");
						}
						catch (Exception e)
						{
							ServiceLocator.Log.Exception("Failed to load VE Drive items", e);
							ServiceLocator.Status.StatusMessage("Failed to process data.");
						}
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				else
					ServiceLocator.Status.StatusMessage(@"No data available.");
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
		}

		/// <summary>
		/// Reuses a completed activity matched on type, item name and selected project id and just
		/// shows it. Otherwise it fetches the XML, registers a new activity, writes its structure
		/// file and opens the view. Unlike ViewVEDriveModel and Visualise, the activity is added
		/// and the view shown on the calling thread, without the dispatcher.
		/// </summary>
		public void ViewVEDriveAssembly(IVEDriveTreeItem item)
		{
			PDMExchangeStructureActivityModel activity = _translations.FindCompleted(ActivityType.PDMExchange, item.Name, _selectedProject.Id) as PDMExchangeStructureActivityModel;
			if (activity != null)
			{
				ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
				{
					ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
				}));
			}
			else
			{
				Status = string.Format("Loading assembly structure data: {0}...", item.Name);
				IsCommunicating = true;
				try
				{
					ServiceLocator.Status.StatusMessage("Obtaining structure data from the PDM-Exchange Web Service ...");
					DataSet ds = _PDMExchangeClient.GetContent(_selectedProject.Id, item.GetReference(), false);

					if (ds != null)
					{
						string xml = ds.GetXml();

						if (!string.IsNullOrWhiteSpace(xml))
						{
							try
							{
								activity = new PDMExchangeStructureActivityModel(item.Name, _selectedProject.Id);
								_translations.Activities.Add(activity);

								VEDriveXML.ProcessFile(xml, ServiceLocator.Cache.GetStructureFile(activity.ID));

								ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);

								ServiceLocator.Status.StatusMessage("Ready");
							}
							catch (Exception e)
							{
								ServiceLocator.Log.Exception("Failed to process structure data", e);
								ServiceLocator.Status.StatusMessage("Failed to process data.");
							}
						}
						else
							ServiceLocator.Status.StatusMessage(@"No data available.");
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				finally
				{
					IsCommunicating = false;
					Status = string.Empty;
				}
			}
		}

		/// <summary>
		/// The returned delegate takes (projectId, fileName, compFile) and writes the decoded
		/// "Base64" column to compFile when the reply is one table with one row. In any other case
		/// nothing is written and no message is shown, and exceptions propagate to whoever invokes
		/// the delegate.
		/// </summary>
		public Action<string, string, string> GetLoadComponentAction()
		{
			return ((projectId, fileName, compFile) =>
			{
				Status = string.Format("Loading component data: {0}...", fileName);
				IsCommunicating = true;
				try
				{
					DataSet ds = _PDMExchangeClient.GetContent(projectId, fileName, true);

					if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
					{
						byte[] fileData = Convert.FromBase64String(ds.Tables[0].Rows[0]["Base64"].ToString());
						using (FileStream fileStream = new FileStream(compFile, FileMode.Create, FileAccess.Write))
							fileStream.Write(fileData, 0, fileData.Length);
					}
				}
				finally
				{
					IsCommunicating = false;
					Status = string.Empty;
				}
			});
		}

		/// <summary>
		/// Reuses a completed activity for the same file and project if there is one; otherwise it
		/// downloads the structure data into the cache file of a new activity and shows it.
		/// </summary>
		public void Visualise(string projectId, string fileName)
		{
			PDMExchangeStructureActivityModel activity = _translations.FindCompleted(ActivityType.PDMExchange, fileName, projectId) as PDMExchangeStructureActivityModel;
			if (activity != null)
			{
				ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
				{
					ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
				}));
			}
			else
			{
				Status = string.Format("Loading assembly structure data: {0}...", fileName);
				IsCommunicating = true;
				try
				{
					ServiceLocator.Status.StatusMessage("Obtaining structure data from the PDM-Exchange Web Service ...");
					DataSet ds = _PDMExchangeClient.GetContent(projectId, fileName, true);

					if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
					{
						activity = new PDMExchangeStructureActivityModel(fileName, projectId);
						// Both dispatcher calls are posted with the same priority, so the activity
						// is added to the list before the view that shows it opens; meanwhile the
						// file is written on this thread.
						ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
						{
							_translations.Activities.Add(activity);
						}));

						byte[] fileData = Convert.FromBase64String(ds.Tables[0].Rows[0]["Base64"].ToString());
						using (FileStream fileStream = new FileStream(ServiceLocator.Cache.GetStructureFile(activity.ID), FileMode.Create, FileAccess.Write))
							fileStream.Write(fileData, 0, fileData.Length);

						ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
						{
							ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
						}));

						ServiceLocator.Status.StatusMessage("Ready");
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				catch (Exception e)
				{
					ServiceLocator.Log.Exception("Failed to process content data", e);
					ServiceLocator.Status.StatusMessage("Failed to process data.");
				}
				finally
				{
					IsCommunicating = false;
					Status = string.Empty;
				}
			}
		}

		/// <summary>
		/// Same reuse-or-load pattern as ViewVEDriveAssembly, but VEDriveXML.ProcessModelFile
		/// produces both a component file and a structure file in the activity's cache.
		/// </summary>
		public void ViewVEDriveModel(IVEDriveTreeItem item)
		{
			PDMExchangeStructureActivityModel activity = _translations.FindCompleted(ActivityType.PDMExchange, item.Name, _selectedProject.Id) as PDMExchangeStructureActivityModel;
			if (activity != null)
			{
				ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
				{
					ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
				}));
			}
			else
			{
				Status = string.Format("Loading model data: {0}...", item.Name);
				IsCommunicating = true;
				try
				{
					ServiceLocator.Status.StatusMessage("Obtaining model data from the PDM-Exchange Web Service ...");
					DataSet ds = _PDMExchangeClient.GetContent(_selectedProject.Id, item.GetReference(), false);

					if (ds != null)
					{
						string xml = ds.GetXml();
						if (!string.IsNullOrWhiteSpace(xml))
						{
							try
							{
								activity = new PDMExchangeStructureActivityModel(item.Name, _selectedProject.Id);
								ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
								{
									_translations.Activities.Add(activity);
								}));

								// The component name is the item name without its extension, e.g.
								// "bracket.prt" → "bracket".
								string name = Path.GetFileNameWithoutExtension(item.Name);
								string compFile = ServiceLocator.Cache.GetComponentFile(activity.ID, name);
								string stuctureFile = ServiceLocator.Cache.GetStructureFile(activity.ID);

								VEDriveXML.ProcessModelFile(xml, compFile, name, stuctureFile);
								
								ServiceLocator.Dispatcher.BeginInvoke(new Action(() =>
								{
									ServiceLocator.ViewPanel.ShowView("Product Structure", true, activity);
								}));

								ServiceLocator.Status.StatusMessage("Ready");
							}
							catch (Exception e)
							{
								ServiceLocator.Log.Exception("Failed to process Model data", e);
								ServiceLocator.Status.StatusMessage("Failed to process data.");
							}
						}
						else
							ServiceLocator.Status.StatusMessage(@"No data available.");
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				finally
				{
					IsCommunicating = false;
					Status = string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns the path of the document written to the temporary folder, or null when there was
		/// no data, the name escapes that folder, or processing failed.
		/// </summary>
		public string ViewDocument(IVEDriveTreeItem item)
		{
			string tempFile = null;

			Status = string.Format("Loading document: {0}...", item.Name);
			IsCommunicating = true;
			try
			{
				ServiceLocator.Status.StatusMessage("Obtaining file data from the PDM-Exchange Web Service ...");
				DataSet ds = _PDMExchangeClient.GetContent(_selectedProject.Id, item.GetReference(), false);

				if (ds != null)
				{
					string xml = ds.GetXml();
					if (!string.IsNullOrWhiteSpace(xml))
					{
						try
						{
							tempFile = Path.Combine(Paths.TempPath, item.Name);
							// Rejects item names that resolve outside the temporary folder.
							// Example: TempPath "C:\Temp" and name "..\a.txt" give "C:\a.txt",
							// which does not start with "C:\Temp\", so the throw below is caught
							// and null is returned.
							if (!IsWithinFolder(Paths.TempPath, tempFile))
								throw new InvalidDataException(string.Format("Document name '{0}' does not resolve to a file in the temporary folder.", item.Name));
							if (!VEDriveXML.ProcessFile(xml, tempFile))
								tempFile = null;
						}
						catch (Exception e)
						{
							tempFile = null;
							ServiceLocator.Log.Exception("Failed to process file data", e);
							ServiceLocator.Status.StatusMessage("Failed to process data.");
						}
					}
					else
						ServiceLocator.Status.StatusMessage(@"No data available.");
				}
				else
					ServiceLocator.Status.StatusMessage(@"No data available.");
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
			return tempFile;
		}

		/// <summary>
		/// Returns the parsed table, or null on any path that has no data or fails to parse.
		/// </summary>
		public QueryTableModel GetTableData(VEDriveTableNode tableNode)
		{
			Status = string.Format("Loading table data: {0}...", tableNode.Name);
			IsCommunicating = true;
			QueryTableModel tableData = null;
			try
			{
				ServiceLocator.Status.StatusMessage("Obtaining table data from the PDM-Exchange Web Service ...");
				DataSet ds = _PDMExchangeClient.GetContent(_selectedProject.Id, tableNode.GetReference(), false);

				if (ds != null)
				{
					string xml = ds.GetXml();
					if (!string.IsNullOrWhiteSpace(xml))
					{
						try
						{
							tableData = VEDriveXML.ProcessTable(xml);

							ServiceLocator.Status.StatusMessage("Ready");
						}
						catch (Exception e)
						{
							ServiceLocator.Log.Exception("Failed to process Table data", e);
							ServiceLocator.Status.StatusMessage("Failed to process data.");
						}
					}
					else
						ServiceLocator.Status.StatusMessage("No data available.");
				}
				else
					ServiceLocator.Status.StatusMessage("No data available.");
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
			return tableData;
		}

		#endregion Public definitions

		#region Drag and Drop

		/// <summary>
		/// "EXTERNAL" yields view data only for viewable files, and a null or empty format yields
		/// download data. Any other format, or a non-viewable file with "EXTERNAL", returns null.
		/// </summary>
		public object GetDragData(string format, ProjectFile projectFile)
		{
			if (format == "EXTERNAL")
			{
				if (projectFile.IsViewable)
					return new ExternalViewData(PDMExchange.Model.PDMExchangeModel.NAME, @"ViewModel");
			}
			else if (string.IsNullOrEmpty(format))
				return new ExternalViewData(PDMExchange.Model.PDMExchangeModel.NAME, @"DownloadFile");

			return null;
		}

		#endregion Drag and Drop

		#region Project Administration

		/// <summary>
		/// Returns an empty string on success, the service's own text when it starts with "Error",
		/// or a fixed error message for any exception, including a null reply, which makes
		/// StartsWith throw.
		/// </summary>
		public string CreateProject(string projectId, string name, string description)
		{
			try
			{
				IsCommunicating = true;
				Status = string.Format("Creating project: {0}...", name);

				string result = _PDMExchangeClient.CreateProject(projectId, name, description);
				return result.StartsWith("Error", StringComparison.CurrentCultureIgnoreCase) ? result : string.Empty;
			}
			catch
			{
				return "Error: failed to create project.";
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
		}

		/// <summary>
		/// Same result rules as CreateProject: empty string on success, service "Error" text, or a
		/// fixed message for any exception.
		/// </summary>
		public string RenameProject(string projectId, string name, string description, bool isURLRenamed)
		{
			try
			{
				IsCommunicating = true;
				Status = string.Format("Renaming project: {0}...", name);

				string result = _PDMExchangeClient.RenameProject(projectId, name, description, isURLRenamed);
				return result.StartsWith("Error", StringComparison.CurrentCultureIgnoreCase) ? result : string.Empty;
			}
			catch
			{
				return "Error: failed to rename project.";
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
		}

		/// <summary>
		/// Unlike create and rename, exceptions from the service propagate to the caller.
		/// </summary>
		public void DeleteProject(string projectId)
		{
			try
			{
				IsCommunicating = true;
				Status = @"Removing project...";

				_PDMExchangeClient.DeleteProject(projectId);
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
		}

		/// <summary>
		/// Sets the project poll to run at once. This needs the timer created by a successful Login
		/// and not yet removed by LogOut, which sets the field to null.
		/// </summary>
		public void RefreshProjects()
		{
			_projectUpdateTimer.Change(0, Timeout.Infinite);
		}

		#endregion Project Administration

		#region ShapeSpace Search Management

		/// <summary>
		/// Turns each parameter row into a search option, adding the example value to the
		/// description and splitting "IncompatableWith" on single spaces, e.g. "size area" →
		/// ["size", "area"]. Column names are used exactly as the service returns them.
		/// </summary>
		public List<ISearchOptionEntry> GetSearchDefinition(ISearchManager searchManager)
		{
			List<ISearchOptionEntry> searchOptions = new List<ISearchOptionEntry>();
			IsCommunicating = true;
			Status = @"Loading search definition...";
			try
			{
				DataTable table = _PDMExchangeClient.GetShapeSpaceParameters(@"filter");

				if (table != null)
				{
					foreach(DataRow row in table.Rows)
					{
						searchOptions.Add(new SearchOptionEntry(searchManager, (string)row[@"Name"], (string)row[@"Displayame"],
							(string)row[@"Description"] + @" (Example value: " + (string)row[@"ExampleValue"] + ")", ((string)row[@"IncompatableWith"]).Split(' ')));
					}
				}
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
			return searchOptions;
		}

		/// <summary>
		/// Returns the "FixedValueChoices" text of the first row whose "FixedValues" is true, or
		/// null when no row has fixed values.
		/// </summary>
		public string LoadFindSimilarProfiles()
		{
			string choices = null;
			IsCommunicating = true;
			Status = @"Loading search profiles...";
			try
			{
				DataTable table = _PDMExchangeClient.GetShapeSpaceParameters(@"findsimilars");

				if (table != null)
				{
					foreach (DataRow row in table.Rows)
					{
						if ((bool)row[@"FixedValues"])
						{
							choices = (string)row[@"FixedValueChoices"];
							break;
						}
					}
				}
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
			return choices;
		}

		/// <summary>
		/// Each entry must hold at least two strings: element 0 is the key and element 1 the value;
		/// any further elements are ignored.
		/// </summary>
		public List<ISearchItem> ShapeSpaceSearch(List<string[]> parameters)
		{
			PDMExchangeService.KeyValuePairObj[] filterOptions = new PDMExchangeService.KeyValuePairObj[parameters.Count];

			int i = 0;
			foreach (string[] options in parameters)
				filterOptions[i++] = new PDMExchangeService.KeyValuePairObj{ Key=options[0], Value=options[1]};

      return PerformShapeSpaceSearch(filterOptions, @"filter");
    }

    public List<ISearchItem> ShapeSpaceSearch(string uri, bool isSimilar, string profile)
    {
			PDMExchangeService.KeyValuePairObj[] searchOptions;

      // The profile key is only sent when a profile was given; the search type is "findsimilars"
      // or "findduplicates" depending on isSimilar.
      if (string.IsNullOrEmpty(profile))
      {
				searchOptions = new PDMExchangeService.KeyValuePairObj[1];
        searchOptions[0] = new PDMExchangeService.KeyValuePairObj { Key = @"uri", Value = uri };
      }
      else
      {
				searchOptions = new PDMExchangeService.KeyValuePairObj[2];
        searchOptions[0] = new PDMExchangeService.KeyValuePairObj { Key = @"uri", Value = uri };
        searchOptions[1] = new PDMExchangeService.KeyValuePairObj { Key = @"profile", Value = profile };
      }
      return PerformShapeSpaceSearch(searchOptions, isSimilar ? @"findsimilars" : @"findduplicates");
    }

		#endregion ShapeSpace Search Management

		#region Implementation

		/// <summary>
		/// Runs on the calling thread. Dispatcher.Invoke blocks until the tree has been swapped on
		/// the UI thread, and only then are the two one-shot poll timers created.
		/// </summary>
		void UpdateProjectStructure()
		{
			ProjectNode newStructure = ReadProjectStructure();

			if (newStructure != null)
			{
				// Display the retrieved project structure ...
				ServiceLocator.Dispatcher.Invoke(new Action(() =>
				{
					ProjectsTreeRoot = newStructure;
					ServiceLocator.Status.StatusMessage(@"Ready");
				}));
				// Schedule regular updates to the project tree
				_projectUpdateTimer = new Timer(UpdateProjectsTree, null, PROJECTS_UPDATE_POLL_MS, Timeout.Infinite);
				_contentsUpdateTimer = new Timer(UpdateProjectFiles, null, CONTENTS_UPDATE_POLL_MS, Timeout.Infinite);
			}
		}

    /// <summary>
    /// Builds a fresh tree under an unnamed root from the flat project rows. A parse error or a
    /// duplicate project id stops the loop; the error is logged and the partly built tree is
    /// returned. With no usable data the root has no children.
    /// </summary>
    private ProjectNode ReadProjectStructure()
    {
      Status = @"Reading project structure...";
      IsCommunicating = true;

			ProjectNode newStructure = new ProjectNode(@"", @"", @"", false);

			try
      {
				// The modified date is recorded before the structure is read, so a change made
				// between the two calls gives a newer date at the next poll and triggers a reread.
				_projectTreeUpdateDate = _PDMExchangeClient.GetProjectsModifiedDate();

				DataSet ds = _PDMExchangeClient.GetProjectStructure();

				if (ds != null && ds.Tables.Count == 1)
				{
					try
					{
						Dictionary<string, IProjectNode> allNodes = new Dictionary<string, IProjectNode>();

						foreach (DataRow row in ds.Tables[0].Rows)
						{
							ProjectNode model = new ProjectNode(row[@"Project_Id"].ToString(), row[@"Project_Name"].ToString(), row[@"Project_Description"].ToString(), bool.Parse(row[@"ShapeSearchEnabled"].ToString()));

							// A DBNull parent becomes null through "as", which puts the project at
							// the top level. Projects whose parent row has not been seen yet also
							// go to the top level, because allNodes only holds earlier rows.
							string parentId = row[@"Parent_Project_id"] as string;
							IProjectNode parentNode;

							// Each node goes in after the siblings whose names sort before or
							// equal to its own, so every child list stays ordered by name.
							if (parentId == null)
							{
								// Example: siblings "A" and "C" with new "B" give a count of 1, so
								// "B" is inserted at index 1 and the list is A, B, C; a second "C"
								// would get count 2 and go after the first one.
								newStructure.Children.Insert(newStructure.Children.Count(n => n.Name.CompareTo(model.Name) <= 0), model);
							}
							else if (allNodes.TryGetValue(parentId, out parentNode))
							{
								parentNode.Children.Insert(parentNode.Children.Count(n => n.Name.CompareTo(model.Name) <= 0), model);
							}
							else
							{
								newStructure.Children.Insert(newStructure.Children.Count(n => n.Name.CompareTo(model.Name) <= 0), model);
							}

							// Dictionary.Add throws for a repeated project id, which ends the loop
							// through the catch below.
							allNodes.Add(model.Id, model);
						}
					}
					catch (Exception e)
					{
						ServiceLocator.Log.Exception("Failed to update projects", e);
						ServiceLocator.Status.StatusMessage("Failed to update projects.");
					}
				}
      }
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}
			return newStructure;
    }

		/// <summary>
		/// Timer callback: the tree is reread only when the service reports a new modified date,
		/// and it is merged on the UI thread, with Invoke waiting for the merge to finish. A reread
		/// with no projects is ignored, so a failed read does not wipe the displayed tree.
		/// </summary>
		void UpdateProjectsTree(object state)
		{
			try
			{
				DateTime testDate = _PDMExchangeClient.GetProjectsModifiedDate();

				if (testDate != _projectTreeUpdateDate)
				{
					ProjectNode node = ReadProjectStructure();

					if (node != null && node.Children.Count > 0)
					{
						ServiceLocator.Dispatcher.Invoke(new Action(() =>
						{
							SynchroniseTreeNodes(ProjectsTreeRoot, node);
						}));
					}
				}
			}
			catch (Exception e)
			{
				ServiceLocator.Log.Exception("Failed to update projects", e);
			}
			finally
			{
				// Re-arming only after the work is done keeps ticks from overlapping; a null field
				// (after LogOut) ends the polling.
				if (_projectUpdateTimer != null)
					_projectUpdateTimer.Change(PROJECTS_UPDATE_POLL_MS, Timeout.Infinite);
			}
		}

    /// <summary>
    /// After SynchroniseCollections both child lists have the same length and order, so children
    /// are paired by index and merged level by level. Inserted nodes are the new objects
    /// themselves, so recursing into them compares each node with itself.
    /// </summary>
    void SynchroniseTreeNodes(IProjectNode nodeToUpdate, IProjectNode newNode)
    {
      SynchroniseCollections(nodeToUpdate.Children, newNode.Children);

      for (int i = 0; i < nodeToUpdate.Children.Count; i++)
        SynchroniseTreeNodes(nodeToUpdate.Children[i], newNode.Children[i]);
    }

    /// <summary>
    /// Merges two lists that are both ordered the way IProjectNode.CompareTo orders them, keeping
    /// existing objects that match. Example: existing [A, C] and new [A, B, C]: A matches; C
    /// against B is positive, so B is inserted; C then matches C. Existing items that sort first
    /// are removed, and leftover tails are removed or appended.
    /// </summary>
    void SynchroniseCollections(Collection<IProjectNode> itemsToUpdate, Collection<IProjectNode> newItems)
    {
      int i = 0;
      while (i < itemsToUpdate.Count && i < newItems.Count)
      {
        int difference = itemsToUpdate[i].CompareTo(newItems[i]);
        if (difference == 0)
          i++;
        else if (difference < 0)
          itemsToUpdate.RemoveAt(i);
        else
        {
          itemsToUpdate.Insert(i, newItems[i]);
          i++;
        }
      }
      while (i < itemsToUpdate.Count)
        itemsToUpdate.RemoveAt(i);
      while (i < newItems.Count)
        itemsToUpdate.Add(newItems[i++]);
    }

		/// <summary>
		/// Timer callback for the file list: it refetches only when the contents date has changed
		/// and merges the sorted result into _projectFiles the same way SynchroniseCollections
		/// does.
		/// </summary>
		void UpdateProjectFiles(object state)
		{
			try
			{
				if (_selectedProject != null)
				{
					string projectId = _selectedProject.Id;
					DateTime testDate = _PDMExchangeClient.GetContentsModifiedDate(projectId);

					if (testDate != _projectFilesUpdateDate)
					{
						List<ProjectFile> files = UpdateProjectContents(projectId);
						// The fetch can take a while, so the merge is skipped if the selection
						// changed meanwhile, and it is abandoned part way if the selection changes
						// during the edits; the finally block still re-arms the timer.
						if (projectId == _selectedProject.Id)
						{
							int i = 0;
							lock (_projectFilesLock)
							{
								while (i < _projectFiles.Count && i < files.Count)
								{
									int difference = _projectFiles[i].CompareTo(files[i]);
									if (difference == 0)
										i++;
									else if (difference < 0)
										_projectFiles.RemoveAt(i);
									else
									{
										_projectFiles.Insert(i, files[i]);
										i++;
									}
									if (projectId != _selectedProject.Id)
										return;
								}
								while (i < _projectFiles.Count)
								{
									_projectFiles.RemoveAt(i);
									if (projectId != _selectedProject.Id)
										return;
								}
								while (i < files.Count)
								{
									_projectFiles.Add(files[i++]);
									if (projectId != _selectedProject.Id)
										return;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ServiceLocator.Log.Exception("Failed to update project files", e);
			}
			finally
			{
				// The timer may already have been disposed by LoadContentsInBackground or LogOut,
				// and Change then throws ObjectDisposedException, which is ignored here.
				try
				{
					if (_contentsUpdateTimer != null)
					  _contentsUpdateTimer.Change(CONTENTS_UPDATE_POLL_MS, Timeout.Infinite);
				}
				catch
				{
				}
      }
    }

		/// <summary>
		/// Called from the background loader and from the contents poll. It stores the contents
		/// modified date before fetching, skips rows that fail to parse one at a time, and returns
		/// the files sorted by Name; with no data the list is empty.
		/// </summary>
		public List<ProjectFile> UpdateProjectContents(string projectId)
		{
			Status = string.Format("Loading project files...");
			IsCommunicating = true;
			
			List<ProjectFile> newItems = new List<ProjectFile>();

			try
			{
				ServiceLocator.Status.StatusMessage("Obtaining data from the PDM-Exchange Web Service ...");
				_projectFilesUpdateDate = _PDMExchangeClient.GetContentsModifiedDate(projectId);
				DataSet ds = _PDMExchangeClient.GetContent(projectId, null, false);

				if (ds != null && ds.Tables.Count == 1)
				{
					try
					{
						foreach (DataRow row in ds.Tables[0].Rows)
						{
							try
							{
								newItems.Add(new ProjectFile(row["Name"].ToString(), row["Type"].ToString(), bool.Parse(row["Viewable"].ToString())));
							}
							catch
							{
							}
						}
					}
					catch (Exception e)
					{
						ServiceLocator.Log.Exception("Failed to load PDM-Exchange data", e);
						ServiceLocator.Status.StatusMessage("Failed to process data.");
					}
				}
			}
			finally
			{
				IsCommunicating = false;
				Status = string.Empty;
			}

			// Uses the same string CompareTo ordering the merge in UpdateProjectFiles depends on,
			// through ProjectFile.CompareTo.
			newItems.Sort((ProjectFile a, ProjectFile b) => { return a.Name.CompareTo(b.Name); });
			return newItems;
		}

		/// <summary>
		/// Both paths are made absolute with GetFullPath before comparing, and the base gets a
		/// trailing separator so "C:\Temp2\x" does not pass as inside "C:\Temp". The comparison
		/// ignores case. An empty base means the current directory.
		/// </summary>
		private static bool IsWithinFolder(string baseFolder, string path)
		{
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
				fullBase += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

    /// <summary>
    /// Searches the currently selected project. Any exception returns null, unlike
    /// ProcessSearchResults, which returns an empty list when there are no results.
    /// </summary>
    private List<ISearchItem> PerformShapeSpaceSearch(PDMExchangeService.KeyValuePairObj[] options, string searchType)
    {
      IsCommunicating = true;
      Status = @"Searching...";
      try
      {
        return ProcessSearchResults(_PDMExchangeClient.PerformShapeSpaceSearch(_selectedProject.Id, searchType, options));
      }
      catch
      {
        return null;
      }
      finally
      {
        IsCommunicating = false;
        Status = string.Empty;
      }
    }

    /// <summary>
    /// One table named "Error" logs the message from its first row, shows a status message and
    /// gives an empty list. Any other single table is read row by row into result items, and any
    /// other reply shape also gives an empty list.
    /// </summary>
    private List<ISearchItem> ProcessSearchResults(DataSet searchData)
    {
			List<ISearchItem> results = new List<ISearchItem>();

			if (searchData != null && searchData.Tables != null && searchData.Tables.Count == 1)
      {
				if (searchData.Tables[0].TableName == @"Error")
        {
					if (searchData.Tables[0].Rows != null && searchData.Tables[0].Rows.Count > 0)
          {
						ServiceLocator.Log.Warning(@"The PDM-Exchange search failed: " + searchData.Tables[0].Rows[0][@"message"]?.ToString());
						ServiceLocator.Status.StatusMessage(@"Failed to search the PDM-Exchange project.");
					}
        }
        else
        {
					foreach (DataRow row in searchData.Tables[0].Rows)
						results.Add(new SearchResultItem(this, (string)row["FileName"], (string)row["Uri"], (string)row["Thumbnail"], (string)row["IV"]));
				}
      }
			return results;
		}

		#endregion Implementation

		#region Private definitions

		const string PDM_EXCHANGE = @"PDMExchange.";
		/// <summary>
		/// Keys for the property store: the constructor reads them, and the matching property
		/// setters write them.
		/// </summary>
		const string USER_NAME = @"PDMExchange.UserName";
		const string PROJECTS_SPLIT = @"PDMExchange.ProjectsSplit";
		const string CONTENT_SPLIT = @"PDMExchange.ContentSplit";
		const string NAME_WIDTH = @"PDMExchange.NameWidth";
		const string TYPE_WIDTH = @"PDMExchange.TypeWidth";

    const int PROJECTS_UPDATE_POLL_MS = 10000;	// Poll for updates every 10 seconds
		const int CONTENTS_UPDATE_POLL_MS = 5000;   // Poll for updates every 5 seconds

		/// <summary>
		/// The activity list searched by FindCompleted, so a structure that was already loaded is
		/// shown again without downloading it.
		/// </summary>
		private readonly IActivities _translations;
		private readonly ObservableCollection<ProjectFile> _projectFiles = new ObservableCollection<ProjectFile>();
		private readonly ObservableCollection<IVEDriveTreeItem> _VEDriveRoot = new ObservableCollection<IVEDriveTreeItem>();
		private readonly IPDMExchangeClientService _PDMExchangeClient;

		/// <summary>
		/// Sources of background loads still in progress; LoadContentsInBackground cancels them all
		/// before starting another load.
		/// </summary>
		List<CancellationTokenSource> loadCancelTokens = new List<CancellationTokenSource>();
		/// <summary>
		/// Guards _projectFiles while it is cleared, filled or merged by the background loader and
		/// the contents poll.
		/// </summary>
		object _projectFilesLock = new object();
		ProjectNode _projectTreeRoot;
		IProjectNode _selectedProject;
		IVEDriveTreeItem _selectedVEDrivePath;

		bool _isSignedIn;
		bool _isVEDriveData;
		/// <summary>
		/// The busy state last announced; it is kept apart from the counter so the notification
		/// fires only on the first increment and the final decrement.
		/// </summary>
		bool _isCommunicating;
		int _communicationCount;
		string _status;

		string _userName;

		GridLength _projectsSplitLength;
		GridLength _contentSplitLength;
		DataGridLength _nameColumnWidth;
		DataGridLength _typeColumnWidth;

		Timer _projectUpdateTimer;
		Timer _contentsUpdateTimer;

    /// <summary>
    /// Service modification dates from the last read, compared by the polls so data is only
    /// refetched after a change.
    /// </summary>
    DateTime _projectTreeUpdateDate, _projectFilesUpdateDate;

		#endregion Private definitions


		/// <summary>
		/// Only restores saved settings, with defaults of 0.5/0.5 for the splits and 0.75/0.25 for
		/// the columns; nothing talks to the service until Login is called.
		/// </summary>
		public PDMExchangeModel( IActivities translations, IPDMExchangeClientService client )
		{
			_translations = translations;
			_PDMExchangeClient = client;

      _userName = ServiceLocator.Property.Get<string>(USER_NAME, string.Empty);
      _projectsSplitLength = new GridLength(ServiceLocator.Property.Get<double>(PROJECTS_SPLIT, 0.5), GridUnitType.Star);
      _contentSplitLength = new GridLength(ServiceLocator.Property.Get<double>(CONTENT_SPLIT, 0.5), GridUnitType.Star);
      _nameColumnWidth = new DataGridLength(ServiceLocator.Property.Get<double>(NAME_WIDTH, 0.75), DataGridLengthUnitType.Star);
      _typeColumnWidth = new DataGridLength(ServiceLocator.Property.Get<double>(TYPE_WIDTH, 0.25), DataGridLengthUnitType.Star);
    }
	}
}
