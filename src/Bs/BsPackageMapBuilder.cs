/*
 * Inspector-only settings holder with no methods. It sets a quality level per image type, a prefab
 * path, an export file, and the prefabs, mesh source, layer and material used for map building. It
 * also carries thumbnail refresh and border options and an alpha JPG flag, which other code reads.
 */
using System;
using UnityEngine;

using Union.Visuals;
using Union.Common;

namespace Bs
{
	public class BsPackageMapBuilder : MonoBehaviour
	{
		// Struct

		[Serializable]
		public enum ImageQualities
		{
			Best_1 = 0,
			Half_2 = 1,
			Quad_4 = 2,
			Tenth_10 = 3,
		}

		[Serializable]
		public enum ImageTypes
		{
			Colors = 0,
			Layer = 1,
			/// <summary>
			/// Height, BG and Thumb take the values 2, 3 and 4 by implicit numbering.
			/// </summary>
			Height,
			BG,
			Thumb,
		}

		public ImageQualities LayerQuality = ImageQualities.Half_2;
		public ImageQualities HeightQuality = ImageQualities.Half_2;
		public ImageQualities BGQuality = ImageQualities.Half_2;
		public ImageQualities ThumbQuality = ImageQualities.Half_2;

		public string PrefabPath;
		public TextAsset ExportFile;
		public GameObject SlidingPrefab;
		public GameObject MLYPrefab;
		public BsBlobMesh MeshSource;
		public AnySprite ClearLayer;
		public BsMapLayer Layer0;
		public Material Material;

		public ImageQualities ColorsQuality;

		public GameObject Packages;

		public bool ThumbIsRefreshing = false;
		public GameObject ThumbImagePrefab;
		public int ThumbImageBorder = 10;

		public bool IsAlphaJPG = false;
	}
}
