/*
 * 共通の小道具: リソースの文字列表の読み出し、オブジェクトや部品の検索と生成、UI部品への値の設定、
 * 時刻の取得。どれも静的で状態は持たない。
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Utility
{
	/// <summary>1日の秒数</summary>
	public const long DAYSEC = 86400;
	/// <summary>動画でダイヤを回復できるまでの秒数</summary>
	public const long CURE_SEC = 30 * 60;
	/// <summary>ラッキーギフトを再び受け取れるまでの秒数</summary>
	public const long LUCKY_SEC = 3 * 60 * 60;

	public static void LOG(string message)
	{
		Debug.Log(message);
	}

	/// <summary>リソースのテキスト全体（無ければ空文字）</summary>
	public static string LOAD(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		return (null == asset) ? string.Empty : asset.text;
	}

	/// <summary>指定行をカンマで分けたもの</summary>
	public static string[] LOAD_LINE(string path, int line = 0)
	{
		// Carriage returns are trimmed for CRLF files. A missing line gives an empty string, so
		// the result is an array holding one empty string.
		return LIST_ITEM(LOAD(path).Split('\n'), line).TrimEnd('\r').Split(',');
	}

	/// <summary>column 列が key に一致する最初の行（無ければ空配列）</summary>
	public static string[] LOAD_LINE_WITH_KEY(string path, int column, string key)
	{
		foreach (string line in LOAD(path).Split('\n'))
		{
			string[] items = line.TrimEnd('\r').Split(',');
			// LIST_ITEM returns an empty string for rows too short to have the column, so such
			// rows never match a non-empty key.
			if (LIST_ITEM(items, column).Equals(key))
			{
				return items;
			}
		}
		return new string[0];
	}

	/// <summary>配列の要素（範囲外や null は空文字）</summary>
	public static string LIST_ITEM(string[] list, int index)
	{
		return (null == list || index < 0 || list.Length <= index) ? string.Empty : list[index];
	}

	public static GameObject GameobjectFindOrNew(string name)
	{
		GameObject go = GameObject.Find(name);
		return (null == go) ? new GameObject(name) : go;
	}

	public static T ComponentFindOrNew<T>(GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		return (null == component) ? go.AddComponent<T>() : component;
	}

	/// <summary>
	/// parent が null ならシーンから名前で探す。それ以外は parent の子孫（非アクティブも含む）から探す。
	/// </summary>
	public static T getChildComponent<T>(GameObject parent, string name) where T : Component
	{
		// GameObject.Find sees only active objects, while findChild also searches inactive
		// descendants, depth-first, and returns the first match.
		GameObject go = (null == parent) ? GameObject.Find(name) : findChild(parent.transform, name);
		return (null == go) ? null : go.GetComponent<T>();
	}

	private static GameObject findChild(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
			{
				return child.gameObject;
			}
			GameObject found = findChild(child, name);
			if (null != found)
			{
				return found;
			}
		}
		return null;
	}

	public static void setChildComponentText(GameObject parent, string name, string text)
	{
		// If no matching object or component is found, this throws a NullReferenceException; the
		// other setters here behave the same.
		getChildComponent<Text>(parent, name).text = text;
	}

	public static void setChildComponentImage(GameObject parent, string name, Sprite sprite)
	{
		getChildComponent<Image>(parent, name).sprite = sprite;
	}

	public static void setChildComponentButtonListener(GameObject parent, string name, UnityAction action)
	{
		setListener(getChildComponent<Button>(parent, name), action);
	}

	public static void setComponentText(GameObject go, string text)
	{
		go.GetComponent<Text>().text = text;
	}

	public static void setComponentImage(GameObject go, Sprite sprite)
	{
		go.GetComponent<Image>().sprite = sprite;
	}

	public static void setComponentButtonListener(GameObject go, UnityAction action)
	{
		setListener(go.GetComponent<Button>(), action);
	}

	/// <summary>以前のリスナーを外して action ひとつにする</summary>
	private static void setListener(Button button, UnityAction action)
	{
		// Removes only the listeners added by code; listeners set on the component in the editor
		// stay.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(action);
	}

	/// <summary>現在時刻（Unix エポックからのミリ秒）</summary>
	public static double currentTimeMilliseconds()
	{
		// Has fractional milliseconds. currentTimeSeconds below truncates to whole seconds.
		return (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;
	}

	/// <summary>現在時刻（Unix 秒）</summary>
	public static long currentTimeSeconds()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
