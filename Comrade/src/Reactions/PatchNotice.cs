using System;
using BelbeTia.Services;

namespace Comrade.Reactions
{
    /// <summary>
    /// A patch is listed for an installed game; acting on the notice goes to the patch.
    /// </summary>
    public class PatchNotice : NoticeBase
    {
        protected PatchInfo patchInfo;
        private ActivatePatchNoticeDelegate _activator;

        /// <summary>
        /// Returns null when there is nothing to show: no patch, no new version id, or this version was
        /// dismissed for good.
        /// </summary>
        public static PatchNotice CreateNotice(PatchInfo patchInfo, ActivatePatchNoticeDelegate activator)
        {
            if (patchInfo == null || String.IsNullOrEmpty(patchInfo.NewVerID))
                return null;

            NoticeRecord record = App.ProfileOptions == null ? new NoticeRecord() : App.ProfileOptions.ServiceOptions[patchInfo.Service].PatchNotice;
            if (patchInfo.NewVerID.Equals(record.Data) && record.Dismissed)
                return null;

            PatchNotice notice = new PatchNotice(patchInfo, activator);
            if (patchInfo.NewVerID.Equals(record.Data))
                notice._seen = record.Seen;
            return notice;
        }

        protected PatchNotice(PatchInfo patchInfo, ActivatePatchNoticeDelegate activator)
            : base("Update", false, patchInfo)
        {
            this.patchInfo = patchInfo;
            _activator = activator;
        }

        /// <summary>
        /// Keeps Seen and Dismissed with the patch's version in the game's options, where this notice and
        /// PatchReadyNotice read them.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            if ((property == "Seen" || property == "Dismissed") && App.ProfileOptions != null)
            {
                NoticeRecord nr = new NoticeRecord();
                nr.Seen = Seen;
                nr.Dismissed = Dismissed;
                nr.Data = patchInfo.NewVerID;
                App.ProfileOptions.ServiceOptions[patchInfo.Service].PatchNotice = nr;
            }

            base.OnPropertyChanged(property);
        }

        public PatchInfo PatchInfo
        {
            get { return patchInfo; }
        }

        public override string Title
        {
            get { return "Patch Available"; }
        }

        public override string Details
        {
            get { return String.Format("A patch is available for {0}.  Double click to get it.", patchInfo.Service.CommonName); }
        }

        public override string Description
        {
            get { return String.Format("Patch Available: {0}", patchInfo.Service.CommonName); }
        }

        public override void Notice()
        {
            if (_activator != null)
                _activator(patchInfo);
        }
    }
}
