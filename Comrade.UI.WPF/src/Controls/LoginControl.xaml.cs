using System;
using System.Windows;
using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// The sign-in form of the login window: an email or unique nick and a password, signed in
    /// through ApplicationState. A failed sign-in shows the connection's reason.
    /// </summary>
    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();

            // A command line that asks for an account (a download's link) fills it in.
            if (ApplicationState.Instance != null && ApplicationState.Instance.CommandLine != null)
                login.Text = ApplicationState.Instance.CommandLine.Login;
        }

        private void signIn_Click(object sender, RoutedEventArgs e)
        {
            error.Text = String.Empty;
            if (!ApplicationState.Instance.LogOn(login.Text.Trim(), password.Password))
                error.Text = ApplicationState.Instance.Connection.LastError;
        }
    }
}
