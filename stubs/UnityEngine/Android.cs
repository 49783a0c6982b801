// Stand-in for the Unity engine (not Unity's code): the Java bridge. There is no Android here, so a
// Java class is the C# class of the same full name, and its methods are called by reflection.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly object m_Object;
		internal readonly Type m_Type;

		internal AndroidJavaObject(object target, Type type) { m_Object = target; m_Type = type; }

		public void Call(string methodName, params object[] args)
		{
			m_Type.InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, m_Object, args);
		}

		/// <summary>A static field or property of the class; an object comes wrapped.</summary>
		public T GetStatic<T>(string fieldName)
		{
			object value = m_Type.InvokeMember(fieldName, BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static, null, null, null);
			if (typeof(T) == typeof(AndroidJavaObject))
				value = new AndroidJavaObject(value, value.GetType());
			return (T)value;
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(null, Lookup(className)) { }

		static Type Lookup(string className)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
			if (type == null)
				throw new Exception("java.lang.ClassNotFoundException: " + className);
			return type;
		}
	}
}
