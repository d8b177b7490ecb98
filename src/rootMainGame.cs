/*
 * Runs the main story screen. Each frame, Update takes the units the scenario player is running,
 * plays their screen effects, logs their text to the backlog and types out their body text. It
 * then decides whether to advance the scenario. A step can come from wantStep, auto play or fast
 * forward, and is held back while a fade runs or the selection canvas is visible. A request made
 * while text is typing only finishes the line. When the scenario player reports its end,
 * gotoNextScene picks the next scene from the scenario flags and the chapter position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class rootMainGame : MonoBehaviour
{
	public GameObject _CanvasFade = null;
	public GameObject _CanvasSelect = null;
	public GameObject _CanvasMenu = null;
	public GameObject _CanvasRireki = null;
	public GameObject _bodyText = null;
	public GameObject _endPopup = null;
	public Text _endPopupText = null;
	public rirekiLayout _rirekiLayout = null;
	public Text _RirekiText = null;
	public GameObject _testTextBox = null;
	public GameObject _nextIcon = null;
	public GameObject _canvasEffect = null;
	//
	public loveEffectScript _loveEffect = null;
	//
	private bool _wantStep = false;
	/// <summary>
	/// Set once by gotoNextScene; it blocks repeated scene changes and stops all further Update
	/// work.
	/// </summary>
	private bool _gotoNextScene = false;
	/// <summary>
	/// True while a batch of units has arrived without body text; Update then forces a step so the
	/// scenario keeps moving.
	/// </summary>
	private bool _bodyEmpty = false;
	//
	private bool _fade = false;
	//
	private static float FADE_SPEED = 0.02f;
	//
	private int _autoPlay = 0;
	/// <summary>
	/// _autoPlay is 0 for off, 1 for auto and 2 for fast forward. This timer counts up to auto's
	/// 2.0 threshold and resets to 0 on each scenario step.
	/// </summary>
	private float _autoPlayTimer = 0f;
	//
	private bool _runningText = false;
	/// <summary>
	/// Set when a step is requested while text is still typing; TextRunning reads it to print the
	/// whole line at once.
	/// </summary>
	private bool _skipFlg = false;
	//
	public Image _menuButton = null;
	public Sprite _menuSprite = null;
	public Sprite _closeSprite = null;
	//
	public string listScene = "list";
	public string nextScene = "top";
	public string capterEndScene = "ToBeContinued";
	public string gameEndScene = "endRoll";
	//

	//

    // ================================================================

    private void UI(GameObject obj, bool flg)
	{
		obj.GetComponent<Animator>().SetBool("open", flg);
	}

    // ================================================================

    public void gotoNextScene()
	{
		if (this._gotoNextScene)
		{
			return;
		}
		this._gotoNextScene = true;
		//
		CommonSoundPlayer.Instance.stopBGM();
		//
		PotalScript potal = PotalScript.Instance;
		SenarioStepInfo step = _SenarioPlayer.Instance.getSenarioStepInfo();
		string senarioFlg = _SenarioPlayer.Instance.getSenarioFlg();
		//
		bool firstPlay = _Global.Instance._firstPlay;
		// Flags are matched as substrings of the scenario flag string; e.g. "finalScene:happyEnd"
		// sets both finalScene and ending.
		bool finalScene = !(-1 == senarioFlg.IndexOf("finalScene"));
		bool ending = !(senarioFlg.IndexOf("happyEnd") == -1 && -1 == senarioFlg.IndexOf("normalEnd"));
		bool capterEnd = finalScene && step.capterNumber == 1;// 章の終わり
		bool lastScriptCapter = step.capterNumber == 1 && step.scriptNumber == 0;
		//
		if (firstPlay)
		{
			// Branches are tried in order. A first play always goes to the list scene, and a
			// chapter-1 final scene with an ending reaches the end roll before the capterEnd
			// branch is checked.
			potal.setViaLoading(true);
			potal.changeScene(this.listScene);
		}
		else if (finalScene && ending)
		{
			potal.setViaLoading(false);
			potal.changeScene(this.gameEndScene, Color.white, string.Empty, false);
		}
		else if (capterEnd)
		{
			// The final scene of chapter 1 without an ending records the actor's clear step before
			// the chapter-end scene.
			_Global.Instance.SET_CLEAR1_LUCKY_STEP(step.actorName, 1);
			_Global.Instance._clear1ReviewStep = 1;
			potal.setViaLoading(false);
			potal.changeScene(this.capterEndScene);

		}
		else if (finalScene)
		{
			potal.setViaLoading(false);
			potal.changeScene(this.capterEndScene);

		}
		else if (lastScriptCapter)
		{
			// Chapter 1, script 0 marks the first clear before returning to the top scene.
			_Global.Instance._clearFirst = 1;
			potal.setViaLoading(true);
			potal.changeScene(this.nextScene);
		}
		else
		{
			potal.setViaLoading(true);
			potal.changeScene(this.nextScene);
		}
	}

    // ================================================================

    public void gotoTop()
	{
		CommonSoundPlayer.Instance.stopBGM();
		PotalScript potal = PotalScript.Instance;
		potal.setViaLoading(true);
		potal.changeScene(this.nextScene);
	}

    // ================================================================

    public void switchMenu()
	{
		// Opening or closing the menu turns auto play and fast forward off.
		this._autoPlay = 0;
		//
		bool flg = this._CanvasMenu.GetComponent<Animator>().GetBool("open");
		if (flg)
		{
			closeMenu();
		}
		else
		{
			UI(this._CanvasMenu, true);
			this._menuButton.sprite = this._closeSprite;
		}
	}

    // ================================================================

    private void closeMenu()
	{
		UI(this._CanvasMenu, false);
		this._menuButton.sprite = this._menuSprite;
	}

    // ================================================================

    public void openRireki()
	{
		closeMenu();
		this._autoPlay = 0;
		UI(this._CanvasRireki, true);
		//
		this._rirekiLayout.resetScrollPos();
	}

    // ================================================================

    public void closeRireki()
	{
		UI(this._CanvasRireki, false);
	}

    // ================================================================

    public void autoPlay()
	{
		closeMenu();
		// Pressing again while auto is on turns it off; from fast forward it switches modes
		// directly.
		if (this._autoPlay != 1)
		{
			this._autoPlay = 1;
			// Starting the timer far above 2.0 makes the first auto step fire as soon as the
			// current text finishes, without the usual delay.
			this._autoPlayTimer = 2147483648.0f;
		}
		else
		{//OFF
			this._autoPlay = 0;
		}
	}

    // ================================================================

    public void fastForward()
	{
		closeMenu();
		if (this._autoPlay != 2)
		{
			this._autoPlay = 2;
			this._autoPlayTimer = 2147483648.0f;
		}
		else
		{//OFF
			this._autoPlay = 0;
		}
	}

    // ================================================================

    public void wantStep()
	{
		this._wantStep = true;
		this._autoPlay = 0;
		closeMenu();
	}

    // ================================================================

    public void openEndPopup()
	{
		closeMenu();
		this._autoPlay = 0;
		UI(this._endPopup, true);
		//
		string[] endList = Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_story_end, 0);
		// The ideographic comma in the second column becomes a line break in the popup.
		string endText = Utility.LIST_ITEM(endList, 1).Replace("、", "\n");
		Utility.setComponentText(_endPopupText.gameObject, endText);
	}

    // ================================================================

    public void closeEndPopup()
	{
		UI(this._endPopup, false);
	}

    // ================================================================

    private void Start ()
	{
		Text text = this._bodyText.GetComponent<Text>();
		text.fontSize = localizeText.mainGameMessageFontSize;
		//
		if (_Global.Instance._firstPlay)
		{
			// The ButtonMenu4 entry is hidden during a first play.
			Transform commercialVersion = this._CanvasMenu.transform.Find("ButtonMenu4");
			commercialVersion.gameObject.SetActive(false);
		}
		//
		this._canvasEffect.GetComponent<Animator>().SetBool("Start", true);
		//
        MainGameIconScript icon = this._nextIcon.GetComponent<MainGameIconScript>();
        if (null != icon) { icon.click(); }
		//
		this._RirekiText.text = string.Empty;// 開発用テキスト
	}

    // ================================================================

    private void Update()
	{
		if (this._gotoNextScene)
		{
			return;
		}
		// A finished scenario is closed and the scene changed; _gotoNextScene then halts Update.
		if (_SenarioPlayer.Instance.isEnd())
		{
			_SenarioPlayer.Instance.senarioEnd();
			this.gotoNextScene();
            return;
        }
        List<ScriptUnit> units = _SenarioPlayer.Instance.runningScript(ref _CanvasSelect, this._testTextBox);
        if (0 < units.Count)
        {
            // Marked empty in advance; any unit with body text clears it again below.
            this._bodyEmpty = true;// 本文はヌルになるので予約しておく
        }
        foreach (ScriptUnit current in units)
        {
            // _effect holds colon-separated tags. Each fade tag sets _fade, which holds back
            // stepping until its coroutine clears it.
            string[] effects = current._effect.Split(':');
            // effect
            foreach (string effect in effects)
            {
                if (0 < effect.Length)
                {
                    if (effect.Equals("★blackin"))
                    {
                        this._fade = true;
                        StartCoroutine(FadeIn(Color.black));
                    }
                    if (effect.Equals("★blackout"))
                    {
                        this._fade = true;
                        StartCoroutine(FadeOut(Color.black));
                    }
                    if (effect.Equals("★still_start") || effect.Equals("★still_finish"))
                    {
                        this._fade = true;
                        StartCoroutine(FadeOut(Color.white));
                    }
                    if (effect.Equals("★still_start_in") || effect.Equals("★still_finish_in"))
                    {
                        this._fade = true;
                        StartCoroutine(FadeIn(Color.white));
                    }
                    if (effect.Equals("☆love"))
                    {
                        int num = 0;
                        // A non-numeric _other leaves num at 0 for the love effect.
                        int.TryParse(current._other, out num);
                        this._loveEffect.show(num);
                    }
                }
            }
            // Rireki
            if (0 < current.bodyText.Length)
            {
                string rirekiStr = string.Empty;
                if (0 < current.actorName.Length)
                {
                    rirekiStr += "<color=#F6D461FF>" + current.actorName + "</color>\n";
                }
                if (0 < current.bodyText.Length)
                {
                    // Line breaks are removed and the text passes through KINSOKU.chk against the
                    // backlog Text before being colored white.
                    rirekiStr += "<color=#FFFFFFFF>" + KINSOKU.chk(current.bodyText.Replace("\n", string.Empty), this._RirekiText.gameObject) + "</color>\n\n";
                }
                this._rirekiLayout.updateLog(rirekiStr);
                this._runningText = true;
                StartCoroutine(TextRunning(current));
                this._bodyEmpty = false;
            }
            if (0 != this._autoPlay)
            {
                // A unit with a still or a selection turns auto play and fast forward off.
                if (current.haveStill() | current.haveSelection())
                {
                    this._autoPlay = 0;
                }
            }
        }
        // Stepping is considered only while no fade runs and the selection canvas is hidden.
        bool step = true;
        step &= !this._fade;
        step &= !this._CanvasSelect.activeSelf;
        if (step)
        {
            if (!this._runningText)
            {
                if (this._autoPlay == 1)// auto
                {
                    // Time is doubled, so auto reaches 2.0 about one second after the text
                    // finishes typing.
                    this._autoPlayTimer += Time.deltaTime * 2;
                    if (2f <= this._autoPlayTimer)
                    {
                        this._wantStep = true;
                    }
                }
                if (this._autoPlay == 2)
                {
                    this._wantStep = true;
                }
            }
            // Forces a step when a batch held no body text, even while auto is off.
            if (this._bodyEmpty)
            {// 本文の再生が終わる前にstepしてしまった場合の保険
                this._wantStep = true;
            }
            if (this._wantStep)
            {
                this._wantStep = false;
                // A request during typing only sets the skip flag. The scenario advances on a
                // later request, after the line is complete.
                if (this._runningText)
                {
                    this._skipFlg = true;
                }
                else
                {
                    this._autoPlayTimer = 0;
                    _SenarioPlayer.Instance.senarioStep();
                }
                MainGameIconScript icon = this._nextIcon.GetComponent<MainGameIconScript>();
                if (null != icon) { icon.click(); }
            }
        }
    }

    // ================================================================

    private IEnumerator TextRunning(ScriptUnit current)
	{
		if (!this._runningText)
		{
			yield break;// 起こら無いはず
		}
		// Visible characters equal elapsed milliseconds times mainGameMessageSpeed, times 10 in
		// fast forward; e.g. a speed of 0.05 shows 10 characters after 200 ms.
		double startCheckTimer = Utility.currentTimeMilliseconds();
		//
		float textSpeed = localizeText.mainGameMessageSpeed;
		if (this._autoPlay == 2)
		{
			textSpeed *= 10;
		}
		double characterCount;
		//
		while (true)
		{
			double now = Utility.currentTimeMilliseconds();
			double step = now - startCheckTimer;
			characterCount = step * textSpeed;
            // A negative count, as from a clock that moved backwards, shows the whole line.
            if (characterCount < 0)
            {
                characterCount = current.bodyText.Length;
            }
			// On completion or skip, the full text is shown, the skip flag is consumed and the
			// next icon appears. _runningText is cleared after the loop, so Update can step again.
			if (current.bodyText.Length <= characterCount || this._skipFlg)
			{
				this._skipFlg = false;
				Utility.setComponentText(_bodyText, current.bodyText);
                //
                MainGameIconScript icon = this._nextIcon.GetComponent<MainGameIconScript>();
                if (null != icon) { icon.show(); }
				break;
			}
			string rangeText = current.bodyText.Substring(0, (int)characterCount);
			Utility.setComponentText(_bodyText, rangeText);
			//
			yield return new WaitForEndOfFrame();
		}
		//
		this._runningText = false;
		//
		yield break;
	}

    // ================================================================

    private IEnumerator FadeIn(Color color)
	{
		Image image = Utility.getChildComponent<Image>(this._CanvasFade, "fadePanel");
		//
		color.a = 1.0f;
		image.color = color;
		this._CanvasFade.SetActive(true);
		while (true)
		{
			// Scales to a 60 fps frame, so alpha changes by FADE_SPEED per 1/60 s; going from 1.0
			// to 0 takes 50 such frames, about 0.83 s.
			float delta = Time.deltaTime / 0.01666667f;
			color.a -= FADE_SPEED * delta;
			if (color.a <= 0.0f)
			{
				color.a = 0.0f;
				image.color = color;
				this._CanvasFade.SetActive(false);
				break;
			}
			image.color = color;
			yield return new WaitForEndOfFrame();
		}
		//
		this._fade = false;
		//
		yield break;
	}

    // ================================================================

    private IEnumerator FadeOut(Color color)
	{
		Image image = Utility.getChildComponent<Image>(this._CanvasFade, "fadePanel");
		//
		color.a = 0.0f;
		image.color = color;
		this._CanvasFade.SetActive(true);
		while (true)
		{
			float delta = Time.deltaTime / 0.01666667f;
			color.a += FADE_SPEED * delta;
			if (1.0f <= color.a)
			{
				color.a = 1.0f;
				image.color = color;
				// Unlike FadeIn, the fade canvas stays active and fully opaque at the end.
				break;
			}
			image.color = color;
			yield return new WaitForEndOfFrame();
		}
		//
		this._fade = false;
		//
		yield break;
	}
}
