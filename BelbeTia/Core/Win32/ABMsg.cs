namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// Messages of SHAppBarMessage.
	/// </summary>
	public enum ABMsg
	{
		ABM_GETTASKBARPOS = 5,
	}
}
