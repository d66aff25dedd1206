/*
 * Holds one product key of a user, read by XmlSerializer from elements in
 * ProductServices.Namespace.
 */
using System;
using System.Xml.Serialization;

namespace Comrade.RetailProducts
{
	/// <summary>
	/// A product key of a user (ProductServices.GetComradeUserKeysAsync).
	/// </summary>
	[XmlType(Namespace = ProductServices.Namespace)]
	public class ComradeUserKey
	{
		public int ProductID { get; set; }
		public string Title { get; set; }
		public string Key { get; set; }
		public string Description { get; set; }
		public string Purpose { get; set; }
		/// <summary>
		/// The counts of activations are as the store reports them.
		/// </summary>
		public int ActivationCount { get; set; }
		public int RemainingActivationCount { get; set; }
		public DateTime ExpirationDate { get; set; }
	}
}
