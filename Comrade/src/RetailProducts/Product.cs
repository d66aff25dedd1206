using System;
using System.Collections.ObjectModel;

namespace Comrade.RetailProducts
{
	/// <summary>
	/// A product of the store, as the product web service describes it; Owned when the signed-in user has bought it,
	/// with the keys that came with it.
	/// </summary>
	public class Product
	{
		/// <summary>
		/// The numbers are the service's ProductTypeID values.
		/// </summary>
		public enum ProductTypes
		{
			Game = 1,
		}

		public bool Owned { get; set; }
		public int ProductID { get; set; }
		public int FileID { get; set; }
		public string Name { get; set; }
		public DateTime OrderDate { get; set; }
		public string Summary { get; set; }
		public ProductTypes Type { get; set; }
		public string Source { get; set; }
		public int NIBID { get; set; }
		public string AddToCartUrl { get; set; }
		public string Description { get; set; }
		public string Icon { get; set; }
		public string Image { get; set; }
		public string InfoUrl { get; set; }
		public string Price { get; set; }
		public ObservableCollection<ProductKey> ProductKeys { get; set; }

		/// <summary>
		/// A copy that shares nothing with this product but its keys collection.
		/// </summary>
		public Product Copy()
		{
			return (Product)MemberwiseClone();
		}
	}
}
