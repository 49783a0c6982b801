// Stand-in for the Unity engine (not Unity's code): the object model. Objects, components and their
// life cycle as Unity documents them; Player.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal string m_Name = string.Empty;
		[NonSerialized] internal bool m_Destroyed;

		public string name
		{
			get { Component c = this as Component; return c is null ? m_Name : c.gameObject.m_Name; }
			set { Component c = this as Component; if (c is null) m_Name = value; else c.gameObject.m_Name = value; }
		}

		/// <summary>A destroyed object equals null, as in Unity.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.m_Destroyed, bNull = b is null || b.m_Destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o is null) && !o.m_Destroyed; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_Destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Clones a GameObject tree, or the tree of a component, with its components and their
		/// serialized fields; references into the tree point at the clone's own parts.</summary>
		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Player.s_Deferred++;
			GameObject clone;
			try
			{
				clone = CloneTree(source, null, map);
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields((Component)pair.Key, (Component)pair.Value, map);
				clone.name = source.name + "(Clone)";
			}
			finally
			{
				Player.s_Deferred--;
			}
			clone.transform.RefreshTree();
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform, s = source.transform;
			t.SetParent(parent, false);
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			foreach (Component c in source.m_Components)
				if (!(c is Transform))
					map[c] = go.AddComponent(c.GetType());
			foreach (Transform child in s.m_Children)
				CloneTree(child.gameObject, t, map);
			return go;
		}

		/// <summary>Engine components copy all their state; scripts copy their public fields, as Unity
		/// serializes them. Private script fields keep the values their constructor gave.</summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
			{
				bool engine = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(engine || f.IsPublic))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (!(o is null))
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Array array = value as Array;
			if (array == null)
				return value;
			Array copy = (Array)array.Clone();
			for (int i = 0; i < copy.Length; i++)
				copy.SetValue(Remap(copy.GetValue(i), map), i);
			return copy;
		}

		/// <summary>Removes a component, or a GameObject with its children, at the end of the frame or
		/// after the delay.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj)
				Player.s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		/// <summary>Keeps the object's whole tree when another level loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.m_Persistent = true;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_Persistent;
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name)
		{
			m_Name = name;
			Player.s_Objects.Add(this);
			transform = AddComponent<Transform>();
		}

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && !m_Destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>Wakes, enables or disables the components of this object and its children.</summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			transform.RefreshTree();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Player.s_Components.Add(c);
			c.Refresh();
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in m_Components)
				if (c is T)
					return (T)c;
			return null;
		}

		public T[] GetComponents<T>() where T : Component { return m_Components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> found = new List<T>();
			Collect(transform, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> found) where T : Component
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
				return;
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform child in t.m_Children)
				Collect(child, includeInactive, found);
		}

		/// <summary>Calls the method on every script of this object; one that takes no argument is called
		/// without it.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy)
				return;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (!(b is null) && !b.Invoke(methodName, new object[] { value }))
					b.Invoke(methodName);
			}
		}

		/// <summary>The first active object of that name.</summary>
		public static GameObject Find(string name)
		{
			return Player.s_Objects.Find(o => o.m_Name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return m_GameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { m_GameObject.SendMessage(methodName, value); }

		/// <summary>Brings the life-cycle calls up to date with the object's state.</summary>
		internal virtual void Refresh() { }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { if (m_Enabled != value) { m_Enabled = value; Refresh(); } } }
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Enabled2, m_Started;
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Awake when the object is first active, then OnEnable and OnDisable on each change;
		/// deferred while a scene or a clone is being put together.</summary>
		internal override void Refresh()
		{
			if (Player.s_Deferred > 0 || m_Destroyed)
				return;
			bool active = gameObject.activeInHierarchy;
			if (active && !m_Awoken)
			{
				m_Awoken = true;
				Invoke("Awake");
			}
			bool on = active && m_Enabled && !m_Destroyed;
			if (on == m_Enabled2)
				return;
			m_Enabled2 = on;
			Invoke(on ? "OnEnable" : "OnDisable");
		}

		internal bool Live { get { return m_Enabled2 && !m_Destroyed; } }

		/// <summary>Calls a method of this script by name, as Unity calls its messages. An exception is
		/// reported and the frame goes on.</summary>
		internal bool Invoke(string method, params object[] args)
		{
			MethodInfo m = Find(GetType(), method, args.Length);
			if (m == null || (args.Length == 1 && args[0] != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])))
				return false;
			try
			{
				m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static MethodInfo Find(Type type, string name, int parameters)
		{
			lock (s_Methods)
			{
				if (s_Methods.TryGetValue((type, name, parameters), out MethodInfo found))
					return found;
				for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length == parameters)
							found = m;
				return s_Methods[(type, name, parameters)] = found;
			}
		}

		/// <summary>Runs the coroutine at once up to its first yield.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			Player.s_Coroutines.Add(c);
			c.Resume();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.m_Done = true;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	/// <summary>Resumes after null (the next frame), WaitForSeconds (scaled time), a WWW once done, or
	/// another Coroutine once it ends. It stops with its object's deactivation or destruction.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour m_Owner;
		readonly IEnumerator m_Routine;
		internal bool m_Done;
		int m_Frame;
		float m_Until;
		object m_Wait;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

		internal void Tick()
		{
			if (m_Done)
				return;
			if (!m_Owner || !m_Owner.gameObject.activeInHierarchy)
			{
				m_Done = true;
				return;
			}
			WWW www = m_Wait as WWW;
			Coroutine other = m_Wait as Coroutine;
			bool ready = m_Wait is WaitForSeconds ? Time.time >= m_Until
				: !(www is null) ? www.isDone
				: !(other is null) ? other.m_Done
				: Time.frameCount > m_Frame;
			if (ready)
				Resume();
		}

		internal void Resume()
		{
			try
			{
				m_Done = !m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				m_Done = true;
				Debug.LogException(e);
			}
			if (m_Done)
				return;
			m_Wait = m_Routine.Current;
			m_Frame = Time.frameCount;
			WaitForSeconds wait = m_Wait as WaitForSeconds;
			if (wait != null)
				m_Until = Time.time + wait.m_Seconds;
		}
	}

	public static class Debug
	{
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
	}
}
