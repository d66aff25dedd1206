/*
 * A form that centers itself on its parent at load when asked, and can be shown owned by a raw
 * window handle.
 */
using System;
using System.Windows.Forms;

namespace BelbeTia.Controls
{
	public class Form : System.Windows.Forms.Form
	{
		public Form()
		{
		}

		protected override void OnLoad(EventArgs e)
		{

			if (this.StartPosition == FormStartPosition.CenterParent)
				this.CenterToParent();

			base.OnLoad(e);
		}

		public void Show(System.IntPtr owner)
		{
            base.Show(new Win32HandleWrapper(owner));
		}
	}
}
