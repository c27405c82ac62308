/*
 * Builds the list of translators whose option sets can be configured, either from every known
 * translator or from the user's favourite groups, and tracks which translator and which of its
 * option sets is selected. The selected translator's options are mirrored into an observable list
 * that the view binds to; creating, copying and deleting work on that list and on the translator's
 * own ConfigOptions together. Changing the selected translator first runs SaveChanges, which saves
 * the edited options and rebuilds the previous translator's ConfigOptions before the list is
 * reloaded. GenerateOptions and CopyOptions build new option sets by copying page data whose page
 * names also exist in the target translator's definition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.Model
{
    internal class ConfigManagerModel
    {
        public const string NAME = "Configuration Manager";

        public static string ICON = "define_options_2_16.png";

        private readonly ITranslators _translators;

        /// <summary>
        /// Working copy of the selected translator's options, shown in the view; SaveChanges writes
        /// it back into the translator's ConfigOptions.
        /// </summary>
        private readonly ObservableCollection<UserOptionsModel> _optionDefinitions = new ObservableCollection<UserOptionsModel>();
        private List<ICADverter> _configurableCADverters;

        private ICADverter _selectedCadverter;

        /// <summary>
        /// The option set being edited; it is not cleared when the list is reloaded with no
        /// entries, so it can still point at the previous translator's option.
        /// </summary>
        UserOptionsModel _selectedDefinition;

        public ConfigManagerModel(ITranslators translators)
        {
            _translators = translators;
        }

        public List<ICADverter> ConfigurableCADverters
        {
            get { return _configurableCADverters; }
        }

        public ICADverter SelectedCADverter
        {
            get { return _selectedCadverter; }
            // Switching runs SaveChanges on the old translator before the list is cleared, so
            // edits are stored and not lost; after loading, the first option is selected, and
            // setting the same translator again does nothing.
            set
            {
                if (_selectedCadverter != value)
                {
                    if (SaveChanges())
                    {
                        _selectedCadverter = value;

                        _optionDefinitions.Clear();
                        if (_selectedCadverter != null)
                        {
                            foreach (UserOptionsModel opt in _selectedCadverter.ConfigOptions)
                            {
                                _optionDefinitions.Add(opt);
                            }
                            if (_optionDefinitions.Count > 0)
                            {
                                _selectedDefinition = _optionDefinitions[0];
                            }
                        }
                    }
                }
            }
        }

        public ObservableCollection<UserOptionsModel> OptionDefinitions
        {
            get { return _optionDefinitions; }
        }

        public UserOptionsModel SelectedConfiguration
        {
            get { return _selectedDefinition; }
            set { _selectedDefinition = value; }
        }

        public bool CanEditOptions
        {
            get
            {
                // The entry named "<default>" and read-only entries cannot be edited.
                return _selectedDefinition != null && _selectedDefinition.Name != "<default>" && !_selectedDefinition.IsReadOnly;
            }
        }

        public bool CanActivateSelected
        {
            get
            {
                // Compares references, so activation is offered whenever the selected option
                // object is not the exact active one.
                return _selectedCadverter != null
                    && _selectedCadverter.ActiveConfig != _selectedDefinition;
            }
        }

        public bool IsDirectSelected
        {
            get { return _selectedCadverter != null && _selectedCadverter.ConfigDefinition.IsDirect; }
        }

        public bool HasHelp
        {
            get { return _selectedCadverter != null && !string.IsNullOrEmpty(_selectedCadverter.ConfigDefinition.Help); }
        }

        public string Help
        {
            // Has no null check and throws when no translator is selected; callers test HasHelp
            // first.
            get { return _selectedCadverter.ConfigDefinition.Help; }
        }

        public void BuildTranslatorList(IFavouriteGroupsManager favouritesManager)
        {
            // Kept so the current selection can survive the rebuild when it is still in the new
            // list.
            ICADverter old = _selectedCadverter;

            // Without favourites, the order is direct translators, then read legs, then write
            // legs.
            if (!favouritesManager.IsShowingFavourites)
            {
                _configurableCADverters = new List<ICADverter>();
                _configurableCADverters.AddRange(_translators.DirectTranslators);
                _configurableCADverters.AddRange(_translators.ReadLegs);
                _configurableCADverters.AddRange(_translators.WriteLegs);
            }
            else
            {
                // Read and write legs go into their own lists so that, in favourites mode, all
                // direct translators come first, then read legs, then write legs, each listed
                // once.
                List<ICADverter> rLegs = new List<ICADverter>();
                List<ICADverter> wLegs = new List<ICADverter>();

                _configurableCADverters = new List<ICADverter>();
                foreach (DirectCADverterGroup mg in favouritesManager.FavouriteGroups)
                {
                    // The write leg is looked up from the favourite group's name, while read legs
                    // are looked up from each translator's CAD system.
                    ICADverter cv = _translators.GetWriteLegTitleForName(mg.Name);
                    if (cv != null && !wLegs.Contains(cv))
                    {
                        wLegs.Add(cv);
                    }
                    foreach (ICADverter v in mg.CADverters)
                    {
                        if (!_configurableCADverters.Contains(v))
                        {
                            _configurableCADverters.Add(v);
                        }

                        cv = _translators.GetReadLegForName(v.ConfigDefinition.CADSystem);
                        if (cv != null && !rLegs.Contains(cv))
                        {
                            rLegs.Add(cv);
                        }

                    }

                    // Add all known Read Groups
                    if (mg.ReadGroups != null)
                    {
                        foreach (ReadGroup rg in mg.ReadGroups)
                        {
                            foreach (ICADverter v in rg.CADverters)
                            {
                                if (!rLegs.Contains(v))
                                {
                                    rLegs.Add(v);
                                }
                            }
                        }

                        // Add all Legs
                        foreach (ReadGroup rg in mg.ReadGroups)
                        {
                            foreach (ICADverter v in rg.CADverters)
                            {
                                cv = _translators.GetReadLegForName(v.ConfigDefinition.CADSystem);
                                if (cv != null && !rLegs.Contains(cv))
                                {
                                    rLegs.Add(cv);
                                }
                            }
                        }
                    }
                }

                _configurableCADverters.AddRange(rLegs);
                _configurableCADverters.AddRange(wLegs);
            }

            if (_configurableCADverters.Count > 0)
            {
                // The old selection is kept when still present; otherwise the first entry is
                // selected through the property, so SaveChanges runs for the old translator.
                if (old == null || !_configurableCADverters.Contains(old))
                {
                    SelectedCADverter = _configurableCADverters[0];
                }
            }
            else
            {
                // With no translators the selection becomes null, which clears OptionDefinitions.
                SelectedCADverter = null;
            }
 
        }

        public void ActivateSelected()
        {
            // Needs both a selected translator and a selected option; neither is checked here.
            _selectedCadverter.ActiveConfig = _selectedDefinition;
        }

        /// <summary>
        /// Gives the read leg of the selected translator's CAD system and the write leg of its
        /// write system each a new option set derived from the selected one; readName or writeName
        /// is empty when that leg is not found.
        /// </summary>
        public void GenerateOptions(out string readName, out string writeName)
        {
            int pageCount;
            IPageItem pg;
            ICADverter cv = _translators.GetReadLegForName(_selectedCadverter.ConfigDefinition.CADSystem);
            if (cv != null)
            {
                // The suffix is made unique, so "Fast" becomes "Fast Visualise" unless that name
                // is already taken.
                readName = _translators.GetValidUserConfigName(_selectedDefinition.Name + " Visualise");
                UserOptionsModel newOption = new UserOptionsModel(cv.ConfigDefinition.Name, readName, _selectedDefinition.Description + " (Visualise)");

                pageCount = _selectedDefinition.Pages.Count;

                // Only pages that the read leg's definition also has are copied, matched by name;
                // a page is created only once it has at least one data item, so empty pages are
                // left out.
                foreach (IConfigPage page in cv.ConfigDefinition.Pages)
                {
                    pg = null;
                    for (int i = 0; i < pageCount; ++i)
                    {
                        if (_selectedDefinition.Pages[i].Name == page.Name)
                        {
                            foreach (IDataItem data in _selectedDefinition.Pages[i].Data)
                            {
                                if (pg == null)
                                {
                                    pg = newOption.AddPage(page.Name);
                                }
                                newOption.AddData(pg, data.Name, data.Command);
                            }
                            break;
                        }
                    }
                }
                newOption.Save();
                // The new option goes to the leg's own ConfigOptions and not to OptionDefinitions,
                // since it belongs to another translator.
                cv.ConfigOptions.Add(newOption);
            }
            else
            {
                readName = string.Empty;
            }

            // The write leg is looked up from CADSystemWrite, not from CADSystem.
            cv = _translators.GetWriteLegForName(_selectedCadverter.ConfigDefinition.CADSystemWrite);
            if (cv != null)
            {
                writeName = _translators.GetValidUserConfigName(_selectedDefinition.Name + " Export");
                UserOptionsModel newOption = new UserOptionsModel(cv.ConfigDefinition.Name, writeName, _selectedDefinition.Description + " (Export)");

                pageCount = _selectedDefinition.Pages.Count;
                foreach (IConfigPage page in cv.ConfigDefinition.Pages)
                {
                    pg = null;
                    for (int i = 0; i < pageCount; ++i)
                    {
                        if (_selectedDefinition.Pages[i].Name == page.Name)
                        {
                            foreach (IDataItem data in _selectedDefinition.Pages[i].Data)
                            {
                                if (pg == null)
                                {
                                    pg = newOption.AddPage(page.Name);
                                }
                                newOption.AddData(pg, data.Name, data.Command);
                            }
                            break;
                        }
                    }
                }
                newOption.Save();
                cv.ConfigOptions.Add(newOption);
            }
            else
            {
                writeName = string.Empty;
            }
        }

        /// <summary>
        /// Copies the selected option set within the same translator, keeping its description, and
        /// selects the copy; copiedName is empty when no translator is selected.
        /// </summary>
        public void CopyOptions(out string copiedName)
        {
            int pageCount;
            IPageItem pg;
            ICADverter cv = _selectedCadverter;
            if (cv != null)
            {
                copiedName = _translators.GetValidUserConfigName(_selectedDefinition.Name + " - Copy");

                UserOptionsModel newOption = new UserOptionsModel(cv.ConfigDefinition.Name, copiedName, _selectedDefinition.Description);

                pageCount = _selectedDefinition.Pages.Count;

                // Pages are taken in the order of the translator's definition, and only those
                // present in the source option with at least one data item are copied.
                foreach (IConfigPage page in cv.ConfigDefinition.Pages)
                {
                    pg = null;
                    for (int i = 0; i < pageCount; ++i)
                    {
                        if (_selectedDefinition.Pages[i].Name == page.Name)
                        {
                            foreach (IDataItem data in _selectedDefinition.Pages[i].Data)
                            {
                                if (pg == null)
                                {
                                    pg = newOption.AddPage(page.Name);
                                }
                                newOption.AddData(pg, data.Name, data.Command);
                            }
                            break;
                        }
                    }
                }

                _optionDefinitions.Add(newOption);
                _selectedDefinition = newOption;
                newOption.Save();
                cv.ConfigOptions.Add(newOption);
            }
            else
            {
                copiedName = string.Empty;
            }
        }

        public void DeleteOptions()
        {
            // When the active option is removed, the first entry in the list is marked active.
            if (_selectedCadverter.ActiveConfig == _selectedDefinition)
            {
                // switch to default
                _optionDefinitions[0].IsActive = true;
            }
            // The option is removed from the translator, then its own Remove is called, then it
            // leaves the visible list; the selection still points at the removed object
            // afterwards.
            _selectedCadverter.ConfigOptions.Remove(_selectedDefinition);
            _selectedDefinition.Remove();
            _optionDefinitions.Remove(_selectedDefinition);
        }

        public void CreateNewOption()
        {
            // Named "New Option", made unique, with an empty description, then selected, saved and
            // added to the translator.
            string optionName = _translators.GetValidUserConfigName("New Option");
            UserOptionsModel option = new UserOptionsModel(_selectedCadverter.ConfigDefinition.Name, optionName, "");

            _optionDefinitions.Add(option);
            _selectedDefinition = option;
            option.Save();
            _selectedCadverter.ConfigOptions.Add(option);
        }

        public void SaveSelectedConfiguration()
        {
            _selectedDefinition.Save();
        }

        /// <summary>
        /// Writes the visible option list back into the previous translator's ConfigOptions before
        /// a switch; every path returns true.
        /// </summary>
        private bool SaveChanges()
        {
            if (_selectedCadverter == null)
            {
                return true;
            }

            // The active option's name is captured first so the active link can be restored by
            // name once the list is rebuilt.
            string activeName = _selectedCadverter.ActiveConfig.Name;
            // Walks backwards so RemoveAt does not shift entries not yet visited; it stops before
            // index 0, so the first entry always stays, and it assumes OptionDefinitions lines up
            // index for index with ConfigOptions.
            for (int i = _selectedCadverter.ConfigOptions.Count - 1; i > 0; --i)
            {
                // skip default editable setting
                if (!_optionDefinitions[i].IsReadOnly)
                {
                    _selectedCadverter.ConfigOptions[i].Remove();
                    _selectedCadverter.ConfigOptions.RemoveAt(i);
                }
            }

            // Each editable, non-default option is saved and appended again, and the one whose
            // name matches the old active name becomes active again.
            foreach (UserOptionsModel options in _optionDefinitions)
            {
                if (options.Name != "<default>" && !options.IsReadOnly)
                {
                    options.Save();
                    _selectedCadverter.ConfigOptions.Add(options);
                    if (options.Name == activeName)
                    {
                        _selectedCadverter.ActiveConfig = options;
                    }
                }
            }

            // When no option matched, the first remaining option becomes active.
            if (_selectedCadverter.ActiveConfig == null)
            {
                _selectedCadverter.ActiveConfig = _selectedCadverter.ConfigOptions[0];
            }

            return true;
        }
    }
}
