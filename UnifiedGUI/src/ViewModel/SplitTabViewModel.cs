/*
 * Presents a tab split into regions (N, S, E, W and four corners). Each property here only
 * forwards to a SplitTabModel that holds the panels, the selected names, the orientation and the
 * splitter lengths. The model's PropertyChanged events are re-raised so bindings follow. Commands
 * for layouts, orientation, moving and shifting panels and saving a layout are created lazily and
 * call matching model methods, with CanExecute checks that read the current view state. The
 * constructor also registers ten of these commands with application-wide SharedCommands and
 * answers the view-panel service's requests to show or find a panel by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UnifiedGUI.Framework;
using UnifiedGUI.Model;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel.Shared;

namespace UnifiedGUI.ViewModel
{
    internal class SplitTabViewModel : PropertyNotifyBase
    {
        private readonly SplitTabModel _model;

        /// <summary>
        /// Each command field starts null and is filled on the first read of its property. After
        /// that, the property returns the same instance, including the one registered with
        /// SharedCommands in the constructor.
        /// </summary>
        private RelayCommand _singleViewCommand;
        private RelayCommand _layoutEWCommand;
        private RelayCommand _layoutNSCommand;
        private RelayCommand _layoutVCommand;
        private RelayCommand _layoutHCommand;
        private RelayCommand _LayoutCommand;
        private RelayCommand _saveLayoutCommand;

        private RelayCommand _showPanelCommand;

        private RelayCommand _horizontalCommand;
        private RelayCommand _verticalCommand;
        private RelayCommand _shiftLeftCommand;
        private RelayCommand _shiftRightCommand;
        private RelayCommand _moveNCommand;
        private RelayCommand _moveSCommand;
        private RelayCommand _moveECommand;
        private RelayCommand _moveWCommand;
        private RelayCommand _moveNWCommand;
        private RelayCommand _moveNECommand;
        private RelayCommand _moveSWCommand;
        private RelayCommand _moveSECommand;

        /// <summary>
        /// Each pair gives a panel and the SplitTabLayout.CornerPosition assigned to it; the model
        /// builds its region collections from these pairs.
        /// </summary>
        public SplitTabViewModel(KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition>[] panels)
        {
            // Set the model
            _model = new SplitTabModel(panels);
            // The model is assigned before any command property is read below, because the
            // CanExecute lambdas read the view state through _model.
            _model.PropertyChanged += ModelPropertyChanged;

            // Register for sharable commands
            SharedCommands.SingleLayoutCommand.RegisterCommand(SingleViewCommand);
            // Reading each property here creates its command, so these ten commands exist from
            // construction on rather than from their first binding.
            SharedCommands.EWLayoutCommand.RegisterCommand(EWLayoutCommand);
            SharedCommands.NSLayoutCommand.RegisterCommand(NSLayoutCommand);
            SharedCommands.VerticalLayoutCommand.RegisterCommand(VerticalLayoutCommand);
            SharedCommands.HorizontalLayoutCommand.RegisterCommand(HorizontalLayoutCommand);
            SharedCommands.SaveLayoutCommand.RegisterCommand(SaveLayoutCommand);
            SharedCommands.HorizontalCommand.RegisterCommand(HorizontalCommand);
            SharedCommands.VerticalCommand.RegisterCommand(VerticalCommand);
            SharedCommands.LayoutCommand.RegisterCommand(LayoutCommand);
            SharedCommands.ShowPanelCommand.RegisterCommand(ShowPanelCommand);

            // Register for services
            ServiceLocator.ViewPanel.ShowViewEvent += (name, makeVisible, args) => { return _model.ActivatePanel(name, makeVisible, args); };
            // Like the ShowViewEvent handler above, this lambda forwards a panel name to the
            // model. Code that holds only the view-panel service can then query this tab without a
            // reference to it.
            ServiceLocator.ViewPanel.HasViewEvent += (name) => { return _model.HasPanel(name); };
        }

        /// <summary>
        /// These are the model's own collections, so additions and removals the model makes show in
        /// the view without extra notification from this class.
        /// </summary>
        public ObservableCollection<ISplitPanel> AllPanels { get { return _model.AllPanels; } }
        public ObservableCollection<ISplitPanel> NPanels { get { return _model.NPanels; } }
        public ObservableCollection<ISplitPanel> SPanels { get { return _model.SPanels; } }
        public ObservableCollection<ISplitPanel> EPanels { get { return _model.EPanels; } }
        public ObservableCollection<ISplitPanel> WPanels { get { return _model.WPanels; } }
        public ObservableCollection<ISplitPanel> NEPanels { get { return _model.NEPanels; } }
        public ObservableCollection<ISplitPanel> NWPanels { get { return _model.NWPanels; } }
        public ObservableCollection<ISplitPanel> SEPanels { get { return _model.SEPanels; } }
        public ObservableCollection<ISplitPanel> SWPanels { get { return _model.SWPanels; } }

        /// <summary>
        /// Writes go straight to the model, and the view is told through the forwarded event.
        /// HorizontalCommand and VerticalCommand read this value in their checks.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return _model.Orientation;
            }
            set
            {
                _model.Orientation = value;
            }
        }
        /// <summary>
        /// Several CanExecute checks below read this value, so switching between single and split
        /// view changes which commands are enabled.
        /// </summary>
        public bool IsSingleView
        {
            get
            {
                return _model.IsSingleView;
            }
            set
            {
                _model.IsSingleView = value;
            }
        }
        /// <summary>
        /// IsFirstSplit and IsLastSplit are plain two-way pass-throughs; no other member of this
        /// class reads them.
        /// </summary>
        public bool IsFirstSplit
        {
            get
            {
                return _model.IsFirstSplit;
            }
            set
            {
                _model.IsFirstSplit = value;
            }
        }
        public bool IsLastSplit
        {
            get
            {
                return _model.IsLastSplit;
            }
            set
            {
                _model.IsLastSplit = value;
            }
        }
        /// <summary>
        /// The Selected properties hold one string for single view and one for each region; only
        /// the model stores them.
        /// </summary>
        public string SelectedSingle
        {
            get
            {
                return _model.SelectedSingle;
            }
            set
            {
                _model.SelectedSingle = value;
            }
        }
        public string SelectedN
        {
            get
            {
                return _model.SelectedN;
            }
            set
            {
                _model.SelectedN = value;
            }
        }
        public string SelectedS
        {
            get
            {
                return _model.SelectedS;
            }
            set
            {
                _model.SelectedS = value;
            }
        }
        public string SelectedE
        {
            get
            {
                return _model.SelectedE;
            }
            set
            {
                _model.SelectedE = value;
            }
        }
        public string SelectedW
        {
            get
            {
                return _model.SelectedW;
            }
            set
            {
                _model.SelectedW = value;
            }
        }
        public string SelectedNE
        {
            get
            {
                return _model.SelectedNE;
            }
            set
            {
                _model.SelectedNE = value;
            }
        }
        public string SelectedSE
        {
            get
            {
                return _model.SelectedSE;
            }
            set
            {
                _model.SelectedSE = value;
            }
        }
        public string SelectedNW
        {
            get
            {
                return _model.SelectedNW;
            }
            set
            {
                _model.SelectedNW = value;
            }
        }
        public string SelectedSW
        {
            get
            {
                return _model.SelectedSW;
            }
            set
            {
                _model.SelectedSW = value;
            }
        }

        /// <summary>
        /// Split, First and Last lengths exist for each of the four sides. This class keeps no
        /// copy, so a binding that writes a length updates the model at once.
        /// </summary>
        public GridLength NSplitLength
        {
            get
            {
                return _model.NSplitLength;
            }
            set
            {
                _model.NSplitLength = value;
            }
        }
        public GridLength SSplitLength
        {
            get
            {
                return _model.SSplitLength;
            }
            set
            {
                _model.SSplitLength = value;
            }
        }
        public GridLength WSplitLength
        {
            get
            {
                return _model.WSplitLength;
            }
            set
            {
                _model.WSplitLength = value;
            }
        }
        public GridLength ESplitLength
        {
            get
            {
                return _model.ESplitLength;
            }
            set
            {
                _model.ESplitLength = value;
            }
        }
        /// <summary>
        /// The First lengths are forwarded the same way as the Split lengths above.
        /// </summary>
        public GridLength NFirstLength
        {
            get
            {
                return _model.NFirstLength;
            }
            set
            {
                _model.NFirstLength = value;
            }
        }
        public GridLength SFirstLength
        {
            get
            {
                return _model.SFirstLength;
            }
            set
            {
                _model.SFirstLength = value;
            }
        }
        public GridLength WFirstLength
        {
            get
            {
                return _model.WFirstLength;
            }
            set
            {
                _model.WFirstLength = value;
            }
        }
        public GridLength EFirstLength
        {
            get
            {
                return _model.EFirstLength;
            }
            set
            {
                _model.EFirstLength = value;
            }
        }
        /// <summary>
        /// The Last lengths are forwarded the same way; the model decides how the three lengths of
        /// one side relate.
        /// </summary>
        public GridLength NLastLength
        {
            get
            {
                return _model.NLastLength;
            }
            set
            {
                _model.NLastLength = value;
            }
        }
        public GridLength SLastLength
        {
            get
            {
                return _model.SLastLength;
            }
            set
            {
                _model.SLastLength = value;
            }
        }
        public GridLength WLastLength
        {
            get
            {
                return _model.WLastLength;
            }
            set
            {
                _model.WLastLength = value;
            }
        }
        public GridLength ELastLength
        {
            get
            {
                return _model.ELastLength;
            }
            set
            {
                _model.ELastLength = value;
            }
        }

        public ICommand SingleViewCommand
        {
            get
            {
                if (_singleViewCommand == null)
                {
                    _singleViewCommand = new RelayCommand(param =>
                      {
                          _model.OnSingleView();
                      },
                      param =>
                      {
                          // Disabled while already in single view, so this command cannot be run
                          // again in that state.
                          return !IsSingleView;
                      }
                    );
                }
                return _singleViewCommand;
            }
        }
        /// <summary>
        /// No CanExecute check is passed, unlike SingleViewCommand, so choosing the current layout
        /// again still calls the model.
        /// </summary>
        public ICommand EWLayoutCommand
        {
            get
            {
                if (_layoutEWCommand == null)
                {
                    _layoutEWCommand = new RelayCommand(param =>
                      {
                          _model.OnEWLayout();
                      }
                    );
                }
                return _layoutEWCommand;
            }
        }
        public ICommand NSLayoutCommand
        {
            get
            {
                if (_layoutNSCommand == null)
                {
                    _layoutNSCommand = new RelayCommand(param =>
                      {
                          _model.OnNSLayout();
                      }
                    );
                }
                return _layoutNSCommand;
            }
        }
        /// <summary>
        /// Distinct from VerticalCommand further down. This one calls the model's OnVLayout and has
        /// no enablement check, while VerticalCommand calls OnVertical and depends on the current
        /// orientation.
        /// </summary>
        public ICommand VerticalLayoutCommand
        {
            get
            {
                if (_layoutVCommand == null)
                {
                    _layoutVCommand = new RelayCommand(param =>
                      {
                          _model.OnVLayout();
                      }
                    );
                }
                return _layoutVCommand;
            }
        }
        public ICommand HorizontalLayoutCommand
        {
            get
            {
                if (_layoutHCommand == null)
                {
                    _layoutHCommand = new RelayCommand(param =>
                      {
                          _model.OnHLayout();
                      }
                    );
                }
                return _layoutHCommand;
            }
        }
        public ICommand LayoutCommand
        {
            get
            {
                if (_LayoutCommand == null)
                {
                    _LayoutCommand = new RelayCommand(param =>
                      {
                          // Passes the command parameter through untouched; the model interprets
                          // whatever value the view supplies.
                          _model.OnLayout(param);
                      }
                    );
                }
                return _LayoutCommand;
            }
        }
        public ICommand ShowPanelCommand
        {
            get
            {
                if (_showPanelCommand == null)
                {
                    _showPanelCommand = new RelayCommand(param =>
                    {
                        // The parameter must be a Tuple<string, bool> of a panel name and a flag.
                        // With null or any other type the as cast yields null, and the next line
                        // throws a NullReferenceException.
                        Tuple<string, bool> parameters = param as Tuple<string, bool>;
                        // The third argument is always true for calls that come through this
                        // command.
                        _model.ShowPanel(parameters.Item1, parameters.Item2, true);
                    });
                }
                return _showPanelCommand;
            }
        }
        /// <summary>
        /// Opens the layout-name dialog through OnSaveLayout. No CanExecute check is supplied, so
        /// saving is offered in single view as well.
        /// </summary>
        public ICommand SaveLayoutCommand
        {
            get
            {
                if (_saveLayoutCommand == null)
                {
                    _saveLayoutCommand = new RelayCommand(param =>
                    {
                        OnSaveLayout();
                    }
                    );
                }
                return _saveLayoutCommand;
            }
        }

        public ICommand HorizontalCommand
        {
            get
            {
                if (_horizontalCommand == null)
                {
                    _horizontalCommand = new RelayCommand(param =>
                      {
                          _model.OnHorizontal();
                      },
                      param =>
                      {
                          // Example: when split with Orientation Vertical this returns true. In
                          // Horizontal orientation or in single view it returns false.
                          // VerticalCommand below tests the opposite orientation.
                          return !IsSingleView && Orientation.Equals(Orientation.Vertical);
                      }
                    );
                }
                return _horizontalCommand;
            }
        }
        public ICommand VerticalCommand
        {
            get
            {
                if (_verticalCommand == null)
                {
                    _verticalCommand = new RelayCommand(param =>
                     {
                         _model.OnVertical();
                     },
                     param =>
                     {
                         // Mirrors the check in HorizontalCommand, so at most one of the two
                         // commands is enabled at a time.
                         return !IsSingleView && Orientation.Equals(Orientation.Horizontal);
                     }
                    );
                }
                return _verticalCommand;
            }
        }
        public ICommand ShiftLeftCommand
        {
            get
            {
                if (_shiftLeftCommand == null)
                {
                    _shiftLeftCommand = new RelayCommand(param =>
                      {
                          // Both the action and its enablement go to the model with the same
                          // parameter, so the model alone decides which panels can shift left.
                          _model.OnShiftLeft(param);
                      },
                      param =>
                      {
                          return _model.CanShiftLeft(param);
                      }
                    );
                }
                return _shiftLeftCommand;
            }
        }
        public ICommand ShiftRightCommand
        {
            get
            {
                if (_shiftRightCommand == null)
                {
                    _shiftRightCommand = new RelayCommand(param =>
                      {
                          // Same arrangement as ShiftLeftCommand: the model both performs the
                          // shift right and decides whether it is possible for this parameter.
                          _model.OnShiftRight(param);
                      },
                      param =>
                      {
                          return _model.CanShiftRight(param);
                      }
                    );
                }
                return _shiftRightCommand;
            }
        }
        public ICommand MoveNCommand
        {
            get
            {
                if (_moveNCommand == null)
                {
                    _moveNCommand = new RelayCommand(param =>
                      {
                          _model.OnMoveN(param);
                      },
                      param =>
                      {
                          // Enabled unless the model's IsPanel test finds the panel in NPanels,
                          // the target region. The side moves N, S, W and E do not check single
                          // view, while the four corner moves below do.
                          return !_model.IsPanel(param, NPanels);
                      }
                    );
                }
                return _moveNCommand;
            }
        }
        public ICommand MoveSCommand
        {
            get
            {
                if (_moveSCommand == null)
                {
                    _moveSCommand = new RelayCommand(param =>
                      {
                          _model.OnMoveS(param);
                      },
                      param =>
                      {
                          // Same rule for the south region: the model's IsPanel test against
                          // SPanels decides.
                          return !_model.IsPanel(param, SPanels);
                      }
                    );
                }
                return _moveSCommand;
            }
        }
        public ICommand MoveWCommand
        {
            get
            {
                if (_moveWCommand == null)
                {
                    _moveWCommand = new RelayCommand(param =>
                      {
                          _model.OnMoveW(param);
                      },
                      param =>
                      {
                          // Same rule for the west region, tested against WPanels.
                          return !_model.IsPanel(param, WPanels);
                      }
                    );
                }
                return _moveWCommand;
            }
        }
        public ICommand MoveECommand
        {
            get
            {
                if (_moveECommand == null)
                {
                    _moveECommand = new RelayCommand(param =>
                      {
                          _model.OnMoveE(param);
                      },
                      param =>
                      {
                          // Same rule for the east region, tested against EPanels.
                          return !_model.IsPanel(param, EPanels);
                      }
                    );
                }
                return _moveECommand;
            }
        }
        public ICommand MoveNWCommand
        {
            get
            {
                if (_moveNWCommand == null)
                {
                    _moveNWCommand = new RelayCommand(param =>
                      {
                          _model.OnMoveNW(param);
                      },
                      param =>
                      {
                          // Reads the model directly, while the other corner checks use the
                          // IsSingleView property; both give the same value because the property
                          // only forwards.
                          return !_model.IsSingleView && !_model.IsPanel(param, NWPanels);
                      }
                    );
                }
                return _moveNWCommand;
            }
        }
        public ICommand MoveNECommand
        {
            get
            {
                if (_moveNECommand == null)
                {
                    _moveNECommand = new RelayCommand(param =>
                      {
                          _model.OnMoveNE(param);
                      },
                      param =>
                      {
                          // Corner moves are disabled in single view, and also when the model's
                          // IsPanel test places the panel in the target corner collection.
                          return !IsSingleView && !_model.IsPanel(param, NEPanels);
                      }
                    );
                }
                return _moveNECommand;
            }
        }
        public ICommand MoveSWCommand
        {
            get
            {
                if (_moveSWCommand == null)
                {
                    _moveSWCommand = new RelayCommand(param =>
                      {
                          _model.OnMoveSW(param);
                      },
                      param =>
                      {
                          return !IsSingleView && !_model.IsPanel(param, SWPanels);
                      }
                    );
                }
                return _moveSWCommand;
            }
        }
        public ICommand MoveSECommand
        {
            get
            {
                if (_moveSECommand == null)
                {
                    _moveSECommand = new RelayCommand(param =>
                      {
                          _model.OnMoveSE(param);
                      },
                      param =>
                      {
                          return !IsSingleView && !_model.IsPanel(param, SEPanels);
                      }
                    );
                }
                return _moveSECommand;
            }
        }

        private void OnSaveLayout()
        {
            // Existing custom layout names are sorted alphabetically and handed to the name
            // dialog. Example: layouts named "B" and "A" arrive as ["A", "B"].
            LayoutNameViewModel vm = new LayoutNameViewModel(
                SharedData.CustomLayouts.OrderBy(layout => layout.Name).Select(layout => layout.Name).ToList());

            if (ServiceLocator.Dialog.ShowDialog(this, vm) == true)
            {
                // Saves only when the dialog returns true, using the Name the dialog's view model
                // holds afterwards; any other result leaves the layouts unchanged.
                _model.SaveLayout(vm.Name);
            }
        }
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the model's event with the same arguments. The model's property names must
            // therefore match the names declared here for bindings to refresh.
            OnPropertyChanged(e);
        }
    }
}
