/*
 * Shows whether the connected profile's account is linked with the partner behind a bound Service,
 * and exposes the result through bindable properties. Setting Service runs OnServiceChanged, which
 * asks App.State.AccountLinkManager for the status of the pair (connected profile ID,
 * Service.PartnerID) and writes LinkStatus and IsDataNeeded. While the control is loaded it also
 * listens to the manager's LinkStatusChanged event and repeats that lookup, so the values follow
 * link changes made elsewhere. Every change of LinkStatus is raised again as the control's own
 * LinkStatusChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Services;
using System.ComponentModel;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for AccountLinkingControl.xaml
    /// </summary>
    public partial class AccountLinkingControl : ContentControl
    {
        #region IsDataNeeded Dependency Property

        /// <summary>
        /// Defaults to false. It is set true whenever a linkable service has any status other than
        /// Linked, and false when the service cannot be linked.
        /// </summary>
        public static readonly DependencyProperty IsDataNeededProperty = DependencyProperty.Register("IsDataNeeded",
                                                                                                     typeof(bool),
                                                                                                     typeof(AccountLinkingControl),
                                                                                                     new FrameworkPropertyMetadata(false));

        public bool IsDataNeeded
        {
            get { return (bool)GetValue(IsDataNeededProperty); }
            set { SetValue(IsDataNeededProperty, value); }
        }

        #endregion

        #region Service Dependency Property (callback)

        /// <summary>
        /// Changing this property is the main entry point: the OnServiceChanged callback recomputes
        /// LinkStatus and IsDataNeeded from the new value.
        /// </summary>
        public static readonly DependencyProperty ServiceProperty = DependencyProperty.Register("Service",
                                                                                                typeof(Service),
                                                                                                typeof(AccountLinkingControl),
                                                                                                new FrameworkPropertyMetadata(null, OnServiceChanged)
                                                                                                );
        public Service Service
        {
            get { return (Service)GetValue(ServiceProperty); }
            set { SetValue(ServiceProperty, value); }
        }
        /// <summary>
        /// when the service changes, determine linking status
        /// </summary>
        static private void OnServiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered with AccountLinkingControl as owner type, so d is always
            // one of these controls.
            AccountLinkingControl ctrl = (AccountLinkingControl)d;
            ctrl.handleServiceChanged();
        }
        /// <summary>
        /// Called when the service changes, and up to do the linking checks
        /// </summary>
        private void handleServiceChanged()
        {
            // service cannot link - ie. empty,null,-1 other
            if (Service == null || Service.PartnerID <= 0) // nothing to see here
            {
                // Both outputs are reset rather than kept from the previous service. For example,
                // switching from a linked service to one with PartnerID 0 ends with LinkStatus
                // Hidden and IsDataNeeded false.
                IsDataNeeded = false;
                LinkStatus = AccountLinkManager.LinkStatus.Hidden;
                return;
            }

            // get the link status (we know this is a good partnerid - so it should be available)
            LinkStatus = App.State.AccountLinkManager.GetLinkStatus(App.State.Connection.ConnectedProfile.ID, Service.PartnerID);

            // if the link status is up to date, we dont need data
            IsDataNeeded = (LinkStatus != AccountLinkManager.LinkStatus.Linked);
            return;
        }

        #endregion

        #region LinkStatus Dependency Property (callback,readonly)

        /// <summary>
        /// Registered read-only, so only code that holds this private key can change the value;
        /// here that is the private LinkStatus setter. The default, Hidden, matches the unlinkable
        /// case.
        /// </summary>
        static readonly DependencyPropertyKey LinkStatusPropertyKey = DependencyProperty.RegisterReadOnly("LinkStatus",
                                                                                                    typeof(AccountLinkManager.LinkStatus),
                                                                                                    typeof(AccountLinkingControl),
                                                                                                    new FrameworkPropertyMetadata(AccountLinkManager.LinkStatus.Hidden, OnLinkStatusChanged)
                                                                                                   );
        /// <summary>
        /// Public handle for bindings and GetValue. Calling SetValue through it throws, because the
        /// property is read-only.
        /// </summary>
        public static readonly DependencyProperty LinkStatusProperty = LinkStatusPropertyKey.DependencyProperty;
        public AccountLinkManager.LinkStatus LinkStatus
        {
            get { return (AccountLinkManager.LinkStatus)GetValue(LinkStatusProperty); }
            private set { SetValue(LinkStatusPropertyKey, value); }
        }

        /// <summary>
        /// Raised from OnLinkStatusChanged, which WPF calls only when the stored value actually
        /// changes, so assigning the same status twice raises it once.
        /// </summary>
        public event EventHandler LinkStatusChanged;
        static private void OnLinkStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccountLinkingControl ctrl = (AccountLinkingControl)d;
            // The handler reference is checked before the call, so a control with no subscribers
            // does nothing here.
            if ( ctrl.LinkStatusChanged != null ) ctrl.LinkStatusChanged( ctrl, EventArgs.Empty );
        }

        #endregion
        public AccountLinkingControl()
        {
            InitializeComponent();
            // The manager subscription is added on Loaded and removed on Unloaded. An unloaded
            // control therefore drops out of the manager's event list, and a control that is
            // loaded again subscribes again.
            Loaded += new RoutedEventHandler(AccountLinkingControl_Loaded);
            Unloaded += new RoutedEventHandler(AccountLinkingControl_Unloaded);
        }

        void AccountLinkingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check skips the manager subscription when the control is hosted by a designer.
            if (!(bool)GetValue(System.ComponentModel.DesignerProperties.IsInDesignModeProperty))
                App.State.AccountLinkManager.LinkStatusChanged += new AccountLinkManager.LinkStatusChangedEventHandler(AccountLinkManager_LinkStatusChanged);
        }

        void AccountLinkingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a fresh delegate works because delegates compare equal by target and
            // method. The same design-mode check keeps the add and the remove paired.
            if (!(bool)GetValue(System.ComponentModel.DesignerProperties.IsInDesignModeProperty))
                App.State.AccountLinkManager.LinkStatusChanged -= new AccountLinkManager.LinkStatusChangedEventHandler(AccountLinkManager_LinkStatusChanged);
        }

        /// <summary>
        /// Any link change re-reads this control's status, whichever partner it concerns; a service
        /// that cannot be linked stays hidden.
        /// </summary>
        void AccountLinkManager_LinkStatusChanged(object sender, AccountLinkManager.LinkStatusChangedEventArgs e)
        {
            if (Service == null || Service.PartnerID <= 0)
                return;

            // check if the service link was lost
            LinkStatus = App.State.AccountLinkManager.GetLinkStatus(App.State.Connection.ConnectedProfile.ID, Service.PartnerID);
            // Same rule as handleServiceChanged: any status other than Linked, including Hidden,
            // marks data as needed.
            IsDataNeeded = (LinkStatus != AccountLinkManager.LinkStatus.Linked);
        }
    }
}
