using System.Windows.Forms;

namespace BelbeTia.Core.Threading
{
	/// <summary>
	/// A window that is never shown. It belongs to the thread that creates it, so timers and
	/// events handed to it (as their ISynchronizeInvoke) run on that thread.
	/// </summary>
	public class HiddenForm : Form
	{
		public HiddenForm(string name)
		{
			Name = name;
			Text = name;
			ShowInTaskbar = false;
			CreateHandle();
		}
	}
}
