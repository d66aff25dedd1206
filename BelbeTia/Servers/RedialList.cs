using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace BelbeTia.Servers
{
	/// <summary>
	/// The servers waiting for a free place: each is asked again every few seconds, and
	/// ServerDataChanged tells each answer (on the thread of the synchronization context the list was
	/// made on, if any), unless paused.
	/// </summary>
	public class RedialList : ObservableCollection<ServerData>
	{
		public delegate void ServerDataChangedHandler(object sender, ServerData serverData);

		private const int Interval = 3000;

		private readonly ServerManager manager;
		private readonly SynchronizationContext context = SynchronizationContext.Current;
		private readonly Timer timer;
		private bool paused;

		public event ServerDataChangedHandler ServerDataChanged;

		internal RedialList(ServerManager manager)
		{
			this.manager = manager;
			timer = new Timer(timer_Tick, null, Interval, Interval);
		}

		/// <summary>
		/// Stops asking until PauseOff (while a dialog is open or a game is joined).
		/// </summary>
		public void PauseOn()
		{
			paused = true;
		}

		public void PauseOff()
		{
			paused = false;
		}

		protected override void InsertItem(int index, ServerData item)
		{
			base.InsertItem(index, item);
			item.ServerRedial = true;
		}

		protected override void RemoveItem(int index)
		{
			this[index].ServerRedial = false;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (ServerData data in this)
				data.ServerRedial = false;
			base.ClearItems();
		}

		private void timer_Tick(object state)
		{
			if (paused || Count == 0)
				return;
			if (context != null)
				context.Post(redial, null);
			else
				redial(null);
		}

		private void redial(object state)
		{
			foreach (ServerData data in this.ToArray())
				data.Query(server_Answered);
		}

		private void server_Answered(object sender, EventArgs e)
		{
			ServerDataChangedHandler handler = ServerDataChanged;
			if (handler != null && !paused && Contains((ServerData)sender))
				handler(this, (ServerData)sender);
		}
	}
}
