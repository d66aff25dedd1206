using System;

namespace Comrade
{
	/// <summary>
	/// How far a download has got; a listener sets Cancel to stop it.
	/// </summary>
	public class DownloadProgressEventArgs : EventArgs
	{
		private readonly int _pctComplete;
		private readonly TimeSpan _timeRemaining;

		public DownloadProgressEventArgs(int pctComplete, TimeSpan timeRemaining)
		{
			_pctComplete = pctComplete;
			_timeRemaining = timeRemaining;
		}

		public int PctComplete
		{
			get { return _pctComplete; }
		}

		public TimeSpan TimeRemaining
		{
			get { return _timeRemaining; }
		}

		public bool Cancel;
	}
}
