// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour, Transform):
// not the engine, just enough for the scripts to run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// Values that Instantiate must copy instead of sharing (e.g. UnityEvent listeners).
	internal interface ICopyOnInstantiate { object Copy(); }

	public class Object
	{
		internal bool _destroyed;
		string _name;
		public virtual string name { get => _name; set => _name = value; }
		internal virtual bool IsDestroyed => _destroyed;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return EngineHost.CloneTree(go, null);
			if (original is Component c)
			{
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				EngineHost.CloneTree(c.gameObject, map);
				return (Object)map[c];
			}
			var copy = (Object)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		/// <summary>
		/// Here destruction happens at once and OnDestroy is never sent. Unity delays the actual
		/// destruction until after the current Update loop and calls OnDestroy on the destroyed
		/// scripts.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go)
			{
				EngineHost.DeactivateTree(go);
				EngineHost.MarkDestroyed(go);
				go.transform.Detach();
			}
			else if (obj is Component c)
			{
				EngineHost.Disable(c);
				c._destroyed = true;
				c._go._components.RemoveAll(x => ReferenceEquals(x, c));
				if (c is MonoBehaviour m) EngineHost.StopAll(m);
			}
			else obj._destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			go.transform.Root.gameObject._ddol = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true, _asset, _ddol;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			// Every new GameObject gets a RectTransform here, whereas Unity gives a new GameObject
			// a plain Transform.
			if (withTransform) _components.Add(new RectTransform { _go = this });
			EngineHost.Register(this);
		}

		public Transform transform => (Transform)_components[0];
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent._go.activeInHierarchy);

		internal bool IsAsset
		{
			get
			{
				for (var t = transform; t != null; t = t._parent) if (t._go._asset) return true;
				return false;
			}
		}
		// Awake/OnEnable may run on it now.
		internal bool IsLive => !_destroyed && !IsAsset && !EngineHost._building;

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			EngineHost.HierarchyChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c._go = this;
			_components.Add(c);
			if (IsLive && activeInHierarchy) EngineHost.Enable(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components) if (c is T t) return t;
			return default;
		}
		public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
		public Component GetComponent(Type type)
		{
			foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		/// <summary>
		/// The whole name is compared, so a '/'-separated path only matches an object literally
		/// given that name. Unity's GameObject.Find treats '/' as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (var go in EngineHost._objects)
				if (null != name && !go._destroyed && go.name == name && go.activeInHierarchy && !go.IsAsset) return go;
			return null;
		}

		// Calls every method of that name (any visibility) on this object's scripts.
		public void SendMessage(string methodName, object value = null)
		{
			// A method name that no script defines is silently ignored here. Unity's SendMessage,
			// with its default RequireReceiver option, logs an error when nothing receives the
			// message.
			foreach (var c in _components.ToArray()) EngineHost.Call(c, methodName, value);
		}
	}

	public class Component : Object
	{
		internal GameObject _go;
		internal bool _awoken, _started, _onEnabled;
		internal override bool IsDestroyed => _destroyed || _go == null || _go._destroyed;

		public GameObject gameObject => _go;
		public Transform transform => _go.transform;
		public override string name { get => _go.name; set => _go.name = value; }

		public T GetComponent<T>() => _go.GetComponent<T>();
		public Component GetComponent(Type type) => _go.GetComponent(type);
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t._parent)
				if (t._go.activeInHierarchy && t._go.GetComponent<T>() is T found) return found;
			return default;
		}
		public void SendMessage(string methodName, object value = null) => _go.SendMessage(methodName, value);

		// Copy made by Instantiate; components holding mutable reference state override it.
		internal virtual Component CloneComponent() => (Component)MemberwiseClone();
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (!_awoken || !_go.activeInHierarchy) return;
				if (value) EngineHost.Enable(this); else EngineHost.Disable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { _owner = this };
			co._stack.Push(routine);
			EngineHost._coroutines.Add(co);
			EngineHost.Step(co);
			return co;
		}
	}

	public class Transform : Component
	{
		internal Transform _parent;
		internal List<Transform> _children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		internal Transform Root => _parent == null ? this : _parent.Root;

		public Transform parent { get => _parent; set => SetParent(value); }
		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];

		// World position: the parent's position plus the local one (rotation and scale are not applied).
		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.position + localPosition;
			set => localPosition = _parent == null ? value : value - _parent.position;
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool was = _go.activeInHierarchy;
			var world = position;
			Detach();
			if (p != null)
			{
				_parent = p;
				p._children.Add(this);
			}
			if (worldPositionStays) position = world;
			EngineHost.HierarchyChanged(_go, was);
		}
		internal void Detach()
		{
			_parent?._children.RemoveAll(x => ReferenceEquals(x, this));
			_parent = null;
		}

		// A direct child by name, or a path of child names separated by '/'.
		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (var part in n.Split('/'))
			{
				Transform next = null;
				foreach (var c in cur._children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition
		{
			// Here anchoredPosition is just localPosition. In Unity it is the pivot's offset from
			// the anchor reference point, so it generally differs from localPosition.
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
	}
}
