/*
 * A combo box of key/value items, sorted by Value, that keeps a string key and the selection in
 * step. Setting SelectedKey selects the first item whose key matches. A user selection writes the
 * chosen key to the host taken from the DataContext. The settingSelection flag stops a key change
 * raised during that host write from reselecting.
 */
namespace Comrade.UI.WPF.SmartMatch
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

	public class ComboBox : System.Windows.Controls.ComboBox
	{
		private Comrade.SmartMatch.ComboBoxHost host = null;
		private bool settingSelection = false;

		public ComboBox()
		{
			DataContextChanged +=
				new DependencyPropertyChangedEventHandler(ComboBox_DataContextChanged);
			Items.SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));
		}

		public void ComboBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			host = DataContext as Comrade.SmartMatch.ComboBoxHost;
		}

		public string SelectedKey
		{
			get
			{
				return (string)GetValue(SelectedKeyProperty);
			}
			set
			{
				SetValue(SelectedKeyProperty, value);
			}
		}

		/// <summary>
		/// Registered as an attached property, but exposed through an ordinary wrapper; its change
		/// callback drives the selection.
		/// </summary>
		private static readonly DependencyProperty SelectedKeyProperty =
			DependencyProperty.RegisterAttached("SelectedKey", typeof(string), typeof(ComboBox), 
			new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedKeyChanged)));

		private static void OnSelectedKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ComboBox)d).handleSelectedKeyChanged((string)e.NewValue);
		}

		private void handleSelectedKeyChanged(string newValue)
		{
			if (settingSelection)
				return;

			// Case-insensitive key match; an unknown or null key (a filter back to no value) selects nothing.
			SelectedItem = null;
			// Every item must be a SmartMatch KeyValuePair, because the loop casts each one.
			foreach (Comrade.SmartMatch.KeyValuePair o in Items)
			{
				if (String.Compare(o.Key, newValue, true) == 0)
				{
					SelectedItem = o;
					break;
				}
			}
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// selection may change before a host is assigned
			if (host == null)
				return;

			Comrade.SmartMatch.KeyValuePair pair = SelectedItem as Comrade.SmartMatch.KeyValuePair;
			if (pair == null)
				return;

			// Set only around the host write, so a SelectedKey change it causes is ignored.
			settingSelection = true;
			host.UserValue = pair.Key;
			settingSelection = false;
		}
	}
}
