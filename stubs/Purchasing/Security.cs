// Stand-in for the in-app purchasing SDK's receipt validation (UnityEngine.Purchasing.Security) and its generated
// key classes GooglePlayTangle/AppleTangle: not the SDK. A receipt is Unity IAP's unified JSON
// {"Store":"GooglePlay" or "AppleAppStore","TransactionID":"...","Payload":"...","Signature":"..."}, Payload being JSON
// with productId, packageName and purchaseTime (ms since 1970, UTC). Signature = Base64(HMACSHA256(key, UTF-8 Payload)),
// the key being the Google key bytes for GooglePlay and the Apple certificate bytes for AppleAppStore.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException()
		{
		}

		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string productID, string transactionID, string packageName, DateTime purchaseDate)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.packageName = packageName;
			this.purchaseDate = purchaseDate;
		}

		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public string packageName { get; private set; }
		public DateTime purchaseDate { get; private set; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public AppleInAppPurchaseReceipt(string productID, string transactionID, DateTime purchaseDate)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.purchaseDate = purchaseDate;
		}

		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public DateTime purchaseDate { get; private set; }
	}

	public class CrossPlatformValidator
	{
		readonly byte[] googlePublicKey;
		readonly byte[] appleRootCert;
		readonly string bundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appleBundleId)
		{
			this.googlePublicKey = googlePublicKey;
			this.appleRootCert = appleRootCert;
			bundleId = appleBundleId;
		}

		// The receipt's one product, or IAPSecurityException when the receipt is malformed, from another store, badly
		// signed or for another app.
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			try
			{
				using (JsonDocument receipt = JsonDocument.Parse(unityIAPReceipt))
				{
					JsonElement root = receipt.RootElement;
					string store = root.GetProperty("Store").GetString();
					byte[] key = store == "GooglePlay" ? googlePublicKey : store == "AppleAppStore" ? appleRootCert : null;
					if (key == null)
					{
						throw new IAPSecurityException("store not supported: " + store);
					}
					string payload = root.GetProperty("Payload").GetString();
					string signature = Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(payload)));
					if (signature != root.GetProperty("Signature").GetString())
					{
						throw new IAPSecurityException("invalid signature");
					}
					using (JsonDocument data = JsonDocument.Parse(payload))
					{
						JsonElement p = data.RootElement;
						string packageName = p.GetProperty("packageName").GetString();
						if (packageName != bundleId)
						{
							throw new IAPSecurityException("wrong bundle id: " + packageName);
						}
						string productId = p.GetProperty("productId").GetString();
						string transactionId = root.GetProperty("TransactionID").GetString();
						DateTime date = DateTimeOffset.FromUnixTimeMilliseconds(p.GetProperty("purchaseTime").GetInt64()).UtcDateTime;
						if (store == "GooglePlay")
						{
							return new IPurchaseReceipt[] { new GooglePlayReceipt(productId, transactionId, packageName, date) };
						}
						return new IPurchaseReceipt[] { new AppleInAppPurchaseReceipt(productId, transactionId, date) };
					}
				}
			}
			catch (Exception e) when (!(e is IAPSecurityException))
			{
				throw new IAPSecurityException("invalid receipt: " + e.Message);
			}
		}
	}

	// Generated store configuration: fixed test keys.
	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return Encoding.UTF8.GetBytes("google-play-test-key");
		}
	}

	public class AppleTangle
	{
		public static byte[] Data()
		{
			return Encoding.UTF8.GetBytes("apple-root-test-certificate");
		}
	}
}
