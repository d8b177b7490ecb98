/*
 * Plays one scenario at a time. initSenarioNumber or initForceSenarioNumber picks the
 * scenario-list row for an actor, chapter and script, and senarioStart begins loading that row's
 * file. isLoading is polled until it returns false; at that point it turns the file into
 * ScriptUnit rows, queues their images in _MyCache and their sounds in CommonSoundPlayer, and
 * moves to the first row. After that, runningScript is called each frame, while senarioStep and
 * the choice callback move _index and queue the rows they reach in _reached. senarioEnd writes the
 * next position through _Global.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シナリオを1本再生する。シナリオ一覧(senario_list: actor,chapter,script,file,flags,subtitle,info)から
/// (キャラ, 章, 話)の行を選び、senario/&lt;file&gt; を ScriptUnit の並びにして1行ずつ進める。
/// </summary>
public class _SenarioPlayer
{
	private static _SenarioPlayer _instance = null;
	public static _SenarioPlayer Instance
	{
		get
		{
			if (null == _instance)
			{
				_instance = new _SenarioPlayer();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Holds the actor, chapter and script chosen by initSenarioNumber; it is replaced on every
	/// call.
	/// </summary>
	private SenarioStepInfo _step = new SenarioStepInfo();
	private string[] _row = null;									// 選んだシナリオ一覧の行
	private AsyncOperation _req = null;								// 読み込み中のシナリオファイル
	private List<ScriptUnit> _units = new List<ScriptUnit>();
	private int _index = 0;											// 今の行（-1 = 無い行へ飛んだ）
	private List<ScriptUnit> _reached = new List<ScriptUnit>();		// まだ runningScript で渡していない行
	/// <summary>
	/// The unit set up most recently, handed to setCurrentScene as the previous row of the next
	/// unit.
	/// </summary>
	private ScriptUnit _last = null;
	private Dictionary<string, ActorData> _actors = new Dictionary<string, ActorData>();
	private HashSet<string> _selected = new HashSet<string>();		// 選んだ選択肢（起動中は再生し直しても残す）

	// ================================================================

	/// <summary>
	/// アクター無し（エンドロールの後）はプロローグを選ぶ。
	/// </summary>
	public void initSenarioNumber(string actor, int chapter, int script)
	{
		if (0 == actor.Length)
		{
			actor = "prologue";
			chapter = 0;
			script = 0;
		}
		_step = new SenarioStepInfo();
		_step.actorName = actor;
		_step.capterNumber = chapter;
		_step.scriptNumber = script;
		_row = null;
		// Takes the first line whose first three comma fields equal actor, chapter.ToString() and
		// script.ToString(); for example "kotone,1,2,..." matches ("kotone", 1, 2). If no line
		// matches, _row stays null.
		foreach (string line in Utility.LOAD(__localizeCommon.FILENAME_senario_list).Split('\n'))
		{
			string[] f = line.TrimEnd('\r').Split(',');
			if (f[0] == actor && Utility.LIST_ITEM(f, 1) == chapter.ToString() && Utility.LIST_ITEM(f, 2) == script.ToString())
			{
				_row = f;
				break;
			}
		}
	}

	/// <summary>
	/// param に "forceSenario=A,C,S" があればそのシナリオを選ぶ。
	/// </summary>
	public void initForceSenarioNumber(string param)
	{
		int at = param.IndexOf("forceSenario=");
		if (-1 == at)
		{
			return;
		}
		// Everything after the key up to the end of param is split, so the key must come last:
		// "forceSenario=kotone,1,2" gives ("kotone", 1, 2).
		string[] s = param.Substring(at + "forceSenario=".Length).Split(',');
		initSenarioNumber(s[0], int.Parse(s[1]), int.Parse(s[2]));
	}

	public SenarioStepInfo getSenarioStepInfo()
	{
		return _step;
	}

	private string cell(int i)
	{
		// Commas separate the columns, so a cell stores a comma as "-*-COMMA-*-" and a line break
		// as "[R]"; both are restored here.
		return Utility.LIST_ITEM(_row, i).Replace("[R]", "\n").Replace("-*-COMMA-*-", ",");
	}

	public string getSenarioFlg()
	{
		return cell(4);
	}

	public string getSubtitle()
	{
		return cell(5);
	}

	public string getSenarioInfo()
	{
		return cell(6);
	}

	public int KOUKANDO()
	{
		return _Global.Instance.GET_KOUKANDO(_step.actorName);
	}

	// ================================================================

	public void senarioStart()
	{
		// Resets the per-playback state so that a restart begins from an empty row list with no
		// previous unit.
		_units.Clear();
		_reached.Clear();
		_last = null;
		_index = 0;
		_actors = new Dictionary<string, ActorData>();
		// Column 3 of the chosen row is the file name inside "senario/".
		_req = ResourceUtility.Instance.LoadResourceAsync<TextAsset>("senario/" + Utility.LIST_ITEM(_row, 3));
	}

	/// <summary>
	/// 読み込みが終わったら1行1 ScriptUnit にし、画像と音を登録して先頭の行から始める。
	/// </summary>
	public bool isLoading()
	{
		// A null request means no load was started, or its result was already parsed, so polling
		// ends at once.
		if (null == _req)
		{
			return false;
		}
		if (!_req.isDone)
		{
			return true;
		}
		TextAsset text = ResourceUtility.Instance.getAssets<TextAsset>(_req);
		// Clearing the request makes the parse below run only once per senarioStart.
		_req = null;

		HashSet<string> sounds = new HashSet<string>();
		foreach (string line in text.text.Split('\n'))
		{
			string l = line.TrimEnd('\r');
			// Rows with fewer than 31 comma fields are not script rows and are skipped.
			if (l.Split(',').Length < 31)
			{
				continue;	// 見出し行など
			}
			ScriptUnit u = new ScriptUnit(l);
			_units.Add(u);
			foreach (string img in new[] { u._bg, u.face1, u.clothe1, u.face2, u.clothe2, u.facePlate })
			{
				// Empty image names are ignored by the cache, so every slot can be passed without
				// a check.
				_MyCache.Instance.registTextureFromResourceBytesAsync(img);
			}
			if (0 < u.bgmSe.Length)
			{
				sounds.Add(u.bgmSe);
			}
		}

		// 前のシナリオの音は捨てる
		CommonSoundPlayer player = CommonSoundPlayer.Instance;
		// Sounds that this scenario does not use are dropped first; only the missing ones are then
		// added, and sounds already loaded are reused.
		player.removeNotHaveList(sounds);
		foreach (string s in sounds)
		{
			if (!player.containsKey(s))
			{
				player.addSound(s);
			}
		}
		// With no rows, index 0 already counts as ended and nothing is queued.
		goTo(0);
		return false;
	}

	// ================================================================

	private void goTo(int index)
	{
		// When index is -1 (a line that was not found) or past the last row, isEnd is true, so
		// nothing is queued.
		_index = index;
		if (!isEnd())
		{
			_reached.Add(_units[_index]);
		}
	}

	private int find(int line)
	{
		// Returns -1 when no unit has that line number.
		return _units.FindIndex(u => u._lineNumber == line);
	}

	/// <summary>
	/// 前回から到達した行を返す（各行の setCurrentScene を済ませて）。今の行の update は毎フレーム。
	/// </summary>
	public List<ScriptUnit> runningScript(ref GameObject canvasSelect, GameObject textBox)
	{
		// The list is copied before it is cleared, so units queued while the loop runs are
		// returned by the next call.
		List<ScriptUnit> units = new List<ScriptUnit>(_reached);
		_reached.Clear();
		foreach (ScriptUnit u in units)
		{
			// The first unit of a playback is given itself as its previous unit.
			u.setCurrentScene(canvasSelect, textBox, jump, (null == _last) ? u : _last);
			_last = u;
		}
		if (!isEnd())
		{
			_units[_index].update(_actors);
		}
		return units;
	}

	public void senarioStep()
	{
		ScriptUnit u = _units[_index];
		// A jumpTo of 0 means go to the next row; any other value is a line number. For example,
		// jumpTo 120 goes to the unit whose _lineNumber is 120, and playback ends if no unit has
		// it.
		goTo((0 != u.jumpTo) ? find(u.jumpTo) : _index + 1);
	}

	/// <summary>
	/// 選択肢ボタンから：好感度を足して指定の行へ。
	/// </summary>
	private void jump(int line, int score)
	{
		// The score is added to the actor's stored KOUKANDO before the jump, so a negative score
		// lowers it.
		_Global.Instance.SET_KOUKANDO(_step.actorName, KOUKANDO() + score);
		goTo(find(line));
	}

	public void selectItem(int line, int n)
	{
		// The key is "file:line:choice", so the same choice in a different scenario file is
		// tracked separately.
		_selected.Add(Utility.LIST_ITEM(_row, 3) + ":" + line + ":" + n);
	}

	public bool isSelectedItem(int line, int n)
	{
		return _selected.Contains(Utility.LIST_ITEM(_row, 3) + ":" + line + ":" + n);
	}

	public bool isEnd()
	{
		return _index < 0 || _units.Count <= _index;
	}

	/// <summary>
	/// 次に遊ぶ位置を保存する：次の話、finalScene の後は次の章の0話。
	/// エンディングの後はそのエンディングのまま（進み具合はエンドロールが消す）。
	/// </summary>
	public void senarioEnd()
	{
		_Global g = _Global.Instance;
		string flg = getSenarioFlg();
		bool final = -1 != flg.IndexOf("finalScene");
		bool ending = -1 != flg.IndexOf("happyEnd") || -1 != flg.IndexOf("normalEnd");
		// Flags are matched as substrings. Starting from chapter 2, script 5: "finalScene" saves
		// 3/0, "finalScene happyEnd" saves 2/0, and no flag saves 2/6.
		g.SET_CAPTER(_step.actorName, final && !ending ? _step.capterNumber + 1 : _step.capterNumber);
		g.SET_SCRIPT_NUMBER(_step.actorName, final ? 0 : _step.scriptNumber + 1);
		// Written to disk at once, so the next position survives if the app is closed.
		g.SAVE(true);
	}
}
