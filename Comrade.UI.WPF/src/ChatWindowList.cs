/*
 * Holds ChatWindow objects in an ObservableCollection so bound views are told of each add or
 * remove.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Comrade;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;
using Comrade.UI.WPF;

namespace Comrade.UI.WPF
{
	public class ChatWindowList : ObservableCollection<ChatWindow>
	{
		public ChatWindowList()
		{
		}
		
	}
}
