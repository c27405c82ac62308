/*
 * Backs a multi-select list dialog. The constructor turns each choice string into an item,
 * pre-selected when the same string appears in the selected array. The on, off and invert commands
 * set, clear or flip every item, OK closes the dialog with a true result, and GetChoices reads
 * back the names still selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class OptionMenuViewModel : PropertyNotifyBase
    {
        private readonly string _title;
        private RelayCommand _onCommand;
        private RelayCommand _offCommand;
        private RelayCommand _invertCommand;
        private RelayCommand _okCommand;
        /// <summary>
        /// Holds one item per entry of choices, in the order given, and duplicate choices become
        /// separate items.
        /// </summary>
        private readonly ObservableCollection<OptionMenuItem> _menuItems = new ObservableCollection<OptionMenuItem>();

        public OptionMenuViewModel(string title, string[] choices, string[] selected)
        {
            this._title = title;
            foreach (string choice in choices)
            {
                // Array.IndexOf uses default string equality, so matching is exact and
                // case-sensitive. A null selected array throws, and entries of selected that are
                // not among the choices are ignored.
                this._menuItems.Add(new OptionMenuItem(choice, Array.IndexOf(selected, choice) != -1));
            }
        }

        public ObservableCollection<OptionMenuItem> MenuChoices
        {
            get
            {
                return this._menuItems;
            }
        }

        public String Title
        {
            get
            {
                return this._title;
            }
        }

        public ICommand OnCommand
        {
            get
            {
                if (this._onCommand == null)
                {
                    this._onCommand = new RelayCommand(
                        param => this.OnOn());
                }

                return this._onCommand;
            }
        }

        public ICommand OffCommand
        {
            get
            {
                if (this._offCommand == null)
                {
                    this._offCommand = new RelayCommand(
                        param => this.OnOff());
                }

                return this._offCommand;
            }
        }

        public ICommand InvertCommand
        {
            get
            {
                if (this._invertCommand == null)
                {
                    this._invertCommand = new RelayCommand(
                        param => this.OnInvert());
                }

                return this._invertCommand;
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return this._okCommand ?? (this._okCommand = new RelayCommand(
                    param => this.OnOK()));
            }
        }


        /// <summary>
        /// Returns the selected names in menu order, or an empty array when none are selected. The
        /// result reflects the items' current state whether or not OK was run.
        /// </summary>
        public String[] GetChoices()
        {
            List<string> list = new List<string>();
            foreach (OptionMenuItem item in this._menuItems)
            {
                if (item.IsSelected)
                {
                    list.Add(item.Name);
                }
            }
            return list.ToArray();
        }

        private void OnOn()
        {
            foreach (OptionMenuItem item in this._menuItems)
            {
                item.IsSelected = true;
            }
        }

        private void OnOff()
        {
            foreach (OptionMenuItem item in this._menuItems)
            {
                item.IsSelected = false;
            }
        }

        private void OnInvert()
        {
            foreach (OptionMenuItem item in this._menuItems)
            {
                // Each item is flipped on its own, so the selected and unselected sets swap
                // places.
                item.IsSelected = !item.IsSelected;
            }
        }

        private void OnOK()
        {
            ServiceLocator.Dialog.SetDialogResult(this, true);
        }
    }
}
