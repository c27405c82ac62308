using System;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using UnifiedGUI.DordeRio.Model;

namespace UnifiedGUI.ViewModel
{
    class SidePanelViewModel : PropertyNotifyBase
    {
        // UserSettings properties
        private const String PROPERTY_EXPANDED = "CADverter.Expanded";
        private const String PROPERTY_PUBLISH_EXPANDED = "Publish.Expanded";

        private int _zOrder;

        /// <summary>
        /// Initialises a side panel view model from user settings
        /// </summary>
        public SidePanelViewModel()
        {
            //Ensure both panels are not expanded at the same time
            if (!IsDordeRioPanelAvailable && IsPublishPanelExpanded)
                IsPublishPanelExpanded = false;
        }

        public Boolean IsCADverterPanelAvailable
        {
            get { return ServiceLocator.Translators.HasTranslators; }
        }


        public Boolean IsDordeRioPanelAvailable
        {
            get { return WebService.Instance != null; }
        }

        public Boolean HasSidePanels
        {
            get { return IsCADverterPanelAvailable || IsDordeRioPanelAvailable; }
        }

        /// <summary>
        /// Indicates if the CADverter panel is expanded
        /// </summary>
        public Boolean IsCADverterPanelExpanded
        {
            // Both expanded flags default to true when no setting is stored, so the constructor
            // and setters must resolve the overlap.
            get { return ServiceLocator.Property.Get(PROPERTY_EXPANDED, true); }
            set
            {
                // Expanding this panel first collapses the Publish one and sets ZOrder to -1;
                // collapsing never touches the other panel.
                if (value && IsPublishPanelExpanded) //Ensure that both panels aren't expanded at the same time
                {
                    IsPublishPanelExpanded = false;
                    ZOrder = -1;
                    OnPropertyChanged("IsPublishPanelExpanded");
                }

                ServiceLocator.Property.Set(PROPERTY_EXPANDED, value);
            }
        }

        /// <summary>
        /// Indicates if the Publish panel is expanded
        /// </summary>
        public Boolean IsPublishPanelExpanded
        {
            get { return ServiceLocator.Property.Get(PROPERTY_PUBLISH_EXPANDED, true); }
            set
            {
                if (value && IsCADverterPanelExpanded) //Ensure that both panels aren't expanded at the same time
                {
                    // Mirror of the CADverter setter: ZOrder 1 marks the Publish panel as the one
                    // on top.
                    IsCADverterPanelExpanded = false;
                    ZOrder = 1;
                    OnPropertyChanged("IsCADverterPanelExpanded");
                }

                ServiceLocator.Property.Set(PROPERTY_PUBLISH_EXPANDED, value);
            }
        }

        /// <summary>
        /// Used to set the Z-order of the two panels so that the expanded panel appears above the other
        /// </summary>
        public int ZOrder
        {
            get { return _zOrder; }
            set 
            {
                // Notification is raised only on a real change, avoiding redundant layout updates.
                if (_zOrder != value)
                {
                    _zOrder = value;
                    OnPropertyChanged("ZOrder");
                }
            }
        }

        public int CADverterStartWidth
        {
            // A collapsed panel starts at width 0; an expanded one at the fixed PanelWidth of 195.
            get {return IsCADverterPanelExpanded ? PanelWidth : 0; }
        }

        public int PublishStartWidth
        {
            get { return IsPublishPanelExpanded ? PanelWidth : 0; }
        }

        public int PanelWidth
        {
            get { return 195; }
        }
    }
}
