// Stand-in for the Unity editor (UnityEditor): the asset calls of Toolkit.CreateOrReplaceAsset, compiled only with
// UNITY_EDITOR (never in this build); there is no asset database, so nothing is found and nothing is written.
#if UNITY_EDITOR
namespace UnityEditor
{
	public sealed class AssetDatabase
	{
		public static UnityEngine.Object LoadAssetAtPath(string assetPath, System.Type type) { return null; }
		public static void CreateAsset(UnityEngine.Object asset, string path) { }
		public static void SaveAssets() { }
		public static void Refresh() { }
	}

	public sealed class EditorUtility
	{
		public static void CopySerialized(UnityEngine.Object source, UnityEngine.Object dest) { }
	}
}
#endif
