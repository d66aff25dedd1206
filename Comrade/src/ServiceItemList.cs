/*
 * An observable list of ServiceItem entries that can also be searched and pruned by the Service
 * each entry wraps, compared with ==.
 */
namespace Comrade
{
    using BelbeTia.Services;
    using System.Collections.ObjectModel;

    public class ServiceItemList : ObservableCollection<ServiceItem>
    {
        /// <summary>
        /// Removes every entry for the service, not just the first; each removal raises the
        /// collection's change notification.
        /// </summary>
        public void Remove(Service service)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Service == service)
                {
                    // The next item moves down into this place, so it is looked at again.
                    RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Stops at the first match; an empty list gives false.
        /// </summary>
        public bool Contains(Service service)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Service == service)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
