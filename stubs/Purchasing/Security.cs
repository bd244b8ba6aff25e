// Stand-in for Unity IAP's receipt validation: it refuses every receipt but one that the billing
// stand-in issued for a purchase a test marked paid.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            var issued = StandInBilling.FindReceipt(unityIAPReceipt);
            if (issued == null) throw new IAPSecurityException("Receipt refused: not issued by this billing");
            return new IPurchaseReceipt[] { issued };
        }
    }

    // The store keys a build would carry; there are none on this machine.
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}
