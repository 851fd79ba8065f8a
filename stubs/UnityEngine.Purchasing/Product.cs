// Stand-in for Unity IAP's products (UnityEngine.Purchasing): Product, its definition and store metadata,
// and the store's product collection. The billing store is not rebuilt and holds no catalogue, so a product
// comes with empty price metadata (no price text, price 0, no currency).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }

	public class ProductDefinition
	{
		internal ProductDefinition(string id) { this.id = id; }

		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get { return string.Empty; } }
		public decimal localizedPrice { get { return 0m; } }
		public string isoCurrencyCode { get { return string.Empty; } }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;

		internal ProductCollection(List<Product> products) { m_products = products; }

		/// <summary>The product with that id; null when the store was not set up with it.</summary>
		public Product WithID(string id)
		{
			return m_products.Find(p => p.definition.id == id);
		}
	}
}
