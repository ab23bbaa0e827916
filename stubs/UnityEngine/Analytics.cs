// Stand-in for Unity Analytics: records what was sent.
using System.Collections.Generic;
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>Every call made, as (name of the call, its arguments).</summary>
        public static readonly List<(string call, object[] args)> Sent = new List<(string, object[])>();
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) => Add("CustomEvent", customEventName, eventData);
        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature = null)
            => Add("Transaction", productId, amount, currency, receiptPurchaseData, signature);
        public static void SetUserId(string userId) => Add("SetUserId", userId);
        static void Add(string call, params object[] args) => Sent.Add((call, args));
    }
}
