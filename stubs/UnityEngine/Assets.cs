// Stand-in for the Unity engine's assets (Resources, textures, sprites, audio, animator, camera): not the engine,
// just enough for the scripts to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		// <ResourcesRoot>/<path>.<any extension>, or null.
		static string Find(string path)
		{
			string full = Path.Combine(EngineHost.ResourcesRoot, path);
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			return Directory.EnumerateFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		}

		public static T Load<T>(string path) where T : Object
		{
			string f = Find(path);
			if (f == null) return null;
			byte[] b = File.ReadAllBytes(f);
			Type t = typeof(T);
			Object o = null;
			if (t == typeof(TextAsset)) o = new TextAsset(b);
			else if (t == typeof(AudioClip)) o = AudioClip.FromWav(b);
			else if (t == typeof(Texture2D) || t == typeof(Sprite))
			{
				var tex = new Texture2D(2, 2);
				if (tex.LoadImage(b)) o = t == typeof(Texture2D) ? tex : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			if (o is null) return null;
			o.name = Path.GetFileNameWithoutExtension(f);
			return (T)o;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			var r = new ResourceRequest();
			EngineHost.Later(() => { r.asset = Load<T>(path); r.isDone = true; });
			return r;
		}

		// Nothing is held here beyond what the scripts reference, so this only completes at the next frame.
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			EngineHost.Later(() => op.isDone = true);
			return op;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object
	{
		internal TextAsset(byte[] b) { bytes = b; }
		public byte[] bytes { get; }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Reads the size from a PNG (IHDR) or JPEG (SOF) header; false for other bytes.
		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = Be(data, 16, 4);
				height = Be(data, 20, 4);
				return true;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
			for (int i = 2; i + 9 < data.Length;)
			{
				if (data[i] != 0xFF) return false;
				int m = data[i + 1];
				if (m == 0xFF) { i++; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					height = Be(data, i + 5, 2);
					width = Be(data, i + 7, 2);
					return true;
				}
				i += 2 + Be(data, i + 2, 2);
			}
			return false;
		}

		static int Be(byte[] b, int at, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = (v << 8) | b[at + i];
			return v;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		// Length = data chunk bytes / byte rate of the fmt chunk; null for bytes that are not a WAV file.
		internal static AudioClip FromWav(byte[] b)
		{
			if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
			int byteRate = 0;
			for (int i = 12; i + 8 <= b.Length;)
			{
				string id = Encoding.ASCII.GetString(b, i, 4);
				int size = BitConverter.ToInt32(b, i + 4);
				if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
				else if (id == "data" && byteRate > 0) return new AudioClip { length = (float)Math.Min(size, b.Length - i - 8) / byteRate };
				i += 8 + size + (size & 1);
			}
			return null;
		}
	}

	// No sound is made: a clip counts as playing for its length in game time (a looping Play until Stop),
	// and every clip started is kept in Played for the host to read.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public readonly List<AudioClip> Played = new List<AudioClip>();
		float _end = float.MinValue;
		bool _looping;

		public bool isPlaying { get { return _looping || Time.time < _end; } }

		public void Play()
		{
			if (clip == null) return;
			_looping = loop;
			Begin(clip);
		}

		public void PlayOneShot(AudioClip c)
		{
			if (c != null) Begin(c);
		}

		public void Stop()
		{
			_looping = false;
			_end = float.MinValue;
		}

		void Begin(AudioClip c)
		{
			Played.Add(c);
			_end = Math.Max(_end, Time.time + c.length);
		}
	}

	public class AudioListener : Behaviour { }

	// Parameters only: bools and ints by name (no state machine).
	public class Animator : Behaviour
	{
		Dictionary<string, int> _p = new Dictionary<string, int>();

		public void SetBool(string name, bool value) { _p[name] = value ? 1 : 0; }
		public bool GetBool(string name) { return _p.TryGetValue(name, out int v) && v != 0; }
		public void SetInteger(string name, int value) { _p[name] = value; }
		public int GetInteger(string name) { return _p.TryGetValue(name, out int v) ? v : 0; }

		internal override Component CloneComponent()
		{
			var a = (Animator)base.CloneComponent();
			a._p = new Dictionary<string, int>(_p);
			return a;
		}
	}

	// An orthographic camera of Unity's default size 5: the screen height spans 10 world units around its position.
	public class Camera : Behaviour
	{
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float k = 10f / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * k, c.y + (p.y - Screen.height / 2f) * k, c.z + p.z);
		}
	}
}
