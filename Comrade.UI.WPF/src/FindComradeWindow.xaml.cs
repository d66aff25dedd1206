/*
 * Keeps one shared find window: Instance creates and shows it on first access and returns it
 * afterwards. OnClosed clears the static, so the next access builds a new window.
 */
using System;
using System.Windows;
using BelbeTia.Controls.WPF;
using Comrade.UI.WPF.Controls;

namespace Comrade.UI.WPF
{
	/// <summary>
	/// Interaction logic for FindComradeWindow.xaml
	/// </summary>
	public partial class FindComradeWindow : SkinnedWindow
	{
		#region Static Public Properties

		private static FindComradeWindow instance = null;
		public static FindComradeWindow Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new FindComradeWindow();
					instance.Show();
				}
				return instance;
			}
		}
		#endregion

		#region Public Properties
		FindComradeActiveTab activeTab = FindComradeActiveTab.Search;
		public FindComradeActiveTab ActiveTab
		{
			get { return activeTab; }
			set
			{
				activeTab = value;
				// The tab is passed on to the FindBuddy control, which exists once the constructor
				// has run InitializeComponent.
				FindBuddy.ActiveTab = activeTab;
			}
		}
		#endregion

		#region Constructors

		public FindComradeWindow()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(FindComradeWindow_Loaded);
		}
		#endregion

		#region Event Handlers

		void FindComradeWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// The handler detaches itself, so the setup runs on the first load only.
			this.Loaded -= new RoutedEventHandler(FindComradeWindow_Loaded);
			// Enable esc-to-close feature.
			this.EscapeToClose = true;
		}
		#endregion

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// A closed WPF window cannot be shown again, so clearing the field lets Instance
			// create a fresh one.
			instance = null;
		}
	}
}
