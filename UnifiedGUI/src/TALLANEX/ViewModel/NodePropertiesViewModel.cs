/*
 * Edits a tree node's instance name, its local transform and its attributes in a dialog, working
 * on copies until Apply writes them back. The constructor copies the 12-value transform, computes
 * the global transform for preview and merges the node and object attributes into one name-sorted
 * list. Each transform setter recomputes that preview through the node. Editing needs the licence
 * and a parent node. Apply is enabled only when something has changed, the name is non-blank and
 * unique, and the attributes are valid. It then renames through the name helper, writes the
 * transform, replaces the changed attributes, removes the deleted ones and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.Framework;
using System.Windows.Input;
using UnifiedGUI.Services;
using UnifiedGUI.Security;

namespace UnifiedGUI.TALLANEX.ViewModel
{
	internal class NodePropertiesViewModel : PropertyNotifyBase, IDataErrorInfo
	{
		const string NAME_PROPERTY = "InstanceName";

		#region Constructors
		public NodePropertiesViewModel(TALLANEXTreeNode node, INameHelper instanceNameHelper)
		{
			_node = node;
			_instanceNameHelper = instanceNameHelper;
			// CanModify depends only on the licence. CanEdit also requires a parent, so a root
			// node stays read-only even with a licence.
			this.CanModify = Security.LicenseManager.HasTALLANEXLicense;
			this.CanEdit = this.CanModify && _node.Parent != null;

			// A working copy of the name; the node keeps its old name until ApplyChanges.
			this.InstanceName = node.InstanceName;
			
			// A private copy, so that typing in the matrix fields leaves the node untouched until
			// Apply. The node's Transform must hold at least 12 values, or Array.Copy throws.
			_localTrans = new double[12];
			Array.Copy(node.Transform, _localTrans, 12);

			_globalTrans = _node.GetGlobalTransform();

			List<NodeAttribute> sortedAttributes = new List<NodeAttribute>();

			foreach (PSOAttribute attr in node.Attributes)
			{
				// The flag is true for entries from Attributes and false for those from
				// ObjectAttributes.
				sortedAttributes.Add(new NodeAttribute(attr, true));
			}

			foreach (PSOAttribute attr in node.ObjectAttributes)
			{
				sortedAttributes.Add(new NodeAttribute(attr, false));
			}

			// The two sources are interleaved by Name using culture-aware string comparison.
			// List.Sort is not stable, so entries with equal names may appear in either order.
			sortedAttributes.Sort((a, b) => a.Name.CompareTo(b.Name));

			_attributes = new ObservableCollection<NodeAttribute>(sortedAttributes);
		}
		#endregion

		//////////////////////	Public Methods		//////////////////////////////////////////////////

		#region IDataErrorInfo implementation
		public string Error { get { return this[NAME_PROPERTY]; } }

		public string this[string propertyName]
		{
			get
			{
				string result = "";

				if (propertyName == NAME_PROPERTY)
				{
					// A blank or whitespace-only name is rejected before any uniqueness lookup.
					if (string.IsNullOrWhiteSpace(this.InstanceName))
					{
						result = "Enter a unique node name";
					}
					else if(_node.InstanceName != this.InstanceName && !_instanceNameHelper.IsNameUnique(this.InstanceName))
					{
						// This message appears only when the name differs from the node's current
						// one, because the node already owns its own name.
						result = "This name exists: please enter a unique name";
					}
				}

				return result;
			}
		}
		#endregion

		#region Properties
		public string ObjectName { get { return _node.ObjectName; } }

		public string InstanceName { get; set; }

		public bool CanEdit { get; private set; }

		public bool CanModify { get; private set; }

		public bool ReadOnly { get { return !this.CanEdit; } }

		/// <summary>
		/// The attribute panel is shown when there is something to list or the user may add
		/// entries.
		/// </summary>
		public bool HasAttributeView { get { return _attributes.Count > 0 || this.CanEdit; } }

		public bool IsNoAttributeView { get { return !this.HasAttributeView; } }
		
		/// <summary>
		/// The first nine entries are the 3×3 matrix, row by row, and entries 9 to 11 are the
		/// position. Each setter writes into the working copy and refreshes the global preview; for
		/// example, PosX writes index 9.
		/// </summary>
		public double Matrix1_1 { get { return _localTrans[0]; } set { _localTrans[0] = value;  RefreshGlobalTransform(); } }
		public double Matrix1_2 { get { return _localTrans[1]; } set { _localTrans[1] = value; RefreshGlobalTransform(); } }
		public double Matrix1_3 { get { return _localTrans[2]; } set { _localTrans[2] = value; RefreshGlobalTransform(); } }
		public double Matrix2_1 { get { return _localTrans[3]; } set { _localTrans[3] = value; RefreshGlobalTransform(); } }
		public double Matrix2_2 { get { return _localTrans[4]; } set { _localTrans[4] = value; RefreshGlobalTransform(); } }
		public double Matrix2_3 { get { return _localTrans[5]; } set { _localTrans[5] = value; RefreshGlobalTransform(); } }
		public double Matrix3_1 { get { return _localTrans[6]; } set { _localTrans[6] = value; RefreshGlobalTransform(); } }
		public double Matrix3_2 { get { return _localTrans[7]; } set { _localTrans[7] = value; RefreshGlobalTransform(); } }
		public double Matrix3_3 { get { return _localTrans[8]; } set { _localTrans[8] = value; RefreshGlobalTransform(); } }
		public double PosX { get { return _localTrans[9]; } set { _localTrans[9] = value; RefreshGlobalTransform(); } }
		public double PosY { get { return _localTrans[10]; } set { _localTrans[10] = value; RefreshGlobalTransform(); } }
		public double PosZ { get { return _localTrans[11]; } set { _localTrans[11] = value; RefreshGlobalTransform(); } }

		public double[] GlobalTransform { get { return _globalTrans; } }

		public ObservableCollection<NodeAttribute> Attributes { get { return _attributes; } }

		public NodeAttribute SelectedAttribute
		{
			get
			{
				return _selectedAttribute;
			}

			set
			{
				_selectedAttribute = value;
				OnPropertyChanged("SelectedAttribute");
			}
		}
		#endregion

		#region Commands
		public ICommand AddShortCommand
		{
			get
			{
				if (_addShortCommand == null)
				{
					_addShortCommand = new RelayCommand((param) => AddAttribute(AttributeType.Short));
				}

				return _addShortCommand;
			}
		}

		public ICommand AddIntCommand
		{
			get
			{
				if (_addIntCommand == null)
				{
					_addIntCommand = new RelayCommand((param) => AddAttribute(AttributeType.Int));
				}

				return _addIntCommand;
			}
		}

		public ICommand AddFloatCommand
		{
			get
			{
				if (_addFloatCommand == null)
				{
					_addFloatCommand = new RelayCommand((param) => AddAttribute(AttributeType.Float));
				}

				return _addFloatCommand;
			}
		}

		public ICommand AddDoubleCommand
		{
			get
			{
				if (_addDoubleCommand == null)
				{
					_addDoubleCommand = new RelayCommand((param) => AddAttribute(AttributeType.Double));
				}

				return _addDoubleCommand;
			}
		}

		public ICommand AddCharCommand
		{
			get
			{
				if (_addCharCommand == null)
				{
					_addCharCommand = new RelayCommand((param) => AddAttribute(AttributeType.Char));
				}

				return _addCharCommand;
			}
		}

		public ICommand AddStringCommand
		{
			get
			{
				if (_addStringCommand == null)
				{
					_addStringCommand = new RelayCommand((param) => AddAttribute(AttributeType.String));
				}

				return _addStringCommand;
			}
		}

		public ICommand AddShortsCommand
		{
			get
			{
				if (_addShortsCommand == null)
				{
					_addShortsCommand = new RelayCommand((param) => AddAttribute(AttributeType.Shorts));
				}

				return _addShortsCommand;
			}
		}

		public ICommand AddIntsCommand
		{
			get
			{
				if (_addIntsCommand == null)
				{
					_addIntsCommand = new RelayCommand((param) => AddAttribute(AttributeType.Ints));
				}

				return _addIntsCommand;
			}
		}

		public ICommand AddFloatsCommand
		{
			get
			{
				if (_addFloatsCommand == null)
				{
					_addFloatsCommand = new RelayCommand((param) => AddAttribute(AttributeType.Floats));
				}

				return _addFloatsCommand;
			}
		}

		public ICommand AddDoublesCommand
		{
			get
			{
				if (_addDoublesCommand == null)
				{
					_addDoublesCommand = new RelayCommand((param) => AddAttribute(AttributeType.Doubles));
				}

				return _addDoublesCommand;
			}
		}

		public ICommand AddCharsCommand
		{
			get
			{
				if (_addCharsCommand == null)
				{
					_addCharsCommand = new RelayCommand((param) => AddAttribute(AttributeType.Chars));
				}

				return _addCharsCommand;
			}
		}

		public ICommand AddStringsCommand
		{
			get
			{
				if (_addStringsCommand == null)
				{
					_addStringsCommand = new RelayCommand((param) => AddAttribute(AttributeType.Strings));
				}

				return _addStringsCommand;
			}
		}

		public ICommand DeleteCommand
		{
			get
			{
				if (_deleteCommand == null)
				{
					// Delete is enabled only when editing is allowed, an attribute is selected and
					// that attribute's name is not read-only.
					_deleteCommand = new RelayCommand((param) => DeleteAttribute(), (param) => this.CanEdit && SelectedAttribute != null && !SelectedAttribute.IsNameReadOnly);
				}

				return _deleteCommand;
			}
		}

		public ICommand EditCommand
		{
			get
			{
				if (_editCommand == null)
				{
					// The attribute to edit comes from the command parameter, not from
					// SelectedAttribute.
					_editCommand = new RelayCommand((param) => EditAttribute(param as NodeAttribute));
				}

				return _editCommand;
			}
		}

		public ICommand ApplyCommand
		{
			get
			{
				if (_applyCommand == null)
				{
					// The command re-evaluates CanApply to enable or disable the Apply button.
					_applyCommand = new RelayCommand((param) => ApplyChanges(), (param) => CanApply());
				}

				return _applyCommand;
			}
		}
		#endregion

		//////////////////////	Private Properties	//////////////////////////////////////////////

		#region Private Properties
		private RelayCommand _addShortCommand;
		private RelayCommand _addIntCommand;
		private RelayCommand _addFloatCommand;
		private RelayCommand _addDoubleCommand;
		private RelayCommand _addCharCommand;
		private RelayCommand _addStringCommand;
		private RelayCommand _addShortsCommand;
		private RelayCommand _addIntsCommand;
		private RelayCommand _addFloatsCommand;
		private RelayCommand _addDoublesCommand;
		private RelayCommand _addCharsCommand;
		private RelayCommand _addStringsCommand;
		private RelayCommand _editCommand;
		private RelayCommand _deleteCommand;
		private RelayCommand _applyCommand;

		private readonly TALLANEXTreeNode _node;
		private readonly INameHelper _instanceNameHelper;
		private readonly ObservableCollection<NodeAttribute> _attributes;
		/// <summary>
		/// Holds removed attributes that already existed on the node, so ApplyChanges can remove
		/// them from it.
		/// </summary>
		private List<NodeAttribute> _deletedAttributes = new List<NodeAttribute>();
		private NodeAttribute _selectedAttribute;

		/// <summary>
		/// _localTrans is the edited transform; _globalTrans is the preview derived from it.
		/// </summary>
		private double[] _localTrans;
		private double[] _globalTrans;
		#endregion

		//////////////////////	Private Methods		//////////////////////////////////////////////

		#region Private Methods
		private void RefreshGlobalTransform()
		{
			// The node combines the edited local values with its ancestry to produce the preview.
			_globalTrans = _node.GetGlobalTransform(_localTrans);
			OnPropertyChanged("GlobalTransform");
		}

		private bool HasModifiedAttributes()
		{
			// A deletion counts as a change even when no remaining attribute is modified.
			if (_deletedAttributes.Count > 0)
			{
				return true;
			}

			foreach (NodeAttribute attr in _attributes)
			{
				if (attr.IsModified)
				{
					return true;
				}
			}

			return false;
		}

		private bool HasValidAttributes()
		{
			foreach (NodeAttribute attr in _attributes)
			{
				// Any non-empty error on any attribute blocks Apply.
				if (attr.Error != string.Empty)
				{
					return false;
				}
			}

			return true;
		}

		private void AddAttribute(AttributeType type)
		{
			// A new attribute goes to the end of the list without re-sorting and is selected at
			// once.
			NodeAttribute attr = new NodeAttribute(type);
			_attributes.Add(attr);

			this.SelectedAttribute = attr;
		}

		private void DeleteAttribute()
		{
			// The index is taken before removal. The next item then slides into it; if the last
			// item was removed, the previous one is selected. If the list becomes empty, the
			// selection is cleared.
			int index = _attributes.IndexOf(this.SelectedAttribute);

			// Only attributes backed by an existing node attribute are queued for removal. Newly
			// added ones are simply dropped. For example, removing index 2 from three items leaves
			// two, so index 1 is selected.
			if (this.SelectedAttribute.BaseAttribute != null)
			{
				_deletedAttributes.Add(this.SelectedAttribute);
			}

			_attributes.Remove(this.SelectedAttribute);

			if (index < _attributes.Count)
			{
				this.SelectedAttribute = _attributes[index];
			}
			else if (index > 0)
			{
				this.SelectedAttribute = _attributes[index - 1];
			}
			else
			{
				this.SelectedAttribute = null;
			}
		}

		private void EditAttribute(NodeAttribute attr)
		{
			// The array editor works on copies of the values. They are written back only if the
			// dialog returns true, and only the first character of the returned delimiter is kept.
			AttributeArrayViewModel vm = new AttributeArrayViewModel(attr.Name, attr.DataType, attr.Delimiter, attr.Value, attr.IsValueReadOnly);

			if(ServiceLocator.Dialog.ShowDialog(this, vm) == true)
			{
				attr.Name = vm.Name;
				attr.Value = vm.GetValues();
				attr.Delimiter = vm.Delimiter[0];
			}
		}

		private bool CanApply()
		{
			if(this.CanEdit)
			{
				// Three conditions must all hold. First, the transform, the name or the attributes
				// changed. Second, the name is unchanged, or it is non-blank and unique. Third,
				// there are no attribute changes, or every attribute is valid.
				if ((!_localTrans.IsEquivalent(_node.Transform) || _node.InstanceName != this.InstanceName || HasModifiedAttributes()) &&
					(_node.InstanceName == this.InstanceName || (!(string.IsNullOrWhiteSpace(this.InstanceName)) && _instanceNameHelper.IsNameUnique(this.InstanceName))) &&
					(!(HasModifiedAttributes()) || HasValidAttributes()))
				{
					return true;
				}
			}

			return false;
		}

		private void ApplyChanges()
		{
			if(_node.InstanceName != this.InstanceName)
			{
				// The new name is registered with the helper, then the old one is released, and
				// only then is the node renamed.
				_instanceNameHelper.AddName(this.InstanceName, true);
				_instanceNameHelper.RemoveReference(_node.InstanceName);
				_node.InstanceName = this.InstanceName;
			}

			_node.Transform = _localTrans;

			if(this.HasModifiedAttributes())
			{
				foreach(NodeAttribute attr in _attributes)
				{
					// Only modified instance attributes are written. The existing base attribute
					// is removed first, so the edit replaces it instead of adding a second copy.
					// The type is stored as the enum's integer in text and the delimiter as a
					// one-character string.
					if(attr.IsModified && attr.IsInstance)
					{
						if(attr.BaseAttribute != null)
						{
							_node.RemoveAttribute(attr.BaseAttribute);
						}

						_node.AddAttribute(new PSOAttribute(((int)attr.DataType).ToString(), attr.Name, attr.Value, null, null, attr.Delimiter.ToString()));
					}
				}

				// Deleted attributes are removed after the replacements.
				foreach(NodeAttribute attr in _deletedAttributes)
				{
					_node.RemoveAttribute(attr.BaseAttribute);
				}

				// The node is flagged as modified only on this path; a rename or transform change
				// alone does not set the flag here.
				_node.IsModified = true;
			}

			// The dialog closes with a true result only after every change has been written to the
			// node.
			ServiceLocator.Dialog.SetDialogResult(this, true);
		}
		#endregion
	}
}
