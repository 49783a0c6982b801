// Stand-in for the Unity engine (not Unity's code): curves and the legacy Animation component.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>Keys added with AddKey get smooth tangents; before the first key and after the last
	/// the curve keeps their values.</summary>
	public sealed class AnimationCurve
	{
		internal readonly List<Keyframe> m_Keys = new List<Keyframe>();

		/// <summary>Returns the key's index, or -1 where a key already stands at that time.</summary>
		public int AddKey(float time, float value)
		{
			int i = m_Keys.FindIndex(k => k.time >= time);
			if (i >= 0 && m_Keys[i].time == time)
				return -1;
			if (i < 0)
				i = m_Keys.Count;
			m_Keys.Insert(i, new Keyframe(time, value));
			return i;
		}

		float Slope(int i)
		{
			Keyframe a = m_Keys[Math.Max(i - 1, 0)], b = m_Keys[Math.Min(i + 1, m_Keys.Count - 1)];
			return (b.value - a.value) / (b.time - a.time);
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Count == 0)
				return 0;
			if (m_Keys.Count == 1 || time <= m_Keys[0].time)
				return m_Keys[0].value;
			int i = m_Keys.FindIndex(k => k.time > time);
			if (i < 0)
				return m_Keys[m_Keys.Count - 1].value;
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * Slope(i - 1) * dt
				+ (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * Slope(i) * dt;
		}
	}

	public sealed class AnimationClip : Object
	{
		public bool legacy;
		internal readonly Dictionary<(string, string), AnimationCurve> m_Curves = new Dictionary<(string, string), AnimationCurve>();

		/// <summary>Animates a Transform property (localPosition.x, localRotation.w, ...) of the object
		/// at the path relative to the animated one ("" is the object itself).</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			m_Curves[(relativePath, propertyName)] = curve;
		}

		/// <summary>Flips the sign of rotation keys that would turn the long way from the key before.</summary>
		public void EnsureQuaternionContinuity()
		{
			foreach (string path in m_Curves.Keys.Select(k => k.Item1).Distinct().ToArray())
			{
				AnimationCurve[] q = "xyzw".Select(c => m_Curves.TryGetValue((path, "localRotation." + c), out AnimationCurve curve) ? curve : null).ToArray();
				if (q.Contains(null))
					continue;
				for (int i = 1; i < q[0].m_Keys.Count; i++)
				{
					float dot = q.Sum(c => c.m_Keys[i].value * c.m_Keys[i - 1].value);
					if (dot < 0)
						foreach (AnimationCurve c in q)
							c.m_Keys[i] = new Keyframe(c.m_Keys[i].time, -c.m_Keys[i].value);
				}
			}
		}
	}

	/// <summary>Legacy Animation: once played, each frame (each physics step with animatePhysics) it
	/// sets the transforms at the clip's paths from its curves at the time since Play.</summary>
	public sealed class Animation : Behaviour
	{
		public bool playAutomatically = true;
		public bool animatePhysics;
		readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
		AnimationClip m_Playing;
		float m_Time;

		public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; }

		public bool Play(string animation)
		{
			if (!m_Clips.TryGetValue(animation, out m_Playing))
				return false;
			m_Time = 0;
			Apply();
			return true;
		}

		internal static void Step(bool physics)
		{
			foreach (Animation a in Player.s_Components.OfType<Animation>().ToArray())
				if (a.m_Playing != null && a.isActiveAndEnabled && a.animatePhysics == physics)
				{
					a.m_Time += Time.deltaTime;
					a.Apply();
				}
		}

		void Apply()
		{
			foreach (IGrouping<string, KeyValuePair<(string, string), AnimationCurve>> target in m_Playing.m_Curves.GroupBy(c => c.Key.Item1))
			{
				Transform t = target.Key.Length == 0 ? transform : transform.FindChild(target.Key);
				if (!t)
					continue;
				Dictionary<string, float> v = target.ToDictionary(c => c.Key.Item2, c => c.Value.Evaluate(m_Time));
				Vector3 p = t.localPosition;
				Quaternion r = t.localRotation;
				float f;
				if (v.TryGetValue("localPosition.x", out f)) p.x = f;
				if (v.TryGetValue("localPosition.y", out f)) p.y = f;
				if (v.TryGetValue("localRotation.x", out f)) r.x = f;
				if (v.TryGetValue("localRotation.y", out f)) r.y = f;
				if (v.TryGetValue("localRotation.z", out f)) r.z = f;
				if (v.TryGetValue("localRotation.w", out f)) r.w = f;
				t.localPosition = p;
				t.localRotation = r.normalized;
			}
		}
	}
}
