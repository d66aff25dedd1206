using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// A chat of the signed-in player (the owner) with the players attached to it.
	/// </summary>
	public interface IChatSession
	{
		/// <summary>
		/// The profile ID of the player whose session this is.
		/// </summary>
		int OwnerID { get; set; }

		/// <summary>
		/// The profile ID of the first player attached.
		/// </summary>
		int PrimaryID { get; }

		string Title { get; }

		IList<Person> Participants { get; }

		/// <summary>
		/// The messages sent and received in this session.
		/// </summary>
		ObservableCollection<Message> Messages { get; }

		/// <summary>
		/// The messages of earlier sessions with the same players.
		/// </summary>
		ObservableCollection<Message> History { get; }

		bool CanSendMessage { get; }

		/// <summary>
		/// Sends the text to the players attached; false when it could not be sent.
		/// </summary>
		bool SendMessage(string text);

		/// <summary>
		/// Deletes the history and the messages of this session.
		/// </summary>
		void PurgeHistory();

		bool IsAttached(int id);

		void Attach(int id);

		/// <summary>
		/// Ends the session and keeps its messages in the history.
		/// </summary>
		void Close();
	}
}
