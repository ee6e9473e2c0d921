using UnityEngine;
using UnityEngine.UI;

namespace Union.Common
{
    /// <summary>
    /// Special component that keeps the sprite of a prefab scene layer tinted with the shared background color, also in the editor
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    [ExecuteInEditMode]
    public class PrefabSceneLayer : MonoBehaviour
    {
        // Static global color for all prefab scenes
        public static Color BGColor = Color.black;

        public void Update()
        {
            RefreshEditor();
        }

        public void OnGUI()
        {
            RefreshEditor();
        }

        public void OnRenderObject()
        {
            RefreshEditor();
        }

        /// <summary>
        /// Called from Update, OnGUI and OnRenderObject so the tint tracks BGColor in edit mode,
        /// where Update alone runs only after scene changes.
        /// </summary>
        private void RefreshEditor()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null)
                sr.color = BGColor;
        }
    }
}
