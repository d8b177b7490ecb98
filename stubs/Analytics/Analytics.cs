// Stand-in for the engine's analytics service (UnityEngine.Analytics): not the service; it records the
// transactions it is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static readonly List<(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)> Transactions
			= new List<(string, decimal, string, string, string)>();

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Transactions.Add((productId, amount, currency, receiptPurchaseData, signature));
			return AnalyticsResult.Ok;
		}
	}
}
