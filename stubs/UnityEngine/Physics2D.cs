// Stand-in for the Unity engine (not Unity's code): a plain 2D physics of overlaps and velocities,
// with no solver and no gravity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		/// <summary>Degrees per second.</summary>
		public float angularVelocity;
		public bool isKinematic;
		public float mass = 1f;
		public float inertia = 1f;
		public Vector2 centerOfMass;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			velocity = velocity + force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}

		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			angularVelocity += torque / inertia * Mathf.Rad2Deg * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public abstract Bounds bounds { get; }
		internal abstract bool OverlapPoint(Vector2 p);

		/// <summary>The body that carries this collider: its own or its nearest parent's.</summary>
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; !(t is null); t = t.parent)
					if (t.GetComponent<Rigidbody2D>())
						return t.GetComponent<Rigidbody2D>();
				return null;
			}
		}

		internal bool Takes { get { return enabled && gameObject.activeInHierarchy && !m_Destroyed; } }

		/// <summary>The sum of the velocities of the bodies that carry it.</summary>
		internal Vector2 Velocity
		{
			get
			{
				Vector2 v = Vector2.zero;
				for (Transform t = transform; !(t is null); t = t.parent)
					if (t.GetComponent<Rigidbody2D>())
						v = v + t.GetComponent<Rigidbody2D>().velocity;
				return v;
			}
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		public override Bounds bounds
		{
			get
			{
				Vector3 lo = new Vector3(float.MaxValue, float.MaxValue), hi = new Vector3(float.MinValue, float.MinValue);
				for (int i = 0; i < 4; i++)
				{
					Vector3 c = transform.TransformPoint(new Vector3(offset.x + size.x * ((i & 1) - 0.5f), offset.y + size.y * ((i >> 1) - 0.5f)));
					lo = new Vector3(Mathf.Min(lo.x, c.x), Mathf.Min(lo.y, c.y));
					hi = new Vector3(Mathf.Max(hi.x, c.x), Mathf.Max(hi.y, c.y));
				}
				Vector3 centre = (lo + hi) / 2f;
				centre.z = transform.position.z;
				return new Bounds(centre, new Vector3(hi.x - lo.x, hi.y - lo.y));
			}
		}

		internal override bool OverlapPoint(Vector2 p)
		{
			Vector3 local = transform.InverseTransformPoint(p);
			return Mathf.Abs(local.x - offset.x) <= size.x / 2f && Mathf.Abs(local.y - offset.y) <= size.y / 2f;
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }

		public override Bounds bounds
		{
			get { float r = WorldRadius; return new Bounds(transform.TransformPoint(offset), new Vector3(2 * r, 2 * r)); }
		}

		internal override bool OverlapPoint(Vector2 p) { return ((Vector2)transform.TransformPoint(offset) - p).magnitude <= WorldRadius; }
	}

	public class Collision2D
	{
		/// <summary>The other object's collider.</summary>
		public Collider2D collider { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
	}

	public struct JointMotor2D
	{
		/// <summary>Degrees per second.</summary>
		public float motorSpeed;
		public float maxMotorTorque;
	}

	public struct JointSuspension2D
	{
		public float dampingRatio;
	}

	public sealed class WheelJoint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public bool useMotor;
		public JointSuspension2D suspension;
		JointMotor2D m_Motor;

		/// <summary>Setting the motor turns it on.</summary>
		public JointMotor2D motor { get { return m_Motor; } set { m_Motor = value; useMotor = true; } }
	}

	public static class Physics2D
	{
		internal static readonly HashSet<(Collider2D, Collider2D)> s_Contacts = new HashSet<(Collider2D, Collider2D)>();

		static Collider2D[] Colliders() { return Player.s_Components.OfType<Collider2D>().Where(c => c.Takes).ToArray(); }

		/// <summary>Fills results with the colliders under the point, triggers included; returns how many.</summary>
		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
		{
			int n = 0;
			foreach (Collider2D c in Colliders())
				if (n < results.Length && c.OverlapPoint(point))
					results[n++] = c;
			return n;
		}

		/// <summary>OnMouseDown goes to the objects whose colliders the mouse went down on, seen through
		/// each active camera.</summary>
		internal static void SendMouseDown()
		{
			// Unity sends OnMouseDown only to the nearest collider a camera's ray hits. Here every
			// object with a collider under the point gets it, once per object even if several
			// cameras see it.
			HashSet<GameObject> hit = new HashSet<GameObject>();
			foreach (Camera cam in Player.s_Components.OfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray())
			{
				Vector2 point = cam.ScreenToWorldPoint(Input.mousePosition);
				foreach (Collider2D c in Colliders())
					if (c.OverlapPoint(point) && hit.Add(c.gameObject))
						c.gameObject.SendMessage("OnMouseDown");
			}
		}

		/// <summary>Motors turn their wheels, turning wheels on solid ground roll their car, bodies move
		/// by their velocities, then contacts that start or end send their messages.</summary>
		internal static void Step(float dt)
		{
			foreach (WheelJoint2D j in Player.s_Components.OfType<WheelJoint2D>().ToArray())
				if (j.isActiveAndEnabled && j.useMotor && j.connectedBody)
					j.connectedBody.angularVelocity = j.motor.motorSpeed;

			foreach ((Collider2D a, Collider2D b) in s_Contacts.ToArray())
				foreach ((Collider2D wheel, Collider2D other) in new[] { (a, b), (b, a) })
				{
					CircleCollider2D circle = wheel as CircleCollider2D;
					Rigidbody2D spin = circle ? circle.GetComponent<Rigidbody2D>() : null;
					if (spin && spin.angularVelocity != 0 && !a.isTrigger && !b.isTrigger && circle.Takes && other.Takes)
					{
						// Unity rolls a car through wheel friction in its solver. Here the first
						// Rigidbody2D under the wheel's root, inactive ones included, gets its x
						// velocity set straight from the spin, and y is kept: 180 degrees per
						// second on a wheel of world radius 0.5 gives -1.57.
						Rigidbody2D car = circle.transform.root.GetComponentsInChildren<Rigidbody2D>(true)[0];
						car.velocity = new Vector2(-spin.angularVelocity * Mathf.Deg2Rad * circle.WorldRadius, car.velocity.y);
					}
				}

			foreach (Rigidbody2D body in Player.s_Components.OfType<Rigidbody2D>().ToArray())
				if (!body.isKinematic && body.gameObject.activeInHierarchy)
				{
					body.transform.position = body.transform.position + (Vector3)(body.velocity * dt);
					body.transform.rotation = Quaternion.Euler(0, 0, body.angularVelocity * dt) * body.transform.rotation;
				}

			Collider2D[] all = Colliders();
			Bounds[] bounds = all.Select(c => c.bounds).ToArray();
			bool[] carried = all.Select(c => (bool)c.attachedRigidbody).ToArray();
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < all.Length; i++)
				for (int k = i + 1; k < all.Length; k++)
					if ((carried[i] || carried[k]) && Overlap(bounds[i], bounds[k]) && all[i].transform.root != all[k].transform.root)
						now.Add((all[i], all[k]));
			// Only Enter and Exit are sent; Unity also sends the Stay messages every step while a
			// contact lasts, which this stub never does.
			foreach ((Collider2D a, Collider2D b) in now.Where(p => !s_Contacts.Contains(p)).ToArray())
				Send(a, b, "Enter");
			foreach ((Collider2D a, Collider2D b) in s_Contacts.Where(p => !now.Contains(p)).ToArray())
				if (a && b)
					Send(a, b, "Exit");
			s_Contacts.Clear();
			s_Contacts.UnionWith(now);
		}

		/// <summary>Bounds overlap in x and y; z plays no part in 2D.</summary>
		static bool Overlap(Bounds a, Bounds b)
		{
			// Contacts come from axis-aligned world bounds, so a circle or a rotated box touches
			// over its whole bounding rectangle, where Unity tests the shapes themselves.
			Vector3 alo = a.min, ahi = a.max, blo = b.min, bhi = b.max;
			return alo.x <= bhi.x && ahi.x >= blo.x && alo.y <= bhi.y && ahi.y >= blo.y;
		}

		static void Send(Collider2D a, Collider2D b, string phase)
		{
			if (a.isTrigger || b.isTrigger)
			{
				a.gameObject.SendMessage("OnTrigger" + phase + "2D", b);
				b.gameObject.SendMessage("OnTrigger" + phase + "2D", a);
				return;
			}
			Vector2 v = a.Velocity - b.Velocity;
			a.gameObject.SendMessage("OnCollision" + phase + "2D", new Collision2D { collider = b, relativeVelocity = v });
			b.gameObject.SendMessage("OnCollision" + phase + "2D", new Collision2D { collider = a, relativeVelocity = v * -1f });
		}
	}
}
