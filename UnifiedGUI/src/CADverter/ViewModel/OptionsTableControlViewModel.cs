/*
 * Shows a configuration definition's pages of options to a view and connects each option's edit
 * buttons to dialogs shown through ServiceLocator.Dialog. Each command is built on first use and
 * receives the ConfigPageDataModel it acts on as its parameter. A handler opens a dialog seeded
 * from the option's current value and writes the result back only when the dialog returns true.
 * StoreUserOptions and SetUserOptions copy option values between the pages and an IUserOptions
 * store as name/command pairs, and _isLoading keeps SetUserOptions from raising PageChanged, which
 * otherwise relays each DefinitionChanged event. The model and set pickers stay disabled until
 * SetInputFile names a file that exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using UnifiedGUI.CADverter.Model;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;

namespace UnifiedGUI.CADverter.ViewModel
{
    #region OptionsTableControlViewModel
    internal class OptionsTableControlViewModel : IDisposable
    {
        #region Data
        /// <summary>
        /// Source of Pages; its DefinitionChanged event is subscribed in the constructor and
        /// released in Dispose.
        /// </summary>
        private readonly IConfigDefinition _config;
        /// <summary>
        /// Page that OnSets searches for the model number; the view changes it through
        /// SelectedPage.
        /// </summary>
        private IConfigPage _selectedPage;
        /// <summary>
        /// Input file from SetInputFile; it gates ModelsCommand and SetsCommand and is passed to
        /// CatiaFileViewModel.
        /// </summary>
        private String _fileName;
        /// <summary>
        /// True only while SetUserOptions runs, so the many changes it makes do not each raise
        /// PageChanged.
        /// </summary>
        private bool _isLoading;
        #endregion

        #region Commands
        /// <summary>
        /// Each command is created the first time its property is read and reused after that.
        /// </summary>
        private RelayCommand _menuCommand;
        private RelayCommand _fileCommand;
        private RelayCommand _pathsCommand;
        private RelayCommand _layersCommand;
        private RelayCommand _modelsCommand;
        private RelayCommand _setsCommand;
        private RelayCommand _resetDataCommand;
        private RelayCommand _fileListCommand;
        private RelayCommand _xmlSelectionCommand;
        private RelayCommand _templateListCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts on the first page, so the definition needs at least one page here; the
        /// subscription lets the definition keep this object alive until Dispose.
        /// </summary>
        public OptionsTableControlViewModel(IConfigDefinition config)
        {
            _config = config;
            _selectedPage = _config.Pages[0];
            _config.DefinitionChanged += OnDefinitionChanged;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised with no arguments for each definition change that happens outside SetUserOptions.
        /// </summary>
        public event Action PageChanged;
        #endregion

        #region Properties
        public ObservableCollection<IConfigPage> ConfigPages { get { return _config.Pages; } }
        /// <summary>
        /// Raises no change notification; OnSets reads the value at the moment it runs.
        /// </summary>
        public IConfigPage SelectedPage { get { return _selectedPage; } set { _selectedPage = value; } }

        /// <summary>
        /// Calls Reset on the ConfigPageDataModel passed as the parameter; a parameter of any other
        /// type is ignored.
        /// </summary>
        public ICommand ResetDataCommand
        {
            get
            {
                if (_resetDataCommand == null)
                {
                    _resetDataCommand = new RelayCommand(param => this.OnResetData(param));
                }
                return _resetDataCommand;
            }
        }

        public ICommand FileListCommand
        {
            get
            {
                if (_fileListCommand == null)
                {
                    _fileListCommand = new RelayCommand(param => this.OnFileList(param));
                }
                return _fileListCommand;
            }
        }

        public ICommand XmlSelectionCommand
        {
            get
            {
                if (_xmlSelectionCommand == null)
                {
                    _xmlSelectionCommand = new RelayCommand(param => this.OnXMLSelection(param));
                }
                return _xmlSelectionCommand;
            }
        }

        public ICommand TemplateListCommand
        {
            get
            {
                if (_templateListCommand == null)
                {
                    _templateListCommand = new RelayCommand(param => this.OnTemplateList(param));
                }
                return _templateListCommand;
            }
        }

        public ICommand MenuCommand
        {
            get
            {
                if (_menuCommand == null)
                {
                    _menuCommand = new RelayCommand(param => this.OnMenu(param));
                }
                return _menuCommand;
            }
        }

        public ICommand FileCommand
        {
            get
            {
                if (_fileCommand == null)
                {
                    _fileCommand = new RelayCommand(param => this.OnFile(param));
                }
                return _fileCommand;
            }
        }

        public ICommand PathsCommand
        {
            get
            {
                if (_pathsCommand == null)
                {
                    _pathsCommand = new RelayCommand(param => this.OnPaths(param));
                }
                return _pathsCommand;
            }
        }

        public ICommand LayersCommand
        {
            get
            {
                if (_layersCommand == null)
                {
                    _layersCommand = new RelayCommand(param => this.OnLayers(param));
                }
                return _layersCommand;
            }
        }

        /// <summary>
        /// Enabled only while HasInputFile is true, so the chosen input file must exist on disk.
        /// </summary>
        public ICommand ModelsCommand
        {
            get
            {
                if (_modelsCommand == null)
                {
                    _modelsCommand = new RelayCommand(param => this.OnModels(param),
                                                      param => this.HasInputFile());
                }
                return _modelsCommand;
            }
        }

        /// <summary>
        /// Uses the same gate as ModelsCommand because the set dialog also reads the input file.
        /// </summary>
        public ICommand SetsCommand
        {
            get
            {
                if (_setsCommand == null)
                {
                    _setsCommand = new RelayCommand(param => this.OnSets(param),
                                                    param => this.HasInputFile());
                }
                return _setsCommand;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Unhooks OnDefinitionChanged so the definition stops referencing this object; any
        /// exception from the removal is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _config.DefinitionChanged -= OnDefinitionChanged;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the name only; whether the file exists is checked each time HasInputFile runs.
        /// </summary>
        public void SetInputFile(String fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Returns true at the first page that reports CanReset, and false when no page does or
        /// there are no pages.
        /// </summary>
        public bool CanReset()
        {
            foreach (var page in _config.Pages)
            {
                if (page.CanReset)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as CanReset, using each page's CanReload flag.
        /// </summary>
        public bool CanReload()
        {
            foreach (var page in _config.Pages)
            {
                if (page.CanReload)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets every page, whatever its CanReset value.
        /// </summary>
        public void Reset()
        {
            foreach (var page in _config.Pages)
            {
                page.Reset();
            }
        }

        public void Reload()
        {
            foreach (var page in _config.Pages)
            {
                page.Reload();
            }
        }

        /// <summary>
        /// Clears options, then adds an entry for each page whose CanReset is true, holding the
        /// command values of its enabled, resettable options. Returns false at the first mask file
        /// that fails to save, leaving options partly filled; otherwise returns true.
        /// </summary>
        public bool StoreUserOptions(IUserOptions options)
        {
            options.Clear();

            foreach (var page in _config.Pages)
            {
                if (!page.CanReset)
                {
                    continue;
                }

                // The entry is created before the mask check, so a mask page is listed even when
                // its option value is skipped.
                IPageItem pageItem = options.AddPage(page.Name);
                // On such a page only the first option is stored, and the continue below skips the
                // page's other options.
                if (page.Options[0].Type == OptionType.MFile) // mask file data handled as separate file
                {
                    // there are times, such as when the cdcl is set, that we
                    // do not want to restore the command-line value for this option
                    // so as to override the contents of the mask file when started
                    // from within CADverter
                    if (page.Options[0].CanReset)
                    {
                        options.AddData(pageItem, page.Options[0].Name, page.Options[0].CommandValue());
                    }

                    // The mask contents are saved even when the command value itself was left out
                    // above.
                    try
                    {
                        page.Options[0].SaveMaskFile();
                    }
                    catch (Exception ex)
                    {
                        // The message names the options set as a whole, not the page that failed.
                        ServiceLocator.Dialog.ShowErrorMessage(this, "File Error", "Failed to save Mask file data for: " + options.Name + "\n" + ex.Message);
                        return false;
                    }
                    continue;
                }

                // The foreach casts each element to ConfigPageDataModel. Names are trimmed here
                // and compared trimmed in SetUserOptions, so spaces around a name do not break the
                // round trip.
                foreach (ConfigPageDataModel data in page.Options)
                {
                    if (data.IsEnabled && data.CanReset)
                    {
                        options.AddData(pageItem, data.Name.Trim(), data.CommandValue());
                    }
                }
            }
            return true;
        }

       /// <summary>
       /// Clears every page first, so a null options leaves all pages cleared. It then applies each
       /// stored value to the page and option with matching names. A missing or ambiguous match, or
       /// a value the option rejects, is logged as a warning and skipped, and the load goes on.
       /// </summary>
       public void SetUserOptions(IUserOptions options)
       {
            // Suppresses PageChanged for each cleared page and each set value; the finally block
            // restores it even when an exception escapes.
            _isLoading = true;

            try
            {
                foreach (var page in _config.Pages)
                {
                    page.Clear();
                }

                if (options != null)
                {
                    foreach (var pageItem in options.Pages)
                    {
                        IConfigPage page;

                        try
                        {
                            // Single throws when no page or more than one page has this name; both
                            // cases reach the catch and skip the page.
                            page = _config.Pages.Where(p => p.Name == pageItem.Name).Single();
                        }
                        catch
                        {
                            ServiceLocator.Log.Warning(String.Format("[{0}] Failed to located option page: {1}.", options.Name, pageItem.Name));
                            continue;
                        }
                    
                        foreach (var data in pageItem.Data)
                        {
                            try
                            {
                                // Names are trimmed on both sides before comparing; zero or
                                // several matches make Single throw, which the catch logs. A false
                                // return means the option was found but did not accept the
                                // command.
                                if (!page.Options.Where(d => d.Name.Trim() == data.Name.Trim()).Single().SetValueFromCommand(data.Command))
                                {
                                    ServiceLocator.Log.Warning(String.Format("[{0}] Failed to set configuration option: {1}={2}.", options.Name, data.Name, data.Command));
                                }
                            }
                            catch
                            {
                                ServiceLocator.Log.Warning(String.Format("[{0}] Failed to set user option '{1}' in page: {2}.", options.Name, data.Name, pageItem.Name));
                            }   
                        }
                    }
                }
            }
            finally
            {
                _isLoading = false;
            }
        }
        #endregion

        #region Private Event Methods
        private void OnResetData(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                (param as ConfigPageDataModel).Reset();
            }
        }

        /// <summary>
        /// Seeds the file-list dialog with the option's command, description and value; on OK the
        /// value becomes the chosen list file.
        /// </summary>
        private void OnFileList(Object param)
        {
            ConfigPageDataModel model = param as ConfigPageDataModel;
            
            ConfigFileListViewModel vm = new ConfigFileListViewModel(ServiceLocator.Dialog, 
                                                                               model.Command,
                                                                               model.Description,
                                                                               model.Value);

            if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
            {
                model.Value = vm.ListFile;
            }
        }

        /// <summary>
        /// Any exception while building or showing the selection dialog is reported in an error box
        /// and leaves the value unchanged.
        /// </summary>
        private void OnXMLSelection(Object param)
        {
            ConfigPageDataModel model = param as ConfigPageDataModel;
            
            try
            {
                ConfigXMLSelectionViewModel vm = new ConfigXMLSelectionViewModel(ServiceLocator.Dialog,
                                                                                        new ConfigXMLSelectionModel(model.Value));

                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    model.Value = vm.TemplateFile;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Dialog.ShowErrorMessage(this, "XML Selection", "The configuration option cannot be set at this time.\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Works like OnFileList but stores the dialog's TemplateListFile.
        /// </summary>
        private void OnTemplateList(Object param)
        {
            ConfigPageDataModel model = param as ConfigPageDataModel;

            ConfigTemplateListViewModel vm = new ConfigTemplateListViewModel(ServiceLocator.Dialog,
                                                                             model.Command,
                                                                             model.Description,
                                                                             model.Value);

            if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
            {
                model.Value = vm.TemplateListFile;
            }
        }

        /// <summary>
        /// Checks the disk on every call, so deleting the file after SetInputFile disables the
        /// model and set commands.
        /// </summary>
        private bool HasInputFile()
        {
            return _fileName != null && System.IO.File.Exists(_fileName);
        }

        /// <summary>
        /// Offers the names of the option's Items as choices, preselecting those in its
        /// comma-separated Value; a null Value preselects none. For example, with items A, B and C
        /// and Value "A,C", choosing B and C and pressing OK stores "B,C".
        /// </summary>
        private void OnMenu(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                ConfigPageDataModel model = param as ConfigPageDataModel;

                var arr = new String[model.Items.Count];
                for (int i = 0; i < model.Items.Count; ++i)
                {
                    arr[i] = model.Items[i].Name;
                }
                OptionMenuViewModel vm = new OptionMenuViewModel(model.Name, arr, model.Value == null ? new String[0] : model.Value.Split(','));

                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    model.Value = String.Join(",", vm.GetChoices());
                }
            }
        }

        /// <summary>
        /// The dialog depends on the option type: File and MFile open an existing file, WFile uses
        /// a save dialog, RFile uses the other open-dialog overload, and Path uses a folder
        /// browser. Any other type does nothing. Each dialog edits file by reference, starting from
        /// the current value.
        /// </summary>
        private void OnFile(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                ConfigPageDataModel model = param as ConfigPageDataModel;

                String file = model.Value;

                if (model.Type == OptionType.File || model.Type == OptionType.MFile)
                {
                    if (ServiceLocator.Dialog.ShowOpenFileDialog(this, model.Description, ref file, false, null).GetValueOrDefault())
                    {
                        model.Value = file;
                    }
                }
                else if (model.Type == OptionType.WFile)
                {
                    if (ServiceLocator.Dialog.ShowSaveFileDialog(this, model.Description, ref file, null).GetValueOrDefault())
                    {
                        model.Value = file;
                    }
                }
                else if (model.Type == OptionType.RFile)
                {
                    if (ServiceLocator.Dialog.ShowOpenFileDialog(this, model.Description, ref file, null).GetValueOrDefault())
                    {
                        model.Value = file;
                    }
                }
                else if (model.Type == OptionType.Path)
                {
                    if (ServiceLocator.Dialog.ShowBrowsePathDialog(this, model.Description, ref file).GetValueOrDefault())
                    {
                        model.Value = file;
                    }
                }
            }
        }

        /// <summary>
        /// The dialog starts from the current value; on OK the paths are joined with semicolons, so
        /// paths a and b become "a;b".
        /// </summary>
        private void OnPaths(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                ConfigPageDataModel model = param as ConfigPageDataModel;

                SearchPathsViewModel vm = new SearchPathsViewModel(model.Value);
                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    model.Value = String.Join(";", vm.GetPaths());
                }
            }
        }

        /// <summary>
        /// The dialog gets the option's command and value; on OK the value is replaced by the
        /// result of GetLayers.
        /// </summary>
        private void OnLayers(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                ConfigPageDataModel model = param as ConfigPageDataModel;

                MaskLayersViewModel vm = new MaskLayersViewModel(model.Command, model.Value);
                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    model.Value = vm.GetLayers();
                }
            }
        }

        /// <summary>
        /// Picks a model from the input file; on OK the chosen model's ToString text becomes the
        /// value.
        /// </summary>
        private void OnModels(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                ConfigPageDataModel model = param as ConfigPageDataModel;

                CatiaFileViewModel vm = new CatiaFileViewModel(_fileName, model.Value);
                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    model.Value = vm.GetModel().ToString();
                }
            }
        }

        /// <summary>
        /// The model number is "1" unless the selected page has a CatMod option, in which case the
        /// first such option's value is used. The set dialog then opens for that model with the
        /// option's current value. The search uses _selectedPage, not necessarily the page that
        /// holds the clicked option.
        /// </summary>
        private void OnSets(Object param)
        {
            if (param is ConfigPageDataModel)
            {
                String model = "1";
                foreach (ConfigPageDataModel data in _selectedPage.Options)
                {
                    if (data.Type == OptionType.CatMod)
                    {
                        model = data.Value;
                        break;
                    }
                }
                ConfigPageDataModel obj = param as ConfigPageDataModel;
                CatiaFileViewModel vm = new CatiaFileViewModel(_fileName, model, obj.Value);
                if (ServiceLocator.Dialog.ShowDialog(this, vm).GetValueOrDefault())
                {
                    obj.Value = vm.GetSets();
                }
            }
        }

        /// <summary>
        /// Drops changes made while loading; PageChanged is null when nothing has subscribed.
        /// </summary>
        private void OnDefinitionChanged()
        {
            if (!_isLoading && PageChanged != null)
            {
                PageChanged();
            }
        }
        #endregion
    } 
    #endregion
}
