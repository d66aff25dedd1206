/*
 * Keeps three numeric text fields consistent in a player-count control. Whenever one of them gains
 * or loses keyboard focus, min and max are reconciled and open slots are capped at max minus min.
 * The host from the DataContext sets the ranges of the min and max fields. Focus handlers are
 * attached only while a host is present, and they are detached before the next host is taken.
 */
namespace Comrade.UI.WPF.SmartMatch
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	public partial class PlayerCount : UserControl
	{
		private Comrade.SmartMatch.PlayerCountHost host;

		public PlayerCount()
		{
			InitializeComponent();
			DataContextChanged += 
				new DependencyPropertyChangedEventHandler(PlayerCount_DataContextChanged);
		}

		void PlayerCount_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (host != null)
				wireEvents(false);
			host = DataContext as Comrade.SmartMatch.PlayerCountHost;
			if (host == null)
				return;

			minPlayers.Min = 0;
			minPlayers.Max = host.MaxPlayers.MaxRange;
			maxPlayers.Max = host.MaxPlayers.MaxRange;
			
			wireEvents(true);
		}

		private void wireEvents(bool listen)
		{
			if (listen)
			{
				minPlayers.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
				maxPlayers.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
				openSlots.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
			}
			else
			{
				minPlayers.IsKeyboardFocusedChanged -= new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
				maxPlayers.IsKeyboardFocusedChanged -= new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
				openSlots.IsKeyboardFocusedChanged -= new DependencyPropertyChangedEventHandler(number_IsKeyboardFocusedChanged);
			}
		}

		private void number_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			int min;
			int max;
			// Nothing happens unless both min and max hold text; unparsable text counts as 0.
			if (getNumberValue(minPlayers.Text, out min) && getNumberValue(maxPlayers.Text, out max))
			{
				// The field that changed focus wins: min raises max to match it, and max lowers
				// min to match it. For example, min 6 and max 4 on the min field gives max 6.
				// Focus changes on open slots change neither.
				if (sender == minPlayers)
				{
					if (max < min)
					{
						max = min;
						maxPlayers.Text = max.ToString();
					}
				}
				else if (sender == maxPlayers)
				{
					if (min > max)
					{
						min = max;
						minPlayers.Text = min.ToString();
					}
				}

				validateOpenSlots(min, max);
			}
		}

		private void validateOpenSlots(int min, int max)
		{
			int slots;
			if (getNumberValue(openSlots.Text, out slots))
			{
				// For example, min 2 and max 8 caps open slots at 6.
				if (slots > max - min)
				{
					slots = max - min;
					openSlots.Text = slots.ToString();
				}
			}
		}

		private bool getNumberValue(string str, out int n)
		{
			n = 0;
			if (string.IsNullOrEmpty(str))
				return false;

			try
			{
				n = Convert.ToInt32(str);
			}
			catch
			{
				// unparsable input (e.g. a lone "-") counts as 0,
				// further input will fix it.
			}

			// Any non-empty text returns true, so unparsable input is reconciled as 0 instead of
			// being skipped.
			return true;
		}
	}
}
