/*
 * Keeps a bound IList and the SelectedItems of a MultiSelector or ListBox in step in both
 * directions. Setting the attached SynchronizedSelectedItems property creates a
 * SynchronizationManager, kept in a private attached property on the selector. The manager builds
 * a TwoListSynchronizer with the selection as master and the bound list as target. At start the
 * bound list overwrites the selection if the two differ. After that, each CollectionChanged on
 * either list is replayed onto the other while the receiving list is unhooked, so the replay does
 * not echo back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UnifiedGUI.ViewExtensions
{
	/// <summary>Provides attached properties which extend the behaviours of Selector and ListBox</summary>
	public static class MultiSelectorBehaviours
	{
		/// <summary>Summary for the SynchronizedSelectedItems dependency property.</summary>
		public static readonly DependencyProperty SynchronizedSelectedItemsProperty =
			DependencyProperty.RegisterAttached("SynchronizedSelectedItems",
				typeof(IList), typeof(MultiSelectorBehaviours),
				new PropertyMetadata(null, OnSynchronizedSelectedItemsChanged));

		/// <summary>Summary for the SynchronizationManager dependency property.</summary>
		private static readonly DependencyProperty SynchronizationManagerProperty =
			DependencyProperty.RegisterAttached("SynchronizationManager", typeof(SynchronizationManager),
				typeof(MultiSelectorBehaviours), new PropertyMetadata(null));

		/// <summary>Gets the SynchronizedSelectedItems property.
		/// This dependency property indicates a list to keep synchronized with the target's SelectedItems list.</summary>
		public static IList GetSynchronizedSelectedItems(DependencyObject dependencyObject)
		{
			return (IList)dependencyObject.GetValue(SynchronizedSelectedItemsProperty);
		}

		/// <summary>Sets the SynchronizedSelectedItems property.
		/// This dependency property indicates a list to keep synchronized with the target's SelectedItems list.</summary>
		public static void SetSynchronizedSelectedItems(DependencyObject dependencyObject, IList value)
		{
			dependencyObject.SetValue(SynchronizedSelectedItemsProperty, value);
		}

		/// <summary>Gets the SynchronizationManager value.
		/// This dependency property holds a reference to the SynchronizationManager used to synchronize two
		/// lists.</summary>
		private static SynchronizationManager GetSynchronizationManager(DependencyObject dependencyObject)
		{
			return (SynchronizationManager)dependencyObject.GetValue(SynchronizationManagerProperty);
		}

		/// <summary>Sets the SynchronizationManager value.
		/// This dependency property holds a reference to the SynchronizationManager used to synchronize two
		/// lists.</summary>
		private static void SetSynchronizationManager(DependencyObject dependencyObject, SynchronizationManager value)
		{
			dependencyObject.SetValue(SynchronizationManagerProperty, value);
		}

		/// <summary>
		/// Handles changes to the SynchronizedSelectedItems property.
		/// </summary>
		private static void OnSynchronizedSelectedItemsChanged(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs e)
		{
			// Stop synchronizing old list
			if (e.OldValue != null)
			{
				// Detaches the old synchronizer from both lists' change events before the manager
				// is dropped, so edits to the old list no longer reach the selection.
				GetSynchronizationManager(dependencyObject).StopSynchronizing();
				SetSynchronizationManager(dependencyObject, null);
			}

			IList synchronizedSelectedItems = e.NewValue as IList;
			Selector multiSelector = dependencyObject as Selector;
			// Start synchronizing new list
			if (synchronizedSelectedItems != null && multiSelector != null)
			{
				// After a list swap the old manager has been cleared above, so a fresh manager and
				// synchronizer are built for the new list.
				SynchronizationManager manager = GetSynchronizationManager(dependencyObject);

				if (manager == null)
				{
					manager = new SynchronizationManager(multiSelector);
					SetSynchronizationManager(dependencyObject, manager);
				}

				// StartSynchronizingList reads the list back through GetSynchronizedSelectedItems,
				// which already returns the new value inside this callback.
				manager.StartSynchronizingList();
			}
		}

		/// <summary>
		/// Provides behaviours for synchronizing lists.
		/// </summary>
		private class SynchronizationManager
		{
			private readonly Selector _multiSelector;
			/// <summary>
			/// Replaced on each StartSynchronizingList; StopSynchronizing acts on the most recent
			/// one.
			/// </summary>
			private TwoListSynchronizer _synchronizer;

			public SynchronizationManager(Selector selector)
			{
				_multiSelector = selector;
			}

			public void StartSynchronizingList()
			{
				IList synchronizedSelectedItems = GetSynchronizedSelectedItems(_multiSelector);

				if (synchronizedSelectedItems != null)
				{
					_synchronizer = new TwoListSynchronizer(this.GetSelectedItemsCollection(), synchronizedSelectedItems);

					_synchronizer.StartSynchronizing();
				}
			}

			public void StopSynchronizing()
			{
				_synchronizer.StopSynchronizing();
			}

			/// <summary>
			/// MultiSelector and ListBox are checked separately because ListBox derives from
			/// Selector, not MultiSelector; any other Selector yields null.
			/// </summary>
			private IList GetSelectedItemsCollection()
			{
				if (_multiSelector is MultiSelector)
				{
					return (_multiSelector as MultiSelector).SelectedItems;
				}

				if (_multiSelector is ListBox)
				{
					return (_multiSelector as ListBox).SelectedItems;
				}

				return null;
			}
		}

		private class TwoListSynchronizer : IWeakEventListener
		{
			/// <summary>
			/// Master is the control's selection and target is the bound list, as the manager
			/// passes them.
			/// </summary>
			private readonly IList _masterList;
			private readonly IList _targetList;

			public TwoListSynchronizer(IList masterList, IList targetList)
			{
				_masterList = masterList;
				_targetList = targetList;
			}

			public void StartSynchronizing()
			{
				ListenForChangeEvents(_masterList);
				ListenForChangeEvents(_targetList);

				// Parameter order makes the bound list the source: with selection [A] and bound
				// list [A, B], the selection is cleared and refilled with A, B.
				if (!TargetAndMasterCollectionsAreEqual())
				{
					SetListValuesFromSource(_targetList, _masterList);
				}
			}

			public void StopSynchronizing()
			{
				StopListeningForChangeEvents(_masterList);
				StopListeningForChangeEvents(_targetList);
			}

			public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
			{
				this.HandleCollectionChanged(sender, e as NotifyCollectionChangedEventArgs);

				// Returning true reports the event as handled to the weak event manager.
				return true;
			}

			private void ListenForChangeEvents(IList list)
			{
				if (list is INotifyCollectionChanged)
				{
					CollectionChangedEventManager.AddListener(
						list as INotifyCollectionChanged, this);
				}
			}

			private void StopListeningForChangeEvents(IList list)
			{
				if (list is INotifyCollectionChanged)
				{
					CollectionChangedEventManager.RemoveListener(
						list as INotifyCollectionChanged, this);
				}
			}

			private void AddItems(IList list, NotifyCollectionChangedEventArgs e)
			{
				int count = e.NewItems.Count;

				for (int i = 0; i < count; i++)
				{
					// Positions mirror the sender's. If NewStartingIndex is 5 and the list holds 3
					// items, the item is appended. An index equal to Count goes to Insert, which
					// also appends.
					int newIndex = e.NewStartingIndex + i;

					if (newIndex > list.Count)
					{
						list.Add(e.NewItems[i]);
					}
					else
					{
						list.Insert(newIndex, e.NewItems[i]);
					}
				}
			}

			private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				IList source = sender as IList;

				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						// Each action is applied only to the list opposite the sender.
						this.PerformActionOnAllLists(this.AddItems, source, e);

						break;
					case NotifyCollectionChangedAction.Move:
						this.PerformActionOnAllLists(this.MoveItems, source, e);

						break;
					case NotifyCollectionChangedAction.Remove:
						this.PerformActionOnAllLists(this.RemoveItems, source, e);

						break;
					case NotifyCollectionChangedAction.Replace:
						this.PerformActionOnAllLists(this.ReplaceItems, source, e);

						break;
					case NotifyCollectionChangedAction.Reset:
						// A Reset carries no item details, so the whole sender is copied over the
						// other list.
						this.UpdateListsFromSource(source);

						break;
				}
			}

			/// <summary>
			/// Removes at the old index, then inserts at the new one: moving one item from 0 to 2
			/// in [A, B, C] gives [B, C] and then [B, C, A].
			/// </summary>
			private void MoveItems(IList list, NotifyCollectionChangedEventArgs e)
			{
				this.RemoveItems(list, e);
				this.AddItems(list, e);
			}

			private delegate void ChangeListAction(IList list, NotifyCollectionChangedEventArgs e);

			private void PerformActionOnAllLists(ChangeListAction action, IList sourceList,
				NotifyCollectionChangedEventArgs collectionChangedArgs)
			{
				if (sourceList == _masterList)
				{
					this.PerformActionOnList(_targetList, action, collectionChangedArgs);
				}
				else
				{
					this.PerformActionOnList(_masterList, action, collectionChangedArgs);
				}
			}

			private void PerformActionOnList(IList list, ChangeListAction action,
				NotifyCollectionChangedEventArgs collectionChangedArgs)
			{
				// Unhooking the receiving list stops its own CollectionChanged from the replay
				// from being fed back and applied to the sender a second time.
				this.StopListeningForChangeEvents(list);

				action(list, collectionChangedArgs);

				this.ListenForChangeEvents(list);
			}

			private void RemoveItems(IList list, NotifyCollectionChangedEventArgs e)
			{
				int count = e.OldItems.Count;

				// Bounds guard: with OldStartingIndex 2 and two old items, at least 4 entries are
				// needed, otherwise nothing is removed. Removing repeatedly at the same index
				// works because later items shift down.
				if (list.Count >= count + e.OldStartingIndex)
				{
					for (int i = 0; i < count; i++)
					{
						list.RemoveAt(e.OldStartingIndex);
					}
				}
			}

			private void ReplaceItems(IList list, NotifyCollectionChangedEventArgs e)
			{
				// Old items come out at OldStartingIndex and new items go in at NewStartingIndex.
				this.RemoveItems(list, e);
				this.AddItems(list, e);
			}

			private void SetListValuesFromSource(IList sourceList, IList targetList)
			{
				// Only the list being rewritten is unhooked, so Clear and the Adds raise no replay
				// onto the source.
				StopListeningForChangeEvents(targetList);
				targetList.Clear();

				foreach (object item in sourceList)
				{
					targetList.Add(item);
				}

				ListenForChangeEvents(targetList);
			}

			private bool TargetAndMasterCollectionsAreEqual()
			{
				// Compares count, order and per-element Equals, so the same items in a different
				// order count as unequal.
				return _masterList.Cast<object>().SequenceEqual(_targetList.Cast<object>());
			}

			private void UpdateListsFromSource(IList sourceList)
			{
				// Whichever list raised the Reset wins and overwrites the other.
				if (sourceList == _masterList)
				{
					this.SetListValuesFromSource(_masterList, _targetList);
				}
				else
				{
					this.SetListValuesFromSource(_targetList, _masterList);
				}
			}
		}
	}
}
