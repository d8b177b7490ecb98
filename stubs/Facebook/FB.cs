// Stand-in for the Facebook SDK's FB class (Facebook.Unity): not the SDK; it records the purchases it is sent.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		public static readonly List<(float amount, string currency, Dictionary<string, object> parameters)> LoggedPurchases
			= new List<(float, string, Dictionary<string, object>)>();

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			LoggedPurchases.Add((logPurchase, currency, parameters));
		}
	}
}
