// Stand-in for the Unity engine's basic services and value types (Time, Input, Screen, Application, Debug,
// PlayerPrefs, Vector/Color/Quaternion, attributes, yield instructions): not the engine, just enough for the
// scripts to run. Time is game time, advanced by EngineHost.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		internal static double _time;
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float time => (float)_time;
		/// <summary>
		/// Same as game time in this stub. In Unity it counts real seconds since startup and keeps
		/// running while the game is paused.
		/// </summary>
		public static float realtimeSinceStartup => (float)_time;
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		internal static bool _clickPending, _upNext, _held, _down, _up;
		internal static readonly HashSet<KeyCode> _keysPending = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>();

		internal static void BeginFrame()
		{
			if (_upNext) { _upNext = _held = false; _up = true; }
			if (_clickPending) { _clickPending = false; _down = _held = _upNext = true; }
			_keysDown.UnionWith(_keysPending);
			_keysPending.Clear();
		}
		internal static void EndFrame()
		{
			_down = _up = false;
			_keysDown.Clear();
		}

		/// <summary>
		/// Only button 0 can ever be down in this stub, while Unity tracks the other mouse buttons
		/// too.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && _down;
		public static bool GetMouseButtonUp(int button) => button == 0 && _up;
		public static bool GetMouseButton(int button) => button == 0 && _held;
		public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
		/// <summary>
		/// Always the screen centre here (667, 375 for the 1334 by 750 screen), unlike Unity, which
		/// gives the pointer's position.
		/// </summary>
		public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes in this stub. In Unity they follow the window or the device's screen.
		/// </summary>
		public static int width => 1334;
		public static int height => 750;
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppContext.BaseDirectory, "save");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		/// <summary>
		/// Only recorded in EngineHost.OpenedURLs, while Unity opens the URL in a browser or app.
		/// </summary>
		public static void OpenURL(string url) => EngineHost.OpenedURLs.Add(url);
		public static void Quit()
		{
			EngineHost.Close();
			EngineHost.QuitRequested = true;
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The operating system's description here, not the device model Unity reports.
		/// </summary>
		public static string deviceModel => RuntimeInformation.OSDescription;
	}

	public static class Debug
	{
		static void Write(string line)
		{
			EngineHost.Log.Add(line);
			if (Environment.GetEnvironmentVariable("GAME_DEBUG") == "1") Console.Error.WriteLine(line);
		}
		public static void Log(object message) => Write(message?.ToString());
		public static void LogWarning(object message) => Write("Warning: " + message);
		public static void LogError(object message) => Write("Error: " + message);
	}

	public static class Random
	{
		static readonly System.Random _random = new System.Random();
		/// <summary>
		/// Drawn from System.Random, which never returns 1, unlike Unity's Random.value, whose
		/// range includes 1.
		/// </summary>
		public static float value => (float)_random.NextDouble();
	}

	// Kept in memory; read from and written to "PlayerPrefs.json" in persistentDataPath.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> _data;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Data
		{
			get
			{
				if (_data != null) return _data;
				_data = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
					foreach (var kind in doc.RootElement.EnumerateObject())
						foreach (var p in kind.Value.EnumerateObject())
							_data[p.Name] = kind.Name == "int" ? p.Value.GetInt32() : kind.Name == "float" ? p.Value.GetSingle() : p.Value.GetString();
				}
				return _data;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Data[key] = value;
		public static void SetFloat(string key, float value) => Data[key] = value;
		public static void SetString(string key, string value) => Data[key] = value;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void DeleteKey(string key) => Data.Remove(key);
		public static void DeleteAll() => Data.Clear();

		public static void Save()
		{
			var store = new Dictionary<string, Dictionary<string, object>>
			{
				["int"] = new Dictionary<string, object>(), ["float"] = new Dictionary<string, object>(), ["string"] = new Dictionary<string, object>()
			};
			foreach (var kv in Data) store[kv.Value is int ? "int" : kv.Value is float ? "float" : "string"][kv.Key] = kv.Value;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color white => new Color(1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f);
		public static Color red => new Color(1f, 0f, 0f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => a * d;
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) : this(x, y, 0f) { }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	}

	// Rotations as in Unity: Euler angles in degrees, applied z, then x, then y.
	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
		public static Quaternion Euler(float x, float y, float z)
		{
			const float h = MathF.PI / 360f;
			var qx = new Quaternion(MathF.Sin(x * h), 0f, 0f, MathF.Cos(x * h));
			var qy = new Quaternion(0f, MathF.Sin(y * h), 0f, MathF.Cos(y * h));
			var qz = new Quaternion(0f, 0f, MathF.Sin(z * h), MathF.Cos(z * h));
			return qy * qx * qz;
		}

		public Vector3 eulerAngles
		{
			get
			{
				const float d = 180f / MathF.PI;
				float sx = Math.Clamp(2f * (w * x - y * z), -1f, 1f);
				float ax = MathF.Asin(sx), ay, az;
				if (MathF.Abs(sx) < 0.9999f)
				{
					ay = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
					az = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				}
				else
				{
					ay = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
					az = 0f;
				}
				static float Wrap(float deg) => (deg % 360f + 360f) % 360f;
				return new Vector3(Wrap(ax * d), Wrap(ay * d), Wrap(az * d));
			}
			set => this = Euler(value);
		}
	}

	public static class Mathf
	{
		public static float Min(float a, float b) => a < b ? a : b;
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// Waits while keepWaiting is true (checked once a frame).
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool _isDone;
		public bool isDone
		{
			get => _isDone;
			internal set { _isDone = value; if (value) progress = 1f; }
		}
		public float progress { get; internal set; }
	}
}
