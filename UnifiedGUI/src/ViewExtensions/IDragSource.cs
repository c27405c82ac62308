/*
 * Supplies drag data, optionally for a named format; format defaults to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UnifiedGUI.ViewExtensions
{
    interface IDragSource
    {
        object GetDragData(string format = null);
    }
}
