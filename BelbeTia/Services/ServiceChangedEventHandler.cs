/*
 * Signature of ServiceManager's ServiceAdded, ServiceRemoved and ServiceChanged events.
 */
namespace BelbeTia.Services
{
	public delegate void ServiceChangedEventHandler(object sender, ServiceChangedEventArgs e);
}
