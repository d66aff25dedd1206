/*
 * Logs the user off through App.State, bound to Ctrl+L with the menu text "_Log Off". Whether it
 * is enabled comes from App.State.CanLogOff, called with false.
 */
using System.Windows.Input;

namespace Comrade.UI.WPF
{
	public class LogoffCommand:ComradeRoutedCommand
	{
		public LogoffCommand()
		{
			this.InputGestures.Add(new KeyGesture(Key.L,ModifierKeys.Control));
			this.Text = "_Log Off";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return App.State.CanLogOff(false);
		}

		protected override void OnExecute(object parameter = null)
		{
			App.State.LogOff();
		}
		#endregion
	}
}
