// Stand-in for the Unity engine (UnityEngine): meshes, sprites, materials and renderers. Nothing is drawn: Mesh keeps
// its arrays and bounds, Sprite/Material/SpriteRenderer keep their values, Renderer.bounds is the world box of the
// mesh or sprite under the transform; property blocks, Graphics.Blit and screenshots do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SpriteDrawMode
	{
		Simple = 0,
		Sliced = 1,
		Tiled = 2,
	}

	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1,
	}

	////-- arrays are replaced, never changed in place, so a copied Mesh (Instantiate) shares nothing it can alter
	public sealed class Mesh : Object
	{
		private Vector3[] mVertices = new Vector3[0];
		private Vector3[] mNormals = new Vector3[0];
		private Color[] mColors = new Color[0];
		private Vector4[][] mUVs = new Vector4[8][];
		private int[][] mSubMeshes = { new int[0] };
		internal Bounds mBounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])mVertices.Clone(); }
			set { mVertices = (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])mNormals.Clone(); }
			set { mNormals = (Vector3[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])mColors.Clone(); }
			set { mColors = (Color[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get
			{
				Vector4[] channel = mUVs[0] ?? new Vector4[0];
				Vector2[] uvs = new Vector2[channel.Length];
				for (int i = 0; i < uvs.Length; i++) { uvs[i] = channel[i]; }
				return uvs;
			}
			set
			{
				Vector4[] channel = new Vector4[value.Length];
				for (int i = 0; i < channel.Length; i++) { channel[i] = value[i]; }
				SetChannel(0, channel);
			}
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] subMesh in mSubMeshes) { all.AddRange(subMesh); }
				return all.ToArray();
			}
			set
			{
				mSubMeshes = new int[][] { (int[])value.Clone() };
				RecalculateBounds();
			}
		}

		public int subMeshCount
		{
			get { return mSubMeshes.Length; }
			set
			{
				int[][] subMeshes = new int[value][];
				for (int i = 0; i < value; i++) { subMeshes[i] = (i < mSubMeshes.Length) ? mSubMeshes[i] : new int[0]; }
				mSubMeshes = subMeshes;
			}
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			mVertices = inVertices.ToArray();
		}

		public void SetColors(List<Color> inColors)
		{
			mColors = inColors.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			Vector4[] values = new Vector4[uvs.Count];
			for (int i = 0; i < values.Length; i++) { values[i] = uvs[i]; }
			SetChannel(channel, values);
		}

		public void SetUVs(int channel, List<Vector4> uvs)
		{
			SetChannel(channel, uvs.ToArray());
		}

		private void SetChannel(int channel, Vector4[] values)
		{
			Vector4[][] uvs = (Vector4[][])mUVs.Clone();
			uvs[channel] = values;
			mUVs = uvs;
		}

		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
		{
			int[][] subMeshes = (int[][])mSubMeshes.Clone();
			subMeshes[submesh] = triangles.ToArray();
			mSubMeshes = subMeshes;
			if (calculateBounds) { RecalculateBounds(); }
		}

		public void RecalculateBounds()
		{
			if (mVertices.Length == 0) { mBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = mVertices[0], max = mVertices[0];
			foreach (Vector3 v in mVertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			mBounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>
		/// Does nothing in this stub; Unity's RecalculateNormals computes normals from the
		/// triangles.
		/// </summary>
		public void RecalculateNormals()
		{
		}
	}

	public sealed class Sprite : Object
	{
		private Texture2D mTexture;
		private Rect mRect;
		private Vector2 mPivot;
		private float mPixelsPerUnit;

		private Sprite()
		{
		}

		public Texture2D texture { get { return mTexture; } }
		public Rect rect { get { return mRect; } }
		public Rect textureRect { get { return mRect; } }
		public Vector2 pivot { get { return mPivot; } }
		public float pixelsPerUnit { get { return mPixelsPerUnit; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		/// <summary>
		/// extrude, meshType and border are ignored here; Unity uses them to build the sprite's
		/// mesh and its slicing border.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			Sprite sprite = new Sprite();
			sprite.mTexture = texture;
			sprite.mRect = rect;
			sprite.mPivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.mPixelsPerUnit = pixelsPerUnit;
			return sprite;
		}

		////-- in local units: the pivot is at the origin
		internal Vector2 Size
		{
			get { return new Vector2(mRect.width / mPixelsPerUnit, mRect.height / mPixelsPerUnit); }
		}

		internal Vector2 NormalizedPivot
		{
			get { return new Vector2(mPivot.x / mRect.width, mPivot.y / mRect.height); }
		}
	}

	public sealed class Shader : Object
	{
		private static Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

		private Shader()
		{
		}

		/// <summary>
		/// Any name gives a shader here, made and cached on first use; Unity's Shader.Find returns
		/// null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!sShaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				sShaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public Texture mainTexture
		{
			get { object value; return mProperties.TryGetValue("_MainTex", out value) ? (Texture)value : null; }
		}

		////-- the sprite shaders' default tint is white
		public Color color
		{
			get { object value; return mProperties.TryGetValue("_Color", out value) ? (Color)value : Color.white; }
		}

		public void SetTexture(string name, Texture value) { mProperties[name] = value; }
		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public void SetVector(string name, Vector4 value) { mProperties[name] = value; }
		public void SetFloat(string name, float value) { mProperties[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { mProperties[name + "_Offset"] = value; }
		public void SetTextureScale(string name, Vector2 value) { mProperties[name + "_Scale"] = value; }
	}

	/// <summary>
	/// The setters store nothing in this stub; Unity's property block keeps the values for its
	/// getters and for renderers it is applied to.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
		public void SetVector(string name, Vector4 value) { }
		public void SetTexture(string name, Texture value) { }
		public void SetColor(string name, Color value) { }
		public void SetFloat(string name, float value) { }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>
		/// Gives the shared mesh itself; Unity's mesh getter duplicates a shared mesh on first
		/// access, so edits don't reach other filters.
		/// </summary>
		public Mesh mesh
		{
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		private Material[] mSharedMaterials = new Material[0];

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return (mSharedMaterials.Length > 0) ? mSharedMaterials[0] : null; }
			set { mSharedMaterials = new Material[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mSharedMaterials.Clone(); }
			set { mSharedMaterials = (Material[])value.Clone(); }
		}

		////-- the world box around the local box's corners; an empty box at the position when nothing is shown
		public Bounds bounds
		{
			get
			{
				Bounds local;
				if (!TryGetLocalBounds(out local)) { return new Bounds(transform.position, Vector3.zero); }
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int corner = 0; corner < 8; corner++)
				{
					Vector3 p = local.center + new Vector3(((corner & 1) == 0) ? -local.extents.x : local.extents.x,
						((corner & 2) == 0) ? -local.extents.y : local.extents.y, ((corner & 4) == 0) ? -local.extents.z : local.extents.z);
					p = transform.TransformPoint(p);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal virtual bool TryGetLocalBounds(out Bounds local)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			local = (filter != null && filter.sharedMesh != null) ? filter.sharedMesh.mBounds : default(Bounds);
			return filter != null && filter.sharedMesh != null;
		}

		/// <summary>
		/// Has no effect here; Unity applies the block's values to this renderer when drawing.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties) { }
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { }
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		private Sprite mSprite;

		public Color color { get; set; } = Color.white;
		public SpriteDrawMode drawMode { get; set; }
		public Vector2 size { get; set; }

		////-- a simple sprite takes the sprite's size
		public Sprite sprite
		{
			get { return mSprite; }
			set
			{
				mSprite = value;
				if (drawMode == SpriteDrawMode.Simple && value != null) { size = value.Size; }
			}
		}

		internal override bool TryGetLocalBounds(out Bounds local)
		{
			local = default(Bounds);
			if (mSprite == null) { return false; }
			Vector2 size = (drawMode == SpriteDrawMode.Simple) ? mSprite.Size : this.size;
			Vector2 pivot = mSprite.NormalizedPivot;
			local = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f), new Vector3(size.x, size.y, 0f));
			return true;
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// No copy is made in this stub; Unity's Blit draws the source into the destination,
		/// through the material when one is given.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class ScreenCapture
	{
		/// <summary>
		/// No file is written here; Unity saves a screenshot to the file.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize) { }
	}
}
