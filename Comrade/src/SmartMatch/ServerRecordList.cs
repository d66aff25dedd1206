using BelbeTia.Core.Collections;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Server records looked up by address.
	/// </summary>
	public class ServerRecordList : ObservableKeyedCollection<string, ServerRecord>
	{
		/// <summary>
		/// The record of that address, or null.
		/// </summary>
		public ServerRecord Find(string joinIPAndPort)
		{
			return Contains(joinIPAndPort) ? this[joinIPAndPort] : null;
		}

		protected override string GetKeyForItem(ServerRecord item)
		{
			return item.JoinIPAndPort;
		}
	}
}
