/*
 * An always-enabled command, bound to Ctrl+E and labelled "_Edit Profile...", that opens the
 * profile form through ApplicationState.Instance.ShowEditProfileForm.
 */
using System.Windows.Input;

namespace Comrade.UI.WPF
{
	public class ShowEditProfileCommand:ComradeRoutedCommand
	{
		public ShowEditProfileCommand()
		{
			this.InputGestures.Add(new KeyGesture(Key.E,ModifierKeys.Control));
			this.Text = "_Edit Profile...";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.Instance.ShowEditProfileForm();
		}
		#endregion
		
	}
}
