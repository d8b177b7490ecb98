/*
 * Keeps one PotalScript alive across scenes on "_potalRoot". changeScene starts the change
 * coroutine, which fades the panel in over FADE_SEC, loads the scene, stores its param, waits
 * until that scene is active, then fades back out. Each scene's POTAL_MARK_SCRIPT supplies
 * _fadePanel and _AppEndPopup. The _gen counter lets a newer change stop the fades of an older
 * one. The same object opens the exit confirmation on Escape, saves on pause and on quit, and
 * passes share, mail, store and purchase requests on to their services.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// シーン間で生き続ける入口。フェード付きのシーン切り替え、戻るキーの終了確認、共有・メール・ストア。
/// </summary>
public class PotalScript : MonoBehaviour
{
	private static PotalScript _instance = null;
	/// <summary>
	/// Finds or makes "_potalRoot", adds PotalScript to it only if it is missing, and keeps the
	/// object across loads.
	/// </summary>
	public static PotalScript Instance
	{
		get
		{
			if (null == _instance)
			{
				GameObject go = Utility.GameobjectFindOrNew("_potalRoot");
				_instance = Utility.ComponentFindOrNew<PotalScript>(go);
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public GameObject _fadePanel = null;		// 各シーンの POTAL_MARK_SCRIPT が渡す
	public GameObject _AppEndPopup = null;

	private static float FADE_SEC = 0.25f;
	private string _param = string.Empty;		// 今のシーンを開いた時の param
	/// <summary>
	/// A one-shot flag: the next changeScene consumes it.
	/// </summary>
	private bool _viaLoading = false;
	/// <summary>
	/// True from an accepted request until the new scene's load has been requested. Calls made
	/// during that time are dropped.
	/// </summary>
	private bool _changing = false;
	/// <summary>
	/// Each change takes a new number. A fade whose number is no longer current stops.
	/// </summary>
	private int _gen = 0;
	private float _alpha = 0f;

	// ================================================================

	public void changeScene(string name)
	{
		changeScene(name, Color.black, string.Empty, false);
	}

	public void changeScene(string name, Color color, string param)
	{
		changeScene(name, color, param, false);
	}

	/// <summary>
	/// フェードアウト中の要求と、今のシーンへの要求（force 以外）は無視する。setViaLoading(true) の後は "loading" を経由。
	/// </summary>
	public void changeScene(string name, Color color, string param, bool force)
	{
		if (_changing)
		{
			return;
		}
		SceneFlowData flow = new SceneFlowData();
		flow.name = name;
		flow.param = param;
		flow.force = force;
		// The real target goes to rootLoading, and the load goes to "loading" instead.
		if (_viaLoading)
		{
			_viaLoading = false;
			rootLoading.setNextScene(name, color, param);
			flow.name = "loading";
		}
		// This comparison uses the rewritten name, so a request routed through loading is checked
		// against "loading".
		if (!flow.force && flow.name == SceneManager.GetActiveScene().name)
		{
			return;
		}
		_changing = true;
		StartCoroutine(change(flow, color));
	}

	private IEnumerator change(SceneFlowData flow, Color color)
	{
		int gen = ++_gen;
		yield return fade(color, 0f, 1f, gen);
		SceneManager.LoadScene(flow.name);
		_param = flow.param;
		// 読み込みが決まった後は次の要求を受ける（新しいシーンの最初の Update からの要求も通す）
		_changing = false;
		// Waits until the loaded scene is active, so the fade back runs against the new scene's
		// panel.
		while (SceneManager.GetActiveScene().name != flow.name)
		{
			yield return null;
		}
		yield return fade(color, 1f, 0f, gen);
		// Only the newest change hides the panel. An older one leaves it to its successor.
		if (gen == _gen && null != _fadePanel)
		{
			_fadePanel.SetActive(false);
		}
	}

	/// <summary>
	/// 後から始まった切り替えがあれば（gen が変われば）そちらに任せて止める。
	/// </summary>
	private IEnumerator fade(Color color, float from, float to, int gen)
	{
		for (float t = 0f; gen == _gen; t += Time.deltaTime)
		{
			// Example: 0.125 seconds into a fade from 1 to 0, r is 0.5 and the alpha is 0.5.
			float r = (FADE_SEC <= t) ? 1f : t / FADE_SEC;
			_alpha = from + (to - from) * r;
			Image image = (null == _fadePanel) ? null : _fadePanel.GetComponent<Image>();
			if (null != image)
			{
				_fadePanel.SetActive(true);
				color.a = _alpha;
				image.color = color;
			}
			if (1f <= r)
			{
				yield break;
			}
			yield return null;
		}
	}

	public float getFadeAlpha()
	{
		return _alpha;
	}

	public string getParam()
	{
		return _param;
	}

	public void setViaLoading(bool flg)
	{
		_viaLoading = flg;
	}

	// ================================================================

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && null != _AppEndPopup)
		{
			// Yes quits the application; No does nothing.
			CommonMenuScript.openAppEndPopup(_AppEndPopup, Application.Quit, () => { });
		}
	}

	// 裏に回る時と終了する時にセーブデータを書く
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			_Global.Instance.SAVE(true);
		}
	}

	void OnApplicationQuit()
	{
		_Global.Instance.SAVE(true);
	}

	public void shareWithScreenShot(string service, string text, string url, string image, UnityAction<SWorker.SocialWorkerResult> callback)
	{
		switch (service)
		{
			// Each service's result goes straight to the caller's callback. Any unlisted service
			// name opens a chooser with the text and URL joined by a space.
			case "twitter": SWorker.SocialWorker.PostTwitter(text, url, image, callback.Invoke); break;
			case "facebook": SWorker.SocialWorker.PostFacebook(image, callback.Invoke); break;
			case "line": SWorker.SocialWorker.PostLine(text, image, callback.Invoke); break;
			case "instagram": SWorker.SocialWorker.PostInstagram(image, callback.Invoke); break;
			default: SWorker.SocialWorker.CreateChooser(text + " " + url, image, callback.Invoke); break;
		}
	}

	public void mailSend(string text, UnityAction<SWorker.SocialWorkerResult> callback)
	{
		SWorker.SocialWorker.CreateMail(new[] { "support@example.com" }, new string[0], new string[0], __localizeCommon.GameName, text, string.Empty, false, callback.Invoke);
	}

	public void openStoreURL()
	{
		Application.OpenURL(__localizeCommonAd.storeURL);
	}

	public void FBLogPurchase(float price, string currency, Dictionary<string, object> parameters)
	{
		Facebook.Unity.FB.LogPurchase(price, currency, parameters);
	}
}
