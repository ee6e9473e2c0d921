/*
 * Mutable state for one layer selector, with no behaviour of its own: its current action and
 * timers, color and transparency, scale values, main, side and number sprites, side offsets and a
 * drag speed.
 */
using UnityEngine;
using System;
using Union.Visuals;

namespace Bs
{
	public class BsGameLayerSelector
	{
		/// <summary>
		/// The default of -1 falls outside any zero-based index range.
		/// </summary>
		public int LayerIndex = -1;
		public Actions Action = Actions.Off;
		public float ActionTime;
		public float ActionTimer;
		public Color Color = Color.white;
		public float Transparency = 1f;
		public float ScaleRatioBase { get; set; }
		public float ScaleRatio = 1f;
		public Vector3 ScaleOriginal = Vector3.zero;
		public AnySprite Sprite;
		public Material Material;
		public Vector3 LeftOffset = Vector3.zero;
		public Vector3 RightOffset = Vector3.zero;
		public AnySprite LeftSprite;
		public AnySprite RightSprite;
		public float SideDistanceRatio;
		public float SideDistanceOriginal;
		public float SideTransparency = 1f;
		public TextMeshProSprite NumberSprite;
		public float NumberScaleRatio = 1f;
		public Vector3 NumberScaleOriginal = Vector3.zero;
		public float NumberTransparency = 1f;
		public float MapLayerFlashRatio;
		public Vector2 ControlDragSpeed = Vector2.zero;

		/// <summary>
		/// Backed by int, so members are numbered from zero in declared order: NotSelected is 0 and
		/// Off is 1.
		/// </summary>
		public enum Actions : int
		{
			NotSelected,
			Off,
			FirstAppear,
			Normal,
			Over,
			Selected,
			SelectedAndClosed,
			JustClosed,
			Closed,
			Ready,
		}
	}
}
