// Stand-in for the in-app purchasing SDK (UnityEngine.Purchasing): not the SDK; billing is not rebuilt.
// The catalog is the resource "IAPProductCatalog" (JSON: {"products":[{"id":"...","price":120,"currency":"JPY"}]}).
// The store answers unpaid: a purchase fails with PaymentDeclined at the next frame. Only test code can make it pay,
// through CodelessIAPStoreListener.Payment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			// Always true in this stub. In Unity IAP it is false for a product the store could not
			// fetch.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product[] all { get; private set; }

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
	}

	public class ProductCatalogItem
	{
		public string id;
		public decimal price;
		public string currency;
	}

	public class ProductCatalog
	{
		readonly List<ProductCatalogItem> products = new List<ProductCatalogItem>();

		public ICollection<ProductCatalogItem> allProducts
		{
			get { return products; }
		}

		// An empty catalog when the resource is missing.
		public static ProductCatalog LoadDefaultCatalog()
		{
			ProductCatalog catalog = new ProductCatalog();
			TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
			if (asset == null)
			{
				return catalog;
			}
			using (JsonDocument doc = JsonDocument.Parse(asset.text))
			{
				foreach (JsonElement p in doc.RootElement.GetProperty("products").EnumerateArray())
				{
					catalog.products.Add(new ProductCatalogItem
					{
						id = p.GetProperty("id").GetString(),
						price = p.GetProperty("price").GetDecimal(),
						currency = p.GetProperty("currency").GetString(),
					});
				}
			}
			return catalog;
		}
	}

	public class CodelessIAPStoreListener
	{
		class Controller : IStoreController
		{
			public ProductCollection products { get; set; }
		}

		static CodelessIAPStoreListener instance;

		// The only way to pay, for test code: returns the receipt of a paid purchase (Unity IAP's unified JSON), or
		// null for unpaid. Null (the default) = every purchase is declined.
		public static Func<Product, string> Payment;

		readonly Controller controller = new Controller();

		CodelessIAPStoreListener()
		{
			List<Product> products = new List<Product>();
			foreach (ProductCatalogItem item in ProductCatalog.LoadDefaultCatalog().allProducts)
			{
				string price = item.price.ToString(CultureInfo.InvariantCulture);
				// The price string is built here instead of coming from a store as in Unity IAP: a
				// catalog price 120 in JPY gives "￥120", while 0.99 in USD gives "0.99 USD".
				price = item.currency == "JPY" ? "￥" + price : price + " " + item.currency;
				products.Add(new Product(new ProductDefinition(item.id), new ProductMetadata(price, item.currency, item.price)));
			}
			controller.products = new ProductCollection(products.ToArray());
		}

		public static CodelessIAPStoreListener Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CodelessIAPStoreListener();
				}
				return instance;
			}
		}

		public IStoreController StoreController
		{
			get { return controller; }
		}

		public Product GetProduct(string productID)
		{
			return controller.products.WithID(productID);
		}

		// The product holds the attempt's new transactionID while Payment is asked, so a receipt can name it; it keeps it
		// only when paid.
		internal void InitiatePurchase(IAPButton button)
		{
			Product product = GetProduct(button.productId);
			EngineHost.Later(() =>
			{
				if (button == null)
				{
					return;
				}
				string previous = product.transactionID;
				product.transactionID = Guid.NewGuid().ToString("N");
				string receipt = Payment == null ? null : Payment(product);
				if (receipt == null)
				{
					product.transactionID = previous;
					button.onPurchaseFailed.Invoke(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.receipt = receipt;
				button.onPurchaseComplete.Invoke(product);
			});
		}
	}

	public class IAPButton : MonoBehaviour
	{
		[Serializable]
		public class OnPurchaseCompletedEvent : UnityEvent<Product>
		{
		}

		[Serializable]
		public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason>
		{
		}

		public string productId;
		public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
		public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

		public void PurchaseProduct()
		{
			CodelessIAPStoreListener.Instance.InitiatePurchase(this);
		}
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public interface IStoreConfiguration
	{
	}

	public interface IAppleConfiguration : IStoreConfiguration
	{
		bool canMakePayments { get; }
	}

	public class ConfigurationBuilder
	{
		class Configuration : IAppleConfiguration
		{
			public bool canMakePayments
			{
				// Fixed at true in this stub. In Unity IAP it reports whether the device allows
				// payments.
				get { return true; }
			}
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// The modules are ignored here, while Unity IAP builds the configuration from them.
			return new ConfigurationBuilder();
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			return (T)(IStoreConfiguration)new Configuration();
		}
	}
}
