/*
 * Drives the story flow through the real scenes: the loading screen, the chapter intro in "story",
 * line-by-line play in "MainGame" with choices and the log, the ends of a scenario (ToBeContinued,
 * endRoll, top or list), and the line breaker KINSOKU.chk. Load writes the saved point into
 * _Global after Play.Fresh and opens MainGameStep1. Begin goes on past the loading screen to the
 * first line, and Next and Through tap wantStep or a choice. Progress is read from the "rireki"
 * log texts, counted by their white color tags, and from _Global's saved values.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
	static _Global G => _Global.Instance;
	static SenarioStepInfo Step => _SenarioPlayer.Instance.getSenarioStepInfo();
	static string Body => Play.Get<Text>("bodyText").text;
	/// <summary>
	/// Joins the text of every "rireki" object, so it holds all lines shown so far, whichever log
	/// entry they sit in.
	/// </summary>
	static string Log => string.Concat(EngineHost.Objects.Where(go => go.name == "rireki").Select(go => go.GetComponent<Text>().text));
	/// <summary>
	/// Split gives one more piece than there are white color tags, so Lines is 1 before any entry,
	/// and 1 &lt; Lines means at least one line was logged.
	/// </summary>
	static int Lines => Log.Split("<color=#FFFFFFFF>").Length;
	static bool Choosing => Play.Get<Transform>("CanvasSelect").gameObject.activeSelf;
	/// <summary>
	/// Null when the Image has no sprite.
	/// </summary>
	static string Sprite(string name) => Play.Get<Image>(name).sprite?.name;

	/// <summary>
	/// Counts frames rather than wall time: 10 s means at most 600 frames of Play.Wait(0), stopping
	/// early once done holds.
	/// </summary>
	static void Until(Func<bool> done, float seconds = 10)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++)
		{
			Play.Wait(0);
		}
	}

	/// <summary>
	/// The actor's saved point, then the top's way in (MainGameStep1) up to the loading screen.
	/// </summary>
	static void Load(string actor, int chapter, int script, int score, string param = "")
	{
		Play.Fresh();
		// These are set after Fresh, which wipes the save; the heroine's family and given names
		// appear in the prologue's first line and on the name plate.
		G._firstPlay = false;
		G._heroineFamilyName = "佐藤";
		G._heroineName = "花子";
		G.CURRENT_ACTOR_NAME = actor;
		G.SET_CAPTER(actor, chapter);
		G.SET_SCRIPT_NUMBER(actor, script);
		G.SET_KOUKANDO(actor, score);
		// Play.Open waits one second, so the scene is already "loading" when Load returns.
		Play.Open("MainGameStep1", param);
	}

	/// <summary>
	/// Loads as the top does, taps on after the loading screen and waits for the story's first line.
	/// </summary>
	static void Begin(string actor, int chapter, int script = 0, int score = 0, string param = "")
	{
		Load(actor, chapter, script, score, param);
		// The gotoNext button becomes interactable only after five seconds on the loading screen.
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Until(() => Play.Scene == "MainGame" && 1 < Lines);
	}

	/// <summary>
	/// Taps until the next line shows (the first tap may only complete the running text).
	/// </summary>
	static void Next()
	{
		// Stops after 60 taps, when Lines changes, or when the scene leaves MainGame, so a tap
		// that only completes the typing is followed by another.
		int n = Lines;
		for (int i = 0; i < 60 && n == Lines && Play.Scene == "MainGame"; i++)
		{
			Play.Do("tap wantStep");
			Play.Wait(0);
		}
	}

	/// <summary>
	/// Plays to the scenario's end, taking the first choice, and waits for the next scene.
	/// </summary>
	static void Through()
	{
		// At most 40 taps, 0.2 s apart; whenever the select canvas is open it takes selectButton1.
		for (int i = 0; i < 40 && Play.Scene == "MainGame"; i++)
		{
			Play.Do(Choosing ? "tap selectButton1" : "tap wantStep");
			Play.Wait(0.2f);
		}
	}

	[Fact]
	public void LoadingShowsTheBannerAndGaugeLoadsTheScenarioAndWaitsFiveSecondsForATap()
	{
		Load("minato", 1, 0, 0);
		Assert.Equal("loading", Play.Scene);
		Assert.False(Play.Get<Button>("gotoNext").interactable);
		Assert.Equal("minato", Step.actorName);
		Assert.Equal(1, Step.capterNumber);
		Assert.True(_MyCache.Instance.ContainsKey("bg_school"));
		// The banner panel is sized and the scenario's background is already cached. At 3 s the
		// gauge is between 0.5 and 0.9 and still untappable; at 5 s it reads 1 and the tap prompt
		// shows.
		Assert.True(150 < Play.Get<RectTransform>("panel").sizeDelta.x);
		Play.Wait(3);
		Assert.False(Play.Get<Button>("gotoNext").interactable);
		Assert.InRange(Play.Get<Slider>("LoadingGauge").value, 0.5f, 0.9f);
		Play.Wait(2);
		Assert.True(Play.Get<Button>("gotoNext").interactable);
		Assert.True(Play.Get<Animator>("loadingMessage").GetBool("tapToNext"));
		Assert.Equal(1f, Play.Get<Slider>("LoadingGauge").value);
		Play.Do("tap gotoNext");
		Play.Wait(2);
		Assert.Equal("story", Play.Scene);
	}

	/// <summary>
	/// Score picks the ending chapter: at chapter 2 a score of 10 loads chapter 10 and a score of 9
	/// loads chapter 11. A saved chapter 1, script 1 is loaded as it is, and a forceSenario param
	/// overrides the save.
	/// </summary>
	[Theory]
	[InlineData(2, 0, 10, "", "minato,10,0")]
	[InlineData(2, 0, 9, "", "minato,11,0")]
	[InlineData(1, 1, 10, "", "minato,1,1")]
	[InlineData(2, 0, 10, "forceSenario=prologue,0,0", "prologue,0,0")]
	public void LoadingPicksTheSavedOrForcedScenarioAndTheEndingByScore(int chapter, int script, int score, string param, string expected)
	{
		Load("minato", chapter, script, score, param);
		Assert.Equal(expected, Step.actorName + "," + Step.capterNumber + "," + Step.scriptNumber);
	}

	/// <summary>
	/// The reached point keeps the later of the saved and reached points: saved 1,0 over reached
	/// 0,0 gives 1,0, while reached 2,1 over saved 1,0 stays 2,1. Script 0 opens the chapter intro
	/// ("story"); a later script goes straight to MainGame.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "0,0", "1,0", "story")]
	[InlineData(1, 1, "0,0", "1,1", "MainGame")]
	[InlineData(1, 0, "2,1", "2,1", "story")]
	[InlineData(1, 1, "2,0", "2,0", "MainGame")]
	public void BeforePlayRecordsTheReachedPointDeductsTheQueuedGemSavesAndOpensTheStoryOrGame(int chapter, int script,
		string reached, string expected, string scene)
	{
		Load("minato", chapter, script, 0);
		G.SET_REACH_CAPTER("minato", int.Parse(reached.Split(',')[0]));
		G.SET_REACH_SCRIPT_NUMBER("minato", int.Parse(reached.Split(',')[1]));
		G.SET_NORMAL_DIAMOND(3);
		// Set after Load because Play.Restart zeroes every static int. Three gems minus the queued
		// one leaves 2, which is saved to PlayerPrefs and is still 2 two seconds later, so the gem
		// is taken once.
		rootMainGameStep2.USE_NORMAL_DIAMOND = 1;
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Play.Wait(2);
		Assert.Equal(scene, Play.Scene);
		Assert.Equal(expected, G.GET_REACH_CAPTER("minato") + "," + G.GET_REACH_SCRIPT_NUMBER("minato"));
		Assert.Equal(2, G.GET_NORMAL_DIAMOND());
		Assert.Equal(2, PlayerPrefs.GetInt("normalDiamond", -1));
		Play.Wait(2);
		Assert.Equal(2, G.GET_NORMAL_DIAMOND());
	}

	/// <summary>
	/// The intro's title sprite follows the loaded chapter: chapter 2 with score 10 shows
	/// capterList10, and the forced prologue shows capterList0.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "", "bg_minato", "capterList1", "～図書室の君～")]
	[InlineData(2, 10, "", "bg_night", "capterList10", "～約束の夜～")]
	[InlineData(1, 0, "forceSenario=prologue,0,0", "bg_room", "capterList0", "～はじまりの春～")]
	public void TheChapterIntroShowsItsPicturesAndSubtitleAndThenTheStory(int chapter, int score, string param,
		string background, string title, string subtitle)
	{
		Load("minato", chapter, 0, score, param);
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Until(() => Play.Scene == "story");
		Play.Wait(1);
		Assert.Equal(background, Sprite("background"));
		Assert.Equal(title, Sprite("title"));
		Assert.Equal(subtitle, Play.Get<Text>("subTitleText").text);
		// The intro is still up 1.8 s after "story" is reached and has handed over to MainGame by
		// 2.8 s.
		Play.Wait(0.8f);
		Assert.Equal("story", Play.Scene);
		Play.Wait(1);
		Assert.Equal("MainGame", Play.Scene);
	}

	[Fact]
	public void StoryLinesTypeOutWithTheirPicturesMusicAndTheHeroinesName()
	{
		Begin("minato", 1, 0, 0, "forceSenario=prologue,0,0");
		Assert.True(Play.Get<Transform>("CanvasFade").gameObject.activeSelf);
		// The BGM is the second AudioSource on CommonSoundPlayer.
		var bgm = GameObject.Find("CommonSoundPlayer").GetComponents<AudioSource>()[1];
		Assert.Equal("bgm_main", bgm.clip.name);
		Assert.True(bgm.isPlaying);
		Next();
		Assert.False(Play.Get<Transform>("CanvasFade").gameObject.activeSelf);
		const string line = "はじめまして！案内役の琴音です。佐藤花子さん、ですよね？";
		// While the text is typing, Body is a prefix of the line; one wantStep tap completes it at
		// once.
		Assert.NotEqual(line, Body);
		Assert.StartsWith(Body, line);
		Play.Do("tap wantStep");
		Assert.Equal(line, Body);
		Assert.Equal("琴音", Play.Get<Text>("Name").text);
		Assert.Equal("bg_room", Sprite("Background"));
		Assert.Equal("plate_kotone", Sprite("FacePlate"));
		Assert.Equal("kotone_face", Sprite("Actor1Face"));
		Assert.Equal("kotone_body", Sprite("Actor1Body"));
		Play.Do("tap wantStep");
		Play.Wait(0);
		// The next line's speaker is the heroine, shown by the given name set in Load.
		Assert.Equal("花子", Play.Get<Text>("Name").text);
	}

	[Fact]
	public void AChoiceAddsItsScoreJumpsAndIsColouredWhenSeenAgain()
	{
		Begin("minato", 1, 0, 3);
		Next();
		Assert.True(Choosing);
		Assert.Equal("屋上に行ってみたい", Play.Get<Text>("selectText2").text);
		Assert.Equal(Color.white, Play.Get<Image>("selectPanel1").color);
		Play.Do("tap selectButton1");
		Assert.False(Choosing);
		// Score 3 becomes 13, so choice 1 adds 10; its reply line is logged at once, and the love
		// effect sits at x 300 after a frame.
		Assert.Equal(13, G.GET_KOUKANDO("minato"));
		Assert.Contains("図書室か。", Log);
		Play.Wait(0);
		Assert.Equal(300f, Play.Get<loveEffectScript>("loveEffect").transform.localPosition.x);
		// Replaying the same point colours the option chosen before with (1, 1, 112/255) and
		// leaves the other option white.
		Play.Open("MainGameStep1");
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Until(() => Play.Scene == "MainGame" && 1 < Lines);
		Next();
		Assert.Equal(new Color(1f, 1f, 112f / 255), Play.Get<Image>("selectPanel1").color);
		Assert.Equal(Color.white, Play.Get<Image>("selectPanel2").color);
	}

	[Fact]
	public void TheLogKeepsEveryLineShownAndTheEndPopupShowsTheStoryEndText()
	{
		Begin("minato", 1, 0);
		Next();
		Play.Do("tap selectButton3");
		Next();
		Play.Do("tap openRireki");
		Assert.True(Play.Open_("CanvasRireki"));
		foreach (var text in new[] { "校舎の案内なら俺がするよ。", "どこから見たい？", "…そっか。じゃあ、また。", "花子は湊の背中を見送った。" })
		{
			Assert.Contains(text, Log);
		}
		Assert.DoesNotContain("図書室か。", Log);
		// Split gives one more piece than there are matches, so 4 means the speaker's coloured
		// name tag appears three times in the log.
		Assert.Equal(4, Log.Split("<color=#F6D461FF>湊</color>").Length);
		Play.Do("tap openEndPopup");
		Assert.True(Play.Open_("endPopup"));
		Assert.Equal("今回のお話はここまで\n続きをお楽しみに！", Play.Get<Text>("endPopupText").text);
	}

	/// <summary>
	/// Autoplay in chapter 1 halts at a choice, which the test takes in order to reach the stop
	/// line; fast forward in chapter 2 halts at its stop line. Afterwards, two seconds of wall
	/// clock must add no line and leave the scene in MainGame.
	/// </summary>
	[Theory]
	[InlineData("autoPlay", 1, "図書室か。")]
	[InlineData("fastForward", 2, "これからも隣にいてほしい。")]
	public void AutoPlayAndFastForwardStopAtAChoiceOrAStill(string mode, int chapter, string stop)
	{
		Begin("minato", chapter, 0, 10);
		Play.Do("tap " + mode);
		Play.Until(() => Choosing || Log.Contains(stop), 5000);
		if (Choosing)
		{
			Play.Do("tap selectButton1");
		}
		Assert.Contains(stop, Log);
		int n = Lines;
		Play.Until(() => false, 2000);
		Assert.Equal(n, Lines);
		Assert.Equal("MainGame", Play.Scene);
	}

	/// <summary>
	/// Chapter 0 is begun as chapter 1, but the forced prologue param picks the prologue;
	/// _firstPlay is set after Begin because Load clears it. Rows: the prologue on a first play
	/// ends at the list with no flags; chapter 1 script 0 sets _clearFirst and saves 1,1 before
	/// top; script 1 sets the review and lucky steps, saves 2,0 and shows ToBeContinued; chapter 2
	/// at score 10 saves 10,0 and goes to endRoll.
	/// </summary>
	[Theory]
	[InlineData(true, 0, 0, "forceSenario=prologue,0,0", "list", "", "0,0,0")]
	[InlineData(false, 1, 0, "", "top", "1,1", "1,0,0")]
	[InlineData(false, 1, 1, "", "ToBeContinued", "2,0", "0,1,1")]
	[InlineData(false, 2, 0, "", "endRoll", "10,0", "0,0,0")]
	public void AScenarioEndSavesTheNextPointAndGoesOnByItsFlags(bool first, int chapter, int script, string param,
		string scene, string next, string flags)
	{
		Begin("minato", Math.Max(1, chapter), script, 10, param);
		G._firstPlay = first;
		Through();
		Assert.Equal(flags, G._clearFirst + "," + G._clear1ReviewStep + "," + G.GET_CLEAR1_LUCKY_STEP("minato"));
		if (0 < next.Length)
		{
			Assert.Equal(next, G.GET_CAPTER("minato") + "," + G.GET_SCRIPT_NUMBER("minato"));
			// The saved chapter is also written into the "actorValue" preference as a
			// "CAPTER/<actor>\t<chapter>\n" entry.
			Assert.Contains("CAPTER/minato\t" + next.Split(',')[0] + "\n", PlayerPrefs.GetString("actorValue"));
		}
		// An end that routes through loading needs the five-second wait and a tap before the final
		// scene.
		if (Play.Scene == "loading")
		{
			Play.Wait(5);
			Play.Do("tap gotoNext");
			Play.Wait(1);
		}
		Assert.Equal(scene, Play.Scene);
	}

	[Fact]
	public void ToBeContinuedShowsTheEndPictureAndGoesToTheTopThroughLoading()
	{
		Begin("minato", 1, 1);
		Through();
		Assert.Equal("ToBeContinued", Play.Scene);
		Play.Wait(0.5f);
		Assert.Equal("bg_school", Sprite("background"));
		Play.Wait(2);
		Assert.Equal("loading", Play.Scene);
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Play.Wait(1);
		Assert.Equal("top", Play.Scene);
	}

	/// <summary>
	/// Score 10 unlocks the happy still and shows it on the happy last panel. Score 9 unlocks the
	/// normal still and shows the normal last panel with no sprite, and the unit shows both the
	/// earlier happy still and the new one.
	/// </summary>
	[Theory]
	[InlineData(10, "lastPanelHappy(Clone)", "still_minato_happy", "")]
	[InlineData(9, "lastPanelNormal(Clone)", "still_minato_normal", "still_minato_happy")]
	public void TheEndRollShowsTheUnlockedStillsAndTheLastPanelByScoreAndATapResetsTheRoute(int score, string panel, string still, string earlier)
	{
		Begin("minato", 2, 0, score);
		if (0 < earlier.Length)
		{
			G.SET_STILL(earlier);
		}
		Through();
		Assert.Equal("endRoll", Play.Scene);
		Assert.True(G.GET_STILL_CONTAIN(still));
		Play.Wait(1);
		var content = Play.Get<Transform>("scrollContent");
		Assert.Equal(new[] { "blackPanel(Clone)", "unit(Clone)", panel },
			Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name));
		var unit = content.GetChild(1);
		var shown = new[] { "Image1", "Image2", "Image3" }.Select(n => unit.Find(n)).Where(t => t.gameObject.activeSelf);
		Assert.Equal(new[] { earlier, still }.Where(n => 0 < n.Length).Order(), shown.Select(t => t.GetComponent<Image>().sprite?.name).Order());
		Assert.Equal(score < 10 ? null : still, content.GetChild(2).GetComponent<Image>().sprite?.name);
		Assert.InRange(Play.Get<ScrollRect>("scrollView").normalizedPosition.y, 0f, 0.9f);
		Play.Do("click");
		Assert.Equal(1, G._clearAllReviewStep);
		// The click records _clearAllReviewStep and resets the route: chapter 0, score 0, no
		// current actor and reached chapter 0.
		Assert.Equal("0,0,,0", G.GET_CAPTER("minato") + "," + G.GET_KOUKANDO("minato") + "," + G.CURRENT_ACTOR_NAME + "," + G.GET_REACH_CAPTER("minato"));
		Play.Wait(1);
		Assert.Equal("top", Play.Scene);
	}

	[Fact]
	public void AGameClosedDuringTheEndRollResumesAtThatEndingForFree()
	{
		Begin("minato", 2, 0, 0);
		Through();
		Assert.Equal("endRoll", Play.Scene);
		// Restart keeps the save directory, so the game comes back on the state saved while the
		// end roll was showing.
		Play.Restart();
		Play.Open("top", "checkStart");
		Assert.True(Play.Open_("PopupUIType4"));
		Play.Do("tap gotoGame");
		Play.Wait(6);
		Play.Do("tap gotoNext");
		Until(() => Play.Scene == "MainGame" && 1 < Lines);
		// Score 0 resumes at ending chapter 11, matching the score rule in
		// LoadingPicksTheSavedOrForcedScenarioAndTheEndingByScore.
		Assert.Equal(("minato", 11), (Step.actorName, Step.capterNumber));
		Assert.DoesNotContain(EngineHost.Log, line => line.StartsWith("Exception"));
	}

	/// <summary>
	/// With 32-point text in a 160-wide box, five characters fit on a line. Ten characters split 5
	/// and 5. A closing "。" stays at the end of the first line, making it six. An opening "「" moves
	/// to the next line, leaving four. An existing newline restarts the count, giving 2, then 5,
	/// then 1.
	/// </summary>
	[Theory]
	[InlineData("あいうえおかきくけこ", "あいうえお\nかきくけこ")]
	[InlineData("あいうえお。かきく", "あいうえお。\nかきく")]
	[InlineData("あいうえ「おかき", "あいうえ\n「おかき")]
	[InlineData("あい\nうえおかきく", "あい\nうえおかき\nく")]
	public void LinesBreakByTheBoxWidthKeepingClosingMarksOffTheLineHeadAndOpeningMarksOffItsEnd(string text, string expected)
	{
		Play.Fresh();
		var box = Scenes.New("box", null, typeof(Text));
		box.GetComponent<Text>().fontSize = 32;
		((RectTransform)box.transform).sizeDelta = new Vector2(160, 100);
		Assert.Equal(expected, KINSOKU.chk(text, box));
	}
}
