using System;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Which of the two rows beside a GridSplitterEx GetProperLength measures.
	/// </summary>
	public enum GridSplitterExDirection
	{
		/// <summary>The row above the splitter.</summary>
		CalculateTopRow,
		/// <summary>The row below the splitter.</summary>
		CalculateBottomRow
	}
}
