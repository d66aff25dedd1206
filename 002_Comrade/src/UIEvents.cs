using System;

using BelbeTia.Core.Reactions;

namespace Comrade
{
	/// <summary>
	/// What the program asks of its windows: the windows subscribe (UIEventHandlers.WireEvents) and act.
	/// </summary>
	public static class UIEvents
	{
		#region Start-up and notices

		public delegate void ShowNoticeEventHandler(object sender, ShowNoticeEventArgs e);

		public class ShowNoticeEventArgs : EventArgs
		{
			public ShowNoticeEventArgs(INotice notice)
			{
				Notice = notice;
			}

			public INotice Notice { get; private set; }
		}

		/// <summary>
		/// A notice asks to be shown to the user.
		/// </summary>
		public static event ShowNoticeEventHandler ShowNotice;

		public static void OnShowNotice(INotice notice)
		{
			if (ShowNotice != null)
				ShowNotice(null, new ShowNoticeEventArgs(notice));
		}

		#endregion

		#region Presence
		#endregion

		#region Games
		#endregion
	}
}
