using System;
using System.ComponentModel;

namespace Comrade.RetailProducts
{
	public delegate void GetOwnedProductsCompletedEventHandler(object sender, GetOwnedProductsCompletedEventArgs e);

	/// <summary>
	/// The answer of ProductServices.GetOwnedProductsAsync.
	/// </summary>
	public class GetOwnedProductsCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly ComradeUserOwnedProduct[] result;

		public GetOwnedProductsCompletedEventArgs(ComradeUserOwnedProduct[] result, Exception error, bool cancelled)
			: base(error, cancelled, null)
		{
			this.result = result;
		}

		/// <summary>
		/// Throws the error of a failed or cancelled call.
		/// </summary>
		public ComradeUserOwnedProduct[] Result
		{
			get
			{
				RaiseExceptionIfNecessary();
				return result;
			}
		}
	}
}
