using System;
using System.Windows;
using System.Windows.Controls;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A grid splitter between two rows of a Grid that can swap the elements of those rows and
	/// tell the height one of them has after a drag.
	/// </summary>
	public class GridSplitterEx : GridSplitter
	{
		/// <summary>
		/// Swaps the elements of the row above the splitter with those of the row below it; each
		/// row keeps its height.
		/// </summary>
		public void SwapElements()
		{
			Grid grid = Parent as Grid;
			if (grid == null)
				return;

			int row = Grid.GetRow(this);
			foreach (UIElement child in grid.Children)
			{
				if (Grid.GetRow(child) == row - 1)
					Grid.SetRow(child, row + 1);
				else if (Grid.GetRow(child) == row + 1)
					Grid.SetRow(child, row - 1);
			}
		}

		/// <summary>
		/// The height in pixels of the row above or below the splitter, whatever unit (pixels,
		/// star, auto) its height was given in; null when the splitter is not between two rows of
		/// a Grid.
		/// </summary>
		public double? GetProperLength(GridSplitterExDirection direction)
		{
			Grid grid = Parent as Grid;
			if (grid == null)
				return null;

			int row = Grid.GetRow(this) + (direction == GridSplitterExDirection.CalculateTopRow ? -1 : 1);
			if (row < 0 || row >= grid.RowDefinitions.Count)
				return null;
			return grid.RowDefinitions[row].ActualHeight;
		}
	}
}
