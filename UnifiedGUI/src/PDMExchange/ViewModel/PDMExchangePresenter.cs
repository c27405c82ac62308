/*
 * View models for a project exchange screen: small dialogs that create or rename a project and
 * name an assembly upload, tree nodes that follow a project hierarchy, file entries, and a paged
 * search. SearchViewModel keeps an ordered list of pages with a current index. The first page
 * holds the search options and is added once the model is signed in; each search then appends a
 * results page. Pages reach back to it through ISearchManager to start searches, which run on
 * background workers and fill their page when done. Each change is reported to bindings through
 * property change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using UnifiedGUI.Framework;
using UnifiedGUI.PDMExchange.Model;
using UnifiedGUI.ViewModel;
using UnifiedGUI.Services;
using UnifiedGUI.ViewExtensions;

namespace UnifiedGUI.PDMExchange.ViewModel
{
    /// <summary>
    /// A dialog for creating or renaming a project; passing a non-null name switches it to rename
    /// mode and fills in both fields, and a null name leaves the description empty too.
    /// </summary>
    internal class CreateProjectViewModel
    {
        public CreateProjectViewModel(string name = null, string description = null)
        {
            if (name != null)
            {
                Name = name;
                Description = description;
                // The setter is private, so the mode is fixed when the object is built and
                // ViewType never changes afterwards.
                IsRenaming = true;
            }
        }

        public string ViewType 
        { 
            get { return IsRenaming ? "Rename" : "Create"; } 
        }

        public string Name { get; set; }
        public string Description { get; set; }

        public bool IsRenaming { get; private set; }
        public bool IsRenamingURL { get; set; }

        private RelayCommand _OKCommand;
        public RelayCommand OKCommand
        {
            get
            {
                // The command is built on first use and cached, so every binding shares one
                // instance; it stays disabled while Name is null, empty or only whitespace, and
                // closes the dialog with a true result.
                if (_OKCommand == null)
                {
                    _OKCommand = new RelayCommand(
                        p => ServiceLocator.Dialog.SetDialogResult(this, true),
                        p => !String.IsNullOrWhiteSpace(Name));
                }
                return _OKCommand;
            }
        }
    }

    /// <summary>
    /// Names the assembly to upload: the dialog shows the project the structure came from and the
    /// project it goes to, and starts with the model's name.
    /// </summary>
    internal class UploadAssemblyViewModel
    {
        public UploadAssemblyViewModel(string sourceProject, string targetProject, string name)
        {
            SourceProject = sourceProject;
            TargetProject = targetProject;
            Name = name;
        }

        public string SourceProject { get; private set; }
        public string TargetProject { get; private set; }
        public string Name { get; set; }

        private RelayCommand _OKCommand;
        public RelayCommand OKCommand
        {
            get
            {
                if (_OKCommand == null)
                {
                    // The name becomes a file name, so OK stays disabled until it is a valid one.
                    string errorMsg;
                    // The error text from the check is thrown away; only its true or false result
                    // decides whether the command is enabled.
                    _OKCommand = new RelayCommand(
                        p => ServiceLocator.Dialog.SetDialogResult(this, true),
                        p => Paths.IsFileNameValid(Name, out errorMsg));
                }
                return _OKCommand;
            }
        }
    }

    /// <summary>
    /// A project in the tree; its children mirror the sub-projects of its node as the project
    /// structure is merged.
    /// </summary>
    public class ProjectNodeViewModel : PropertyNotifyBase, ITreeItem
    {
        /// <summary>
        /// The parent link is what IsAncestorOf follows upward; the root node has a null parent.
        /// </summary>
        readonly IProjectNode _node;
        readonly ProjectNodeViewModel _parent;
        readonly ObservableCollection<ProjectNodeViewModel> _children = new ObservableCollection<ProjectNodeViewModel>();
        bool _isSelected;

        /// <summary>
        /// Builds view models for the whole subtree at once, because each child's constructor does
        /// the same for its own children; each instance subscribes to its own node's Children, so
        /// changes at any depth are mirrored.
        /// </summary>
        public ProjectNodeViewModel(IProjectNode node, ProjectNodeViewModel parent = null)
        {
            _node = node;
            _parent = parent;
            foreach (IProjectNode child in node.Children)
                _children.Add(new ProjectNodeViewModel(child, this));
            node.Children.CollectionChanged += OnChildrenCollectionChanged;
        }

        #region Properties

        public IProjectNode Node { get { return _node; } }
        public string Id { get { return _node.Id; } }
        public string Name { get { return _node.Name; } }
        public string Description { get { return _node.Description; } }
        public bool IsSearchable { get { return _node.IsSearchable; } }

        public ObservableCollection<ProjectNodeViewModel> Children { get { return _children; } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event is raised only on a real change, so setting the same value again does
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        /// <summary>
        /// Walks up the parent chain from the given item; true also when the item is this node.
        /// </summary>
        public bool IsAncestorOf(object childItem)
        {
            // A null or non-ProjectNodeViewModel argument becomes null in the cast, the loop never
            // runs and the result is false.
            for (ProjectNodeViewModel node = childItem as ProjectNodeViewModel; node != null; node = node._parent)
            {
                if (node == this)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The model merges the project tree on the dispatcher thread, so the children are
        /// mirrored here as each change arrives.
        /// </summary>
        void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New items go in one after another from the reported start index; two nodes
                    // added at index 3 land at positions 3 and 4, matching the model's order.
                    int index = e.NewStartingIndex;
                    foreach (IProjectNode newItem in e.NewItems)
                        _children.Insert(index++, new ProjectNodeViewModel(newItem, this));
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Moves a single child by its old and new index.
                    _children.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Every removal shifts the later children down by one, so the same start index
                    // is removed once per old item; two items removed from index 1 take position 1
                    // twice.
                    for (int i = 0; i < e.OldItems.Count; i++)
                        _children.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Only the first new item of a replace is used, put at the reported index.
                    _children[e.NewStartingIndex] = new ProjectNodeViewModel(e.NewItems[0] as IProjectNode, this);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset carries no item lists, so the children are rebuilt from the node's
                    // current children.
                    _children.Clear();
                    foreach (IProjectNode child in _node.Children)
                        _children.Add(new ProjectNodeViewModel(child, this));
                    break;
            }
        }
    }

    /// <summary>
    /// Wraps a project file for display, passing its name, type and viewable flag through and
    /// giving every entry the same small icon.
    /// </summary>
    public class ProjectFileViewModel : PropertyNotifyBase
    {
        readonly ProjectFile _projectFile;
        System.Windows.Media.ImageSource _image;

        public ProjectFileViewModel(ProjectFile projectFile)
        {
            _projectFile = projectFile;
            _image = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/external_16.png"));
            // A frozen image can't be changed afterwards and can be used from threads other than
            // the one that created it.
            _image.Freeze();
        }

        #region Properties

        public string Name
        {
            get { return _projectFile.Name; }
        }

        public string Type
        {
            get { return _projectFile.Type; }
        }

        public bool IsViewable
        {
            get { return _projectFile.IsViewable; }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return _image; }
            private set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        public ProjectFile ProjectFile
        {
            get { return _projectFile; }
        }

        #endregion
        
        public bool IsProjectFile(object pFile)
        {
            // An argument that is not a ProjectFile becomes null before it is compared with the
            // wrapped file using the == of ProjectFile.
            return pFile as ProjectFile == _projectFile;
        }
    }

    /// <summary>
    /// One page of search results, which starts in a searching state with no results and is filled
    /// once through SetResults.
    /// </summary>
    internal class SearchResultsViewModel : PropertyNotifyBase, ISearchPage
    {
        readonly ISearchManager _searchManager;
        readonly string _title;
        ReadOnlyCollection<ISearchItem> _searchResults;
        ISearchItem _selectedItem;
        /// <summary>
        /// Starts true so the empty view reads "Searching for items..." until SetResults gets
        /// called.
        /// </summary>
        bool _isSearching = true;
        RelayCommand _thumbnailCommand;
        RelayCommand _similarCommand;
        RelayCommand _duplicateCommand;

        public SearchResultsViewModel(ISearchManager searchManager, string title)
        {
            _searchManager = searchManager;
            _title = title;
            _selectedItem = null;
        }

        #region Properties

        public ReadOnlyCollection<ISearchItem> SearchResults
        {
            get { return _searchResults; }
        }

        public string Title { get { return _title; } }

        public int ResultsCount
        {
            // Reads 0 while the search runs and after a search that found nothing, because the
            // collection is only set for a non-empty result.
            get { return _searchResults == null ? 0 : _searchResults.Count; }
        }

        public string[] SimilarProfiles
        {
            get { return _searchManager.SimilarProfiles; }
        }

        public ISearchItem SelectedItem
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

        /// <summary>
        /// True both during a search and after an empty one; ViewMessage is what tells those two
        /// cases apart.
        /// </summary>
        public bool IsViewEmpty { get { return _searchResults == null || _searchResults.Count == 0; } }
        public string ViewMessage { get { return _isSearching ? "Searching for items..." : "No items were found."; } }

        public RelayCommand ThumbnailCommand
        {
            get
            {
                // Opens the item's IvUrl in a browser view titled with the item name; disabled for
                // a null item or an empty IvUrl.
                return _thumbnailCommand ?? (_thumbnailCommand = new RelayCommand(
                    p => OpenIVURL(p as ISearchItem),
                    p => HasIVURL(p as ISearchItem)));
            }
        }

        public RelayCommand SimilarCommand
        {
            get
            {
                // The parameter is an object array with the item at index 0 and the profile name
                // at index 1; the enable check tests the array, the item type and the item's Uri,
                // but not the profile element.
                return _similarCommand ?? (_similarCommand = new RelayCommand(
                    p => SearchSimilar(((object[])p)[0] as ISearchItem, ((object[])p)[1] as string),
                    p => p is object[] && ((object[])p)[0] is ISearchItem && HasURI((ISearchItem)((object[])p)[0])));
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                // Enabled only for an item with a non-empty Uri, which the duplicate search sends
                // to the model.
                return _duplicateCommand ?? (_duplicateCommand = new RelayCommand(
                    p => SearchDuplicates(p as ISearchItem),
                    p => HasURI(p as ISearchItem)));
            }
        }

        #endregion
        #region Public API

        /// <summary>
        /// Ends the searching state. For a null or empty list the results stay null, so only the
        /// message needs a refresh; otherwise the list is wrapped read-only, not copied, and the
        /// bindings for the list and the empty flag are refreshed.
        /// </summary>
        public void SetResults(IList<ISearchItem> items)
        {
            _isSearching = false;
            if (items == null || items.Count == 0)
            {
                OnPropertyChanged("ViewMessage");
            }
            else
            {
                _searchResults = new ReadOnlyCollection<ISearchItem>(items);
                OnPropertyChanged("SearchResults");
                OnPropertyChanged("IsViewEmpty");
            }
        }

        #endregion

        bool HasIVURL(ISearchItem item)
        {
            return item != null && !String.IsNullOrEmpty(item.IvUrl);
        }

        bool HasURI(ISearchItem item)
        {
            return item != null && !String.IsNullOrEmpty(item.Uri);
        }

        void OpenIVURL(ISearchItem item)
        {
            ServiceLocator.Dialog.ShowView(this, new BrowserViewModel(item.Name, item.IvUrl));
        }

        void SearchSimilar(ISearchItem item, string profile)
        {
            // Marks the source item as selected on this page before the manager adds a new results
            // page after it.
            SelectedItem = item;
            _searchManager.SearchSimilar(item, profile);
        }

        void SearchDuplicates(ISearchItem item)
        {
            SelectedItem = item;
            _searchManager.SearchDuplicates(item);
        }
    }

    /// <summary>
    /// The first search page: the options of the search definition, each chosen and given a value,
    /// and the command that starts a search with the chosen ones.
    /// </summary>
    internal class ShapeSpaceSearchViewModel : PropertyNotifyBase, ISearchPage
    {
        readonly ISearchManager _searchManager;
        readonly ReadOnlyCollection<ISearchOptionEntry> _options;
        RelayCommand _searchCommand;

        public ShapeSpaceSearchViewModel(ISearchManager searchManager, IList<ISearchOptionEntry> options)
        {
            _searchManager = searchManager;
            // The options page shows every entry of the search definition; the list is wrapped,
            // not copied.
            _options = new ReadOnlyCollection<ISearchOptionEntry>(options);
        }

        #region Properties

        public ReadOnlyCollection<ISearchOptionEntry> Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Searches with the chosen options as name and value pairs; enabled once an option is
        /// chosen.
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                // Each chosen option becomes a two-element array of Id then Value; with options X
                // and Z chosen out of X, Y and Z, the search gets two arrays, {X's Id, X's Value}
                // and {Z's Id, Z's Value}, in option order.
                return _searchCommand ?? (_searchCommand = new RelayCommand(
                    p => _searchManager.StartSearch(_options.Where(o => o.IsSelected).Select(o => new string[] { o.Id, o.Value }).ToList()),
                    p => _options.Any(o => o.IsSelected)));
            }
        }

        #endregion
        #region Public API

        /// <summary>
        /// Starts the page with no option chosen and no values.
        /// </summary>
        public void InitialiseOptions()
        {
            foreach (ISearchOptionEntry option in _options)
            {
                option.IsSelected = false;
                option.Value = null;
            }
        }

        public void SelectOptions(string[] ids)
        {
            // Ids that match no option are ignored, and options that are not named keep their
            // current state.
            foreach (ISearchOptionEntry option in _options.Where(o => ids.Contains(o.Id)))
                option.IsSelected = true;
        }

        public void DeselectOptions(string[] ids)
        {
            foreach (ISearchOptionEntry option in _options.Where(o => ids.Contains(o.Id)))
                option.IsSelected = false;
        }

        /// <summary>
        /// The options page shows no results.
        /// </summary>
        public void SetResults(IList<ISearchItem> items)
        {
        }

        #endregion
    }

    /// <summary>
    /// Runs the search pages, the forward and back navigation between them, and the background
    /// searches that fill each results page.
    /// </summary>
    internal class SearchViewModel : PropertyNotifyBase, ISearchManager
    {
        readonly PDMExchangeModel _model;
        string[] _similarProfiles;
        RelayCommand _searchHomeCommand;
        RelayCommand _searchBackCommand;
        RelayCommand _searchNextCommand;
        readonly List<ISearchPage> _pages = new List<ISearchPage>();
        /// <summary>
        /// At -1 no options page exists yet, so CanSearch is false; CurrentPage is only valid once
        /// the index is 0 or more.
        /// </summary>
        int _pageIndex = -1;

        public SearchViewModel(PDMExchangeModel model)
        {
            _model = model;
            // The search definition is loaded on a worker thread; if the user is not yet signed
            // in, loading waits for the model's next connection change instead.
            var bw = new BackgroundWorker();
            bw.DoWork += (s, a) =>
            {
                if (model.IsSignedIn)
                {
                    LoadSearchOptions(null, null);
                }
                else
                {
                    model.UserConnectionChanged += LoadSearchOptions;
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Called directly with a null sender from the constructor's worker, or as the
        /// UserConnectionChanged handler; the sender check below tells the two apart.
        /// </summary>
        void LoadSearchOptions(object sender, ConnectionChangedEventArgs e)
        {
            var options = _model.GetSearchDefinition(this);

            // The options page is added and the index set only for a non-empty definition, so with
            // no options CanSearch stays false.
            if(options != null && options.Count>0)
            {
                
                var shapeSpaceSearchViewModel = new ShapeSpaceSearchViewModel(this, options);
                _pages.Add(shapeSpaceSearchViewModel);
                _pageIndex = 0;

                shapeSpaceSearchViewModel.InitialiseOptions();
                OnPropertyChanged("CanSearch");
            }

            var profiles = _model.LoadFindSimilarProfiles();
            if (!string.IsNullOrEmpty(profiles))
            {
                // Profiles arrive as one comma-separated string; "Fast, Fine" becomes "Fast" and
                // "Fine" after trimming, and an empty or null string leaves the profiles null.
                _similarProfiles = Array.ConvertAll(profiles.Split(','),
                    a => a.Trim());
            }
            // When run as the event handler, it unsubscribes, so the options load on the first
            // connection change only.
            if (sender != null)
            {
                _model.UserConnectionChanged -= LoadSearchOptions;
            }
        }

        #region Properties
        /// <summary>
        /// The list indexer throws while the index is still -1, so this is read only after the
        /// options page exists.
        /// </summary>
        public ISearchPage CurrentPage { get { return _pages[_pageIndex]; } }

        /// <summary>
        /// Results pages show their own title; the options page shows a fixed one.
        /// </summary>
        public string PageTitle { get { return CurrentPage is SearchResultsViewModel ? ((SearchResultsViewModel)CurrentPage).Title : "Search Options"; } }

        public int ResultsCount
        {
            get
            {
                var resultsPage = CurrentPage as SearchResultsViewModel;
                return resultsPage == null ? 0 : resultsPage.ResultsCount;
            }
        }

        public RelayCommand SearchHomeCommand
        {
            get
            {
                // Goes back to the options page from any results page; it is enabled on the same
                // condition as Back.
                return _searchHomeCommand ?? (_searchHomeCommand = new RelayCommand(
                    param => NewSearch(),
                    param => CanMoveBack));
            }
        }

        public RelayCommand SearchBackCommand
        {
            get
            {
                return _searchBackCommand ?? (_searchBackCommand = new RelayCommand(
                    p => Back(),
                    p => CanMoveBack));
            }
        }

        public RelayCommand SearchNextCommand
        {
            get
            {
                return _searchNextCommand ?? (_searchNextCommand = new RelayCommand(
                    p => Next(),
                    p => CanMoveNext));
            }
        }

        /// <summary>
        /// With pages [options, A, B] at index 1, all three are true: a search is possible, Back
        /// leads to the options and Next leads to B.
        /// </summary>
        public bool CanSearch { get { return _pageIndex >= 0; } }
        public bool CanMoveBack { get { return _pageIndex > 0; } }
        public bool CanMoveNext { get { return _pageIndex < _pages.Count - 1; } }

        public string[] SimilarProfiles { get { return _similarProfiles; } }

        #endregion

        #region Public API

        /// <summary>
        /// Both forwarders assume page 0 is the options page, which holds once the definition has
        /// loaded.
        /// </summary>
        public void DeselectOptions(string[] ids)
        {
            (_pages[0] as ShapeSpaceSearchViewModel).DeselectOptions(ids);
        }

        public void SelectOptions(string[] ids)
        {
            (_pages[0] as ShapeSpaceSearchViewModel).SelectOptions(ids);
        }

        public void StartSearch(List<string[]> options)
        {
            // The lambda runs on the worker thread and its result becomes the new page's results;
            // the title is fixed before the search starts.
            PerformSearch(
                (s, a) => { a.Result = _model.ShapeSpaceSearch(options); }
            , "Search Results");
        }

        public void SearchSimilar(ISearchItem item, string profile)
        {
            // Passing true with a profile asks the model for similar items, and false with no
            // profile below asks for duplicates, both keyed by the item's Uri.
            PerformSearch(
                (s, a) => { a.Result = _model.ShapeSpaceSearch(item.Uri, true, profile); }
            , "Similar to " + item.Name + " (" + profile + ")");
        }

        public void SearchDuplicates(ISearchItem item)
        {
            PerformSearch(
                (s, a) => { a.Result = _model.ShapeSpaceSearch(item.Uri, false, null); }
            , "Duplicates for " + item.Name);
        }

        /// <summary>
        /// Returns to the options page and drops every results page; notifications are raised only
        /// when the index really moves.
        /// </summary>
        public void Reset()
        {
            if (_pageIndex > 0)
            {
                _pageIndex = 0;
                OnPropertyChanged("PageTitle");
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("CanMoveBack");
            }
            if (_pages.Count > 1)
                _pages.RemoveRange(1, _pages.Count - 1);
        }

        #endregion

        /// <summary>
        /// Moves to the options page without dropping the later pages, so Next can still reach them
        /// until the next search replaces them.
        /// </summary>
        void NewSearch()
        {
            if (_pageIndex != 0)
            {
                _pageIndex = 0;

                OnPropertyChanged("PageTitle");
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("CanMoveBack");
            }
        }

        void Back()
        {
            // This cast assumes the current page is a results page, which holds while Back is
            // enabled. An empty page, including one still searching, is removed before stepping
            // back: with [options, A, empty B] at index 2 it becomes [options, A] at index 1.
            if ((CurrentPage as SearchResultsViewModel).IsViewEmpty)
                _pages.Remove(CurrentPage);  // Remove empty result pages

            _pageIndex--;
            OnPropertyChanged("PageTitle");
            OnPropertyChanged("CurrentPage");

            // CanMoveBack can only change when the index reaches 0; on a results page the count
            // may differ from the page just left.
            if (_pageIndex == 0)
            {
                OnPropertyChanged("CanMoveBack");
            }
            else
            {
                // ResultsCount possibly lost by removing Empty results page
                OnPropertyChanged("ResultsCount");
            }
        }

        void Next()
        {
            _pageIndex++;
            OnPropertyChanged("PageTitle");
            OnPropertyChanged("CurrentPage");
            OnPropertyChanged("ResultsCount");
            // CanMoveBack can only turn true when moving from index 0 to index 1.
            if (_pageIndex == 1)
            {
                OnPropertyChanged("CanMoveBack");
            }
        }

        /// <summary>
        /// Drops every page after the current one before adding the new results page, so a search
        /// started from an earlier page replaces the forward history. Example: pages [options, A,
        /// B] at index 1 gives laterPageCount = 3 - 2 = 1, removing B, then adding C gives [options, A,
        /// C] at index 2.
        /// </summary>
        void PerformSearch(DoWorkEventHandler workHandler, string title)
        {
            // Page with searching results
            ISearchPage resultsPage = new SearchResultsViewModel(this, title);
            // Remove pages above _pageIndex
            var laterPageCount = _pages.Count - (_pageIndex + 1);
            if (laterPageCount > 0)
                _pages.RemoveRange(_pageIndex + 1, laterPageCount);

            // Add new results page
            _pages.Add(resultsPage);
            // The new page is now last, so Next moves the index onto it and refreshes the title
            // and the count.
            Next();

            // The search runs on a background worker; RunWorkerCompleted raises on the thread that
            // started it, so the results page is filled there. A failed search, whose Result can't
            // be read, and an absent or non-list result are treated as no items.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += workHandler;
            bw.RunWorkerCompleted += (s, a) =>
            {
                resultsPage.SetResults(a.Error == null ? a.Result as IList<ISearchItem> : null);
                // The count is raised again when the results arrive; ResultsCount reads from
                // whatever page is current at that moment.
                OnPropertyChanged("ResultsCount");
            };
            bw.RunWorkerAsync();
        }
    }
}
