/*
 * ServerInfo wraps one server as a bindable list item, built either from a service, name and
 * address or from a ServerData object. Assigning ServerData copies its name, address and service,
 * looks up favorite status in that service's ProfileServers, and subscribes to its changes. Those
 * changes are then re-raised on this item with a "ServerData." prefix. Query refreshes the data
 * through App.ServerManager, and ServerInfoList finds items by address.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using BelbeTia.Servers;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
    public class ServerInfo : INotifyPropertyChanged, IWeakEventListener
    {
        private string name;        
        private string joinIPAndPort;        
        private bool isFavorite;
        private bool isRecent;
        private Service service;
        private ServerData serverData;
        /// <summary>
        /// Backing delegate for PropertyChanged; every setter reads it directly and skips raising
        /// when it is null.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        private ServerRecord recent;

        /// <summary>
        /// Notifies the control when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChanged -= value; }
        }

        public bool IsFavorite
        {
            get { return isFavorite; }
            set
            {
                // Returning on an equal value keeps bindings from getting an event when nothing
                // changed.
                if (isFavorite == value)
                    return;
                isFavorite = value;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs("IsFavorite"));
            }
        }

 
        /// <summary>
        /// Read-only; it changes only through setIsRecent, which the Recent setter calls.
        /// </summary>
        public bool IsRecent
        {
            get { return isRecent; }
        }

        /// <summary>
        /// Three cases give true: the redial flag is set, the rules have a "maxplayers" entry and
        /// OpenSlots() returns 2 or less, or the state is Dead. For example, OpenSlots() returning
        /// 3 while the server is alive with no redial flag gives false.
        /// </summary>
        public bool IsRedialEnabled
        {
            get 
            {
                if (serverData == null)
                    return false;
                if (serverData.ServerRedial)
                    return true;
                if ((serverData.Rules.Contains("maxplayers") && serverData.OpenSlots() <= 2) || serverData.State == ServerDataState.Dead)
                    return true;
                return false;
            }
        }

        public void setIsRecent(bool value)
        {
            if (isRecent == value)
                return;
            isRecent = value;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs("IsRecent"));
        }


        public ServerRecord Recent
        {
            get { return recent; }
            set
            {
                if (recent == value)
                    return;
                recent = value;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs("Recent"));
                // Any non-null record marks the item as recent, and null clears it; Recent is
                // raised before IsRecent.
                setIsRecent(value != null);
            }
        }

        public ServerData ServerData
        {
            get { return serverData; }
            set
            {
                if (serverData == value)
                    return;
                // Stop listening to the old ServerData first, so a replaced object can no longer
                // push its changes into this item.
                if (serverData != null)
                    serverData.PropertyChanged -= serverData_PropertyChanged;
                serverData = value;
                // Assigning null only drops the data; Name, JoinIPAndPort, Service and IsFavorite
                // keep their previous values.
                if (serverData == null)
                    return;

                // The Name setter ignores a null or empty ServerName, so the previous name stays.
                Name = serverData.ServerName;

                JoinIPAndPort = serverData.JoinIPAndPort;
                Service = serverData.Service;
                // Favorites are kept per Service and matched by the address string.
                ProfileServers profileServers = ProfileServers.Get(Service);
                IsFavorite = profileServers.Favorites.Contains(JoinIPAndPort);

                // Every property of the new ServerData is followed (the handler runs under Mono,
                // which has no weak event managers).
                serverData.PropertyChanged += serverData_PropertyChanged;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // Null or empty names are dropped silently, with no notification.
                if (String.IsNullOrEmpty(value))
                    return;

                if (name == value)
                    return;
                name = value;
                if (propertyChanged != null)
                    propertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }


        public string JoinIPAndPort
        {
            get { return joinIPAndPort; }
            set
            {
                if (String.IsNullOrEmpty(value))
                    return;
                // Unlike the other setters, this neither compares values nor raises
                // PropertyChanged.
                joinIPAndPort = value;
            }
        }

        public Service Service
        {
            get { return service; }
            // Changing the service raises no notification, and IsFavorite is not recomputed.
            set { service = value; }

        }


        /// <summary>
        /// The fields are set directly, so a null or empty name is kept here even though the Name
        /// setter would reject it.
        /// </summary>
        public ServerInfo(Service service, string name, string joinIPAndPort)
        {
            this.service = service;
            this.name = name;
            this.joinIPAndPort = joinIPAndPort;
            ProfileServers profileServers = ProfileServers.Get(Service);
            IsFavorite = profileServers.Favorites.Contains(JoinIPAndPort);
        }

        public ServerInfo(ServerData serverData)
        {
            // Going through the property subscribes the handler and copies the fields; a null
            // argument leaves them all at their defaults.
            ServerData = serverData;
        }

        private void serverData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // The name is read from the current serverData field, not from sender, and is
            // refreshed on every change.
            Name = serverData.ServerName;


            if (propertyChanged != null)
            {
                // A change to "Players" is raised as "ServerData.Players"; a null or empty name is
                // passed on as "", which WPF treats as all properties changed.
                propertyChanged(this, new PropertyChangedEventArgs(String.IsNullOrEmpty(e.PropertyName) ? "" : "ServerData." + e.PropertyName));
                // IsRedialEnabled is computed, not stored, from the redial flag, the rules (the open
                // slots) and the state, so its change has to be raised on its own here.
                if (e.PropertyName == "ServerRedial" || e.PropertyName == "Rules" || e.PropertyName == "State")
                    propertyChanged(this, new PropertyChangedEventArgs("IsRedialEnabled"));
            }

        }


        #region IWeakEventListener Members
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only PropertyChangedEventManager deliveries are handled; returning false for other
            // managers reports them as not handled.
            if (managerType == typeof(PropertyChangedEventManager))
            {
                serverData_PropertyChanged(sender, (PropertyChangedEventArgs)e);
                return true;
            }
            return false;
        }
        #endregion

        public void Query(bool forceUpdate)
        {
            // Dead servers are not queried again; with no data yet, the query uses the stored
            // Service and address.
            if (ServerData != null && ServerData.State == ServerDataState.Dead)
                return;

            ServerData = App.ServerManager.SingleServerQuery(Service, JoinIPAndPort, forceUpdate);

        }
    }

    public class ServerInfoList : ObservableCollection<ServerInfo>
    {
        public ServerInfo Find(string joinIPAndPort)
        {
            // A linear scan that compares addresses ignoring case and returns the first match, or
            // null when nothing matches.
            foreach (ServerInfo item in Items)
                if (String.Compare(item.JoinIPAndPort, joinIPAndPort, true) == 0)
                    return item;

            return null;
        }
    }
}
