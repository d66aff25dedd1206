/*
 * Wraps a digital item whose patch information reports a new version in a notice for the user.
 * Instances come only from the static factory, which returns no notice for a missing patch, an
 * empty version or a version the user dismissed.
 */
using System;
using Comrade.DigitalLibrary;
using Comrade.Properties;

namespace Comrade.Reactions
{
    public class PatchReadyNotice : PatchNotice 
    {
        private DigitalItem _item;

        public static PatchReadyNotice CreateNotice(DigitalItem item, ActivatePatchNoticeDelegate activator)
        {
            if (item == null || item.PatchInfo == null)
                return null;

            // Each service's profile options remember the last noticed version (Data) and whether
            // it was seen or dismissed.
            NoticeRecord profileOption = App.ProfileOptions.ServiceOptions[item.PatchInfo.Service].PatchNotice;

            // Filter out if dismissed forever ...
            if (String.IsNullOrEmpty(item.PatchInfo.NewVerID) ||
                ((item.PatchInfo.NewVerID.Equals(profileOption.Data)) && profileOption.Dismissed))
                return null;

            PatchReadyNotice notice = new PatchReadyNotice(item, activator);
            // The stored seen flag carries over only when it refers to this same version, so a
            // newer version starts fresh.
            if (item.PatchInfo.NewVerID.Equals(profileOption.Data))
                notice._seen = profileOption.Seen;
            return notice;
        }

        protected PatchReadyNotice(DigitalItem item, ActivatePatchNoticeDelegate activator)
            : base(item.PatchInfo, activator)
        {
            _item = item;
        }

        public override string Title { get { return "Patch Ready"; } }
        public override string Details { get { return String.Format("Patch ready to be applied.  Double click to apply patch: {0}.", _item.PatchTitle); } }
        public override string Description 
        { 
            get 
            { 
                string description;
                // With a known service the text names the service; otherwise the resource format
                // is filled with the item's patch title.
                if (patchInfo.Service != null)
                    description = String.Format("Patch Ready: {0}", patchInfo.Service.CommonName);
                else
                    description = String.Format(Resources.MessagePatch, _item.PatchTitle);
                return description;
            } 
        }
        public DigitalItem DigitalItem 
        {
            get
            {
                return _item;
            }
        }
    }
}
