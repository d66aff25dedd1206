using System;
using System.ComponentModel;

namespace Comrade.RetailProducts
{
	public delegate void GetProductInfoCompletedEventHandler(object sender, GetProductInfoCompletedEventArgs e);

	/// <summary>
	/// The answer of ProductServices.GetProductInfoAsync.
	/// </summary>
	public class GetProductInfoCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly ComradeProductInfo[] result;

		public GetProductInfoCompletedEventArgs(ComradeProductInfo[] result, Exception error, bool cancelled)
			: base(error, cancelled, null)
		{
			this.result = result;
		}

		/// <summary>
		/// Throws the error of a failed or cancelled call.
		/// </summary>
		public ComradeProductInfo[] Result
		{
			get
			{
				RaiseExceptionIfNecessary();
				return result;
			}
		}
	}
}
