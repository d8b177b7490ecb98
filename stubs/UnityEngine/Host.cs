// Stand-in for the Unity engine's player loop, coroutine scheduler and scene manager: not the engine, just
// enough for the scripts to run. EngineHost is the host side: tests and the example drive frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static List<string> OpenedURLs = new List<string>();
		public static bool QuitRequested;
		public static List<string> Log = new List<string>();

		internal static readonly List<GameObject> _objects = new List<GameObject>();   // creation order
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Action> _later = new List<Action>();
		internal static bool _building;   // a scene build: Awake/OnEnable wait until it ends
		static int _phase;                 // step of the running frame, 0 between frames

		/// <summary>
		/// Of the per-frame messages, only Start, Update, LateUpdate and OnPostRender are sent
		/// here, and nothing steps physics. Unity also runs FixedUpdate at its fixed time step
		/// before Update.
		/// </summary>
		public static void Frame(float dt = 1f / 60f)
		{
			Time.deltaTime = dt;
			Input.BeginFrame();
			_phase = 1;
			var later = _later.ToArray();
			_later.Clear();
			foreach (var a in later)
			{
				try { a(); } catch (Exception e) { LogException(e); }
			}
			_phase = 2;
			foreach (var c in Components())
				if (!c._started && Active(c)) { c._started = true; Call(c, "Start"); }
			_phase = 3;
			foreach (var c in Components()) if (c._started && Active(c)) Call(c, "Update");
			_phase = 4;
			Resume(false);
			_phase = 5;
			foreach (var c in Components()) if (c._started && Active(c)) Call(c, "LateUpdate");
			_phase = 6;
			foreach (var go in _objects.ToArray())
				if (go._components.Exists(c => c is Camera && c is Behaviour b && b.enabled && Active(c)))
					foreach (var c in go._components.ToArray()) if (Active(c)) Call(c, "OnPostRender");
			_phase = 7;
			Resume(true);
			_phase = 8;
			LoadPendingScene();
			_phase = 0;
			Input.EndFrame();
			Time._time += dt;
			Time.frameCount++;
			_objects.RemoveAll(g => g._destroyed);
			_coroutines.RemoveAll(c => c._done);
		}

		public static void Run(float seconds)
		{
			double end = Time._time + seconds - 1e-6;
			while (Time._time < end) Frame();
		}

		// Scene objects alive now, in creation order (not assets).
		public static IEnumerable<GameObject> Objects => _objects.FindAll(g => !g._destroyed && !g.IsAsset);

		public static void Later(Action a) => _later.Add(a);

		public static void MarkAsset(GameObject go) => go._asset = true;

		public static void Click() => Input._clickPending = true;
		public static void Back() => Input._keysPending.Add(KeyCode.Escape);

		// The app goes to the background (true) or comes back (false): OnApplicationPause on every active script.
		public static void Pause(bool paused)
		{
			foreach (var c in Components()) if (Active(c)) Call(c, "OnApplicationPause", paused);
		}

		// The app closes: OnApplicationQuit on every active script, then PlayerPrefs are written.
		public static void Close()
		{
			foreach (var c in Components()) if (Active(c)) Call(c, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		public static void Reset()
		{
			foreach (var go in _objects) MarkDestroyed(go);
			_objects.Clear();
			_coroutines.Clear();
			_later.Clear();
			_building = false;
			_phase = 0;
			SceneManager._pending = null;
			SceneManager._active = default;
			Input.EndFrame();
			Input._clickPending = Input._upNext = Input._held = false;
			Input._keysPending.Clear();
			Time._time = 0;
			Time.frameCount = 0;
			Time.deltaTime = 1f / 60f;
			OpenedURLs.Clear();
			QuitRequested = false;
			Log.Clear();
			PlayerPrefs._data = null;
		}

		internal static void Register(GameObject go) => _objects.Add(go);

		internal static void LogException(Exception e)
		{
			var line = "Exception: " + e;
			Log.Add(line);
			Console.Error.WriteLine(line);
		}

		static IEnumerable<Component> Components()
		{
			foreach (var go in _objects.ToArray())
				if (!go._destroyed)
					foreach (var c in go._components.ToArray()) yield return c;
		}

		static bool Active(Component c) =>
			c._awoken && !c.IsDestroyed && c._go.activeInHierarchy && !c._go.IsAsset && (!(c is Behaviour b) || b.enabled);

		// ---- lifecycle ----

		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		static MethodInfo FindMethod(Type type, string name)
		{
			if (_methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
			return _methods[(type, name)] = m;
		}

		// Calls a script's message method (any visibility, no parameter or one); an IEnumerator result runs as a coroutine.
		internal static void Call(Component c, string name, object arg = null)
		{
			if (!(c is MonoBehaviour mb)) return;
			var m = FindMethod(c.GetType(), name);
			if (m == null) return;
			object r;
			try { r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return; }
			if (r is IEnumerator routine) mb.StartCoroutine(routine);
		}

		internal static void Enable(Component c)
		{
			if (c.IsDestroyed || !c._go.activeInHierarchy) return;
			if (!c._awoken) { c._awoken = true; Call(c, "Awake"); }
			if (c.IsDestroyed || !c._go.activeInHierarchy || c._onEnabled || (c is Behaviour b && !b.enabled)) return;
			c._onEnabled = true;
			Call(c, "OnEnable");
		}

		internal static void Disable(Component c)
		{
			if (!c._onEnabled) return;
			c._onEnabled = false;
			Call(c, "OnDisable");
		}

		internal static void ActivateTree(GameObject go)
		{
			if (!go.IsLive || !go.activeInHierarchy) return;
			foreach (var c in go._components.ToArray()) Enable(c);
			foreach (var t in go.transform._children.ToArray()) ActivateTree(t._go);
		}

		internal static void DeactivateTree(GameObject go)
		{
			foreach (var c in go._components.ToArray())
			{
				Disable(c);
				if (c is MonoBehaviour m) StopAll(m);
			}
			foreach (var t in go.transform._children.ToArray()) DeactivateTree(t._go);
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now) ActivateTree(go); else DeactivateTree(go);
		}

		internal static void MarkDestroyed(GameObject go)
		{
			go._destroyed = true;
			foreach (var c in go._components)
			{
				c._destroyed = true;
				if (c is MonoBehaviour m) StopAll(m);
			}
			foreach (var t in go.transform._children) MarkDestroyed(t._go);
		}

		// ---- Instantiate ----

		static readonly HashSet<Type> _coreTypes = new HashSet<Type>
		{
			typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform)
		};

		internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			map ??= new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var comps = new List<Component>();
			var root = CopyNode(src, null, map, comps);
			root.name = src.name + "(Clone)";
			foreach (var c in comps)
				for (var t = c.GetType(); !_coreTypes.Contains(t); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var v = f.GetValue(c);
						var n = Remap(v, map);
						if (!ReferenceEquals(v, n)) f.SetValue(c, n);
					}
			ActivateTree(root);
			return root;
		}

		static GameObject CopyNode(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> comps)
		{
			var go = new GameObject(src.name, false) { _activeSelf = src._activeSelf };
			map[src] = go;
			foreach (var c in src._components)
			{
				var k = c.CloneComponent();
				k._go = go;
				k._destroyed = k._awoken = k._started = k._onEnabled = false;
				if (k is Transform t)
				{
					t._parent = parent;
					t._children = new List<Transform>();
					parent?._children.Add(t);
				}
				go._components.Add(k);
				map[c] = k;
				comps.Add(k);
			}
			foreach (var ch in src.transform._children.ToArray()) CopyNode(ch._go, go.transform, map, comps);
			return go;
		}

		// A field value of a copied component: own copies of events, arrays and lists; references into the copied tree
		// point at the copies.
		static object Remap(object v, Dictionary<object, object> map)
		{
			switch (v)
			{
				case ICopyOnInstantiate cp: return cp.Copy();
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case Array a when a.Rank == 1:
					var b = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++) b.SetValue(Remap(a.GetValue(i), map), i);
					return b;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) copy.Add(Remap(e, map));
					return copy;
			}
			return v;
		}

		// ---- coroutines ----

		internal static void StopAll(MonoBehaviour m)
		{
			foreach (var co in _coroutines) if (ReferenceEquals(co._owner, m)) co._done = true;
		}

		// Runs a coroutine until its next wait (nested IEnumerators run inside it).
		internal static void Step(Coroutine co)
		{
			while (!co._done)
			{
				if (co._stack.Count == 0) { co._done = true; return; }
				var top = co._stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { LogException(e); co._done = true; return; }
				if (!more) { co._stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator nested) { co._stack.Push(nested); continue; }
				co._wait = y;
				bool inFrame = _phase > 0;
				co._ready = y is WaitForEndOfFrame ? (inFrame && _phase >= 7 ? Time.frameCount + 1 : Time.frameCount)
					: (inFrame ? Time.frameCount + 1 : Time.frameCount);
				if (y is WaitForSeconds w) co._until = Time._time + w.m_Seconds;
				return;
			}
		}

		static void Resume(bool endOfFrame)
		{
			foreach (var co in _coroutines.ToArray())
			{
				if (co._done) continue;
				if (co._owner.IsDestroyed || !co._owner._go.activeInHierarchy) { co._done = true; continue; }
				if (Time.frameCount < co._ready || (co._wait is WaitForEndOfFrame) != endOfFrame) continue;
				bool ready = co._wait switch
				{
					WaitForSeconds _ => Time._time >= co._until - 1e-6,
					AsyncOperation op => op.isDone,
					Coroutine c => c._done,
					_ => true
				};
				if (ready) Step(co);
			}
		}

		// ---- scenes ----

		static void LoadPendingScene()
		{
			if (SceneManager._pending == null) return;
			var scene = new Scene { name = SceneManager._pending };
			SceneManager._pending = null;
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && go.transform._parent == null && !go._ddol && !go._asset) Object.Destroy(go);
			SceneManager._active = scene;
			_building = true;
			try { SceneManager.RaiseLoaded(scene); }
			finally { _building = false; }
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && !go.IsAsset && go.activeInHierarchy)
					foreach (var c in go._components.ToArray()) Enable(c);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _wait;
		internal int _ready;
		internal double _until;
		internal bool _done;
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		internal static string _pending;
		internal static Scene _active;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		/// <summary>
		/// RaiseLoaded always reports LoadSceneMode.Single, because this stub has no additive
		/// loading. Unity passes the mode the load actually used.
		/// </summary>
		internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

		// Takes effect at the end of the current frame.
		public static void LoadScene(string sceneName) => _pending = sceneName;
		/// <summary>
		/// Until the first LoadScene completes, this returns a default Scene whose name is null. In
		/// Unity there is always a loaded active scene to report.
		/// </summary>
		public static Scene GetActiveScene() => _active;
	}
}
