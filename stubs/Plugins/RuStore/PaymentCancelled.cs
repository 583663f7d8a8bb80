// Stand-in for the RuStore billing SDK: a purchase the user cancelled.
namespace RuStore.BillingClient
{
	public class PaymentCancelled : PaymentResult
	{
		public PaymentCancelled (string productId) : base (productId)
		{
		}

		public override string ToString ()
		{
			return "PaymentCancelled " + productId;
		}
	}
}
