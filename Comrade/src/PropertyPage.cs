using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// A page of the options dialog (OptionsForm); its Text is the tab's title. A page keeps its edits
	/// until the dialog's OK applies them (OnApply).
	/// </summary>
	public class PropertyPage : UserControl
	{
		/// <summary>
		/// The page holds edits not yet applied.
		/// </summary>
		public bool IsDirty { get; private set; }

		protected void SetDirty(bool dirty)
		{
			IsDirty = dirty;
		}

		/// <summary>
		/// Stores the page's values where the program reads them; false keeps the dialog open.
		/// </summary>
		public virtual bool OnApply()
		{
			SetDirty(false);
			return true;
		}
	}
}
