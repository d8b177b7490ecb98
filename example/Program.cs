// The start: plays the engine's part for the game's scripts. It opens "entryScene", runs frames of
// 1/60 second (paced to real time, as the typewriter text reads the wall clock) and reads commands from
// standard input, one a line: tap NAME, type NAME TEXT, click, back, wait SECONDS, show. It stops when the
// game quits; at the end of its input it closes the app as the engine does.
// Settings (environment): GAME_SAVE_DIR (save folder), GAME_LOG_SERVER (log server, default
// http://127.0.0.1:8123), GAME_OBB_DIR (set: play as on Android with that expansion-file folder; empty:
// no storage path), GAME_SHARE_ANSWER (the user's answer to a share or mail: Success, Cancel, Error, ...),
// GAME_AD_NOFILL=1 (AdMob fills no ad). It prints scene changes, the URLs the game opens and the ad
// manager's state.
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Program
{
	static readonly Stopwatch _clock = Stopwatch.StartNew();
	static double _next;
	/// <summary>
	/// Frames keep pace with the wall clock; tests turn it off.
	/// </summary>
	public static bool RealTime = true;

	public static void Main()
	{
		Console.OutputEncoding = System.Text.Encoding.UTF8;
		SendLog.serverURL = Environment.GetEnvironmentVariable("GAME_LOG_SERVER") ?? "http://127.0.0.1:8123";
		string obb = Environment.GetEnvironmentVariable("GAME_OBB_DIR");
		if (null != obb)
		{
			GooglePlayDownloader.Android = true;
			GooglePlayDownloader.ExpansionFilePath = 0 < obb.Length ? obb : null;
		}
		SWorker.SocialWorker.Answer = Enum.Parse<SWorker.SocialWorkerResult>(Environment.GetEnvironmentVariable("GAME_SHARE_ANSWER") ?? "Success");
		GoogleMobileAds.Api.MobileAds.NoFill = "1" == Environment.GetEnvironmentVariable("GAME_AD_NOFILL");
		Scenes.Install();
		SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene: " + scene.name);
		SceneManager.LoadScene("entryScene");
		Frames(1);
		string line;
		while (!EngineHost.QuitRequested && null != (line = Console.ReadLine()))
		{
			Command(line.Trim());
		}
		// The game quit (its data is written), or the input ended: the app is closed.
		if (EngineHost.QuitRequested)
		{
			Console.WriteLine("quit");
		}
		else
		{
			EngineHost.Close();
		}
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			_next = Math.Max(_next, _clock.Elapsed.TotalMilliseconds - 100) + 1000.0 / 60;
			int sleep = (int)(_next - _clock.Elapsed.TotalMilliseconds);
			if (RealTime && 0 < sleep)
			{
				System.Threading.Thread.Sleep(sleep);
			}
			EngineHost.Frame();
			Scenes.Tick();
			Report();
		}
	}

	static int _urls;
	static string _ad = string.Empty;

	/// <summary>
	/// Prints each URL the game opens and each change of the ad manager's state.
	/// </summary>
	static void Report()
	{
		for (; _urls < EngineHost.OpenedURLs.Count; _urls++)
		{
			Console.WriteLine("url: " + EngineHost.OpenedURLs[_urls]);
		}
		string ad = _AdSelectManager.Instance.ToString();
		if (ad != _ad)
		{
			_ad = ad;
			Console.WriteLine("ad: " + ad);
		}
	}

	public static void Command(string line)
	{
		string[] w = line.Split(' ', 3);
		switch (w[0])
		{
		case "tap":
			var b = Objects().Where(go => go.name == w[1]).Select(go => go.GetComponent<Button>())
				.FirstOrDefault(x => null != x && x.interactable);
			if (null == b)
			{
				Console.WriteLine("no button " + w[1]);
				break;
			}
			b.onClick.Invoke();
			break;
		case "type":
			var field = Objects().Where(go => go.name == w[1]).Select(go => go.GetComponent<InputField>()).FirstOrDefault(x => null != x);
			if (null == field)
			{
				Console.WriteLine("no field " + w[1]);
				break;
			}
			field.text = 2 < w.Length ? w[2] : string.Empty;
			break;
		case "click":
			EngineHost.Click();
			Frames(1);
			break;
		case "back":
			EngineHost.Back();
			break;
		case "wait":
			Frames((int)(float.Parse(w[1]) * 60));
			return;
		case "show":
			Console.Write(Show());
			return;
		default:
			Console.WriteLine("unknown command: " + line);
			return;
		}
		Frames(1);
	}

	public static System.Collections.Generic.IEnumerable<GameObject> Objects()
	{
		return EngineHost.Objects.Where(go => go.activeInHierarchy);
	}

	/// <summary>
	/// The scene name and what it shows: texts, input fields, open popups, images and buttons.
	/// </summary>
	public static string Show()
	{
		var sb = new System.Text.StringBuilder("scene " + SceneManager.GetActiveScene().name + "\n");
		foreach (var go in Objects())
		{
			var input = go.GetComponent<InputField>();
			var text = go.GetComponent<Text>();
			var image = go.GetComponent<Image>();
			var anim = go.GetComponent<Animator>();
			var button = go.GetComponent<Button>();
			if (null != input)
			{
				sb.Append("  input " + go.name + ": " + input.text + "\n");
			}
			if (null != text && !string.IsNullOrEmpty(text.text))
			{
				sb.Append("  text " + go.name + ": " + text.text.Replace("\n", "/") + "\n");
			}
			if (null != anim && anim.GetBool("open"))
			{
				sb.Append("  popup " + go.name + "\n");
			}
			if (null != image && image.enabled && null != image.sprite)
			{
				sb.Append("  image " + go.name + ": " + image.sprite.name + "\n");
			}
			if (null != button)
			{
				sb.Append("  button " + go.name + (button.interactable ? string.Empty : " (disabled)") + "\n");
			}
		}
		return sb.ToString();
	}
}
