// Stand-in for the Unity engine (not Unity's code): Transform, the position, rotation, scale and
// hierarchy of a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// The parent's scale is multiplied axis by axis whatever the child's local rotation,
			// so a child turned 90° under a parent stretched along x still reports x stretched.
			// Unity's lossyScale follows the turned axes instead. SetParent keeps world scale by
			// dividing by this same product.
			get { return m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
			return m_Parent is null ? v : m_Parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * ((m_Parent is null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition);
			return new Vector3(v.x / m_LocalScale.x, v.y / m_LocalScale.y, v.z / m_LocalScale.z);
		}

		/// <summary>Setting keeps the world position, rotation and scale.</summary>
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public Transform root { get { return m_Parent is null ? this : m_Parent.root; } }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (!(m_Parent is null))
				m_Parent.m_Children.Remove(this);
			m_Parent = newParent;
			if (!(newParent is null))
				newParent.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 p = newParent is null ? Vector3.one : newParent.lossyScale;
				m_LocalScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
			RefreshTree();
		}

		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }

		/// <summary>The direct child of that name, active or not.</summary>
		public Transform FindChild(string name) { return m_Children.Find(c => c.name == name); }

		/// <summary>Brings the life cycle of every component below this one up to date.</summary>
		internal void RefreshTree()
		{
			foreach (Component c in gameObject.m_Components.ToArray())
				c.Refresh();
			foreach (Transform child in m_Children.ToArray())
				child.RefreshTree();
		}
	}
}
