// Stand-in for the Unity engine's events (UnityEngine.Events): not the engine, just enough for the scripts to run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Listeners run in the order added; Invoke runs a snapshot, so one added meanwhile runs from the next Invoke.
	public abstract class UnityEventBase : ICopyOnInstantiate
	{
		internal List<Delegate> calls = new List<Delegate>();

		public void RemoveAllListeners() { calls.Clear(); }

		object ICopyOnInstantiate.Copy()
		{
			var c = (UnityEventBase)MemberwiseClone();
			c.calls = new List<Delegate>(calls);
			return c;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in calls.ToArray()) a(arg0, arg1); }
	}
}
