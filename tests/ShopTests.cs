/*
 * Checks the shop scene end to end: its rows against the shop table and catalog, what a purchase
 * grants for each kind of receipt, how failures and cancels are reported, when pack buttons are
 * disabled, and how the purchase log is uploaded. Each test starts from Play.Fresh, and OpenShop
 * clears the analytics, Facebook and Adjust recorders before going from top to shop.
 * CodelessIAPStoreListener.Payment decides the store's answer: null gives a declined purchase, and
 * a delegate returns the receipt the game then checks. Upload tests point SendLog.serverURL at a
 * LogServer on a free loopback port and decode what it received.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using com.adjust.sdk;
using Facebook.Unity;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Catalog order drives the tests: Ids[i] is matched with row i of the shop table, and Ids[2]
	/// is the pack bought in the purchase tests.
	/// </summary>
	static readonly string[] Ids = ProductCatalog.LoadDefaultCatalog().allProducts.Select(p => p.id).ToArray();

	// A store receipt as the paying store would give it (see stubs/Purchasing/Security.cs).
	static string Receipt(string store, string productId, bool signed)
	{
		string payload = JsonSerializer.Serialize(new { productId, packageName = localizeText.BUNDLE_ID, purchaseTime = 1700000000000L });
		// A signed receipt uses the store's tangle data as its HMAC key (GooglePlayTangle for
		// "GooglePlay", AppleTangle for any other store); an unsigned one uses a one-byte key, so
		// its signature is made with a key other than the tangle data.
		byte[] key = !signed ? new byte[] { 1 } : store == "GooglePlay" ? GooglePlayTangle.Data() : AppleTangle.Data();
		// The signature is Base64 of HMAC-SHA256 over the UTF-8 bytes of the payload JSON, and
		// that payload is nested as a string inside the outer receipt JSON.
		string sig = Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(payload)));
		return JsonSerializer.Serialize(new { Store = store, TransactionID = "GPA.1", Payload = payload, Signature = sig });
	}

	/// <summary>
	/// Clearing the three recorders first lets the purchase test use Single() to assert exactly one
	/// event in each.
	/// </summary>
	static void OpenShop()
	{
		Analytics.Transactions.Clear();
		FB.LoggedPurchases.Clear();
		Adjust.TrackedEvents.Clear();
		Play.Open("top");
		Play.Do("tap gotoShop");
		Play.Wait(1);
	}

	/// <summary>
	/// Reads the Text of a named child under a pack's frame, e.g. frame_&lt;id&gt;/title, and
	/// throws if the frame or the child is absent.
	/// </summary>
	static string Child(string frame, string name) => GameObject.Find("frame_" + frame).transform.Find(name).GetComponent<Text>().text;

	[Fact]
	public void TheShopListsThePacksAndGrantsOnlyAPaidPurchase()
	{
		Play.Fresh();
		OpenShop();
		Assert.Equal("shop", Play.Scene);
		string[] rows = Utility.LOAD(__localizeCommon.FILENAME_xlsx_shop).Split('\n');
		Assert.Equal(5, Ids.Length);
		for (int i = 0; i < Ids.Length; i++)
		{
			string[] row = rows[i].Split(',');
			Assert.Equal(row[0], Child(Ids[i], "title"));
			Assert.Equal("￥" + CodelessIAPStoreListener.Instance.GetProduct(Ids[i]).metadata.localizedPrice, Child(Ids[i], "price"));
			// Column 2 holds the badge text: the "otoku" child is active only when that text is
			// non-empty, and its desc shows the same text.
			Assert.Equal(0 < row[2].Length, GameObject.Find("frame_" + Ids[i]).transform.Find("otoku").gameObject.activeSelf);
			Assert.Equal(row[2], Child(Ids[i], "otoku/desc"));
		}
		Play.Do("tap openTOKUSYO");
		Assert.True(Play.Open_("popupTOKUSYO"));

		// The store as shipped answers unpaid.
		Play.Do("tap closeTOKUSYO", "tap " + Ids[2]);
		Assert.True(Play.Open_("popup"));
		Assert.Equal(localizeText.PURCAHSE_ERROR_MESSAGE, Play.Get<Text>("popupText").text);
		// After a declined purchase the error popup is open, the black panel is hidden again and
		// no purchased gems were added.
		Assert.False(Play.Get<Image>("blackPanel").gameObject.activeSelf);
		Assert.Equal(0, _Global.Instance.GET_PURCHASE_DIAMOND());

		// From here each payment returns a signed Google Play receipt for the product actually
		// tapped. The 50-gem pack is then granted: the count is saved under "purchaseDiamond", the
		// diamond label and the thanks popup update, and analytics, Facebook and Adjust each
		// record one 490 JPY event, with Adjust's carrying the product's transaction ID.
		CodelessIAPStoreListener.Payment = p => Receipt("GooglePlay", p.definition.id, true);
		Play.Do("tap closePopup", "tap " + Ids[2]);
		Assert.Equal(50, _Global.Instance.GET_PURCHASE_DIAMOND());
		Assert.Equal(50, PlayerPrefs.GetInt("purchaseDiamond"));
		Assert.Equal("×50", Play.Get<Text>("diamond").text);
		Assert.Equal("ご購入ありがとうございます。\nダイヤを50個追加しました。", Play.Get<Text>("popupText").text);
		Assert.Equal((Ids[2], 490m, "JPY"), Analytics.Transactions.Select(t => (t.productId, t.amount, t.currency)).Single());
		Assert.Equal((490f, "JPY"), FB.LoggedPurchases.Select(t => (t.amount, t.currency)).Single());
		var ev = Adjust.TrackedEvents.Single();
		Assert.Equal((490.0, "JPY", CodelessIAPStoreListener.Instance.GetProduct(Ids[2]).transactionID), (ev.revenue, ev.currency, ev.transactionId));
		Assert.Contains("__BUY:SAVE", _Global.Instance.GET_PURCHASE_LOG());
	}

	/// <summary>
	/// The rows expect no gems for an unsigned receipt, none for a signed one naming diamond270
	/// while Ids[2] was tapped, and 50 gems for a signed App Store receipt naming diamond50. The
	/// popup opens and an analytics transaction is recorded only when gems are granted.
	/// </summary>
	[Theory]
	[InlineData("GooglePlay", "diamond50", false, 0)]
	[InlineData("GooglePlay", "diamond270", true, 0)]
	[InlineData("AppleAppStore", "diamond50", true, 50)]
	public void OnlyAValidReceiptForTheBoughtPackGrantsGems(string store, string receiptFor, bool signed, int gems)
	{
		Play.Fresh();
		OpenShop();
		CodelessIAPStoreListener.Payment = p => Receipt(store, localizeText.BUNDLE_ID + "." + receiptFor, signed);
		Play.Do("tap " + Ids[2]);
		Assert.Equal(gems, _Global.Instance.GET_PURCHASE_DIAMOND());
		Assert.Equal(0 < gems, Play.Open_("popup"));
		Assert.Equal(0 < gems ? 1 : 0, Analytics.Transactions.Count);
	}

	[Theory]
	[InlineData(PurchaseFailureReason.UserCancelled)]
	[InlineData(PurchaseFailureReason.PurchasingUnavailable)]
	public void ACancelShowsTheCancelMessage(PurchaseFailureReason reason)
	{
		Play.Fresh();
		OpenShop();
		// The failure callback is invoked directly on the first pack's IAPButton; both reasons
		// give the cancel message and an "onFailed:CANCEL" entry in the purchase log.
		Play.Get<IAPButton>(Ids[0]).onPurchaseFailed.Invoke(CodelessIAPStoreListener.Instance.GetProduct(Ids[0]), reason);
		Assert.Equal(localizeText.PURCAHSE_CANCEL_MESSAGE, Play.Get<Text>("popupText").text);
		Assert.Contains("onFailed:CANCEL", _Global.Instance.GET_PURCHASE_LOG());
	}

	/// <summary>
	/// With 950 gems already bought and the game loaded, only the first three packs stay
	/// interactable; with _loaded false none is, even at zero gems.
	/// </summary>
	[Theory]
	[InlineData(950, true, 3)]
	[InlineData(0, false, 0)]
	public void APackOverTheCapOrBeforeLoadingIsDisabled(int purchased, bool loaded, int enabled)
	{
		Play.Fresh();
		_Global.Instance.SET_PURCHASE_DIAMOND(purchased);
		// _loaded is a private instance field of _Global, so it is set by reflection after Fresh
		// and before the shop builds its buttons.
		typeof(_Global).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Global.Instance, loaded);
		OpenShop();
		// The expected sequence is true for indexes below enabled, e.g. enabled 3 gives true,
		// true, true, false, false.
		Assert.Equal(Ids.Select((id, i) => i < enabled), Ids.Select(id => Play.Get<Button>(id).interactable));
	}

	/// <summary>
	/// The first shop row is rewritten. A row naming 99 makes the shop log an "invalid value"
	/// exception and build no frame for the first pack while the scene stays shop; the two-column
	/// row keeps its title and hides the badge.
	/// </summary>
	[Theory]
	[InlineData("ダイヤ99個,-,")]
	[InlineData("ダイヤ10個,-")]
	public void AnUnknownPackInTheTableStopsTheShopAndARowOfTwoColumnsHasNoBadge(string firstRow)
	{
		Play.Fresh();
		// The edit is made on a temporary copy of every resource file; the original ResourcesRoot
		// is restored and the copy deleted in finally, even when OpenShop throws.
		string root = EngineHost.ResourcesRoot, copy = Path.Combine(Path.GetTempPath(), "koi-res-" + Environment.ProcessId);
		foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, Path.GetRelativePath(root, f))));
			File.Copy(f, Path.Combine(copy, Path.GetRelativePath(root, f)), true);
		}
		string table = Path.Combine(copy, "xlsx/shop.txt");
		File.WriteAllText(table, File.ReadAllText(table).Replace("ダイヤ10個,-,", firstRow));
		EngineHost.ResourcesRoot = copy;
		try
		{
			OpenShop();
		}
		finally
		{
			EngineHost.ResourcesRoot = root;
			Directory.Delete(copy, true);
		}
		Assert.Equal("shop", Play.Scene);
		bool stops = firstRow.Contains("99");
		Assert.Equal(stops, EngineHost.Log.Any(l => l.Contains("rootShop:Exception: invalid value")));
		Assert.Equal(stops, null == GameObject.Find("frame_" + Ids[0]));
		if (!stops)
		{
			Assert.Equal("ダイヤ10個", Child(Ids[0], "title"));
			Assert.False(GameObject.Find("frame_" + Ids[0]).transform.Find("otoku").gameObject.activeSelf);
		}
	}

	// A log server on 127.0.0.1 that keeps the bodies it receives.
	sealed class LogServer : IDisposable
	{
		readonly HttpListener _h = new HttpListener();
		public readonly ConcurrentQueue<string> Bodies = new ConcurrentQueue<string>();
		public readonly int Port = FreePort();

		public LogServer()
		{
			_h.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			_h.Start();
			// The background loop stores each request body and then closes the response, so the
			// client's request completes.
			Task.Run(async () =>
			{
				while (_h.IsListening)
				{
					var c = await _h.GetContextAsync();
					using (var r = new StreamReader(c.Request.InputStream))
					{
						Bodies.Enqueue(r.ReadToEnd());
					}
					c.Response.Close();
				}
			});
		}

		public void Dispose() => _h.Close();
	}

	/// <summary>
	/// Binding to port 0 lets the OS pick a free loopback port, which is released at once; the
	/// extra call in AFailedOrEmptyUploadKeepsTheLog yields a port that nothing listens on.
	/// </summary>
	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>
	/// Waits on the wall clock, up to 5 s, for SendLog's "end-Upload" log line, because the web
	/// request does not advance with frames; that line is expected both when the upload succeeds
	/// and when it fails.
	/// </summary>
	static void Upload(Action start)
	{
		EngineHost.Log.Clear();
		start();
		Play.Until(() => EngineHost.Log.Contains("end-Upload"), 5000);
		Assert.Contains("end-Upload", EngineHost.Log);
	}

	/// <summary>
	/// Calls SendLog's private instance hash method through reflection, so the test computes the
	/// key the same way the game does.
	/// </summary>
	static uint Hash(string s) => (uint)typeof(SendLog).GetMethod("hash", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(SendLog.Instance, new object[] { s });

	[Fact]
	public void LeavingTheShopUploadsThePurchaseLog()
	{
		Play.Fresh();
		using var server = new LogServer();
		SendLog.serverURL = "http://127.0.0.1:" + server.Port;
		OpenShop();
		Play.Do("tap " + Ids[0], "tap closePopup");
		string log = _Global.Instance.GET_PURCHASE_LOG();
		Assert.Contains("onFailed:REASON:PaymentDeclined", log);
		Upload(() => Play.Do("tap gotoTop"));
		Play.Wait(1);
		Assert.Equal("top", Play.Scene);
		Assert.Equal(string.Empty, _Global.Instance.GET_PURCHASE_LOG());
		// The form body carries a 14-digit time, the data and a numeric key; the data is Base64 of
		// the gzip-compressed UTF-8 purchase log.
		var m = Regex.Match(server.Bodies.Single(), @"time=(\d{14})&data=([^&\r\n]+)&key=(\d+)");
		Assert.True(m.Success);
		string data = m.Groups[2].Value;
		using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
		{
			Assert.Equal(log, new StreamReader(zip, Encoding.UTF8).ReadToEnd());
		}
		// The key is the hash of data with a fixed string inserted at a position picked by the
		// hash of the time: a time hashing to 1000 with 300 characters of data gives position 1000
		// % 300 = 100.
		int pos = (int)((long)Hash(m.Groups[1].Value) % data.Length);
		Assert.Equal(Hash(data.Insert(pos, "HASH_SALT_PLACEHOLDER")).ToString(), m.Groups[3].Value);
	}

	/// <summary>
	/// Neither a refused connection (nothing listens on that port) nor the log "abcd" with a
	/// listening server sends a body, and both leave the purchase log as it was set.
	/// </summary>
	[Theory]
	[InlineData(false, "DATE:20240101000000\nstart-purcahse:x\n")]
	[InlineData(true, "abcd")]
	public void AFailedOrEmptyUploadKeepsTheLog(bool listening, string log)
	{
		Play.Fresh();
		using var server = new LogServer();
		SendLog.serverURL = "http://127.0.0.1:" + (listening ? server.Port : FreePort());
		_Global.Instance.SET_PURCHASE_LOG(log);
		Upload(() => SendLog.Instance.Upload(30));
		Assert.Empty(server.Bodies);
		Assert.Equal(log, _Global.Instance.GET_PURCHASE_LOG());
	}
}
