/*
 * Runs the diamond shop screen. Start reads the shop sheet into a title and badge text for each
 * product, then a coroutine waits for the codeless IAP store and catalog before building one shop
 * row per catalog product. Every frame, Update refreshes texts, prices and the diamond count, and
 * enables a buy button only when the product is a known pack, the purchase total stays within 1000
 * and payments are allowed. The IAP callbacks validate the receipt, add the pack's diamonds to the
 * stored purchase total, save, show a popup and report the sale. _bBlackPanel is shared by these
 * paths and applied to the blocking panel in LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using com.adjust.sdk;

using System;

public class rootShop : MonoBehaviour {
    /// <summary>
    /// Parent for the instantiated shop rows; initButton attaches each row here.
    /// </summary>
    public GameObject _content;
    /// <summary>
    /// Prefab for one row; the code expects a child "Button" carrying both IAPButton and Button,
    /// plus children "title", "price" and "otoku" with a "desc" inside it.
    /// </summary>
    public GameObject _shopUnit;
    public GameObject _popupTOKUSYO;
    public GameObject _textTOKUSYO;
    public GameObject _diamond;
    public GameObject _scrollviewTOKUSYO;
    public GameObject _tokusyoButton;
    public GameObject _popup;
    public Text _popupText;
    public GameObject _blackPanel;

    /// <summary>
    /// Seconds counted by Update while it keeps resizing the notice cell; resizing stops once this
    /// passes 1.0, and openTOKUSYO sets it back to 0.8.
    /// </summary>
    float _chkTimer = 0.0f;

    /// <summary>
    /// Requested visibility of the blocking panel: raised while the store loads and while a
    /// purchase is pending, cleared by the coroutine and by both IAP callbacks, and applied only in
    /// LateUpdate.
    /// </summary>
    bool _bBlackPanel = false;

    /// <summary>
    /// Maps product ID to diamond count. Only IDs listed here count as packs: Start rejects shop
    /// rows for other IDs, updateButton disables their buttons and __BUY credits nothing for them.
    /// </summary>
    Dictionary<string, int> dicDiamond = new Dictionary<string, int>(){
        { (localizeText.BUNDLE_ID + ".diamond10"),  10},
        { (localizeText.BUNDLE_ID + ".diamond25"),  25},
        { (localizeText.BUNDLE_ID + ".diamond50"),  50},
        { (localizeText.BUNDLE_ID + ".diamond120"), 120},
        { (localizeText.BUNDLE_ID + ".diamond270"), 270},
    };

    ProductCatalog catalog;

    /// <summary>
    /// Row title and badge text per product ID, filled once in Start from the shop sheet and read
    /// every frame by updateButton; a missing key shows as empty text.
    /// </summary>
    Dictionary<string, string>titleTextDic = new Dictionary<string, string>();
    Dictionary<string, string>otokuTextDic = new Dictionary<string, string>();

    //////////////////////////////////////////////////////////////////////////////
    //	ログ出力
    //////////////////////////////////////////////////////////////////////////////
    private void Plog(string data)
    {
        // Every purchase step logs through this wrapper; exception texts have their newlines
        // replaced with tabs before they arrive here.
        _Global.Instance.ADD_PURCHASE_LOG(data);
    }
    //////////////////////////////////////////////////////////////////////////////
    //	ポップアップ出現
    //////////////////////////////////////////////////////////////////////////////
    private void UI(GameObject obj, bool flg)
    {
        // Popups open and close through the Animator bool "open", so each popup object needs an
        // Animator with that parameter.
        obj.GetComponent<Animator>().SetBool("open", flg);
    }
    //////////////////////////////////////////////////////////////////////////////
    //	テキストの高さに合わせてセルを調整
    //////////////////////////////////////////////////////////////////////////////
    private void calc(GameObject textbox, GameObject scrollView) {

        //-------------------------------
        //	描画処理
        //-------------------------------
        Text text = textbox.GetComponent<Text>();
        // The text's parent must hold a GridLayoutGroup. Its cell is set 1000 wide and as tall as
        // the text's preferred height, so the whole text fits in one cell.
        Transform parentTransform = textbox.transform.parent;
        GridLayoutGroup grid = parentTransform.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(1000.0f, text.preferredHeight);

        ScrollRect scrollRect = scrollView.GetComponent<ScrollRect>();
        // 1.0 is the top of the scroll range, so every resize also scrolls back to the start.
        scrollRect.verticalNormalizedPosition = 1.0f;

    }
    //////////////////////////////////////////////////////////////////////////////
    //	初期化
    //////////////////////////////////////////////////////////////////////////////
    private void Start()
    {
        //-------------------------------
        //	描画処理
        //-------------------------------
        //----------------
        // 特商法
        //----------------
        if (localizeText.langID == 0)
        {
            // Only language ID 0 shows the commercial-transactions notice: its text is loaded with
            // all commas removed, sized, and its button shown. Other languages only hide the
            // button.
            Utility.setComponentText(_textTOKUSYO, Utility.LOAD(__localizeCommon.FILENAME_xlsx_TOKUSYO).Replace(",", string.Empty));
            calc(_textTOKUSYO, _scrollviewTOKUSYO);
            _tokusyoButton.SetActive(true);
        }
        else
        {
            _tokusyoButton.SetActive(false);
        }

        //----------------
        // 商品
        //----------------
        string s = Utility.LOAD(__localizeCommon.FILENAME_xlsx_shop);
        // Carriage returns are dropped so CRLF and LF files split into the same rows.
        foreach (string tmp in s.Replace("\r", string.Empty).Split('\n'))
        {
            // "[R]" in the sheet marks a line break inside a cell and becomes a newline before the
            // row is split on commas.
            string[] tmps = tmp.Replace("[R]", "\n").Split(',');
            if (tmps.Length < 2)
            {
                // A row with fewer than two columns, such as the empty string after a trailing
                // newline, ends the loop; no row after it is read.
                break;
            }
            int i = 0;
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^0-9]");
            // The pack is found from the digits of column 0 alone. A title "Diamond 25" leaves
            // "25" and the key BUNDLE_ID + ".diamond25", while "10 + 5" would give "105". A title
            // without digits fails TryParse and leaves i at 0.
            string sTemp = rgx.Replace(tmps[0], string.Empty);
            int.TryParse(sTemp, out i);
            string sTitle = (localizeText.BUNDLE_ID + ".diamond" + i);
            if (!dicDiamond.ContainsKey(sTitle))
            {
                // An unknown pack throws out of Start, so the rows after it, the blocking panel
                // and the store coroutine are never set up.
                throw new System.Exception("rootShop:Exception: invalid value");
            }

            // A row with exactly two columns has no column 2 and gets an empty text. Add throws if
            // the same pack appears twice.
            otokuTextDic.Add(sTitle, Utility.LIST_ITEM(tmps, 2));
            // Column 0 is stored as the visible title, with [R] already turned into newlines.
            titleTextDic.Add(sTitle, tmps[0]);
        }
        // The panel blocks input until initializeStore has built the rows.
        _bBlackPanel = true;
        StartCoroutine(initializeStore());
    }

    IEnumerator initializeStore()
    {
        while (true)
        {
            // Polls once per frame until the codeless store controller has products, the default
            // catalog loads and no catalog product has a null ID. There is no time limit on this
            // wait.
            IStoreController store = CodelessIAPStoreListener.Instance.StoreController;
            if (store == null || store.products == null)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }
            catalog = ProductCatalog.LoadDefaultCatalog();
            if (catalog == null)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }
            if (catalog.allProducts.Any(product => product.id == null))
            {
                yield return new WaitForEndOfFrame();
                continue;
            }
            break;
        }
        // initButton loads the catalog again on its own.
        initButton();
        // One more frame passes before the panel is lifted.
        yield return new WaitForEndOfFrame();
        _bBlackPanel = false;
    }

    void initButton()
    {
        ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
        foreach (var product in catalog.allProducts)
        {
            // One row is built per catalog product, whether or not dicDiamond knows it; unknown
            // ones keep a disabled button.
            GameObject _instance = Instantiate(_shopUnit);
            // updateButton finds rows by this "frame_" name and buttons by the bare product ID set
            // below, so both names must be unique among active objects.
            _instance.name = "frame_" + product.id;
            _instance.transform.SetParent(_content.transform);
            _instance.transform.localScale = new Vector3(1, 1, 1);


            IAPButton button = Utility.getChildComponent<IAPButton>(_instance, "Button");
            button.productId = product.id;
            // Listeners are cleared first, so each event calls only these two handlers, whatever
            // the prefab had wired.
            button.onPurchaseComplete.RemoveAllListeners();
            button.onPurchaseComplete.AddListener(onSuccess);
            button.onPurchaseFailed.RemoveAllListeners();
            button.onPurchaseFailed.AddListener(onFailed);
            button.enabled = true;

            Button b = Utility.getChildComponent<Button>(_instance, "Button");
            b.gameObject.name = product.id;
            b.onClick.RemoveAllListeners();
            // A click logs a timestamp and the product, raises the blocking panel and starts the
            // purchase; onSuccess or onFailed lowers the panel again.
            b.onClick.AddListener(() => {
                Plog("DATE:" + System.DateTime.Now.ToString("yyyyMMddHHmmss"));
                Plog("start-purcahse:" + product.id);
                _bBlackPanel = true;
                button.PurchaseProduct();
            });
        }
    }

    void updateButton()
    {
        // Purchases are allowed only when the global save has loaded and the Apple configuration
        // reports that payments can be made. Either failure disables every button.
        bool bPURCHASE = true;
        if (!_Global.Instance.isLoad())
        {
            bPURCHASE = false;			// ロード中
        }
        ConfigurationBuilder cb = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        bool bCPF = cb.Configure<IAppleConfiguration>().canMakePayments;
        if (!bCPF)
        {
            bPURCHASE = false;			// 支払い許可未申請
        }
        //----------------
        // テキスト情報更新
        //----------------
        ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
        foreach (var product in catalog.allProducts)
        {
            // GameObject.Find returns only active objects, so rows not yet built or inactive are
            // skipped.
            GameObject goB1 = GameObject.Find("frame_" + product.id);
            if (null == goB1)
            {
                continue;
            }

            string sTitleText = string.Empty;
            if (titleTextDic.ContainsKey(product.id))
            {
                sTitleText = titleTextDic[product.id];
            }
            string sOtokuText = string.Empty;
            if (otokuTextDic.ContainsKey(product.id))
            {
                sOtokuText = otokuTextDic[product.id];
            }

            Utility.setChildComponentText(goB1, "title", sTitleText);
            GameObject otokuObj = goB1.transform.Find("otoku").gameObject;
            Utility.setChildComponentText(otokuObj, "desc", sOtokuText);
            // The badge is shown only when its text is non-empty.
            otokuObj.SetActive(0 < sOtokuText.Length);


            // The price comes from store metadata as a localized string. When the store has no
            // such product, the price text stays as the prefab left it.
            Product p = CodelessIAPStoreListener.Instance.GetProduct(product.id);
            if (null != p)
            {
                string price = p.metadata.localizedPriceString;
                Utility.setChildComponentText(goB1, "price", price);
            }
        }
        //----------------
        // ボタン更新
        //----------------
        foreach (var product in catalog.allProducts)
        {
            // The second pass finds the buy button by the product-ID name given in initButton.
            GameObject goB1 = GameObject.Find(product.id);
            if (null == goB1)
            {
                continue;
            }
            Button b = goB1.GetComponent<Button>();
            if (null == b)
            {
                continue;
            }

            // Checks run in order: unknown pack, then the 1000 cap, then bPURCHASE. Any failure
            // disables the button.
            if (!dicDiamond.ContainsKey(product.id))
            {
                b.interactable = false;
                continue;
            }

            int iFlgNum = _Global.Instance.GET_PURCHASE_DIAMOND();
            // The stored purchase total plus this pack may not exceed 1000. With 990 stored,
            // diamond10 (total 1000) stays enabled, but diamond25 (1015) is disabled.
            if ((1000) < (iFlgNum + dicDiamond[product.id]))
            {
                b.interactable = false;
                continue;
            }
            if (!bPURCHASE)
            {
                b.interactable = false;
                continue;
            }
            b.interactable = true;
        }
    }

    //////////////////////////////////////////////////////////////////////////////
    //	アプリ内課金成功時のフック関数
    //////////////////////////////////////////////////////////////////////////////
    void onSuccess(Product P)
    {
        //-------------------------------
        //	描画処理
        //-------------------------------
        try
        {
            Plog("onSuccess:START");
            Plog("onSuccess:availableToPurchase:" + P.availableToPurchase);
            Plog("onSuccess:definition:" + P.definition);
            Plog("onSuccess:receipt:" + P.receipt);
            // The panel is lowered before validation, so it goes away even when the receipt is
            // rejected or an exception is logged.
            _bBlackPanel = false;
            string bundleID = localizeText.BUNDLE_ID;
            try
            {
                // Receipts are checked locally against both stores' tangle data and the bundle ID.
                // A receipt that fails throws IAPSecurityException, and nothing is credited.
                var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), bundleID);
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                IPurchaseReceipt[] receipts = validator.Validate(P.receipt);
                // For informational purposes, we list the receipt(s)
                int iNUM = 0;
                foreach (IPurchaseReceipt productReceipt in receipts)
                {
                    iNUM++;
                    Plog("validate" + iNUM + ":productID:" + productReceipt.productID);
                    Plog("validate" + iNUM + ":purchaseDate:" + productReceipt.purchaseDate.ToString());

                    GooglePlayReceipt googlePlayReceipt = productReceipt as GooglePlayReceipt;
                    if (null != googlePlayReceipt)
                    {
                        // Only a receipt whose product ID matches the purchased product credits
                        // diamonds, and analytics are sent only when __BUY returns true.
                        if (googlePlayReceipt.productID.Equals(P.definition.id))
                        {
                            Plog("validate" + iNUM + ":androidOK");
                            if (__BUY(googlePlayReceipt.productID))
                            {
                                __Analytics(P);
                            }
                        }
                    }

                    // The same check applies to Apple receipts; each receipt casts to at most one
                    // of the two types, so at most one branch runs per receipt.
                    AppleInAppPurchaseReceipt appleReceipt = productReceipt as AppleInAppPurchaseReceipt;
                    if (null != appleReceipt)
                    {
                        if (appleReceipt.productID.Equals(P.definition.id))
                        {
                            Plog("validate" + iNUM + ":iosOK");
                            if (__BUY(appleReceipt.productID))
                            {
                                __Analytics(P);
                            }
                        }
                    }
                }
            }
            catch (IAPSecurityException)
            {
                Plog("onSuccess:transactionID:Invalid receipt, not unlocking content");
            }
        }
        catch (Exception e)
        {
            // Any other failure is only logged, and the END entry below is still written.
            Plog("onSuccess:EXCEPTION:" + e.ToString().Replace("\n", "\t"));
        }
        Plog("onSuccess:END");
    }

    private bool __BUY(string PID)
    {
        Plog("__BUY:START:" + PID);
        try
        {
            //-------------------------------
            // 獲得ダイヤ数の算出
            //-------------------------------
            do
            {
                // The do/while(false) block runs once; its only early exit is the return for
                // unknown IDs.
                if (!dicDiamond.ContainsKey(PID))
                {
                    // 存在しない商品
                    Plog("__BUY:XXXXXXXXXXXXXXXX");
                    // An unknown ID credits nothing and returns false, so onSuccess sends no
                    // analytics.
                    return false;
                }
                int iAddNum = dicDiamond[PID];
                Plog("__BUY:ADD:" + iAddNum);
                //-------------------------------
                // 課金時のフラグ記録
                //-------------------------------
                int iPurchasePoint = _Global.Instance.GET_PURCHASE_DIAMOND();
                Plog("__BUY:DIAMOND0:" + iPurchasePoint);
                // The pack adds to the stored purchase total: 50 stored plus diamond25 gives 75.
                // This is saved at once and later checked against the 1000 cap in updateButton.
                int iFlg = iPurchasePoint + iAddNum;
                _Global.Instance.SET_PURCHASE_DIAMOND(iFlg);
                Plog("__BUY:DIAMOND1:" + iFlg);
                _Global.Instance.SAVE(true);
                Plog("__BUY:SAVE");
                //-------------------------------
                //	ポップアップ
                //-------------------------------
                string sAddMessage = localizeText.PURCAHSE_MESSAGE.Replace("[R]", "\n");
                // The message template uses [R] for line breaks and [N] for the diamond count, so
                // with diamond50 "[N]" becomes "50".
                sAddMessage = sAddMessage.Replace("[N]", iAddNum.ToString());
                openPopup(sAddMessage);
                Plog("__BUY:popup");
            } while (false);
        }
        catch (Exception e)
        {
            // A failure after the ID check is logged, and the method still returns true.
            Plog("__BUY:EXCEPTION:" + e.ToString().Replace("\n", "\t"));
        }
        Plog("__BUY:END");
        return true;
    }

    private void __Analytics(Product P)
    {
        Plog("__Analytics:START");
        try
        {
            // The same price and currency go to three trackers: Unity Analytics as a decimal,
            // PotalScript's purchase log as a float, and an Adjust revenue event as a double
            // together with the transaction ID.
            decimal AMOUNT = P.metadata.localizedPrice;
            string CurrencyCode = P.metadata.isoCurrencyCode;
            Analytics.Transaction(P.definition.id, AMOUNT, CurrencyCode, null, null);

            // 「FBSDK.LogPurchase()」を使って、ユーザーの購入をFacebookに要約することができます。
            // 値はfloat型のため、decimal型からキャストする必要があります。
            float F = (float)P.metadata.localizedPrice;
            CurrencyCode = P.metadata.isoCurrencyCode;
            PotalScript.Instance.FBLogPurchase(F, CurrencyCode, null);

            double revenue = (double)P.metadata.localizedPrice;
            string currency = P.metadata.isoCurrencyCode; // ISO 4217 currency code
            string TransactionID = P.transactionID;

            AdjustEvent adjustRevenue = new AdjustEvent(_ADspotID.AdjustEventToken);
            adjustRevenue.setRevenue(revenue, currency);
            adjustRevenue.setTransactionId(TransactionID);
            // Any tracker failure is caught below and logged, so it never reaches onSuccess.
            Adjust.trackEvent(adjustRevenue);
            Plog("__Analytics:SEND");
        }
        catch (Exception e)
        {
            Plog("__Analytics:EXCEPTION:" + e.ToString().Replace("\n", "\t"));
        }
    }

    void onFailed(Product P, PurchaseFailureReason reason)
    {
        //-------------------------------
        //	描画処理
        //-------------------------------
        Plog("onFailed:REASON:" + reason.ToString());
        // The panel is lowered for every failure reason.
        _bBlackPanel = false;
        // User cancellation and unavailable purchasing show the cancel message; every other reason
        // shows the error message.
        if ((PurchaseFailureReason.UserCancelled == reason)
         || (PurchaseFailureReason.PurchasingUnavailable == reason)
         )
        {
            Plog("onFailed:CANCEL");
            openPopup(localizeText.PURCAHSE_CANCEL_MESSAGE);
        }
        else
        {
            Plog("onFailed:ERROR");
            openPopup(localizeText.PURCAHSE_ERROR_MESSAGE);
        }
    }

    /////////////////////////////////////////////////////////////////////////////
    //	ユーザー操作
    //////////////////////////////////////////////////////////////////////////////
    private void Update() {
        //--------------------------------------
        // 画面を更新
        //--------------------------------------
        if( _chkTimer <= 1.0f )
        {
            // The resize runs every frame until the timer passes 1.0 seconds, so the cell keeps
            // following the text height while the layout settles.
            _chkTimer += Time.deltaTime;
            calc(_textTOKUSYO, _scrollviewTOKUSYO);
        }
        // The count display and all buttons refresh every frame, so a credit from __BUY shows on
        // the next frame.
        Utility.setComponentText( _diamond, "×" + _Global.Instance.GET_PURCHASE_DIAMOND().ToString());
        updateButton();
    }
    //////////////////////////////////////////////////////////////////////////////
    //	ラストアップデート
    //////////////////////////////////////////////////////////////////////////////
	void LateUpdate () {
        // Applying the flag here, after Update and the callbacks, gives one panel state per frame,
        // whichever path changed it.
        _blackPanel.SetActive( _bBlackPanel );
    }
    //////////////////////////////////////////////////////////////////////////////
    //	特商法ポップアップ
    //////////////////////////////////////////////////////////////////////////////
    public void openTOKUSYO()
    {
        UI(_popupTOKUSYO, true );
        // A value of 0.8 gives the resize in Update about 0.2 more seconds after the popup opens.
        _chkTimer = 0.8f;
    }
    //////////////////////////////////////////////////////////////////////////////
    //	特商法ポップアップ
    //////////////////////////////////////////////////////////////////////////////
    public void closeTOKUSYO()
    {
        UI(_popupTOKUSYO, false);
    }

    /////////////////////////////////////////////////////////////////////////////
    //	トップに戻る
    //////////////////////////////////////////////////////////////////////////////
    public void gotoTop() {
        // The log upload is started before leaving the shop for the top scene.
        SendLog.Instance.Upload(30);
        PotalScript.Instance.changeScene("top");
    }

    public void openPopup(string message)
    {
        // Purchase results and credits all reuse this one popup, so a new message replaces the old
        // one.
        _popupText.text = message;
        UI(_popup, true);
    }

    public void closePopup()
    {
        UI(_popup, false);
    }
}
