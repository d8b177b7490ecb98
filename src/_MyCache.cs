/*
 * 画像名をキーにした Sprite のキャッシュ。画像は Resources の "image/" + 拡張子を除いた名前に
 * バイト列（TextAsset）として置かれ、読み込み後に Texture2D と Sprite（名前は渡された名前のまま）にする。
 * 非同期読み込みは checkFinishAllRoutine で完了を確かめて取り込み、読み込み中の画像を使う時はその場で読み終える。
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One shared cache, created on the first read of Instance.
/// </summary>
public class _MyCache
{
	private static _MyCache _instance = null;
	public static _MyCache Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new _MyCache();
			}
			return _instance;
		}
	}

	private Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();
	/// <summary>
	/// A name stays here while its load is in progress, and regist moves it into _cache.
	/// </summary>
	private Dictionary<string, ResourceRequest> _pending = new Dictionary<string, ResourceRequest>();

	private static string resourcePath(string name)
	{
		// The extension is removed for Resources lookup: "bg_01.png" becomes "image/bg_01".
		return "image/" + Path.ChangeExtension(name, null);
	}

	/// <summary>読み込み開始（空の名前・読み込み済み・読み込み中は何もしない）</summary>
	public void registTextureFromResourceBytesAsync(string name)
	{
		if (string.IsNullOrEmpty(name) || _cache.ContainsKey(name) || _pending.ContainsKey(name))
		{
			return;
		}
		_pending[name] = Resources.LoadAsync<TextAsset>(resourcePath(name));
	}

	/// <summary>終わった読み込みを取り込み、読み込み中が無くなれば true</summary>
	public bool checkFinishAllRoutine()
	{
		// Finished names are gathered first, because regist removes them from _pending, and a
		// dictionary cannot change while it is being enumerated.
		List<string> finished = new List<string>();
		foreach (KeyValuePair<string, ResourceRequest> pair in _pending)
		{
			if (pair.Value.isDone)
			{
				finished.Add(pair.Key);
			}
		}
		foreach (string name in finished)
		{
			// A missing resource yields a null asset, and regist then drops the name.
			regist(name, _pending[name].asset as TextAsset);
		}
		return 0 == _pending.Count;
	}

	/// <summary>Sprite にして登録する（リソースが無ければ登録しない）</summary>
	private void regist(string name, TextAsset asset)
	{
		// The name is removed before the null check, so a missing resource ends up in neither
		// dictionary and can be requested again.
		_pending.Remove(name);
		if (null == asset)
		{
			return;
		}
		// The 2×2 size is only a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(asset.bytes);
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		_cache[name] = sprite;
	}

	public bool ContainsKey(string name)
	{
		// Checking also takes in any loads that have finished since the last check.
		checkFinishAllRoutine();
		return _cache.ContainsKey(name);
	}

	private Sprite getSprite(string name)
	{
		// A load still in progress is finished at once with a blocking Resources.Load instead of
		// waiting.
		if (_pending.ContainsKey(name))
		{
			regist(name, Resources.Load<TextAsset>(resourcePath(name)));
		}
		return ContainsKey(name) ? _cache[name] : null;
	}

	/// <summary>go の Image（無ければ RawImage）に画像を付ける。まだ無ければ false。</summary>
	private bool apply(GameObject go, string name, bool nativeSize)
	{
		Sprite sprite = getSprite(name);
		if (null == sprite)
		{
			return false;
		}
		// The target must have an Image or a RawImage; an Image gets the sprite, and a RawImage
		// gets only its texture.
		Graphic graphic = go.GetComponent<Image>();
		if (null != graphic)
		{
			((Image)graphic).sprite = sprite;
		}
		else
		{
			RawImage raw = go.GetComponent<RawImage>();
			raw.texture = sprite.texture;
			graphic = raw;
		}
		if (nativeSize)
		{
			graphic.SetNativeSize();
		}
		return true;
	}

	public void setImage(GameObject go, string name)
	{
		apply(go, name, false);
	}

	public void setImageNativeSize(GameObject go, string name)
	{
		apply(go, name, true);
	}

	/// <summary>縦横比を保って w×h に収める。まだ無ければ false。</summary>
	public bool setImageRange(GameObject go, string name, float w, float h)
	{
		if (!apply(go, name, false))
		{
			return false;
		}
		// This entry exists because apply succeeded.
		Texture texture = _cache[name].texture;
		// The smaller ratio is used so both sides fit: a 400×200 texture in a 100×100 box gives a
		// scale of 0.25 and a size of 100×50.
		float scale = Mathf.Min(w / texture.width, h / texture.height);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width * scale, texture.height * scale);
		return true;
	}

	/// <summary>空の名前は画像を外す（顔プレートの無い行など）</summary>
	public void setChildImage(GameObject parent, string child, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			// An empty name clears the child's sprite.
			Utility.getChildComponent<Image>(parent, child).sprite = null;
			return;
		}
		setImage(Utility.getChildComponent<Transform>(parent, child).gameObject, name);
	}

	/// <summary>
	/// 子の画像を w×h に収めて付ける。まだ無ければ false（load が true なら読み込みを始める）。
	/// 空の名前は画像をそのままにして true。
	/// </summary>
	public bool setChildImageRange(GameObject parent, string child, string name, bool load, float w, float h)
	{
		if (string.IsNullOrEmpty(name))
		{
			return true;
		}
		if (load)
		{
			// getSprite finishes pending loads with Resources.Load, so a load started here is read
			// within this call.
			registTextureFromResourceBytesAsync(name);
		}
		return setImageRange(Utility.getChildComponent<Transform>(parent, child).gameObject, name, w, h);
	}

	/// <summary>キャッシュに無ければその場で読み込んでから付ける</summary>
	public void setImageImmediately(GameObject go, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		if (!ContainsKey(name))
		{
			// A name that is not cached is loaded at once, with a blocking load.
			regist(name, Resources.Load<TextAsset>(resourcePath(name)));
		}
		apply(go, name, false);
	}

	/// <summary>keep に無い画像をすべて解放する</summary>
	public void done(HashSet<string> keep)
	{
		// Names are collected first, so the cache is not changed while it is being enumerated.
		List<string> release = new List<string>();
		foreach (string name in _cache.Keys)
		{
			if (!keep.Contains(name))
			{
				release.Add(name);
			}
		}
		foreach (string name in release)
		{
			// Releases the texture of each dropped name; loads still in progress are left alone.
			Object.Destroy(_cache[name].texture);
			_cache.Remove(name);
		}
	}
}
