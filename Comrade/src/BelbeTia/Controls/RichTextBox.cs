using System.Windows.Forms;

namespace BelbeTia.Controls
{
	/// <summary>
	/// Extension of the RichTextBox control with support for the transparent flag ( and eliminating flicker using the 
	/// AllPaintingInWMPaint and DoubleBuffered options
	/// </summary>
	public class RichTextBox : System.Windows.Forms.RichTextBox
	{
		/// <summary>
		/// Read only when the window handle is created in CreateParams, so changing it afterwards
		/// has no effect until the handle is recreated.
		/// </summary>
		bool transparentBackground = false;

		public bool TransparentBackground
		{
			get { return this.transparentBackground; }
			set { this.transparentBackground = value; }
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RichTextBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Together these styles make painting happen in one buffered pass, which reduces
			// flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override CreateParams CreateParams
		{
			get 
			{
				CreateParams cp = base.CreateParams;
				// With a transparent extended style, the parent is painted first and shows through
				// the text box.
				if(transparentBackground)
					cp.ExStyle |= 32; // WS_EX_TRANSPARENT
				return cp;
			}
		}

        protected override void WndProc(ref Message m)
        {
            // When the box is transparent, scrolling would leave the old background behind. The
            // box is repainted fully after the base control has handled the scroll.
            if (transparentBackground && m.Msg == 0x115) // WM_VSCROLL
            {
                base.WndProc(ref m);
                this.Refresh();
            }
            else
                base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

	}
}
