/*
 * Holds the state of a window divided into up to four corner regions (NW, NE, SW, SE), each
 * showing a tabbed set of panels. It saves the layout flags, split sizes, corner positions and
 * panel order through the property service, so the arrangement comes back on the next start. The
 * constructor registers the supplied panels at their corners and restores visibility and order
 * from the stored comma list. It also loads predefined and saved layouts into shared lists, then
 * either applies the first predefined layout on a first run or checks the restored one. Bound and
 * menu commands move panels through the MovePanel helpers, adjust the split flags and orientation,
 * and then mostly call ValidateLayout and SetPanelOrder. SetLayout applies a whole layout
 * description, and SaveLayout captures the current one in the same shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

using UnifiedGUI;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.ViewModel.Shared;

namespace UnifiedGUI.Model
{
   /// <summary>
   /// Every visible panel sits in AllPanels, in exactly one corner collection, and in the two side
   /// collections touching that corner; a panel at NE, for example, is in NEPanels, NPanels and
   /// EPanels. Hidden panels appear only in _panels. Horizontal shows a north half and a south
   /// half, and IsFirstSplit or IsLastSplit divides the north or south half into its west and east
   /// corners. Vertical does the same with a west and an east half, each divided into its north and
   /// south corners.
   /// </summary>
   internal class SplitTabModel : PropertyNotifyBase
   {
      #region Private Data Items

      #region Constants

      /// <summary>
      /// Prefix for the per-panel corner keys: the panel name with spaces removed and "Pos"
      /// appended, so "My Panel" is stored under "SplitTabView.MyPanelPos".
      /// </summary>
      private const string SPLIT_TAB = "SplitTabView.";
      /// <summary>
      /// Keys for the three layout flags; the constructor reads them with false as the default, and
      /// the matching property setters write them back.
      /// </summary>
      private const string SINGLE_VIEW = "SplitTabView.SingleView";
      private const string FIRST_SPLIT = "SplitTabView.FirstSplit";
      private const string LAST_SPLIT = "SplitTabView.LastSplit";
      /// <summary>
      /// Besides holding the orientation, this key decides, by being defined or not, whether the
      /// constructor restores stored panels or uses first-run defaults.
      /// </summary>
      private const string ORIENTATION = "SplitTabView.Orientation";
      /// <summary>
      /// Split and sub-split sizes are stored under these keys as bare doubles and rebuilt as star
      /// lengths on load, so only the proportion is kept.
      /// </summary>
      private const string NSPLIT_LENGTH = "SplitTabView.NSplitLength";
      private const string SSPLIT_LENGTH = "SplitTabView.SSplitLength";
      private const string WSPLIT_LENGTH = "SplitTabView.WSplitLength";
      private const string ESPLIT_LENGTH = "SplitTabView.ESplitLength";
      private const string NFIRST_LENGTH = "SplitTabView.NFirstLength";
      private const string SFIRST_LENGTH = "SplitTabView.SFirstLength";
      private const string WFIRST_LENGTH = "SplitTabView.WFirstLength";
      private const string EFIRST_LENGTH = "SplitTabView.EFirstLength";
      private const string N_LAST_LENGTH = "SplitTabView.N_LastLength";
      private const string S_LAST_LENGTH = "SplitTabView.S_LastLength";
      private const string W_LAST_LENGTH = "SplitTabView.W_LastLength";
      private const string E_LAST_LENGTH = "SplitTabView.E_LastLength";
      /// <summary>
      /// Comma-joined names of the visible panels in display order, written by SetPanelOrder and
      /// read in the constructor to restore both visibility and tab order.
      /// </summary>
      private const string PANEL_ORDER = "SplitTabView.Order";
      /// <summary>
      /// Base key for predefined layouts, read from a separate property source with 1, 2, 3 and so
      /// on appended until a lookup returns null.
      /// </summary>
      private const string PREDEFINED_LAYOUT = "Solrelia.Layout";
      /// <summary>
      /// Base key for saved custom layouts, also numbered from 1; SaveLayout writes the next number
      /// and the constructor reads them back until the first missing one.
      /// </summary>
      public const string CUSTOM_LAYOUT = "SplitTabView.Layout.";
      #endregion

      #region Property Values

      /// <summary>
      /// These defaults are replaced in the constructor by stored values before any other member
      /// runs.
      /// </summary>
      private Orientation _orientation = Orientation.Horizontal;
      private bool _isSingleView = false;
      /// <summary>
      /// When true, the first half (north when horizontal, west when vertical) is shown as its two
      /// corners instead of as one side collection.
      /// </summary>
      private bool _isFirstSplit = false;
      /// <summary>
      /// When true, the last half (south when horizontal, east when vertical) is shown as its two
      /// corners.
      /// </summary>
      private bool _isLastSplit = false;
      /// <summary>
      /// Star weights of the two main halves: NSplit and SSplit when horizontal, WSplit and ESplit
      /// when vertical.
      /// </summary>
      private GridLength _NSplitLength;
      private GridLength _SSplitLength;
      private GridLength _WSplitLength;
      private GridLength _ESplitLength;
      /// <summary>
      /// Weights inside a divided first half: NFirst and SFirst divide the west column when
      /// vertical, and WFirst and EFirst divide the north row when horizontal.
      /// </summary>
      private GridLength _NFirstLength;
      private GridLength _SFirstLength;
      private GridLength _WFirstLength;
      private GridLength _EFirstLength;
      /// <summary>
      /// Weights inside a divided last half: NLast and SLast divide the east column when vertical,
      /// and WLast and ELast divide the south row when horizontal.
      /// </summary>
      private GridLength _NLastLength;
      private GridLength _SLastLength;
      private GridLength _WLastLength;
      private GridLength _ELastLength;

      #endregion

      #region Selected Panels

      /// <summary>
      /// Name of the selected tab in each region, set by ActivatePanel and the bound views;
      /// ValidateLayout replaces any value that no longer names a panel in its region.
      /// </summary>
      private string _selectedSingle;
      private string _selectedNE;
      private string _selectedNW;
      private string _selectedSE;
      private string _selectedSW;
      private string _selectedN;
      private string _selectedS;
      private string _selectedE;
      private string _selectedW;

      #endregion

      #endregion

      #region Public Data Items

      //master panel list, also will reference panel maps
      private Dictionary<ISplitPanel, SplitTabLayout.CornerPosition> _panels =
         new Dictionary<ISplitPanel, SplitTabLayout.CornerPosition>();

      //all panels lists
      public ObservableCollection<ISplitPanel> AllPanels = new ObservableCollection<ISplitPanel>();
      /// <summary>
      /// Side collections: each holds the panels of the two corners on that side, for example
      /// NPanels holds the members of NWPanels and NEPanels, kept in its own order.
      /// </summary>
      public ObservableCollection<ISplitPanel> NPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> SPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> EPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> WPanels = new ObservableCollection<ISplitPanel>();
      /// <summary>
      /// Corner collections; a visible panel is in exactly the one matching its corner in _panels.
      /// </summary>
      public ObservableCollection<ISplitPanel> NEPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> NWPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> SEPanels = new ObservableCollection<ISplitPanel>();
      public ObservableCollection<ISplitPanel> SWPanels = new ObservableCollection<ISplitPanel>();

      //custom layouts
      public ObservableCollection<ISplitTabLayout> CustomLayouts = new ObservableCollection<ISplitTabLayout>();

      #endregion

      #region Creation

      /// <summary>
      /// Takes each panel paired with its default corner. Array order matters: on a first run only
      /// element 0 starts visible, and panels missing from the stored order are added hidden in
      /// array order.
      /// </summary>
      public SplitTabModel(KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition>[] panels)
      {
         //get conditions from properties
         IPropertyService propertyService = ServiceLocator.Property;
         // The presence of the orientation key, which the Orientation setter writes, selects
         // restoring from stored values instead of first-run defaults.
         bool loadConfig = propertyService.IsDefined(SplitTabModel.ORIENTATION);

         //get conditions from properties
         _isSingleView = propertyService.Get<bool>(SplitTabModel.SINGLE_VIEW, false);
         // The backing fields are assigned directly, bypassing the setters, so nothing is written
         // back and no change notices fire during construction.
         _isFirstSplit = propertyService.Get<bool>(SplitTabModel.FIRST_SPLIT, false);
         _isLastSplit = propertyService.Get<bool>(SplitTabModel.LAST_SPLIT, false);
         _orientation = propertyService.Get<Orientation>(SplitTabModel.ORIENTATION, Orientation.Horizontal);

         //get gridlengths from properties
         _NSplitLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.NSPLIT_LENGTH, 1.0), GridUnitType.Star);
         // Each size defaults to 1 star when unset, so without stored values every pair of halves
         // or corners gets equal shares.
         _SSplitLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.SSPLIT_LENGTH, 1.0), GridUnitType.Star);
         _WSplitLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.WSPLIT_LENGTH, 1.0), GridUnitType.Star);
         _ESplitLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.ESPLIT_LENGTH, 1.0), GridUnitType.Star);
         _NFirstLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.NFIRST_LENGTH, 1.0), GridUnitType.Star);
         _SFirstLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.SFIRST_LENGTH, 1.0), GridUnitType.Star);
         _WFirstLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.WFIRST_LENGTH, 1.0), GridUnitType.Star);
         _EFirstLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.EFIRST_LENGTH, 1.0), GridUnitType.Star);
         _NLastLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.N_LAST_LENGTH, 1.0), GridUnitType.Star);
         _SLastLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.S_LAST_LENGTH, 1.0), GridUnitType.Star);
         _WLastLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.W_LAST_LENGTH, 1.0), GridUnitType.Star);
         _ELastLength = new GridLength(
            propertyService.Get<double>(SplitTabModel.E_LAST_LENGTH, 1.0), GridUnitType.Star);

         #region Panel Initialization

         if (loadConfig)
         {
            //load panels via properties
            string[] panelArray = null;
            // Null when no order was ever stored; otherwise, for example, "A,B,C" splits into
            // three names, each matched exactly against panel names.
            string panelOrder = propertyService.Get<string>(SplitTabModel.PANEL_ORDER);
            if (panelOrder != null)
            {
               panelArray = panelOrder.Split(new char[] { ',' });
            }

            //unlikely, but let's cover this anyway
            if (panelOrder == null)
            {
               //load the panels
               foreach (KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition> panel in panels)
               {
                  // Without an order, every supplied panel is made visible at its stored corner,
                  // falling back to the corner it was supplied with.
                  SplitTabLayout.CornerPosition cp = propertyService.Get<SplitTabLayout.CornerPosition>(
                     SPLIT_TAB + panel.Key.Name.Replace(" ", "") + "Pos", panel.Value);
                  AddPanel(panel.Key, cp, true);
               }
            }
            else
            {
               //load the panels, but in order, visible ones first
               bool[] panelCheck = new bool[panels.Length];
               // Names are visited in stored order, so each corner and side collection receives
               // its panels in the saved sequence, which restores tab order.
               for (int ip = 0; ip < panelArray.Length; ip++)
               {
                  for (int jp = 0; jp < panels.Length; jp++)
                  {
                     // panelCheck stops a panel being added twice when its name repeats in the
                     // stored list, since _panels.Add throws on a duplicate key.
                     if (panelCheck[jp] == false && panels[jp].Key.Name == panelArray[ip])
                     {
                        panelCheck[jp] = true;

                        // The stored corner wins over the supplied default: a panel supplied at NW
                        // but last moved to SE comes back at SE.
                        SplitTabLayout.CornerPosition cp = propertyService.Get<SplitTabLayout.CornerPosition>(
                           SPLIT_TAB + panels[jp].Key.Name.Replace(" ", "") + "Pos", panels[jp].Value);
                        AddPanel(panels[jp].Key, cp, true);
                     }
                  }
               }
               
               //load the panels we missed that have never been defined
               for (int ipe = 0; ipe < panelCheck.Length; ipe++)
               {
                  // Panels absent from the stored list are registered hidden, at their stored or
                  // default corner, so they can still be shown later.
                  if (!panelCheck[ipe])
                  {
                     SplitTabLayout.CornerPosition cp = propertyService.Get<SplitTabLayout.CornerPosition>(
                        SPLIT_TAB + panels[ipe].Key.Name.Replace(" ", "") + "Pos", panels[ipe].Value);
                     AddPanel(panels[ipe].Key, cp, false);
                  }
               }
            }
         }
         else
         {
            //set the panels to defaults, only the first one visible
            for (int ip = 0; ip < panels.Length; ip++)
            {
               // First run: every panel goes to its supplied corner, and only panels[0] is made
               // visible.
               AddPanel(panels[ip].Key, panels[ip].Value, ip == 0);
            }
         }

         #endregion

         //Load Predefined Layouts
         //using type converter to load from properties, add to PredefinedLayouts
         SplitTabLayoutConverter converter = new SplitTabLayoutConverter();
         // Predefined layout keys are numbered from 1, so the first lookup uses index 1.
         int index = 1;
         string loadValue = null;
         // The loop ends at the first index whose lookup returns null, so a layout stored after a
         // gap in the numbering is never read.
         while ((loadValue =
                 UnifiedGUI.Services.ServiceLocator.SolreliaProps.GetProperty(PREDEFINED_LAYOUT + index.ToString())) != null)
         {
            SplitTabLayout layout = (SplitTabLayout)converter.ConvertFrom(
               null, null, loadValue);

            // A layout that converts to null is skipped, but the index still advances, so it does
            // not end the loop.
            if (layout != null)
            {
               SharedData.PredefinedLayouts.Add(layout);
            }
            index++;
         }

         //Load Custom Layouts
         //load each member until one is not defined
         index = 1;
         SplitTabLayout member;
         // Saved layouts are read as typed values from the main property service under
         // CUSTOM_LAYOUT plus 1, 2 and so on, until the first missing index.
         while ((member = propertyService.Get<SplitTabLayout>(CUSTOM_LAYOUT + index.ToString())) != null)
         {
            SharedData.CustomLayouts.Add(member);
            index++;
         }

         //if this is a first run, let's pick a better default layout to show
         if (loadConfig == false && SharedData.PredefinedLayouts.Count > 0)
         {
            // On a first run with at least one predefined layout, the first one replaces the
            // single-visible-panel default. It shows the panels it names, hides the rest, and
            // persists its flags and sizes.
            SetLayout(SharedData.PredefinedLayouts[0]);
         }
         else
         {
            // Otherwise the restored flags are reconciled with where the panels actually ended up,
            // and each shown region gets a selected tab.
            ValidateLayout();
         }
      }

      #endregion

      #region Properties

      /// <summary>
      /// Writing through this property, as with the other layout properties below, persists the
      /// value and raises PropertyChanged; assigning the current value does neither.
      /// </summary>
      public Orientation Orientation
      {
         get { return _orientation; }
         set
         {
            if (value != _orientation)
            {
               _orientation = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<Orientation>(ORIENTATION, _orientation);
               OnPropertyChanged("Orientation");
            }
         }
      }

      /// <summary>
      /// Single view shows every visible panel as tabs of one region, driven by AllPanels and
      /// SelectedSingle; the corners are kept, but they are not shown.
      /// </summary>
      public bool IsSingleView
      {
         get { return _isSingleView; }
         set
         {
            if (value != _isSingleView)
            {
               _isSingleView = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<bool>(SINGLE_VIEW, _isSingleView);
               OnPropertyChanged("IsSingleView");
            }
         }
      }

      public bool IsFirstSplit
      {
         get { return _isFirstSplit; }
         set
         {
            if (value != _isFirstSplit)
            {
               _isFirstSplit = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<bool>(FIRST_SPLIT, _isFirstSplit);
               OnPropertyChanged("IsFirstSplit");
            }
         }
      }

      public bool IsLastSplit
      {
         get { return _isLastSplit; }
         set
         {
            if (value != _isLastSplit)
            {
               _isLastSplit = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<bool>(LAST_SPLIT, _isLastSplit);
               OnPropertyChanged("IsLastSplit");
            }
         }
      }

      /// <summary>
      /// Only the numeric Value is saved; the constructor always rebuilds a star length from it.
      /// </summary>
      public GridLength NSplitLength
      {
         get { return _NSplitLength; }
         set
         {
            if (value != _NSplitLength)
            {
               _NSplitLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(NSPLIT_LENGTH, _NSplitLength.Value);
               OnPropertyChanged("NSplitLength");
            }
         }
      }

      public GridLength SSplitLength
      {
         get { return _SSplitLength; }
         set
         {
            if (value != _SSplitLength)
            {
               _SSplitLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(SSPLIT_LENGTH, _SSplitLength.Value);
               OnPropertyChanged("SSplitLength");
            }
         }
      }

      public GridLength WSplitLength
      {
         get { return _WSplitLength; }
         set
         {
            if (value != _WSplitLength)
            {
               _WSplitLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(WSPLIT_LENGTH, _WSplitLength.Value);
               OnPropertyChanged("WSplitLength");
            }
         }
      }

      public GridLength ESplitLength
      {
         get { return _ESplitLength; }
         set
         {
            if (value != _ESplitLength)
            {
               _ESplitLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(ESPLIT_LENGTH, _ESplitLength.Value);
               OnPropertyChanged("ESplitLength");
            }
         }
      }

      public GridLength NFirstLength
      {
         get { return _NFirstLength; }
         set
         {
            if (value != _NFirstLength)
            {
               _NFirstLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(NFIRST_LENGTH, _NFirstLength.Value);
               OnPropertyChanged("NFirstLength");
            }
         }
      }

      public GridLength SFirstLength
      {
         get
         {
            return _SFirstLength;
         }
         set
         {
            if (value != _SFirstLength)
            {
               _SFirstLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(SFIRST_LENGTH, _SFirstLength.Value);
               OnPropertyChanged("SFirstLength");
            }
         }
      }

      public GridLength WFirstLength
      {
         get
         {
            return _WFirstLength;
         }
         set
         {
            if (value != _WFirstLength)
            {
               _WFirstLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(WFIRST_LENGTH, _WFirstLength.Value);
               OnPropertyChanged("WFirstLength");
            }
         }
      }

      public GridLength EFirstLength
      {
         get
         {
            return _EFirstLength;
         }
         set
         {
            if (value != _EFirstLength)
            {
               _EFirstLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(EFIRST_LENGTH, _EFirstLength.Value);
               OnPropertyChanged("EFirstLength");
            }
         }
      }

      public GridLength NLastLength
      {
         get
         {
            return _NLastLength;
         }
         set
         {
            if (value != _NLastLength)
            {
               _NLastLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(N_LAST_LENGTH, _NLastLength.Value);
               OnPropertyChanged("NLastLength");
            }
         }
      }

      public GridLength SLastLength
      {
         get
         {
            return _SLastLength;
         }
         set
         {
            if (value != _SLastLength)
            {
               _SLastLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(S_LAST_LENGTH, _SLastLength.Value);
               OnPropertyChanged("SLastLength");
            }
         }
      }

      public GridLength WLastLength
      {
         get
         {
            return _WLastLength;
         }
         set
         {
            if (value != _WLastLength)
            {
               _WLastLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(W_LAST_LENGTH, _WLastLength.Value);
               OnPropertyChanged("WLastLength");
            }
         }
      }

      public GridLength ELastLength
      {
         get
         {
            return _ELastLength;
         }
         set
         {
            if (value != _ELastLength)
            {
               _ELastLength = value;
               UnifiedGUI.Services.ServiceLocator.Property.Set<double>(E_LAST_LENGTH, _ELastLength.Value);
               OnPropertyChanged("ELastLength");
            }
         }
      }

      //selected panels
      public string SelectedSingle
      {
         // The selection setters only notify; nothing is written to the property service, so
         // selections start empty on each run until ValidateLayout fills them.
         get { return _selectedSingle; }
         set
         {
            if (_selectedSingle != value)
            {
               _selectedSingle = value;
               OnPropertyChanged("SelectedSingle");
            }
         }
      }

      public string SelectedNE
      {
         get { return _selectedNE; }
         set
         {
            if (_selectedNE != value)
            {
               _selectedNE = value;
               OnPropertyChanged("SelectedNE");
            }
         }
      }

      public string SelectedNW
      {
         get { return _selectedNW; }
         set
         {
            if (_selectedNW != value)
            {
               _selectedNW = value;
               OnPropertyChanged("SelectedNW");
            }
         }
      }

      public string SelectedSE
      {
         get { return _selectedSE; }
         set
         {
            if (_selectedSE != value)
            {
               _selectedSE = value;
               OnPropertyChanged("SelectedSE");
            }
         }
      }

      public string SelectedSW
      {
         get { return _selectedSW; }
         set
         {
            if (_selectedSW != value)
            {
               _selectedSW = value;
               OnPropertyChanged("SelectedSW");
            }
         }
      }

      public string SelectedN
      {
         get { return _selectedN; }
         set
         {
            if (_selectedN != value)
            {
               _selectedN = value;
               OnPropertyChanged("SelectedN");
            }
         }
      }

      public string SelectedS
      {
         get { return _selectedS; }
         set
         {
            if (_selectedS != value)
            {
               _selectedS = value;
               OnPropertyChanged("SelectedS");
            }
         }
      }

      public string SelectedE
      {
         get { return _selectedE; }
         set
         {
            if (_selectedE != value)
            {
               _selectedE = value;
               OnPropertyChanged("SelectedE");
            }
         }
      }

      public string SelectedW
      {
         get { return _selectedW; }
         set
         {
            if (_selectedW != value)
            {
               _selectedW = value;
               OnPropertyChanged("SelectedW");
            }
         }
      }

      #endregion

      #region Bound Control Commands

      /// <summary>
      /// Panels keep their corners in single view, so only the flag changes. ValidateLayout then
      /// makes sure SelectedSingle names a visible panel, and SetPanelOrder saves the order that
      /// AllPanels holds.
      /// </summary>
      public void OnSingleView()
      {
         //because we have only if split logic, we do not need to move panels around, but reset those conditions
         IsSingleView = true;
         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Builds a two-column layout (vertical, no sub-splits, equal 1:1 widths) from every
      /// registered panel at its current corner, and applies it with SetLayout.
      /// </summary>
      public void OnEWLayout()
      {
         // Sized from _panels, so hidden panels are included as well; SetLayout shows every panel
         // a layout names, so this makes all registered panels visible.
         Tuple<string, SplitTabLayout.CornerPosition>[] panelMap = new Tuple<string, SplitTabLayout.CornerPosition>[_panels.Count];

         //make sure there are panels on both sides, if not move one from one side to the other.
         if (EPanels.Count == 0)
         {
            // Moving the last panel of the other column first keeps both columns non-empty, so
            // ValidateLayout does not collapse the vertical layout; this needs at least one
            // visible panel.
            MovePanel_E(WPanels[WPanels.Count - 1]);
         }
         else if (WPanels.Count == 0)
         {
            MovePanel_W(EPanels[EPanels.Count - 1]);
         }

         // ElementAt walks the dictionary's enumeration order on each pass, so the map follows
         // that order rather than any tab order.
         for (int ip = 0; ip < _panels.Count; ip++)
         {
            panelMap[ip] = new Tuple<string, SplitTabLayout.CornerPosition>(_panels.ElementAt(ip).Key.Name, _panels.ElementAt(ip).Value);
         }

         // Arguments are name, panel map, single view, first split, last split, horizontal and
         // sizes, in the order SaveLayout passes them; horizontal false makes this a west/east
         // split.
         SetLayout(new SplitTabLayout("EW", panelMap, false, false, false, false, new double[] { 1, 1 })); 
      }

      /// <summary>
      /// Two-row counterpart of OnEWLayout: it makes sure both north and south hold a panel, then
      /// applies a horizontal layout with no sub-splits and 1:1 heights.
      /// </summary>
      public void OnNSLayout()
      {
         Tuple<string, SplitTabLayout.CornerPosition>[] panelMap = new Tuple<string, SplitTabLayout.CornerPosition>[_panels.Count];

         //make sure there are panels on both sides, if not move one from one side to the other.
         if (NPanels.Count == 0)
         {
            MovePanel_N(SPanels[SPanels.Count - 1]);
         }
         else if (SPanels.Count == 0)
         {
            MovePanel_S(NPanels[NPanels.Count - 1]);
         }

         for (int ip = 0; ip < _panels.Count; ip++)
         {
            panelMap[ip] = new Tuple<string, SplitTabLayout.CornerPosition>(_panels.ElementAt(ip).Key.Name, _panels.ElementAt(ip).Value);
         }

         SetLayout(new SplitTabLayout("NS", panelMap, false, false, false, true, new double[] { 1, 1 })); 
      }

      /// <summary>
      /// Builds a vertical layout with both columns divided, so all four corners should hold a
      /// panel before SetLayout runs; each empty corner receives the last panel of another
      /// collection.
      /// </summary>
      public void OnVLayout()
      {
         Tuple<string, SplitTabLayout.CornerPosition>[] panelMap = new Tuple<string, SplitTabLayout.CornerPosition>[_panels.Count];

         // An east column with fewer than two panels cannot fill both NE and SE itself, so its
         // empty corners are filled from the west side; the else branch does the same for a thin
         // west column.
         if (EPanels.Count < 2)
         {
            //top half, empty, fill it
            if (NEPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (NWPanels.Count > 1)
               {
                  MovePanel_NE(NWPanels[NWPanels.Count - 1]);
               }
               else
               {
                  MovePanel_NE(SWPanels[SWPanels.Count - 1]);
               }
            }

            //bottom half, empty, fill it with one of the panels that is already there.
            if (SEPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (SWPanels.Count > 1)
               {
                  MovePanel_SE(SWPanels[SWPanels.Count - 1]);
               }
               else
               {
                  MovePanel_SE(NWPanels[NWPanels.Count - 1]);
               }
            }
         }
         else if (WPanels.Count < 2)
         {
            //top half, empty, fill it
            if (NWPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (NEPanels.Count > 1)
               {
                  MovePanel_NW(NEPanels[NEPanels.Count - 1]);
               }
               else
               {
                  MovePanel_NW(SEPanels[SEPanels.Count - 1]);
               }
            }

            //bottom half, empty, fill it with one of the panels that is already there.
            if (SWPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (SEPanels.Count > 1)
               {
                  MovePanel_SW(SEPanels[SEPanels.Count - 1]);
               }
               else
               {
                  MovePanel_SW(NEPanels[NEPanels.Count - 1]);
               }
            }
         }

         //if either first or last split is empty, move the one over
         if (NEPanels.Count == 0)
         {
            // After the side-based filling, an empty corner is filled from the other corner of the
            // same column; NE empty with SE={A,B}, for example, moves B up to NE.
            MovePanel_NE(SEPanels[SEPanels.Count - 1]);
         }
         else if (SEPanels.Count == 0)
         {
            MovePanel_SE(NEPanels[NEPanels.Count - 1]);
         }

         if (NWPanels.Count == 0)
         {
            MovePanel_NW(SWPanels[SWPanels.Count - 1]);
         }
         else if (SWPanels.Count == 0)
         {
            MovePanel_SW(NWPanels[NWPanels.Count - 1]);
         }

         for (int ip = 0; ip < _panels.Count; ip++)
         {
            panelMap[ip] = new Tuple<string, SplitTabLayout.CornerPosition>(_panels.ElementAt(ip).Key.Name, _panels.ElementAt(ip).Value);
         }

         // Sizes in SetLayout's vertical order are west 1, east 1, NFirst 4, SFirst 3, NLast 1,
         // SLast 1, so the west column's north corner gets 4/7 of its height.
         SetLayout(new SplitTabLayout("V", panelMap, false, true, true, false, new double[] { 1, 1, 4, 3, 1, 1 })); 
      }

      /// <summary>
      /// Horizontal counterpart of OnVLayout: it fills all four corners so that both rows can be
      /// divided, then applies a layout with both sub-splits on.
      /// </summary>
      public void OnHLayout()
      {
         Tuple<string, SplitTabLayout.CornerPosition>[] panelMap = new Tuple<string, SplitTabLayout.CornerPosition>[_panels.Count];

         // A north row with fewer than two panels cannot fill NE and NW itself, so its empty
         // corners take panels from the south side; the else branch does the same for a thin south
         // row.
         if (NPanels.Count < 2)
         {
            if (NEPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (SEPanels.Count > 1)
               {
                  MovePanel_NE(SEPanels[SEPanels.Count - 1]);
               }
               else
               {
                  MovePanel_NE(SWPanels[SWPanels.Count - 1]);
               }
            }

            if (NWPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (SWPanels.Count > 1)
               {
                  MovePanel_NW(SWPanels[SWPanels.Count - 1]);
               }
               else
               {
                  MovePanel_NW(SEPanels[SEPanels.Count - 1]);
               }
            }
         }
         else if (SPanels.Count < 2)
         {
            if (SWPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (NWPanels.Count > 1)
               {
                  MovePanel_SW(NWPanels[NWPanels.Count - 1]);
               }
               else
               {
                  MovePanel_SW(NEPanels[NEPanels.Count - 1]);
               }
            }

            if (SEPanels.Count == 0)
            {
               //one way or the other fill both corners, by moving a panel we already know is there
               if (NEPanels.Count > 1)
               {
                  MovePanel_SE(NEPanels[NEPanels.Count - 1]);
               }
               else
               {
                  MovePanel_SE(NWPanels[NWPanels.Count - 1]);
               }
            }
         }

         //if either first or last split is empty, move the one over
         if (NEPanels.Count == 0)
         {
            // Any corner still empty is filled from the other corner of its row, using that
            // corner's last panel.
            MovePanel_NE(NWPanels[NWPanels.Count - 1]);
         }
         else if (NWPanels.Count == 0)
         {
            MovePanel_NW(NEPanels[NEPanels.Count - 1]);
         }

         if (SEPanels.Count == 0)
         {
            MovePanel_SE(SWPanels[SWPanels.Count - 1]);
         }
         else if (SWPanels.Count == 0)
         {
            MovePanel_SW(SEPanels[SEPanels.Count - 1]);
         }

         for (int ip = 0; ip < _panels.Count; ip++)
         {
            panelMap[ip] = new Tuple<string, SplitTabLayout.CornerPosition>(_panels.ElementAt(ip).Key.Name, _panels.ElementAt(ip).Value);
         }

         // Horizontal order is north 4, south 3, WFirst 1, EFirst 1, WLast 4, ELast 3, so the
         // north row takes 4/7 of the height and the south row's west corner takes 4/7 of its
         // width.
         SetLayout(new SplitTabLayout("H", panelMap, false, true, true, true, new double[] { 4, 3, 1, 1, 4, 3 })); 
      }

      /// <summary>
      /// True only when exactly one registered panel, visible or hidden, has this name; Single
      /// throws for none or several, and the catch turns that into false.
      /// </summary>
      public bool HasPanel(string name)
      {
         try
         {
            KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition> val = _panels.Where(p => p.Key.Name == name).Single();
            return true;
         }
         catch
         {

         }
         return false;
      }

      /// <summary>
      /// Finds the panel by name, optionally shows it and selects its tab in whichever region now
      /// displays its corner, then passes args to the panel and returns what ProcessArgs returns,
      /// or null.
      /// </summary>
      public object ActivatePanel(string name, bool makeVisible, object[] args)
      {
         KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition> val;
         try
         {
            // Zero or several matches make Single throw; that is logged, and the call returns null
            // without touching the layout.
            val = _panels.Where(p => p.Key.Name == name).Single();
         }
         catch
         {
            UnifiedGUI.Services.ServiceLocator.Log.Debug("Failed to locate panel: " + name);
            return null;
         }

         if (makeVisible)
         {
            if (SharedData.VisiblePanels.Contains(name) == false)
            {
               // ShowPanel calls back into ActivatePanel without args once the panel is visible;
               // that inner call finds the name in VisiblePanels, so it only selects the tab.
               ShowPanel(val.Key.Name, true);
            }

            if (_isSingleView)
            {
               SelectedSingle = name;
            }
            else
            {
               // A corner appears as its own region only when its half is divided; otherwise it is
               // part of the side collection for the current orientation. For example, vertical
               // with only the first split on shows a panel at NE in the east column, so SelectedE
               // is set.
               switch (val.Value)
               {
                  // NW is in the first half under either orientation, so only IsFirstSplit decides
                  // whether it is shown on its own.
                  case SplitTabLayout.CornerPosition.NW:
                     if (_isFirstSplit)
                     {
                        SelectedNW = name;
                     }
                     else if (_orientation == Orientation.Horizontal)
                     {
                        SelectedN = name;
                     }
                     else
                     {
                        SelectedW = name;
                     }
                     break;
                  // NE lies in the north half when horizontal, so the first split decides; when
                  // vertical it lies in the east half, so the last split decides.
                  case SplitTabLayout.CornerPosition.NE:
                     if (_orientation == Orientation.Horizontal)
                     {
                        if (_isFirstSplit)
                        {
                           SelectedNE = name;
                        }
                        else
                        {
                           SelectedN = name;
                        }
                     }
                     else // _orientation == Orientation.Vertical
                     {
                        if (_isLastSplit)
                        {
                           SelectedNE = name;
                        }
                        else
                        {
                           SelectedE = name;
                        }
                     }
                     break;
                  // SW mirrors NE: the last split decides when horizontal, and the first split
                  // decides when vertical.
                  case SplitTabLayout.CornerPosition.SW:
                     if (_orientation == Orientation.Horizontal)
                     {
                        if (_isLastSplit)
                        {
                           SelectedSW = name;
                        }
                        else
                        {
                           SelectedS = name;
                        }
                     }
                     else // _orientation == Orientation.Vertical
                     {
                        if (_isFirstSplit)
                        {
                           SelectedSW = name;
                        }
                        else
                        {
                           SelectedW = name;
                        }
                     }
                     break;
                  // SE is in the last half under either orientation, so only IsLastSplit decides
                  // whether it is shown on its own.
                  case SplitTabLayout.CornerPosition.SE:
                     if (_isLastSplit)
                     {
                        SelectedSE = name;
                     }
                     else if (_orientation == Orientation.Horizontal)
                     {
                        SelectedS = name;
                     }
                     else
                     {
                        SelectedE = name;
                     }
                     break;
               }
            }
         }
         // Args are processed even when makeVisible is false; an exception from the panel is
         // logged and turned into a null result.
         if (args != null)
         {
            try { return val.Key.ProcessArgs(args); }
            catch (Exception ex)
            {
               UnifiedGUI.Services.ServiceLocator.Log.Exception("Failed to process panel args", ex);
            }
         }
         return null;
      }


      #endregion

      #region Top Menu Commands

      public void OnLayout(object param)
      {
         // The menu parameter is expected to be an ISplitTabLayout, which is applied as a whole
         // through SetLayout.
         ISplitTabLayout layout = param as ISplitTabLayout;
         SetLayout(layout);
      }

      /// <summary>
      /// Captures the current layout under the given name in the shape SetLayout reads: panel names
      /// with corners in display order, the three flags, the orientation and the sizes. It then
      /// appends the layout to the shared list and persists it.
      /// </summary>
      public void SaveLayout(string name)
      {
         double[] gridLengths = null;
         List<Tuple<string, SplitTabLayout.CornerPosition>> newPanelMap = new List<Tuple<string, SplitTabLayout.CornerPosition>>();

         // In single view no sizes are kept (gridLengths stays null), and panels are listed in
         // AllPanels order.
         if (this.IsSingleView)
         {
            foreach (ISplitPanel panel in this.AllPanels)
            {
               newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
            }
         }
         else
         {
            //These first two always exist, in order of appearance if split exists
            gridLengths = new double[2 + (this.IsFirstSplit ? 2 : 0) + (this.IsLastSplit ? 2 : 0)];

            //check the orientation and if first and last splits exist
            bool isVertical = this.Orientation.Equals(Orientation.Vertical);

            // The sizes array holds the two main halves at 0 and 1, plus two entries per divided
            // half; a divided first half always takes 2 and 3. Horizontal with only the last
            // split, for example, gives 4 entries: north, south, WLast, ELast.
            if (this.IsFirstSplit) //these four always in order of appearance
            {
               if (isVertical)
               {
                  foreach (ISplitPanel panel in this.NWPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  foreach (ISplitPanel panel in this.SWPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  // Vertical: NW then SW panels are listed, the west column width goes to index 0,
                  // and its corner heights go to 2 and 3.
                  gridLengths[0] = WSplitLength.Value;
                  gridLengths[2] = NFirstLength.Value;
                  gridLengths[3] = SFirstLength.Value;
               }
               else
               {
                  foreach (ISplitPanel panel in this.NWPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  foreach (ISplitPanel panel in this.NEPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[0] = NSplitLength.Value;
                  gridLengths[2] = WFirstLength.Value;
                  gridLengths[3] = EFirstLength.Value;
               }
            }
            else
            {
               // Undivided first half: the whole west or north side is listed, and only its main
               // size is stored.
               if (isVertical)
               {
                  foreach (ISplitPanel panel in this.WPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[0] = WSplitLength.Value;
               }
               else
               {
                  foreach (ISplitPanel panel in this.NPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[0] = NSplitLength.Value;
               }
            }

            if (this.IsLastSplit)
            {
               if (isVertical)
               {
                  foreach (ISplitPanel panel in this.NEPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  foreach (ISplitPanel panel in this.SEPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[1] = ESplitLength.Value;
                  // Last-split sizes follow the first split's pair when that exists, and take its
                  // place otherwise: indexes 4 and 5 with a first split, 2 and 3 without.
                  gridLengths[(IsFirstSplit ? 4 : 2)] = NLastLength.Value;
                  gridLengths[(IsFirstSplit ? 5 : 3)] = SLastLength.Value;
               }
               else
               {
                  foreach (ISplitPanel panel in this.SWPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  foreach (ISplitPanel panel in this.SEPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[1] = SSplitLength.Value;
                  gridLengths[IsFirstSplit ? 4 : 2] = WLastLength.Value;
                  gridLengths[IsFirstSplit ? 5 : 3] = ELastLength.Value;
               }
            }
            else
            {
               if (isVertical)
               {
                  foreach (ISplitPanel panel in this.EPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[1] = ESplitLength.Value;
               }
               else
               {
                  foreach (ISplitPanel panel in this.SPanels)
                  {
                     newPanelMap.Add(new Tuple<string, SplitTabLayout.CornerPosition>(panel.Name, _panels[panel]));
                  }
                  gridLengths[1] = SSplitLength.Value;
               }
            }
         }

         //now that we have the main conditions, create a model, add to model, set the property
         SplitTabLayout model = new SplitTabLayout(name, newPanelMap.ToArray(), IsSingleView,
            IsFirstSplit, IsLastSplit, Orientation.Equals(Orientation.Horizontal), gridLengths);

         // Appending first makes Count equal to this layout's 1-based number; with three layouts
         // already listed, it is stored under CUSTOM_LAYOUT plus 4, the numbering the constructor
         // reads.
         SharedData.CustomLayouts.Add(model);

         UnifiedGUI.Services.ServiceLocator.Property.Set<SplitTabLayout>(
            SplitTabModel.CUSTOM_LAYOUT + SharedData.CustomLayouts.Count.ToString(), model);
         UnifiedGUI.Services.ServiceLocator.Status.StatusMessage(
            "Saved Custom Layout: " + name);
      }

      #endregion

      #region Panel Move Commands

      /// <summary>
      /// Switches to a north/south split after making sure neither row is empty, then lets
      /// ValidateLayout settle the sub-splits and selections and saves the order. With only one
      /// visible panel, the other row ends up empty and ValidateLayout turns on single view.
      /// </summary>
      public void OnHorizontal()
      {
         Orientation = Orientation.Horizontal;

         //if one of the N or S sets is empty, move a panel over.
         if (NPanels.Count == 0)
         {
            MovePanel_N(SPanels[SPanels.Count - 1]);
         }
         else if (SPanels.Count == 0)
         {
            MovePanel_S(NPanels[NPanels.Count - 1]);
         }

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Column counterpart of OnHorizontal: it sets Vertical, keeps both columns non-empty by
      /// moving the last panel across, then validates and saves the order.
      /// </summary>
      public void OnVertical()
      {
         Orientation = Orientation.Vertical;

         //if one of the E or W sets is empty, move a panel over.
         if (EPanels.Count == 0)
         {
            MovePanel_E(WPanels[WPanels.Count - 1]);
         }
         else if (WPanels.Count == 0)
         {
            MovePanel_W(EPanels[EPanels.Count - 1]);
         }

         //whatever happens with sub panels, snap back to what we want.
         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// param is an object array of the region's collection and the panel. Only that collection is
      /// reordered, so the other collections holding the panel keep their order; SetPanelOrder then
      /// stores the order of the regions shown.
      /// </summary>
      public void OnShiftLeft(object param)
      {
         object[] p = param as object[];
         ObservableCollection<ISplitPanel> collection = (p[0] as ObservableCollection<ISplitPanel>);
         int index = collection.IndexOf((p[1] as ISplitPanel));
         collection.Move(index, index - 1);

         SetPanelOrder();
      }

      /// <summary>
      /// Allows the shift only when the panel sits past the first position; a panel missing from
      /// the collection gives IndexOf -1, which returns false.
      /// </summary>
      public bool CanShiftLeft(object param)
      {
         object[] p = param as object[];
         ObservableCollection<ISplitPanel> collection = (p[0] as ObservableCollection<ISplitPanel>);
         ISplitPanel thePanel = (p[1] as ISplitPanel);

         if (collection.IndexOf(thePanel) > 0)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Moves the panel one place later in the given collection only; CanShiftRight keeps this
      /// from being tried on the last entry.
      /// </summary>
      public void OnShiftRight(object param)
      {
         object[] p = param as object[];
         ObservableCollection<ISplitPanel> collection = (p[0] as ObservableCollection<ISplitPanel>);
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         int index = collection.IndexOf(thePanel);
         collection.Move(index, index + 1);

         SetPanelOrder();
      }

      /// <summary>
      /// True when the index is below Count - 1, for example index 1 in a collection of three.
      /// </summary>
      public bool CanShiftRight(object param)
      {
         object[] p = param as object[];
         ObservableCollection<ISplitPanel> collection = (p[0] as ObservableCollection<ISplitPanel>);
         ISplitPanel thePanel = (p[1] as ISplitPanel);

         if (collection.IndexOf(thePanel) < (collection.Count - 1))
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Moves the panel into the north row on its own west/east side, then shows two rows with the
      /// north row undivided. Leaving single view sends every other north panel south, so with A,
      /// B, C all at NW, moving B leaves north {B} and SW {A, C}.
      /// </summary>
      public void OnMoveN(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_N(thePanel);

         if (IsSingleView)
         {
            // Walks backward because MovePanel_S removes each moved panel from NPanels, which
            // would shift later entries under a forward index.
            for (int ip = NPanels.Count - 1; ip >= 0; ip--)
            {
               if (!(NPanels[ip]).Equals(thePanel))
               {
                  MovePanel_S(NPanels[ip]);
               }
            }
            this.IsSingleView = false;
         }

         // IsLastSplit is left as it is, so a divided south row stays divided.
         this.Orientation = Orientation.Horizontal;
         this.IsFirstSplit = false;

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Mirror of OnMoveN for the south row: in single view the other south panels go north, and
      /// the south row is left undivided.
      /// </summary>
      public void OnMoveS(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_S(thePanel);

         if (IsSingleView)
         {
            for (int ip = SPanels.Count - 1; ip >= 0; ip--)
            {
               if (!(SPanels[ip]).Equals(thePanel))
               {
                  MovePanel_N(SPanels[ip]);
               }
            }
            this.IsSingleView = false;
         }

         this.Orientation = Orientation.Horizontal;
         this.IsLastSplit = false;

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Moves the panel to the east column and shows two columns with the east one undivided; in
      /// single view the other east panels are sent west, leaving this panel alone in the east.
      /// </summary>
      public void OnMoveE(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_E(thePanel);

         if (IsSingleView)
         {
            for (int ip = EPanels.Count - 1; ip >= 0; ip--)
            {
               if (!(EPanels[ip]).Equals(thePanel))
               {
                  MovePanel_W(EPanels[ip]);
               }
            }
            this.IsSingleView = false;
         }

         this.Orientation = Orientation.Vertical;
         this.IsLastSplit = false;
         

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Mirror of OnMoveE for the west column: in single view the other west panels go east, and
      /// the west column is left undivided.
      /// </summary>
      public void OnMoveW(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_W(thePanel);

         if (IsSingleView)
         {
            for (int ip = WPanels.Count - 1; ip >= 0; ip--)
            {
               if (!(WPanels[ip]).Equals(thePanel))
               {
                  MovePanel_E(WPanels[ip]);
               }
            }
            this.IsSingleView = false;
         }

         this.Orientation = Orientation.Vertical;
         this.IsFirstSplit = false;

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Places the panel at NW and, if the first half is not yet divided, divides it with this
      /// panel alone in NW. The other west panels go to SW when vertical, or the other north panels
      /// go to NE when horizontal. If no other panel was in that half, the second corner stays
      /// empty and ValidateLayout turns the split back off.
      /// </summary>
      public void OnMoveNW(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_NW(thePanel);

         //move all other panels to the other square
         if (IsFirstSplit == false)
         {
            if (Orientation.Equals(Orientation.Vertical))
            {
               for (int ip = WPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(WPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_S(WPanels[ip]);
                  }
               }
            }
            else
            {
               for (int ip = NPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(NPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_E(NPanels[ip]);
                  }
               }
            }
            this.IsFirstSplit = true;
         }

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// NE belongs to the first half when horizontal and to the last half when vertical, so the
      /// matching split is turned on after moving the rest of that half away. The other north
      /// panels go to NW, or the other east panels go to SE.
      /// </summary>
      public void OnMoveNE(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_NE(thePanel);

         //for N V version, second column has to exist
         //for W H version, second row has to exist
         if (Orientation.Equals(Orientation.Horizontal))
         {
            if (IsFirstSplit == false)
            {
               for (int ip = NPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(NPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_W(NPanels[ip]);
                  }
               }
               this.IsFirstSplit = true;
            }
         }
         else
         {
            if (IsLastSplit == false)
            {
               for (int ip = EPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(EPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_S(EPanels[ip]);
                  }
               }
               this.IsLastSplit = true;
            }
         }

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// SW belongs to the first half when vertical and to the last half when horizontal. The other
      /// west panels go to NW, or the other south panels go to SE, before that split is turned on.
      /// </summary>
      public void OnMoveSW(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_SW(thePanel);

         //for N V version, second column has to exist
         //for W H version, second row has to exist
         if (Orientation.Equals(Orientation.Vertical))
         {
            if (IsFirstSplit == false)
            {
               for (int ip = WPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(WPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_N(WPanels[ip]);
                  }
               }
               this.IsFirstSplit = true;
            }
         }
         else
         {
            if (IsLastSplit == false)
            {
               for (int ip = SPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(SPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_E(SPanels[ip]);
                  }
               }
               this.IsLastSplit = true;
            }
         }

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// SE is in the last half under both orientations; if that half is not yet divided, the other
      /// east panels go to NE (vertical) or the other south panels to SW (horizontal), leaving this
      /// panel alone in SE.
      /// </summary>
      public void OnMoveSE(object param)
      {
         object[] p = param as object[];
         ISplitPanel thePanel = (p[1] as ISplitPanel);
         MovePanel_SE(thePanel);

         if (IsLastSplit == false)
         {
            if (Orientation.Equals(Orientation.Vertical))
            {
               for (int ip = EPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(EPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_N(EPanels[ip]);
                  }
               }
            }
            else
            {
               for (int ip = SPanels.Count - 1; ip >= 0; ip--)
               {
                  if (!(SPanels[ip]).Equals(thePanel))
                  {
                     MovePanel_W(SPanels[ip]);
                  }
               }
            }
            this.IsLastSplit = true;
         }

         ValidateLayout();
         SetPanelOrder();
      }

      /// <summary>
      /// Tells whether a command parameter's first element is the given collection, so a caller can
      /// check which region's collection the command refers to.
      /// </summary>
      public bool IsPanel(object param, ObservableCollection<ISplitPanel> panels)
      {
         object[] p = param as object[];
         return panels.Equals((p[0] as ObservableCollection<ISplitPanel>));
      }

      /// <summary>
      /// Use Panel Name to update panel visibility state.  If the panel is currently
      /// visible and should be hidden, it is removed from the Visible panels and
      /// removed from all panes.
      /// 
      /// Likewise, if the panel is not visibile and should be visible, it is made visible
      /// and added to the list of visible panels.  Then placed within the panel map it
      /// should reside in.
      /// </summary>
      /// <param name="name">panel name, which is one of the panel lists</param>
      /// <param name="isVisible">should this panel be visible or invisible</param>
      public void ShowPanel(string name, bool isVisible, bool validate = true)
      {
         //if the panel is already in its proper visiblity state, do nothing
         if (SharedData.VisiblePanels.Contains(name) != isVisible)
         {
            //dig the panel out of the list
            KeyValuePair<ISplitPanel, SplitTabLayout.CornerPosition> val = _panels.Where(p => p.Key.Name == name).Single();

            // The lookup above throws unless the name matches exactly one registered panel. A
            // shown panel is appended to its corner, its two sides and AllPanels, so it becomes
            // the last tab in each.
            if (isVisible)
            {
               SharedData.VisiblePanels.Add(name);
               if (val.Value.Equals(SplitTabLayout.CornerPosition.NE))
               {
                  NEPanels.Add(val.Key);
                  NPanels.Add(val.Key);
                  EPanels.Add(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.NW))
               {
                  NWPanels.Add(val.Key);
                  NPanels.Add(val.Key);
                  WPanels.Add(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.SE))
               {
                  SEPanels.Add(val.Key);
                  SPanels.Add(val.Key);
                  EPanels.Add(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.SW))
               {
                  SWPanels.Add(val.Key);
                  SPanels.Add(val.Key);
                  WPanels.Add(val.Key);
               }
               AllPanels.Add(val.Key);
            }
            else
            {
               // Hiding removes the panel from every collection it was added to, while its corner
               // in _panels and in storage stays, so showing it again puts it back in the same
               // corner.
               SharedData.VisiblePanels.Remove(name);
               if (val.Value.Equals(SplitTabLayout.CornerPosition.NE))
               {
                  NEPanels.Remove(val.Key);
                  NPanels.Remove(val.Key);
                  EPanels.Remove(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.NW))
               {
                  NWPanels.Remove(val.Key);
                  NPanels.Remove(val.Key);
                  WPanels.Remove(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.SE))
               {
                  SEPanels.Remove(val.Key);
                  SPanels.Remove(val.Key);
                  EPanels.Remove(val.Key);
               }
               else if (val.Value.Equals(SplitTabLayout.CornerPosition.SW))
               {
                  SWPanels.Remove(val.Key);
                  SPanels.Remove(val.Key);
                  WPanels.Remove(val.Key);
               }
               AllPanels.Remove(val.Key);
            }

            // SetLayout passes false so validation waits until the layout's own flags are applied;
            // in every other case validation and the order save follow each single change.
            if (validate)
            {
               ValidateLayout();
               SetPanelOrder();
            }

            // Selecting the new tab comes after validation, so the region is chosen from the
            // settled flags.
            if (isVisible)
            {
               ActivatePanel(name, true, null);
            }
         }
      }

      #endregion

      #region Internal Handling

      /// <summary>
      /// Relies on the assumption that different regions cannot have the same named panel
      /// Collects the name of panels in every region and then stores it as a comma seperated
      /// list at property PANEL_ORDER
      /// </summary>
      private void SetPanelOrder()
      {
         //count up the total and build arrays
         string[] panelOrderStrings = new string[AllPanels.Count<ISplitPanel>()];
         // In single view the stored order is simply AllPanels.
         if (IsSingleView)
         {
            for (int ip = 0; ip < panelOrderStrings.Length; ip++)
            {
               panelOrderStrings[ip] = AllPanels[ip].Name;
            }
         }
         else
         {
            // ipos is the shared write position. The first part and the last part each cover two
            // of the four corners, so together they write every visible panel once and ipos ends
            // at AllPanels.Count. For example, vertical with only the first split, NW={A}, SW={B}
            // and east {C, D}, gives "A,B,C,D".
            int ipos = 0;
            if (IsFirstSplit)
            {
               for (int ip = 0; ip < NWPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = NWPanels[ip].Name;
               }
               // In a divided first half the second corner is NE when horizontal (north row) and
               // SW when vertical (west column).
               if (Orientation == Orientation.Horizontal)
                  for (int ip = 0; ip < NEPanels.Count<ISplitPanel>(); ip++)
                  {
                     panelOrderStrings[ipos++] = NEPanels[ip].Name;
                  }
               else
                  for (int ip = 0; ip < SWPanels.Count<ISplitPanel>(); ip++)
                  {
                     panelOrderStrings[ipos++] = SWPanels[ip].Name;
                  }
            }
            else if (Orientation == Orientation.Horizontal)
            {
               for (int ip = 0; ip < NPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = NPanels[ip].Name;
               }
            }
            else // must be vertical and not first split
            {
               for (int ip = 0; ip < WPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = WPanels[ip].Name;
               }
            }

            // A divided last half lists SW (horizontal) or NE (vertical) first, then SE, which
            // comes last in both cases.
            if (IsLastSplit)
            {
               if (Orientation == Orientation.Horizontal)
               {
                  for (int ip = 0; ip < SWPanels.Count<ISplitPanel>(); ip++)
                  {
                     panelOrderStrings[ipos++] = SWPanels[ip].Name;
                  }
               }
               else
               {
                  for (int ip = 0; ip < NEPanels.Count<ISplitPanel>(); ip++)
                  {
                     panelOrderStrings[ipos++] = NEPanels[ip].Name;
                  }
               }

               for (int ip = 0; ip < SEPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = SEPanels[ip].Name;
               }
            }
            else if (Orientation == Orientation.Horizontal)
            {
               for (int ip = 0; ip < SPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = SPanels[ip].Name;
               }
            }
            else // must be vertical and not last split
            {
               for (int ip = 0; ip < EPanels.Count<ISplitPanel>(); ip++)
               {
                  panelOrderStrings[ipos++] = EPanels[ip].Name;
               }
            }
         }

         Services.ServiceLocator.Property.Set<string>(PANEL_ORDER, string.Join(",", panelOrderStrings));
      }

      /// <summary>
      /// this just handles startup initialization.
      /// </summary>
      private void AddPanel(ISplitPanel panel, SplitTabLayout.CornerPosition pos, bool isVisible)
      {
         // Dictionary.Add throws if the same panel object is registered twice.
         _panels.Add(panel, pos);

         // Hidden panels are only recorded in _panels; visible ones are appended to AllPanels, to
         // their corner and to both touching sides, as in ShowPanel.
         if (isVisible)
         {
            SharedData.VisiblePanels.Add(panel.Name);
            AllPanels.Add(panel);
            switch (pos)
            {
               case SplitTabLayout.CornerPosition.NW:
                  NWPanels.Add(panel);
                  WPanels.Add(panel);
                  NPanels.Add(panel);
                  break;
               case SplitTabLayout.CornerPosition.NE:
                  NEPanels.Add(panel);
                  EPanels.Add(panel);
                  NPanels.Add(panel);
                  break;
               case SplitTabLayout.CornerPosition.SW:
                  SWPanels.Add(panel);
                  WPanels.Add(panel);
                  SPanels.Add(panel);
                  break;
               case SplitTabLayout.CornerPosition.SE:
                  SEPanels.Add(panel);
                  EPanels.Add(panel);
                  SPanels.Add(panel);
                  break;
            }
         }
      }

      /// <summary>
      /// Shows each panel the layout names and moves it into its corner in listed order. Then it
      /// copies the layout's flags, orientation and sizes into the persisted properties, hides
      /// every visible panel the layout does not name, validates and saves the order.
      /// </summary>
      private void SetLayout(ISplitTabLayout layout)
      {
         //set all panels in a predetermined manner first
         //to support indexes at the end
         int[] indexes = new int[9];
         // The indexes array holds the next slot per collection: 0 for AllPanels, 1-4 for NW, NE,
         // SW, SE, 5-6 for N, S and 7-8 for W, E. Each placed panel moves to its slot, so listed
         // panels come first in layout order. For example, B at NE, then A at NW, then C at NE
         // gives NE order B, C and north order B, A, C.
         for (int ip = 0; ip < layout.PanelCount; ip++)
         {
            try
            {
               IEnumerable<ISplitPanel> namedPanels = _panels.Where(p => p.Key.Name == layout.PanelName(ip)).Select(p => p.Key); ;
               // A name that no registered panel has is skipped without logging.
               if (namedPanels.Count<ISplitPanel>() == 0)
               {
                  continue;
               }
               // Single throws if two panels share the name; the catch below logs it and goes on
               // with the next entry.
               ISplitPanel panel = namedPanels.Single<ISplitPanel>();

               //panels used by the layout need to be visible
               if (!AllPanels.Contains(panel))
               {
                  // Showing comes before the move because the MovePanel helpers add to corner and
                  // side collections without checking visibility; validation is deferred until the
                  // layout flags below are in place.
                  ShowPanel(panel.Name, true, false);
               }

               //set index in main panels array in order provided in layout
               SetPanelIndex(panel, AllPanels, indexes[0]++);

               //collect the right corner
               switch (layout.PanelLocation(ip))
               {
                  // The move appends the panel to its new collections before SetPanelIndex looks
                  // it up there; a panel already in that corner is not moved, only reordered.
                  case SplitTabLayout.CornerPosition.NW:
                     MovePanel_NW(panel);
                     SetPanelIndex(panel, NWPanels, indexes[1]++);
                     SetPanelIndex(panel, NPanels, indexes[5]++);
                     SetPanelIndex(panel, WPanels, indexes[7]++);
                     break;
                  case SplitTabLayout.CornerPosition.NE:
                     MovePanel_NE(panel);
                     SetPanelIndex(panel, NEPanels, indexes[2]++);
                     SetPanelIndex(panel, NPanels, indexes[5]++);
                     SetPanelIndex(panel, EPanels, indexes[8]++);
                     break;
                  case SplitTabLayout.CornerPosition.SW:
                     MovePanel_SW(panel);
                     SetPanelIndex(panel, SWPanels, indexes[3]++);
                     SetPanelIndex(panel, SPanels, indexes[6]++);
                     SetPanelIndex(panel, WPanels, indexes[7]++);
                     break;
                  case SplitTabLayout.CornerPosition.SE:
                     MovePanel_SE(panel);
                     SetPanelIndex(panel, SEPanels, indexes[4]++);
                     SetPanelIndex(panel, SPanels, indexes[6]++);
                     SetPanelIndex(panel, EPanels, indexes[8]++);
                     break;
               }
            }
            catch (Exception ex)
            {
               UnifiedGUI.Services.ServiceLocator.Log.Exception(
                  "Failed to process panel: " + layout.PanelName(ip), ex);
               continue;
            }
         }

         //orientation, split condiitons and grid sizes
         this.IsSingleView = layout.IsSingleView;
         // The flags and orientation are set through the properties, so they are persisted as
         // well.
         this.IsFirstSplit = layout.IsFirstSplit;
         this.IsLastSplit = layout.IsLastSplit;
         this.Orientation = (layout.IsHorizontal ? Orientation.Horizontal : Orientation.Vertical);

         //set the grid lengths
         if (this.IsSingleView == false)
         {
            // Sizes are read only outside single view, where SaveLayout stores none. Indexes 0 and
            // 1 are the main halves, 2 and 3 the first split's corners, and the last split's
            // corners are 4 and 5 with a first split, else 2 and 3.
            if (layout.IsHorizontal)
            {
               NSplitLength = new GridLength(layout.GridLengths(0), GridUnitType.Star);
               SSplitLength = new GridLength(layout.GridLengths(1), GridUnitType.Star);
               if (IsFirstSplit)
               {
                  WFirstLength = new GridLength(layout.GridLengths(2), GridUnitType.Star);
                  EFirstLength = new GridLength(layout.GridLengths(3), GridUnitType.Star);
               }
               if (IsLastSplit)
               {
                  WLastLength = new GridLength(layout.GridLengths(IsFirstSplit ? 4 : 2), GridUnitType.Star);
                  ELastLength = new GridLength(layout.GridLengths(IsFirstSplit ? 5 : 3), GridUnitType.Star);
               }
            }
            else
            {
               WSplitLength = new GridLength(layout.GridLengths(0), GridUnitType.Star);
               ESplitLength = new GridLength(layout.GridLengths(1), GridUnitType.Star);
               if (IsFirstSplit)
               {
                  NFirstLength = new GridLength(layout.GridLengths(2), GridUnitType.Star);
                  SFirstLength = new GridLength(layout.GridLengths(3), GridUnitType.Star);
               }
               if (IsLastSplit)
               {
                  NLastLength = new GridLength(layout.GridLengths(IsFirstSplit ? 4 : 2), GridUnitType.Star);
                  SLastLength = new GridLength(layout.GridLengths(IsFirstSplit ? 5 : 3), GridUnitType.Star);
               }
            }
         }

         //now close any panels not needed in layout
         List<string> layoutPanelNames = new List<string>(layout.PanelCount);
         // The names are gathered only to test membership when hiding panels below.
         for (int ip = 0; ip < layout.PanelCount; ip++)
         {
            layoutPanelNames.Add(layout.PanelName(ip));
         }

         // Walks backward because ShowPanel with false removes the name from VisiblePanels,
         // shifting later entries; each such call also validates and saves the order.
         for (int ip = SharedData.VisiblePanels.Count<string>() - 1; ip >= 0; ip--)
         {
            if (!layoutPanelNames.Contains(SharedData.VisiblePanels[ip]))
            {
               ShowPanel(SharedData.VisiblePanels[ip], false);
            }
         }

         //fix layout after show panel
         ValidateLayout();


         //store the panel order
         SetPanelOrder();
      }

      /// <summary>
      /// The panel must already be in the collection, since IndexOf gives -1 otherwise; inside
      /// SetLayout an exception here is logged and that entry skipped.
      /// </summary>
      private void SetPanelIndex(ISplitPanel panel, ObservableCollection<ISplitPanel> panels, int index)
      {
         int oldIndex = panels.IndexOf(panel);
         if (oldIndex != index)
         {
            panels.Move(oldIndex, index);
         }
      }

      #region Moving Panels

      /// <summary>
      /// The one place a corner changes: it updates _panels and persists the corner under the
      /// per-panel key, which the constructor reads on the next start.
      /// </summary>
      private void ChangePanelPosition(ISplitPanel panel, SplitTabLayout.CornerPosition pos)
      {
         _panels[panel] = pos;
         UnifiedGUI.Services.ServiceLocator.Property.Set<SplitTabLayout.CornerPosition>(
            SPLIT_TAB + panel.Name.Replace(" ", "") + "Pos", pos);
      }

      /// <summary>
      /// Moves a south-corner panel to the north corner on the same side (SE to NE, SW to NW),
      /// appending it at the end; a panel already north is left alone. Only the N/S and corner
      /// collections change, since the west/east side stays the same.
      /// </summary>
      private void MovePanel_N(ISplitPanel panel)
      {
         SplitTabLayout.CornerPosition pos = _panels[panel];
         if (pos.Equals(SplitTabLayout.CornerPosition.SE))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.NE);
            SPanels.Remove(panel);
            SEPanels.Remove(panel);
            NPanels.Add(panel);
            NEPanels.Add(panel);
         }
         else if (pos.Equals(SplitTabLayout.CornerPosition.SW))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.NW);
            SPanels.Remove(panel);
            SWPanels.Remove(panel);
            NPanels.Add(panel);
            NWPanels.Add(panel);
         }
      }

      /// <summary>
      /// South counterpart: NE goes to SE and NW to SW, and panels already south are untouched.
      /// </summary>
      private void MovePanel_S(ISplitPanel panel)
      {
         SplitTabLayout.CornerPosition pos = _panels[panel];
         if (pos.Equals(SplitTabLayout.CornerPosition.NE))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.SE);
            NPanels.Remove(panel);
            NEPanels.Remove(panel);
            SPanels.Add(panel);
            SEPanels.Add(panel);
         }
         else if (pos.Equals(SplitTabLayout.CornerPosition.NW))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.SW);
            NPanels.Remove(panel);
            NWPanels.Remove(panel);
            SPanels.Add(panel);
            SWPanels.Add(panel);
         }
      }

      /// <summary>
      /// West-to-east move: NW goes to NE and SW to SE; only the W/E and corner collections change.
      /// </summary>
      private void MovePanel_E(ISplitPanel panel)
      {
         SplitTabLayout.CornerPosition pos = _panels[panel];
         if (pos.Equals(SplitTabLayout.CornerPosition.NW))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.NE);
            WPanels.Remove(panel);
            NWPanels.Remove(panel);
            EPanels.Add(panel);
            NEPanels.Add(panel);
         }
         else if (pos.Equals(SplitTabLayout.CornerPosition.SW))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.SE);
            WPanels.Remove(panel);
            SWPanels.Remove(panel);
            EPanels.Add(panel);
            SEPanels.Add(panel);
         }
      }

      /// <summary>
      /// East-to-west move: NE goes to NW and SE to SW; a panel already west is untouched.
      /// </summary>
      private void MovePanel_W(ISplitPanel panel)
      {
         SplitTabLayout.CornerPosition pos = _panels[panel];
         if (pos.Equals(SplitTabLayout.CornerPosition.NE))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.NW);
            EPanels.Remove(panel);
            NEPanels.Remove(panel);
            WPanels.Add(panel);
            NWPanels.Add(panel);
         }
         else if (pos.Equals(SplitTabLayout.CornerPosition.SE))
         {
            ChangePanelPosition(panel, SplitTabLayout.CornerPosition.SW);
            EPanels.Remove(panel);
            SEPanels.Remove(panel);
            WPanels.Add(panel);
            SWPanels.Add(panel);
         }
      }

      /// <summary>
      /// Composes two single-axis moves, so a panel in any corner reaches NW: SE goes first to NE,
      /// then to NW. The three helpers below work the same way.
      /// </summary>
      private void MovePanel_NW(ISplitPanel panel)
      {
         MovePanel_N(panel);
         MovePanel_W(panel);
      }

      private void MovePanel_NE(ISplitPanel panel)
      {
         MovePanel_N(panel);
         MovePanel_E(panel);
      }

      private void MovePanel_SW(ISplitPanel panel)
      {
         MovePanel_S(panel);
         MovePanel_W(panel);
      }

      private void MovePanel_SE(ISplitPanel panel)
      {
         MovePanel_S(panel);
         MovePanel_E(panel);
      }

      #endregion

      /// <summary>
      /// The three steps must stay in this order: drop a split whose corner emptied, then fix an
      /// empty side, and only then choose selections, which read the final flags and orientation.
      /// </summary>
      private void ValidateLayout()
      {
         //when a panel move leaves a corner or an entire side empty,
         //adjust the split conditions and orientation to the new state,
         //then make sure every shown region has a selected panel.
         if (IsFirstSplit)
         {
            // A divided half needs both of its corners: NW and SW for the west column, NW and NE
            // for the north row.
            if (Orientation.Equals(Orientation.Vertical))
            {
               if (NWPanels.Count == 0 || SWPanels.Count == 0)
               {
                  IsFirstSplit = false;
               }
            }
            else
            {
               if (NWPanels.Count == 0 || NEPanels.Count == 0)
               {
                  IsFirstSplit = false;
               }
            }
         }

         if (IsLastSplit)
         {
            if (Orientation.Equals(Orientation.Vertical))
            {
               if (NEPanels.Count == 0 || SEPanels.Count == 0)
               {
                  IsLastSplit = false;
               }
            }
            else
            {
               if (SWPanels.Count == 0 || SEPanels.Count == 0)
               {
                  IsLastSplit = false;
               }
            }
         }

         // With both splits still on, all four corners hold panels, so no side can be empty and
         // this step is skipped.
         if (IsFirstSplit == false || IsLastSplit == false)
         {
            if (Orientation.Equals(Orientation.Vertical))
            {
               // An empty east side with a divided west column becomes a north/south layout of
               // those corners: NW={A}, SW={B} turns into north {A} over south {B}. With no split
               // to rotate, only one side holds panels, so single view is used.
               if (EPanels.Count == 0)
               {
                  if (IsFirstSplit)
                  {
                     Orientation = Orientation.Horizontal;
                     IsFirstSplit = false;
                  }
                  else
                  {
                     IsSingleView = true;
                  }
               }
               else if (WPanels.Count == 0)
               {
                  if (IsLastSplit)
                  {
                     Orientation = Orientation.Horizontal;
                     IsLastSplit = false;
                  }
                  else
                  {
                     IsSingleView = true;
                  }
               }
            }
            else
            {
               // Same for horizontal: an empty north with a divided south row becomes SW beside SE
               // as west and east, and an empty south with a divided north becomes NW beside NE.
               if (NPanels.Count == 0)
               {
                  if (IsLastSplit)
                  {
                     Orientation = Orientation.Vertical;
                     IsLastSplit = false;
                  }
                  else
                  {
                     IsSingleView = true;
                  }
               }
               else if (SPanels.Count == 0)
               {
                  if (IsFirstSplit)
                  {
                     Orientation = Orientation.Vertical;
                     IsFirstSplit = false;
                  }
                  else
                  {
                     IsSingleView = true;
                  }
               }
            }
         }

         // Each shown region must select one of its own panels, so a missing or stale selection is
         // replaced by the region's first panel. This reads element 0, so it relies on every shown
         // region holding at least one panel.
         if (_isSingleView)
         {
            if (AllPanels.Where<ISplitPanel>(p => p.Name == SelectedSingle).Count<ISplitPanel>() == 0)
            {
               SelectedSingle = AllPanels[0].Name;
            }
         }
         else if (_orientation == Orientation.Horizontal)
         {
            // Horizontal: the north is checked as the NW and NE corners or as the whole north row,
            // depending on the first split, and the south likewise depending on the last split.
            if (_isFirstSplit)
            {
               if (NWPanels.Where<ISplitPanel>(p => p.Name == SelectedNW).Count<ISplitPanel>() == 0)
               {
                  SelectedNW = NWPanels[0].Name;
               }
               if (NEPanels.Where<ISplitPanel>(p => p.Name == SelectedNE).Count<ISplitPanel>() == 0)
               {
                  SelectedNE = NEPanels[0].Name;
               }
            }
            else
            {
               if (NPanels.Where<ISplitPanel>(p => p.Name == SelectedN).Count<ISplitPanel>() == 0)
               {
                  SelectedN = NPanels[0].Name;
               }
            }
            if (_isLastSplit)
            {
               if (SWPanels.Where<ISplitPanel>(p => p.Name == SelectedSW).Count<ISplitPanel>() == 0)
               {
                  SelectedSW = SWPanels[0].Name;
               }
               if (SEPanels.Where<ISplitPanel>(p => p.Name == SelectedSE).Count<ISplitPanel>() == 0)
               {
                  SelectedSE = SEPanels[0].Name;
               }
            }
            else
            {
               if (SPanels.Where<ISplitPanel>(p => p.Name == SelectedS).Count<ISplitPanel>() == 0)
               {
                  SelectedS = SPanels[0].Name;
               }
            }
         }
         else
         {
            // Vertical: the west is checked as NW and SW or as the whole west column, depending on
            // the first split, and the east as NE and SE or the whole east column.
            if (_isFirstSplit)
            {
               if (NWPanels.Where<ISplitPanel>(p => p.Name == SelectedNW).Count<ISplitPanel>() == 0)
               {
                  SelectedNW = NWPanels[0].Name;
               }
               if (SWPanels.Where<ISplitPanel>(p => p.Name == SelectedSW).Count<ISplitPanel>() == 0)
               {
                  SelectedSW = SWPanels[0].Name;
               }
            }
            else
            {
               if (WPanels.Where<ISplitPanel>(p => p.Name == SelectedW).Count<ISplitPanel>() == 0)
               {
                  SelectedW = WPanels[0].Name;
               }
            }
            if (_isLastSplit)
            {
               if (NEPanels.Where<ISplitPanel>(p => p.Name == SelectedNE).Count<ISplitPanel>() == 0)
               {
                  SelectedNE = NEPanels[0].Name;
               }
               if (SEPanels.Where<ISplitPanel>(p => p.Name == SelectedSE).Count<ISplitPanel>() == 0)
               {
                  SelectedSE = SEPanels[0].Name;
               }
            }
            else
            {
               if (EPanels.Where<ISplitPanel>(p => p.Name == SelectedE).Count<ISplitPanel>() == 0)
               {
                  SelectedE = EPanels[0].Name;
               }
            }
         }
      }

      #endregion
   }
}
