using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;

using BelbeTia.Core.Diagnostics;

namespace Comrade
{
	/// <summary>
	/// Links a player's account with his account of a game's maker (its partner ID), through the
	/// link service the settings name (AccountLinkManager.Server), which knows the makers' accounts.
	/// </summary>
	public class AccountLinkManager
	{
		public enum LinkStatus
		{
			/// <summary>Not known: the game cannot be linked, or the service did not answer.</summary>
			Hidden,
			NotLinked,
			Linked,
			/// <summary>Several accounts of the game have that name.</summary>
			GameID_Multiple_Results
		}

		public delegate void LinkStatusChangedEventHandler(object sender, LinkStatusChangedEventArgs e);

		public class LinkStatusChangedEventArgs : EventArgs
		{
			public LinkStatusChangedEventArgs(int profileId, int partnerId, LinkStatus status)
			{
				ProfileID = profileId;
				PartnerID = partnerId;
				Status = status;
			}

			public int ProfileID { get; private set; }

			public int PartnerID { get; private set; }

			public LinkStatus Status { get; private set; }
		}

		private readonly Dictionary<string, LinkStatus> _statuses = new Dictionary<string, LinkStatus>();

		public event LinkStatusChangedEventHandler LinkStatusChanged;

		/// <summary>
		/// Whether the player's account is linked with his account of the partner; asked of the
		/// service once.
		/// </summary>
		public LinkStatus GetLinkStatus(int profileId, int partnerId)
		{
			LinkStatus status;
			if (!_statuses.TryGetValue(profileId + "/" + partnerId, out status))
			{
				status = Ask("status?profile=" + profileId + "&partner=" + partnerId);
				if (status != LinkStatus.Hidden)
					_statuses[profileId + "/" + partnerId] = status;
			}
			return status;
		}

		/// <summary>
		/// Links the player's account with the partner's account <paramref name="gameId"/>, which
		/// its password proves his.
		/// </summary>
		public LinkStatus Link(int profileId, int partnerId, string gameId, string password)
		{
			LinkStatus status = Ask("link?profile=" + profileId + "&partner=" + partnerId
				+ "&gameid=" + Uri.EscapeDataString(gameId) + "&password=" + Uri.EscapeDataString(password));
			_statuses[profileId + "/" + partnerId] = status;
			if (LinkStatusChanged != null)
				LinkStatusChanged(this, new LinkStatusChangedEventArgs(profileId, partnerId, status));
			return status;
		}

		private static LinkStatus Ask(string query)
		{
			try
			{
				using (WebClient client = new WebClient())
					return (LinkStatus)Enum.Parse(typeof(LinkStatus), client.DownloadString(ConfigurationSettings.AppSettings["AccountLinkManager.Server"] + query).Trim());
			}
			catch (WebException ex)
			{
				Log.Warning("The link service did not answer.", ex);
				return LinkStatus.Hidden;
			}
		}
	}
}
