// Stand-in for Unity IAP: the test hook of the billing stand-in. Nothing is paid unless a test marks it.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class StandInBilling
    {
        static readonly List<string> _paidMarks = new List<string>();
        static readonly Dictionary<string, IssuedReceipt> _receipts = new Dictionary<string, IssuedReceipt>();

        // For tests only: the next purchase of this product is paid, and its receipt validates.
        public static void MarkNextPurchasePaid(string productId)
        {
            lock (_paidMarks) _paidMarks.Add(productId);
        }

        internal static bool TakePaidMark(string productId)
        {
            lock (_paidMarks) return _paidMarks.Remove(productId);
        }

        internal static void IssueReceipt(Product product)
        {
            var issued = new IssuedReceipt
            {
                productID = product.definition.id,
                transactionID = Guid.NewGuid().ToString("N"),
                purchaseDate = DateTime.UtcNow
            };
            // The receipt has Unity IAP's Store, TransactionID and Payload fields, but the Payload
            // here is only the product id and not a store's own receipt data.
            string receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "StandInBilling" },
                { "TransactionID", issued.transactionID },
                { "Payload", issued.productID }
            });
            lock (_receipts) _receipts[receipt] = issued;
            product.transactionID = issued.transactionID;
            product.receipt = receipt;
        }

        internal static IssuedReceipt FindReceipt(string receipt)
        {
            IssuedReceipt issued;
            lock (_receipts) return receipt != null && _receipts.TryGetValue(receipt, out issued) ? issued : null;
        }

        internal class IssuedReceipt : Security.IPurchaseReceipt
        {
            public string productID { get; set; }
            public DateTime purchaseDate { get; set; }
            public string transactionID { get; set; }
        }
    }
}
