using System;

namespace BelbeTia.Core
{
	/// <summary>
	/// Helpers callable on any object.
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Calls action with the value as a T when it is one; does nothing otherwise (or for null).
		/// </summary>
		public static void AsVar<T>(this object value, Action<T> action) where T : class
		{
			T t = value as T;
			if (t != null)
				action(t);
		}
	}
}
