// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform. The world pose is the chain of local
// position, rotation and scale up the parents; re-parenting keeps the world pose unless asked not to; children keep
// their sibling order. RectTransform has no layout (its size call changes nothing).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		private Vector3 mLocalPosition = Vector3.zero;
		private Quaternion mLocalRotation = Quaternion.identity;
		private Vector3 mLocalScale = Vector3.one;
		private Transform mParent;
		private List<Transform> mChildren = new List<Transform>();
		private bool mHasChanged = true;

		protected Transform()
		{
		}

		#region Local pose
		public Vector3 localPosition
		{
			get { return mLocalPosition; }
			set
			{
				mLocalPosition = value;
				MarkChanged();
			}
		}

		public Quaternion localRotation
		{
			get { return mLocalRotation; }
			set
			{
				mLocalRotation = value;
				MarkChanged();
			}
		}

		public Vector3 localScale
		{
			get { return mLocalScale; }
			set
			{
				mLocalScale = value;
				MarkChanged();
			}
		}

		public Vector3 localEulerAngles
		{
			get { return mLocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public bool hasChanged
		{
			get { return mHasChanged; }
			set { mHasChanged = value; }
		}

		////-- a move changes the world pose of the whole subtree
		private void MarkChanged()
		{
			mHasChanged = true;
			foreach (Transform child in mChildren) { child.MarkChanged(); }
		}
		#endregion

		#region World pose
		public Vector3 position
		{
			get { return (mParent == null) ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { localPosition = (mParent == null) ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (mParent == null) ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { localRotation = (mParent == null) ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
		}

		public Vector3 lossyScale
		{
			// Multiplies the scales axis by axis and ignores rotation; Unity takes lossyScale from
			// the world matrix, so a rotated child under a parent with unequal scales gets another
			// value there.
			get { return (mParent == null) ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
				return (mParent == null) ? local : mParent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			for (Transform t = this; t != null; t = t.mParent)
			{
				position = t.mLocalRotation * Vector3.Scale(t.mLocalScale, position) + t.mLocalPosition;
			}
			return position;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if (mParent != null) { position = mParent.InverseTransformPoint(position); }
			return Unscale(Quaternion.Inverse(mLocalRotation) * (position - mLocalPosition), mLocalScale);
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			for (Transform t = this; t != null; t = t.mParent)
			{
				vector = t.mLocalRotation * Vector3.Scale(t.mLocalScale, vector);
			}
			return vector;
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			if (mParent != null) { vector = mParent.InverseTransformVector(vector); }
			return Unscale(Quaternion.Inverse(mLocalRotation) * vector, mLocalScale);
		}

		////-- a zero scale gives zero rather than infinity
		private static Vector3 Unscale(Vector3 v, Vector3 scale)
		{
			return new Vector3((scale.x == 0f) ? 0f : v.x / scale.x, (scale.y == 0f) ? 0f : v.y / scale.y, (scale.z == 0f) ? 0f : v.z / scale.z);
		}
		#endregion

		#region Hierarchy
		public Transform parent
		{
			get { return mParent; }
			set { SetParent(value, true); }
		}

		internal Transform Root
		{
			get
			{
				Transform t = this;
				while (t.mParent != null) { t = t.mParent; }
				return t;
			}
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			// Unity refuses, with an error, to make a transform a child of itself or of one of its
			// descendants; this stub has no such check and links the parent in as given.
			if (parent == mParent) { return; }
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			SceneData scene = Root.gameObject.SceneOfRoot ?? SceneManager.ActiveScene;
			Detach();
			mParent = parent;
			if (parent != null)
			{
				parent.mChildren.Add(this);
				gameObject.IsPrefabRoot = false;
			}
			else
			{
				gameObject.MoveToScene(scene);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				localScale = (parent == null) ? worldScale : Unscale(worldScale, parent.lossyScale);
			}
			MarkChanged();
			Player.RequestActivation(gameObject);
		}

		////-- out of the parent's children, or out of the scene's roots
		internal void Detach()
		{
			if (mParent != null) { mParent.mChildren.Remove(this); }
			else { gameObject.MoveToScene(null); }
			mParent = null;
		}

		////-- a RectTransform takes this one's place: pose, parent slot and children
		internal void ReplaceBy(Transform other)
		{
			other.mLocalPosition = mLocalPosition;
			other.mLocalRotation = mLocalRotation;
			other.mLocalScale = mLocalScale;
			other.mParent = mParent;
			if (mParent != null) { mParent.mChildren[mParent.mChildren.IndexOf(this)] = other; }
			other.mChildren = mChildren;
			foreach (Transform child in mChildren) { child.mParent = other; }
			mChildren = new List<Transform>();
			IsDestroyed = true;
		}

		public int childCount
		{
			get { return mChildren.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws a UnityException ("Transform child out of bounds").
			return mChildren[index];
		}

		////-- the siblings of a root are the roots of its scene
		private List<GameObject> SceneRoots
		{
			get
			{
				SceneData scene = gameObject.SceneOfRoot;
				return (scene != null) ? scene.Roots : new List<GameObject>();
			}
		}

		public int GetSiblingIndex()
		{
			return (mParent != null) ? mParent.mChildren.IndexOf(this) : System.Math.Max(0, SceneRoots.IndexOf(gameObject));
		}

		public void SetAsFirstSibling()
		{
			if (mParent != null)
			{
				mParent.mChildren.Remove(this);
				mParent.mChildren.Insert(0, this);
			}
			else if (SceneRoots.Remove(gameObject))
			{
				SceneRoots.Insert(0, gameObject);
			}
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < mChildren.Count; i++) { yield return mChildren[i]; }
		}
		#endregion
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1,
		}

		/// <summary>
		/// Unity sets the rect's size along the axis and keeps its anchors; here both the axis and
		/// the size are ignored.
		/// </summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
		}
	}
}
