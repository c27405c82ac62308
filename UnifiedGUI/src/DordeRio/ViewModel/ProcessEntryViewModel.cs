/*
 * Wraps a ProcessEntry for display, exposing its names and a combined name-and-description string.
 * The favourite flag is routed to a shared IFavouriteProcessesManager, which is queried and
 * updated with this view model rather than with the entry. IsDropValid is plain view state that
 * raises change notification.
 */
using UnifiedGUI.Framework;
using UnifiedGUI.DordeRio.Model;

namespace UnifiedGUI.DordeRio.ViewModel
{
    internal class ProcessEntryViewModel : PropertyNotifyBase
    {
        #region Constructors and Destructor

        public ProcessEntryViewModel(IFavouriteProcessesManager manager, ProcessEntry entry)
        {
            _manager = manager;
            _processEntry = entry;
        }

        #endregion // Constructors and Destructor

        #region Properties

        public string Name
        {
            get
            {
                return _processEntry.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return _processEntry.DisplayName;
            }
        }

        public string NameDescription
        {
            get
            {
                // Puts the display name on the first line and the description on the second; for
                // example "Mesh" and "Cleans meshes" give "Mesh\nCleans meshes".
                return _processEntry.DisplayName + "\n" + _processEntry.Description;
            }
        }

        public bool IsFavourite
        {
            get
            {
                return _manager.IsFavourite(this);
            }

            set
            {
                // Compares against the manager's current answer, so setting the same value neither
                // calls SetFavourite nor raises a notification.
                if (IsFavourite != value)
                {
                    _manager.SetFavourite(this, value);
                    OnPropertyChanged("IsFavourite");
                }
            }
        }

        public bool IsDropValid
        {
            get
            {
                return _isDropValid;
            }

            set
            {
                // Unlike IsFavourite there is no equality check, so every assignment notifies,
                // even an unchanged value.
                _isDropValid = value;
                OnPropertyChanged("IsDropValid");
            }
        }

        #endregion // Properties

        #region Fields

        private readonly IFavouriteProcessesManager _manager;
        private readonly ProcessEntry _processEntry;

        private bool _isDropValid;

        #endregion // Fields
    }
}
