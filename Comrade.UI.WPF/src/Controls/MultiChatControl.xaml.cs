using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls {
  /// <summary>
  /// Interaction logic for MultiChatControl.xaml
  /// </summary>
  public partial class MultiChatControl : UserControl {
    /// <summary>
    /// The LayoutRoot grid is declared empty, and this constructor adds no conversations.
    /// </summary>
    public MultiChatControl() {
      this.InitializeComponent();
    }
  }
}
