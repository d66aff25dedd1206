/*
 * WPF user control that holds a SmartMatchInfo as a dependency property; its clear handler blanks
 * both that object's HostOrIP and the server name text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Core;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF.SmartMatch
{
	public partial class ModifySearchControl : UserControl
	{
		/// <summary>
		/// The default value is null, so the control has no info until a host or binding assigns
		/// one.
		/// </summary>
		public static DependencyProperty SmartMatchInfoProperty = DependencyProperty.Register("SmartMatchInfo", typeof(SmartMatchInfo), typeof(ModifySearchControl), new PropertyMetadata(null));

		public SmartMatchInfo SmartMatchInfo
		{
			get
			{
				return (SmartMatchInfo)GetValue(SmartMatchInfoProperty);
			}

			set
			{
				SetValue(SmartMatchInfoProperty, value);
			}
		}

		public ModifySearchControl()
		{
			InitializeComponent();
		}

		private void clear_Click(object sender, EventArgs e)
		{
			// SmartMatchInfo must be assigned before this runs.
			SmartMatchInfo.HostOrIP = String.Empty;
			serverNameTextBox.Text = String.Empty;
		}
	}
}
