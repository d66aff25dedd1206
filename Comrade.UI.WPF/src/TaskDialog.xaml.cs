/*
 * Shows a task dialog with summary, description, image, an optional preference checkbox and a list
 * of options, and records which option ended it. Any element inside the window that raises
 * OptionSelectedCommand with a TaskDialogOption as parameter reaches the command binding set up in
 * the constructor, which stores that option and sets DialogResult. Callers fill the properties and
 * Options before showing the window, then read SelectedOption and IsPreferenceChecked after it
 * closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
    /// <summary> Win32 like task dialog </summary>
    public partial class TaskDialog : SkinnedWindow
    {
        /// <summary>
        /// Initializes a new instance of the TaskDialog class.
        /// </summary>
        public TaskDialog()
        {
            // set the app's window as owner
            this.Owner = ((App)Application.Current).ActiveWindow;

            // SelectedOption stays null until an option command runs, so a dialog closed any other
            // way reports no selection.
            _selectedOption = null;	// nothing yet
            _options = new ObservableCollection<TaskDialogOption>();

            // The binding sits on the window itself, so the routed command raised by any element
            // inside it is handled here.
            this.CommandBindings.Add(
                new CommandBinding(OptionSelectedCommand,
                    ExecutedOptionSelectedCommand, CanExecuteOptionSelectedCommand));

            Loaded += OnLoaded;
            Activated += OnActivated;

            this.WindowStartupLocation = 
				WindowStartupLocation.CenterOwner;
			
            InitializeComponent();
        }
        #region Event Overrides

        void OnActivated(object sender, EventArgs e)
        {
            EnsureVisible(this);
        }

        void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing again on Loaded means SelectedOption only reflects a command executed after
            // the window has loaded.
            _selectedOption = null;
        }
        #endregion
		
		/// <summary>
		/// The summary text (larger fonts)
		/// </summary>
		public string Summary
		{
			get { return (string)GetValue(SummaryProperty); }
			set { SetValue(SummaryProperty, value); }
		}
		/// <summary>
		/// Summary and Description default to an empty string, while the preference text and its
		/// tooltip default to null.
		/// </summary>
		public static readonly DependencyProperty SummaryProperty = DependencyProperty.Register("Summary", typeof(string), typeof(TaskDialog), new FrameworkPropertyMetadata(string.Empty));
		
		/// <summary>
		/// The description text (small readable fonts)
		/// </summary>
		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(TaskDialog), new FrameworkPropertyMetadata(string.Empty));
		
		/// <summary>
		/// The main image shown top left
		/// </summary>
		public ImageSource MainImage
		{
			get { return (ImageSource)GetValue(MainImageProperty); }
			set { SetValue(MainImageProperty, value); }
		}
		public static readonly DependencyProperty MainImageProperty = DependencyProperty.Register("MainImage", typeof(ImageSource), typeof(TaskDialog), new FrameworkPropertyMetadata(null));	
		
		/// <summary>
		/// The optional preference checkbox
		/// </summary>
		public string Preference
		{
			get { return (string)GetValue(PreferenceProperty); }
			set { SetValue(PreferenceProperty, value); }
		}
		public static readonly DependencyProperty PreferenceProperty = DependencyProperty.Register("Preference", typeof(string), typeof(TaskDialog), new FrameworkPropertyMetadata(null));
		
		/// <summary>
		/// The preference tooltip
		/// </summary>
		public string PreferenceTip
		{
			get { return (string)GetValue(PreferenceTipProperty); }
			set { SetValue(PreferenceTipProperty, value); }
		}
		public static readonly DependencyProperty PreferenceTipProperty = DependencyProperty.Register("PreferenceTip", typeof(string), typeof(TaskDialog), new FrameworkPropertyMetadata(null));
		
		/// <summary>
		/// Checks or unchecks the preference (false by default)
		/// </summary>
		public bool IsPreferenceChecked
		{
			get { return (bool)GetValue(IsPreferenceCheckedProperty); }
			set { SetValue(IsPreferenceCheckedProperty, value); }
		}
		public static readonly DependencyProperty IsPreferenceCheckedProperty = DependencyProperty.Register("IsPreferenceChecked", typeof(bool), typeof(TaskDialog), new FrameworkPropertyMetadata(false));
		
		/// <summary>
		/// The collection of task buttons.
		/// </summary>
		public ObservableCollection<TaskDialogOption> Options
		{
			get { return _options; }
		}
		/// <summary>
		/// Created once in the constructor and exposed without a setter, so callers add options to
		/// this same collection; being observable, bound UI sees later additions.
		/// </summary>
		ObservableCollection<TaskDialogOption> _options;

		/// <summary>
		/// The dialog button that was pressed.
		/// </summary>
		public TaskDialogOption SelectedOption
		{
			get { return _selectedOption; }
		}
		TaskDialogOption _selectedOption;

		public static RoutedCommand OptionSelectedCommand = new RoutedCommand( "OptionSelectedCommand", typeof(TaskDialog)); 
		void CanExecuteOptionSelectedCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			// Always executable, so the option command is never disabled by this binding.
			e.CanExecute = true;
		}

		void ExecutedOptionSelectedCommand(Object sender, ExecutedRoutedEventArgs e)
		{
			// A parameter that is not a TaskDialogOption leaves SelectedOption null, yet
			// DialogResult is still set to true.
			_selectedOption = e.Parameter as TaskDialogOption;
			DialogResult = true;
		}
    }
}
