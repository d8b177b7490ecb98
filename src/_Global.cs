/*
 * セーブデータ。Instance を最初に読んだ時に PlayerPrefs から読み込み、SAVE で書き戻す。
 * アクターごとの値（章・話・到達点・好感度・ラッキー段階）は種類とアクター名をキーにした表で持つ。
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// One shared instance, created on the first read of Instance; that first read is when every saved
/// value is loaded from PlayerPrefs.
/// </summary>
public class _Global
{
	/// <summary>スチル一覧ファイルの列</summary>
	public enum resSTILL
	{
		filename = 1,
		flg = 2,
	}

	private static _Global _instance = null;
	public static _Global Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new _Global();
			}
			return _instance;
		}
	}

	/// <summary>
	/// These public fields can be changed freely, but the changes reach PlayerPrefs only when SAVE
	/// runs.
	/// </summary>
	public bool _firstPlay = true;
	public string _heroineFamilyName = string.Empty;
	public string _heroineName = string.Empty;
	public string _tempActorName = string.Empty;
	public string CURRENT_ACTOR_NAME = string.Empty;
	public int _clearFirst = 0;
	public int _clear1ReviewStep = 0;
	public int _clearAllReviewStep = 0;
	public int _moviePlayCountInDay = 0;
	public int _luckyCount = 0;
	//	秒（Unix 時刻）
	public long _normalDiamodTimer = 0;
	public long _lastMovieTimer = 0;
	public long _lastLuckyTimer = 0;

	/// <summary>
	/// Diamonds and volumes are reached only through the methods below, and the volume setters
	/// write PlayerPrefs at once.
	/// </summary>
	private int _normalDiamond = 0;
	private int _purchaseDiamond = 0;
	private float _bgmVolume = 100f;
	private float _seVolume = 100f;
	private string _purchaseLog = string.Empty;
	/// <summary>"種類/アクター" → 値</summary>
	private Dictionary<string, int> _actorValue = new Dictionary<string, int>();
	/// <summary>
	/// Still names that have been unlocked; duplicates collapse, so adding a name twice has no
	/// effect.
	/// </summary>
	private HashSet<string> _still = new HashSet<string>();
	/// <summary>
	/// Set only at the end of the constructor, after every read has succeeded.
	/// </summary>
	private bool _loaded = false;

	private _Global()
	{
		// The flag is stored as 1 or 0, and the default of 1 makes a fresh install count as a
		// first play.
		_firstPlay = 1 == PlayerPrefs.GetInt("firstPlay", 1);
		_heroineFamilyName = PlayerPrefs.GetString("heroineFamilyName", string.Empty);
		_heroineName = PlayerPrefs.GetString("heroineName", string.Empty);
		_tempActorName = PlayerPrefs.GetString("tempActorName", string.Empty);
		CURRENT_ACTOR_NAME = PlayerPrefs.GetString("currentActorName", string.Empty);
		_clearFirst = PlayerPrefs.GetInt("clearFirst", 0);
		_clear1ReviewStep = PlayerPrefs.GetInt("clear1ReviewStep", 0);
		_clearAllReviewStep = PlayerPrefs.GetInt("clearAllReviewStep", 0);
		_moviePlayCountInDay = PlayerPrefs.GetInt("moviePlayCountInDay", 0);
		_luckyCount = PlayerPrefs.GetInt("luckyCount", 0);
		// PlayerPrefs has no long type, so the timers are kept as decimal strings; stored text
		// that is not a number makes long.Parse throw, and then no instance is created.
		_normalDiamodTimer = long.Parse(PlayerPrefs.GetString("normalDiamodTimer", "0"));
		_lastMovieTimer = long.Parse(PlayerPrefs.GetString("lastMovieTimer", "0"));
		_lastLuckyTimer = long.Parse(PlayerPrefs.GetString("lastLuckyTimer", "0"));
		_normalDiamond = PlayerPrefs.GetInt("normalDiamond", 0);
		_purchaseDiamond = PlayerPrefs.GetInt("purchaseDiamond", 0);
		_bgmVolume = PlayerPrefs.GetFloat("bgmVolume", 100f);
		_seVolume = PlayerPrefs.GetFloat("seVolume", 100f);
		_purchaseLog = PlayerPrefs.GetString("purchaseLog", string.Empty);
		// Each line is "kind/actor" TAB value. Lines without exactly two fields are skipped, such
		// as the empty piece after the final newline, so "KOUKANDO/kotone\t12\n" yields a single
		// entry of 12.
		foreach (string line in PlayerPrefs.GetString("actorValue", string.Empty).Split('\n'))
		{
			string[] items = line.Split('\t');
			if (2 == items.Length)
			{
				_actorValue[items[0]] = int.Parse(items[1]);
			}
		}
		// When nothing has been saved, the split gives one empty string, which the length check
		// drops.
		foreach (string name in PlayerPrefs.GetString("still", string.Empty).Split('\n'))
		{
			if (0 < name.Length)
			{
				_still.Add(name);
			}
		}
		_loaded = true;
	}

	public bool isLoad()
	{
		return _loaded;
	}

	/// <summary>全項目を PlayerPrefs に書く。flush が true ならファイルにも保存する。</summary>
	public void SAVE(bool flush)
	{
		// Each key written here must match the key the constructor reads, or that value comes back
		// as its default.
		PlayerPrefs.SetInt("firstPlay", _firstPlay ? 1 : 0);
		PlayerPrefs.SetString("heroineFamilyName", _heroineFamilyName);
		PlayerPrefs.SetString("heroineName", _heroineName);
		PlayerPrefs.SetString("tempActorName", _tempActorName);
		PlayerPrefs.SetString("currentActorName", CURRENT_ACTOR_NAME);
		PlayerPrefs.SetInt("clearFirst", _clearFirst);
		PlayerPrefs.SetInt("clear1ReviewStep", _clear1ReviewStep);
		PlayerPrefs.SetInt("clearAllReviewStep", _clearAllReviewStep);
		PlayerPrefs.SetInt("moviePlayCountInDay", _moviePlayCountInDay);
		PlayerPrefs.SetInt("luckyCount", _luckyCount);
		PlayerPrefs.SetString("normalDiamodTimer", _normalDiamodTimer.ToString());
		PlayerPrefs.SetString("lastMovieTimer", _lastMovieTimer.ToString());
		PlayerPrefs.SetString("lastLuckyTimer", _lastLuckyTimer.ToString());
		PlayerPrefs.SetInt("normalDiamond", _normalDiamond);
		PlayerPrefs.SetInt("purchaseDiamond", _purchaseDiamond);
		PlayerPrefs.SetFloat("bgmVolume", _bgmVolume);
		PlayerPrefs.SetFloat("seVolume", _seVolume);
		PlayerPrefs.SetString("purchaseLog", _purchaseLog);
		// Written in the format the constructor parses, so actor names must not contain a tab or a
		// line break.
		StringBuilder actorValue = new StringBuilder();
		foreach (KeyValuePair<string, int> pair in _actorValue)
		{
			actorValue.Append(pair.Key).Append('\t').Append(pair.Value).Append('\n');
		}
		PlayerPrefs.SetString("actorValue", actorValue.ToString());
		// Joined with no trailing newline; the reader also ignores empty names.
		PlayerPrefs.SetString("still", string.Join("\n", _still));
		// Without flush, the values are set in PlayerPrefs but not saved to disk until
		// PlayerPrefs.Save is called later.
		if (flush)
		{
			PlayerPrefs.Save();
		}
	}

	//	アクターごとの値（未設定は 0）
	private int getActorValue(string kind, string actor)
	{
		int value;
		// The key joins kind and actor with "/", so ("KOUKANDO", "kotone") becomes
		// "KOUKANDO/kotone"; a key never set reads as 0.
		return _actorValue.TryGetValue(kind + "/" + actor, out value) ? value : 0;
	}

	private void setActorValue(string kind, string actor, int value)
	{
		_actorValue[kind + "/" + actor] = value;
	}

	/// <summary>
	/// Each getter and setter pair fixes one kind string, and all kinds share the one table.
	/// </summary>
	public int GET_CAPTER(string actor) { return getActorValue("CAPTER", actor); }
	public void SET_CAPTER(string actor, int value) { setActorValue("CAPTER", actor, value); }
	public int GET_SCRIPT_NUMBER(string actor) { return getActorValue("SCRIPT_NUMBER", actor); }
	public void SET_SCRIPT_NUMBER(string actor, int value) { setActorValue("SCRIPT_NUMBER", actor, value); }
	public int GET_REACH_CAPTER(string actor) { return getActorValue("REACH_CAPTER", actor); }
	public void SET_REACH_CAPTER(string actor, int value) { setActorValue("REACH_CAPTER", actor, value); }
	public int GET_REACH_SCRIPT_NUMBER(string actor) { return getActorValue("REACH_SCRIPT_NUMBER", actor); }
	public void SET_REACH_SCRIPT_NUMBER(string actor, int value) { setActorValue("REACH_SCRIPT_NUMBER", actor, value); }
	public int GET_KOUKANDO(string actor) { return getActorValue("KOUKANDO", actor); }
	public void SET_KOUKANDO(string actor, int value) { setActorValue("KOUKANDO", actor, value); }
	public int GET_CLEAR1_LUCKY_STEP(string actor) { return getActorValue("CLEAR1_LUCKY_STEP", actor); }
	public void SET_CLEAR1_LUCKY_STEP(string actor, int value) { setActorValue("CLEAR1_LUCKY_STEP", actor, value); }

	//	ダイヤ
	public int GET_NORMAL_DIAMOND() { return _normalDiamond; }
	/// <summary>
	/// Only memory changes here; SAVE persists the value.
	/// </summary>
	public void SET_NORMAL_DIAMOND(int value) { _normalDiamond = value; }
	public int GET_PURCHASE_DIAMOND() { return _purchaseDiamond; }
	public void SET_PURCHASE_DIAMOND(int value) { _purchaseDiamond = value; }

	//	スチル
	public void SET_STILL(string name) { _still.Add(name); }
	public bool GET_STILL_CONTAIN(string name) { return _still.Contains(name); }

	//	音量: 0～100 で持ち、0～1 で返す
	public float getBgmVolume() { return _bgmVolume / 100f; }
	/// <summary>
	/// Volumes are kept on a 0–100 scale and returned on a 0–1 scale: a stored 80 returns 0.8.
	/// </summary>
	public float getSeVolume() { return _seVolume / 100f; }

	/// <summary>
	/// The caller passes the 0–100 scale; the value is put into PlayerPrefs at once but not saved
	/// to disk.
	/// </summary>
	public void setBgmVolume(float volume)
	{
		_bgmVolume = volume;
		PlayerPrefs.SetFloat("bgmVolume", volume);
	}

	public void setSeVolume(float volume)
	{
		_seVolume = volume;
		PlayerPrefs.SetFloat("seVolume", volume);
	}

	//	購入ログ
	public void ADD_PURCHASE_LOG(string line) { _purchaseLog += line + "\n"; }
	/// <summary>
	/// The log is newline-terminated text built by ADD_PURCHASE_LOG.
	/// </summary>
	public string GET_PURCHASE_LOG() { return _purchaseLog; }
	public void SET_PURCHASE_LOG(string log) { _purchaseLog = log; }
	public void CLEAR_PURCHASE_LOG() { _purchaseLog = string.Empty; }

	/// <summary>UTF-8 を GZip で圧縮して Base64 にする</summary>
	public string ZIP_STRING(string text)
	{
		// The text is turned into UTF-8 bytes, compressed with GZip, and the result is
		// Base64-encoded.
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		using (MemoryStream stream = new MemoryStream())
		{
			using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
			{
				// The GZipStream must be disposed before ToArray, because closing it writes the
				// compressed data that is still buffered.
				zip.Write(bytes, 0, bytes.Length);
			}
			// MemoryStream.ToArray still works after the gzip stream has closed the memory stream.
			return Convert.ToBase64String(stream.ToArray());
		}
	}
}
