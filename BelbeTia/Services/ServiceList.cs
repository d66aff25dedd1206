using System.Collections.ObjectModel;

namespace BelbeTia.Services
{
	/// <summary>
	/// A list of services that tells its listeners of every change.
	/// </summary>
	public class ServiceList : ObservableCollection<Service>
	{
	}
}
