/*
 * Holds one product's store data, read by XmlSerializer from elements in
 * ProductServices.Namespace. Its public settable properties map to elements of the same name.
 */
using System;
using System.Xml.Serialization;

namespace Comrade.RetailProducts
{
	/// <summary>
	/// The store's information of a product (ProductServices.GetProductInfoAsync).
	/// </summary>
	[XmlType(Namespace = ProductServices.Namespace)]
	public class ComradeProductInfo
	{
		public int ProductID { get; set; }
		public int ProductTypeID { get; set; }
		public int FileID { get; set; }
		public int GameID { get; set; }
		public string Source { get; set; }
		public string Name { get; set; }
		public string Summary { get; set; }
		/// <summary>
		/// Kept as the store's text, not as a number.
		/// </summary>
		public string Price { get; set; }
		public string InfoUrl { get; set; }
		public string AddToCartUrl { get; set; }
		public string Icon { get; set; }
		public string Image { get; set; }
		public string Description { get; set; }
	}
}
