/*
 * Shows a buddy request from a message's sender and lets the user authorize or deny it. The
 * constructor looks up the sender's profile, marks the request notice as seen, and then hooks the
 * profile and connection events. OnClosing unhooks them through wireEvents(false), but only once
 * the close goes ahead. Both buttons mark the message read, remove the notice and answer the
 * request through the connection before closing. The window also closes itself when the connection
 * drops.
 */
using System;
using System.Collections.Generic;
using BelbeTia.Controls.WPF;
using BelbeTia.Presence;
using System.ComponentModel;
using System.Windows;

namespace Comrade.UI.WPF
{
	/// <summary>
	/// Interaction logic for BuddyAuthorizationWindow.xaml
	/// </summary>
	public partial class BuddyAuthorizationWindow : SkinnedWindow
	{
		#region Public Properties
		Profile profile;
		public Profile Profile
		{
			get { return profile; }
		}

		Message message;
		public Message Message
		{
			get { return message; }
		}		
		#endregion

		#region Constructors

		public BuddyAuthorizationWindow(Message message)
		{
			this.message = message;
			// The profile is fetched before wireEvents and setName because both dereference it.
			profile = ApplicationState.Instance.Connection.GetProfile(message.From);			
			ApplicationState.Instance.Notices.SetSeen(typeof(Comrade.Reactions.BuddyRequestNotice), message.From, true);

			// Controls such as addCheckBox and nickNameText exist only after InitializeComponent,
			// so every step that touches them comes after it.
			InitializeComponent();
			wireEvents(true);

			// An existing buddy gets the add option hidden, disabled and unchecked, so
			// authorize_Click never calls addBuddy for them; anyone else sees it checked by
			// default.
			bool isBuddy = ApplicationState.Instance.Connection.IsBuddy(message.From);
			addCheckBox.IsEnabled = !isBuddy;
			addCheckBox.Visibility = isBuddy ? Visibility.Collapsed : Visibility.Visible;
			addCheckBox.IsChecked = !isBuddy;
			setName();

			// Enable esc-to-close feature.
			this.EscapeToClose = true;
		}
		#endregion

		#region Event Handlers
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// If another handler cancels the close, the window stays open and keeps its
			// subscriptions.
			if (!e.Cancel)
				wireEvents(false);
		}

		/// <summary>
		/// True subscribes and false unsubscribes the same three handlers; removal works because a
		/// new delegate for the same method and target counts as equal. The calls must pair, or the
		/// shared connection keeps holding this window.
		/// </summary>
		void wireEvents(bool connect)
		{
			Connection connection = ApplicationState.Instance.Connection;
			if (connect)
			{
				profile.PropertyChanged += new PropertyChangedEventHandler(profile_PropertyChanged);
				connection.StateChanged += new EventHandler(connection_StateChanged);
				connection.Error += new EventHandler(connection_Error);
			}
			else
			{
				profile.PropertyChanged -= new PropertyChangedEventHandler(profile_PropertyChanged);
				connection.StateChanged -= new EventHandler(connection_StateChanged);
				connection.Error -= new EventHandler(connection_Error);
			}
		}
		#endregion

		#region UI Event Handlers

		void profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			setName();
		}

		/// <summary>
		/// The full name is trimmed and shown in parentheses only when more than one character
		/// remains: " Al " gives "(Al)", while "A", null or empty give an empty label.
		/// </summary>
		void setName()
		{
			nickNameText.Text = profile.UniqueNick;
			string fullName;
			if (String.IsNullOrEmpty(profile.FullName))
				fullName = String.Empty;
			else
				fullName = profile.FullName.Trim();
			if (!String.IsNullOrEmpty(fullName) && fullName.Length > 1)
			{
				realNameText.Text = String.Format("({0})", fullName);
			}
			else
			{
				realNameText.Text = String.Empty;
			}
		}

		/// <summary>
		/// Any state change that leaves the connection not connected closes the window.
		/// </summary>
		void connection_StateChanged(object sender, EventArgs e)
		{
			if (!ApplicationState.Instance.Connection.IsConnected)
			{
				Close();
			}
		}

		void connection_Error(object sender, EventArgs e)
		{
			// Do nothing for now.
		}

		/// <summary>
		/// The notice is removed and the request authorized before addBuddy opens the request
		/// window; this window closes last.
		/// </summary>
		void authorize_Click(object sender, EventArgs e)
		{
			message.Read = true;
			ApplicationState.Instance.Notices.Remove(typeof(Comrade.Reactions.BuddyRequestNotice), message.From);
			ApplicationState.Instance.Connection.AuthorizeBuddyRequest(message.From);

			if (addCheckBox.IsChecked == true)
				addBuddy();

			Close();
		}

		void deny_Click(object sender, EventArgs e)
		{
			message.Read = true;
			ApplicationState.Instance.Notices.Remove(typeof(Comrade.Reactions.BuddyRequestNotice), message.From);
			refuse();
			Close();
		}

		// When clicked, show this user's profile.
		void profile_Click(object sender, EventArgs e)
		{
			HomeWindow.ShowProfile(message.From);
		}
		
		#endregion

		void addBuddy()
		{
			ApplicationState.Instance.ShowRequestComrade(message.From);
		}

		/// <summary>
		/// The deny is always sent; ignoreCheckBox only adds the ignore call on top.
		/// </summary>
		void refuse()
		{
			ApplicationState.Instance.Connection.DenyBuddyRequest(message.From);
			if (ignoreCheckBox.IsChecked == true)
				ApplicationState.Instance.Connection.IgnoreProfile(message.From);
		}

	}
}
