/*
 * Carries the service that ServiceManager reports added, removed, or whose installed state
 * changed.
 */
using System;

namespace BelbeTia.Services
{
	public class ServiceChangedEventArgs : EventArgs
	{
		private readonly Service service;

		public ServiceChangedEventArgs(Service service)
		{
			this.service = service;
		}

		public Service Service
		{
			get { return service; }
		}
	}
}
