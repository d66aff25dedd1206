using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Drag and drop of the rows of a list box, whose items are of type T, and its keyboard
	/// shortcuts. A row pressed with the left or right mouse button and moved is dragged with the
	/// effects GetAllowedEffects allows; while it is over the list, GetDragEffect says what a drop
	/// on the row under the mouse would do (None refuses it), and a drop hands that effect to
	/// ProcessDrop. Keys pressed in the list go to processKey.
	/// </summary>
	public abstract class ListBoxDragDropManager<T> where T : class
	{
		private ListBox listBox = null;
		private Point? dragStart = null;
		private int dragIndex = -1;
		private DragDropEffects lastEffect = DragDropEffects.None;

		/// <summary>
		/// The list box whose rows are dragged; setting it hooks this manager to it.
		/// </summary>
		public ListBox ListBox
		{
			get { return listBox; }
			set
			{
				if (listBox != null)
					wireEvents(false);
				listBox = value;
				if (listBox != null)
					wireEvents(true);
			}
		}

		/// <summary>
		/// Carries out a drop of item, from row oldIndex of the list (-1 when it came from
		/// elsewhere) on row newIndex.
		/// </summary>
		public abstract void ProcessDrop(T item, int oldIndex, int newIndex, DragDropEffects effect);

		/// <summary>
		/// The effects a drag of item may have; None keeps the row from being dragged.
		/// </summary>
		protected abstract DragDropEffects GetAllowedEffects(T item, MouseDevice mouse);

		/// <summary>
		/// The effect a drop of item on row indexUnderMouse (-1: no row) would have.
		/// </summary>
		protected abstract DragDropEffects GetDragEffect(T item, DragDropKeyStates states, DragDropEffects allowedEffects, int indexUnderMouse);

		/// <summary>
		/// Handles a key pressed in the list.
		/// </summary>
		protected abstract void processKey(KeyEventArgs e);

		private void wireEvents(bool attach)
		{
			if (attach)
			{
				listBox.AllowDrop = true;
				listBox.PreviewMouseLeftButtonDown += listBox_PreviewMouseButtonDown;
				listBox.PreviewMouseRightButtonDown += listBox_PreviewMouseButtonDown;
				listBox.PreviewMouseMove += listBox_PreviewMouseMove;
				listBox.DragEnter += listBox_DragOver;
				listBox.DragOver += listBox_DragOver;
				listBox.Drop += listBox_Drop;
				listBox.KeyDown += listBox_KeyDown;
			}
			else
			{
				listBox.PreviewMouseLeftButtonDown -= listBox_PreviewMouseButtonDown;
				listBox.PreviewMouseRightButtonDown -= listBox_PreviewMouseButtonDown;
				listBox.PreviewMouseMove -= listBox_PreviewMouseMove;
				listBox.DragEnter -= listBox_DragOver;
				listBox.DragOver -= listBox_DragOver;
				listBox.Drop -= listBox_Drop;
				listBox.KeyDown -= listBox_KeyDown;
			}
		}

		private int indexUnderMouse(Point point)
		{
			DependencyObject hit = listBox.InputHitTest(point) as DependencyObject;
			DependencyObject container = hit == null ? null : listBox.ContainerFromElement(hit);
			return container == null ? -1 : listBox.ItemContainerGenerator.IndexFromContainer(container);
		}

		private T draggedItem(DragEventArgs e)
		{
			return e.Data.GetDataPresent(typeof(T)) ? e.Data.GetData(typeof(T)) as T : null;
		}

		private void listBox_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point point = e.GetPosition(listBox);
			dragIndex = indexUnderMouse(point);
			dragStart = dragIndex < 0 ? (Point?)null : point;
		}

		private void listBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragStart == null)
				return;
			if (e.LeftButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
			{
				dragStart = null;
				return;
			}

			Vector moved = e.GetPosition(listBox) - dragStart.Value;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
				Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			dragStart = null;

			T item = dragIndex < listBox.Items.Count ? listBox.Items[dragIndex] as T : null;
			if (item == null)
				return;
			DragDropEffects allowed = GetAllowedEffects(item, e.MouseDevice);
			if (allowed == DragDropEffects.None)
				return;
			DragDrop.DoDragDrop(listBox, new DataObject(typeof(T), item), allowed);
		}

		private void listBox_DragOver(object sender, DragEventArgs e)
		{
			lastEffect = GetDragEffect(draggedItem(e), e.KeyStates, e.AllowedEffects, indexUnderMouse(e.GetPosition(listBox)));
			e.Effects = lastEffect;
			e.Handled = true;
		}

		/// <summary>
		/// The drop takes the effect of the last DragOver: by now the right button that asked for
		/// a copy is already up.
		/// </summary>
		private void listBox_Drop(object sender, DragEventArgs e)
		{
			T item = draggedItem(e);
			int index = indexUnderMouse(e.GetPosition(listBox));
			e.Effects = item == null || index < 0 ? DragDropEffects.None : lastEffect;
			if (e.Effects != DragDropEffects.None)
				ProcessDrop(item, listBox.Items.IndexOf(item), index, e.Effects);
			e.Handled = true;
		}

		private void listBox_KeyDown(object sender, KeyEventArgs e)
		{
			processKey(e);
		}
	}
}
