using System;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// An option a task dialog shows as one of its buttons, and hands back as the selected one.
	/// The button shows the option itself, so its text is what ToString returns.
	/// </summary>
	public abstract class TaskDialogOption
	{
		private bool isDefault = false;

		/// <summary>
		/// True for the option that the Enter key selects.
		/// </summary>
		public bool IsDefault
		{
			get { return isDefault; }
			set { isDefault = value; }
		}
	}
}
