/*
 * Represents an attached external file as a leaf node in the tree, showing the bare file name
 * until the file icon service answers. The icon request is asynchronous: its callback is
 * marshalled to the dispatcher, where UpdateInfo sets Image, raising a change notification, and
 * replaces the cached display name with the one returned.
 */
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

using System;
using System.IO;

namespace UnifiedGUI.TALLANEX.Model
{
	internal class ExternalFileTreeNode : PropertyNotifyBase, IDXNTreeNode
	{
		#region UpdateInfoDelegate
		private delegate void UpdateInfoDelegate(IAsyncResult res);
		#endregion

		#region Members
		private readonly IDXNTreeNode _parent;
		private readonly string _fileName;

		private object _image;
		private string _name;

		private bool _isTreeViewItemSelected;
		private bool _isDragOver;
		#endregion

		#region Constructor
		public ExternalFileTreeNode(string fileName, IDXNTreeNode parent)
		{
			_parent = parent;
			_fileName = fileName;
			_name = Path.GetFileName(_fileName);

			// A missing file gets no icon request, so Image stays null and the name stays the bare
			// file name.
			if (System.IO.File.Exists(fileName))
			{
				FileIconService.RequestInfo(_fileName, InfoAvailable);
			}
		}

		/// <summary>
		/// Only the file name is taken from the other node; the icon is requested again rather than
		/// copied.
		/// </summary>
		public ExternalFileTreeNode(ExternalFileTreeNode node, TALLANEXTreeNode parent)
		{
			_parent = parent;
			_fileName = node.FileName;
			_name = Path.GetFileName(_fileName);

			if (System.IO.File.Exists(_fileName))
			{
				FileIconService.RequestInfo(_fileName, InfoAvailable);
			}
		}
		#endregion

		#region IDXNTreeNode
		public string DisplayName
		{
			get
			{
				return _name;
			}
		}

		public object Image
		{
			get
			{
				return _image;
			}

			private set
			{
				_image = value;
				OnPropertyChanged("Image");
			}
		}

		public bool IsExpanded
		{
			get
			{
				return true;
			}
			set
			{
				// Do nothing
			}
		}

		public bool IsTreeViewItemSelected
		{
			get
			{
				return _isTreeViewItemSelected;
			}

			set
			{
				_isTreeViewItemSelected = value;
				OnPropertyChanged("IsTreeViewItemSelected");
			}
		}

		public bool IsDragOver
		{
			get
			{
				return _isDragOver;
			}

			set
			{
				_isDragOver = value;
				OnPropertyChanged("IsDragOver");
			}
		}

		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		public IDXNTreeNode Parent
		{
			get
			{
				return _parent;
			}
		}

		#endregion

		#region Methods

		private void UpdateInfo(IAsyncResult res)
		{
			string name = "";
			string fileType;
			Image = FileIconService.GetInfoFromResult(res, out name, out fileType);
			if (name != _name)
			{
				_name = name;
			}
		}

		private void InfoAvailable(IAsyncResult res)
		{
			// A null result or a missing dispatcher drops the update, leaving the node with its
			// initial name and no image.
			if (res != null)
			{
				var updateInfo = new UpdateInfoDelegate(UpdateInfo);
				if (ServiceLocator.Dispatcher != null)
				{
					ServiceLocator.Dispatcher.Invoke(updateInfo, res);
				}
			}
		}

		#endregion
	}
}
