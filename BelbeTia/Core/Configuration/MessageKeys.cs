namespace BelbeTia.Core.Configuration
{
	/// <summary>
	/// The key that sends a chat message.
	/// </summary>
	public enum MessageKeys
	{
		Enter,
		CtrlEnter,
		ShiftEnter,
	}
}
