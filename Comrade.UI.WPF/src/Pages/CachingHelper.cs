using System;
using BelbeTia.Services;

namespace Comrade.UI.WPF.Pages
{
    /// <summary>
    /// Names of the games (products) the program knows, read from its services catalogue.
    /// </summary>
    public static class CachingHelper
    {
        /// <summary>
        /// The full name of the game with this service ID; empty for an unknown one.
        /// </summary>
        public static string GetProductName(int serviceID)
        {
            Service service = ApplicationState.Instance.ServiceManager.GetFromID(serviceID);
            return service == null ? String.Empty : service.FullName;
        }
    }
}
