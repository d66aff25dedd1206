/*
 * Exposes the preorder part of a native download record as a bindable object. The constructor
 * registers a notify sink taken from the dispatcher. Each property reads its value fresh through
 * Module1 from the CPreorder at byte offset 8 of the record, so nothing is cached on the managed
 * side. OnNotify turns native change codes into PropertyChanged events named after those
 * properties. Disposal only clears the record pointer, and this object never frees the record
 * itself.
 */
namespace BelbeTia.Downloader
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class PreorderInfo : IDisposable, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _propertyChanged;
        private unsafe CDownloadRecord* _downloadRecord;

        public unsafe PreorderInfo(CDownloadRecord* pDL)
        {
            _downloadRecord = pDL;
            // The preorder sits 8 bytes into the record, and every member below repeats that same
            // offset. The sink is registered at once, so notifications can arrive as soon as
            // construction ends.
            Module1.PreorderSetNotifySink((CPreorder*)(void*)((nint)_downloadRecord + 8), Module1.GetNotifySink(Module1.GetDispatcher()));
        }

        ~PreorderInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// These values mirror the integer codes from PreorderGetState, and the cast in State
        /// relies on them matching, so renumbering a member changes which state is reported.
        /// </summary>
        public enum StateEnum
        {
            Decrypting = 5,
            WaitingForKey = 4,
            ReadyToDownload = 2,
            WaitingForFile = 1,
            Downloading = 3,
            done = 0
        }

        private void ReleaseManaged() { ReleaseUnmanaged(); }

        public unsafe int PercentDecrypted
        {
            get {
                return Module1.PreorderGetPercentDecrypted((CPreorder*)(void*)((nint)_downloadRecord + 8));
            }
        }

        public unsafe StateEnum State
        {
            get {
                return (StateEnum)Module1.PreorderGetState((CPreorder*)(void*)((nint)_downloadRecord + 8));
            }
        }

        public unsafe DateTime DateAvailable
        {
            get {
                return Module1.PreorderGetDateAvailable((CPreorder*)(void*)((nint)_downloadRecord + 8));
            }
        }

        public unsafe int NextCheckTime
        {
            get {
                // The native value is in minutes and is multiplied by 60 to give seconds, so 5
                // minutes becomes 300.
                return Module1.PreorderGetNextCheckMinutes((CPreorder*)(void*)((nint)_downloadRecord + 8)) * 60;
            }
        }

        public unsafe void CheckAvailabilityNow()
        {
            Module1.PreorderCheckNow((CPreorder*)(void*)((nint)_downloadRecord + 8));
        }

        /// <summary>
        /// Each known code raises one property name. Unknown codes fall through the switch and
        /// raise nothing.
        /// </summary>
        public void OnNotify(CPreorder.Notify notify)
        {
            switch (notify)
            {
                case CPreorder.Notify.StateChanged:
                    NotifyPropertyChanged("State");
                    break;
                case CPreorder.Notify.DateAvailableChanged:
                    NotifyPropertyChanged("DateAvailable");
                    break;
                case CPreorder.Notify.NextCheckTimeChanged:
                    NotifyPropertyChanged("NextCheckTime");
                    break;
                case CPreorder.Notify.PercentDecryptedChanged:
                    NotifyPropertyChanged("PercentDecrypted");
                    break;
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent adds and removes don't lose
            // handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
            }
        }

        protected virtual void raise_PropertyChanged(object value0, PropertyChangedEventArgs value1)
        {
            PropertyChangedEventHandler i0 = null;
            // Copying to a local first means a handler removed on another thread between the check
            // and the call can't leave a null to invoke.
            i0 = _propertyChanged;
            if (i0 != null)
            {
                i0(value0, value1);
            }
        }

        /// <summary>
        /// This only forgets the pointer. The native record and its registered sink are left as
        /// they are.
        /// </summary>
        private unsafe void ReleaseUnmanaged() { _downloadRecord = null; }

        private void NotifyPropertyChanged(string prop)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Either flag value ends in ReleaseUnmanaged, so both paths clear the pointer.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
        {
            if (e)
            {
                ReleaseManaged();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
