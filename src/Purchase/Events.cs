/*
 * Plain event payloads for purchase outcomes. A success carries a token, package id and payload. A
 * failure carries the package id, the payload and a Canceled flag.
 */
using System.Diagnostics.CodeAnalysis;

namespace Purchase
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class PurchaseSucceded
    {
        public string Token { get; set; }

        public string PackageId { get; set; }

        public string Payload { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class PurchaseFailed
    {
        public string PackageId { get; set; }

        public string Payload { get; set; }

        public bool Canceled { get; set; }
    }
}
