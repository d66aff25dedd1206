namespace BelbeTia.Core
{
	/// <summary>
	/// Handles SingleProgramInstance.DataReceived.
	/// </summary>
	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}
