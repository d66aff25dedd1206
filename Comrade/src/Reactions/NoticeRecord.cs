/*
 * Holds a notice's seen and dismissed flags and a data string as plain read-write properties that
 * do no checking.
 */
namespace Comrade.Reactions
{
    public class NoticeRecord
    {
        private bool _seen;
        private bool _dismissed;
        /// <summary>
        /// Stays null until Data is set, and both flags start false.
        /// </summary>
        private string _data;

        public bool Seen
        {
            get { return _seen; }
            set { _seen = value; }
        }
        public bool Dismissed
        {
            get { return _dismissed; }
            set { _dismissed = value; }
        }
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
