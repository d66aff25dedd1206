/*
 * Wraps a Person together with the e-mail and name fields it came with, and exposes a BuddyStatus
 * label that follows the person's state. The constructor computes the label and subscribes to
 * PropertyChanged on the person and, if present, on its Buddy. Any change on either recomputes the
 * label and raises PropertyChanged for BuddyStatus. Unhook detaches those handlers so the person's
 * events stop calling into this object.
 */
using System.ComponentModel;

namespace Comrade.UI.WPF.Controls
{
    public class BuddySearchInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void OnPropertyChanged(string property)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        private string email;
        public string Email
        {
            get { return email; }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
        }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
        }

        private Person person;
        public Person Person
        {
            get { return person; }
        }

        private string buddyStatus;
        public string BuddyStatus
        {
            get { return buddyStatus; }
        }

        public BuddySearchInfo(Person person, string email, string firstName, string lastName)
        {
            this.person = person;
            this.email = email;
            this.firstName = firstName;
            this.lastName = lastName;

            UpdateBuddyStatus();

            this.person.PropertyChanged += new PropertyChangedEventHandler(person_PropertyChanged);

            if(this.person.Buddy != null)
                this.person.Buddy.PropertyChanged+=new PropertyChangedEventHandler(Buddy_PropertyChanged);
        }

        public void Unhook()
        {
            person.PropertyChanged -= new PropertyChangedEventHandler(person_PropertyChanged);
            if (this.person.Buddy != null)
                this.person.Buddy.PropertyChanged -= new PropertyChangedEventHandler(Buddy_PropertyChanged);
        }

        /// <summary>
        /// Pending takes priority: a Buddy marked Pending reads Pending before the IsBuddy check is
        /// made. Otherwise the label is Yes or Not Yet!, depending on the connection's IsBuddy
        /// result for the person's ID.
        /// </summary>
        void UpdateBuddyStatus()
        {
            if (person.Buddy != null && person.Buddy.Pending)
                buddyStatus = "Pending";
            else if (this.person.Profile.Connection.IsBuddy(this.person.ID))
                buddyStatus = "Yes";
            else
                buddyStatus = "Not Yet!";

            OnPropertyChanged("BuddyStatus");
        }

        void person_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateBuddyStatus();
        }

        void Buddy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateBuddyStatus();
        }
    }
}
