// Stand-in for the RuStore billing SDK: a purchase that was paid.
namespace RuStore.BillingClient
{
	public class PaymentSuccess : PaymentResult
	{
		public int quantity;

		public PaymentSuccess (string productId, int quantity) : base (productId)
		{
			this.quantity = quantity;
		}

		public override string ToString ()
		{
			return "PaymentSuccess " + productId + " x" + quantity;
		}
	}
}
