namespace BelbeTia.Services
{
	/// <summary>
	/// A service as an entry of a games list. Two items are equal when they hold the same service.
	/// </summary>
	public class ServiceItem
	{
		private readonly Service service;

		public ServiceItem(Service service)
		{
			this.service = service;
		}

		public Service Service
		{
			get { return service; }
		}

		public override bool Equals(object obj)
		{
			ServiceItem other = obj as ServiceItem;
			return other != null && other.service == service;
		}

		public override int GetHashCode()
		{
			return service == null ? 0 : service.GetHashCode();
		}
	}
}
