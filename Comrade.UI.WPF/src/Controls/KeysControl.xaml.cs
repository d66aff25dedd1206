/*
 * Code-behind for a user control that exposes a collection of product keys as a dependency
 * property, so XAML can bind it.
 */
using System.Windows;
using System.Windows.Controls;
using Comrade.RetailProducts;
using System.Collections.ObjectModel;


namespace Comrade.UI.WPF.Controls
{
	public partial class KeysControl : UserControl
	{
		/// <summary>
		/// Registered with a null default, so Keys stays null until it is bound or assigned.
		/// </summary>
		public static readonly DependencyProperty KeysProperty = DependencyProperty.Register(
			"Keys",
			typeof(ObservableCollection<ProductKey>),
			typeof(KeysControl),
			new FrameworkPropertyMetadata(null)
		);

		public ObservableCollection<ProductKey> Keys
		{
			get
			{
				return (ObservableCollection<ProductKey>)GetValue(KeysProperty);
			}

			set
			{
				SetValue(KeysProperty, value);
			}
		}

		public KeysControl()
		{
			InitializeComponent();
		}
	}
}
