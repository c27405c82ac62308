/*
 * Tree node that can test whether it is an ancestor of a given item.
 */
using System.Windows;

namespace UnifiedGUI.ViewExtensions
 {
    public interface ITreeItem
    {
        bool IsAncestorOf(object childItem);
    }
}
