namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The screen edge of an application bar (APPBARDATA.uEdge).
	/// </summary>
	public enum ABEdge
	{
		ABE_LEFT = 0,
		ABE_TOP = 1,
		ABE_RIGHT = 2,
		ABE_BOTTOM = 3,
	}
}
