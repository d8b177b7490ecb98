// Test helper: runs the game as the example does (same scene code and commands), without real-time
// pacing, on a fresh engine, save and game state each time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	static bool _installed;
	static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "koi-tests-" + Environment.ProcessId);

	public static void Fresh()
	{
		if (Directory.Exists(SaveDir))
		{
			Directory.Delete(SaveDir, true);
		}
		Restart();
	}

	/// <summary>
	/// A new start of the game on the save that is there.
	/// </summary>
	public static void Restart()
	{
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", SaveDir);
		EngineHost.Reset();
		// The game's singletons and its static counters and flags start anew, as in a new process.
		foreach (var t in typeof(_Global).Assembly.GetTypes())
		{
			foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType == t || f.FieldType == typeof(int) || f.FieldType == typeof(bool)))
				{
					f.SetValue(null, f.FieldType == t ? null : Activator.CreateInstance(f.FieldType));
				}
			}
		}
		SWorker.SocialWorker.Answer = SWorker.SocialWorkerResult.Success;
		CodelessIAPStoreListener.Payment = null;
		GooglePlayDownloader.Android = false;
		GooglePlayDownloader.ExpansionFilePath = null;
		Program.RealTime = false;
		SendLog.serverURL = "http://127.0.0.1:8123";
		if (!_installed)
		{
			Scenes.Install();
			_installed = true;
		}
		SceneManager.LoadScene("Potal");
		EngineHost.Frame();
	}

	/// <summary>
	/// Opens a scene the way the game does, through PotalScript with that param.
	/// </summary>
	public static void Open(string scene, string param = "")
	{
		PotalScript.Instance.changeScene(scene, Color.black, param, true);
		Wait(1);
	}

	public static void Wait(float seconds)
	{
		Program.Frames(Math.Max(1, (int)(seconds * 60)));
	}

	/// <summary>
	/// Frames a frame's time of wall clock apart until done, or until ms have passed: file reads, web
	/// requests and the typewriter text run on the real clock.
	/// </summary>
	public static void Until(Func<bool> done, int ms = 10000)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && clock.ElapsedMilliseconds < ms)
		{
			System.Threading.Thread.Sleep(17);
			Wait(0);
		}
	}

	public static void Do(params string[] commands)
	{
		foreach (var c in commands)
		{
			Program.Command(c);
		}
	}

	public static string Scene => SceneManager.GetActiveScene().name;

	public static string Show => Program.Show();

	public static T Get<T>(string name) where T : Component
	{
		return EngineHost.Objects.Where(go => go.name == name).Select(go => go.GetComponent<T>()).First(c => null != c);
	}

	public static bool Open_(string popup) => Get<Animator>(popup).GetBool("open");
}
