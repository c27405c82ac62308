/*
 * Adds an attached property that lets a view model read and set a TreeView's selected item, and a
 * helper that measures a TreeViewItem's nesting depth. Setting the property on a tree creates one
 * behavior per tree, kept in a static dictionary. The behavior copies the tree's own selection
 * changes back into the property and, when the property changes, finds and selects the container
 * for the new item. The search walks down the tree, expanding and generating containers only along
 * branches whose data items are ancestors of the target, as reported by ITreeItem.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace UnifiedGUI.ViewExtensions
{
    public static class TreeViewSelector
    {
        /// <summary>
        /// An entry is created for a tree on its first change and removed when the value becomes
        /// null.
        /// </summary>
        static Dictionary<DependencyObject, TreeViewSelectedItemBehavior> _behaviors = new Dictionary<DependencyObject, TreeViewSelectedItemBehavior>();

        public static readonly DependencyProperty MVVMSelectedItemProperty =
            DependencyProperty.RegisterAttached(
                "MVVMSelectedItem",
                typeof(object),
                typeof(TreeViewSelector),
                new FrameworkPropertyMetadata(MVVMSelectedItemChanged));

        public static object GetMVVMSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(MVVMSelectedItemProperty);
        }

        public static void SetMVVMSelectedItem(DependencyObject obj, object value)
        {
            // Null is ignored, so clearing the tree's selection never clears the bound value, and
            // this setter alone cannot reach the removal branch of the change callback.
            if (value != null)
            {
                obj.SetValue(MVVMSelectedItemProperty, value);
            }
        }
        
        private static void MVVMSelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var treeView = obj as TreeView;
            if (treeView != null)
            {
                if (!_behaviors.ContainsKey(treeView))
                {
                    _behaviors.Add(treeView, new TreeViewSelectedItemBehavior(treeView));
                }

                var behavior = _behaviors[treeView];
                if (e.NewValue != null)
                {
                    behavior.ChangeSelectedItem(e.NewValue);
                }
                else
                {
                    _behaviors.Remove(treeView);
                }
            }
        }

        private class TreeViewSelectedItemBehavior
        {
            readonly TreeView _view;

            public TreeViewSelectedItemBehavior(TreeView view)
            {
                _view = view;
                // Selecting in the UI writes the new item back through SetMVVMSelectedItem, so a
                // two-way binding sees the user's choice.
                view.SelectedItemChanged += (sender, e) => SetMVVMSelectedItem(view, e.NewValue);
            }

            internal void ChangeSelectedItem(object p)
            {
                // The search starts at the tree itself; if no container is found, the selection is
                // left unchanged.
                var item = GetTreeViewItem(_view, p);
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }

            bool IsAncestorOf(object parent, object child)
            {
                var parentViewModel = parent as ITreeItem;
                var childViewModel = child as ITreeItem;
                // Data items that do not implement ITreeItem are never treated as ancestors, so
                // their branches are not searched.
                return (parentViewModel != null) && (childViewModel != null) && parentViewModel.IsAncestorOf(childViewModel);
            }

            /// <summary>
            /// Returns the TreeViewItem whose DataContext is the same object as item, or null. For
            /// example, for a target two levels down, the root's children are generated and the one
            /// whose data is an ancestor is expanded and searched; an ancestor branch that turns
            /// out not to hold the target is collapsed again.
            /// </summary>
            TreeViewItem GetTreeViewItem(ItemsControl container, object item)
            {
                if (container != null)
                {
                    if (container.DataContext == item)
                    {
                        return container as TreeViewItem;
                    }

                    var containerItem = container as TreeViewItem;
                    if (containerItem != null)
                    {
                        // Expanding first makes the container create its children so they can be
                        // generated below.
                        containerItem.IsExpanded = true;
                    }

                    // The template and items presenter must exist before the host panel can be
                    // read. The named ItemsHost part is tried first, then a visual search, then a
                    // search after a forced layout pass.
                    container.ApplyTemplate();
                    var itemsPresenter =
                        (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                    
                    if (itemsPresenter != null)
                    {
                        itemsPresenter.ApplyTemplate();
                    }
                    else
                    {
                        itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                        if (itemsPresenter == null)
                        {
                                container.UpdateLayout();

                                itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                        }
                    }

                    var itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);

                    // Ensure that the generator for this panel has been created.
                    var children = itemsHostPanel.Children;

                    MyVirtualizingStackPanel virtualizingPanel =
                        itemsHostPanel as MyVirtualizingStackPanel;

                    // Containers are looked up by index. Under virtualization a container exists
                    // only once its index has been brought into view, so the custom panel is
                    // scrolled to each index first.
                    var n = container.Items.Count;

                    for (int i = 0; i < n; i++)
                    {
                        TreeViewItem subContainer;
                            if (virtualizingPanel != null)
                            {
                                // This part is the key to get it work with virtualization.
                                virtualizingPanel.BringIntoView(i);
                                subContainer =
                                    (TreeViewItem)container.ItemContainerGenerator.
                                    ContainerFromIndex(i);
                            }
                            else
                            {
                                // Without that panel, the container is fetched as it stands and
                                // then scrolled into view; a container not yet generated is
                                // skipped.
                                subContainer =
                                    (TreeViewItem)container.ItemContainerGenerator.
                                    ContainerFromIndex(i);
                                // Bring the item into view so 
                                // that the container will be generated.
                                if (subContainer != null)
                                {
                                    subContainer.BringIntoView();
                                }
                            }

                        // Only branches whose data is an ancestor of the target are entered, which
                        // keeps the walk on the target's path.
                        if (subContainer != null &&
                            IsAncestorOf(subContainer.DataContext, item))
                        {
                            TreeViewItem resultContainer =
                                GetTreeViewItem(subContainer, item);
                            if (resultContainer != null)
                            {
                                return resultContainer;
                            }
                            subContainer.IsExpanded = false;
                        }
                    }
                }
                return null;
            }

            T FindVisualChild<T>(Visual visual) where T : Visual
            {
                // The search is depth-first: each child is tested before its own descendants, so
                // the first match in visual order is returned.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    var child = (Visual)VisualTreeHelper.GetChild(visual, i);
                    if (child != null)
                    {
                        var correctlyTyped = child as T;
                        if (correctlyTyped != null)
                        {
                            return correctlyTyped;
                        }

                        var descendent = FindVisualChild<T>(child);
                        if (descendent != null)
                        {
                            return descendent;
                        }
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Used by the search to scroll a virtualized index into view so that its container gets
        /// generated.
        /// </summary>
        private class MyVirtualizingStackPanel : VirtualizingStackPanel
        {
            public MyVirtualizingStackPanel() : base() { }

            /// <summary>
            /// Publically expose BringIndexIntoView.
            /// </summary>
            public void BringIntoView(int index)
            {
                this.BringIndexIntoView(index);
            }
        }
    }

    #region TreeViewItemExtensions

    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Counts TreeViewItem ancestors up to the owning TreeView, starting at -1 so the item
        /// itself counts as 0. A top-level item gives 0, and an item under two parent items gives
        /// 2. If no TreeView is found on the way up, 0 is returned.
        /// </summary>
        public static int GetDepth(this TreeViewItem item)
        {
            DependencyObject current = item;
            int depth = -1;
            while (current != null)
            {
                if (current is TreeView)
                {
                    return depth;
                }
                if (current is TreeViewItem)
                {
                    depth++;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return 0;
        }
    }

    #endregion TreeViewItemExtensions
}
