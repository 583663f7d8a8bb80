// Stand-in for the RuStore billing SDK: how a purchase ended (PaymentSuccess, PaymentCancelled or PaymentFailure).
namespace RuStore.BillingClient
{
	public abstract class PaymentResult
	{
		public string productId;

		protected PaymentResult (string productId)
		{
			this.productId = productId;
		}
	}
}
