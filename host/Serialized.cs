using System;
using System.Reflection;

namespace Bs.Host
{
	////-- serialized
	////
	//// purpose: what Unity's scene loader gives a script component before any of its messages run: every field the
	//// serializer keeps (public or [SerializeField], not static, readonly or [NonSerialized]) holds a value, so a
	//// string is "", an array or a List<T> is empty and a [Serializable] class is an instance, down to 7 levels
	internal static class Serialized
	{
		/// <summary>
		/// Recursion depth cap. The target is depth 0, so a self-referencing [Serializable] class
		/// gets at most seven nested levels instead of recursing forever.
		/// </summary>
		private const int DepthLimit = 7;

		public static T Fill<T>(T target) where T : class
		{
			Fill(target, 0);
			return target;
		}

		private static void Fill(object target, int depth)
		{
			// Base classes are walked one at a time because DeclaredOnly returns only the fields
			// each level declares itself. Private fields of a base class are visible only this
			// way.
			for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				// Stops at the first type from the UnityEngine assembly, so fields of
				// MonoBehaviour and its bases are never touched.
				if (type.Assembly == typeof(UnityEngine.Object).Assembly)
				{
					break;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (!field.IsPublic && !field.IsDefined(typeof(UnityEngine.SerializeField), false))
					{
						continue;
					}
					object value = field.GetValue(target);
					Type fieldType = field.FieldType;
					// A field that already holds a value keeps it. Only null fields get a default.
					if (value == null)
					{
						value = NewValue(fieldType, depth);
						// Types with no default here, such as delegates, UnityEngine.Object
						// references or multi-rank arrays, stay null.
						if (value == null)
						{
							continue;
						}
						field.SetValue(target, value);
					}
					// Existing instances are also descended into, so a prefilled object still gets
					// its own null fields filled.
					if (IsSerializableClass(fieldType) && depth < DepthLimit)
					{
						Fill(value, depth + 1);
					}
				}
			}
		}

		private static object NewValue(Type type, int depth)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (IsSerializableClass(type) && depth < DepthLimit)
			{
				// true allows a non-public parameterless constructor, which IsSerializableClass
				// accepts as well.
				return Activator.CreateInstance(type, true);
			}
			return null;
		}

		private static bool IsSerializableClass(Type type)
		{
			if (!type.IsClass || type.IsAbstract || type.IsArray || type.IsGenericType)
			{
				return false;
			}
			if (typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.Namespace != null && type.Namespace.StartsWith("System"))
			{
				return false;
			}
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace != null && type.Namespace.StartsWith("UnityEngine"));
		}
	}
}
