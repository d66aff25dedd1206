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
        /// Returns null when there is nothing to show: no patch or no new version id.
        /// </summary>
        public static PatchNotice CreateNotice(PatchInfo patchInfo, ActivatePatchNoticeDelegate activator)
        {
            if (patchInfo == null || String.IsNullOrEmpty(patchInfo.NewVerID))
                return null;

            return new PatchNotice(patchInfo, activator);
        }

        protected PatchNotice(PatchInfo patchInfo, ActivatePatchNoticeDelegate activator)
            : base("Update", false, patchInfo)
        {
            this.patchInfo = patchInfo;
            _activator = activator;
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
