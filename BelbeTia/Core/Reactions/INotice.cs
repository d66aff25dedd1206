using System;

namespace BelbeTia.Core.Reactions
{
	/// <summary>
	/// An alert in the notices list.
	/// </summary>
	public interface INotice
	{
		/// <summary>When the notice was raised; the list is kept newest first.</summary>
		DateTime When { get; }

		/// <summary>What the notice is about; one notice per type and data.</summary>
		object Data { get; }

		bool Seen { get; set; }

		/// <summary>A fleeting notice is only toasted, not kept in the alerts list.</summary>
		bool Fleeting { get; }

		/// <summary>Acts on the notice (opens what it is about).</summary>
		void Notice();
	}
}
