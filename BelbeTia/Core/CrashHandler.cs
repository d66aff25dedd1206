using System;
using System.Windows.Threading;

using BelbeTia.Core.Diagnostics;

namespace BelbeTia.Core
{
	/// <summary>
	/// Writes any exception the program does not handle to the log, with the product it happened in;
	/// the program ends with it, so from then on the log is written to its file whatever the debug level.
	/// </summary>
	public static class CrashHandler
	{
		private static string _product = string.Empty;

		public static void SetProductInformation(int productId, string productName, int uniqueId, int distId)
		{
			_product = string.Format("{0} (product {1}, version {2}, distribution {3})", productName, productId, uniqueId, distId);
		}

		public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
		{
			Log.LogToFile = true;
			Log.Error("Unhandled exception in " + _product, e.ExceptionObject as Exception);
		}

		public static void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Log.LogToFile = true;
			Log.Error("Unhandled exception on the UI thread of " + _product, e.Exception);
		}
	}
}
