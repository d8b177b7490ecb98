/*
 * Keeps at most one ad open at a time. open first closes the current ad, then builds the new one
 * with ok and ng callbacks that act only while _serial still matches. An AdMob failure falls
 * through to an AppLovin ad. forceClose destroys the ad and bumps _serial, so later notices from
 * it are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 広告の窓口。開ける広告は1つだけで、AdMob が失敗したら AppLovin に切り替える。
/// </summary>
public class _AdSelectManager
{
	private static _AdSelectManager _instance = null;
	public static _AdSelectManager Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new _AdSelectManager();
				// The AppLovin SDKs are initialised once, on first access.
				AppLovinWrapper.init(_ADspotID.AppLovinSdkKey);
				AppLovinNative.init();
			}
			return _instance;
		}
	}

	private _Ad_Interface _current = null;	// 今開いている広告
	private string _kind = "none";
	private bool _loaded = false;
	private int _serial = 0;				// 閉じるたびに増やし、閉じた広告からの通知を無視する

	// ================================================================

	/// <summary>
	/// 今の広告を閉じて make で新しいのを開く。ok/ng はその広告がまだ開いている時だけ呼ぶ。
	/// </summary>
	private void open(string kind, System.Func<UnityAction<_Ad_Interface>, UnityAction<_Ad_Interface>, _Ad_Interface> make
		, UnityAction<_Ad_Interface> ok, UnityAction<_Ad_Interface> ng)
	{
		forceClose();
		// Taken after forceClose bumps _serial, so only this ad's callbacks match it.
		int id = _serial;
		_kind = kind;
		_Ad_Interface ad = make(
			a =>
			{
				if (id == _serial)
				{
					_loaded = true;
					ok(a);
				}
			},
			a =>
			{
				if (id == _serial)
				{
					// The failed ad is made current so that forceClose calls destroyAd on it
					// before the fallback opens.
					_current = a;
					forceClose();
					ng(a);
				}
			});
		// 通知がその場で来て閉じられていたら持たない
		if (id == _serial)
		{
			_current = ad;
		}
	}

	public void openBanner(GameObject parent)
	{
		// A failed AdMob banner is replaced by an AppLovin native ad in the same parent.
		open("banner(AdMob)", (ok, ng) => new AdBannerADMOB(parent, _ADspotID.ADMOBunitIDBanner, ok, ng), a => { },
			a => open("native(AppLovin)", (ok, ng) => new AppLovinNative(parent, ok, ng, 0), b => { }, b => { }));
	}

	/// <summary>
	/// 全画面広告は閉じられた時が ok。
	/// </summary>
	public void openInterstitial(GameObject parent)
	{
		// The first ok closes the ad. A failed AdMob interstitial falls back to an AppLovin one.
		open("interstitial(AdMob)", (ok, ng) => new AdInterstitialADMOB(parent, _ADspotID.ADMOBunitIDInterstitial, ok, ng), a => forceClose(),
			a => open("interstitial(AppLovin)", (ok, ng) => new AppLovinWrapper(false, parent, ok, ng), b => forceClose(), b => { }));
	}

	public void openReward(GameObject parent, UnityAction success, UnityAction error)
	{
		open("reward(AppLovin)", (ok, ng) => new AppLovinWrapper(true, parent, ok, ng),
			a =>
			{
				forceClose();
				success();
			},
			a => error());
	}

	public void forceClose()
	{
		if (null != _current)
		{
			_current.destroyAd();
		}
		_current = null;
		_kind = "none";
		_loaded = false;
		// Bumped on every close, so any pending ok or ng from earlier ads no longer matches.
		_serial++;
	}

	public int getCurrentWidth()
	{
		// Returns -1 until the current ad has reported ok.
		return (_loaded && null != _current) ? _current.getWidth() : -1;
	}

	public int getCurrentHeight()
	{
		return (_loaded && null != _current) ? _current.getHeight() : -1;
	}

	public override string ToString()
	{
		return "_AdSelectManager:" + _kind + (_loaded ? " loaded" : string.Empty);
	}
}
