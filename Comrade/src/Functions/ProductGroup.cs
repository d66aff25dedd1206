namespace Comrade.Functions
{
	/// <summary>
	/// A group of products in a scrolled list of games; Offset is how far down the list it begins.
	/// </summary>
	public class ProductGroup
	{
		public double Offset { get; set; }
	}
}
