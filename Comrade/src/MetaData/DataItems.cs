using System;

namespace Comrade.MetaData
{
	/// <summary>
	/// The parts of his data a player shares with others.
	/// </summary>
	[Flags]
	public enum DataItems
	{
		None = 0,
		Games = 1
	}
}
