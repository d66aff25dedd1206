/*
 * A dialog that records whether the user pressed the fix button or cancel, exposed afterwards
 * through Fix. Fix starts false and stays false if the window is closed any other way. On Vista
 * and Vista64 the constructor shows the system shield icon, converted from its icon handle into a
 * 32x32 WPF image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;

namespace Comrade.UI.WPF
{
	public partial class RegistryChangeWindow:BelbeTia.Controls.WPF.SkinnedWindow
	{
		public bool Fix
		{
			get { return _fix; }
		}
		private bool _fix = false;

		public RegistryChangeWindow()
		{
			InitializeComponent();
			if(BelbeTia.Core.OSInformation.OSVersion ==  BelbeTia.Core.OSInformation.OS.Vista
			   || BelbeTia.Core.OSInformation.OSVersion ==  BelbeTia.Core.OSInformation.OS.Vista64)
			{

				ImageSource src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon((System.Drawing.SystemIcons.Shield).Handle,new Int32Rect(0,0,32,32),BitmapSizeOptions.FromEmptyOptions());
				imageShield.Source = src;
				imageShield.Visibility = Visibility.Visible;
			}
		}


		private void buttonFix_Click(object sender,RoutedEventArgs e)
		{
			_fix = true;
			this.Close();
		}

		private void buttonCancel_Click(object sender,RoutedEventArgs e)
		{
			_fix = false;
			this.Close();
		}
	}
}
