using System;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A command link of a task dialog: a title in large text with a line of explanation under it,
	/// and an optional image (an ImageSource) beside them.
	/// </summary>
	public class TaskDialogCommandLink : TaskDialogOption
	{
		private string title;
		private string text;
		private object image;

		public TaskDialogCommandLink(string title, string text, object image)
		{
			this.title = title;
			this.text = text;
			this.image = image;
		}

		public string Title
		{
			get { return title; }
		}

		public string Text
		{
			get { return text; }
		}

		public object Image
		{
			get { return image; }
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(text) ? title : title + Environment.NewLine + text;
		}
	}
}
