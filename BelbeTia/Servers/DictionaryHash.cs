using System.Collections;

namespace BelbeTia.Servers
{
	/// <summary>
	/// Name/value pairs of a server (its rules), looked up by name and enumerated as DictionaryEntry.
	/// </summary>
	public class DictionaryHash : Hashtable
	{
	}
}
