// Stand-in for the RuStore billing SDK: the answer to a purchases availability check.
namespace RuStore.BillingClient
{
	public class PurchaseAvailabilityResult
	{
		public bool isAvailable;

		public PurchaseAvailabilityResult (bool isAvailable)
		{
			this.isAvailable = isAvailable;
		}
	}
}
