/*
 * Edits the stored list of external applications on working copies, remembering which stored entry
 * each copy came from. Add, Remove and the two browse commands change only the copies; the browse
 * commands go through ServiceLocator.Dialog. OK, enabled only while no item reports an Error,
 * rebuilds the model's list in the dialog's order, saves it and sets the dialog result to true.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.FileBrowser.Model;

namespace UnifiedGUI.FileBrowser.ViewModel
{
	class ExternalAppViewModel : PropertyNotifyBase
	{
		private ObservableCollection<ExtAppItem> _externalApps;
		private ExtAppItem _selectedItem;
		private ExternalAppModel _model;
		/// <summary>
		/// Maps each working copy to the stored entry it was made from. Items created by OnAdd have
		/// no entry here, so OnOK adds them to the model as they are.
		/// </summary>
		private Dictionary<ExtAppItem, ExtAppItem> _originals = new Dictionary<ExtAppItem, ExtAppItem>();

		/// <summary>
		/// Works on copies of the stored list and its entries, so adds, removes and edits stay local
		/// until OK and Cancel leaves the model untouched.
		/// </summary>
		public ExternalAppViewModel()
		{
			_model = ExternalAppModel.Instance;

            _externalApps = new ObservableCollection<ExtAppItem>();
			foreach (ExtAppItem app in _model.ExternalApps)
			{
				var copy = Copy(app, new ExtAppItem());
				_originals.Add(copy, app);
				_externalApps.Add(copy);
			}
			// With an empty stored list nothing is selected, so Remove and both browse commands
			// stay disabled until an item is added or selected.
			if (_externalApps.Count > 0)
			{
				_selectedItem = _externalApps[0];
			}
		}

		public ObservableCollection<ExtAppItem> ExternalApps
		{
			get { return _externalApps; }
		}

		public ExtAppItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (_selectedItem != value)
				{
					_selectedItem = value;
					OnPropertyChanged("SelectedItem");
				}
			}
		}

		#region AddCommand
		private RelayCommand _AddCommand;
		public ICommand AddCommand
		{
			get
			{
				// Created on first access and then reused. Add is enabled only while IsValid
				// passes, so a new entry can't be added while another item has an error.
				if (_AddCommand == null)
					_AddCommand = new RelayCommand((param) => OnAdd(),
															 (param) => IsValid());
			 
				return _AddCommand;
			}
		}
		#endregion

		#region Command Methods

		private bool HasSelectedItem()
		{
			return null != _selectedItem;
		}

		private void OnAdd()
		{
			// Selecting the new item at once enables Remove and the browse commands for it.
			ExtAppItem item = new ExtAppItem();
			_externalApps.Add(item);
			SelectedItem = item;
		}

		#endregion

		#region RemoveCommand
		private RelayCommand _RemoveCommand;
		public ICommand RemoveCommand
		{
			get
			{
				if (_RemoveCommand == null)
					_RemoveCommand = new RelayCommand((param) => OnRemove(),
															 (param) => HasSelectedItem());
			 
				return _RemoveCommand;
			}
		}
		#endregion

		#region BrowseFilesCommand
		private RelayCommand _BrowseFilesCommand;
		public ICommand BrowseFilesCommand
		{
			get
			{
				if (_BrowseFilesCommand == null)
					_BrowseFilesCommand = new RelayCommand((param) => OnBrowseFiles(),
															 (param) => HasSelectedItem());

				return _BrowseFilesCommand;
			}
		}
		#endregion

		#region BrowsePathsCommand
		private RelayCommand _BrowsePathsCommand;
		public ICommand BrowsePathsCommand
		{
			get
			{
				if (_BrowsePathsCommand == null)
					_BrowsePathsCommand = new RelayCommand((param) => OnBrowsePaths(),
															 (param) => HasSelectedItem());

				return _BrowsePathsCommand;
			}
		}
		#endregion

		#region OKCommand
		private RelayCommand _OKCommand;
		public ICommand OKCommand
		{
			get
			{
				if (_OKCommand == null)
					_OKCommand = new RelayCommand((param) => OnOK(),
															 (param) => IsValid());
			 
				return _OKCommand;
			}
		}
		#endregion

		#region Command Methods

		private void OnRemove()
		{
			// The selection is not moved after removal, so HasSelectedItem may still see the removed
			// item.
			_externalApps.Remove(_selectedItem);
		}

		private void OnBrowseFiles()
		{
			// The current path seeds the dialog through ref. It is written back only on a true
			// result, so cancelling leaves the item unchanged.
			string appPath = _selectedItem.FullPath;
			if (ServiceLocator.Dialog.ShowOpenFileDialog(this, "Select Application", ref appPath, "Programs|*.exe;*.pif;*.com;*.bat;*.cmd|All Files|*.*") == true)
			{
				_selectedItem.FullPath = appPath;
			}
		}

		private void OnBrowsePaths()
		{
			// As in OnBrowseFiles, the working directory changes only when the dialog returns
			// true.
			string path = _selectedItem.WorkingDirectory;
			if (ServiceLocator.Dialog.ShowBrowsePathDialog(this, "Select the Working Directory", ref path) == true)
			{
				_selectedItem.WorkingDirectory = path;
			}
		}

		private void OnOK()
		{
			// Clearing first makes the model match the dialog's list. For example, with stored [A,
			// B], removing A's copy and adding C yields [B updated from its copy, C].
			_model.ExternalApps.Clear();
			foreach (ExtAppItem item in _externalApps)
			{
				// Edits go back into the stored entries, so whoever holds one (the ribbon's chosen
				// application) keeps it.
				ExtAppItem original;
				_model.ExternalApps.Add(_originals.TryGetValue(item, out original) ? Copy(item, original) : item);
			}
			_model.Save();
			ServiceLocator.Dialog.SetDialogResult(this, true);
		}

        #endregion

        /// <summary>
        /// Copies the five editable fields and returns the target, so one method both makes working
        /// copies and writes them back.
        /// </summary>
        private static ExtAppItem Copy(ExtAppItem from, ExtAppItem to)
        {
            to.Name = from.Name;
            to.FullPath = from.FullPath;
            to.WorkingDirectory = from.WorkingDirectory;
            to.CommandLine = from.CommandLine;
            to.AllowsMultipleFiles = from.AllowsMultipleFiles;
            return to;
        }

        /// <summary>
        /// Stops at the first item whose Error is not blank. An empty list counts as valid, so OK
        /// can save an empty list.
        /// </summary>
        private bool IsValid()
        {
            foreach (ExtAppItem item in _externalApps)
            {
                if (!string.IsNullOrWhiteSpace(item.Error))
                    return false;
            }

            return true;
        }
    }
}
