/*
 * Starts the link of a double-clicked RSS entry through Process.Start, reading the "link" child of
 * the entry's XML element.
 */
using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls {
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Media.Animation;
  using System.Xml;

  public partial class RssListControl : UserControl {
    public RssListControl() {
      this.InitializeComponent();
    }

    private void ItemDoubleClick(object sender, RoutedEventArgs e) {
      var lb = e.Source as ListBox;
      if(lb == null) return;
      var item = lb.ItemContainerGenerator.ContainerFromIndex(lb.SelectedIndex) as ListBoxItem;
      // Skips double-clicks where the pointer isn't over the selected item, such as on the scroll
      // bar.
      if(item == null || !item.IsMouseOver) return;
      var rssItem = item.DataContext as XmlElement;
      if(rssItem == null) return;
      var link = rssItem.SelectSingleNode("link");
      if(link == null) return;
      Uri uri;
      // Only absolute http or https URIs are started; anything else is dropped.
      if(!Uri.TryCreate(link.InnerText.Trim(), UriKind.Absolute, out uri)
         || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return;
      Process.Start(uri.AbsoluteUri);
    }
  }
}
