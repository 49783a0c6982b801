// Stand-in for the Unity engine (not Unity's code): cameras, sprites, texts, sounds and particles.
// Nothing is drawn or heard; their state is kept for the game and the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>An orthographic camera looking along +z.</summary>
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>Screen z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unitsPerPixel = 2f * orthographicSize / Screen.height;
			Vector3 offset = new Vector3((p.x - Screen.width / 2f) * unitsPerPixel, (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
			return transform.position + transform.rotation * offset;
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float pixelsPerUnit = Screen.height / (2f * orthographicSize);
			Vector3 offset = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(offset.x * pixelsPerUnit + Screen.width / 2f, offset.y * pixelsPerUnit + Screen.height / 2f, offset.z);
		}
	}

	public sealed class SpriteRenderer : Component
	{
		public Color color = Color.white;
		public int sortingLayerID;
		public int sortingOrder;
	}

	public sealed class Font : Object { }

	public sealed class TextMesh : Component
	{
		public string text = string.Empty;
		public Color color = Color.white;
	}

	public sealed class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	/// <summary>There is no sound device: each clip played is listed in Played, muted or not.</summary>
	public sealed class AudioSource : Behaviour
	{
		public static readonly List<string> Played = new List<string>();
		public float volume = 1f;
		public float pitch = 1f;
		public bool mute;
		public void PlayOneShot(AudioClip clip) { Played.Add(clip.name); }
	}

	public sealed class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public float startSize = 1f;
		public bool enableEmission = true;
	}
}
