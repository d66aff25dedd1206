using System;
using System.ComponentModel;

namespace Comrade.RetailProducts
{
	public delegate void GetComradeUserKeysCompletedEventHandler(object sender, GetComradeUserKeysCompletedEventArgs e);

	/// <summary>
	/// The answer of ProductServices.GetComradeUserKeysAsync.
	/// </summary>
	public class GetComradeUserKeysCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly ComradeUserKey[] result;

		public GetComradeUserKeysCompletedEventArgs(ComradeUserKey[] result, Exception error, bool cancelled)
			: base(error, cancelled, null)
		{
			this.result = result;
		}

		/// <summary>
		/// Throws the error of a failed or cancelled call.
		/// </summary>
		public ComradeUserKey[] Result
		{
			get
			{
				RaiseExceptionIfNecessary();
				return result;
			}
		}
	}
}
