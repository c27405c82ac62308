/*
 * Abstract base for component tree nodes, holding per-node UI state that views bind to through
 * property-change notifications. Each node draws an ID from NodeID when constructed and keeps the
 * parent it was given. Processing, highlight, transparency, viewer-loaded and load-failure share
 * one NodeStates flag field, while selection, drag-over, visibility and selectability have their
 * own fields. Changes to visibility, highlight, transparency or selectability notify listeners and
 * then ask the parent to update its matching state. Subclasses supply the display name, expansion,
 * child presence and global transform.
 */
using System.Linq;
using UnifiedGUI.Framework;
using UnifiedGUI.Services;
using System.ComponentModel;
using System.Windows;

namespace UnifiedGUI.TALLANEX.Model
{
    public abstract class ComponentNode : PropertyNotifyBase, IComponentNode
    {
        #region Fields
	
        private readonly int _ID;
        private bool _isDragOver;
        private bool _isTreeViewItemSelected;
        /// <summary>
        /// Nullable, so it can hold a third value besides true and false; it starts as false, not
        /// null.
        /// </summary>
        private bool? _isVisible = false;
        private bool _isSelectable;

        private readonly TALLANEXTreeNode _parent;
        /// <summary>
        /// Bit set of NodeStates; each property below tests or changes its own bit and leaves the
        /// others as they are.
        /// </summary>
        protected NodeStates _state;

        #endregion Fields

        #region Properties

        public abstract string DisplayName { get; }
               
        public bool IsTreeViewItemSelected
        {
            get { return _isTreeViewItemSelected; }
            set
            {
                _isTreeViewItemSelected = value;
                OnPropertyChanged("IsTreeViewItemSelected");
            }
        }

        public bool IsDragOver
        {
            get { return _isDragOver; }
            set
            {
                _isDragOver = value;
                OnPropertyChanged("IsDragOver");
            }
        }

        public int ID
        {
            get { return _ID; }
        }

        public bool IsProcessing
        {
            get { return _state.HasFlag(NodeStates.Processing); }
            set
            {
                // Acts only on a real change, so when value is false the bit is known to be set
                // and the XOR below clears it rather than setting it.
                if (value != _state.HasFlag(NodeStates.Processing))
                {
                    if (value)
                        _state |= NodeStates.Processing;
                    else
                        _state ^= NodeStates.Processing;

                    OnPropertyChanged("IsProcessing");
                }
            }
        }

        public bool? IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");

                    // A node without a parent skips this; otherwise the parent is asked to update
                    // its own visible state after this node's value and notification are in place.
                    if (Parent != null)
                    {
                        Parent.UpdateVisibleState();
                    }
                }
            }
        }

        public bool IsHighlighted
        {
            get { return _state.HasFlag(NodeStates.Highlighted); }
            set
            {
                // Same change guard as IsProcessing, so the XOR only runs to clear a bit that is
                // set; the parent is told after the bit changes.
                if (value != IsHighlighted)
                {
                    if (value)
                        _state |= NodeStates.Highlighted;
                    else
                        _state ^= NodeStates.Highlighted;

                    OnPropertyChanged("IsHighlighted");

                    if (Parent != null)
                    {
                        Parent.UpdateHighlightState();
                    }
                }
            }
        }

        public bool IsTransparent
        {
            get { return _state.HasFlag(NodeStates.Transparent); }
            set
            {
                if (value != IsTransparent)
                {
                    if (value)
                        _state |= NodeStates.Transparent;
                    else
                        _state ^= NodeStates.Transparent;

                    OnPropertyChanged("IsTransparent");

                    if (Parent != null)
                    {
                        Parent.UpdateTransparencyState();
                    }
                }
            }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set
            {
                if (_isSelectable != value)
                {
                    _isSelectable = value;
                    OnPropertyChanged("IsSelectable");
                    // IsNotSelectable is derived from this field, so bindings to it need their own
                    // notification.
                    OnPropertyChanged("IsNotSelectable");

                    if (Parent != null)
                    {
                        Parent.UpdateSelectableState();
                    }
                }
            }
        }

        public TALLANEXTreeNode Parent
        {
            get { return _parent; }
        }

        #endregion Properties

        #region Constructors

        public ComponentNode(TALLANEXTreeNode parent)
        {
            // Assigned once here; the field is readonly, so ID never changes for the node's
            // lifetime.
            this._ID = NodeID.NextID();
            this._parent = parent;
        }

        #endregion Constructors

        #region Methods

        public bool IsLoadedInViewer
        {
            get { return _state.HasFlag(NodeStates.Viewed); }
            set
            {
                // No change guard here: the bit is written and listeners are notified on every
                // assignment, and AND-NOT clears the bit whether or not it was set.
                if (value)
                    _state |= NodeStates.Viewed;
                else
                    _state &= ~NodeStates.Viewed;

                // Any assignment, true or false, makes the node selectable, and that notifies the
                // parent if selectability changed.
                this.IsSelectable = true;
                   
                OnPropertyChanged("IsLoadedInViewer");
            }
        }

        public bool HasLoadFailed
        {
            get { return _state.HasFlag(NodeStates.LoadFailed); }
            set
            {
                // Same unguarded set-or-clear pattern as IsLoadedInViewer, without touching
                // selectability.
                if (value)
                    _state |= NodeStates.LoadFailed;
                else
                    _state &= ~NodeStates.LoadFailed;

                OnPropertyChanged("HasLoadFailed");
            }
        }

        /// <summary>
        /// Called when user wants to view this entity from the viewer.
        /// </summary>
        public void BringNodeIntoView()
        {
            // With a subscriber present, the event is raised at once on the calling thread.
            if (BringIntoView != null)
            {
                BringIntoView(this, new RoutedEventArgs());
            }
            else
            {
                // Otherwise a pool thread checks up to 10 times, 50 ms apart (about half a
                // second), raises the event once a subscriber appears and stops; if none appears,
                // nothing is raised. The handler then runs on the pool thread.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate
                {
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(50);

                        // The delegate is copied before the null check, so an unsubscribe between
                        // check and call cannot leave a null to invoke.
                        RoutedEventHandler handler = BringIntoView;
                        if (handler != null)
                        {
                            handler(this, new RoutedEventArgs());
                            return;
                        }
                    }
                }, null);
            }
        }

        public event RoutedEventHandler BringIntoView;

        public bool IsNotSelectable
        {
            get { return !IsSelectable; }
        }

        #endregion Methods

        #region IComponentNode Members
        public abstract double[] GetGlobalTransform();
        #endregion

        #region IDXNTreeNode Members


        public abstract bool IsExpanded { get; set; }
        public abstract bool HasChildren { get; }

        #endregion
    }
}
