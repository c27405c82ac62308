/*
 * Turns drag, drop, selection and click events on the TALLANEX tree into calls on the
 * TALLANEXTreeViewModel held in DataContext. During a drag it tracks the one node under the
 * pointer in _dragOverNode, flags it with IsDragOver, and clears it on leave or drop. It also
 * records loaded tree items by ComponentNode so that a node's BringIntoView request can scroll its
 * item into view. It subscribes to that request when an item loads and unsubscribes when the item
 * unloads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UnifiedGUI.TALLANEX.Model;
using UnifiedGUI.TALLANEX.ViewModel;

namespace UnifiedGUI.TALLANEX.View
{
    /// <summary>
    /// Interaction logic for TALLANEXTreeView.xaml
    /// </summary>
    public partial class TALLANEXTreeView
    {
        /// <summary>
        /// The node currently marked IsDragOver, or null. DragOverNodeHandler sets it, and the
        /// leave and drop handlers clear it.
        /// </summary>
        IDXNTreeNode _dragOverNode;

        /// <summary>
        /// The loaded item of each node that listens for its node asking to be brought into view.
        /// </summary>
        readonly Dictionary<ComponentNode, TreeViewItem> _items = new Dictionary<ComponentNode, TreeViewItem>();

        public TALLANEXTreeView()
        {
            InitializeComponent();
        }

        void DropHandler(object sender, DragEventArgs e)
        {
            (DataContext as TALLANEXTreeViewModel).FileDropEvent(e);
        }

        void TreeDropHandler(object sender, DragEventArgs e)
        {
            // When no node is marked, the event is left unhandled here.
            if (_dragOverNode != null)
            {
                (DataContext as TALLANEXTreeViewModel).TreeDropEvent(e, _dragOverNode);
                _dragOverNode.IsDragOver = false;
                _dragOverNode = null;
                e.Handled = true;
            }
        }

        void DragOverViewHandler(object sender, DragEventArgs e)
        {
            // Only a refusal is acted on; otherwise the drag effects already set are left as they
            // are.
            if (!((DataContext as TALLANEXTreeViewModel).CanDropInView(e)))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        TreeViewItem GetNearestItem(UIElement element)
        {
            // Walks up the visual tree from the element under the pointer and returns null when no
            // TreeViewItem encloses it.
            while (element != null && !(element is TreeViewItem))
                element = VisualTreeHelper.GetParent(element) as UIElement;
            return element as TreeViewItem;
        }

        void DragOverNodeHandler(object sender, DragEventArgs e)
        {
            TreeViewItem item = GetNearestItem(e.OriginalSource as UIElement);
            if (item != null)
            {
                // A different node is ignored until DragLeaveNodeHandler clears the current one.
                // The same node is marked again and rechecked on each DragOver.
                if (_dragOverNode == null || _dragOverNode == (item.Header as IDXNTreeNode))
                {
                    if(_dragOverNode != null)
                        _dragOverNode.IsDragOver = false;
                    _dragOverNode = item.Header as IDXNTreeNode;
                    _dragOverNode.IsDragOver = true;
                    if (!(DataContext as TALLANEXTreeViewModel).CanDropInNode(e, _dragOverNode))
                        e.Effects = DragDropEffects.None;
                }
                // Handled is set whenever an item is under the pointer, even when its node is not
                // taken.
                e.Handled = true;
            }
        }

        void DragLeaveNodeHandler(object sender, DragEventArgs e)
        {
            if (_dragOverNode != null)
            {
                _dragOverNode.IsDragOver = false;
                _dragOverNode = null;
            }
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(e.NewValue is IDXNTreeNode)
            {
                (e.NewValue as IDXNTreeNode).IsTreeViewItemSelected = false;
                if(e.NewValue is IComponentNode)
                    (DataContext as TALLANEXTreeViewModel).NodeClicked(e.NewValue, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                e.Handled = true;
            }
        }

        void TreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            ComponentNode node = (sender as TreeViewItem).DataContext as ComponentNode;
            // The ContainsKey check keeps a node from being subscribed twice when its item loads
            // again.
            if (node != null && !_items.ContainsKey(node))
            {
                _items.Add(node, sender as TreeViewItem);
                node.BringIntoView += Node_BringIntoView;
            }
        }

        void TreeViewItem_Unloaded(object sender, RoutedEventArgs e)
        {
            ComponentNode node = (sender as TreeViewItem).DataContext as ComponentNode;
            // Unsubscribes only for a node this view had recorded.
            if (node != null && _items.Remove(node))
                node.BringIntoView -= Node_BringIntoView;
        }

        /// <summary>
        /// A node may ask from a pool thread (a viewer event or a retry), so the item is reached
        /// on the view's thread.
        /// </summary>
        void Node_BringIntoView(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeViewItem item;
                // Runs later on the view's thread, so if the item was unloaded in the meantime it
                // is not found and nothing scrolls.
                if (_items.TryGetValue(sender as ComponentNode, out item))
                    item.BringIntoView();
            }));
        }

        /// <summary>
        /// Files dropped on the toolbar's Select target highlight the nodes that come from them;
        /// handled here so the panel does not take them as a file to view.
        /// </summary>
        void SelectDragOverHandler(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        void SelectDropHandler(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Data that is not a file drop is ignored, but the event is still marked handled.
            if (files != null)
                (DataContext as TALLANEXTreeViewModel).SelectCommand.Execute(files);
            e.Handled = true;
        }

        void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as TALLANEXTreeViewModel).NodeClicked(null, false);
            e.Handled = true;
        }
    }
}
