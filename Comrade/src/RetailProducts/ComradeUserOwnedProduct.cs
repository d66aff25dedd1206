/*
 * Holds one product a user owns, read by XmlSerializer from elements in ProductServices.Namespace,
 * including the order date.
 */
using System;
using System.Xml.Serialization;

namespace Comrade.RetailProducts
{
	/// <summary>
	/// A product that a user owns (ProductServices.GetOwnedProductsAsync).
	/// </summary>
	[XmlType(Namespace = ProductServices.Namespace)]
	public class ComradeUserOwnedProduct
	{
		public int ProductID { get; set; }
		public int ProductTypeID { get; set; }
		public int FileID { get; set; }
		public int GameID { get; set; }
		public string Source { get; set; }
		public string Name { get; set; }
		public string Summary { get; set; }
		public DateTime OrderDate { get; set; }
	}
}
