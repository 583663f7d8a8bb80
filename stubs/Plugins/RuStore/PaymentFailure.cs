// Stand-in for the RuStore billing SDK: a purchase the store refused.
namespace RuStore.BillingClient
{
	public class PaymentFailure : PaymentResult
	{
		public PaymentFailure (string productId) : base (productId)
		{
		}

		public override string ToString ()
		{
			return "PaymentFailure " + productId;
		}
	}
}
