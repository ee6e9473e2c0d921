/*
 * Holds one map layer's colour range and its effect and fitting values, and creates its blob mesh
 * on demand. On load it converts ColorMin and ColorMax to HSB, sets Color to white, clears
 * IsFitting and resets the effect values. The Mesh getter builds the mesh the first time it is
 * read by instantiating Map.MeshSource under this transform. PrepareMesh, FinishMesh and
 * ClearMeshes forward to that mesh and do nothing when no mesh can be made. Map is not serialized,
 * so code must assign it before Mesh is first read.
 */
using System;
using UnityEngine;

using Union.Common;
using Union.Visuals;

namespace Bs
{
	public class BsMapLayer : LoadableComponent
	{
		// -- Structure

		[System.NonSerialized, HideInInspector]
		public BsMap Map;
		public Color ColorMin;
		public Color ColorMax;
		public bool IsGradientColor;

		public bool ColorIsExclusive = true;
		public float ColorRandom = 0.1f; // Add random to the color
        private BsBlobMesh mMesh;

        #region Variables

        /// <summary>
        /// These stay default HSBColor values until OnComponentIsLoaded rebuilds them from ColorMin
        /// and ColorMax.
        /// </summary>
        HSBColor mHSBColorMin = new HSBColor ();
		HSBColor mHSBColorMax = new HSBColor ();
        #endregion

        #region Accessor

        public HSBColor HSBColorMin {
			get { return mHSBColorMin; }
		}

		public HSBColor HSBColorMax {
			get { return mHSBColorMax; }
		}

		public float ColorEffectsLerpAlpha { get; set; }

		public float ColorEffectsLerpColor { get; set; }

		public float ColorEffectsAlphaOffset { get; set; }

		public float MoveEffectsScale { get; set; }

		public float MoveEffectsSlideXByAlpha { get; set; }

		public float MoveEffectsSlideYByAlpha { get; set; }

		public bool IsFitting { get; set; }

		public bool IsLerpingToFit { get; set; }

		public float FittingValue { get; set; }

		public float FittingRatio { get; set; }

		public Vector2 FittingSpeed { get; set; }

		public Color Color { get; set; }

		public Vector2 Sliding { get; set; }

		public Vector2 NextSliding { get; set; }

		#endregion

		void LoadBlobs()
		{
			ClearBlobs();
		}

		public void ClearBlobs()
		{
			ColorEffectsLerpAlpha = 0f;
			ColorEffectsLerpColor = 0f;
			// The alpha offset and scale reset to 1 while the lerp and slide values reset to 0.
			ColorEffectsAlphaOffset = 1f;
			MoveEffectsScale = 1f;
			MoveEffectsSlideXByAlpha = 0f;
			MoveEffectsSlideYByAlpha = 0f;
		}

		public void PrepareMesh()
		{
			// Reading Mesh may create the mesh here; it is still null only when Map.MeshSource is
			// null.
			if (Mesh == null) {
				return;
			}
			Mesh.PrepareMeshes ();
		}

		public void FinishMesh()
		{
			if (Mesh == null) {
				return;
			}
			Mesh.FinishMeshes ();
		}

		public void ClearMeshes()
		{
			if (Mesh == null) {
				return;
			}
			Mesh.ClearMeshes ();
		}

        #region Accessor
        public BsBlobMesh Mesh
        {
            get {
                if (mMesh != null)
                {
                    return mMesh;
                }
                LoadMesh();
                return mMesh;
            }
        }

        public void LoadMesh()
        {
            // The mesh is created at most once and cached in mMesh.
            if (mMesh != null)
            {
                return;
            }
            if (Map.MeshSource == null)
            {
                return;
            }
            mMesh = Toolkit.InstantiateAndLoad(Map.MeshSource, this.transform, false, false, null);
            // The name joins the layer's name with the string form of the MeshSource object.
            mMesh.name = name + "-" + Map.MeshSource;
            mMesh.gameObject.SetActive(true);
            mMesh.ClearMeshes();
        }
        #endregion
		#region LoadableComponent

		protected override void OnComponentIsLoaded()
		{
			base.OnComponentIsLoaded();

			// These are computed once at load, so later edits to ColorMin or ColorMax are not
			// reflected until the next load.
			mHSBColorMin = new HSBColor (ColorMin);
			mHSBColorMax = new HSBColor (ColorMax);
			Color = Color.white;
			IsFitting = false;
			LoadBlobs ();
		}

		#endregion

	}
}
