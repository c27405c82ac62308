/*
 * Backs the CADverter tile: it exposes the translator groups to show, either the favourite groups
 * or the direct groups, and turns files dropped on a group, or menu choices, into translation
 * runs. Drag events check each dropped file against the group under the pointer and set that
 * group's IsDropValid flag for the view. A drop then picks one translator per file. Every
 * translation, from a drop or from a menu built in ConfigureMenuItems, passes through
 * ProcessTranslation, which can ask for confirmation and show the batch notice. Batch mode and the
 * confirm setting live in PropertyData, and the batch notice flag lives in UIPropertyData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.FileBrowser.Model;
using UnifiedGUI.Model;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    internal class CADverterTileViewModel : PropertyNotifyBase
    {
        private readonly IActivities _activities;
        private readonly ITranslators _translators;
        private readonly IFavouriteGroupsManager _favouritesManager;

        private RelayCommand _configManagerCommand;
        private RelayCommand _optionsCommand;

        public CADverterTileViewModel(IActivities activities,
                                      ITranslators translators,
                                      IFavouriteGroupsManager favouriteTranslators)
        {
            _activities = activities;
            _translators = translators;
            _favouritesManager = favouriteTranslators;

            // A change of favourite state always refreshes the group list, while a change to the
            // favourite groups matters only when those are on display, hence the
            // IsShowingFavourites check below.
            _favouritesManager.OnFavouriteStateChange += () =>
                                                         {
                                                         	OnPropertyChanged("DirectCADverterGroups");
                                                         };
            _favouritesManager.OnFavouriteGroupChange += () =>
                                                         {
                                                         	if (IsShowingFavourites)
                                                         	{
                                                         		OnPropertyChanged("DirectCADverterGroups");
                                                         	}
                                                         };
        }

        //this allows the Toggle button to show/hide the batch panel
        public bool IsBatchMode
        {
            get
            {
                return PropertyData.IsBatchMode;

            }
            set
            {
                PropertyData.IsBatchMode = value;
                // Turning batch mode on brings up the batch panel; turning it off only stores the
                // flag and does nothing to a panel that is already open.
                if (value)
                {
                    ServiceLocator.ViewPanel.ShowView("Translator Batch", true);
                }

                OnPropertyChanged("IsBatchMode");
            }
        }

        public ICollection<DirectCADverterGroup> DirectCADverterGroups
        {
            get
            {
                // In favourites mode each read returns a new List copied from FavouriteGroups;
                // otherwise the manager's DirectGroups collection is handed out as it is.
                return _favouritesManager.IsShowingFavourites ? 
                    new List<DirectCADverterGroup>(_favouritesManager.FavouriteGroups) : 
                    _favouritesManager.DirectGroups;
            }
        }

        public bool IsShowingFavourites
        {
            get
            {
                return _favouritesManager.IsShowingFavourites;
            }
            set
            {
                // Raises no change notification itself, so DirectCADverterGroups is re-read only
                // when one of the manager events handled in the constructor fires.
                _favouritesManager.IsShowingFavourites = value;
            }
        }

        public RelayCommand ConfigCommand
        {
            get
            {
                // Commands are created on first read and cached, so every binding gets the same
                // instance.
                return _configManagerCommand ?? (
                    _configManagerCommand = new RelayCommand(param =>
                    {
                        ServiceLocator.ViewPanel.ShowView("Configuration Manager", true);
                    }));
            }
        }

        public RelayCommand OptionsCommand
        {
            get {
                return _optionsCommand ?? (
                    _optionsCommand = new RelayCommand(param => ShowOptions()));
            }
        }

        /// <summary>
        /// Called while files are dragged over a group. A drop is valid only if every dropped file
        /// has at least one CAD family that the group has a translator for, and checking stops at
        /// the first file that fails. For example, with files a and b, where a matches and b has no
        /// match, isValid ends false. An empty file list leaves it true, and a data context that is
        /// not a group leaves the effects untouched.
        /// </summary>
        public void FileDragEvent(object dataContext, DragEventArgs e)
        {
            try
            {
                //Need to validate that the translator can accept this file
                var isValid = true;
                if (dataContext is ICADverterGroup)
                {
                    var group = dataContext as ICADverterGroup;

                    var data = e.Data.GetData(DataFormats.FileDrop);
                    if (data is string[])
                    {
                        foreach (var file in data as string[])
                        {
                            isValid = false;
                            foreach (var cadName in CADverterService.GetFileCADFamily(file))
                            {
                                if (group.HasCADverter(cadName))
                                {
                                    isValid = true;
                                    break;
                                }
                            }

                            if (!isValid)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        isValid = false;
                    }

                    // The flag lets the view mark the group as a valid or invalid target until
                    // DragLeave or the drop clears it.
                    group.IsDropValid = isValid;
                }

                //Set Effects to None so that the drop is handled as an invalid one...
                if (!isValid)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors during validation are only written to the console, and the drag effects
                // stay as they were.
                Console.WriteLine("Exception: " + ex);
                Console.WriteLine(ex.StackTrace);
            }
        }

        public void DragLeave(object dataContext)
        {
            if (dataContext is ICADverterGroup)
            {
                var group = dataContext as ICADverterGroup;

                // Clears the highlight when the pointer leaves a group without dropping.
                group.IsDropValid = false;
            }
        }

        //This is for this view only        
        public void FileDropEvent(object dataContext, DragEventArgs e)
        {
            if (dataContext is ICADverterGroup)
            {
                var group = dataContext as ICADverterGroup;

                ICADverter translator;

                var data = e.Data.GetData(DataFormats.FileDrop);
                // Cleared first, before any dialog raised by a translation can appear.
                group.IsDropValid = false;

                if (data is string[])
                {
                    //While batch mode is on we only want to see 1 success dialog for the processing
                    var isShowingBatchMessage = UIPropertyData.IsShowingBatchMessage;
                    try
                    {

                        foreach (var file in data as string[])
                        {
                            try
                            {
                                // Families are tried in the order GetFileCADFamily returns them,
                                // and the first one with a translator in the group wins, so each
                                // file is translated at most once. A file with no match is skipped
                                // without notice.
                                foreach (var cadName in CADverterService.GetFileCADFamily(file))
                                {
                                    translator = group.GetCADverter(cadName);
                                    if (translator != null)
                                    {                                        
                                        ProcessTranslation(new CADverterTranslationModel(_activities, null, translator, file));

                                        //all done with the loop 
                                        if (!isShowingBatchMessage)
                                        {
                                            break;
                                        }
                                        
                                        // When the notice was on at entry, it is switched off
                                        // after the first translated file, so ProcessTranslation
                                        // can show it only for that file. With three batch files,
                                        // the notice appears once, after the first.
                                        UIPropertyData.IsShowingBatchMessage = false;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error on one file is logged, and the loop goes on to the next
                                // file.
                                ServiceLocator.Log.Exception("Failed to process translation", ex);
                            }
                        }
                    }
                    finally //put back the dialog mode where it was
                    {
                        // Only a flag that was true on entry is put back; one that was already
                        // false stays false.
                        if (isShowingBatchMessage)
                        {
                            UIPropertyData.IsShowingBatchMessage = true;
                        }
                    }
                }
                else
                {
                    // Non-file data gets a message for the user, and the formats that were offered
                    // are logged.
                    ServiceLocator.Dialog.ShowMessage(this, "Invalid Data", "The items dropped are of an unknown type");

                    ServiceLocator.Log.Debug("Unsupported File Drop: " + string.Join(",", e.Data.GetFormats()));
                }
            }

        }

        /// <summary>
        /// Builds one external menu per direct group, not per favourite group. Their translations
        /// are routed back through ProcessTranslation, so the confirm dialog and the batch notice
        /// behave as they do for drops.
        /// </summary>
        public void ConfigureMenuItems(IMenuItemContainer menuContainer)
        {

            Action<CADverterTranslationModel> onTranslation = (m) => ProcessTranslation(m);

            foreach (var translator in _favouritesManager.DirectGroups)
            {
                menuContainer.AddMenu(new ExternalMenuClass(_activities, _translators, onTranslation, translator));
            }
        }

        #region Helper methods

        private void ShowOptions()
        {
            var optionsViewModel = new CADverterOptionsViewModel();
            
            ServiceLocator.Dialog.ShowDialog(this, optionsViewModel);
        }

        /// <summary>
        /// Common end point for drops and menu translations. When confirmation is on, only a dialog
        /// result equal to false cancels. Otherwise the translation runs, and a batch-mode
        /// translation shows the notice while UIPropertyData.IsShowingBatchMessage is still set.
        /// </summary>
        private void ProcessTranslation(CADverterTranslationModel translation)
        {
            //show the user confirmation dialog
            if (PropertyData.ShowConfirm)
            {
                var confirmModel = new ConfirmTranslationViewModel(translation);

                if (ServiceLocator.Dialog.ShowDialog(this, confirmModel) == false)
                {
                    return; //user choose to not proceed...
                }
            }

            translation.RunTranslation();

            if (translation.IsBatchMode && UIPropertyData.IsShowingBatchMessage)
            {
                ServiceLocator.Dialog.ShowMessage(this, "Batch Mode Notification",
                    "All translations have been added to the batch file.");
            }
        }
        #endregion


    }
}
