// Stand-in for the Unity engine (UnityEngine): Object and UnityException. Objects get an instance id; a destroyed
// object compares equal to null (Destroy takes effect at the end of the frame); Instantiate deep-copies a GameObject
// hierarchy as Unity's serialisation would (references inside the copy point at the copies) or copies an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}
	}

	public class Object
	{
		private static int sNextInstanceId;

		private int mInstanceId;
		private string mName = "";
		internal bool IsDestroyed;
		internal bool IsDestroyPending;
		internal bool IsDying;

		public Object()
		{
			Register();
		}

		private void Register()
		{
			mInstanceId = ++sNextInstanceId;
		}

		public string name
		{
			get
			{
				Component component = this as Component;
				return (component != null && component.mGameObject != null) ? component.mGameObject.name : mName;
			}
			set
			{
				Component component = this as Component;
				if (component != null && component.mGameObject != null) { component.mGameObject.name = value; }
				else { mName = value; }
			}
		}

		public int GetInstanceID()
		{
			return mInstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		#region Fake null
		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.IsDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) { return xNull && yNull; }
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) { return false; }
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return mInstanceId;
		}
		#endregion

		#region Destroy, find
		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.IsDestroyPending) { return; }
			GameObject go = (obj as GameObject) ?? (obj as Component)?.gameObject;
			if (go != null && go.IsPrefab)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			obj.IsDestroyPending = true;
			Player.PendingDestroys.Add(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		////-- a root object moves to the scene that loads never unload
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = (target as GameObject) ?? (target as Component)?.gameObject;
			if (IsNull(go)) { return; }
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			if (!go.IsPrefab) { go.MoveToScene(SceneManagement.SceneManager.DontDestroyScene); }
		}

		////-- components on live, active objects (disabled components too); prefabs are not in a scene
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Player.GameObjects)
			{
				if (go.IsDestroyed || go.IsPrefab || !go.activeInHierarchy) { continue; }
				if (go is T) { found.Add((T)(Object)go); }
				foreach (Component component in go.Components)
				{
					if (component is T) { found.Add((T)(Object)component); }
				}
			}
			return found.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return (found.Length > 0) ? found[0] : null;
		}
		#endregion

		#region Instantiate
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Clone(original, parent, worldPositionStays);
		}

		private static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (IsNull(original)) { throw new ArgumentException("The Object you want to instantiate is null."); }
			GameObject source = (original as GameObject) ?? (original as Component)?.gameObject;
			Cloner cloner = new Cloner();
			if (source == null)
			{
				Object asset = (Object)cloner.NewInstance(original.GetType());
				cloner.CopyFields(original, asset, original.GetType());
				asset.mName = original.mName + "(Clone)";
				return asset;
			}

			Player.BeginDeferredActivation();
			try
			{
				GameObject copy = cloner.CopyHierarchy(source, null);
				cloner.CopyAllComponentFields();
				copy.name = source.name + "(Clone)";
				Transform copyT = copy.transform;
				if (parent != null && worldPositionStays)
				{
					copyT.localPosition = source.transform.position;
					copyT.localRotation = source.transform.rotation;
					copyT.localScale = source.transform.lossyScale;
				}
				if (parent != null) { copyT.SetParent(parent, worldPositionStays); }
				return cloner.Map(original);
			}
			finally
			{
				Player.EndDeferredActivation();
			}
		}

		////-- Unity's serialisation: project scripts copy public and [SerializeField] fields of serialisable types, the
		////-- engine's own classes copy everything; [Serializable] plain classes, arrays and lists are copied by value,
		////-- engine objects inside the copied hierarchy are remapped to their copies, all others stay shared
		private sealed class Cloner
		{
			private static readonly Assembly sEngine = typeof(Object).Assembly;
			private readonly Dictionary<object, object> mMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			private readonly List<Component> mSources = new List<Component>();

			internal Object Map(Object original)
			{
				return (Object)mMap[original];
			}

			internal object NewInstance(Type type)
			{
				if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					return Activator.CreateInstance(type, true);
				}
				object instance = RuntimeHelpers.GetUninitializedObject(type);
				if (instance is Object) { ((Object)instance).Register(); }
				return instance;
			}

			internal GameObject CopyHierarchy(GameObject source, Transform parent)
			{
				GameObject copy = new GameObject(source.name);
				mMap[source] = copy;
				copy.CopySettingsFrom(source);
				Transform sourceT = source.transform;
				if (sourceT is RectTransform) { copy.AddComponent(typeof(RectTransform)); }
				Transform copyT = copy.transform;
				if (parent != null) { copyT.SetParent(parent, false); }
				// Only local position, rotation and scale are carried over for each Transform.
				// Transform components are skipped in the loop below, and CopyFields stops at
				// Transform, so any other RectTransform state, such as anchors, pivot or size, is
				// not copied, unlike in Unity's clone.
				copyT.localPosition = sourceT.localPosition;
				copyT.localRotation = sourceT.localRotation;
				copyT.localScale = sourceT.localScale;
				mMap[sourceT] = copyT;
				foreach (Component component in source.Components)
				{
					if (component is Transform) { continue; }
					mMap[component] = copy.AddComponentInstance(component.GetType());
					mSources.Add(component);
				}
				for (int i = 0; i < sourceT.childCount; i++)
				{
					CopyHierarchy(sourceT.GetChild(i).gameObject, copyT);
				}
				return copy;
			}

			internal void CopyAllComponentFields()
			{
				foreach (Component source in mSources)
				{
					Component copy = (Component)mMap[source];
					if (source is Behaviour) { ((Behaviour)copy).mEnabled = ((Behaviour)source).mEnabled; }
					CopyFields(source, copy, source.GetType());
				}
			}

			internal void CopyFields(object source, object copy, Type type)
			{
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
					&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				{
					bool isEngine = t.Assembly == sEngine;
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!isEngine && !IsSerialized(field)) { continue; }
						field.SetValue(copy, CopyValue(field.GetValue(source)));
					}
				}
			}

			private static bool IsSerialized(FieldInfo field)
			{
				if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) { return false; }
				if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) { return false; }
				Type type = field.FieldType;
				if (type.IsArray) { return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType()); }
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) { return IsSerializable(type.GetGenericArguments()[0]); }
				return IsSerializable(type);
			}

			private static bool IsSerializable(Type type)
			{
				if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) { return true; }
				if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsArray) { return false; }
				return type.Assembly == sEngine || (IsProjectSerializable(type) && !type.IsGenericType);
			}

			////-- a [Serializable] type of the project (the runtime's own are not serialised by Unity)
			private static bool IsProjectSerializable(Type type)
			{
				return type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
			}

			////-- values that hold nothing to remap are copied as they are
			private static bool IsPlain(Type type)
			{
				return type.IsPrimitive || type.IsEnum || type == typeof(string) || (type.IsValueType && type.Assembly == sEngine);
			}

			private object CopyValue(object value)
			{
				if (value == null) { return null; }
				Object engineObject = value as Object;
				if (engineObject != null)
				{
					object copied;
					return mMap.TryGetValue(engineObject, out copied) ? copied : value;
				}
				Type type = value.GetType();
				if (IsPlain(type)) { return value; }
				object existing;
				// A plain class object reached a second time maps to its first copy, so fields
				// that shared one instance still share one copy. Unity's serialisation stores
				// [Serializable] plain classes inline, so each such field would get its own
				// separate copy there.
				if (!type.IsValueType && mMap.TryGetValue(value, out existing)) { return existing; }

				if (type.IsArray && type.GetArrayRank() == 1)
				{
					Array source = (Array)value;
					Array copy = (Array)source.Clone();
					mMap[value] = copy;
					if (!IsPlain(type.GetElementType()))
					{
						for (int i = 0; i < copy.Length; i++) { copy.SetValue(CopyValue(source.GetValue(i)), i); }
					}
					return copy;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					IList copy = (IList)Activator.CreateInstance(type);
					mMap[value] = copy;
					foreach (object item in (IList)value) { copy.Add(CopyValue(item)); }
					return copy;
				}
				if ((type.Assembly == sEngine || IsProjectSerializable(type)) && !typeof(Delegate).IsAssignableFrom(type))
				{
					object copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : NewInstance(type);
					if (!type.IsValueType) { mMap[value] = copy; }
					CopyFields(value, copy, type);
					return copy;
				}
				return value;
			}
		}
		#endregion
	}
}
