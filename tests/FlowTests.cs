/*
 * Drives the game through its scenes and checks the entry download check, scene changes with fades
 * and params, the splash and title, ad selection and native ads, the check screen and a few small
 * components. Each test starts with Play.Fresh and then moves time on with Play.Wait or
 * Play.Until, so each assertion reads state after a chosen number of seconds. Ad state is read
 * from the ad manager's ToString text, once through Ad or frame by frame through Watch. Switches
 * such as MobileAds.NoFill, the GooglePlayDownloader settings and SocialWorker.Answer are static,
 * so a test sets them before it opens the scene that uses them.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;
using Spine.Unity;
using Xunit;

public class FlowTests
{
	// ---- helpers ----

	/// <summary>
	/// Frame by frame for that long; what the ad manager reported at each frame.
	/// </summary>
	static string Watch(float seconds)
	{
		var seen = new System.Text.StringBuilder();
		// The loop runs while i < seconds * 60, so Watch(1) takes 60 steps of Play.Wait(0), one
		// sample per step.
		for (int i = 0; i < seconds * 60; i++)
		{
			Play.Wait(0);
			// The text is appended at every step, not just the last one. A caller can then use
			// Contains to find a state, such as an interstitial, that opened and closed inside the
			// window.
			seen.Append(_AdSelectManager.Instance + ";");
		}
		return seen.ToString();
	}

	static void Tap(string button)
	{
		Play.Get<Button>(button).onClick.Invoke();
	}

	/// <summary>
	/// This is a single reading of the current state, for example "_AdSelectManager:none" once
	/// nothing is open.
	/// </summary>
	static string Ad => _AdSelectManager.Instance.ToString();

	/// <summary>
	/// The game started from its entry scene, as the engine does, with the downloader set so.
	/// </summary>
	static void Entry(bool android, string obbDir)
	{
		// Both downloader statics and the reset come before the load, so the entry scene starts
		// with the values the test chose.
		GooglePlayDownloader.Android = android;
		GooglePlayDownloader.ExpansionFilePath = obbDir;
		EngineHost.Reset();
		SceneManager.LoadScene("entryScene");
		Play.Wait(1);
	}

	static string NewDir()
	{
		// Each call makes a new temp folder under a GUID name, so one test's expansion or ad files
		// never reach another test.
		string dir = Path.Combine(Path.GetTempPath(), "flow-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static void NoFill(Action a)
	{
		// NoFill is static. The finally puts it back even when an assertion inside a throws, so
		// the setting never carries into a later test.
		MobileAds.NoFill = true;
		try
		{
			a();
		}
		finally
		{
			MobileAds.NoFill = false;
		}
	}

	static AppLovinNative.AppLovinNativeAsync Native(int[] calls)
	{
		var n = new GameObject("native").AddComponent<AppLovinNative.AppLovinNativeAsync>();
		// calls[0] counts successes and calls[1] counts errors. Tests wait until their sum is
		// nonzero and then compare the pair, for example {1, 0} after a loaded image.
		n._success = a => calls[0]++;
		n._error = a => calls[1]++;
		return n;
	}

	// ---- 1. entry ----

	[Fact]
	public void EntryWithoutTheMainFileShowsTheDownloadDialogAndFetchesIt()
	{
		Play.Fresh();
		string dir = NewDir();
		// On Android with an empty folder there is no main file yet, so the entry scene shows the
		// download text. After the fetch tap the file is in dir, the canvas is gone and the game
		// has reached start.
		Entry(true, dir);
		Assert.Equal("entryScene", Play.Scene);
		Assert.Equal(localizeText.DL_CHECK, Play.Get<Text>("displayText").text);
		Assert.Equal(localizeText.DL_BUTTON_TEXT, Play.Get<Text>("buttonText").text);
		Play.Do("tap callFetchOBB");
		Play.Wait(1);
		Assert.NotNull(GooglePlayDownloader.GetMainOBBPath(dir));
		Assert.Null(GameObject.Find("canvas"));
		Assert.Equal("start", Play.Scene);
	}

	[Theory]
	[InlineData(false, false, null)]
	[InlineData(true, true, null)]
	[InlineData(true, false, localizeText.STORAGE_ERROR)]
	public void EntryGoesThroughPotalToStartUnlessItLacksStorage(bool android, bool mainFile, string error)
	{
		Play.Fresh();
		string dir = NewDir();
		// With mainFile set, the main file is fetched into dir before entry, so the entry scene
		// finds it already there.
		if (mainFile)
		{
			GooglePlayDownloader.ExpansionFilePath = dir;
			GooglePlayDownloader.FetchOBB();
		}
		// The cases: (false, false) is not Android and passes dir; (true, true) passes dir holding
		// the fetched file. (true, false) passes a null path, and the fetch tap then leaves
		// entryScene showing STORAGE_ERROR with no PotalCamera.
		Entry(android, android && !mainFile ? null : dir);
		if (null != error)
		{
			Play.Do("tap callFetchOBB");
		}
		Play.Wait(1);
		Assert.Equal(null == error ? "start" : "entryScene", Play.Scene);
		Assert.Equal(null == error, null != GameObject.Find("PotalCamera"));
		if (null != error)
		{
			Assert.Equal(error, Play.Get<Text>("displayText").text);
		}
	}

	// ---- 2. scene flow ----

	[Fact]
	public void AChangeFadesCarriesItsParamAndTheBackKeyAsksBeforeQuitting()
	{
		Play.Fresh();
		Play.Open("title");
		PotalScript.Instance.changeScene("list", Color.white, "abc");
		// At 0.1 s into the white fade the panel is expected partly opaque with blue at 1. One
		// second later the scene is list, the param is "abc", the alpha is 0 and the panel is
		// gone.
		Play.Wait(0.1f);
		var fade = Play.Get<Image>("fadePanel").color;
		Assert.True(0f < fade.a && fade.a < 1f && 1f == fade.b);
		Play.Wait(1);
		Assert.Equal("list", Play.Scene);
		Assert.Equal("abc", PotalScript.Instance.getParam());
		Assert.Equal(0f, PotalScript.Instance.getFadeAlpha());
		Assert.Null(GameObject.Find("fadePanel"));
		// The back key opens the end popup and No closes it again without asking to quit.
		Play.Do("back");
		Assert.True(Play.Open_("__AppEndPopup"));
		Assert.Equal(localizeText.END_MESSAGE, Play.Get<Text>("Text").text);
		Play.Do("tap ButtonNo");
		Assert.False(Play.Open_("__AppEndPopup"));
		Assert.False(EngineHost.QuitRequested);
	}

	[Fact]
	public void TheAppEndPopupsYesQuitsAndTheNextStartKeepsWhatChangedAsDoesGoingToTheBackground()
	{
		Play.Fresh();
		Play.Open("setting");
		// The name is entered and decided so the later restarts have a changed value to keep.
		Play.Do("type InputField1 山田", "type InputField2 花子", "tap buttonOK", "tap nameDecide");
		Play.Do("back", "tap ButtonYes");
		Assert.True(EngineHost.QuitRequested);
		Assert.False(Play.Open_("__AppEndPopup"));
		// After a quit, Restart must still show the saved family name.
		Play.Restart();
		Play.Open("setting");
		Assert.Equal("山田", Play.Get<InputField>("InputField1").text);
		_Global.Instance._heroineName = "桜";
		// A change made in memory and then sent to the background by Pause(true) survives the next
		// restart. That gives the kept family name plus the new given name, "山田" + "桜".
		EngineHost.Pause(true);
		Play.Restart();
		Assert.Equal("山田桜", _Global.Instance._heroineFamilyName + _Global.Instance._heroineName);
	}

	[Fact]
	public void ViaLoadingTheChangeStopsAtTheLoadingScreenAndGoesOnWithTheFirstPartOfTheParam()
	{
		Play.Fresh();
		Play.Open("title");
		PotalScript.Instance.setViaLoading(true);
		// With via-loading set, the change stops at loading. After the gotoNext tap only the part
		// before the colon reaches list, so "p:q" gives "p".
		PotalScript.Instance.changeScene("list", Color.black, "p:q");
		Play.Wait(1);
		Assert.Equal("loading", Play.Scene);
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Play.Wait(1);
		Assert.Equal("list", Play.Scene);
		Assert.Equal("p", PotalScript.Instance.getParam());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void OnlyAForcedChangeReloadsTheSceneItIsOn(bool force)
	{
		Play.Fresh();
		Play.Open("title");
		// The root is found before the change so the test can tell a reload apart: with force it
		// is destroyed and compares equal to null, and without force it survives.
		var root = GameObject.Find("titleRoot");
		PotalScript.Instance.changeScene("title", Color.black, string.Empty, force);
		Play.Wait(1);
		Assert.Equal(force, null == root);
		Assert.Equal("title", Play.Scene);
	}

	[Fact]
	public void ARequestDuringTheFadeOutIsIgnored()
	{
		Play.Fresh();
		Play.Open("title");
		PotalScript.Instance.changeScene("list");
		Play.Wait(0.1f);
		// The second request comes 0.1 s into the first one's fade and is dropped, so the scene
		// ends up as list, not top.
		PotalScript.Instance.changeScene("top");
		Play.Wait(1);
		Assert.Equal("list", Play.Scene);
	}

	// ---- 3. splash ----

	[Fact]
	public void TheSplashGoesToTheTitleAfterTwoSeconds()
	{
		Play.Fresh();
		Play.Open("start");
		// At 1 s the splash is still showing, and by 2 s it has moved to the title.
		Play.Wait(1);
		Assert.Equal("start", Play.Scene);
		Play.Wait(1);
		Assert.Equal("title", Play.Scene);
	}

	// ---- 4. title ----

	[Fact]
	public void TheTitleSendsTheFirstPlayToNameEntryAndLaterOnesToTheTopWithNoAd()
	{
		Play.Fresh();
		Play.Open("title");
		Play.Do("tap normalStart");
		Play.Wait(1);
		Assert.Equal("nameInput", Play.Scene);
		// Opening top clears the first-play flag (HomeTests checks _firstPlay is false
		// afterwards). So the second normalStart goes straight to top with the NO_AD param, and
		// Watch sees no interstitial during that second.
		Play.Open("top");
		Play.Open("title");
		Play.Do("tap normalStart");
		Assert.DoesNotContain("interstitial", Watch(1));
		Assert.Equal("top", Play.Scene);
		Assert.Equal("NO_AD", PotalScript.Instance.getParam());
	}

	// ---- 24. ads ----

	[Fact]
	public void TheLoadingPanelGrowsToTheBannerWhichClosesWhenTheLoadingEnds()
	{
		Play.Fresh();
		Play.Open("loading");
		Play.Wait(1);
		Assert.Equal("_AdSelectManager:banner(AdMob) loaded", Ad);
		// The panel is expected at 450 by 400, written as 300+150 by 250+150, once the banner has
		// loaded.
		Assert.Equal(new Vector2(300 + 150, 250 + 150), Play.Get<RectTransform>("panel").sizeDelta);
		Play.Wait(5);
		Play.Do("tap gotoNext");
		Assert.Equal("_AdSelectManager:none", Ad);
		// After gotoNext the banner is closed and getCurrentWidth reports -1.
		Assert.Equal(-1, _AdSelectManager.Instance.getCurrentWidth());
	}

	[Fact]
	public void WithoutAnAdMobAdTheBannerTurnsNativeAndTheInterstitialAppLovin()
	{
		Play.Fresh();
		NoFill(() =>
		{
			Play.Open("CHK_SCENE1");
			Assert.Equal("_AdSelectManager:native(AppLovin)", Ad);
			Tap("OpenInterstitial");
			// Ad is read right after the tap and Watch reads the following second, so the
			// interstitial is found whether it is already open or opens a little later.
			Assert.Contains("interstitial(AppLovin)", Ad + Watch(1));
		});
		// Once NoFill is reset the interstitial has closed, and the ad manager is expected to
		// report none.
		Assert.Equal("_AdSelectManager:none", Ad);
		Assert.NotNull(Play.Get<AppLovinListener>("GameController"));
		Assert.Contains("★:HIDDENINTER", EngineHost.Log);
	}

	[Fact]
	public void ARewardIsApprovedOnceAndCloses()
	{
		Play.Fresh();
		int ok = 0, ng = 0;
		_AdSelectManager.Instance.openReward(GameObject.Find("_potalRoot"), () => ok++, () => ng++);
		Assert.Equal("_AdSelectManager:reward(AppLovin)", Ad);
		Play.Wait(1);
		// The reward must approve exactly once, with no failure call, and then close.
		Assert.Equal((1, 0), (ok, ng));
		Assert.Equal("_AdSelectManager:none", Ad);
		// The ad's hidden event after its approval is no error.
		var calls = new int[2];
		new AppLovinWrapper(true, null, a => calls[0]++, a => calls[1]++);
		Play.Wait(1);
		// Building the wrapper with true must give one success and no error.
		Assert.Equal(new[] { 1, 0 }, calls);
	}

	[Theory]
	[InlineData("<r><Ad><Assets><Image>i</Image><Video>v</Video></Assets><Actions><Action>a</Action></Actions>"
		+ "<Trackers><Tracker type=\"impression\">m</Tracker><Tracker type=\"optout\">o</Tracker></Trackers></Ad></r>", "i,a,m,,o,v")]
	[InlineData("<r><Ad><Assets><Image>i</Image></Assets><Trackers><Tracker type=\"impression\">m</Tracker></Trackers></Ad></r>", "i,,m,,,")]
	[InlineData("<r><Ad><Trackers><Tracker>m</Tracker></Trackers></Ad></r>", null)]
	[InlineData("<r><Ad>", null)]
	public void ANativeAdsXmlGivesItsUrlsOrIsRejected(string xml, string urls)
	{
		Play.Fresh();
		var ad = new AppLovinNative(null, a => { }, a => { }, 0);
		if (null == urls)
		{
			Assert.Equal("not xml", Assert.Throws<Exception>(() => ad.xmlParse(xml)).Message);
			return;
		}
		// The joined result holds, in order, image, action, impression tracker, an empty entry,
		// opt-out tracker and video, with an absent field left empty. Example: the second case
		// gives "i,,m,,,". The last two cases, one without Assets and one cut off, throw "not
		// xml".
		Assert.Equal(urls, string.Join(",", ad.xmlParse(xml)));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ANativeImageAdFitsHalfTheScreenAndOpensItsActionOrReportsAnError(bool exists)
	{
		Play.Fresh();
		string file = Path.Combine(NewDir(), "ad.png");
		var png = new byte[24] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 3, 0xE8, 0, 0, 1, 0xF4 };
		if (exists)
		{
			File.WriteAllBytes(file, png);
		}
		var calls = new int[2];
		var view = Scenes.New("adView", null, typeof(Image), typeof(Button));
		// The view starts inactive. Success must make it active, and an error must leave it
		// inactive.
		view.SetActive(false);
		Native(calls).getImageFromURL(view, "file://" + file, "https://example.com/act");
		// The test waits for either callback and then checks which one fired.
		Play.Until(() => 0 != calls[0] + calls[1]);
		if (!exists)
		{
			Assert.Equal(new[] { 0, 1 }, calls);
			Assert.False(view.activeSelf);
			return;
		}
		Assert.Equal(new[] { 1, 0 }, calls);
		Assert.True(view.activeSelf);
		// The image is expected at 667 by 333.5, keeping its 1000-pixel width in its sprite
		// texture.
		Assert.Equal(new Vector2(667, 333.5f), view.GetComponent<RectTransform>().sizeDelta);
		Assert.Equal(1000, view.GetComponent<Image>().sprite.texture.width);
		// A click on the view must open the action URL given to getImageFromURL.
		view.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { "https://example.com/act" }, EngineHost.OpenedURLs);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ANativeVideoAdPlaysItsFileOrReportsAnError(bool exists)
	{
		Play.Fresh();
		string file = Path.Combine(NewDir(), "ad.mp4");
		if (exists)
		{
			File.WriteAllText(file, "video");
		}
		var calls = new int[2];
		var view = Scenes.New("adView", null, typeof(Button), typeof(RawImage), typeof(VideoPlayer));
		// VideoPlayer.Prepare reads the URL's bytes. A missing file makes the read fail and fires
		// errorReceived, while the five bytes of "video" are not an image, so they give a 640x360
		// picture.
		Native(calls).getVideoFromURL(view, "file://" + file, "https://example.com/act");
		Play.Until(() => 0 != calls[0] + calls[1]);
		// The extra 2.5 s lets playback begin after the callback before isPlaying is read.
		Play.Wait(2.5f);
		var video = view.GetComponent<VideoPlayer>();
		Assert.Equal(exists, video.isPlaying);
		Assert.Equal(exists ? 1 : 0, calls[0]);
		Assert.Equal(exists, 0 == calls[1]);
		if (exists)
		{
			// On success the RawImage shows the player's target texture itself.
			Assert.Same(video.targetTexture, view.GetComponent<RawImage>().texture);
			Assert.Equal(640, video.targetTexture.width);
		}
	}

	// ---- 25. check screen ----

	[Fact]
	public void TheCheckScreenShowsABannerTheShareResultAnInterstitialAndReloadsItself()
	{
		Play.Fresh();
		Play.Open("CHK_SCENE1");
		Assert.Equal("_AdSelectManager:banner(AdMob) loaded", Ad);
		Play.Do("tap luckyShare(twitter)");
		Play.Wait(1.5f);
		// At 1.5 s the share result is still empty, and by 2.5 s it is filled.
		Assert.Equal(string.Empty, Play.Get<Text>("Text").text);
		Play.Wait(1);
		Assert.Equal("SWorker.SocialWorkerResult.Suucess", Play.Get<Text>("Text").text);
		Tap("OpenInterstitial");
		Assert.Contains("interstitial(AdMob)", Ad + Watch(1));
		Assert.Equal("_AdSelectManager:none", Ad);
		// The root is captured so that, after gotoNext, null == root shows that the same scene was
		// reloaded and not kept.
		var root = GameObject.Find("CHK_SCENE1Root");
		Play.Do("tap gotoNext");
		Play.Wait(1);
		Assert.True(null == root);
		Assert.Equal("CHK_SCENE1", Play.Scene);
		Assert.Equal("_AdSelectManager:banner(AdMob) loaded", Ad);
	}

	[Theory]
	[InlineData(SWorker.SocialWorkerResult.Cancel, "SWorker.SocialWorkerResult.Cancel")]
	[InlineData(SWorker.SocialWorkerResult.NotAvailable, "SWorker.SocialWorkerResult.Error")]
	public void TheCheckScreenNamesAShareThatFailed(SWorker.SocialWorkerResult answer, string text)
	{
		Play.Fresh();
		SWorker.SocialWorker.Answer = answer;
		Play.Open("CHK_SCENE1");
		Play.Do("tap luckyShare(twitter)");
		// A cancelled share is named Cancel, and NotAvailable is shown as the Error result.
		Play.Wait(2.5f);
		Assert.Equal(text, Play.Get<Text>("Text").text);
	}

	[Fact]
	public void TheCheckScreenOpenedAloneLoadsPotalAndComesBack()
	{
		Play.Fresh();
		EngineHost.Reset();
		// Loading the check scene directly, without the entry scene, must still bring up the
		// portal's PotalCamera and end on CHK_SCENE1 with a banner.
		SceneManager.LoadScene("CHK_SCENE1");
		Play.Wait(2);
		Assert.Equal("CHK_SCENE1", Play.Scene);
		Assert.NotNull(GameObject.Find("PotalCamera"));
		Assert.Equal("_AdSelectManager:banner(AdMob) loaded", Ad);
	}

	// ---- 26. small parts ----

	[Fact]
	public void TheTestScenesLinkTextureGameListTapAndMemoryWarningWork()
	{
		Play.Fresh();
		Play.Open("CHK_SCENE1");
		Play.Do("tap running_Test");
		Play.Wait(1);
		Assert.Equal("Test", Play.Scene);
		Assert.Equal("test", Play.Get<Image>("Actor").sprite.name);
		Play.Do("tap openSeldeliaGamelistUrl");
		Assert.Equal(new[] { localizeText.QUALEREX_GAMELIST_URL }, EngineHost.OpenedURLs);
		// A click is expected to start a touch-effect animation whose name begins with
		// "tap_animation_".
		Play.Do("click");
		Assert.StartsWith("tap_animation_", Play.Get<SkeletonAnimation>("TouchEffect").state.GetCurrent(0).animation.name);
		Play.Wait(1);
		Assert.Equal("CHK_SCENE1", Play.Scene);
		// The memory warning message must write a line carrying the game name to the engine log.
		GameObject.Find("GameController").SendMessage("MemoryWarning", "low");
		Assert.Contains("Unity:MemoryWarning;" + __localizeCommon.GameName, EngineHost.Log);
	}

	class Pin : SkeletonUtilityConstraint
	{
		public override void DoUpdate()
		{
			// This constraint pins its bone to the parent's origin on each update, which is enough
			// to give the skeleton something to register.
			transform.localPosition = Vector3.zero;
		}
	}

	[Fact]
	public void AConstraintIsRegisteredWithItsSkeletonWhileEnabled()
	{
		Play.Fresh();
		var skeleton = new GameObject("skeleton").AddComponent<SkeletonUtility>();
		var bone = new GameObject("bone");
		bone.transform.SetParent(skeleton.transform);
		// Adding the constraint to a child of the skeleton registers it there and adds a
		// SkeletonUtilityBone to the same object.
		var pin = bone.AddComponent<Pin>();
		Assert.Equal(new MonoBehaviour[] { pin }, skeleton.constraints);
		Assert.NotNull(bone.GetComponent<SkeletonUtilityBone>());
		// Deactivating the bone must take the constraint off the list again.
		bone.SetActive(false);
		Assert.Empty(skeleton.constraints);
	}
}
