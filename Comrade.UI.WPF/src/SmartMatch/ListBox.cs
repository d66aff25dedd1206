/*
 * Keeps a multi-select list box in step with a ListBoxHost taken from its DataContext, whose
 * UserValue holds the selected keys joined by GameRuleHost.Delimiter. A change to SelectedList
 * re-reads UserValue and selects the matching items. A selection change by the user writes the
 * selected keys back into UserValue. The settingSelection flag guards both directions, so an
 * update on one side does not echo back to the other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace Comrade.UI.WPF.SmartMatch
{
	public class ListBox : System.Windows.Controls.ListBox
	{
		public ListBox()
		{
			this.DataContextChanged += new DependencyPropertyChangedEventHandler( ListBox_DataContextChanged );
			this.Items.SortDescriptions.Add(
				new SortDescription( "Value", ListSortDirection.Ascending )
				);
		}

		/// <summary>
		/// The property's value is not read in this class; any change acts only as a trigger to
		/// resync the selection from the host.
		/// </summary>
		static readonly System.Windows.DependencyProperty SelectedListProperty =
			System.Windows.DependencyProperty.RegisterAttached(
            "SelectedList"
            , typeof( string )
            , typeof( ListBox )
            , new PropertyMetadata(
                null
                , new PropertyChangedCallback( OnSelectedListChanged )
            )
        );

		private Comrade.SmartMatch.ListBoxHost host = null;
		private bool settingSelection = false;

		public void ListBox_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Any DataContext that is not a ListBoxHost sets host to null, which turns off syncing
			// in both directions.
			host = DataContext as Comrade.SmartMatch.ListBoxHost;
		}

		#region SelectedList dependency property
		public string SelectedList
		{
			get { return ( string )GetValue( SelectedListProperty ); }
			set { SetValue( SelectedListProperty, value ); }
		}

		private static void OnSelectedListChanged(
			DependencyObject d
			, DependencyPropertyChangedEventArgs e
			)
		{
			ListBox	tmp = ( ListBox )d;
			tmp.handleSelectedListChanged();
		}

		private void handleSelectedListChanged()
		{
			if( settingSelection || host == null )
				return;

			settingSelection = true;

			//  A host without a value selects nothing
			if( string.IsNullOrEmpty( host.UserValue ) )
			{
				SelectedItems.Clear();
				settingSelection = false;
				return;
			}

			//  No need to call OnSelectionChanged(), so do our own thing
			System.Collections.IList selectedItems = new ObservableCollection<object>();
			// Split treats each character of the delimiter as a separator on its own. Each
			// resulting key selects the first item whose Key equals it, ignoring case, and keys
			// that match no item are skipped.
			string[] values = host.UserValue.Split( Comrade.SmartMatch.GameRuleHost.Delimiter.ToCharArray() );
			int valueCount	= values.GetLength( 0 );

			//  Need to use this explicit call so the UI actually updates
			SelectedItems.Clear();
			for( int i = 0; i < valueCount; i++ )
			{
				//  Can't just create a new pair with the "key", need the original
				//  instance
				foreach( Comrade.SmartMatch.KeyValuePair pair in this.Items )
				{
					if( string.Compare( values[ i ], pair.Key, true ) == 0 )
					{
						selectedItems.Add( pair );
						break;
					}
				}
			}

			// Replaces the whole selection in one call. settingSelection is still set here, which
			// stops the resulting OnSelectionChanged from writing UserValue back.
			SetSelectedItems( selectedItems );

			settingSelection = false;
		}
		#endregion

		/// <summary>
		/// Rebuilds UserValue by matching each selected item's ToString against item Values, so a
		/// selected item must render as its Value to be kept. For example, selecting items keyed k1
		/// then k2 writes k1, the delimiter, then k2; an empty selection writes null.
		/// </summary>
		protected override void OnSelectionChanged( SelectionChangedEventArgs e )
		{
			base.OnSelectionChanged( e );

			if( settingSelection || host == null )
				return;

			string value = null;

			//  Need to turn the selected GameSetting items into the value representation,
			//  delimited
			foreach( object item in SelectedItems )
			{
				foreach( Comrade.SmartMatch.KeyValuePair pair in this.Items )
				{
					if( string.Compare( pair.Value, item.ToString() ) == 0 )
					{
						if( value == null )
							value = pair.Key;
						else
							value = value + Comrade.SmartMatch.GameRuleHost.Delimiter + pair.Key;
						break;
					}
				}
			}

			// Set around the write so that any SelectedList change raised by updating the host
			// does not reselect from the value just written.
			settingSelection = true;
			host.UserValue = value;
			settingSelection = false;
		}
	}
}
