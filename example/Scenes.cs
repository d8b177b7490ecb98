// The host's part of each scene: what the engine does after reading a scene file. For every scene the
// game opens it builds the objects its scripts look up by name or hold in their fields, hands the
// scripts those fields, wires each button to the public handler it is named after ("openPage(2)" passes
// 2), and lets the engine stand-in activate the scene. No art and no layout beyond the sizes the
// scripts read. It also plays the animation events the scripts wait for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using Spine.Unity;

public static class Scenes
{
	/// <summary>
	/// The root of the scene being built. Set, Popup, Grid, Btn and Fill all work on it, so Build
	/// assigns it before any of them runs. For "Potal" it is replaced by the root that is kept
	/// across scene loads.
	/// </summary>
	static GameObject _root;
	/// <summary>
	/// Seconds that Tick has counted while coreCanvas's animator has "Start" at 1. It is reset each
	/// time the story scene is built.
	/// </summary>
	static float _storyTimer;

	public static void Install()
	{
		// Program calls this before it loads "entryScene", so the first scene is built in the same
		// way as every later one.
		SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
	}

	/// <summary>
	/// Components are added in the order given. A Text object gets a 1000×200 size because
	/// KINSOKU.chk returns text unbroken when the box width is zero or less. The cast relies on the
	/// transform being a RectTransform once a Text is present.
	/// </summary>
	public static GameObject New(string name, GameObject parent, params Type[] types)
	{
		var go = new GameObject(name);
		if (null != parent)
		{
			go.transform.SetParent(parent.transform);
		}
		foreach (var t in types)
		{
			go.AddComponent(t);
		}
		if (null != go.GetComponent<Text>())
		{
			((RectTransform)go.transform).sizeDelta = new Vector2(1000, 200);
		}
		return go;
	}

	/// <summary>
	/// Returns the object so the call can wrap New inline. Every caller here builds such objects
	/// with no parent, so they sit outside the scene root.
	/// </summary>
	static GameObject Asset(GameObject go)
	{
		EngineHost.MarkAsset(go);
		return go;
	}

	/// <summary>
	/// Returns the object for inline use. Program.Objects skips inactive objects, so tap and show
	/// ignore it until a script activates it.
	/// </summary>
	static GameObject Off(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The button gets no listener here. Wire connects it later by its name.
	/// </summary>
	static GameObject Btn(string name, GameObject parent = null)
	{
		return New(name, parent ?? _root, typeof(Image), typeof(Button));
	}

	/// <summary>
	/// The object is named "running_" plus the scene, so Goto("top") makes "running_top". Wire
	/// gives such buttons the gotoNextScene component's running method instead of looking up a
	/// handler by name.
	/// </summary>
	static GameObject Goto(string scene, GameObject parent = null)
	{
		var go = Btn("running_" + scene, parent);
		go.AddComponent<gotoNextScene>().sceneFlow = scene;
		return go;
	}

	/// <summary>
	/// Only the first script on _root that declares a public field of that name receives the value,
	/// and the search stops there. If no script declares one, the value is dropped without notice.
	/// </summary>
	static void Set(string field, object value)
	{
		foreach (var c in _root.GetComponents<MonoBehaviour>())
		{
			var f = c.GetType().GetField(field);
			if (null != f)
			{
				f.SetValue(c, value);
				return;
			}
		}
	}

	static void Popup(string field)
	{
		// Leading underscores are trimmed, so "_PopupUIType1" makes an object "PopupUIType1" with
		// the chain UIroot/Window/Text1 beneath it.
		var go = New(field.TrimStart('_'), _root, typeof(Image), typeof(Animator));
		New("Text1", New("Window", New("UIroot", go)), typeof(Text));
		Set(field, go);
	}

	static void Grid(string field)
	{
		// For "_textFAQ" this makes a "grid_textFAQ" parent and a "textFAQ" Text child. The field
		// receives the child GameObject.
		var grid = New("grid" + field, _root, typeof(GridLayoutGroup));
		Set(field, New(field.TrimStart('_'), grid, typeof(Text)));
	}

	/// <summary>
	/// Order of work: a fresh root, the scene's own scripts and objects, then Fill for the fields
	/// still empty, then the fade panel and exit popup, then Wire. Fill runs before
	/// POTAL_MARK_SCRIPT is added, so that script's fields are set by hand. Wire runs last, so
	/// buttons made by Fill and by the exit popup are wired too.
	/// </summary>
	public static void Build(string scene)
	{
		_root = new GameObject(scene + "Root");
		switch (scene)
		{
		case "entryScene":
			_root.AddComponent<EntryScript>();
			var canvas = Off(New("canvas", _root, typeof(Image)));
			Set("_canvas", canvas);
			Set("_displayText", New("displayText", canvas, typeof(Text)).GetComponent<Text>());
			Set("_buttonText", New("buttonText", Btn("callFetchOBB", canvas), typeof(Text)).GetComponent<Text>());
			break;
		case "Potal":
			// The fresh root is dropped in favour of "_potalRoot", which PotalScript.Instance also
			// finds by name, so both share one persistent object. The early return skips Fill, the
			// mark and Wire.
			UnityEngine.Object.Destroy(_root);
			_root = GameObject.Find("_potalRoot") ?? new GameObject("_potalRoot");
			UnityEngine.Object.DontDestroyOnLoad(_root);
			New("PotalCamera", _root, typeof(Camera));
			New("GameController", _root, typeof(GameControllerScript));
			New("TouchEffect", _root, typeof(SkeletonAnimation), typeof(touchEffect));
			return;
		case "start":
			_root.AddComponent<rootStart>();
			break;
		case "title":
			_root.AddComponent<rootTitleScript>();
			New("Message", _root, typeof(Image)).GetComponent<Image>().sprite = Blank("Message");
			Btn("normalStart");
			break;
		case "nameInput":
			_root.AddComponent<NameInputCore>();
			_root.AddComponent<rootNameInput>();
			Btns("randomName", "buttonOK", "closeErrorPopup", "closeSuccessPopup", "gotoNextScene");
			break;
		case "MainGameStep1":
			_root.AddComponent<rootMainGameStep1>();
			break;
		case "MainGameStep2":
			_root.AddComponent<rootMainGameStep2>();
			break;
		case "loading":
			_root.AddComponent<rootLoading>();
			Set("_closeButton", Btn("gotoNext"));
			break;
		case "story":
			_root.AddComponent<rootStory>();
			// Tick finds this object by name and reads its animator's "Start" integer.
			var core = New("coreCanvas", _root, typeof(Animator), typeof(storyCanvasScript));
			Set("_coreCanvas", core);
			Set("_coreCanvasScript", core.GetComponent<storyCanvasScript>());
			_storyTimer = 0f;
			break;
		case "MainGame":
			BuildMainGame();
			break;
		case "list":
			_root.AddComponent<rootList>();
			for (int i = 1; i <= 3; i++)
			{
				// Each tile's Range button is given its listActorButton's call. Wire skips buttons
				// that carry listActorButton, so this stays their only listener.
				var range = Btn("Range" + i, New("tile" + i, _root, typeof(Image)));
				var lab = range.AddComponent<listActorButton>();
				lab._script = _root.GetComponent<rootList>();
				range.GetComponent<Button>().onClick.AddListener(lab.call);
			}
			Set("_homeButton", Btn("gotoTopScene"));
			break;
		case "chara":
			_root.AddComponent<rootChara>();
			Set("_homeButton", Goto("top"));
			Set("_button1", Goto("album"));
			Set("_button2", Goto("list"));
			Btns("gotoYARINAOSU", "gotoKOISURU", "closeCanvasConfrom", "gotoPorolgue");
			// The listener is added directly rather than through Wire's lookup by name.
			Btn("Button3").GetComponent<Button>().onClick.AddListener(_root.GetComponent<rootChara>().clickButton3);
			break;
		case "top":
			BuildTop();
			break;
		case "shop":
			_root.AddComponent<rootShop>();
			// A template outside the root: a button with IAPButton, title and price texts, and a
			// desc text under otoku.
			var unit = Asset(New("shopUnit", null, typeof(Image)));
			New("Button", unit, typeof(Image), typeof(Button), typeof(IAPButton));
			New("title", unit, typeof(Text));
			New("desc", New("otoku", unit, typeof(Image)), typeof(Text));
			New("price", unit, typeof(Text));
			Set("_shopUnit", unit);
			Set("_diamond", New("diamond", _root, typeof(Text)));
			Set("_tokusyoButton", Btn("openTOKUSYO"));
			Grid("_textTOKUSYO");
			Btns("closeTOKUSYO", "gotoTop", "closePopup");
			break;
		case "setting":
			_root.AddComponent<rootSetting>();
			_root.AddComponent<NameInputCore>();
			// Four images, page0 to page3. Wire turns "openPage(2)" into a call with index 2.
			Set("_page", Enumerable.Range(0, 4).Select(i => New("page" + i, _root, typeof(Image))).ToArray());
			Grid("_textFAQ");
			Grid("_textKIYAKU");
			Grid("_textASOBIKATA");
			Set("_bgmOnButton", Btn("bgmOn"));
			Set("_bgmOffButton", Btn("bgmOff"));
			Btns("openPage(0)", "openPage(1)", "openPage(2)", "openPage(3)", "mailSend", "nameDecide",
				"closeCanvasMailPopup", "buttonOK", "randomName", "closeErrorPopup", "closeSuccessPopup");
			// These scene buttons are assigned to no field and are reached only by tap.
			Goto("top");
			Goto("CHK_SCENE1");
			break;
		case "album":
			_root.AddComponent<rootAlbum>();
			Set("_homeButton", Goto("top"));
			Set("_stillUnit", Asset(New("stillUnit", null, typeof(Image), typeof(Button))));
			Set("_stillButton", Off(Btn("stillButton")));
			break;
		case "ToBeContinued":
			_root.AddComponent<rootToBeContinued>();
			break;
		case "endRoll":
			_root.AddComponent<rootEndroll>();
			var scroll = New("scrollView", _root, typeof(ScrollRect));
			var content = New("scrollContent", scroll, typeof(endrollLayout));
			// This field is set directly because Set reaches only components on _root.
			content.GetComponent<endrollLayout>()._scrollView = scroll;
			Set("_scrollView", scroll);
			Set("_scrollContent", content);
			var panel = Asset(New("unit", null, typeof(Image)));
			New("Image1", panel, typeof(Image));
			New("Image2", panel, typeof(Image));
			New("Image3", panel, typeof(Image));
			New("Text", panel, typeof(Text));
			Set("_unit", panel);
			Set("_blackPanel", Asset(New("blackPanel", null, typeof(Image))));
			Set("_lastPanelHappy", Asset(New("lastPanelHappy", null, typeof(Image))));
			Set("_lastPanelNormal", Asset(New("lastPanelNormal", null, typeof(Image))));
			break;
		case "CHK_SCENE1":
			_root.AddComponent<CHK_SCENE1>();
			New("Text", _root, typeof(Text));
			Btns("luckyShare(twitter)", "OpenInterstitial", "gotoNext");
			Goto("Test");
			break;
		case "Test":
			_root.AddComponent<TestRootGame>();
			_root.AddComponent<AppButton>();
			New("Actor", _root, typeof(Image));
			Btn("Button");
			Btn("openSeldeliaGamelistUrl");
			// It has no Button, so Wire leaves it alone. clickAndSceneFlow carries its own target
			// scene.
			New("clickToCheck", _root).AddComponent<clickAndSceneFlow>().sceneFlow = "CHK_SCENE1";
			break;
		}
		Fill();
		// Only entryScene is built without POTAL_MARK_SCRIPT, the fade panel and the exit popup.
		if (scene != "entryScene")
		{
			var mark = _root.AddComponent<POTAL_MARK_SCRIPT>();
			mark._fadePanel = Off(New("fadePanel", _root, typeof(Image)));
			var popup = Asset(New("AppEndPopup", null, typeof(Image), typeof(Animator)));
			New("Text", popup, typeof(Text));
			Btn("ButtonYes", popup);
			Btn("ButtonNo", popup);
			mark._AppEndPopup = popup;
		}
		Wire(_root);
	}

	/// <summary>
	/// CanvasFade and CanvasSelect start inactive. Actor1's RawImage goes under CanvasSortFront and
	/// Actor2's under CanvasSortBack, and each actor has its own camera with chkOnPostRender.
	/// </summary>
	static void BuildMainGame()
	{
		_root.AddComponent<rootMainGame>();
		var fade = Off(New("CanvasFade", _root));
		New("fadePanel", fade, typeof(Image));
		Set("_CanvasFade", fade);
		var select = Off(New("CanvasSelect", _root));
		for (int i = 1; i <= 3; i++)
		{
			New("selectPanel" + i, select, typeof(Image));
			New("selectText" + i, select, typeof(Text));
			Btn("selectButton" + i, select);
		}
		Set("_CanvasSelect", select);
		var menu = New("CanvasMenu", _root, typeof(Animator));
		Btn("ButtonMenu4", menu);
		Set("_CanvasMenu", menu);
		var rireki = New("rirekiLayout", _root, typeof(rirekiLayout));
		// The rirekiLayout fields are set on its own component, since neither Set nor Fill looks
		// past the components on _root.
		rireki.GetComponent<rirekiLayout>()._scrollView = New("rirekiScroll", _root, typeof(ScrollRect));
		rireki.GetComponent<rirekiLayout>()._rirekiText = Asset(New("rirekiText", null, typeof(Text)));
		Set("_rirekiLayout", rireki.GetComponent<rirekiLayout>());
		Set("_nextIcon", New("nextIcon", _root, typeof(SkeletonGraphic), typeof(MainGameIconScript)));
		Set("_loveEffect", New("loveEffect", _root, typeof(SkeletonGraphic), typeof(loveEffectScript)).GetComponent<loveEffectScript>());
		New("Background", _root, typeof(Image));
		New("FacePlate", _root, typeof(Image));
		New("Name", New("NamePlate", _root, typeof(Image)), typeof(Text));
		var front = New("CanvasSortFront", _root);
		var back = New("CanvasSortBack", _root);
		for (int i = 1; i <= 2; i++)
		{
			New("Actor" + i, i == 1 ? front : back, typeof(RawImage));
			New("Actor" + i + "Face", _root, typeof(Image));
			New("Actor" + i + "Body", _root, typeof(Image));
			New("ActorCamera" + i, _root, typeof(Camera), typeof(chkOnPostRender));
		}
		Btns("wantStep", "switchMenu", "openRireki", "closeRireki", "autoPlay", "fastForward", "openEndPopup",
			"closeEndPopup", "gotoTop");
	}

	static void BuildTop()
	{
		_root.AddComponent<rootTop>();
		_root.AddComponent<rootTopDiamond>();
		// Each script is stored in the first script on _root that declares a field of that name.
		Set("_rootTopDiamond", _root.GetComponent<rootTopDiamond>());
		Set("_rootTop", _root.GetComponent<rootTop>());
		Set("_button2", Btn("openPopupUI"));
		Set("_facePanel", new[] { New("facePanel1", _root, typeof(Image)), New("facePanel2", _root, typeof(Image)) });
		// rootTop shows this one by activating and opening it.
		var reviewAll = Off(New("PopupReviewAll", _root, typeof(Image), typeof(Animator)));
		reviewAll.GetComponent<Image>().sprite = Blank("PopupReviewAll");
		Set("_PopupReviewAll", reviewAll);
		foreach (var p in new[] { "_PopupUIType1", "_PopupUIType2", "_PopupUIType3", "_PopupUIType4" })
		{
			Popup(p);
		}
		var frame1 = New("frame1", _root);
		for (int i = 1; i <= 5; i++)
		{
			New("frame1Icon" + i, frame1, typeof(Image));
		}
		Set("_frame1", frame1);
		var frame2 = New("frame2", _root);
		New("frame2Text", frame2, typeof(Text));
		Set("_frame2", frame2);
		var video = Btn("callPlayVideo");
		New("CureText1", video, typeof(Image));
		New("CureText2", video, typeof(Image));
		Set("_PopupUIType3VideoButton", video);
		Set("_luckyDiamondItem", Btn("openShaerUI"));
		// Four sprites named movieCount0 to movieCount3.
		Set("_movieCount", Enumerable.Range(0, 4).Select(i => Blank("movieCount" + i)).ToArray());
		Btns("gotoShop", "gotoGame", "closeReviewUI", "reviewShare(twitter)", "reviewOpenURL", "closePopupMessage",
			"closePopupUI", "luckyShare(twitter)");
		Goto("setting");
		Goto("album");
		Goto("list");
	}

	/// <summary>
	/// None of these buttons goes into a field; they exist to be wired by name and tapped.
	/// </summary>
	static void Btns(params string[] names)
	{
		foreach (var n in names)
		{
			Btn(n);
		}
	}

	static Sprite Blank(string name)
	{
		// A 4×4 sprite with a centred pivot. The name is what show prints for an image.
		var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	/// <summary>
	/// Gives every script field the scene file would have set and that is still empty: an object named
	/// after the field, with what its name says it is (text, button, scroll view, gauge) or an image with
	/// an animator for popups and panels.
	/// </summary>
	static void Fill()
	{
		foreach (var c in _root.GetComponents<MonoBehaviour>())
		{
			foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// A field is skipped when it already holds a non-string value or is declared
				// outside the game's assembly, so inherited engine fields stay untouched. A string
				// field passes this test but matches none of the branches below, so it is left as
				// it is.
				if (null != f.GetValue(c) && !(f.GetValue(c) is string) || f.DeclaringType.Assembly != typeof(rootTop).Assembly)
				{
					continue;
				}
				// Leading underscores are trimmed, so "_closeButton" becomes "closeButton".
				string name = f.Name.TrimStart('_');
				Type t = f.FieldType;
				if (t == typeof(Sprite))
				{
					f.SetValue(c, Blank(name));
				}
				else if (t == typeof(Sprite[]))
				{
					// Twelve sprites, so a field "_icons" gets icons0 to icons11.
					f.SetValue(c, Enumerable.Range(0, 12).Select(i => Blank(name + i)).ToArray());
				}
				else if (t == typeof(GameObject))
				{
					f.SetValue(c, New(name, _root, Kind(name)));
				}
				else if (typeof(Component).IsAssignableFrom(t))
				{
					// New adds component type t, so the field receives that new component.
					var go = New(name, _root, t);
					f.SetValue(c, go.GetComponent(t));
				}
			}
		}
	}

	/// <summary>
	/// The tests run in order, so a name containing both "Text" and "Button" gets a Text. Only
	/// "scroll" is matched without regard to case; "Button" must be capitalised.
	/// </summary>
	static Type[] Kind(string name)
	{
		if (name.Contains("Text") || name == "diamond")
		{
			return new[] { typeof(Text) };
		}
		if (name.ToLower().Contains("scroll"))
		{
			return new[] { typeof(ScrollRect) };
		}
		if (name.Contains("Gauge"))
		{
			return new[] { typeof(Slider) };
		}
		if (name.Contains("Button"))
		{
			return new[] { typeof(Image), typeof(Button) };
		}
		return new[] { typeof(Image), typeof(Animator) };
	}

	/// <summary>
	/// A button with no listener calls the public handler it is named after, found on the scene's
	/// scripts; "name(arg)" passes arg.
	/// </summary>
	static void Wire(GameObject root)
	{
		// Handlers are looked up only on scripts attached to the root. The buttons come from the
		// whole tree, including inactive objects.
		var scripts = root.GetComponents<MonoBehaviour>();
		foreach (var b in All(root).Select(go => go.GetComponent<Button>()).Where(b => null != b))
		{
			string name = b.gameObject.name;
			string arg = null;
			int p = name.IndexOf('(');
			if (0 < p)
			{
				// For "openPage(2)", p is 8, so arg is Substring(9, 1), which is "2", and name
				// becomes "openPage". The last character is assumed to be ')'.
				arg = name.Substring(p + 1, name.Length - p - 2);
				name = name.Substring(0, p);
			}
			var own = b.GetComponent<gotoNextScene>();
			if (null != own)
			{
				b.onClick.AddListener(own.running);
				continue;
			}
			foreach (var s in scripts)
			{
				var m = s.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
				// Buttons carrying listActorButton are skipped for every script, so they keep only
				// the listener Build gave them.
				if (null == m || b.gameObject.GetComponent<listActorButton>() != null)
				{
					continue;
				}
				var ps = m.GetParameters();
				// The argument is converted once to the type of the first parameter, and every
				// click reuses it. For a method without parameters, any "(arg)" is ignored.
				object[] args = 0 == ps.Length ? new object[0] : new[] { Convert.ChangeType(arg, ps[0].ParameterType) };
				b.onClick.AddListener(() => m.Invoke(s, args));
				// The first script that declares the method wins. A button whose name matches no
				// public method gets no listener at all.
				break;
			}
		}
	}

	/// <summary>
	/// Depth-first and root first, with children in index order and inactive objects included.
	/// </summary>
	public static IEnumerable<GameObject> All(GameObject go)
	{
		yield return go;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			foreach (var c in All(go.transform.GetChild(i).gameObject))
			{
				yield return c;
			}
		}
	}

	/// <summary>
	/// Animation events of the current scene: the chapter intro's animation ends two seconds after the
	/// story canvas starts it.
	/// </summary>
	public static void Tick()
	{
		// Looked up by name on every frame. Program calls Tick after each EngineHost.Frame, so at
		// 1/60 second per frame the two seconds take about 120 frames.
		var core = GameObject.Find("coreCanvas");
		if (null != core && 1 == core.GetComponent<Animator>().GetInteger("Start"))
		{
			_storyTimer += Time.deltaTime;
			// The timer is not reset here, so once past two seconds finishAnim is sent on every
			// frame while "Start" stays 1.
			if (2f <= _storyTimer)
			{
				core.SendMessage("finishAnim");
			}
		}
	}
}
