namespace Comrade.Reactions
{
	/// <summary>
	/// The alert that an update of the program is available; acting on it shows the update window.
	/// </summary>
	public class ApplicationUpdateNotice : NoticeBase
	{
		private readonly string _patchName;

		public ApplicationUpdateNotice(string patchName)
			: base("Update", false, null)
		{
			_patchName = patchName;
		}

		public override string Title
		{
			get { return "Update Available"; }
		}

		public override string Details
		{
			get { return "Install it from the update window."; }
		}

		public override string Description
		{
			get { return _patchName + " is available"; }
		}

		public override void Notice()
		{
			ApplicationState.Instance.ShowUpdateCheck(true);
		}
	}
}
