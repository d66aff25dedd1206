using System;
using System.Collections.ObjectModel;

namespace BelbeTia.Core.Reactions
{
	/// <summary>
	/// The alerts list. A notice is found by its exact type and its data.
	/// </summary>
	public class Notices : ObservableCollection<INotice>
	{
		/// <summary>
		/// The notice of exactly this type whose data equals <paramref name="data"/>, or null.
		/// </summary>
		public INotice Find(Type type, object data)
		{
			foreach (INotice notice in this)
			{
				if (notice.GetType() == type && Equals(notice.Data, data))
					return notice;
			}
			return null;
		}

		/// <summary>
		/// Removes the notice of this type and data; false when there is none.
		/// </summary>
		public bool Remove(Type type, object data)
		{
			INotice notice = Find(type, data);
			return notice != null && Remove(notice);
		}

		public void SetSeen(Type type, object data, bool seen)
		{
			INotice notice = Find(type, data);
			if (notice != null)
				notice.Seen = seen;
		}

		/// <summary>
		/// Acts on the newest notice not yet seen.
		/// </summary>
		public void NoticeNext()
		{
			foreach (INotice notice in this)
			{
				if (!notice.Seen)
				{
					notice.Notice();
					return;
				}
			}
		}
	}
}
