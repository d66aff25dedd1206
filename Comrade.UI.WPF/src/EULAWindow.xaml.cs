using Comrade.DigitalLibrary;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Interaction logic for EULAWindow.xaml
    /// </summary>
    public partial class EULAWindow : SkinnedWindow
    {
        public EULAWindow()
        {
            InitializeComponent();
            this.Loaded += EULAWindow_Loaded;
        }

        void EULAWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects a DigitalItem with a Record as DataContext. Without one the window stays
            // empty and closing changes nothing.
            DigitalItem digitalItem = this.DataContext as DigitalItem;
            if (digitalItem != null && digitalItem.Record != null)
            {
                // Attempt to load the EULA text as an RTF
                // document.
                try
                {

                    // ASCIIEncoding turns each non-ASCII character into '?'.
                    System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                    byte[] byteConversion = asciiEncoding.GetBytes(digitalItem.Record.InstallEULA);

                    // Loading into a range covering the whole document replaces its content.
                    TextRange textRange = new TextRange(
                         RichTextBoxEULA.Document.ContentStart,
                         RichTextBoxEULA.Document.ContentEnd
                            );

                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(byteConversion);
                    textRange.Load(memoryStream, DataFormats.Rtf);

                    memoryStream.Close();

                }
                catch (Exception ex)
                {
                    // A failed load is only logged. The window still opens and the link scan below
                    // still runs.
                    BelbeTia.Core.Diagnostics.Log.Warning("Unable to convert EULA text.", ex);
                }

                // Loop through the paragraphs in the document looking for links.
                // When found, attach a Click event to the link.
                foreach (Block block in RichTextBoxEULA.Document.Blocks)
                {
                    // Only inlines directly inside top-level paragraphs are checked; links nested
                    // in spans, lists or tables get no handler.
                    if (block is Paragraph)
                    {
                        Paragraph paragraph = (Paragraph)block;

                        foreach (Inline inline in paragraph.Inlines)
                        {
                            if (inline is Hyperlink)
                            {
                                Hyperlink hyperLink = (Hyperlink)inline;
                                hyperLink.Click += hyperlink_Click;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When a link is clicked in the RTF display, spin up 
        /// the browser to visit that website location.
        /// </summary>
        /// <param name="sender">Hyperlink that was clicked -- need to type cast it to a Hyperlink</param>
        /// <param name="e">Event handler components</param>
        void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null)
            { return; }
            // Only absolute http, https and mailto links are passed to the shell; anything else is
            // ignored.
            if (link.NavigateUri == null || !link.NavigateUri.IsAbsoluteUri)
            { return; }
            string scheme = link.NavigateUri.Scheme;
            if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps && scheme != Uri.UriSchemeMailto)
            { return; }
            // Any failure to start the handler is swallowed.
            try
            {
                // Jump out and Go Get This Puppy!
                System.Diagnostics.Process.Start(link.NavigateUri.ToString());
            }
            catch { }
        }

        #region Class Implementation

        /// <summary>
        /// Every close goes through here. Accept records acceptance, while Cancel or any other way
        /// of closing removes the download from the queue.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            DigitalItem digitalItem = this.DataContext as DigitalItem;
            if (digitalItem != null && digitalItem.Record != null)
            {
                if (_accepted)
                {
                    // accept the EULA
                    digitalItem.Record.AcceptEULA();
                }
                else
                {
                    // cancel installation
                    BelbeTia.Downloader.Queue.Instance.Remove(digitalItem.Record, true);
                }
            }

            base.OnClosing(e);
        }

        private void accept_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so OnClosing sees the acceptance.
            _accepted = true;
            Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private bool _accepted = false;
    }
}
