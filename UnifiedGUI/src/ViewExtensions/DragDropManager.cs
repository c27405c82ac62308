/*
 * Starts a copy drag from any ItemsControl whose attached IsListDragSource flag is true. Setting
 * the flag hooks three preview mouse handlers from one shared instance, so every flagged control
 * shares one set of drag-state fields. A left press over an item container records the window, the
 * start point and the control's DataContext if it is an IDragSource. A move past the system drag
 * distance asks that source for data in three formats and starts a copy drag. A button release or
 * a started drag clears the pending source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace UnifiedGUI.ViewExtensions
{
	// see http://www.switchonthecode.com/tutorials/wpf-tutorial-extended-drag-and-drop-with-attached-properties
	// for reference
	public class DragDropManager
	{
		private readonly string _formatType = DataFormats.GetDataFormat("DragDropItemsControl").Name;

		public static readonly DependencyProperty IsListDragSourceProperty =
			DependencyProperty.RegisterAttached("IsListDragSource", typeof(bool), typeof(DragDropManager),
				new UIPropertyMetadata(false, IsListDragSourceChanged));

		/// <summary>
		/// Created on first use by Instance; the handlers attached to every flagged control belong
		/// to this one object.
		/// </summary>
		private static DragDropManager _instance;

		/// <summary>
		/// Non-null means a press over an item is waiting to turn into a drag; PreviewMouseMove
		/// does nothing while it is null.
		/// </summary>
		private IDragSource _draggedData;
		private Window _topWindow;
		/// <summary>
		/// Measured relative to _topWindow, the same reference used for move positions, so the two
		/// can be subtracted.
		/// </summary>
		private Point _initialMousePosition;
		private ItemsControl _sourceItemsControl;
		private FrameworkElement _sourceItemContainer;

		private DragDropManager()
		{
		}

		private static DragDropManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new DragDropManager();
				}
				return _instance;
			}
		}

		public static bool GetIsListDragSource(DependencyObject dependencyObject)
		{
			return (bool)dependencyObject.GetValue(IsListDragSourceProperty);
		}

		public static void SetIsListDragSource(DependencyObject dependencyObject, bool value)
		{
			dependencyObject.SetValue(IsListDragSourceProperty, value);
		}

		private static void IsListDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ItemsControl sourceItemsControl = obj as ItemsControl;

			if (sourceItemsControl != null)
			{
				// Only a boxed true hooks the handlers; false or any other value unhooks them, and
				// the same Instance delegates are removed as were added.
				if (object.Equals(e.NewValue, true))
				{
					sourceItemsControl.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
					sourceItemsControl.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
					sourceItemsControl.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
				}
				else
				{
					sourceItemsControl.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
					sourceItemsControl.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
					sourceItemsControl.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
				}
			}
		}

		private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_sourceItemsControl = sender as ItemsControl;
			_topWindow = Window.GetWindow(_sourceItemsControl);
			_initialMousePosition = e.GetPosition(_topWindow);
			// ContainerFromElement yields null when the press is not inside an item container,
			// such as on blank space, and then no drag is armed.
			_sourceItemContainer =
				_sourceItemsControl.ContainerFromElement(e.OriginalSource as DependencyObject) as FrameworkElement;

			if (_sourceItemContainer != null)
			{
				// The drag source is the control's DataContext, not the pressed item itself.
				_draggedData = _sourceItemsControl.DataContext as IDragSource;
			}
		}

		private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (_draggedData != null)
			{
				if (CanDragStart(_initialMousePosition, e.GetPosition(_topWindow)))
				{
					DataObject files = null;

					// A null format asks for the file-drop payload; ACTIVITY and EXTERNAL are then
					// added to the same DataObject, so if only ACTIVITY returns data, only that
					// format is offered.
					object data = _draggedData.GetDragData(null);

					if (data != null)
					{
						files = new DataObject(DataFormats.FileDrop, data);
					}

					data = _draggedData.GetDragData("ACTIVITY");
					if (data != null)
					{
						if (files != null) files.SetData("ACTIVITY", data);
						else files = new DataObject("ACTIVITY", data);
					}

					data = _draggedData.GetDragData("EXTERNAL");
					if (data != null)
					{
						if (files != null) files.SetData("EXTERNAL", data);
						else files = new DataObject("EXTERNAL", data);
					}

					// If no format produced data, no drag starts, but the pending source is still
					// cleared, so further moves do nothing until the next press.
					if (files != null) DragDrop.DoDragDrop((DependencyObject)sender, files, DragDropEffects.Copy);

					_draggedData = null;
				}
			}
		}

		private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_draggedData = null;
		}

		/// <summary>
		/// True once either axis reaches its threshold; with thresholds of 4, a move of 3 across
		/// and 0 down returns false, while 4 across returns true.
		/// </summary>
		private bool CanDragStart(Point initialPosition, Point currentPosition)
		{
			return (Math.Abs(currentPosition.X - initialPosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
				Math.Abs(currentPosition.Y - initialPosition.Y) >= SystemParameters.MinimumVerticalDragDistance);
		}
	}
}
