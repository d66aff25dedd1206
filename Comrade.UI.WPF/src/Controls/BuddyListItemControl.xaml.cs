/*
 * WPF control for one buddy list entry that exposes its data context as a typed BuddyItem.
 */
using System.Windows.Controls;
using Comrade;
using System.Windows;

namespace Comrade.UI.WPF.Controls {
	/// <summary>
	/// Interaction logic for BuddyListItemControl.xaml
	/// </summary>
	public partial class BuddyListItemControl:UserControl {
		/// <summary>
		/// A data context of any other type throws InvalidCastException on read.
		/// </summary>
		public BuddyItem BuddyItem { get { return (BuddyItem) DataContext; } }

		public BuddyListItemControl() {
			InitializeComponent();
		}
	}
}
