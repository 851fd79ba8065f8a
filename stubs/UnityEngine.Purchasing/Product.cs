// Stand-in for Unity IAP's Product and ProductMetadata (UnityEngine.Purchasing): what the shop reads
// of a store product, its localised price text. The store that makes them is the billing stand-in
// behind IapManager.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		public Product(ProductMetadata metadata)
		{
			this.metadata = metadata;
		}

		public ProductMetadata metadata { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString)
		{
			this.localizedPriceString = localizedPriceString;
		}

		public string localizedPriceString { get; private set; }
	}
}
