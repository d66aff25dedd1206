/*
 * Keeps a shared list of installed, supported services in step with the application's service
 * manager. Initialize hooks the manager's add, remove, change and refresh events and runs Update;
 * Close unhooks them and empties the list. The list of all supported services is held only through
 * a weak reference and is rebuilt by AllGames when missing. All state is static, so every instance
 * shares it.
 */
using System;

using BelbeTia.Services;

namespace Comrade
{
    public class ServiceCollections
    {
        /// <summary>
        /// Shared by every instance and by the static event handlers; holds only services that are
        /// installed and supported.
        /// </summary>
        private static ServiceItemList installedGames = new ServiceItemList();
        /// <summary>
        /// Held weakly, so the full list lives only while a caller keeps it; once it is collected,
        /// Target reads null and the handlers and Update skip it until AllGames rebuilds it.
        /// </summary>
        private static WeakReference allGames = new WeakReference(null);

        private static bool initialized = false;

        public ServiceCollections()
        {
        }

        public ServiceList AllGames
        {
            get
            {
                var games = (ServiceList)allGames.Target;
				// The new list is stored in the weak reference before Update runs, because Update
				// and addItem reach it only through that reference; in the other order it would
				// stay empty.
				if (games == null)
				{
					games = new ServiceList();
					allGames.Target = games;

					ServiceCollections.Update();
				}

                return games;
            }
        }

        public ServiceItemList InstalledGames
        {
            get
            {
                return installedGames;
            }
        }

        public void Initialize()
        {
            // Hooking twice would make every handler run twice per event; the flag is set even
            // when wireEvents found no manager and hooked nothing.
            if (!initialized)
            {
                wireEvents(true);
                ServiceCollections.Update();
            }

            initialized = true;
        }

        public void Close()
        {
            wireEvents(false);
            installedGames.Clear();
            initialized = false;
        }

        private void wireEvents(bool connect)
        {
            if (ApplicationState.Instance == null || ApplicationState.Instance.ServiceManager == null)
            {
                return;
            }

            if (connect)
            {
                App.ServiceManager.ServiceAdded += new ServiceChangedEventHandler(ServiceManager_ServiceAdded);
                App.ServiceManager.ServiceRemoved += new ServiceChangedEventHandler(ServiceManager_ServiceRemoved);
                App.ServiceManager.ServiceChanged += new ServiceChangedEventHandler(ServiceManager_ServiceChanged);
                App.ServiceManager.ServicesRefreshed += new EventHandler(ServiceManager_ServicesRefreshed);				
            }
            else
            {
                // Unsubscribing with a fresh delegate works because delegates to the same static
                // method compare equal.
                App.ServiceManager.ServiceAdded -= new ServiceChangedEventHandler(ServiceManager_ServiceAdded);
                App.ServiceManager.ServiceRemoved -= new ServiceChangedEventHandler(ServiceManager_ServiceRemoved);
                App.ServiceManager.ServiceChanged -= new ServiceChangedEventHandler(ServiceManager_ServiceChanged);
                App.ServiceManager.ServicesRefreshed -= new EventHandler(ServiceManager_ServicesRefreshed);
            }
        }

        private static void ServiceManager_ServiceAdded(object sender, ServiceChangedEventArgs e)
        {
            ServiceCollections.addItem(installedGames, e.Service);
        }

        private static void ServiceManager_ServiceRemoved(object sender, ServiceChangedEventArgs e)
        {
            var games = (ServiceList)allGames.Target;
            if (games != null)
            {
                games.Remove(e.Service);
            }
            installedGames.Remove(e.Service);
        }


        /// <summary>
        /// A change may flip the installed state, so the item is added or removed; the all-games
        /// list is left as it is.
        /// </summary>
        private static void ServiceManager_ServiceChanged(object sender, ServiceChangedEventArgs e)
        {
            ServiceCollections.checkInstalled(e.Service);
        }

        private static void ServiceManager_ServicesRefreshed(object sender, EventArgs e)
        {
            ServiceCollections.Update();
        }

        /// <summary>
        /// Empties the all-games list, refills it through addItem, and reconciles installedGames
        /// against a fresh list rather than replacing it, so holders of installedGames keep the
        /// same collection.
        /// </summary>
        public static void Update()
        {
			if (ApplicationState.Instance == null)
				return;

            var games = (ServiceList)allGames.Target;
            if (games != null)
            {
                games.Clear();
            }

            var newList = new ServiceItemList();
            foreach (Service service in App.ServiceManager.Services)
            {
                ServiceCollections.addItem(newList, service);
            }

            // Removals are gathered first because changing installedGames while enumerating it
            // throws.
            var toBeRemoved = new ServiceItemList();
            foreach (var item in installedGames)
            {
                if (!newList.Contains(item))
                {
                    toBeRemoved.Add(item);
                }
            }

            foreach (var item in toBeRemoved)
            {
                installedGames.Remove(item);
            }

            foreach (var item in newList)
            {
                if (!installedGames.Contains(item))
                {
                    installedGames.Add(item);
                }
            }

            UIEvents.OnProfileServiceOptionChanged(null, null);
        }

        /// <summary>
        /// Unsupported services are skipped; supported ones go to the all-games list when it is
        /// alive, and only installed ones get a ServiceItem in the given list.
        /// </summary>
        private static void addItem(ServiceItemList mygames, Service service)
        {
            if (ApplicationState.IsServiceSupported(service))
            {
                var games = (ServiceList)allGames.Target;
                if (games != null)
                {
                    games.Add(service);
                }

                if (service.Installed)
                {
                    var item = new ServiceItem(service);
                    mygames.Add(item);
                }
            }
        }

        /// <summary>
        /// Matching uses ServiceItemList's Service overloads, so every item wrapping an uninstalled
        /// service is removed at once.
        /// </summary>
        private static void checkInstalled(Service service)
        {
            if (service.Installed)
            {
                if (!installedGames.Contains(service))
                {
                    installedGames.Add(new ServiceItem(service));
                }
            }
            else
            {
                if (installedGames.Contains(service))
                {
                    installedGames.Remove(service);
                }
            }
        }

    }
}
