/*
 * A Border that, when its tooltip is about to open, looks at the bound Buddy's location and either
 * opens a server popup window or sets a text tooltip. OnToolTipOpening calls ShowPopup. ShowPopup
 * either opens ServerPopupWindow.Factory over the screen rectangle of BoundingElement, or of the
 * border itself, or it sets a "Launch", "Follow" or raw-location text as the tooltip. When the
 * text is empty the tooltip is set to the one-letter filler, and the filler is always suppressed
 * rather than shown. Moving the mouse off the border hides the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Comrade.UI.WPF.SmartMatch;
using BelbeTia.Presence;

namespace Comrade.UI.WPF.Controls
{
    class ServerPopupBoundary : Border
    {
        private static DependencyProperty BuddyProperty;
        private static DependencyProperty BoundingElementProperty;

        public Buddy Buddy
        {
            get { return (Buddy)GetValue(BuddyProperty); }
            set { SetValue(BuddyProperty, value); }
        }

        public UIElement BoundingElement
        {
            get { return (UIElement)GetValue(BoundingElementProperty); }
            set { SetValue(BoundingElementProperty, value); }
        }

        static ServerPopupBoundary()
        {
            BuddyProperty = DependencyProperty.Register("Buddy", typeof(Buddy), typeof(ServerPopupBoundary), 
                new PropertyMetadata(null));

            BoundingElementProperty = DependencyProperty.Register("BoundingElement", typeof(UIElement), typeof(ServerPopupBoundary), 
                new PropertyMetadata(null));

            // Overriding both alignments to Left and Top means the border sizes to its content
            // instead of stretching, unless a caller sets the alignments explicitly.
            FrameworkElement.HorizontalAlignmentProperty.OverrideMetadata(
                typeof(ServerPopupBoundary),
                new FrameworkPropertyMetadata(HorizontalAlignment.Left));

            FrameworkElement.VerticalAlignmentProperty.OverrideMetadata(
                typeof(ServerPopupBoundary),
                new FrameworkPropertyMetadata(VerticalAlignment.Top));
        }

        private readonly string TOOLTIP_FILLER = "a";

        public ServerPopupBoundary()
        {
            MouseLeave += OnMouseLeave;
            // In case the buddy is null, the server popup will fail to show up, and a blank
            // tooltip will appear. We don't want this. Ensure a 1-letter tooltip, which the client
            // detects and it hides it while displaying no tooltips.
            SetToolTip(null);
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            // ShowPopup runs on every opening and refreshes ToolTip before the filler test. The
            // opening is handled, so no tooltip appears, when the popup was shown or when the
            // tooltip is still the filler.
            if (ShowPopup() || (ToolTip is string && (string)ToolTip == TOOLTIP_FILLER))
                e.Handled = true;
            base.OnToolTipOpening(e);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            HidePopup();
        }

        private bool ShowPopup()
        {
            bool shown = false;
            Buddy b = Buddy;
            // With no buddy or no location, the tooltip is left as it was, which at first is the
            // filler, and no popup is shown.
            if (b == null || b.Location == null) return false;

            string tooltipText = null;

            BelbeTia.Services.Service service = ApplicationState.Instance.GetCompatibleService(b.Location.Protocol);
            // The popup needs all four conditions: the service is installed, it uses the Gamebryo
            // engine, there is a non-empty address, and the link is CompetitiveService. Any other
            // compatible service gets a text tooltip instead.
            if (service != null)
            {
                // installed competitive service
                if (service.Installed
                    && service.Engine == BelbeTia.Services.EngineType.Gamebryo
                    && !String.IsNullOrEmpty(b.Location.Address)
                    && b.Location.Link == BelbeTia.GOA.LocationLink.CompetitiveService)
                {
                    Rect r = CalculateRect();
                    Comrade.UI.WPF.SmartMatch.ServerPopupWindow.Factory.Show(service, b.Location.Address, r);
                    shown = true;
                }
                else
                {
                    // The buddy is named by unique nick when a profile with a non-empty one
                    // exists, and otherwise by its numeric ID.
                    string who = !(b.Profile != null && !String.IsNullOrEmpty(b.Profile.UniqueNick)) ?
                        b.ID.ToString() :
                        b.Profile.UniqueNick;
                    
                    if (String.IsNullOrEmpty(b.Location.Address))
                        tooltipText = String.Format("Launch {0}", service.CommonName);
                    else
                        tooltipText = String.Format("Follow {0} into {1} ({2})", who, service.CommonName, b.Location.Address);
                }
            }
            else
            {
                // the service isn't installed, or competitive, or recognized, so just display their
                // location string
                tooltipText = b.Location.LocationString;
            }

            // On the popup path tooltipText is still null, so this resets ToolTip to the filler.
            SetToolTip(tooltipText);

            return shown;
        }

        private void SetToolTip(string text)
        {
            ToolTip = String.IsNullOrEmpty(text) ? TOOLTIP_FILLER : text;
        }

        private void HidePopup()
        {
            ServerPopupWindow.Factory.Hide();
        }

        /// <summary>
        /// Builds the screen rectangle handed to the popup from the top-left of BoundingElement, or
        /// of this border when none is set, plus its RenderSize. PointToScreen requires the element
        /// to be connected to a presentation source.
        /// </summary>
        private Rect CalculateRect()
        {
            UIElement relativeElement = BoundingElement;
            if (relativeElement == null) relativeElement = this;
            Point screenLocation = relativeElement.PointToScreen(new Point(0, 0));
            return new Rect(screenLocation, relativeElement.RenderSize);
        }

    }
}
