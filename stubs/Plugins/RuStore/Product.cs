// Stand-in for the RuStore billing SDK: a product offered for sale in the store.
namespace RuStore.BillingClient
{
	public class Product
	{
		public string productId;
		public string description;

		public Product (string productId, string description)
		{
			this.productId = productId;
			this.description = description;
		}
	}
}
