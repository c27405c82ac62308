/*
 * Contract for an object that handles WPF drag-over and drop events.
 */
using System.Windows;

namespace DordeRio.MVVM
{
    public interface IDropHandler
    {
        void DragOverEvent(object sender, DragEventArgs e);
        void DropEvent(object sender, DragEventArgs e);
    }
}
