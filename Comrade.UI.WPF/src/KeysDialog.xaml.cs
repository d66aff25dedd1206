using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
	public partial class KeysDialog : SkinnedWindow
	{
		public KeysDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only one hint dialog exists at a time; opening a new one closes the old one.
		/// </summary>
		public static void ShowDialog( Control control )
		{
			if( control == null )
				return;

			if( _keysDialog != null )
				_keysDialog.Close();

			_keysDialog = new KeysDialog();
			_keysDialog.WindowStartupLocation = WindowStartupLocation.Manual;

			//  Need to aggregate off-sets to approximate the screen location
			DependencyObject frameWork	= control;
			Vector offsets				= new Vector( 0, 0 );
			// Adds up visual offsets up to the root and adds the window's screen position, which
			// gives an approximate screen point for the control.
			do
			{
				offsets += VisualTreeHelper.GetOffset( frameWork as Visual );
				if( frameWork is Window )
				{
                    Window window = ( Window )frameWork;
					offsets.X += window.Left;
					offsets.Y += window.Top;
				}
				frameWork = VisualTreeHelper.GetParent( frameWork );
			} while( frameWork != null );

			//  Move the dialog
			_keysDialog.Left	= offsets.X;
			_keysDialog.Top		= offsets.Y;

			//  Setup cleanup
			_keysDialog.Closed += new EventHandler( keysDialog_Closed );

			//  Pass on the data for the control, so we can bind against specific instances
			_keysDialog.DataContext = control.DataContext;
			_keysDialog.Show();
		}

		private static void keysDialog_Closed( object sender, EventArgs e )
		{
			// Releases the static reference so the closed dialog can be collected and the next
			// call builds a new one.
			_keysDialog.Closed -= new EventHandler( keysDialog_Closed );
			_keysDialog = null;
		}

		private static KeysDialog _keysDialog = null;
	}
}
