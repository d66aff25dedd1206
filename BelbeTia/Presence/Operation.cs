namespace BelbeTia.Presence
{
	/// <summary>
	/// A request to the presence server whose answer is reported through an event.
	/// </summary>
	public class Operation
	{
		private bool _completed;
		private bool _succeeded;
		private bool _cancelled;

		public bool Completed
		{
			get { return _completed; }
		}

		public bool Succeeded
		{
			get { return _succeeded; }
		}

		public bool Cancelled
		{
			get { return _cancelled; }
		}

		/// <summary>
		/// Drops the answer: a cancelled operation reports nothing more.
		/// </summary>
		public void Cancel()
		{
			_cancelled = true;
		}

		internal void Complete(bool succeeded)
		{
			_completed = true;
			_succeeded = succeeded;
		}
	}
}
