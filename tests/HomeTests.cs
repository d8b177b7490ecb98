/*
 * Checks the home screens against the shared _Global state: the actor list and actor pages, the
 * top screen's lines, popups, interstitial pacing, gems, videos, the lucky gift, settings, mail,
 * the album and sound. Helpers write progress and gem state into _Global before a scene opens, and
 * scenes then show or change that state. Gems also sets the refill timer to now, so visiting top
 * that day does not refill. Visit forces a reload of top with a param and samples the ad manager
 * for 60 steps, and PastLoading gets through the loading tap and the intro so checks can run in
 * MainGame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SWorker;
using Xunit;

public class HomeTests
{
	static _Global G => _Global.Instance;

	static void Progress(string actor, int chapter, int script, int reachChapter, int reachScript)
	{
		// The current actor and the page's actor are both set to actor, and then the chapter,
		// script and reached chapter and script are written for that actor.
		G.CURRENT_ACTOR_NAME = G._tempActorName = actor;
		G.SET_CAPTER(actor, chapter);
		G.SET_SCRIPT_NUMBER(actor, script);
		G.SET_REACH_CAPTER(actor, reachChapter);
		G.SET_REACH_SCRIPT_NUMBER(actor, reachScript);
	}

	// Gems of today (no refill on the next visit to the top).
	static void Gems(int normal, int purchase, int videos = 0)
	{
		G.SET_NORMAL_DIAMOND(normal);
		G.SET_PURCHASE_DIAMOND(purchase);
		G._normalDiamodTimer = Utility.currentTimeSeconds();
		// videos is today's count of watched videos, which limits the video offer and the lucky
		// gift.
		G._moviePlayCountInDay = videos;
	}

	/// <summary>
	/// activeInHierarchy is used so that an element inside a hidden parent counts as hidden.
	/// </summary>
	static bool Shown(string name) => Play.Get<Transform>(name).gameObject.activeInHierarchy;

	/// <summary>
	/// This returns null when the Image has no sprite.
	/// </summary>
	static string Sprite(string name) => Play.Get<Image>(name).sprite?.name;

	/// <summary>
	/// Tests use source 0 for effects and source 1 for music.
	/// </summary>
	static AudioSource[] Sources() => GameObject.Find("CommonSoundPlayer").GetComponents<AudioSource>();

	// Opens the top with param and tells whether an interstitial opened on the way.
	static bool Visit(string param)
	{
		// force is true so top reloads even when it is already the current scene.
		PotalScript.Instance.changeScene("top", Color.black, param, true);
		bool ad = false;
		for (int i = 0; i < 60; i++)
		{
			Play.Wait(0);
			// The OR keeps true if any of the 60 samples showed an interstitial, even one that has
			// closed by the end.
			ad |= _AdSelectManager.Instance.ToString().Contains("interstitial");
		}
		return ad;
	}

	// Through loading (tap to go on) and the chapter intro.
	static void PastLoading()
	{
		Play.Wait(6);
		Play.Do("tap gotoNext");
		Play.Wait(5);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheListOffersTheThreeActorsAndOpensThePageOfTheOneTapped(bool firstPlay)
	{
		Play.Fresh();
		G._firstPlay = firstPlay;
		Play.Open("list");
		for (int i = 1; i <= 3; i++)
		{
			// The three buttons must carry column 0 of rows 1 to 3 of the top-level sheet.
			Assert.Equal(Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_TOPLEVEL, i)[0], Play.Get<listActorButton>("Range" + i)._actorName);
		}
		// On first play the button to the top is hidden.
		Assert.Equal(!firstPlay, Shown("gotoTopScene"));
		Play.Do("tap Range2");
		Play.Wait(1);
		Assert.Equal("chara", Play.Scene);
		Assert.Equal("rei", G._tempActorName);
	}

	[Fact]
	public void ANewActorsPageConfirmsTheStartAndReachesThePlayPopupOnTheTop()
	{
		Play.Fresh();
		// minato is current at chapter 2 while the page shows rei, so Button3 offers to start a
		// new route.
		Progress("minato", 2, 0, 2, 0);
		G._tempActorName = "rei";
		Play.Open("chara");
		Assert.Equal("bg_rei", Sprite("background"));
		Assert.Equal("koisuru", Sprite("Button3"));
		Play.Do("tap Button3");
		Assert.True(Play.Open_("canvasConforomHAJIMEKARA"));
		Assert.Equal("一条 玲との恋を始めますか？", Play.Get<Text>("canvasConforomHAJIMEKARA_Text").text);
		Play.Do("tap gotoKOISURU");
		Play.Wait(1);
		Assert.Equal("top", Play.Scene);
		Assert.Equal("rei", G.CURRENT_ACTOR_NAME);
		Assert.Equal(1, G.GET_CAPTER("rei"));
		// Starting rei puts rei at chapter 1 and leaves minato's progress at chapter 2.
		Assert.Equal(2, G.GET_CAPTER("minato"));
		Assert.True(Play.Open_("PopupUIType1"));
		Assert.Equal("第1章 第1話", Play.Get<Text>("Text1").text);
	}

	[Fact]
	public void TheCurrentActorsPageConfirmsARestartThatWipesTheRoute()
	{
		Play.Fresh();
		Progress("minato", 2, 0, 2, 0);
		// The affection-like SET_KOUKANDO value is set so the test can check that the restart
		// clears it too.
		G.SET_KOUKANDO("minato", 7);
		Play.Open("chara");
		Assert.Equal("yarinaosu", Sprite("Button3"));
		Play.Do("tap Button3");
		Assert.True(Play.Open_("canvasConforomYARINAOSU"));
		Assert.False(Play.Open_("canvasConforomHAJIMEKARA"));
		Play.Do("tap gotoYARINAOSU");
		Play.Wait(1);
		Assert.Equal("top", Play.Scene);
		// Chapter goes back to 1 and script, reached chapter, reached script and SET_KOUKANDO all
		// go to 0.
		Assert.Equal(new[] { 1, 0, 0, 0, 0 }, new[] { G.GET_CAPTER("minato"), G.GET_SCRIPT_NUMBER("minato"),
			G.GET_REACH_CAPTER("minato"), G.GET_REACH_SCRIPT_NUMBER("minato"), G.GET_KOUKANDO("minato") });
		Assert.True(Play.Open_("PopupUIType1"));
	}

	[Theory]
	[InlineData(0, 1)]
	[InlineData(2, 2)]
	public void StartingAnActorResumesItsRouteOrBeginsAtChapterOne(int saved, int expected)
	{
		Play.Fresh();
		Progress("sora", saved, 0, saved, 0);
		// Current is set to rei after Progress set sora, so the sora page is not the current
		// actor's page and offers gotoKOISURU. Example: saved 0 starts at chapter 1, and saved 2
		// resumes at 2.
		G.CURRENT_ACTOR_NAME = "rei";
		Play.Open("chara");
		Play.Do("tap Button3", "tap gotoKOISURU");
		Play.Wait(1);
		Assert.Equal(expected, G.GET_CAPTER("sora"));
		Assert.Equal(expected, _SenarioPlayer.Instance.getSenarioStepInfo().capterNumber);
	}

	[Fact]
	public void ThePrologueButtonPlaysThePrologue()
	{
		Play.Fresh();
		G._tempActorName = "rei";
		Play.Open("chara");
		Play.Do("tap gotoPorolgue");
		Play.Wait(1);
		Assert.Equal("loading", Play.Scene);
		Assert.Equal("prologue", _SenarioPlayer.Instance.getSenarioStepInfo().actorName);
	}

	[Theory]
	[InlineData("", "kotone")]
	[InlineData("sora", "sora")]
	public void TheTopShowsALineOfTheCurrentActorOrOfTheGuide(string actor, string key)
	{
		Play.Fresh();
		G.CURRENT_ACTOR_NAME = actor;
		Play.Open("top");
		string line = Play.Get<Text>("mesBoxText").text;
		// The shown line must be the third field of a top-sheet row that starts with "-" and the
		// actor's key. With no actor the key is the guide, kotone.
		Assert.Contains(Utility.LOAD(__localizeCommon.FILENAME_xlsx_top).Split('\n'), r => r.StartsWith("-," + key + "," + line + ","));
		Assert.StartsWith(key + "_", Sprite("actorBody"));
		Assert.Equal(key + "_face", Sprite("facePanel1"));
		Assert.Equal("prologue", Sprite("openPopupUI"));
		// Opening top clears the first-play flag.
		Assert.False(G._firstPlay);
	}

	[Fact]
	public void EverySecondVisitToTheTopWithoutNoAdOrPopupShowsAnInterstitial()
	{
		Play.Fresh();
		// The visits read false, true, false (NO_AD) and false. With _clearFirst set, the fifth
		// shows PopupHowToPlay and no ad, and the sixth shows an ad again.
		bool[] ads = { Visit(""), Visit(""), Visit("NO_AD"), Visit("") };
		G._clearFirst = 1;
		Assert.Equal(new[] { false, true, false, false, false }, ads.Append(Visit("")).ToArray());
		Assert.True(Play.Open_("PopupHowToPlay"));
		Assert.True(Visit(""));
	}

	[Theory]
	[InlineData(1, 1, 1, "PopupReviewAll")]
	[InlineData(0, 1, 1, "PopupReviewOne")]
	[InlineData(0, 0, 1, "PopupHowToPlay")]
	public void TheTopOpensOnlyTheFirstPendingPopupAndOnlyOnce(int all, int one, int howTo, string popup)
	{
		Play.Fresh();
		G._clearAllReviewStep = all;
		G._clear1ReviewStep = one;
		G._clearFirst = howTo;
		Play.Open("top");
		string[] popups = { "PopupReviewAll", "PopupReviewOne", "PopupHowToPlay" };
		// The popups are checked in priority order: review-all, then review-one, then how-to-play.
		// Only the first pending one opens, and the second visit opens none.
		Assert.Equal(new[] { popup }, popups.Where(p => Shown(p) && Play.Open_(p)));
		Play.Open("top");
		Assert.False(Shown(popup) && Play.Open_(popup));
	}

	[Fact]
	public void TheReviewPopupLinksToTheStore()
	{
		Play.Fresh();
		Play.Open("top");
		Play.Do("tap reviewOpenURL");
		Assert.Equal(__localizeCommonAd.storeURL, EngineHost.OpenedURLs.Last());
		Play.Do("tap gotoShop");
		Play.Wait(1);
		Assert.Equal("shop", Play.Scene);
	}

	[Theory]
	[InlineData("reviewShare(twitter)", SocialWorkerResult.Success, null, 2)]
	[InlineData("luckyShare(twitter)", SocialWorkerResult.Success, null, 3)]
	[InlineData("luckyShare(twitter)", SocialWorkerResult.Cancel, localizeText.SNS_CANCEL, 2)]
	[InlineData("reviewShare(twitter)", SocialWorkerResult.Error, "twitterでシェアできませんでした。", 2)]
	public void AShareGivesItsResultTwoSecondsLater(string button, SocialWorkerResult answer, string message, int gems)
	{
		Play.Fresh();
		// The player starts with 2 normal gems. Only a successful lucky share adds one, making 3
		// and opening the recover-success popup, while a review share leaves 2.
		Gems(2, 0);
		SocialWorker.Answer = answer;
		Play.Open("top");
		Play.Do("tap " + button);
		// The black panel covers the screen during the share and is gone by 2.5 s.
		Assert.True(Shown("blackPanel"));
		Play.Wait(2.5f);
		Assert.False(Shown("blackPanel"));
		Assert.Equal(null != message, Play.Open_("popupMessage"));
		Assert.Equal(message ?? string.Empty, Play.Get<Text>("popupMessageText").text ?? string.Empty);
		Assert.Equal(gems, G.GET_NORMAL_DIAMOND());
		Assert.Equal(3 == gems, Play.Open_("PopupDiamondRecoverSuccess"));
	}

	[Theory]
	[InlineData(1, 0, 1, 0, 2, 2, "PopupUIType4", 2, 2)]
	[InlineData(1, 1, 2, 0, 2, 2, "PopupUIType4", 2, 2)]
	[InlineData(1, 1, 1, 0, 2, 2, "PopupUIType1", 1, 2)]
	[InlineData(1, 1, 1, 0, 0, 2, "PopupUIType2", 0, 1)]
	[InlineData(1, 1, 1, 0, 0, 0, "PopupUIType3", 0, 0)]
	public void ThePlayPopupFollowsTheProgressAndTheGameTakesItsGem(int chapter, int script, int reachChapter, int reachScript,
		int normal, int purchase, string popup, int normalAfter, int purchaseAfter)
	{
		Play.Fresh();
		// Tracing the rows: a route at script 0, or one reached beyond the current chapter, plays
		// free through PopupUIType4. Otherwise a normal gem is taken first (2→1, Type1), then a
		// purchased one (2→1, Type2). With neither, Type3 shows and the game stays on top.
		Progress("minato", chapter, script, reachChapter, reachScript);
		Gems(normal, purchase);
		Play.Open("top", "checkStart");
		Assert.True(Play.Open_(popup));
		Play.Do("tap gotoGame");
		Play.Wait(1);
		if ("PopupUIType3" == popup)
		{
			Assert.Equal("top", Play.Scene);
			return;
		}
		PastLoading();
		Assert.Equal("MainGame", Play.Scene);
		Assert.Equal(normalAfter, G.GET_NORMAL_DIAMOND());
		Assert.Equal(purchaseAfter, G.GET_PURCHASE_DIAMOND());
	}

	[Fact]
	public void WithNoActorThePlayIsFreeAndPlaysThePrologue()
	{
		Play.Fresh();
		Gems(2, 0);
		Play.Open("top", "checkStart");
		// With no actor the play is free: the normal gems stay at 2 and the prologue plays.
		Assert.True(Play.Open_("PopupUIType4"));
		Play.Do("tap gotoGame");
		Play.Wait(1);
		PastLoading();
		Assert.Equal("MainGame", Play.Scene);
		Assert.Equal("prologue", _SenarioPlayer.Instance.getSenarioStepInfo().actorName);
		Play.Until(() => 0 < Play.Get<Text>("bodyText").text.Length);
		Assert.NotEmpty(Play.Get<Text>("bodyText").text);
		Assert.Equal(2, G.GET_NORMAL_DIAMOND());
		// No line in the log may start with "Exception" after the scenario has shown text.
		Assert.DoesNotContain(EngineHost.Log, line => line.StartsWith("Exception"));
	}

	[Theory]
	[InlineData(1, 5)]
	[InlineData(0, 1)]
	public void ANewDayRefillsTheNormalGemsToFive(int daysAgo, int expected)
	{
		Play.Fresh();
		Gems(1, 0, 3);
		G._luckyCount = 2;
		// Moving the timer back one day (DAYSEC) refills normal gems to 5 and clears the daily
		// video and lucky counts. daysAgo 0 keeps 1 gem, 3 videos and 2 lucky.
		G._normalDiamodTimer -= daysAgo * Utility.DAYSEC;
		Play.Open("top");
		Assert.Equal(expected, G.GET_NORMAL_DIAMOND());
		// The five frame icons show onDiamond for exactly as many icons as there are gems.
		Assert.Equal(expected, Enumerable.Range(1, 5).Count(i => "onDiamond" == Sprite("frame1Icon" + i)));
		Assert.Equal(1 == daysAgo ? 0 : 3, G._moviePlayCountInDay);
		Assert.Equal(1 == daysAgo ? 0 : 2, G._luckyCount);
	}

	[Fact]
	public void AWatchedVideoAddsAGemAndStartsTheCoolDown()
	{
		Play.Fresh();
		Gems(2, 0);
		Play.Open("top");
		// With no videos watched the counter shows 3 left, and after one video it shows 2.
		Assert.Equal("movieCount3", Sprite("MovieCountUI"));
		Play.Do("tap frame1Button");
		Assert.True(Play.Open_("PopupDiamondRecover"));
		Play.Do("tap callPlayVideo");
		Play.Wait(1);
		Assert.Equal(3, G.GET_NORMAL_DIAMOND());
		Assert.True(Play.Open_("PopupDiamondRecoverSuccess"));
		Assert.Equal("movieCount2", Sprite("MovieCountUI"));
		Assert.False(Shown("frame1Button"));
		// The cool-down text starts at 0:30:00, and 0:29:5x is accepted in case the clock has
		// moved on a few seconds.
		Assert.Matches("^0:(30:00|29:5[0-9])$", Play.Get<Text>("frame1Text").text);
		Assert.False(Play.Get<Button>("callPlayVideo").interactable);
	}

	[Theory]
	[InlineData(5, 0, true, false)]
	[InlineData(2, 3, false, false)]
	[InlineData(2, 2, true, true)]
	public void TheVideoIsOffWhenFullOrAfterThreeADay(int normal, int videos, bool countShown, bool gray)
	{
		Play.Fresh();
		Gems(normal, 0, videos);
		// Setting the last video time past CURE_SEC ends the cool-down, so only the gem count and
		// the daily count decide the button.
		G._lastMovieTimer = Utility.currentTimeSeconds() - Utility.CURE_SEC - 1;
		Play.Open("top");
		// Full gems (5) or three videos today turn the video off. The 2-gem, 2-video case leaves
		// callPlayVideo interactable, and the counter hides after three videos.
		Assert.Equal(countShown, Shown("MovieCountUI"));
		Assert.Equal(gray ? "normalDiamondButton" : "grayDiamondButton", Sprite("frame1Button"));
		Assert.Equal(gray, Play.Get<Button>("callPlayVideo").interactable);
	}

	[Theory]
	[InlineData(2, 3, 0, 9999, true)]
	[InlineData(3, 3, 0, 9999, false)]
	[InlineData(2, 0, 0, 9999, false)]
	[InlineData(2, 3, 2, 9999, false)]
	[InlineData(2, 3, 0, 0, false)]
	[InlineData(4, 3, 2, 0, true, 1)]
	public void TheLuckyGiftShowsOnlyUnderItsConditions(int normal, int videos, int lucky, int agoMinutes, bool shown, int clear1Step = 0)
	{
		Play.Fresh();
		Progress("rei", 1, 1, 1, 1);
		Gems(normal, 0, videos);
		G._luckyCount = lucky;
		// The base row (2 gems, 3 videos, 0 lucky, long ago) shows the gift. Changing any one of
		// these, as the next four rows do, hides it. A first-chapter clear step of 1 shows it even
		// with 4 gems, 2 lucky and no wait.
		G._lastLuckyTimer = Utility.currentTimeSeconds() - agoMinutes * 60;
		G.SET_CLEAR1_LUCKY_STEP("rei", clear1Step);
		Play.Open("top");
		Assert.Equal(shown, Shown("openShaerUI"));
		if (1 == clear1Step)
		{
			// The gift of the first chapter's clear stays until its share is done.
			Play.Do("tap openShaerUI", "tap luckyShare(twitter)");
			Play.Wait(2.5f);
			Assert.Equal(-1, G.GET_CLEAR1_LUCKY_STEP("rei"));
			Assert.False(Shown("openShaerUI"));
		}
	}

	[Fact]
	public void SettingsShowTheTextsAndSwitchTheSoundAndChangeTheName()
	{
		Play.Fresh();
		Play.Open("setting");
		Assert.True(Shown("page2"));
		Assert.EndsWith("上がります, きっと。", Play.Get<Text>("textFAQ").text);
		Play.Do("tap bgmOff");
		// bgmOff sets both music and effects volume to 0, and bgmOn sets both to 1.
		Assert.Equal((0f, 0f), (G.getBgmVolume(), G.getSeVolume()));
		Assert.Equal(("bgmON_no", "bgmOFF_yes"), (Sprite("bgmOn"), Sprite("bgmOff")));
		Play.Do("tap bgmOn");
		Assert.Equal((1f, 1f), (G.getBgmVolume(), G.getSeVolume()));
		Assert.Equal(("bgmON_yes", "bgmOFF_no"), (Sprite("bgmOn"), Sprite("bgmOff")));
		Play.Do("type InputField1 山田", "type InputField2 花子!", "tap buttonOK");
		// A given name with "!" is refused, and the fixed name then saves without the success
		// popup.
		Assert.True(Play.Open_("errorPopup"));
		Play.Do("tap closeErrorPopup", "type InputField2 花子", "tap buttonOK", "tap nameDecide");
		Assert.False(Play.Open_("successPopup"));
		Assert.Equal("山田花子", G._heroineFamilyName + G._heroineName);
	}

	[Theory]
	[InlineData(SocialWorkerResult.Success, localizeText.MAIL_SEND_SUCCESS)]
	[InlineData(SocialWorkerResult.Error, localizeText.MAIL_SEND_FAILED)]
	[InlineData(SocialWorkerResult.NotAvailable, localizeText.MAIL_SEND_FAILED)]
	[InlineData(SocialWorkerResult.Cancel, null)]
	public void MailGivesItsResultPopup(SocialWorkerResult answer, string message)
	{
		Play.Fresh();
		SocialWorker.Answer = answer;
		Play.Open("setting");
		Play.Do("tap mailSend");
		Play.Wait(2.5f);
		Assert.False(Shown("blackPanel"));
		Assert.Equal(null != message, Play.Open_("mailPopup"));
		// "[R]" in the message text is shown as a line break. A cancel opens no popup.
		Assert.Equal(message?.Replace("[R]", "\n") ?? string.Empty, Play.Get<Text>("mailPopupText").text ?? string.Empty);
	}

	[Theory]
	[InlineData("still_minato_happy", "normal")]
	[InlineData("still_minato_normal", "happy")]
	public void TheAlbumShowsUnlockedStillsAndPlaceholdersForLockedOnes(string unlocked, string placeholder)
	{
		Play.Fresh();
		G._tempActorName = "minato";
		G.SET_STILL(unlocked);
		Play.Open("album");
		// The first entry from Scenes.All is left out, and the rest are the tiles' sprite names.
		// These are compared as sets with the unlocked still and the other's placeholder.
		var tiles = Scenes.All(GameObject.Find("contentParent")).Skip(1).Select(go => go.GetComponent<Image>().sprite.name);
		Assert.Equal(new[] { unlocked, placeholder }.OrderBy(s => s), tiles.OrderBy(s => s));
		Assert.False(Shown("stillButton"));
		Play.Do("tap " + unlocked);
		Assert.Equal(unlocked, Sprite("stillButton"));
		Play.Do("tap stillButton");
		Assert.False(Shown("stillButton"));
	}

	[Fact]
	public void TheScenarioMusicAndEffectsPlayAtTheirLines()
	{
		Play.Fresh();
		// A volume of 50 plays the music at 0.5.
		G.setBgmVolume(50f);
		Play.Open("MainGameStep1", "forceSenario=prologue,0,0");
		PastLoading();
		var bgm = Sources()[1];
		Assert.Equal(("bgm_main", true, true, 0.5f), (bgm.clip.name, bgm.loop, bgm.isPlaying, bgm.volume));
		// Six steps at 0.5 s each reach the scenario line that plays the chime.
		for (int i = 0; i < 6; i++)
		{
			Play.Do("tap wantStep");
			Play.Wait(0.5f);
		}
		Assert.Equal("se_chime", Sources()[0].Played.Last().name);
	}

	[Fact]
	public void TheButtonEffectPlaysOnceLoadedAndDropsRepeatsWithin50Milliseconds()
	{
		Play.Fresh();
		var player = CommonSoundPlayer.Instance;
		// The first call fails because the clip is not loaded yet, and a step later it plays. The
		// next call is within 50 ms, so it returns true without playing. At 2/60 s (about 33 ms)
		// it is still dropped, and at 4/60 s (about 67 ms) a second play is recorded.
		Assert.False(player.playSE("button", string.Empty));
		Play.Wait(0);
		Assert.True(player.playSE("button", string.Empty));
		Assert.True(player.playSE("button", string.Empty));
		Play.Wait(2 / 60f);
		Assert.True(player.playSE("button", string.Empty));
		Assert.Single(Sources()[0].Played);
		Play.Wait(2 / 60f);
		player.playSE("button", string.Empty);
		Assert.Equal(new[] { "button", "button" }, Sources()[0].Played.Select(c => c.name));
	}

	[Fact]
	public void RemovalKeepsTheClipTheMusicUses()
	{
		Play.Fresh();
		var player = CommonSoundPlayer.Instance;
		player.addSound("bgm_main");
		player.addSound("se_chime");
		Play.Wait(0);
		Assert.True(player.playBGM("bgm_main"));
		player.stopBGM();
		// Removal runs after stopBGM yet keeps bgm_main, which the music uses, and drops se_chime,
		// so bgm_main can still play afterwards.
		player.removeNotHaveList(null);
		Assert.True(player.containsKey("bgm_main"));
		Assert.False(player.containsKey("se_chime"));
		Assert.True(player.playBGM("bgm_main"));
	}
}
