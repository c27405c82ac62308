/*
 * Models a grid of numbered layers, 16 per row, built from a range "min,max" and a mask text, and
 * writes the edited grid back as mask text. The constructor sets every cell to a baseline of ON or
 * OFF, then toggles each number listed after the semicolon. GetLayers picks whichever baseline
 * covers the majority and lists the exceptions. Commands set, clear or invert all cells,
 * SelectedCellChanged flips one cell, and Apply closes the dialog with a true result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class MaskLayersViewModel : PropertyNotifyBase
    {
        public class LayerRow
        {
            /// <summary>
            /// The row is fixed at 16 columns, and the constructor reads data[0] through data[15],
            /// so a shorter array throws.
            /// </summary>
            private LayerItem[] _layers = new LayerItem[16];

            public LayerRow(int[] data, bool isOn)
            {
                for (int i = 0; i < 16; i++)
                {
                    _layers[i] = new LayerItem(data[i], isOn);
                }
            }

            public LayerItem[] Layers
            {
                get
                {
                    return _layers;
                }
            }
        }

        private RelayCommand _offCommand;
        private RelayCommand _onCommand;
        private RelayCommand _invertCommand;
        private RelayCommand _applyCommand;
        private ObservableCollection<LayerRow> _layers = new ObservableCollection<LayerRow>();

        public MaskLayersViewModel(string range, string value)
        {
            // A null, blank or "ON ALL LAY..." value gives an all-on baseline, and anything else
            // starts all off.
            bool isOnAll = String.IsNullOrWhiteSpace(value) || value.StartsWith("ON ALL LAY");
            string[] minMax = range.Split(',');

            int position;
            int start = int.Parse(minMax[0]);
            // Rows are filled 16 numbers at a time until the counter passes max, so the last row
            // can run past it: range "0,20" gives rows 0–15 and 16–31.
            while (start <= int.Parse(minMax[1]))
            {
                int[] data = new int[16];
                for (int i = 0; i < 16; i++)
                {
                    data[i] = start++;
                }
                _layers.Add(new LayerRow(data, isOnAll));
            }
            // Only text after a semicolon is read. In "OFF ALL LAYS; ON LAY 3,5", the text after
            // the space that follows LAY is "3,5", and each of those numbers flips its cell away
            // from the baseline.
            position = value == null ? -1 : value.IndexOf(';');
            if (position > 0)
            {
                position = value.IndexOf("LAY", position);
                if (position > 0)
                {
                    position = value.IndexOf(" ", position);
                    if (position > 0 && position + 1 < value.Length)
                    {
                        string[] values = value.Substring(position + 1).Trim().Split(',');
                        int index;
                        foreach (string addr in values)
                        {
                            // Numbers are offsets from min: with min 1, layer 18 gives index 17,
                            // which is row 1, column 1. A number outside the built rows throws.
                            index = int.Parse(addr.Trim()) - int.Parse(minMax[0]);
                            _layers[index / 16].Layers[index % 16].Toggle();
                        }
                    }
                }
            }
        }

        public ObservableCollection<LayerRow> Layers
        {
            get
            {
                return _layers;
            }
        }

        public ICommand OnCommand
        {
            get
            {
                if (_onCommand == null)
                {
                    _onCommand = new RelayCommand(
                        param => this.AllOn());
                }

                return _onCommand;
            }
        }

        public ICommand OffCommand
        {
            get
            {
                if (_offCommand == null)
                {
                    _offCommand = new RelayCommand(
                        param => this.AllOff());
                }

                return _offCommand;
            }
        }

        public ICommand InvertCommand
        {
            get
            {
                if (_invertCommand == null)
                {
                    _invertCommand = new RelayCommand(
                        param => this.Invert());
                }

                return _invertCommand;
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand = new RelayCommand(
                    param => this.OnApply()));
            }
        }

        public String GetLayers()
        {
            String value = "";
            bool isOn = false;
            int total = 0;
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < _layers.Count(); j++)
                {
                    if (_layers[j].Layers[i].IsOn)
                    {
                        total++;
                    }
                }
            }
            // Strictly more than half on picks the ON baseline, while exactly half, or an empty
            // grid, falls to OFF. With 2 rows (32 cells) and 20 on, the result starts "ON ALL
            // LAYS" and lists the 12 cells that are off.
            if (total > 8 * (_layers.Count()))
            {
                isOn = true;
                value = "ON ALL LAYS";
            }
            else
            {
                value = "OFF ALL LAYS";
            }
            // A grid that is entirely on or entirely off needs no exception list.
            if (total != 0 && total != 16 * (_layers.Count()))
            {
                if (isOn)
                {
                    value += "; OFF LAY ";
                }
                else
                {
                    value += "; ON LAY ";
                }
                // Columns are the outer loop, so exceptions are listed column by column across the
                // rows, not in row order.
                for (int i = 0; i < 16; i++)
                {
                    foreach (LayerRow row in _layers)
                    {
                        if (row.Layers[i].IsOn != isOn)
                        {
                            value += row.Layers[i].ToString() + ",";
                        }
                    }
                }
                value = value.TrimEnd(',');
            }
            return value;
        }

        public void SelectedCellChanged(object row, int column)
        {
            // Objects that are not a LayerRow are ignored, and column must be between 0 and 15.
            if (row is LayerRow)
            {
                (row as LayerRow).Layers[column].Toggle();
            }
        }

        private void AllOn()
        {
            foreach (LayerRow row in _layers)
            {
                foreach (LayerItem item in row.Layers)
                {
                    item.IsOn = true;
                }
            }
        }

        private void AllOff()
        {
            foreach (LayerRow row in _layers)
            {
                foreach (LayerItem item in row.Layers)
                {
                    item.IsOn = false;
                }
            }
        }

        private void Invert()
        {
            foreach (LayerRow row in _layers)
            {
                foreach (LayerItem item in row.Layers)
                {
                    item.Toggle();
                }
            }
        }

        private void OnApply()
        {
            ServiceLocator.Dialog.SetDialogResult(this, true);
        }
    }
}
