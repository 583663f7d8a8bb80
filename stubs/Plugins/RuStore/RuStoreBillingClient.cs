// Stand-in for the RuStore billing SDK: the billing client. No store is reached; billing is off (nothing available, nothing bought) unless a test switches it on.
using System;
using System.Collections.Generic;

namespace RuStore.BillingClient
{
	public class RuStoreBillingClient
	{
		/// <summary>
		/// Off by default: availability checks answer not available, and product lists and purchases fail.
		/// Only a test sets it to true, to have availability answer available, GetProducts list the
		/// requested products found in products, and a purchase of such a product succeed.
		/// </summary>
		public static bool billingOn = false;

		/// <summary>The store's products while billingOn is set; a test fills it.</summary>
		public static readonly List<Product> products = new List<Product> ();

		private static readonly RuStoreBillingClient instance = new RuStoreBillingClient ();

		public static RuStoreBillingClient Instance {
			get { return instance; }
		}

		/// <summary>Set by Init.</summary>
		public bool IsInitialized { get; private set; }

		private RuStoreBillingClient ()
		{
		}

		public void Init ()
		{
			IsInitialized = true;
		}

		public void CheckPurchasesAvailability (Action<RuStoreError> onFailure, Action<PurchaseAvailabilityResult> onSuccess)
		{
			RuStoreError error = notReady (false);
			if (error != null) {
				fail (onFailure, error);
				return;
			}
			if (onSuccess != null) {
				onSuccess (new PurchaseAvailabilityResult (billingOn));
			}
		}

		public void GetProducts (string[] productIds, Action<RuStoreError> onFailure, Action<List<Product>> onSuccess)
		{
			RuStoreError error = notReady (true);
			if (error != null) {
				fail (onFailure, error);
				return;
			}
			var found = new List<Product> ();
			foreach (string id in productIds ?? new string[0]) {
				Product p = find (id);
				if (p != null) {
					found.Add (p);
				}
			}
			if (onSuccess != null) {
				onSuccess (found);
			}
		}

		public void PurchaseProduct (string productId, int quantity, string developerPayload, Action<RuStoreError> onFailure, Action<PaymentResult> onSuccess)
		{
			RuStoreError error = notReady (true);
			if (error == null && find (productId) == null) {
				error = new RuStoreError ("ProductNotFound", "No product " + productId + " in the store.");
			}
			if (error == null && quantity < 1) {
				error = new RuStoreError ("InvalidQuantity", "Quantity must be at least 1.");
			}
			if (error != null) {
				fail (onFailure, error);
				return;
			}
			if (onSuccess != null) {
				onSuccess (new PaymentSuccess (productId, quantity));
			}
		}

		// The error for a call made before Init, or, when needsBilling, while billing is off.
		private RuStoreError notReady (bool needsBilling)
		{
			if (!IsInitialized) {
				return new RuStoreError ("NotInitialized", "The billing client is not initialized.");
			}
			if (needsBilling && !billingOn) {
				return new RuStoreError ("BillingUnavailable", "Purchases are not available.");
			}
			return null;
		}

		private static Product find (string productId)
		{
			foreach (Product p in products) {
				if (p.productId == productId) {
					return p;
				}
			}
			return null;
		}

		private static void fail (Action<RuStoreError> onFailure, RuStoreError error)
		{
			if (onFailure != null) {
				onFailure (error);
			}
		}
	}
}
