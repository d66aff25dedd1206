/*
 * Presents one Person's public profile as bindable strings and collections. Setting Person unhooks
 * the previous person, which detaches handlers, cancels a running buddy-list request and clears
 * the lists. It then hooks the new one: it subscribes to profile and profile-data changes, asks
 * the server to refresh the profile, builds the games list from the pipe-separated InstalledGames
 * string, and requests the buddy list if it is public. The text properties return "n/a" when there
 * is no person, the field is not public or the value is unknown. Buddies are filled when the
 * connection's buddy-list operation completes, and each buddy's profile changes are forwarded as a
 * Buddies change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BelbeTia.Services;
using BelbeTia.Core;
using BelbeTia.Presence;
using System.Collections.Specialized;

namespace Comrade.UI.WPF.Controls
{
    public class ProfileInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared placeholder that every text property returns when a value cannot be shown.
        /// </summary>
        private const string na = "n/a";

        Person person;
        /// <summary>
        /// Non-null exactly while person is non-null, because Hook sets and clears it together with
        /// each person change.
        /// </summary>
        MetaData.ProfileData profileData;

        ObservableCollection<ServiceItem> installedGames;
        ObservableCollection<ServiceItem> _friendsGames = new ObservableCollection<ServiceItem>();
        ObservableCollection<Person> buddies;

        /// <summary>
        /// False while a buddy list is expected. It becomes true once the request completes or is
        /// cancelled, or when the profile does not publish its buddy list.
        /// </summary>
        bool _buddiesDownloaded;

        public bool BuddiesDownloaded
        {
            get { return _buddiesDownloaded; }
            set
            {
                // PropertyChanged is raised only on a real change.
                if ( value == _buddiesDownloaded )
                    return;

                _buddiesDownloaded = value;

                if ( PropertyChanged != null ) PropertyChanged(
                    this, new PropertyChangedEventArgs("BuddiesDownloaded") );
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public Person Person
        {
            get { return person; }
            set
            {
                // Assigning the current person does nothing, so a repeated assignment does not
                // request the data again. Hook(false) runs against the old person and Hook(true)
                // against the new one; each is skipped when that person is null.
                if (value == person)
                    return;

                Hook(false);
                person = value;
                Hook(true);
            }
        }

        public ProfileInfo()
        {
            // The profile's installed games are the list makeGamesList fills.
            installedGames = _friendsGames;
            // The buddies collection lives as long as this object; Hook only attaches and detaches
            // its CollectionChanged handler.
            buddies = new ObservableCollection<Person>();
        }

        void Hook(bool enable)
        {
            // if we're unloading, but actually never got unloaded, ignore
            if (person == null)
                return;

            if (enable)
            {
                // hook change events
                person.Profile.PropertyChanged += new PropertyChangedEventHandler(profile_PropertyChanged);

                // update from profileData
                profileData = ApplicationState.Instance.ProfileDataManager.GetProfileData(person.Profile.ID, true);
                // Changes to the profile data rebuild the games list and are forwarded by
                // profileData_PropertyChanged.
                profileData.PropertyChanged += new PropertyChangedEventHandler(profileData_PropertyChanged);

                // setup buddy list
                buddies.CollectionChanged += buddies_CollectionChanged;
                // Reset before the request, so the view shows that a new list is pending.
                BuddiesDownloaded = false;
                person.Profile.UpdateFromServer(); //ensure this is up to date.

                makeGamesList(profileData.InstalledGames);
                // Runs after the games list is built. It starts a request only when the connection
                // has none in progress.
                GetProfileBuddyList();
            }
            else
            {
                // unhook change events
                person.Profile.PropertyChanged -= new PropertyChangedEventHandler(profile_PropertyChanged);
                profileData.PropertyChanged -= new PropertyChangedEventHandler(profileData_PropertyChanged);

                profileData = null;

                // stop buddy list updating
                if (person.Profile.Connection.ProfileBuddyListState != OperationState.None )
                {
                    // A running request is unsubscribed and cancelled so that its result cannot
                    // fill the list of the next person.
                    person.Profile.Connection.ProfileBuddyListStateChanged -= Connection_ProfileBuddyListStateChanged;
                    person.Profile.Connection.GetOperationProfileBuddyList().Cancel();
                }

                // clear data
                installedGames.Clear();
                // Buddies are cleared before the CollectionChanged handler is removed, so each
                // removed buddy's profile handler is detached.
                ClearBuddies();
                buddies.CollectionChanged -= buddies_CollectionChanged;
            }
        }

        public string Birthday
        {
            get
            {
                if (person == null)
                    return na;
                // Shown only when dateOfBirth is public. Invalid parts, such as month 0 or 31
                // February, make the DateTime constructor throw, and the catch returns n/a.
                if (person.Profile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.dateOfBirth))
                {
                    try
                    {
                        DateTime date = new DateTime(person.Profile.BirthYear, person.Profile.BirthMonth, person.Profile.BirthDay);
                        return date.ToShortDateString( );
                    }
                    catch
                    {
                        return na;
                    }
                }
                return na;
            }
        }

        public string Country
        {
            get
            {
                if (person == null)
                    return na;
                if (person.Profile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.countryCode))
                {
                    return Comrade.Countries.CountryFromCode(person.Profile.CountryCode);
                }
                return na;
            }
        }

        public string Email
        {
            get
            {
                if (person == null)
                    return na;
                if (person.Profile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.email))
                {
                    return person.Profile.Email;
                }
                return na;
            }
        }

        public string ZipCode
        {
            get
            {
                if (person == null)
                    return na;
                if (person.Profile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.zipCode))
                {
                    return person.Profile.ZipCode;
                }
                return na;
            }
        }

        public string BuddyCount
        {
            get
            {
                if (person == null)
                    return na;

                // A negative BuddyCount means unknown; zero is shown as "0".
                if (profileData.BuddyCount >= 0)
                    return profileData.BuddyCount.ToString() ;

                return na;
            }
        }

        public string ConnectedTime
        {
            get
            {
                if (person == null)
                    return na;

                // Zero seconds counts as unknown. For example, 3725 seconds is shown as 01:02:05.
                if (profileData.ConnectedSeconds != 0)
                    return TimeSpan.FromSeconds((double)profileData.ConnectedSeconds).ToString();

                return na;
            }
        }

        public string LastTimeOnline
        {
            get
            {
                if (person == null)
                    return na;

                // DateTime.MinValue marks an unknown time. Dates are compared on the local
                // calendar: a time from yesterday evening gives "Yesterday", and anything older
                // gives its short date.
                if (profileData.LastTimeOnline > DateTime.MinValue)
                {
                    // if the last time online was in the last 2 days, show "today" or "yesteray"
                    DateTime now = DateTime.Now;

                    if (profileData.LastTimeOnline.Date == now.Date)
                        return "Today"; //This should never ever ever display but here just in case
                    else if (profileData.LastTimeOnline.Date == now.AddDays(-1).Date)
                        return "Yesterday";
                    return profileData.LastTimeOnline.ToShortDateString();
                }

                return na;
            }
        }

        public ObservableCollection<ServiceItem> InstalledGames
        {
            // InstalledGames and FriendsGames return one instance, so a change made through either
            // is seen by both.
            get { return installedGames; }
        }

        public ObservableCollection<ServiceItem> FriendsGames
        {
            get { return _friendsGames; }
        }

        public ObservableCollection<Person> Buddies
        {
            get { return buddies; }
        }

        public void ClearBuddies()
        {
            // Items are removed one at a time, not with Clear, so each removal raises a Remove
            // event with OldItems. A Reset would give buddies_CollectionChanged no items to
            // unhook.
            while (buddies.Count > 0)
                buddies.RemoveAt(0);
        }

        void makeGamesList(string games)
        {
            // Non-numeric parts and IDs unknown to the ServiceManager are skipped. For example,
            // "12|x|7" yields entries for services 12 and 7 if both exist.
            string[] idList = games.Split('|');
            // Cleared on every call, so the list is rebuilt from scratch each time rather than
            // merged.
            _friendsGames.Clear();

            foreach (string item in idList)
            {
                if (BelbeTia.Core.Util.IsNumeric(item))
                {
                    Service serv = ApplicationState.Instance.ServiceManager.GetFromID(int.Parse(item));
                    if (serv == null)
                    {
                        continue;
                    }
                    _friendsGames.Add(new ServiceItem(serv));
                }
            }
        }

        void GetProfileBuddyList()
        {
            // When the buddy list is not public, no request is made and the list is reported as
            // downloaded at once.
            if (person.Profile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.buddyList))
            {
                // if we're connected, get list
                if (person.Profile.Connection.ProfileBuddyListState == OperationState.None)
                {
                    // The handler is attached only when a new request starts. A second call while
                    // one is running therefore neither subscribes twice nor starts another
                    // request.
                    person.Profile.Connection.ProfileBuddyListStateChanged += Connection_ProfileBuddyListStateChanged;
                    person.Profile.Connection.ProfileBuddyList(person.ID);
                }
            }
            else
            {
                BuddiesDownloaded = true;
            }
        }

        void Connection_ProfileBuddyListStateChanged(object sender, OperationEventArgs e)
        {
            // Every state change clears the list first, so only a completed, successful operation
            // leaves buddies in it.
            ClearBuddies();

            if (e.Operation.Completed && e.Operation.Succeeded)
            {
                OperationProfileBuddyList opbl = e.Operation as OperationProfileBuddyList;
                if (opbl != null)
                {
                    int requestCount = 0;
                    Person p;
                    // Adding each new Person hooks its profile handler through
                    // buddies_CollectionChanged. Think runs after every 52nd buddy, because the
                    // check compares the count before the increment, and once more at the end.
                    foreach (int id in opbl.ProfileIds)
                    {
                        p = new Person(id);
                        buddies.Add(p);

                        // throttle request rate
                        if (requestCount++ > 50)
                        {
                            person.Profile.Connection.Think( );
                            requestCount = 0;
                        }
                    }

                    person.Profile.Connection.Think();
                }
            }

            // The handler detaches itself when the operation completes, whether it succeeded or
            // not, or is cancelled, and the list is then reported as downloaded.
            if (e.Operation.Completed || e.Operation.Cancelled)
            {
                person.Profile.Connection.ProfileBuddyListStateChanged -= Connection_ProfileBuddyListStateChanged;
                BuddiesDownloaded = true;
            }

        }

        void buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Person p;
            // Add and Remove events carry the affected items, so handlers are attached and
            // detached per buddy. Reset carries none and is left alone.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // add change handler
                foreach (object o in e.NewItems)
                {
                    p = (Person)o;
                    p.Profile.PropertyChanged += new PropertyChangedEventHandler(person_PropertyChanged);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // remove change handler
                foreach (object o in e.OldItems)
                {
                    p = (Person)o;
                    p.Profile.PropertyChanged -= new PropertyChangedEventHandler(person_PropertyChanged);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // do nothing
            }

        }

        void person_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change of any buddy's profile is reported as a change of Buddies as a
            // whole.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Buddies"));
        }

        void profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Get Installed Games
            makeGamesList(profileData.InstalledGames);

            //Get Buddy List
            GetProfileBuddyList();


            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        void profileData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // After the games are refreshed, the original property name is forwarded so bindings
            // to that property update.
            makeGamesList(profileData.InstalledGames);

            if ( PropertyChanged != null ) PropertyChanged( this, e );
        }

        /// <summary>
        /// Nullsafe ServiceName comparer
        /// </summary>
        int ServiceNameCompare(Service x, Service y)
        {
            // Nulls sort before any service: (null, null) gives 0, (null, s) gives -1 and (s,
            // null) gives 1. Otherwise CommonName is compared with string.Compare.
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }

            // check for common name
            return string.Compare(x.CommonName, y.CommonName);
        }

    }
}
