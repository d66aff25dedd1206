using System;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A plain push button of a task dialog.
	/// </summary>
	public class TaskDialogButton : TaskDialogOption
	{
		private string text;

		public TaskDialogButton(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// The button's caption.
		/// </summary>
		public string Text
		{
			get { return text; }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
