/*
 * Signature of Service.FileChanged, raised by Join once per file found.
 */
namespace BelbeTia.Services
{
	public delegate void ServiceFileChangedEventHandler(object sender, ServiceFileChangedEventArgs e);
}
