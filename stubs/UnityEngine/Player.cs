// Stand-in for the Unity engine (not Unity's code): the player loop that a host steps frame by
// frame at a fixed step, with Time, Input, Screen, Application, Resources and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>Not part of Unity: what the host calls to play the game. Each frame is 0.02 s of
	/// unscaled time, with one physics step per 0.02 s of scaled time. Downloads are awaited
	/// between frames, so a run is repeatable.</summary>
	public static class Player
	{
		public const float FrameTime = 0.02f;
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Component> s_Components = new List<Component>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		internal static int s_Deferred;
		static readonly Dictionary<int, KeyValuePair<string, Action>> s_Scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static int s_LoadLevel = -1;
		static float s_FixedTime;

		/// <summary>Registers the builder that puts scene index together as objects.</summary>
		public static void AddScene(int index, string name, Action build)
		{
			s_Scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		/// <summary>Clears the world, time and input, reads PlayerPrefs from its file and loads scene 0.</summary>
		public static void Start()
		{
			foreach (GameObject o in s_Objects.ToArray())
				o.m_Destroyed = true;
			foreach (Component c in s_Components)
				c.m_Destroyed = true;
			s_Objects.Clear();
			s_Components.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			s_LoadLevel = -1;
			Physics2D.s_Contacts.Clear();
			AudioSource.Played.Clear();
			Input.Clear();
			Time.timeScale = 1;
			Time.time = Time.realtimeSinceStartup = s_FixedTime = 0;
			Time.frameCount = 0;
			PlayerPrefs.Load();
			Load(0);
		}

		/// <summary>What the player does when the application quits: PlayerPrefs are written.</summary>
		public static void Quit() { PlayerPrefs.Save(); }

		static void Load(int index)
		{
			foreach (GameObject o in s_Objects.ToArray())
				if (!o.transform.root.gameObject.m_Persistent && !o.m_Destroyed)
					DestroyNow(o);
			int first = s_Objects.Count;
			s_Deferred++;
			Application.loadedLevelName = s_Scenes[index].Key;
			try
			{
				s_Scenes[index].Value();
			}
			finally
			{
				s_Deferred--;
			}
			foreach (GameObject o in s_Objects.GetRange(first, s_Objects.Count - first))
				foreach (Component c in o.m_Components.ToArray())
					c.Refresh();
		}

		internal static void LoadLevel(int index) { s_LoadLevel = index; }

		static MonoBehaviour[] Scripts() { return s_Components.OfType<MonoBehaviour>().ToArray(); }

		static void Call(string method)
		{
			foreach (MonoBehaviour b in Scripts())
				if (b.Live && b.m_Started)
					b.Invoke(method);
		}

		/// <summary>One frame: Start, fixed steps with physics, mouse messages, Update, coroutines,
		/// animation, LateUpdate, then destruction and level loading.</summary>
		public static void Step()
		{
			Time.frameCount++;
			Time.realtimeSinceStartup += FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.NextFrame();
			WWW.AwaitPending();

			foreach (MonoBehaviour b in Scripts())
				if (b.Live && !b.m_Started)
				{
					b.m_Started = true;
					b.Invoke("Start");
				}

			float frameDelta = Time.deltaTime;
			while (s_FixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
			{
				s_FixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Call("FixedUpdate");
				Animation.Step(true);
				Physics2D.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;

			if (Input.GetMouseButtonDown(0))
				Physics2D.SendMouseDown();
			Call("Update");
			foreach (Coroutine c in s_Coroutines.ToArray())
				c.Tick();
			s_Coroutines.RemoveAll(c => c.m_Done);
			Animation.Step(false);
			Call("LateUpdate");

			foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
				if (d.Value <= Time.time)
				{
					s_Destroys.Remove(d);
					if (d.Key is GameObject)
						DestroyNow((GameObject)d.Key);
					else if (d.Key)
						DestroyNow((Component)d.Key);
				}
			if (s_LoadLevel >= 0)
			{
				int index = s_LoadLevel;
				s_LoadLevel = -1;
				Load(index);
			}
		}

		/// <summary>Steps the frames of that many seconds of unscaled time.</summary>
		public static void Run(float seconds)
		{
			for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--)
				Step();
		}

		static void DestroyNow(GameObject o)
		{
			if (o.m_Destroyed)
				return;
			foreach (Transform child in o.transform.m_Children.ToArray())
				DestroyNow(child.gameObject);
			foreach (Component c in o.m_Components.ToArray())
				DestroyNow(c);
			o.m_Destroyed = true;
			s_Objects.Remove(o);
			if (!(o.transform.m_Parent is null))
				o.transform.m_Parent.m_Children.Remove(o.transform);
		}

		static void DestroyNow(Component c)
		{
			c.m_Destroyed = true;
			MonoBehaviour b = c as MonoBehaviour;
			if (!(b is null) && b.m_Enabled2)
				b.Invoke("OnDisable");
			c.gameObject.m_Components.Remove(c);
			s_Components.Remove(c);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; }
		public static float fixedDeltaTime { get { return Player.FrameTime; } }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Set by the host between frames; a press or release shows in the next frame.</summary>
	public static class Input
	{
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly HashSet<string> s_Held = new HashSet<string>(), s_Now = new HashSet<string>(), s_Before = new HashSet<string>();
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; }
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static void SetAxis(string name, float value) { s_Axes[name] = value; }
		/// <summary>Holds or releases a button; mouse buttons are named "mouse 0" and so on.</summary>
		public static void SetButton(string name, bool down) { if (down) s_Held.Add(name); else s_Held.Remove(name); }

		public static float GetAxis(string name) { return s_Axes.TryGetValue(name, out float v) ? v : 0; }
		public static float GetAxisRaw(string name) { return GetAxis(name); }
		public static bool GetButton(string name) { return s_Now.Contains(name); }
		public static bool GetButtonDown(string name) { return s_Now.Contains(name) && !s_Before.Contains(name); }
		public static bool GetButtonUp(string name) { return !s_Now.Contains(name) && s_Before.Contains(name); }
		public static bool GetMouseButton(int button) { return GetButton("mouse " + button); }
		public static bool GetMouseButtonDown(int button) { return GetButtonDown("mouse " + button); }
		public static bool GetMouseButtonUp(int button) { return GetButtonUp("mouse " + button); }

		internal static void NextFrame()
		{
			s_Before.Clear();
			s_Before.UnionWith(s_Now);
			s_Now.Clear();
			s_Now.UnionWith(s_Held);
		}

		internal static void Clear()
		{
			s_Axes.Clear();
			s_Held.Clear();
			s_Now.Clear();
			s_Before.Clear();
			touches = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		/// <summary>At the end of the frame, destroys what DontDestroyOnLoad did not keep and builds the scene.</summary>
		public static void LoadLevel(int index) { Player.LoadLevel(index); }
		/// <summary>There is no browser: the address is printed.</summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
	}

	public static class Resources
	{
		/// <summary>Every live object of the type, active or not.</summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Player.s_Objects.Cast<Object>().Concat(Player.s_Components).OfType<T>().ToArray();
		}
	}

	/// <summary>Kept in a JSON file: its path is PlayerPrefs.Path, by default the PLAYERPREFS setting
	/// or PlayerPrefs.json in the working folder. Read at start, written by Save and at quit.</summary>
	public static class PlayerPrefs
	{
		public static string Path = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.json";
		static Dictionary<string, JsonElement> s_Values = new Dictionary<string, JsonElement>();

		internal static void Load()
		{
			s_Values = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path)) : new Dictionary<string, JsonElement>();
		}

		public static void Save() { File.WriteAllText(Path, JsonSerializer.Serialize(s_Values)); }

		static void Set(string key, object value) { s_Values[key] = JsonSerializer.SerializeToElement(value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

		// A key keeps one type; reading it as another type gives the default.
		static bool Get(string key, JsonValueKind kind, out JsonElement e) { return s_Values.TryGetValue(key, out e) && e.ValueKind == kind; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, JsonValueKind.Number, out JsonElement e) && e.TryGetInt32(out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return Get(key, JsonValueKind.Number, out JsonElement e) ? e.GetSingle() : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Get(key, JsonValueKind.String, out JsonElement e) ? e.GetString() : defaultValue; }
	}
}
