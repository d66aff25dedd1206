/*
 * A 16×16 Image that shows an icon for an OnlineMode value, with the icon found as a resource by
 * key. Each change to OnlineMode re-points Source through setImage.
 */
using System.Windows;
using System.Windows.Controls;

using BelbeTia.Presence;
using Comrade;
using Comrade.UI.WPF.Util;


namespace Comrade.UI.WPF.Controls
{
  public class OnlineStatusImage: Image
  {
    public static DependencyProperty OnlineModeProperty = DependencyProperty.Register("OnlineMode", typeof(OnlineMode), typeof(OnlineStatusImage), new PropertyMetadata(OnlineMode.Available));

    public OnlineMode OnlineMode
    {
      get { return (OnlineMode) GetValue(OnlineModeProperty); }
      set { SetValue(OnlineModeProperty, value); }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.Property.Name == "OnlineMode")
        setImage((OnlineMode)e.NewValue);

      base.OnPropertyChanged(e);
    }

    protected void setImage(OnlineMode mode)
    {
      var resourceKey = OnlineModeToResourceKeyConverter.Convert(mode);
      // A resource reference follows later replacement of the resource, unlike a one-time Source
      // assignment.
      base.SetResourceReference(Image.SourceProperty, resourceKey);
    }

    public OnlineStatusImage()
    {
      Height = 16;
      Width = 16;
      // The change hook does not fire for the metadata default, so the Available icon is set here.
      setImage(OnlineMode.Available);
    }
  }
}
