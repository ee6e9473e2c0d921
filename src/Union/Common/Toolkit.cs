using UnityEngine;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif


namespace Union.Common
{
    /// <summary>
    /// A common usefull class which contains some useful methods such as:
    /// - IsNullOrEmpty, IsNull,
    /// - CreateOrReplaceAsset,
    /// - typical GetComponents + parsing + time and text formatting
    /// - etc.
    /// </summary>
    public static partial class Toolkit
    {
        #region Data Get/Parse/Format

        /// <summary> Split char: begin symbol. Default value is '['. </summary>
        public static char SplitCharBegin = '[';

        /// <summary> Split char: end symbol. Default value is ']'. </summary>
        public static char SplitCharEnd = ']';

        /// <summary> Split char: separator symbol. Default value is '|'. </summary>
        public static char SplitCharSeparator = '|';

        /// <summary> Split chars array: default split chars. It has all begin, end and separate chars. </summary>
        public static char[] SplitChars = { SplitCharBegin, SplitCharEnd, SplitCharSeparator };

        /// <summary> Text and number split char: split symbol. Default value is '~'. </summary>
        public static char TextAndTildedNumberSplitChar = '~';

        // <summary> Tilded split chars array: default split chars. It has only tilde splt char </summary>
        public static char[] TextAndTildedNumberSplitChars = { TextAndTildedNumberSplitChar };

        /// <summary> Comma split char: another split symbol. Default value is ','. </summary>
        public static char CommaSplitChar = ',';

        // <summary> Comma split chars array: default split chars. It has comma and semicolon split charts. </summary>
        public static char[] CommaSplitChars = { CommaSplitChar, ';' };

        /// <summary> Version dot char: split char for versions. Default value is '.' dot char. </summary>
        public static char VersionDot = '.';

        // <summary> Version split chars array: default split chars. It has only dot char. </summary>
        public static char[] VersionSplitChars = { VersionDot };

        /// <summary>
        /// Determines whether the specified value is null or empty.
        /// value can be null or string.Empty or default(T) or default value type values
        /// </summary>
        /// <returns>true if the specified value is null or empty; otherwise, false.</returns>
        /// <typeparam name="T">The type parameter.</typeparam>
        /// <param name="value">Value.</param>
        public static bool IsNullOrEmpty<T>(T value)
        {
            if (IsNull(value))
                return true;

            if (value is string)
                return string.IsNullOrEmpty(value as string);

            return value.Equals(default(T));
        }

        /// <summary> Determines whether the specified value is null. </summary>
        /// <returns>true if the specified value is null; otherwise, false.</returns>
        /// <typeparam name="T">The type parameter.</typeparam>
        /// <param name="value">Value.</param>
        public static bool IsNull<T>(T value)
        {
            if (value is ValueType)
                return false;
            else
                return System.Object.ReferenceEquals(null, value);
        }

        /// <summary> Creates an asset. If there is already an asset in specified path, it will be overriden. </summary>
        /// <returns>Created or replaced asset.</returns>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="asset">The asset to be created.</param>
        /// <param name="path">The path to be placed, relative to Assets directory.</param>
        public static T CreateOrReplaceAsset<T>(T asset, string path) where T : UnityEngine.Object
        {
#if UNITY_EDITOR
            T existingAsset = AssetDatabase.LoadAssetAtPath(path, typeof(T)) as T;

            if (existingAsset == null)
            {
                AssetDatabase.CreateAsset(asset, path);
                existingAsset = asset;
            }
            else
            {
                EditorUtility.CopySerialized(asset, existingAsset);
                AssetDatabase.SaveAssets();
                AssetDatabase.Refresh();
            }

            return existingAsset;
#else
            return (T)null;
#endif
        }
        #endregion

        #region Tree Components Operations

        /// <summary> Gets the name of the active Scene. </summary>
        /// <returns>The active scene's name.</returns>
        public static string GetActiveSceneName()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        /// <summary> Finds and gets the Scene's active top GameObjects. </summary>
        /// <returns>The scene's top objects.</returns>
        public static GameObject[] GetRootObjects()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        }


        /// <summary> Finds and gets the specified component type on one of top objects in Scene. </summary>
        /// <returns>Found component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        public static T GetRootComponent<T>() where T : Component
        {
            GameObject[] objs = GetRootObjects();

            foreach (GameObject obj in objs)
            {
                T comp = obj.GetComponent<T>();
                if (comp != null)
                    return comp;
            }
            return null;
        }

        /// <summary> Finds and gets the specified component type (and all of them) on one of top objects in Scene. </summary>
        /// <returns>The root components.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        public static T[] GetRootComponents<T>() where T : Component
        {
            GameObject[] objs = GetRootObjects();
            List<T> comps = new List<T>();
            foreach (GameObject obj in objs)
            {
                T comp = obj.GetComponent<T>();
                if (comp != null)
                    comps.Add(comp);
            }
            return comps.ToArray();
        }

        ///////

        /// <summary> Finds and gets the any parent objects's specified component type in Scene. </summary>
        /// <returns>Found component type component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="targetObject">The target object parent.</param>
        public static T GetAnyParent<T>(GameObject targetObject) where T : Component
        {
            if (targetObject == null)
                return null;

            return GetAnyParent<T>(targetObject.transform);
        }

        /// <summary> Finds and gets the any parent objects's specified component type in Scene. </summary>
        /// <returns>Found component type component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="target">The target Component.</param>
        public static T GetAnyParent<T>(this Component target) where T : Component
        {
            if (target == null)
                return null;

            Transform targetT = target.transform.parent;

            while (true)
            {
                if (targetT == null)
                {
                    break;
                }

                T comp = targetT.GetComponent<T>();
                if (comp != null)
                {
                    return comp;
                }

                targetT = targetT.parent;
            }
            return null;
        }

        //

        /// <summary> Finds and gets the Object's direct parent's specified component. </summary>
        /// <returns>Found component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="targetObject">The target child object.</param>
        public static T GetDirectParent<T>(GameObject targetObject) where T : Component
        {
            if (targetObject == null)
                return null;

            return GetDirectParent<T>(targetObject.transform);
        }

        /// <summary> Finds and gets the Component's direct parent's specified component. </summary>
        /// <returns>Found component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="target">The target child Component.</param>
        public static T GetDirectParent<T>(Component target) where T : Component
        {
            if (target == null)
                return null;

            Transform targetT = target.transform.parent;

            if (targetT == null)
                return null;

            return targetT.GetComponent<T>();
        }

        //

        /// <summary> Is any parent target object in parentObject at any depth. </summary>
        /// <returns>true if target object is any descendant of parent object. Otherwise false. </returns>
        /// <param name="targetObject">The target child object.</param>
        /// <param name="parentObject">The parent object that will be used to search for.</param>
        public static bool IsAnyParent(GameObject targetObject, GameObject parentObject)
        {
            if (parentObject == null)
                return false;

            return IsAnyParent(targetObject, parentObject.transform);
        }

        /// <summary> Is any parent target component in parentObject at any depth. </summary>
        /// <returns>true if target component is any descendant of parent object. Otherwise false. /// </returns>
        /// <param name="targetC">The target component.</param>
        /// <param name="parentObject">The parent object that will be used to search for.</param>
        public static bool IsAnyParent(Component targetC, GameObject parentObject)
        {
            if (parentObject == null)
                return false;

            return IsAnyParent(targetC, parentObject.transform);
        }

        /// <summary> Is any parent target component in parentObject at any depth. </summary>
        /// <returns>true if target component is any descendant of parent object. Otherwise false. /// </returns>
        /// <param name="targetC">The target component.</param>
        /// <param name="parentT">The parent transform that will be used to search for.</param>
        public static bool IsAnyParent(Component targetC, Transform parentT)
        {
            if (targetC == null)
                return false;

            return IsAnyParent(targetC.transform, parentT);
        }

        /// <summary> Is any parent target object in parentObject at any depth. </summary>
        /// <returns>true if target object is any descendant of parent object. Otherwise false. </returns>
        /// <param name="targetObject">The target child object.</param>
        /// <param name="parentT">The parent transform that will be used to search for.</param>
        public static bool IsAnyParent(GameObject targetObject, Transform parentT)
        {
            if (targetObject == null)
                return false;

            return IsAnyParent(targetObject.transform, parentT);
        }

        /// <summary> Is any parent target object in parentObject at any depth. </summary>
        /// <returns>true if target object is any descendant of parent object. Otherwise false. /// </returns>
        /// <param name="targetT">The target child transform.</param>
        /// <param name="parentT">The parent transform that will be used to search for.</param>
        public static bool IsAnyParent(Transform targetT, Transform parentT)
        {
            if (parentT == null || targetT == null)
                return false;

            while (true)
            {
                targetT = targetT.parent;
                if (targetT == parentT)
                    return true;
                if (targetT == null)
                    return false;
            }
        }


        ///////

        /// <summary> Finds and gets the Object's direct childrend's. </summary>
        /// <returns>Found components.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="targetObject">The target parent object.</param>
        public static T[] GetDirectChildren<T>(GameObject targetObject, bool includeInactives = true, bool isOrderingBySiblingIndex = false) where T : Component
        {
            if (targetObject == null)
                return null;

            return GetDirectChildren<T>(targetObject.transform, includeInactives, isOrderingBySiblingIndex);
        }

        /// <summary> Finds and gets the Component's direct childrens's. </summary>
        /// <returns>Found components.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="target">The target parent Component.</param>
        public static T[] GetDirectChildren<T>(Component target, bool includeInactives = true, bool isOrderingBySiblingIndex = false) where T : Component
        {
            List<T> comps = new List<T>();

            if (target == null)
                return comps.ToArray();

            if (isOrderingBySiblingIndex)
            {
                int maxCompIndex = 0;

                int l = target.transform.childCount;
                for (int i = 0; i < l; ++i)
                {
                    Transform childT = target.transform.GetChild(i);
                    if (!includeInactives && !childT.gameObject.activeSelf)
                        continue;

                    int index = childT.GetSiblingIndex();
                    if (index + 1 > maxCompIndex)
                        maxCompIndex = index + 1;
                }

                if (maxCompIndex <= 0)
                {
                    return comps.ToArray();
                }

                Transform[] orderedTs = new Transform[maxCompIndex];

                for (int i = 0; i < l; ++i)
                {
                    Transform childT = target.transform.GetChild(i);
                    if (!includeInactives && !childT.gameObject.activeSelf)
                        continue;

                    int index = childT.GetSiblingIndex();
                    orderedTs[index] = childT;
                }

                for (int i = 0; i < orderedTs.Length; i++)
                {
                    Transform childT = orderedTs[i];
                    if (childT == null)
                        continue;

                    T comp = childT.GetComponent<T>();
                    if (comp == null)
                        continue;

                    comps.Add(comp);
                }
            }
            else
            {
                int l = target.transform.childCount;
                for (int i = 0; i < l; ++i)
                {
                    Transform childT = target.transform.GetChild(i);
                    T comp = childT.GetComponent<T>();
                    if (comp == null)
                        continue;

                    if (!includeInactives && !comp.gameObject.activeSelf)
                        continue;

                    comps.Add(comp);
                }
            }
            return comps.ToArray();
        }


        /// <summary> Finds and gets the Object's direct childrend's specified component. Unity will throw an exception if there is more than one component of the target type as direct children. </summary>
        /// <returns>Found component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="targetObject">The target parent object.</param>
        public static T GetDirectChild<T>(GameObject targetObject, bool includeInactives = true) where T : Component
        {
            if (targetObject == null)
                return null;

            return GetDirectChild<T>(targetObject.transform, includeInactives);
        }

        /// <summary> Finds and gets the Component's direct childrend's specified component. Unity will throw an exception if there is more than one component of the target type as direct children. </summary>
        /// <returns>Found component.</returns>
        /// <typeparam name="T">The component type to be getted.</typeparam>
        /// <param name="target">The target parent Component.</param>
        public static T GetDirectChild<T>(Component target, bool includeInactives) where T : Component
        {
            if (target == null)
                return null;

            T result = null;

            int l = target.transform.childCount;
            for (int i = 0; i < l; ++i)
            {
                Transform childT = target.transform.GetChild(i);
                T comp = childT.GetComponent<T>();
                if (comp == null)
                    continue;

                if (!includeInactives && !comp.gameObject.activeSelf)
                    continue;

                if (result != null)
                    throw new UnityException("GetChild only works when only one instance in children!");

                result = comp;
            }
            return result;
        }

        /// <summary> Finds the child in direct childrens. </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent transform.</param>
        /// <param name="path">Path of searching child.</param>
        /// <param name="isPathPrefix">If set to <c>true</c>,path string will be prefix. Otherwise it is exact name.</param>
        public static Transform FindChild(Transform parent, string path, bool includeInactives = true, bool isPathPrefix = false)
        {
            if (parent == null)
                return null;

            if (string.IsNullOrEmpty(path))
                return parent;

            string otherPathForFurtherChilds = null;

            path = path.Trim();

            int l = path.IndexOf('/');
            if (l == 0)
                return FindChildInAnyDepth(parent, path.Substring(1), false);

            if (l > 0)
            {
                string firstPath = path.Substring(0, l).Trim();
                otherPathForFurtherChilds = path.Substring(l + 1);
                path = firstPath;
            }

            if (string.IsNullOrEmpty(path))
                return null;

            if (path[path.Length - 1] == '*')
            {
                isPathPrefix = true;
                path = path.Substring(0, path.Length - 1);
            }

            int childCount = parent.transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                Transform childT = parent.transform.GetChild(i);
                if (isPathPrefix)
                {
                    if (!childT.name.Trim().StartsWith(path))
                        continue;
                }
                else if (childT.name.Trim() != path)
                    continue;

                if (!string.IsNullOrEmpty(otherPathForFurtherChilds))
                {
                    return FindChild(childT, otherPathForFurtherChilds, includeInactives, false);
                }
                else
                    return childT;
            }

            return null;
        }

        /// <summary> Finds the child in direct childrens. </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="path">Path of searching child.</param>
        /// <param name="isPathPrefix">If set to <c>true</c>,path string will be prefix. Otherwise it is exact name.</param>
        public static GameObject FindChild(GameObject parentObject, string path, bool includeInactives = true, bool isPathPrefix = false)
        {
            if (parentObject == null)
                return null;

            Transform childT = FindChild(parentObject.transform, path, includeInactives, isPathPrefix);
            if (childT == null)
                return null;
            return childT.gameObject;
        }

        /// <summary> Finds the child of parent transform that has component, in direct childrens </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="path">Path of searching child.</param>
        /// <param name="isPathPrefix">If set to <c>true</c>,path string will be prefix. Otherwise it is exact name.</param>
        public static T FindChild<T>(this Transform parent, string path, bool includeInactives = true, bool isPathPrefix = false) where T : Component
        {
            Transform childT = FindChild(parent, path, includeInactives, isPathPrefix);
            if (childT == null)
                return null;

            T comp = childT.GetComponent<T>();
            return comp;
        }

        ///////

        /// <summary> Finds the child in any depth of children. </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="path">Path of searching child. This path can be name of child object.</param>
        /// <param name="isPathPrefix">If set to <c>true</c> path contains only prefix of child object name. Otherwise path is exact name of child object. Default value is <c>false</c></param>
        public static Transform FindChildInAnyDepth(Transform parent, string path, bool isPathPrefix = false)
        {
            if (parent == null)
                return null;

            if (string.IsNullOrEmpty(path))
                return null;

            if (path[path.Length - 1] == '*')
            {
                isPathPrefix = true;
                path = path.Substring(0, path.Length - 1);
            }

            path = path.Trim();

            int childCount = parent.transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                Transform childT = parent.transform.GetChild(i);

                if (isPathPrefix)
                {
                    if (childT.name.Trim().StartsWith(path))
                        return childT;
                }
                else
                {
                    if (childT.name.Trim() == path)
                        return childT;
                }

                childT = FindChildInAnyDepth(childT, path, isPathPrefix);
                if (childT != null)
                    return childT;
            }

            return null;
        }

        /// <summary> Finds the child in any depth of children. </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="path">Path of searching child. This path can be name of child object.</param>
        /// <param name="isPathPrefix">If set to <c>true</c> path contains only prefix of child object name. Otherwise path is exact name of child object. Default value is <c>false</c></param>
        public static GameObject FindChildInAnyDepth(GameObject parentObject, string name, bool isPathPrefix = false)
        {
            if (parentObject == null)
                return null;

            Transform childT = FindChildInAnyDepth(parentObject.transform, name, isPathPrefix);
            if (childT == null)
                return null;
            return childT.gameObject;
        }

        /// <summary> Finds the child in any depth of children. </summary>
        /// <returns>The child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="path">Path of searching child. This path can be name of child object.</param>
        /// <param name="isPathPrefix">If set to <c>true</c> path contains only prefix of child object name. Otherwise path is exact name of child object. Default value is <c>false</c></param>
        public static T FindChildInAnyDepth<T>(Transform parent, string name, bool isPathPrefix = false) where T : Component
        {
            Transform childT = FindChildInAnyDepth(parent, name, isPathPrefix);
            if (childT == null)
                return null;

            T comp = childT.GetComponent<T>();
            return comp;
        }

        ///////

        /// <summary> Finds children components of specified type in path. All given children will be added to children list. </summary>
        /// <returns>List of found components.</returns>
        /// <param name="parent">Parent transform.</param>
        /// <param name="path">Path of searching children.</param>
        /// <param name="children">List to be filled. If null, it will be created latter.</param>
        /// <param name="isPathPrefix">If set to <c>true</c>,path string will be prefix. Otherwise it is exact name of children.</param>
        public static List<T> FindChildren<T>(Transform parent, string path, bool includeInactives = true, List<T> children = null, bool isPathPrefix = false) where T : Component
        {
            if (children == null)
            {
                children = new List<T>();
            }

            if (parent == null)
                return children;

            if (string.IsNullOrEmpty(path))
                return children;

            string otherPathForFurtherChilds = null;
            path = path.Trim();

            int l = path.IndexOf('/');
            if (l >= 0)
            {
                string firstPath = path.Substring(0, l).Trim();
                otherPathForFurtherChilds = path.Substring(l + 1);
                path = firstPath;
            }

            if (string.IsNullOrEmpty(path))
                return children;

            if (path[path.Length - 1] == '*')
            {
                isPathPrefix = true;
                path = path.Substring(0, path.Length - 1);
            }

            int childCount = parent.transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                Transform childT = parent.transform.GetChild(i);

                if (isPathPrefix)
                {
                    if (!childT.name.Trim().StartsWith(path))
                        continue;
                }
                else
                {
                    if (childT.name.Trim() != path)
                        continue;
                }

                if (!string.IsNullOrEmpty(otherPathForFurtherChilds))
                {
                    children = FindChildren<T>(childT, otherPathForFurtherChilds, includeInactives, children, isPathPrefix);
                }
                else
                {
                    T comp = childT.GetComponent<T>();
                    if (comp == null)
                        continue;

                    children.Add(comp);
                }
            }
            return children;
        }
        #endregion

        #region Unity Independent
        public static T AddOneComponent<T>(this GameObject destObject) where T : Component
        {
            if (destObject == null)
                return null;

            T dest = destObject.GetComponent<T>();
            if (dest == null) // there is no existing component of same type in destination prefab
                dest = destObject.AddComponent<T>();

            return dest;
        }

        public static T AddOneComponent<T>(this Component other) where T : Component
        {
            if (other == null)
                return null;

            T dest = other.GetComponent<T>();
            if (dest == null) // there is no existing component of same type in destination prefab
                dest = other.gameObject.AddComponent<T>();

            return dest;
        }

        public static T GetCopyOf<T>(T source, GameObject destObject) where T : Component
        {
            if (source == null || destObject == null)
                return null;

            // Get type of component to be copied
            Type type = source.GetType();

            T dest = destObject.GetComponent(type) as T;
            if (dest == null) // there is no existing component of same type in destination prefab
                dest = destObject.AddComponent(type) as T;

            BindingFlags prop = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

            // Copy all field values.
            FieldInfo[] fields = type.GetFields(prop);
            foreach (FieldInfo field in fields)
            {
                field.SetValue(dest, field.GetValue(source));
            }

            // Copy all writable property values.
            PropertyInfo[] props = type.GetProperties(prop);
            foreach (PropertyInfo propInfo in props)
            {
                if (propInfo.CanWrite)
                {
                    try
                    {
                        propInfo.SetValue(dest, propInfo.GetValue(source, null), null);
                    }
                    catch
                    { }
                }
            }
            return dest;
        }

        /// <summary> Get the path from parent, to attach child. </summary>
        /// <returns>The path of child.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="child">Child.</param>
        /// <param name="pathTag">Path seperator char.</param>
        public static string GetPathOfChild(Transform parent, Transform child, string pathTag = "/")
        {
            if (parent == null || child == null)
                return null;

            if (parent == child)
                return null;

            var paths = new List<string>();
            while (true)
            {
                Transform targetT = child.parent;
                if (targetT == null)
                    return null;

                paths.Add(child.name);

                if (targetT == parent)
                    break;

                child = targetT;
            }

            if (paths.Count <= 0)
                return null;

            var sb = new StringBuilder();
            for (int i = paths.Count - 1; ; --i)
            {
                sb.Append(paths[i]);
                if (i <= 0)
                    break;
                sb.Append(pathTag);
            }

            return sb.ToString();
        }

        /// <summary> Gets the indexed name of object. Checks if name has (Number) expression in it or it doesn't. If it has a number in it, increases it and gets new name. If it doesn't have, puts 1 (or nameIndexing as default string) after name with a space seperator. </summary>
        /// <returns>The indexed name.</returns>
        /// <param name="name">Name.</param>
        /// <param name="nameIndexing">Name indexing.</param>
        public static string GetIndexedName(string name, string nameIndexing = null)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            int newIndex = 1;

            name = name.Trim();
            int idOpenIndex = name.IndexOf("(");
            if (idOpenIndex >= 0)
            {

                int idCloseIndex = name.IndexOf(")", idOpenIndex + 1);
                if (idCloseIndex > idOpenIndex + 1)
                {
                    if (TryParseString(name.Substring(idOpenIndex + 1, idCloseIndex - (idOpenIndex + 1)), ref newIndex))
                        newIndex++;
                }
                name = name.Substring(0, idOpenIndex).Trim();
            }

            if (string.IsNullOrEmpty(nameIndexing))
            {
                nameIndexing = "" + newIndex;
            }

            return name + " (" + nameIndexing + ")";
        }

        #endregion

        #region Instantiating callbacks

        /// <summary> Creates a new gameObject in Scene. </summary>
        /// <returns>Created game object.</returns>
        /// <param name="name">Name of the object to be displayed in Editor and Hierarchy.</param>
        /// <param name="parentT">Parent transform.</param>
        public static GameObject CreateObject(string name = null, Transform parentT = null)
        {
            GameObject obj = string.IsNullOrEmpty(name) ? new GameObject() : new GameObject(name);

            SetParentAndReset(obj, parentT);

            return obj;
        }

        /// <summary> Creates a new gameObject in Scene. It will reuse any existing object with same name. </summary>
        /// <returns>Created game object.</returns>
        /// <param name="lastObject">Last created gameObject. It will be reused.</param>
        /// <param name="name">Name of new object to be displayed in Editor and Hierarchy.</param>
        /// <param name="parentT">Parent transform.</param>
        public static GameObject CreateObjectAndReset(GameObject lastObject, string name = null, Transform parentT = null)
        {
            if (lastObject != null)
            {
                ResetTransform(lastObject);
                return lastObject;
            }

            GameObject obj = string.IsNullOrEmpty(name) ? new GameObject() : new GameObject(name);

            SetParentAndReset(obj, parentT);

            return obj;
        }

        /// <summary> Creates a new C# class object with a gameObject about it. It queries a name for object automatically if it has any default names. </summary>
        /// <returns>Created type of component.</returns>
        /// <param name="name">Name of new object to be displayed in Editor and Hierarchy.</param>
        /// <param name="parentT">Parent transform.</param>
        public static T CreateObject<T>(string name = null, Transform parentT = null) where T : Component
        {
            GameObject obj = CreateObject(name, parentT);
            return (T)obj.AddComponent(typeof(T));
        }

        /// <summary> Creates a new C# class object with a gameObject about it. It queries a name for object automatically if it has any default names. It will reuse any existing object with same name. </summary>
        /// <returns>Created type of component.</returns>
        /// <param name="lastObject">Last created class object. It will be reused.</param>
        /// <param name="name">Name of new object to be displayed in Editor and Hierarchy.</param>
        /// <param name="parentT">Parent transform.</param>
        public static T CreateObjectAndReset<T>(T lastC, string name = null, Transform parentT = null) where T : Component
        {
            GameObject obj = CreateObjectAndReset(lastC != null ? lastC.gameObject : null, name, parentT);
            return obj.AddOneComponent<T>();
        }

        #endregion

        #region Moving callbacks

        /// <summary> Takes an object from its parent and moves it to childOf parent. </summary>
        /// <param name="sourceObject">Gameobject to be moved.</param>
        /// <param name="parentT">Destination parent to be moved childOf.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        public static void MoveToChildOf(GameObject sourceObject, Transform parentT, bool isKeepingWorldPos = false)
        {

            if (sourceObject == null)
                return;

            Transform sourceT = sourceObject.transform;

            if (IsAnyParent(parentT, sourceT))
                return; // sourceT is parent of parentT

            Vector3 pos;
            Vector3 scale;
            Quaternion rot;

            if (isKeepingWorldPos)
            {
                pos = sourceT.position;
                rot = sourceT.rotation;
                scale = sourceT.lossyScale;
            }
            else
            {
                pos = sourceT.localPosition;
                rot = sourceT.localRotation;
                scale = sourceT.localScale;
            }

            sourceT.SetParent(parentT);
            if (isKeepingWorldPos)
            {
                sourceT.position = pos;
                sourceT.rotation = rot;
                sourceT.localScale = scale;
            }
            else
            {
                sourceT.localPosition = pos;
                sourceT.localRotation = rot;
                sourceT.localScale = scale;
            }
        }

        /// <summary> Takes all childrens from their parent and moves them to childOf parent. </summary>
        /// <param name="sourceObject">Gameobject that owns children to be moved.</param>
        /// <param name="parentT">Destination parent to be moved childOf.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        public static void MoveChildrenToChildOf(GameObject sourceObject, Transform parentT, bool isKeepingWorldPos = false)
        {
            if (sourceObject == null)
                return;

            Transform sourceT = sourceObject.transform;

            if (sourceT == parentT)
                return;

            List<Transform> childTs = new List<Transform>();

            for (int i = 0; i < sourceT.childCount; ++i)
            {
                Transform childT = sourceT.GetChild(i);

                if (childT == parentT)
                    continue;

                if (IsAnyParent(parentT, childT))
                    continue; // childT is parent of parentT

                if (IsAnyParent(childT, parentT))
                    continue; // parentT is parent of childT

                childTs.Add(childT);
            }

            foreach (Transform childT in childTs)
            {
                Vector3 pos;
                Vector3 scale;
                Quaternion rot;

                if (isKeepingWorldPos)
                {
                    pos = childT.position;
                    rot = childT.rotation;
                    scale = childT.lossyScale;
                }
                else
                {
                    pos = childT.localPosition;
                    rot = childT.localRotation;
                    scale = childT.localScale;
                }

                childT.SetParent(parentT);
                if (isKeepingWorldPos)
                {
                    childT.position = pos;
                    childT.rotation = rot;
                    childT.localScale = scale;
                }
                else
                {
                    childT.localPosition = pos;
                    childT.localRotation = rot;
                    childT.localScale = scale;
                }
            }
        }
        #endregion

        #region Instantiate

        /// <summary> Instantiate an object. </summary>
        /// <returns>Created loadable object.</returns>
        /// <typeparam name="T">Type of the loadable object.</typeparam>
        /// <param name="comp">Object to be instantiated. It will not be changed but used for instantiation.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        /// <param name="isKeepingName">GameObject name will be used. Otherwise it gets a new name.</param>
        /// <param name="nameIndexing">Optional new name extra value.</param>
        public static T InstantiateAndLoad<T>(this T comp, Transform parentT = null, bool isKeepingWorldPos = false, bool isKeepingName = false, string nameIndexing = null) where T : LoadableComponent
        {
            if (comp == null)
                return null;

            GameObject obj;
            if (parentT == null)
            {
                obj = GameObject.Instantiate(comp.gameObject);
            }
            else
            {
                obj = GameObject.Instantiate(comp.gameObject, parentT, isKeepingWorldPos);
            }

            T newComp = obj.GetComponent<T>();

            obj.name = isKeepingName ? comp.gameObject.name : GetIndexedName(obj.name, nameIndexing);

            if (Application.isPlaying)
            {
                // Force to call Awake callback... Mannual!
                bool active = obj.activeSelf;
                obj.SetActive(true);
                newComp.LoadComponent();

                if (!active)
                    obj.SetActive(active);
            }

            return newComp;
        }

        /// <summary> Instantiate an object. If object is in parent's hiearchy, not instantiate but active it. </summary>
        /// <returns>Created loadable object.</returns>
        /// <typeparam name="T">Type of the loadable object.</typeparam>
        /// <param name="comp">Object to be instantiated. It will not be changed but used for instantiation.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        /// <param name="isKeepingName">GameObject name will be used. Otherwise it gets a new name.</param>
        /// <param name="nameIndexing">Optional new name extra value.</param>
        public static T InstantiateIfNotInHiearachyAndLoad<T>(T comp, Transform parentT = null, bool isKeepingWorldPos = false, bool isKeepingName = false, string nameIndexing = null) where T : LoadableComponent
        {
            if (comp == null)
                return null;

            Transform lastParentT = comp.transform.parent;
            while (true)
            {
                if (lastParentT == parentT)
                {
                    bool active = comp.gameObject.activeSelf;

                    comp.gameObject.SetActive(true);
                    comp.LoadComponent();

                    if (!active)
                        comp.gameObject.SetActive(active);

                    return comp;
                }

                if (lastParentT == null)
                    break;

                lastParentT = lastParentT.parent;
            }

            return InstantiateAndLoad(comp, parentT, isKeepingWorldPos, isKeepingName, nameIndexing);
        }

        /// <summary> Instantiate an object. </summary>
        /// <returns>Created object.</returns>
        /// <param name="sourceObject">Object to be instantiated. It will not be changed but used for instantiation.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        /// <param name="isKeepingName">GameObject name will be used. Otherwise it gets a new name.</param>
        /// <param name="nameIndexing">Optional new name extra value.</param>
        public static GameObject Instantiate(GameObject sourceObject, Transform parentT = null, bool isKeepingWorldPos = false, bool isKeepingName = false, string nameIndexing = null)
        {
            if (sourceObject == null)
                return null;

            Transform tr = Instantiate(sourceObject.transform, parentT, isKeepingWorldPos, isKeepingName, nameIndexing);

            if (tr == null)
                return null;

            return tr.gameObject;
        }

        /// <summary> Instantiate an object. </summary>
        /// <returns>Created object.</returns>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="comp">Object to be instantiated. It will not be changed but used for instantiation.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        /// <param name="isKeepingName">GameObject name will be used. Otherwise it gets a new name.</param>
        /// <param name="nameIndexing">Optional new name extra value.</param>
        public static T Instantiate<T>(T comp, Transform parentT = null, bool isKeepingWorldPos = false, bool isKeepingName = false, string nameIndexing = null) where T : Component
        {
            if (comp == null)
                return null;

            GameObject obj;
            if (parentT == null)
            {
                obj = GameObject.Instantiate(comp.gameObject);
            }
            else
            {
                obj = GameObject.Instantiate(comp.gameObject, parentT, isKeepingWorldPos);
            }

            T newComp = obj.GetComponent<T>();

            obj.name = isKeepingName ? comp.gameObject.name : GetIndexedName(obj.name, nameIndexing);

            // Force to call Awake callback... Mannual!
            bool active = obj.activeSelf;
            obj.SetActive(true);

            if (!active)
                obj.SetActive(active);

            return newComp;
        }

        /// <summary> Instantiate an object. If object is in parent's hiearchy, not instantiate but active it. </summary>
        /// <returns>Created object.</returns>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="comp">Object to be instantiated. It will not be changed but used for instantiation.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="isKeepingWorldPos">Transform will be moved by keeping world position or not.</param>
        /// <param name="isKeepingName">GameObject name will be used. Otherwise it gets a new name.</param>
        /// <param name="nameIndexing">Optional new name extra value.</param>
        public static T InstantiateIfNotInHiearachy<T>(T comp, Transform parentT = null, bool isKeepingWorldPos = false, bool isKeepingName = false, string nameIndexing = null) where T : Component
        {
            if (comp == null)
                return null;

            Transform lastParentT = comp.transform.parent;
            while (true)
            {
                if (lastParentT == parentT)
                {
                    bool active = comp.gameObject.activeSelf;

                    comp.gameObject.SetActive(true);

                    if (!active)
                        comp.gameObject.SetActive(active);

                    return comp;
                }

                if (lastParentT == null)
                    break;

                lastParentT = lastParentT.parent;
            }

            return Instantiate(comp, parentT, isKeepingWorldPos, isKeepingName, nameIndexing);
        }

        #endregion

        #region DestroyImmediate callbacks

        /// <summary> This function destroys an object. This function can destroy gameObjects + scripts. </summary>
        /// <returns>Always null.</returns>
        /// <param name="obj">Object to be destroyed.</param>
        public static GameObject Destroy(GameObject obj)
        {
            if (obj == null)
                return null;

            LoadableComponent[] comps = obj.GetComponentsInChildren<LoadableComponent>(true);
            foreach (LoadableComponent comp in comps)
            {
                comp.DestroyComponent();
            }

            obj.SetActive(false);

            obj.transform.SetParent(null);
            GameObject.Destroy(obj);

            return null;
        }

        /// <summary> This function destroys an object. This function can destroy gameObjects + scripts. </summary>
        /// <returns>Always null.</returns>
        /// <param name="c">Component whose object will be destroyed.</param>
        public static T Destroy<T>(T c) where T : Component
        {
            if (c == null)
                return null;

            Destroy(c.gameObject);
            return null;
        }

        /// <summary> This function destroys an any object. This function can destroy gameObjects, scripts etc. </summary>
        /// <returns>Always null.</returns>
        /// <param name="obj">Object to be destroyed.</param>
        public static T DestroyObject<T>(T obj) where T : UnityEngine.Object
        {
            if (obj == null)
                return null;

            // Removes a gameobject, component or asset.
            GameObject.Destroy(obj);

            return null;
        }

        /// <summary> Destroys the children gameobjects from their parent. </summary>
        /// <param name="obj">Object to be cleared. All childrens will be destroyed.</param>
        public static void DestroyChildren(GameObject obj)
        {
            if (obj == null)
                return;

            Transform[] childs = obj.GetComponentsInChildren<Transform>(true);
            foreach (Transform childT in childs)
            {
                if (childT == obj.transform)
                    continue;

                Toolkit.Destroy(childT);
            }
        }

        /// <summary> Destroys the loadable component. </summary>
        /// <returns>Always null.</returns>
        /// <typeparam name="T">Any loadable component.</typeparam>
        /// <param name="c">Loadable component.</param>
        public static T DestroyLoadableComponent<T>(this T c) where T : LoadableComponent
        {
            if (c == null)
                return null;

            c.DestroyComponent();
            GameObject.Destroy(c);
            return null;
        }
        /// <summary> This function destroys any component. This function does not destory GameObject but script.</summary>
        /// <returns>Always null.</returns>
        /// <param name="c">Template component.</param>
        public static T DestroyComponent<T>(T c) where T : Component
        {
            if (c == null)
                return null;

            if (c is Transform)
            {
                return Toolkit.Destroy(c);
            }

            if (c is LoadableComponent)
            {
                DestroyLoadableComponent(c as LoadableComponent);
            }

            GameObject.Destroy(c);
            return null;
        }
        #endregion

        #region SetParent callbacks
        /// <summary> Sets the parent of the Component. Also resets the local transform of component, position, rotation and scale. </summary>
        /// <param name="c">Target object.</param>
        /// <param name="parentT">Parent transform.</param>
        public static void SetParentAndReset(Component c, Transform parentT)
        {
            SetParent(c, parentT, false, true);
        }

        /// <summary> Sets the parent of the Component. </summary>
        /// <param name="c">Target object.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="worldPositionStays">If set to <c>true</c> world position of object is kept. Otherwise local position is kept.</param>
        /// <param name="isResetingTransform">If set to <c>true</c>, reset the local transform of component, position, rotation and scale.</param>
        public static void SetParent(Component c, Transform parentT, bool worldPositionStays = true, bool isResetingTransform = false)
        {
            if (c == null)
                return;

            c.transform.SetParent(parentT, worldPositionStays);

            if (isResetingTransform)
                ResetTransform(c.transform);
        }


        /// <summary> Sets the parent of the GameObject. Also resets the local transform of gameobject, position, rotation and scale. </summary>
        /// <param name="o">Target object.</param>
        /// <param name="parentT">Parent transform.</param>
        public static void SetParentAndReset(GameObject o, Transform parentT)
        {
            SetParent(o, parentT, false, true);
        }

        /// <summary> Sets the parent of the GameObject. </summary>
        /// <param name="o">Target gameObject.</param>
        /// <param name="parentT">Parent transform.</param>
        /// <param name="worldPositionStays">If set to <c>true</c> world position of object is kept. Otherwise local position is kept.</param>
        /// <param name="isResetingTransform">If set to <c>true</c>, reset the local transform of gameObject, position, rotation and scale.</param>
        public static void SetParent(GameObject o, Transform parentT, bool worldPositionStays = true, bool isResetingTransform = false)
        {
            if (o == null)
                return;

            o.transform.SetParent(parentT, worldPositionStays);

            if (isResetingTransform)
                ResetTransform(o.transform);
        }
        #endregion

        #region Transform callbacks

        /// <summary> Resets only the localTransform of transform. </summary>
        /// <param name="o">GameObject to be reseted.  Not world transform but only localPosition, localRotation and localScale.</param>
        public static void ResetTransform(GameObject o)
        {
            if (o == null)
                return;

            ResetTransform(o.transform);
        }

        /// <summary> Resets only the localTransform of transform. </summary>
        /// <param name="c">Component to be reseted.  Not world transform but only localPosition, localRotation and localScale.</param>
        public static void ResetTransform(Component c)
        {
            if (c == null)
                return;

            ResetTransform(c.transform);
        }

        /// <summary> Resets only the localTransform of transform. </summary>
        /// <param name="transform">Transform to be reseted.  Not world transform but only localPosition, localRotation and localScale.</param>
        public static void ResetTransform(Transform transform)
        {
            if (transform == null)
                return;

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
        #endregion

        #region Prefab callbacks
        /// <summary> Gets the prefab full path. Generates a path string using prefab folder and name of the prefab containing extension also. </summary>
        /// <returns>Path of prefab.</returns>
        public static string GetPrefabFullPath(string prefabFolder, string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return null;

            string path = string.Empty;

            if (!string.IsNullOrEmpty(prefabFolder))
                path += prefabFolder + "/";

            path += prefabName + ".prefab";
            return path;
        }

        /// <summary> Determines whether the gameObject is a prefab in project folder. </summary>
        /// <returns><c>true</c> if the gameObject is a prefab; otherwise, <c>false</c>.</returns>
        /// <param name="gameObject">Game object to be tested.</param>
        public static bool IsPrefab(GameObject gameObject)
        {
            if (gameObject == null)
                return false;

            return gameObject.scene.rootCount <= 0;
        }

        /// <summary> Determines whether the gameObject of component is a prefab in project folder. </summary>
        /// <returns><c>true</c> if the gameObject of component is a prefab; otherwise, <c>false</c>.</returns>
        /// <param name="comp">Component to be tested.</param>
        public static bool IsPrefab<T>(T comp) where T : Component
        {
            if (comp == null)
                return false;

            return comp.gameObject.scene.rootCount <= 0;
        }
        #endregion

        #region Geometry

        /// <summary> Union if two rectangles. </summary>
        /// <returns>New union rectangle.</returns>
        /// <param name="r1">Main rectangle.</param>
        /// <param name="r2">Rectangle2.</param>
        public static Rect RectUnion(Rect r1, Rect r2)
        {
            if (r1.width <= 0 || r1.height <= 0)
                return r2; // r1 is empty so return r2 as union

            if (r2.width <= 0 || r2.height <= 0)
                return r1; // r2 is empty so return r1 as union

            Rect result = new Rect();

            result.x = Mathf.Min(r1.x, r2.x);
            result.y = Mathf.Min(r1.y, r2.y);
            result.width = Mathf.Max(r1.xMax, r2.xMax) - result.x;
            result.height = Mathf.Max(r1.yMax, r2.yMax) - result.y;

            return result;
        }

        /// <summary> Subtract if two rectangls. </summary>
        /// <returns>New subtracted rectangle.</returns>
        /// <param name="r1">Main rectangle.</param>
        /// <param name="r2">Rectangle2, that will be subtracted from main.</param>
        public static Rect RectSubtract(Rect r1, Rect r2)
        {
            Rect result = new Rect();

            if (r1.width <= 0 || r1.height <= 0)
                return result;

            if (r2.width <= 0 || r2.height <= 0)
                return result;

            result.x = Mathf.Max(r1.x, r2.x);
            result.y = Mathf.Max(r1.y, r2.y);
            result.width = Mathf.Min(r1.xMax, r2.xMax) - result.x;
            result.height = Mathf.Min(r1.yMax, r2.yMax) - result.y;

            if (result.width <= 0 || result.height <= 0)
            {
                return new Rect();
            }

            return result;
        }

        /// <summary> Overlaps with container if first rectangle. </summary>
        /// <returns>Percent of overlapping.</returns>
        /// <param name="rect">Main rectangle.</param>
        /// <param name="containerRect">Container rectangle, so that should be bigger than main rect.</param>
        public static float RectOverlapping(Rect rect, Rect containerRect)
        {
            return RectOverlapping(rect, containerRect, Vector2.zero);
        }

        /// <summary> Overlaps with container if first rectangle. </summary>
        /// <returns>Percent of overlapping.</returns>
        /// <param name="rect">Main rectangle.</param>
        /// <param name="containerRect">Container rectangle, so that should be bigger than main rect.</param>
        public static float RectOverlapping(Rect rect, Rect containerRect, Vector2 dir, float dirCompMin = 0.001f)
        {
            if (rect.width <= 0 || rect.height <= 0)
                return 0f;

            if (containerRect.width <= 0 || containerRect.height <= 0)
                return 0f;

            float ovMinX = dir.x <= dirCompMin ? Mathf.Max(rect.x, containerRect.x) : rect.x;
            float ovMinY = dir.y <= dirCompMin ? Mathf.Max(rect.y, containerRect.y) : rect.y;
            float ovMaxX = dir.x >= -dirCompMin ? Mathf.Min(rect.xMax, containerRect.xMax) : rect.xMax;
            float ovMaxY = dir.y >= -dirCompMin ? Mathf.Min(rect.yMax, containerRect.yMax) : rect.yMax;

            if (ovMaxX <= ovMinX || ovMaxY <= ovMinY)
                return 0f;

            float percentX = (ovMaxX - ovMinX) / rect.width;
            float percentY = (ovMaxY - ovMinY) / rect.height;

            return percentX * percentY;
        }

        /// <summary> Circles the distance to  a rectangle. </summary>
        /// <returns>Distance from rectangle or ratio of distance and radius.</returns>
        /// <param name="rect">Rectangle to be useded as finish point for distance.</param>
        /// <param name="circlePos">Circle position.</param>
        /// <param name="circleRadius">Circle radius or threshold radius for distance. If chosen the returned value is not distance but ratio of distance and radius.</param>
        public static float CircleDistanceToRect(Rect rect, Vector2 circlePos, float circleRadius)
        {
            if (rect.width <= 0 || rect.height <= 0)
                return 0f;

            Vector2 distanceVector = Vector2.zero;

            if (circlePos.x < rect.x)
            {
                distanceVector.x = rect.x - circlePos.x;
            }
            else if (circlePos.x > rect.xMax)
            {
                distanceVector.x = circlePos.x - rect.xMax;
            }
            else
            {
                distanceVector.x = Mathf.Max(rect.x - circlePos.x, circlePos.x - rect.xMax);
            }

            if (circlePos.y < rect.y)
            {
                distanceVector.y = rect.y - circlePos.y;
            }
            else if (circlePos.y > rect.yMax)
            {
                distanceVector.y = circlePos.y - rect.yMax;
            }
            else
            {
                distanceVector.y = Mathf.Max(rect.y - circlePos.y, circlePos.y - rect.yMax);
            }

            float distance;

            if (distanceVector.x >= 0 && distanceVector.y >= 0)
                distance = distanceVector.magnitude;
            else if (distanceVector.x >= 0 && distanceVector.y < 0)
                distance = distanceVector.x;
            else if (distanceVector.x < 0 && distanceVector.y >= 0)
                distance = distanceVector.y;
            else
                distance = Mathf.Max(distanceVector.x, distanceVector.y);

            if (circleRadius > 0)
            {
                distance = (distance - circleRadius) / circleRadius;
            }

            return distance;
        }
        #endregion

        #region Colors

        public static Vector3 GetRGB(Color color)
        {
            return new Vector3(color.r, color.g, color.b);
        }

        public static Color ChangeRGB(Color color, Vector3 rgb)
        {
            return new Color(rgb.x, rgb.y, rgb.z, color.a);
        }

        public static Color GetColor(Vector3 rgb, float a = 1f)
        {
            return new Color(rgb.x, rgb.y, rgb.z, a);
        }

        #endregion

        #region Math

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary> Counts the 1 bits in n. </summary>
        /// <returns>The count.</returns>
        /// <param name="n">The int value where 1 bits will be counted.</param>
        public static int BitCount(int n)
        {
            int count = 0;
            while (n != 0)
            {
                n &= (n - 1);
                count++;
            }

            return count;
        }

        /// <summary> Packs n into a short base-61 string of digits and letters. </summary>
        /// <returns>The packed string.</returns>
        /// <param name="n">The int value to be packed.</param>
        public static string PackNumber(int n)
        {
            if (n == 0)
                return "0";

            int seedB = 2 * 26 + 10 - 1;

            string bin = string.Empty;

            if (n < 0)
            {
                n = -n;
                bin += 'Z';
            }

            while (true)
            {
                if (n == 0)
                    break;
                int c = n % seedB;
                n /= seedB;
                if (c < 10)
                    bin += (char)('0' + c);
                else if (c < 10 + 26)
                    bin += (char)('a' + (c - 10));
                else
                    bin += (char)('A' + (c - 10 - 26));
            }

            return bin;
        }

        /// <summary> Gets the percent of powered value according to min, max and power. </summary>
        /// <returns>The percent of powered value.</returns>
        /// <param name="value">Value to be powered and percented.</param>
        /// <param name="min">Minimum range limit.</param>
        /// <param name="max">Maximum range limit.</param>
        /// <param name="power">The powerness. More numbers create higher curve powers. Zero is equals to direct line.</param>
        public static float GetPercentOfPoweredValue(float value, float min, float max, int power)
        {
            if (max <= min)
                return 0;

            if (value <= min)
                return 0;

            if (value >= max)
                return 100f;

            float percent = (value - min) / (max - min);
            for (; power > 0; --power)
            {
                percent = Mathf.Sqrt(percent);
            }

            return percent * 100f;
        }

        /// <summary> Gets the powered value according to value, minimum, maximum and power. </summary>
        /// <returns>The powered value.</returns>
        /// <param name="percent">The percent to be powered.</param>
        /// <param name="min">Minimum range limit.</param>
        /// <param name="max">Maximum range limit.</param>
        /// <param name="power">The powerness. More numbers create higher curve powers. Zero is equals to direct line.</param>
        public static float GetPoweredValue(float percent, float min, float max, int power)
        {
            if (max <= min)
                return min;

            if (percent <= 0)
                return min;

            if (percent >= 100f)
                return max;

            float value = (percent / 100f);
            for (; power > 0; --power)
            {
                value = value * value;
            }

            return value * (max - min) + min;
        }

        /// <summary> Fits the value into limits according to min, max and move direction. </summary>
        /// <returns>The value that is closer to limits but inside.</returns>
        /// <param name="a0">Last first value.</param>
        /// <param name="a1">Current first valu.</param>
        /// <param name="l0">Exact limit 1, last.</param>
        /// <param name="l1">Exact limit 2, first.</param>
        /// <param name="dir">Force direction. If first value exceeds limit, it force to move limits direction. </param>
        public static float FitValueIntoLimits(float a0, float a1, float l0, float l1, float dir)
        {
            if (dir < 0)
            {
                a0 = -a0;
                a1 = -a1;
                l0 = -l0;
                l1 = -l1;
            }

            float vNew = a1;
            while (true)
            {
                if (a0 >= l1)
                {
                    vNew = l1;
                    break;
                }

                if (l1 <= l0)
                {
                    if (a1 >= l1)
                        vNew = l1;
                    break;
                }

                if (a1 <= l0)
                    break;

                float k = (a1 - l0) / (l1 - l0);
                k = 1f - k * k;
                if (k < 0)
                    k = 0;

                vNew = (a1 - a0) * k + a0;
                if (vNew > l1)
                    vNew = l1;
                break;
            }

            if (dir < 0)
                vNew = -vNew;

            return vNew;
        }

        /// <summary> What is the reverse cut back ratio to calm down values, according to cut time and current Unity Time.deltaTime. </summary>
        /// <returns>The reverse cut back ratio.</returns>
        /// <param name="cutTime">Cut back time.</param>
        public static float GetCutBackRatioOnUpdateDeltaTime(float cutTime)
        {
            if (cutTime <= 0)
                return 0f;

            float k = 1f - Time.deltaTime / cutTime;

            if (k <= 0)
                k = 0;

            return k;
        }

        /// <summary>
        /// What is ratio of v1/v2?
        /// </summary>
        /// <returns>The smooth ratio.</returns>
        /// <param name="v1">v1 value.</param>
        /// <param name="v2">v2 value.</param>
        /// <param name="defaultValue">Default value to be used if v2 is zero or negative.</param>
        public static float GetSmoothRatio(float v1, float v2, float defaultValue = 1f, bool isSmooth = false)
        {
            if (v2 <= 0f)
                return defaultValue;

            float ratio = v1 / v2;

            if (isSmooth)
                ratio = GetSmoothRatio(ratio);
            else
                ratio = Mathf.Clamp01(ratio);

            return ratio;
        }

        /// <summary>
        /// value must be in 0...1
        /// </summary>
        /// <returns>The smooth ratio.</returns>
        /// <param name="value">Value.</param>
        public static float GetSmoothRatio(float value)
        {
            value = Mathf.Clamp01(value);
            value = (1 - Mathf.Cos(value * Mathf.PI)) / 2f;
            value = Mathf.Clamp01(value);
            return value;
        }

        /// <summary>
        /// value must be in 0...1
        /// </summary>
        /// <returns>The smooth ratio.</returns>
        /// <param name="value">Value.</param>
        public static float GetSmoothExpRatio(float value, float expRatio = 1f)
        {
            value = Mathf.Clamp01(value);
            float minSmooth = Mathf.Clamp01(ExpRatio(value, expRatio));
            float maxSmooth = Mathf.Clamp01(1f - ExpRatio(1f - value, expRatio));
            value = Mathf.Lerp(minSmooth, maxSmooth, GetSmoothRatio(value));
            return value;
        }

        /// <summary>
        /// value must be in 0...1
        /// </summary>
        /// <returns>The half loop ratio.</returns>
        /// <param name="value">Value.</param>
        public static float GetHalfLoopRatio(float value)
        {
            value = Mathf.Clamp01(value);
            value = Mathf.Sin(value * Mathf.PI);
            value = Mathf.Clamp01(value);
            return value;
        }


        /// <summary>
        /// Periodic Loop: 0 -> 1 -> 0.  0 -> 1 and 1 -> 0 takes loopTime (-loopTime/2 * +loopTime/2...)
        /// </summary>
        /// <returns>The loop ratio.</returns>
        /// <param name="time">Time.</param>
        public static float GetLoopRatio(float time, float loopTime, float defaultValue = 1f, bool isSmooth = false)
        {
            if (loopTime <= 0f)
                return defaultValue;

            float ratio = (time / (loopTime / 2f)) % 2f;
            if (ratio >= 1f)
            {
                ratio = 2f - ratio;
            }

            if (isSmooth)
            {
                ratio = (1 - Mathf.Cos(ratio * Mathf.PI)) / 2f;
            }

            return ratio;
        }

        /// <summary> Basic method to make value be "target" with adding "step". </summary>
        /// <returns>The lerp.</returns>
        /// <param name="value">Value.</param>
        /// <param name="target">Target.</param>
        /// <param name="step">Step.</param>
        public static float MoveLerp(float value, float target, float step)
        {
            if (value < target)
            {
                value += step;
                if (value > target)
                    value = target;
            }
            else if (value > target)
            {
                value -= step;
                if (value < target)
                    value = target;
            }

            return value;
        }

        /// <summary> Gets the lerp on curve. </summary>
        /// <returns>The result lerp value on curve.</returns>
        /// <param name="ratioLast">Last ratio value.</param>
        /// <param name="curve">Curve to evaluate next lerp on it. Can be null. Then use smoothing directly. </param>
        /// <param name="curveRatio">Curve ratio. Output is multiplicated with this value. </param>
        /// <param name="curveOffset">Curve offset. Output = Curve evaluated and multiplicated by curveRatio and this value is added.  </param>
        /// <param name="time">Next deltaTime.</param>
        /// <param name="currentTime">Current time.</param>
        /// <param name="curveTime">Curve time. This value is seperation value between start and ending of curve. After this value, ratio is always 1. </param>
        /// <param name="correctionTime">Correction Time. Sudden changes of lerp frame by frame (notice, exponential things): If differences between next lerp and last lerp is bigger than this value, first and last values will be lerped to use between "start of curve" and "correctionTimes". </param>
        public static float GetLerpOnCurve(float ratioLast, AnimationCurve curve, float curveRatio, float curveOffset, float time, float currentTime, float curveTime, float correctionTime = -1f)
        {
            float t0, t1;
            if (curveTime > 0)
            {
                t0 = currentTime / curveTime;
                t1 = (currentTime - time) / curveTime;
            }
            else
            {
                t0 = t1 = 1;
            }

            float k0, k1;
            if (curve != null)
            {
                k0 = curve.Evaluate(t0);
                k1 = curve.Evaluate(t1);
            }
            else
            {
                k0 = t0;
                k1 = t1;
            }

            float ratio0 = k1 * curveRatio + curveOffset;
            float ratio1 = k0 * curveRatio + curveOffset;

            if (ratio0 != ratioLast && currentTime < curveTime && correctionTime > 0f)
            {
                if (correctionTime < 0f || correctionTime > curveTime / 2f)
                    correctionTime = curveTime / 2f;

                ratio1 = (ratio0 - ratioLast) * Mathf.Clamp01(time / correctionTime) + ratioLast + (ratio1 - ratio0);
            }

            return ratio1;
        }

        /// <summary> Gets the lerp according to smoothing / cosinus wave. </summary>
        /// <returns>The result lerp value on curve.</returns>
        /// <param name="ratioLast">Last ratio value.</param>
        /// <param name="curveRatio">Curve ratio. Output is multiplicated with this value. </param>
        /// <param name="curveOffset">Curve offset. Output = Curve evaluated and multiplicated by curveRatio and this value is added.  </param>
        /// <param name="time">Next deltaTime.</param>
        /// <param name="currentTime">Current time.</param>
        /// <param name="curveTime">Curve time. This value is seperation value between start and ending of curve. After this value, ratio is always 1. </param>
        /// <param name="correctionTime">Correction Time. Sudden changes of lerp frame by frame (notice, exponential things): If differences between next lerp and last lerp is bigger than this value, first and last values will be lerped to use between "start of curve" and "correctionTimes". </param>
        public static float GetLerpBySmooth(float ratioLast, float curveRatio, float curveOffset, float time, float currentTime, float curveTime, float correctionTime = -1f)
        {
            float t0, t1;
            if (curveTime > 0)
            {
                t0 = currentTime / curveTime;
                t1 = (currentTime - time) / curveTime;
            }
            else
            {
                t0 = t1 = 1;
            }

            float k0 = GetSmoothRatio(t0);
            float k1 = GetSmoothRatio(t1);

            float ratio0 = k1 * curveRatio + curveOffset;
            float ratio1 = k0 * curveRatio + curveOffset;

            if (ratio0 != ratioLast && currentTime < curveTime && correctionTime > 0f)
            {
                if (correctionTime < 0f || correctionTime > curveTime / 2f)
                    correctionTime = curveTime / 2f;

                ratio1 = (ratio0 - ratioLast) * Mathf.Clamp01(time / correctionTime) + ratioLast + (ratio1 - ratio0);
            }

            return ratio1;
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed.</returns>
        /// <param name="speed">Current speed vector2 value</param>
        /// <param name="dir">Direction which should be used.</param>
        /// <param name="accUp">Acceleration speed up value.</param>
        /// <param name="accDown">Acceleration speed down value.</param>
        /// <param name="time">Play time.</param>
        /// <param name="limit">Max limit of speed value. </param>
        /// <param name="limitIsMagnitude"> If true and if limit is bigger than zero, then max limit is magnitude value of speed vector. Otherwise it is match limit for direction. </param>
        public static Vector2 SpeedUpAndDown(Vector2 speed, Vector2 dir, float accUp, float accDown, float time, float limit = 0f, bool limitIsMagnitude = false)
        {
            return ValueUpAndDown(speed, dir, accUp, accDown, time, limit > 0f, limit, limitIsMagnitude);
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed.</returns>
        /// <param name="speed">Current speed vector3 value</param>
        /// <param name="dir">Direction which should be used.</param>
        /// <param name="accUp">Acceleration speed up value.</param>
        /// <param name="accDown">Acceleration speed down value.</param>
        /// <param name="time">Play time.</param>
        /// <param name="limit">Max limit of speed value. </param>
        /// <param name="limitIsMagnitude"> If true and if limit is bigger than zero, then max limit is magnitude value of speed vector. Otherwise it is match limit for direction. </param>
        public static Vector3 SpeedUpAndDown(Vector3 speed, Vector3 dir, float accUp, float accDown, float time, float limit = 0f, bool limitIsMagnitude = false)
        {
            return ValueUpAndDown(speed, dir, accUp, accDown, time, limit > 0f, limit, limitIsMagnitude);
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed value.</returns>
        /// <param name="speed">Current speed value</param>
        /// <param name="dir">Direction of speed limit.</param>
        /// <param name="accUp">Acceleration speed up value.</param>
        /// <param name="accDown">Acceleration speed down value.</param>
        /// <param name="time">Play time.</param>
        /// <param name="limit">Max limit of speed value. </param>
        public static float SpeedUpAndDown(float speed, float dir, float accUp, float accDown, float time, float limit = 0f)
        {
            return ValueUpAndDown(speed, dir, accUp, accDown, time, limit > 0f, limit);
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed.</returns>
        /// <param name="value">Current speed vector2 value</param>
        /// <param name="dir">Direction which should be used.</param>
        /// <param name="moveUp">Value up speed.</param>
        /// <param name="moveDown">Value down speed.</param>
        /// <param name="time">Play time.</param>
        /// <param name="hasLimit">If set to <c>true</c> uses limit. Default is 0</param>
        /// <param name="limit">Max limit of value. Default is 0</param>
        /// <param name="limitIsMagnitude"> If true and if limit is bigger than zero, then max limit is magnitude value of speed vector. Otherwise it is match limit for direction. </param>
        public static Vector2 ValueUpAndDown(Vector2 value, Vector2 dir, float moveUp, float moveDown, float time, bool hasLimit = false, float limit = 0f, bool limitIsMagnitude = false)
        {
            if (hasLimit && limitIsMagnitude)
            {
                float comp;
                if (dir == Vector2.zero)
                    comp = 0f;
                else
                {
                    comp = Vector2.Dot(value, dir);
                    if (comp == 0f)
                        comp = 1f;
                }
                if (comp == 0f)
                {
                    float vm = value.magnitude;
                    float vm1 = vm - moveDown * time;
                    if (vm <= 0 || vm1 <= 0)
                    {
                        value = Vector2.zero;
                    }
                    else
                    {
                        value *= (vm1 / vm);
                    }
                }
                else
                {
                    value -= dir.normalized * (moveUp * time);
                    float vm = value.magnitude;
                    if (vm >= limit)
                    {
                        value *= (limit / vm);
                    }
                }

                return value;
            }

            value.x = ValueUpAndDown(value.x, dir.x, moveUp, moveDown, time, hasLimit, limit);
            value.y = ValueUpAndDown(value.y, dir.y, moveUp, moveDown, time, hasLimit, limit);

            if (hasLimit && limitIsMagnitude)
            {
                float vm = value.magnitude;
                if (vm > limit)
                {
                    value *= (limit / vm);
                }
            }

            return value;
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed.</returns>
        /// <param name="value">Current speed vector3 value</param>
        /// <param name="dir">Direction to be used.</param>
        /// <param name="moveUp">Value up speed.</param>
        /// <param name="moveDown">Value down speed.</param>
        /// <param name="time">Play time.</param>
        /// <param name="hasLimit">If set to <c>true</c> uses limit. Default is 0</param>
        /// <param name="limit">Max limit of value. Default is 0</param>
        /// <param name="limitIsMagnitude"> If true and if limit is bigger than zero, then max limit is magnitude value of speed vector. Otherwise it is match limit for direction. </param>
        public static Vector3 ValueUpAndDown(Vector3 value, Vector3 dir, float moveUp, float moveDown, float time, bool hasLimit = false, float limit = 0f, bool limitIsMagnitude = false)
        {
            value.x = ValueUpAndDown(value.x, dir.x, moveUp, moveDown, time, hasLimit, limit);
            value.y = ValueUpAndDown(value.y, dir.y, moveUp, moveDown, time, hasLimit, limit);
            value.z = ValueUpAndDown(value.z, dir.z, moveUp, moveDown, time, hasLimit, limit);

            if (hasLimit && limitIsMagnitude)
            {
                float vm = value.magnitude;
                if (vm > limit)
                {
                    value *= (limit / vm);
                }
            }

            return value;
        }

        /// <summary> Speeds up and down according to direction. It keeps direction and uses speed value to speed up or down. </summary>
        /// <returns>The result of speed value.</returns>
        /// <param name="value">Current speed value</param>
        /// <param name="dir">Direction of speed limit.</param>
        /// <param name="moveUp">Value up speed.</param>
        /// <param name="moveDown">Value down speed.</param>
        /// <param name="time">Play time.</param>
        /// <param name="hasLimit">If set to <c>true</c> uses limit. Default is 0</param>
        /// <param name="limit">Max limit of value. Default is 0</param>
        public static float ValueUpAndDown(float value, float dir, float moveUp, float moveDown, float time, bool hasLimit = false, float limit = 0f)
        {
            if (dir < 0)
            {
                value -= moveUp * time;
                if (limit != 0 && value < -limit)
                    value = -limit;
            }
            else if (dir > 0)
            {
                value += moveUp * time;
                if (limit != 0 && value > limit)
                    value = limit;
            }
            else
            {
                var signum = Mathf.Sign(value);
                value -= signum * moveDown * time;
                if (signum * value < 0)
                    value = 0f;
            }

            return value;
        }

        /// <summary> Used to make value close to target. It will get close with up step for moving up and down step of value for moving down. </summary>
        /// <returns>The new value.</returns>
        /// <param name="value">Current value.</param>
        /// <param name="target">Target value</param>
        /// <param name="timeUp">Time up step which will be added or extracted from value to reach target.</param>
        /// <param name="timeDown">Time down step which will be added or extracted from value to reach target.</param>
        /// <param name="time">Time delta time to be moved.</param>
        public static float ValueTo(float value, float target, float timeUp, float timeDown, float time)
        {
            if (time <= 0f)
                return value;

            if (value < target)
            {
                if (timeUp <= 0)
                {
                    value = target;
                }
                else
                {
                    value += time / timeUp;
                    if (value > target)
                        value = target;
                }
            }
            else if (value > target)
            {
                if (timeDown <= 0)
                {
                    value = target;
                }
                else
                {
                    value -= time / timeDown;
                    if (value < target)
                        value = target;
                }
            }

            return value;
        }

        /// <summary> Get the parallel and perpendicular values of vector by projecting it to specisied direction unit vector3. </summary>
        /// <param name="vParallel">Direction will be find according to. Also contains result parallel vector.</param>
        /// <param name="vPerpendicular">Result perpendicular vector.</param>
        /// <param name="vOriginal">Source vector that will extracted/decomposed.</param>
        /// <param name="dirUnit">Direction unit vector (Length = 1).</param>
        public static void GetPP3(out Vector3 vParallel, out Vector3 vPerpendicular, Vector3 vOriginal, Vector3 dirUnit)
        {
            GetP3(out vParallel, vOriginal, dirUnit);
            vPerpendicular = vOriginal - vParallel;
        }

        /// <summary> Get the parallel value of vector by projecting it to specisied direction unit vector3. </summary>
        /// <param name="vParallel">Result parallel vector.</param>
        /// <param name="vOriginal">Source vector that will extracted/decomposed.</param>
        /// <param name="dirUnit">Direction unit vector (Length = 1).</param>
        public static void GetP3(out Vector3 vParallel, Vector3 vOriginal, Vector3 dirUnit)
        {
            vParallel = dirUnit * Vector3.Dot(vOriginal, dirUnit);
        }

        /// <summary> Get the parallel and perpendicular values of vector by projecting it to specisied direction unit vector2. </summary>
        /// <param name="vParallel">Direction will be find according to. Also contains result parallel vector.</param>
        /// <param name="vPerpendicular">Result perpendicular vector.</param>
        /// <param name="vOriginal">Source vector that will extracted/decomposed.</param>
        /// <param name="dirUnit">Direction unit vector (Length = 1).</param>
        public static void GetPP2(out Vector2 vParallel, out Vector2 vPerpendicular, Vector2 vOriginal, Vector2 dirUnit)
        {
            GetP2(out vParallel, vOriginal, dirUnit);
            vPerpendicular = vOriginal - vParallel;
        }

        /// <summary> Get the parallel value of vector by projecting it to specisied direction unit vector2. </summary>
        /// <param name="vParallel">Parallel vector result.</param>
        /// <param name="vOriginal">Source vector that will extracted/decomposed.</param>
        /// <param name="dirUnit">Direction unit vector (Length = 1).</param>
        public static void GetP2(out Vector2 vParallel, Vector2 vOriginal, Vector2 dirUnit)
        {
            vParallel = dirUnit * Vector2.Dot(vOriginal, dirUnit);
        }

        /// <summary> Calculates the distance between two vectors3 in the specified direction. Also get the perpendicular distance of two vector 3 when the direction line is the orbit. </summary>
        /// <param name="distanceP">Result distance of v0 and v1 vectors3 in the specified direction signed.</param>
        /// <param name="distancePP">Result distance of v0 and v1 vectors3 when the direction line is the orbit.</param>
        /// <param name="v0">V0 vector3.</param>
        /// <param name="v1">V1 vector3.</param>
        /// <param name="dirUnit">Direction unit vector (Length = 1).</param>
        public static void GetDistance(out float distanceP, out float distancePP, Vector3 v0, Vector3 v1, Vector3 dirUnit)
        {
            if (dirUnit == Vector3.zero)
            {
                distanceP = Vector3.Distance(v0, v1);
                distancePP = 0f;
                return;
            }

            Vector3 v = v1 - v0;
            distanceP = Vector3.Dot(v, dirUnit);
            v = v - dirUnit * distanceP;
            distancePP = v.magnitude;
        }

        /// <summary> Calculates the absolute value of vector2. </summary>
        /// <returns>Absolute vector2 result.</returns>
        /// <param name="v">Source vector to be performed absolute.</param>
        public static Vector2 Abs(Vector2 v)
        {
            return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }

        /// <summary> Calculates the absolute value of vector3. </summary>
        /// <returns>Absolute vector3 result.</returns>
        /// <param name="v">Source vector to be performed absolute.</param>
        public static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        /// <summary> Creates a translation, rotation and scaling matrix. </summary>
        /// <returns>The translation, rotation and scaling matrix.</returns>
        /// <param name="offset">Translation vector.</param>
        /// <param name="angles">Rotation angles represented in Euler values.</param>
        /// <param name="scale">Scaling vector.</param>
        public static Matrix4x4 TSR(Vector3 offset, Vector3 angles, Vector3 scale)
        {
            Quaternion rot = Quaternion.Euler(angles.x, angles.y, angles.z);

            return Matrix4x4.TRS(offset, rot, scale);
        }

        /// <summary> Get the angle value that directed by vector2. </summary>
        /// <returns>Directed angle value.</returns>
        /// <param name="vector">Directed vector2.</param>
        public static float GetAngle(Vector2 vector)
        {
            if (vector == Vector2.zero)
                return 0f;

            float angle = Vector2.Angle(Vector2.right, vector);
            if (Vector3.Cross(Vector2.right, vector).z < 0)
                angle = 360f - angle;

            return angle;
        }

        /// <summary> Gets the direction (sinus and cosines) unit vector2 value that represents angle. </summary>
        /// <returns>Directed vector2 value that represents angle as direction.</returns>
        /// <param name="angle">Angle value.</param>
        public static Vector2 GetDirection(float angle)
        {
            float radians = angle * Mathf.PI / 180f;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);
            return new Vector2(cos, sin);
        }

        /// <summary> Rotates specified vector2 direction. </summary>
        /// <returns>Rotated vector2 direction.</returns>
        /// <param name="angle">Rotation angle value.</param>
        /// <param name="p">Direction vector.</param>
        public static Vector2 Rotate2D(float angle, Vector2 p)
        {
            float radians = angle * Mathf.PI / 180f;
            float s = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);

            return new Vector2(p.x * cos - p.y * s, p.x * s + p.y * cos);
        }

        /// <summary> Gets the angle 360 which is between 0-360. </summary>
        /// <returns>Angle between 0-360.</returns>
        /// <param name="angle">Angle value need to be moved between 0-360.</param>
        public static float GetAngle360(float angle)
        {
            if (angle < 0)
            {
                // Angle is negative value, so the result should be in between 360 - 0
                angle = 360f - (-angle % 360f);
            }
            else if (angle >= 360f)
            {
                // Angle is bigger than 360, so the result should be in between 0 - 360.  Get remaining of angle divided by 360.
                angle %= 360f;
            }

            return angle;
        }

        /// <summary> Gets the angle 180 which is in between 180, -180. </summary>
        /// <returns>Angle counted as in between 180, -180.</returns>
        /// <param name="angle">Source angle.</param>
        public static float GetAngle180(float angle)
        {
            if (angle >= -180f && angle <= 180f)
                return angle;

            return GetAngle360(angle + 180f) - 180f;
        }

        /// <summary> Gets the angle to move from angle0 to angle1. </summary>
        /// <returns>The angle difference to move in given direction.</returns>
        /// <param name="angle0">Angle0.</param>
        /// <param name="angle1">Angle1.</param>
        /// <param name="dir">Direction. Default value is 1. If zero, the shortest signed angle is returned.</param>
        private static float GetAngleMoveTo(float angle0, float angle1, float dir = 1)
        {
            if (dir == 0)
            {
                return GetAngle180(angle1 - angle0);
            }
            else
            {
                angle0 = GetAngle360(angle0);
                angle1 = GetAngle360(angle1);
                if (dir > 0)
                {
                    if (angle1 < angle0)
                        angle1 += 360f;
                    return angle1 - angle0;
                }
                else
                {
                    if (angle1 > angle0)
                        angle1 -= 360f;
                    return angle0 - angle1;
                }
            }
        }

        /// <summary> Gets the angles 360 of Euler angles. </summary>
        /// <returns>Angles 360.</returns>
        /// <param name="angles">Euler angles.</param>
        public static Vector3 GetAngles360(Vector3 angles)
        {
            return new Vector3(GetAngle360(angles.x), GetAngle360(angles.y), GetAngle360(angles.z));
        }

        /// <summary> Gets the angles 180 of Euler angles. </summary>
        /// <returns>Angles 180.</returns>
        /// <param name="angles">Euler angles.</param>
        public static Vector3 GetAngles180(Vector3 angles)
        {
            return new Vector3(GetAngle180(angles.x), GetAngle180(angles.y), GetAngle180(angles.z));
        }

        #endregion

        #region String

        #region Parsing with Delegates

        /// <summary>
        /// Tries the parse string to make it equalize to value with given type. Also sets the type value if it is right. Returns true or false. 
        /// </summary>
        /// <returns><c>true</c>, if parse string was tryed, <c>false</c> otherwise.</returns>
        /// <param name="stringValue">String value.</param>
        /// <param name="value">Value. Left untouched if parsing fails.</param>
        /// <typeparam name="T">Primitive or Plain-Old Class (POCO) type of value.</typeparam>
        public static bool TryParseString<T>(string stringValue, ref T value)
        {
            try
            {
                if (string.IsNullOrEmpty(stringValue))
                {
                    return false;
                }

                Type type = typeof(T);
                if (type.IsPrimitive)
                {
                    value = (T)Convert.ChangeType(stringValue, type);
                    return true;
                }

                if (type.IsEnum)
                {
                    value = (T)Enum.Parse(type, stringValue);
                    return true;
                }

                if (type == typeof(string))
                {
                    value = (T)(object)stringValue;
                    return true;
                }

                if (type == typeof(Vector2))
                {
                    float[] floats = ParseToArray<float>(stringValue, false, true);
                    Vector2 vector = new Vector2();
                    if (floats.Length >= 1)
                        vector.x = floats[0];
                    if (floats.Length >= 2)
                        vector.y = floats[1];

                    value = (T)Convert.ChangeType(vector, typeof(T));
                    return true;
                }

                if (type == typeof(Vector3))
                {
                    float[] floats = ParseToArray<float>(stringValue, false, true);
                    Vector3 vector = new Vector3();
                    if (floats.Length >= 1)
                        vector.x = floats[0];
                    if (floats.Length >= 2)
                        vector.y = floats[1];
                    if (floats.Length >= 3)
                        vector.z = floats[2];

                    value = (T)Convert.ChangeType(vector, typeof(T));
                    return true;
                }

                if (type == typeof(Rect))
                {
                    float[] floats = ParseToArray<float>(stringValue, false, true);
                    Rect rect = new Rect();
                    if (floats.Length >= 1)
                        rect.x = floats[0];
                    if (floats.Length >= 2)
                        rect.y = floats[1];
                    if (floats.Length >= 3)
                        rect.width = floats[2];
                    if (floats.Length >= 4)
                        rect.height = floats[3];

                    value = (T)Convert.ChangeType(rect, typeof(T));
                    return true;
                }

                if (type == typeof(Color))
                {
                    float[] floats = ParseToArray<float>(stringValue, false, true);
                    Color color = new Color();
                    if (floats.Length >= 1)
                        color.r = floats[0];
                    if (floats.Length >= 2)
                        color.g = floats[1];
                    if (floats.Length >= 3)
                        color.b = floats[2];
                    if (floats.Length >= 4)
                        color.a = floats[3];
                    else
                        color.a = 1.0f;

                    value = (T)Convert.ChangeType(color, typeof(T));
                    return true;
                }

                IConvertible vC = value as IConvertible;
                if (vC != null)
                {
                    value = (T)Convert.ChangeType(stringValue, typeof(T));
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the parse string to make it equalize to value. Primitive values accept '#' hex prefix and 'f' or 'd' suffix. Enumerators use Enum.Parse. Also sets the type value if it is right. Returns true or false. 
        /// </summary>
        /// <returns><c>true</c>, if parse string was tryed, <c>false</c> otherwise.</returns>
        /// <param name="typeT">Primitive or Plain-Old Class (POCO) type of value.</param>
        /// <param name="stringValue">String value.</param>
        /// <param name="value">Value. Left untouched if parsing fails.</param>
        public static bool TryParseString(Type typeT, string stringValue, ref object value)
        {
            try
            {
                if (string.IsNullOrEmpty(stringValue))
                {
                    return false;
                }

                if (typeT.IsPrimitive)
                {
                    // Modifier check
                    stringValue = stringValue.Trim().ToLower();
                    if (stringValue.StartsWith("#"))
                    {
                        long r = long.Parse(stringValue.Substring(1), System.Globalization.NumberStyles.AllowHexSpecifier);
                        value = Convert.ChangeType(r, typeof(int));
                        return true;
                    }
                    if (stringValue.EndsWith("f") || stringValue.EndsWith("d"))
                    {
                        stringValue = stringValue.Substring(0, stringValue.Length - 1);
                    }
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        return false;
                    }
                    value = Convert.ChangeType(stringValue, typeT);
                    return true;
                }

                if (typeT.IsEnum)
                {
                    stringValue = stringValue.Trim();
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        return false;
                    }
                    value = Enum.Parse(typeT, stringValue);
                    return true;
                }

                if (typeT == typeof(string))
                {
                    value = stringValue;
                    return true;
                }

                IConvertible vC = value as IConvertible;
                if (vC != null)
                {
                    value = Convert.ChangeType(stringValue, typeT);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary> Converts the any object to string. </summary>
        /// <returns>The result string which can be parsed.</returns>
        /// <param name="value">Any value.</param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static string ToString<T>(T value, bool isCommaSeperator = false)
        {
            if (IsNull(value))
                return string.Empty;

            if (value is Vector2)
                return ToString((Vector2)Convert.ChangeType(value, typeof(Vector2)), isCommaSeperator);
            if (value is Vector3)
                return ToString((Vector3)Convert.ChangeType(value, typeof(Vector3)), isCommaSeperator);
            if (value is Rect)
                return ToString((Rect)Convert.ChangeType(value, typeof(Rect)), isCommaSeperator);

            return value.ToString();
        }

        /// <summary> Converts the vector2 to string. </summary>
        /// <returns>The result string which can be parsed.</returns>
        /// <param name="value">Vector2 value.</param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static string ToString(Vector2 value, bool isCommaSeperator = false)
        {
            char sepChar = isCommaSeperator ? CommaSplitChar : SplitCharSeparator;
            string sep = string.Empty + sepChar;

            return value.x + sep + value.y;
        }

        /// <summary> Converts the vector3 to string. </summary>
        /// <returns>The result string which can be parsed.</returns>
        /// <param name="value">Vector3 value.</param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static string ToString(Vector3 value, bool isCommaSeperator = false)
        {
            char sepChar = isCommaSeperator ? CommaSplitChar : SplitCharSeparator;
            string sep = string.Empty + sepChar;

            return value.x + sep + value.y + sep + value.z;
        }

        /// <summary> Converts the rect to string. </summary>
        /// <returns>The result string which can be parsed.</returns>
        /// <param name="value">Rect value.</param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static string ToString(Rect value, bool isCommaSeperator = false)
        {
            char sepChar = isCommaSeperator ? CommaSplitChar : SplitCharSeparator;
            string sep = string.Empty + sepChar;

            return value.x + sep + value.y + sep + value.width + sep + value.height;
        }

        public static string ToString<TK,TV>(Dictionary<TK,TV> dict)
        {
            if (dict == null)
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var pair in dict)
            {
                sb.Append(SplitCharBegin).Append(pair.Key).Append(SplitCharSeparator).Append(pair.Value).Append(SplitCharEnd);
            }

            return sb.ToString();
        }

        public static Dictionary<TK, TV> ParseToDictionary<TK,TV> (string line)
        {
            if (line == null)
                return null;

            string[] vals = line.Split(new[] { SplitCharEnd }, StringSplitOptions.RemoveEmptyEntries);
            var result = new Dictionary<TK, TV>();

            for (var i = 0; i < vals.Length; i++)
            {
                string entry = vals[i].TrimStart(SplitCharBegin);
                int sep = entry.IndexOf(SplitCharSeparator);
                string sk = sep < 0 ? entry : entry.Substring(0, sep);
                string sv = sep < 0 ? string.Empty : entry.Substring(sep + 1);

                TK k = default(TK);
                if (!TryParseString(sk, ref k))
                    return null;

                TV v = default(TV);
                if (sv.Length > 0 && !TryParseString(sv, ref v))
                    return null;

                result.Add(k, v);
            }

            return result;
        }
        #endregion

        #region Parsing without Delegates

        /// <summary> Converts the array to string. </summary>
        /// <returns>The result string which can be parsed.</returns>
        /// <param name="array">Any value with quick transform to another type.</param>
        /// <param name="isLengthValue">If set to <c>true</c> writes the length. Otherwise equals to array length but doesnt write it to string </param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static string ToString<T>(T[] array, bool isLengthValue = false, bool isCommaSeperator = false)
        {
            StringBuilder sb = new StringBuilder();

            if (array == null)
            {
                if (!isLengthValue)
                    return null;

                if (isCommaSeperator)
                    return sb.Append(-1).Append(CommaSplitChar).ToString();
                else
                    return sb.Append(SplitCharBegin).Append(-1).Append(SplitCharEnd).ToString();
            }

            if (isLengthValue)
            {
                if (isCommaSeperator)
                    sb.Append(array.Length).Append(CommaSplitChar);
                else
                    sb.Append(SplitCharBegin).Append(array.Length).Append(SplitCharEnd);
            }

            foreach (T v in array)
            {
                if (!isCommaSeperator)
                    sb.Append(SplitCharBegin);
                sb.Append(ToString(v, true));
                if (isCommaSeperator)
                    sb.Append(CommaSplitChar);
                else
                    sb.Append(SplitCharEnd);
            }

            return sb.ToString();
        }

        /// <summary> Parses the string to array. </summary>
        /// <returns>The parsed array.</returns>
        /// <param name="line">String value.</param>
        /// <param name="isLengthValue">If set to <c>true</c> first value will be count and it will not be added to resulting array. Otherwise equals to array length.</param>
        /// <param name="isCommaSeperator">Split charater is comma. Otherwise it is splitBegin</param>
        public static T[] ParseToArray<T>(string line, bool isLengthValue = false, bool isCommaSeperator = false)
        {
            if (string.IsNullOrEmpty(line))
                return null;

            char[] splitterChars = isCommaSeperator ? CommaSplitChars : SplitChars;
            string[] vals = line.Split(splitterChars, StringSplitOptions.RemoveEmptyEntries);
            if (vals.Length <= 0)
                return null;

            int startIndex = 0;
            if (isLengthValue)
            {
                int length = -1;
                if (!TryParseString(vals[startIndex++], ref length))
                {
                    return null;
                }

                if (length < 0)
                    return null;
            }

            List<T> result = new List<T>();
            while (true)
            {
                if (startIndex >= vals.Length)
                    break;
                string sv = vals[startIndex++];
                T v = default(T);
                if (!TryParseString(sv, ref v))
                {
                    return null;
                }

                result.Add(v);
            }

            return result.ToArray();
        }

        #endregion Parsing without Delegates

        public static float ParseFloatWithMultiplicator(string text, float defaultValue = 0f)
        {
            if (string.IsNullOrEmpty(text))
                return defaultValue;

            float multiplicator = 1f;

            char modifierChar = text[text.Length - 1];
            modifierChar = char.ToLower(modifierChar);
            if (modifierChar == 'k') // like thousand
            {
                multiplicator = 1000f;
            }
            else if (modifierChar == 'm') // like million
            {
                multiplicator = 1000000f;
            }
            else if (modifierChar == 'b') // like billion
            {
                multiplicator = 1000000000f;
            }
            else if (modifierChar == 'x') // like thousandth
            {
                multiplicator = 1f / 1000f;
            }
            else if (modifierChar == 'u') // like millionth
            {
                multiplicator = 1f / 1000000f;
            }

            if (multiplicator != 1f)
            {
                text = text.Substring(0, text.Length - 1);
            }

            float val;
            if (!float.TryParse(text, out val))
            {
                val = defaultValue;
            }
            else
            {
                val *= multiplicator;
            }
            return val;
        }

        /// <summary> Gets the trimmed text part before the tilde. If there is no tilde, the whole trimmed text. </summary>
        /// <returns>The text part.</returns>
        /// <param name="sourceText">Source text.</param>
        public static string SplitTextFromTilded(string sourceText)
        {
            if (sourceText == null)
                return string.Empty;

            int l = sourceText.IndexOf(TextAndTildedNumberSplitChar);
            if (l < 0)
                return sourceText.Trim();

            return sourceText.Substring(0, l).Trim();
        }

        /// <summary>
        /// Splits source string from tilded part.
        /// If there is any tilded number AND text, then result text is set AND result number is set
        /// If there is any tilded NUMBER ONLY, text is null AND result number is set
        /// If there is any tilded TEXT ONLY, text is set AND number is untouched
        /// No tilded part at all, always false, text is the source text AND result number is untouched
        /// </summary>
        /// <returns>True if sourceText has any tilded part.</returns>
        /// <param name="sourceText">Source text.</param>
        /// <param name="text">Result text.</param>
        /// <param name="number">Result number.</param>
        /// <param name="defaultValue">Default number value to be used if tilded value cant read as number.</param>
        public static bool SplitTextAndTildedNumber(string sourceText, out string text, out float number, float defaultValue)
        {
            text = null;
            number = defaultValue;

            if (sourceText == null)
                return false;

            int l = sourceText.IndexOf(TextAndTildedNumberSplitChar);
            if (l < 0)
            {
                text = sourceText;
                return false;
            }

            if (l <= 0)
            {
                text = null;
            }
            else
            {
                text = sourceText.Substring(0, l).Trim();
            }

            if (l + 1 < sourceText.Length)
            {
                number = ParseFloatWithMultiplicator(sourceText.Substring(l + 1).Trim(), defaultValue);
            }

            return true;
        }

        /// <summary>
        /// Splits the tilded texts into two.
        /// Before tilda symbol and after tilda symbol.
        /// 
        /// </summary>
        /// <param name="sourceText">Source text.</param>
        /// <param name="textFirst">Before tilda text.</param>
        /// <param name="textSecond">After tilda text.</param>
        public static bool SplitTildedTexts(string sourceText, out string textFirst, out string textSecond)
        {
            textFirst = null;
            textSecond = null;

            if (string.IsNullOrEmpty(sourceText))
                return false;

            int tildaIndex = sourceText.IndexOf(TextAndTildedNumberSplitChar);
            if (tildaIndex < 0)
            {
                textFirst = sourceText;
                return false;
            }

            if (tildaIndex == 0)
            {
                textFirst = sourceText.Substring(1); // tilda is a first of text, discard tilda
                return true;
            }

            textFirst = sourceText.Substring(0, tildaIndex).Trim();

            if (tildaIndex + 1 < sourceText.Length)
            {
                textSecond = sourceText.Substring(tildaIndex + 1).Trim();
            }

            return true;
        }

        /// <summary> Splits the string with split char and returns the splited tokens as a list. </summary>
        /// <returns>The list result of tokens.</returns>
        /// <param name="source">Source.</param>
        /// <param name="splitChars">Split chars.</param>
        /// <param name="isLowerCase">Tokens will be lower case or not.</param>
        /// <param name="isKeepingEmpty">If token is empty (length=0) should it be saved in list or not.</param>
        /// <param name="tokens">Output list.</param>
        public static List<string> SplitBySeperator(string source, char[] splitChars, bool isLowerCase = false, bool isKeepingEmpty = false, List<string> tokens = null)
        {
            if (tokens == null)
                tokens = new List<string>();

            if (splitChars == null || string.IsNullOrEmpty(source))
                return tokens;

            string[] strs = source.Split(splitChars);
            foreach (string str in strs)
            {
                string s = str.Trim();
                if (isLowerCase)
                    s = s.ToLower();
                if (!isKeepingEmpty && string.IsNullOrEmpty(s))
                    continue;
                tokens.Add(s);
            }

            return tokens;
        }

        /// <summary> Parses the enumerator of generic type. Tricky Enum.Parse. </summary>
        /// <returns>The parsed enumerator value.</returns>
        /// <param name="text">Text to be parsed.</param>
        /// <param name="defaultValue">Default value that will be accepted as a result if enumerator is not find.</param>
        public static T ParseEnum<T>(string text, T defaultValue)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        #endregion

        #region Text formatting with tags


        /// <summary> Uses Globals.Current.GetLanguageValue to get a value from language file. </summary>
        /// <returns>The language value.</returns>
        /// <param name="key">Key of the value.</param>
        public static string GetLanguageValue(string key)
        {
            return Globals.Current.GetLanguageValue(key, true);
        }

        /// <summary> Uses Globals.Current.GetLanguageValue to get a value from language file. Chooses the singular (".1") or plural (".x") key by number. </summary>
        /// <returns>The language value.</returns>
        /// <param name="key">Key of the value.</param>
        public static string GetLanguageValue(string key, float number)
        {
            string text = null;

            if (string.IsNullOrEmpty(key))
                return null; // skip parsing

            if (number <= 0)
            {
                text = Globals.Current.GetLanguageValue(key, false);

                if (string.IsNullOrEmpty(text))
                {
                    text = Globals.Current.GetLanguageValue(key + ".1", false);
                }
            }
            else if (number == 1)
            {
                text = Globals.Current.GetLanguageValue(key + ".1", false);

                if (string.IsNullOrEmpty(text))
                {
                    text = Globals.Current.GetLanguageValue(key, false);
                }
            }
            else
            {
                text = Globals.Current.GetLanguageValue(key + ".x", false);

                if (string.IsNullOrEmpty(text))
                {
                    text = Globals.Current.GetLanguageValue(key, false);
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogWarning("Unknown language key requested:" + key + ", with number:" + number);
                text = null;
            }

            return text;
        }



        public static char GetLetterWithoutDiacritics(char c)
        {
            string cStr = c.ToString().Normalize(System.Text.NormalizationForm.FormD);

            if (cStr.Length <= 1)
                return c;

            // First char is the base letter
            return cStr[0];
        }

        public static string GetStringByLettersAndNumbers(string text, bool isSkippingSymbols = false, bool isEncrypting = false)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            string result = string.Empty;

            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];

                int id = -1;
                if (c >= 'A' && c <= 'Z')
                {
                    id = c - 'A';
                }
                else if (c >= 'a' && c <= 'v')
                {
                    id = c - 'a' + 26;
                }
                else if (c >= '0' && c <= '9')
                {
                    id = c - '0' + 26 + 22;
                }

                if (id >= 0)
                {
                    if (isEncrypting)
                    {
                        id = (id + 17) % 58;
                    }

                    if (id < 26)
                    {
                        c = (char)(id + 'A');
                    }
                    else if (id < 48)
                    {
                        c = (char)(id - 26 + 'a');
                    }
                    else
                    {
                        c = (char)(id - 26 - 22 + '0');
                    }
                    result += c;
                }
                else
                {
                    // Special character, encode as char code between x and y
                    id = c;
                    if (isSkippingSymbols && !char.IsLetterOrDigit(c))
                    {
                        c = '_';
                    }

                    if (c == ' ' || c == '_')
                    {
                        result += 'z';
                    }
                    else
                    {
                        if (isEncrypting)
                        {
                            id = 255 - id;
                        }

                        result += "x" + id + "y";
                    }
                }
            }

            return result;
        }

        public static string DecodeStringByLettersAndNumbers(string text, bool isSkippingSymbols = false, bool isEncrypting = false)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            string result = string.Empty;

            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];

                if (c == 'x')
                {
                    // Special character parsing begin
                    ++i;

                    int id = 0;

                    while (true)
                    {
                        if (i >= text.Length)
                            break;

                        c = text[i];

                        if (c == 'y')
                            break;

                        id = id * 10 + (c - '0');

                        ++i;
                    }

                    if (isEncrypting)
                    {
                        id = 255 - id;
                    }

                    result += (char)id;
                }
                else if (c == 'z')
                {
                    // Space character
                    result += ' ';
                }
                else
                {
                    int id = -1;
                    if (c >= 'A' && c <= 'Z')
                    {
                        id = c - 'A';
                    }
                    else if (c >= 'a' && c <= 'v')
                    {
                        id = c - 'a' + 26;
                    }
                    else if (c >= '0' && c <= '9')
                    {
                        id = c - '0' + 26 + 22;
                    }

                    if (id >= 0)
                    {
                        if (isEncrypting)
                        {
                            id = (id - 17 + 58) % 58;
                        }

                        if (id < 26)
                        {
                            c = (char)(id + 'A');
                        }
                        else if (id < 48)
                        {
                            c = (char)(id - 26 + 'a');
                        }
                        else
                        {
                            c = (char)(id - 26 - 22 + '0');
                        }
                        result += c;
                    }
                }
            }

            return result;
        }

        public static IEnumerable<string> SplitAndKeep(this string s, char[] splitChars)
        {
            int start = 0, index;

            while ((index = s.IndexOfAny(splitChars, start)) != -1)
            {
                if (index - start > 0)
                    yield return s.Substring(start, index - start);

                yield return s.Substring(index, 1);

                start = index + 1;
            }

            if (start < s.Length)
            {
                yield return s.Substring(start);
            }
        }

        public static bool IsFormattingWithTags(string sourceText)
        {
            if (string.IsNullOrEmpty(sourceText))
                return false;

            return sourceText.IndexOf(SplitCharBegin) >= 0;
        }

        public static string Tag_CloseLast = "/";
        public static string Tag_CapitalFirst = "cap";
        public static string Tag_RemoveDoubleSpaces = "1space";
        public static string Tag_Trim = "trim";

        public static string Tag_NewLine = "n";
        public static string Tag_Space = "s";
        public static string Tag_FormatBold = "b";
        public static string Tag_FormatUnderlined = "u";
        public static string TagPrefix_Language = "!";
        public static string TagPrefix_Number = "%";
        public static string TagPrefix_DigitsNumber = TagPrefix_Number + "#";
        public static string TagPrefix_FloatNumber = TagPrefix_Number + "%";
        public static string TagPrefix_IndexNumber = TagPrefix_Number + ".";
        public static string TagPrefix_ReplaceNumber = "^";

        public static string TagPrefix_SizePlus = "+";
        public static string TagPrefix_SizeMinus = "-";
        public static string TagPrefix_Color = "*";

        public static string TagNumberText_One = "Tag.Number.One";
        public static string TagNumberText_Two = "Tag.Number.Two";

        public static string TagNumberText_Thousand = "Tag.Number.Thousand";
        public static string TagNumberId_Thousand = "<thousand>";
        public static string TagNumberText_Million = "Tag.Number.Million";
        public static string TagNumberId_Million = "<million>";

        public static string TagNumberText_IndexedPrefix = "Tag.Number.Index";
        public static string TagNumberId_Index = "<index>";

        public static string DefaultNumberId = "<default>";

        public static string FormatWithTags(string sourceText, Dictionary<string, string> textsByTag = null, Dictionary<string, float> numbersById = null, string langPrefix = "")
        {
            if (string.IsNullOrEmpty(sourceText))
                return sourceText;


            if (textsByTag == null)
                textsByTag = new Dictionary<string, string>();

            if (numbersById == null)
                numbersById = new Dictionary<string, float>();

            if (langPrefix == null)
                langPrefix = string.Empty;

            StackList<string> closeTags = new StackList<string>();
            StackList<ParseTagsLoop> sourceTextLoops = new StackList<ParseTagsLoop>();
            StringBuilder result = new StringBuilder();

            bool isCapFirst = false;
            bool isRemoveDoubleSpaces = false;
            bool isTrim = false;

            ParseTagsLoop loop = new ParseTagsLoop(sourceText);

            // This safe value is needed
            int safeVal = 10000;
            while (true)
            {
                if ((--safeVal) <= 0)
                {
                    Debug.LogError("FormatWithTags: Loop safe EXIT!");
                    break;
                }

                if (loop == null)
                {
                    if (sourceTextLoops.Count <= 0)
                        break;

                    loop = sourceTextLoops.Pop();
                    continue;
                }
                sourceText = loop.SourceText;
                int index = loop.SourceIndex;
                if (index < 0 || index >= sourceText.Length)
                {
                    loop = null;
                    continue;
                }

                int startTagIndex = sourceText.IndexOf(SplitCharBegin, index);
                if (startTagIndex < 0)
                {
                    result.Append(sourceText.Substring(index));
                    loop = null;
                    continue;
                }
                else if (startTagIndex > index)
                {
                    result.Append(sourceText.Substring(index, startTagIndex - index));
                }

                int endTagIndex = sourceText.IndexOf(SplitCharEnd, startTagIndex);
                if (endTagIndex < 0 || startTagIndex + 1 >= endTagIndex)
                {
                    loop = null;
                    continue;
                }

                string tag = sourceText.Substring(startTagIndex + 1, (endTagIndex - (startTagIndex + 1)));
                index = endTagIndex + 1;
                loop.SourceIndex = index;

                if (tag.Length <= 0)
                    continue;

                if (tag == Tag_CloseLast)
                {
                    if (closeTags.Count > 0)
                    {
                        result.Append(closeTags.Pop());
                    }
                }
                else if (tag == Tag_CapitalFirst)
                    isCapFirst = true;
                else if (tag == Tag_RemoveDoubleSpaces)
                    isRemoveDoubleSpaces = true;
                else if (tag == Tag_Trim)
                    isTrim = true;
                else if (tag.StartsWith(TagPrefix_Language))
                {
                    string numberFromTag = null;
                    float numberFromTagValue = 0f;
                    if (SplitTextAndTildedNumber(tag.Substring(TagPrefix_Language.Length), out numberFromTag, out numberFromTagValue, -1f))
                    {
                        numbersById[DefaultNumberId] = numberFromTagValue;
                    }

                    string langText = GetLanguageValue(langPrefix + numberFromTag.Trim(), numberFromTagValue);
                    if (string.IsNullOrEmpty(langText))
                    {
                        continue;
                    }

                    sourceTextLoops.Push(loop);
                    loop = new ParseTagsLoop(langText);

                    continue;
                }
                else if (tag.StartsWith(TagPrefix_Number))
                {
                    string numberFromTag = null;
                    bool isDigitModifier = tag.StartsWith(TagPrefix_DigitsNumber);
                    bool isDecimalModifier = tag.StartsWith(TagPrefix_FloatNumber);
                    bool isIndexModifier = tag.StartsWith(TagPrefix_IndexNumber);
                    if (isDigitModifier)
                    {
                        numberFromTag = tag.Substring(TagPrefix_DigitsNumber.Length);
                    }
                    else if (isDecimalModifier)
                    {
                        numberFromTag = tag.Substring(TagPrefix_FloatNumber.Length);
                    }
                    else if (isIndexModifier)
                    {
                        numberFromTag = tag.Substring(TagPrefix_IndexNumber.Length);
                    }
                    else
                    {
                        numberFromTag = tag.Substring(TagPrefix_Number.Length);
                    }
                    if (string.IsNullOrEmpty(numberFromTag))
                    {
                        numberFromTag = DefaultNumberId;
                    }

                    bool canAppendNumber = true;

                    float number = 0f;
                    while (true)
                    {
                        // by value
                        if (TryParseString(numberFromTag, ref number))
                        {
                            break;
                        }

                        // by number
                        if (numbersById.TryGetValue(numberFromTag, out number))
                        {
                            break;
                        }

                        // by variables
                        string vValue;
                        if (textsByTag.TryGetValue(numberFromTag, out vValue) && TryParseString(vValue, ref number))
                        {
                            break;
                        }

                        canAppendNumber = false;
                        break;
                    }

                    if (!canAppendNumber)
                    {
                        continue;
                    }

                    if (isDigitModifier)
                    {
                        result.Append(((int)number).ToString("0"));
                        continue;
                    }

                    if (isDecimalModifier)
                    {
                        result.Append(number.ToString());
                        continue;
                    }

                    if (isIndexModifier)
                    {
                        int indL = (int)number;

                        // Search index text
                        string indText = null;
                        if (indL > 0)
                        {
                            indText = GetLanguageValue(TagNumberText_IndexedPrefix + "." + indL);
                        }

                        // If index text is ok, do just append it, nothing to check anymore
                        if (string.IsNullOrEmpty(indText))
                        {
                            // Search index Language[Prefix.i] for n in integer
                            indText = GetLanguageValue(TagNumberText_IndexedPrefix, indL);
                            if (!string.IsNullOrEmpty(indText))
                            {
                                // Has index style language
                                numbersById[TagNumberId_Index] = indL;

                                sourceTextLoops.Push(loop);
                                loop = new ParseTagsLoop(indText);

                                continue;
                            }
                        }

                        // Else do append it, nothing to check anymore
                        if (string.IsNullOrEmpty(indText))
                        {
                            indText = indL.ToString();
                        }
                        result.Append(indText);
                        continue;
                    }


                    // Test special rounded Million
                    int million = Mathf.RoundToInt(number / 1000000f);
                    if (million > 0 && million * 10 == Mathf.RoundToInt(number / 100000f))
                    {
                        string millionText = GetLanguageValue(TagNumberText_Million, million);
                        if (!string.IsNullOrEmpty(millionText))
                        {
                            numbersById[TagNumberId_Million] = million;

                            sourceTextLoops.Push(loop);
                            loop = new ParseTagsLoop(millionText);

                            continue;
                        }
                    }

                    // Test special rounded Thousand
                    int thousand = Mathf.RoundToInt(number / 1000f);
                    if (thousand > 0 && thousand * 10 == Mathf.RoundToInt(number / 100f))
                    {
                        string thousandText = GetLanguageValue(TagNumberText_Thousand, thousand);
                        if (!string.IsNullOrEmpty(thousandText))
                        {
                            numbersById[TagNumberId_Thousand] = thousand;

                            sourceTextLoops.Push(loop);
                            loop = new ParseTagsLoop(thousandText);

                            continue;
                        }
                    }

                    // Test special rounded int
                    int zeroOneTwo = Mathf.RoundToInt(number);
                    if (zeroOneTwo == 1)
                    {
                        string numText = GetLanguageValue(TagNumberText_One);
                        if (!string.IsNullOrEmpty(numText))
                        {
                            sourceTextLoops.Push(loop);
                            loop = new ParseTagsLoop(numText);

                            continue;
                        }
                    }

                    if (zeroOneTwo == 2)
                    {
                        string numText = GetLanguageValue(TagNumberText_Two);
                        if (!string.IsNullOrEmpty(numText))
                        {
                            sourceTextLoops.Push(loop);
                            loop = new ParseTagsLoop(numText);

                            continue;
                        }
                    }

                    // So append it, nothing to check anymore
                    result.Append(((int)number).ToString("0"));
                    continue;
                }
                else if (tag.StartsWith(TagPrefix_SizePlus) || tag.StartsWith(TagPrefix_SizeMinus))
                {
                    string textBySize;
                    if (textsByTag.TryGetValue(tag, out textBySize))
                    {
                        result.Append(textBySize);
                        closeTags.Push("</size>");
                        continue;
                    }

                    string number;
                    bool isPlus = tag.StartsWith(TagPrefix_SizePlus);
                    if (isPlus)
                    {
                        number = tag.Substring(TagPrefix_SizePlus.Length);
                    }
                    else
                    {
                        number = tag.Substring(TagPrefix_SizeMinus.Length);
                    }

                    int n = 0;

                    if (TryParseString(number, ref n))
                    {
                        result.Append("<size=");
                        if (isPlus)
                            result.Append('+');
                        else
                            result.Append('-');
                        result.Append(n);
                        result.Append('>');
                        closeTags.Push("</size>");
                        continue;
                    }

                    continue;
                }
                else if (tag.StartsWith(TagPrefix_Color))
                {
                    string colorText;
                    if (textsByTag.TryGetValue(tag, out colorText))
                    {
                        result.Append(colorText);
                        closeTags.Push("</color>");
                        continue;
                    }

                    string number = tag.Substring(TagPrefix_Color.Length);

                    result.Append("<color=#");
                    result.Append(number);
                    result.Append('>');
                    closeTags.Push("</color>");
                    continue;
                }
                else if (tag == Tag_NewLine)
                {
                    result.Append("\n");
                }
                else if (tag == Tag_Space)
                {
                    result.Append(" ");
                }
                else if (tag == Tag_FormatBold)
                {
                    result.Append("<b>");
                    closeTags.Push("</b>");
                    continue;
                }
                else if (tag == Tag_FormatUnderlined)
                {
                    result.Append("<u>");
                    closeTags.Push("</u>");
                    continue;
                }
                else if (tag.StartsWith(TagPrefix_ReplaceNumber))
                {
                    string numberFromTag = null;
                    float numberFromTagValue = 0f;
                    if (SplitTextAndTildedNumber(tag.Substring(TagPrefix_ReplaceNumber.Length), out numberFromTag, out numberFromTagValue, -1f))
                    {
                        numbersById[numberFromTag] = numberFromTagValue;
                    }
                }
                else
                {
                    string vText;
                    if (textsByTag.TryGetValue(tag, out vText))
                    {
                        sourceTextLoops.Push(loop);
                        loop = new ParseTagsLoop(vText);
                        continue;
                    }
                }
            }

            isTrim |= isRemoveDoubleSpaces;

            // hanlde post format of results
            if (isCapFirst || isRemoveDoubleSpaces || isTrim)
            {
                var sb2 = result;
                bool rem = false;

                // first trim ending
                if (isTrim)
                {
                    var l = sb2.Length - 1;
                    while (true)
                    {
                        if (l < 0)
                            break;
                        var cx = sb2[l];
                        if (cx == '>')
                            rem = true;
                        else if (cx == '<')
                            rem = false;
                        else if (!rem)
                        {
                            if (!char.IsWhiteSpace(cx))
                                break;
                        }
                        --l;
                    }
                    ++l;
                    if (l < sb2.Length)
                    {
                        sb2.Remove(l, sb2.Length - l);
                    }
                }

                // Loop tags format
                var newCap = true;
                bool newSpace = isTrim;
                bool canDot = false;
                bool dot = false;
                bool let = false;
                rem = false;
                var i = 0;
                while (i < sb2.Length)
                {
                    var c = sb2[i];

                    // Catched tag state
                    if (c == '<')
                    {
                        ++i;
                        rem = true;
                        continue;
                    }

                    if (c == '>')
                    {
                        ++i;
                        rem = false;
                        continue;
                    }

                    if (rem)
                    {
                        ++i;
                        continue;
                    }

                    // Char classification
                    var wc = char.IsWhiteSpace(c);
                    var lineBreak = c == '\n' || c == '\r';
                    var letter = char.IsLetter(c);
                    var digit = char.IsDigit(c);

                    // Remove double spaces
                    if (isRemoveDoubleSpaces)
                    {
                        if (wc)
                        {
                            if (newSpace && !lineBreak)
                            {
                                sb2.Remove(i, 1);
                                continue;
                            }
                            newSpace = true;
                        }
                        else
                        {
                            newSpace = false;
                        }
                    }

                    // Capitalize First if accepted
                    if (isCapFirst)
                    {
                        if (c == '.')
                        {
                            if (!canDot)
                            {
                                if (let && dot)
                                {
                                    newCap = true;
                                }
                            }
                        }
                        else if (c == '!' || c == '?')
                        {
                            newCap = true;
                        }
                        else if (!wc)
                        {
                            if (newCap)
                            {
                                newCap = false;
                                if (letter)
                                {
                                    sb2[i] = char.ToUpper(c);
                                    continue;
                                }
                            }
                        }
                    }

                    canDot = digit;
                    dot = let;
                    let = letter;
                    ++i;
                }
            }

            // return as result string
            return result.ToString();
        }

        public class ParseTagsLoop
        {
            public string SourceText;
            public int SourceIndex;

            public ParseTagsLoop(string text)
            {
                this.SourceText = text;
                this.SourceIndex = 0;
            }
        }

        public enum TimeFormats
        {
            Dt_HH_MM_SS,
            Dt_HH_MM_SS_MS1,
            Dt_Ht_Mt_St
        }

        #region DateTime


        static string TimePrefix = "Time.Text.";
        static string TimeDaysText = "Day";
        static string TimeHoursText = "Hour";
        static string TimeMinutesText = "Minute";
        static string TimeSecondsText = "Second";
        static string TimeDaysValue = "days";
        static string TimeHoursValue = "hours";
        static string TimeMinutesValue = "minutes";
        static string TimeSecondsValue = "seconds";
        static System.DateTime NullDateTime = new System.DateTime(2016, 1, 1);

        /// <summary> Gets the seconds elapsed from the start of 2016 until now. </summary>
        public static double CurrentDateTime
        {
            get
            {
                System.DateTime now = System.DateTime.Now;
                long ticks = now.Ticks - NullDateTime.Ticks;
                return new TimeSpan(ticks).TotalSeconds;
            }
        }

        /// <summary> Gets the current date as year * 1000 + day of year. </summary>
        public static int CurrentDateYearsAndDays
        {
            get
            {
                System.DateTime now = System.DateTime.Now;
                return now.Year * 1000 + now.DayOfYear;
            }
        }

        /// <summary> Gets the elapsed days between two dates given as year * 1000 + day of year. </summary>
        /// <returns>Elapsed days.</returns>
        /// <param name="yd1">First date.</param>
        /// <param name="yd2">Second date.</param>
        public static int GetElapsedDaysBetweenYearsAndDays(int yd1, int yd2)
        {
            if (yd1 < yd2)
            {
                int swap = yd1;
                yd1 = yd2;
                yd2 = swap;
            }

            int year1 = yd1 / 1000;
            int day1 = yd1 % 1000;
            int year2 = yd2 / 1000;
            int day2 = yd2 % 1000;

            int days = day1 - day2;
            for (int year = year2; year < year1; ++year)
            {
                days += System.DateTime.IsLeapYear(year) ? 366 : 365;
            }

            return days;
        }

        /// <summary> Gets the convenient string (with time prefix) of time value. Also doesnt need a tag function for language value. Converts value directly. </summary>
        /// <returns>Correct string.</returns>
        /// <param name="time">Time value.</param>
        /// <param name="millisecDigits">Millisecond digit count that will be required. 1,2 or 3 only means millisec with 1,2 or 3 digits. 
        /// If required it is greater than zero, it shouldnt be kept in any place in code like Time.time. </param>
        public static string TimeToInDayShortString(double time, int millisecDigits = 0)
        {
            int msec;
            int sec;
            if (millisecDigits > 0)
            {
                sec = (int)Math.Floor(time);
                msec = (int)Math.Floor(1000 * (time - sec));
                if (msec > 999)
                    msec = 999;
                else if (msec < 0)
                    msec = 0;
            }
            else
            {
                msec = 0;
                sec = (int)Math.Ceiling(time);
            }

            int minutes = sec / 60;
            sec %= 60;
            int hours = minutes / 60;
            minutes %= 60;

            StringBuilder result = new StringBuilder();
            if (hours > 0)
            {
                result.Append(hours).Append(':');
                if (minutes < 10)
                    result.Append('0');
                result.Append(minutes).Append(':');

                if (sec < 10)
                    result.Append('0');
                result.Append(sec);
            }
            else
            {
                result.Append(minutes).Append(':');

                if (sec < 10)
                    result.Append('0');
                result.Append(sec);
                if (millisecDigits > 0)
                {
                    result.Append('.');
                    if (msec < 100)
                        result.Append('0');
                    else
                    {
                        result.Append(msec / 100);
                        msec %= 100;
                    }
                    if (msec < 10)
                        result.Append('0');
                    else
                    {
                        result.Append(msec / 10);
                        msec %= 10;
                    }
                    result.Append(msec);
                }
            }
            return result.ToString();
        }

        /// <summary> Gets the convenient string (with time prefix) of time value. Also doesnt need a tag function for language value. Converts value directly. </summary>
        /// <returns>Correct string.</returns>
        /// <param name="time">Time value.</param>
        /// <param name="format">Conversion Format.</param>
        public static string TimeToString(double time, TimeFormats format)
        {
            int millisecDigits = 0;
            if (format == TimeFormats.Dt_HH_MM_SS_MS1)
            {
                millisecDigits = 1;
            }

            int msec;
            int sec;
            if (millisecDigits > 0)
            {
                sec = (int)Math.Floor(time);
                msec = (int)Math.Floor(1000 * (time - sec));
                if (msec > 999)
                    msec = 999;
                else if (msec < 0)
                    msec = 0;
            }
            else
            {
                msec = 0;
                sec = (int)Math.Ceiling(time);
            }

            int minutes = sec / 60;
            sec %= 60;
            int hours = minutes / 60;
            minutes %= 60;
            int days = hours / 24;
            hours %= 24;
            string longKey = null;
            if (format == TimeFormats.Dt_HH_MM_SS || format == TimeFormats.Dt_HH_MM_SS_MS1)
            {
                if (days >= 1)
                {
                    longKey = TimePrefix + TimeDaysText;
                    if (days > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";
                }
                else
                {
                    return TimeToInDayShortString(time, millisecDigits);
                }
            }
            else if (format == TimeFormats.Dt_Ht_Mt_St)
            {
                if (days >= 2)
                {
                    longKey = TimePrefix + TimeDaysText;
                    if (days > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";
                }
                else if (days >= 1)
                {
                    longKey = TimePrefix + TimeDaysText + ".1";       //1 day 

                    if (hours > 0)
                    {
                        longKey = longKey + '.' + TimeHoursText;    // 1 day 2 hours
                        if (hours > 1)
                            longKey += ".x";
                        else
                            longKey += ".1";
                    }
                }
                else if (hours >= 3)
                {
                    longKey = TimePrefix + TimeHoursText;
                    if (hours > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";
                }
                else if (hours >= 1)
                {
                    longKey = TimePrefix + TimeHoursText;
                    if (hours > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";

                    if (minutes > 0)
                    {
                        longKey = longKey + '.' + TimeMinutesText;    // 1 hour 02 minutes
                        if (minutes > 1)
                            longKey += ".x";
                        else
                            longKey += ".1";
                    }
                }
                else if (minutes >= 10)
                {
                    longKey = TimePrefix + TimeMinutesText;
                    if (minutes > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";
                }
                else if (minutes >= 1)
                {
                    longKey = TimePrefix + TimeMinutesText;
                    if (minutes > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";

                    if (sec > 0)
                    {
                        longKey = longKey + '.' + TimeSecondsText;    // 1 minute 02 seconds
                        if (sec > 1)
                            longKey += ".x";
                        else
                            longKey += ".1";
                    }
                }
                else
                {
                    longKey = TimePrefix + TimeSecondsText;
                    if (sec > 1)
                        longKey += ".x";
                    else
                        longKey += ".1";
                }
            }

            Dictionary<string, float> numbersById = new Dictionary<string, float>();
            numbersById.Add(TimeDaysValue, days);
            numbersById.Add(TimeHoursValue, hours);
            numbersById.Add(TimeMinutesValue, minutes);
            numbersById.Add(TimeSecondsValue, sec);

            string timeString = FormatWithTags(string.Empty + SplitCharBegin + TagPrefix_Language + longKey + SplitCharEnd, null, numbersById, string.Empty);

            return timeString;
        }
        #endregion


        #endregion

        #region Extras

        /// <summary> Shuffle values in items with asked deep. This shuffling is not totally random even it is giving little/enough random effects. </summary>
        /// <param name="items">List of items to be shuffled.</param>
        /// <param name="deep">Random configuration value related with shuffle.</param>
        /// <param name="randomList">Ramdom list provides more efficient managable randoms. If null, uses Unity Random.Range() method.</param>
        /// <param name="itemsNumber">Number of items to be shuffled.</param>
        public static void ShuffleList<T>(List<T> items, int deep, RandomList randomList = null, int itemsNumber = -1)
        {
            if (items == null)
            {
                return;
            }

            if (itemsNumber < 0 || itemsNumber > items.Count)
                itemsNumber = items.Count;

            if (itemsNumber < 2)
                return;

            for (int j = 0; j < deep; ++j)
            {
                for (int i = 0; i < itemsNumber; ++i)
                {
                    int previ, prevj;
                    if ((j & 1) != 0)
                    {
                        if (randomList != null)
                        {
                            previ = randomList.Range(0, itemsNumber);
                            prevj = randomList.Range(0, itemsNumber);
                        }
                        else
                        {
                            previ = UnityEngine.Random.Range(0, itemsNumber);
                            prevj = UnityEngine.Random.Range(0, itemsNumber);
                        }
                    }
                    else
                    {
                        previ = i;
                        if (randomList != null)
                        {
                            prevj = i + randomList.Range(1, itemsNumber - 1);
                        }
                        else
                        {
                            prevj = i + UnityEngine.Random.Range(1, itemsNumber - 1);
                        }
                        if (prevj >= itemsNumber)
                            prevj -= itemsNumber;
                    }

                    if (previ == prevj)
                        continue;

                    var prev = items[previ];
                    var post = items[prevj];
                    items[previ] = post;
                    items[prevj] = prev;
                }
            }
        }

        /// <summary> Shuffle values in items with asked deep. This shuffling is not totally random even it is giving little/enough random effects. </summary>
        /// <param name="items">Items to be shuffled.</param>
        /// <param name="deep">Random configuration value related with shuffle.</param>
        /// <param name="randomList">Ramdom list provides more efficient managable randoms. If null, uses Unity Random.Range() method.</param>
        /// <param name="itemsNumber">Number of items to be shuffled.</param>
        public static void ShuffleArray<T>(T[] items, int deep, RandomList randomList = null, int itemsNumber = -1)
        {
            if (items == null)
            {
                return;
            }

            if (itemsNumber < 0 || itemsNumber > items.Length)
                itemsNumber = items.Length;

            if (itemsNumber < 2)
                return;

            for (int j = 0; j < deep; ++j)
            {
                for (int i = 0; i < itemsNumber; ++i)
                {
                    int previ, prevj;
                    if ((j & 1) != 0)
                    {
                        if (randomList != null)
                        {
                            previ = randomList.Range(0, itemsNumber);
                            prevj = randomList.Range(0, itemsNumber);
                        }
                        else
                        {
                            previ = UnityEngine.Random.Range(0, itemsNumber);
                            prevj = UnityEngine.Random.Range(0, itemsNumber);
                        }
                    }
                    else
                    {
                        previ = i;
                        if (randomList != null)
                        {
                            prevj = i + randomList.Range(1, itemsNumber - 1);
                        }
                        else
                        {
                            prevj = i + UnityEngine.Random.Range(1, itemsNumber - 1);
                        }
                        if (prevj >= itemsNumber)
                            prevj -= itemsNumber;
                    }

                    if (previ == prevj)
                        continue;

                    var prev = items[previ];
                    var post = items[prevj];
                    items[previ] = post;
                    items[prevj] = prev;
                }
            }
        }

        /// <summary> Orders the components in Z coordinate of base objects of each component. Components does not need to be attached to the real transform, it assumes transform of the component is the real/base transform. </summary>
        /// <param name="sources">Sources to be ordered.</param>
        /// <param name="isAscendant">Ascendant or descendant. If true, gets Ascendant value.</param>
        public static void OrderComponentsInZ<T>(T[] sources, bool isAscendant = true) where T : Component
        {
            int l = sources.Length;
            if (l <= 1)
                return;

            float[] vals = new float[l];
            for (int i = 0; i < vals.Length; i++)
            {
                if (sources[i] == null)
                {
                    vals[i] = 0f;
                    continue;
                }

                vals[i] = sources[i].transform.position.z;
                if (!isAscendant)
                    vals[i] = -vals[i];
            }

            bool swapped = false;
            while (true)
            {
                int i = 0;
                var prev = sources[i];
                float prev_Val = vals[i];

                for (int j = 1; j < l; j++)
                {
                    var post = sources[j];
                    float post_val = vals[j];

                    if (prev_Val > post_val)
                    {
                        //swap
                        sources[i] = post;
                        sources[j] = prev;
                        vals[i] = post_val;
                        vals[j] = prev_Val;

                        i = j; //swap means keep prev moving forward
                        swapped = true;
                    }
                    else
                    {
                        prev = post;
                        prev_Val = post_val;
                        i = j; //no swap means increment i by 1
                    }
                }
                if (!swapped)
                    break;

                swapped = false; //reset for the next pass
            } // keep sweeping until we go through without a swap
        }


        /// <summary>
        /// Exps the ratio of value, limit and expRatio.
        /// value is normalized by limit into 0...1, passed through ExpRatio and scaled back by limit.
        /// If limit is negative, the normalized value is mirrored (1 - value) and limit is used as absolute value.
        /// </summary>
        /// <returns>The ratio.</returns>
        /// <param name="value">Value.</param>
        /// <param name="expRatio">Exp ratio.</param>
        public static float ExpRatio(float value, float limit, float expRatio)
        {
            if (limit == 0f)
                return value;

            if (limit < 0)
                value = 1 - Mathf.Clamp01(value / -limit);
            else
                value = Mathf.Clamp01(value / limit);

            value = ExpRatio(value, expRatio);

            if (limit < 0)
                return (1 - Mathf.Clamp01(value)) * -limit;
            else
                return Mathf.Clamp01(value) * limit;
        }

        /// <summary>
        /// if expRatio=0 , result is value
        /// if expRatio=1 , result is value^2
        /// if expRatio=2 , result is value^3
        /// Values in between blend the neighbouring powers.
        /// </summary>
        /// <returns>The ratio.</returns>
        /// <param name="value">Value.</param>
        /// <param name="expRatio">Exp ratio.</param>
        public static float ExpRatio(float value, float expRatio)
        {
            if (expRatio < 0)
                expRatio = 0f;
            float tX = Mathf.Clamp01(1f - expRatio);
            float tXX = Mathf.Clamp01(1f - Mathf.Abs(expRatio - 1));
            float tXXX = Mathf.Clamp01(1f - Mathf.Abs(expRatio - 2));

            return value * tX + value * value * tXX + value * value * value * tXXX;
        }

        public static List<T> CopyTo<T>(List<T> sourceList, List<T> targetList = null)
        {
            if (targetList == null)
                targetList = new List<T>();

            if (sourceList.Count <= 0)
                return targetList;

            foreach (T arg in sourceList)
            {
                targetList.Add(arg);
            }

            return targetList;
        }

        public static string ToString<T>(List<T> values)
        {
            StringBuilder sb = new StringBuilder();

            if (values == null)
            {
                sb.Append(SplitCharBegin).Append("null").Append(SplitCharEnd);
            }
            else
            {
                sb.Append(SplitCharBegin).Append(values.Count).Append(SplitCharEnd);
                for (int i = 0; i < values.Count; ++i)
                {
                    T v = values[i];
                    if (i > 0)
                        sb.Append(SplitCharSeparator);

                    if (v == null)
                        sb.Append(SplitCharBegin).Append("null").Append(SplitCharEnd);
                    else
                        sb.Append(v.ToString());
                }
            }

            sb.Append(SplitCharBegin).Append("type").Append(SplitCharSeparator).Append(typeof(T)).Append(SplitCharEnd);
            return sb.ToString();
        }

        #endregion

    }
}
