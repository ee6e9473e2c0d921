namespace Union.Visuals
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Union.Common;


	/// <summary>
	/// A mesh-based sprite.
	/// </summary>
	[AddComponentMenu("Union/Sprites/Mesh Sprite")]
	public class MeshSprite : AnySprite
	{
		/// <summary>
		/// Outline points in texture pixels, with y growing downward. CreateMesh needs at least
		/// three of them unless FaceType is Sphere.
		/// </summary>
		public Vector2[] Texels;
		public Vector2[] UVs;
		public bool HasColorOnVertices;
		public bool HasComplexUVs;
		public FaceTypes FaceType;
		public FaceVisibilities FaceVisibility;
		[MinMaxRangeAttribute(0f, 360f)]
		public MinMaxRange SphereHorizontalAngle;
		public int SphereHorizontalResolution;
		[MinMaxRangeAttribute(0f, 180f)]
		public MinMaxRange SphereVerticalAngle;
		public int SphereVerticalResolution;
		public bool SphereUVIsFlat;

		protected MeshFilter mMeshFilter;
		protected MeshRenderer mMeshRenderer;
		protected Mesh mMesh;

		public Vector2 TextureSizeForTexels = new Vector2(0f, 0f);
		public Vector2 TexelsOffset = new Vector2(0f, 0f);
		public Vector2 TexelsScale = new Vector2(1f, 1f);
		public float TexelsPerUnit = 100f;
		public Vector2 VerticesScale = Vector2.one;
		public Vector3 VerticesOffset = Vector3.zero;
		public Vector2 Pivot = new Vector2(0.5f, 0.5f);
		public bool IsCreatingAtStart = true;

		protected List<Vector3> mVertices = new List<Vector3>();
		protected List<Vector2> mUVs = new List<Vector2>();
		protected List<Color> mColors = new List<Color>();
		protected List<int> mTriangles = new List<int>();
		protected List<Vector4> mUV1s = new List<Vector4>();
		protected List<Vector4> mUV2s = new List<Vector4>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Union.Visuals.MeshSprite"/> class.
		/// </summary>
		public MeshSprite()
			: base()
		{
		}

		/// <summary>
		/// Gets the mesh renderer.
		/// </summary>
		/// <value>the value to set.</value>
		public MeshRenderer MeshRenderer
		{
			get
			{
				return mMeshRenderer;
			}
		}

		/// <summary>
		/// Gets the mesh.
		/// </summary>
		/// <value>the value to set.</value>
		public Mesh Mesh
		{
			get
			{
				return mMesh;
			}
		}

		/// <summary>
		/// Gets the vertices.
		/// </summary>
		/// <value>the value to set.</value>
		public List<Vector3> GetVertices
		{
			get
			{
				return mVertices;
			}
		}

		/// <summary>
		/// Gets the u vs.
		/// </summary>
		/// <value>the value to set.</value>
		public List<Vector2> GetUVs
		{
			get
			{
				return mUVs;
			}
		}

		/// <summary>
		/// Gets the uv1s.
		/// </summary>
		/// <value>the value to set.</value>
		public List<Vector4> GetUV1s
		{
			get
			{
				return mUV1s;
			}
		}

		/// <summary>
		/// Gets the uv2s.
		/// </summary>
		/// <value>the value to set.</value>
		public List<Vector4> GetUV2s
		{
			get
			{
				return mUV2s;
			}
		}

		/// <summary>
		/// Gets the colors.
		/// </summary>
		/// <value>the value to set.</value>
		public List<Color> GetColors
		{
			get
			{
				return mColors;
			}
		}

		/// <summary>
		/// Gets the triangles.
		/// </summary>
		/// <value>the value to set.</value>
		public List<int> GetTriangles
		{
			get
			{
				return mTriangles;
			}
		}

		/// <summary>
		/// Ins the component reload data.
		/// </summary>
		private void LoadMesh()
		{
			// TexelsPerUnit is a divisor in CreateMesh, so it is forced positive. Null arrays
			// become empty because CreateMesh reads their lengths.
			if (TexelsPerUnit <= 0)
			{
				TexelsPerUnit = 1;
			}

			if (Texels == null)
			{
				Texels = new Vector2[0];
			}

			if (UVs == null)
			{
				UVs = new Vector2[0];
			}

			if (IsCreatingAtStart)
			{
				CreateMesh();
			}
		}

		/// <summary>
		/// Deletes the mesh.
		/// </summary>
		private void DeleteMesh()
		{
			// The mesh is detached from the filter before it is destroyed.
			if (mMeshFilter != null)
			{
				mMeshFilter.mesh = null;
			}
			mMesh = Toolkit.DestroyObject(mMesh);
		}

		/// <summary>
		/// Creates the circle.
		/// </summary>
		/// <param name="resolution">the value to set.</param>
		/// <param name="firstAngle">the value to set.</param>
		/// <param name="lastAngle">the value to set.</param>
		/// <param name="texelSizeRatio">the value to set.</param>
		/// <param name="texelOffsetRatio">the value to set.</param>
		public void CreateCircle(int resolution, float firstAngle, float lastAngle, Vector3 texelSizeRatio, Vector2 texelOffsetRatio)
		{
			CreateCircleOrBand(resolution, firstAngle, lastAngle, texelSizeRatio, texelOffsetRatio, Vector2.zero, Vector2.one);
		}
		/// <summary>
		/// Creates the circle or band.
		/// </summary>
		/// <param name="resolution">the value to set.</param>
		/// <param name="firstAngle">the value to set.</param>
		/// <param name="lastAngle">the value to set.</param>
		/// <param name="texelSizeRatio">the value to set.</param>
		/// <param name="texelOffsetRatio">the value to set.</param>
		/// <param name="uvOffset">the value to set.</param>
		/// <param name="uvSize">the value to set.</param>
		public void CreateCircleOrBand(int resolution, float firstAngle, float lastAngle, Vector3 texelSizeRatio, Vector2 texelOffsetRatio, Vector2 uvOffset, Vector2 uvSize)
		{
			var texels = new List<Vector2>();
			var uvs = new List<Vector2>();
			// Half the texture size times the ratio gives the radius in texels; for example, width
			// 200 and ratio 1 give 100. The inner radius uses the x size on both axes and is
			// clamped at 0, so z 0.1 gives an inner scale of 100 - 20 = 80.
			var scale = new Vector2(texelSizeRatio.x * TextureSizeForTexels.x / 2, texelSizeRatio.y * TextureSizeForTexels.y / 2);
			var offset = new Vector2(texelOffsetRatio.x * TextureSizeForTexels.x, texelOffsetRatio.y * TextureSizeForTexels.y);
			float innerRadius = texelSizeRatio.z * TextureSizeForTexels.x;
			var innerScale = new Vector2(Mathf.Max(0f, scale.x - innerRadius), Mathf.Max(0f, scale.y - innerRadius));

			// A resolution of 2 builds a rectangle from corners instead of sampling a circle. For
			// Band, each corner adds an outer then an inner texel, and the first pair is repeated
			// to close the loop, giving 10 texels to match the 10 UVs.
			if (resolution == 2)
			{
				texels.Add(new Vector2(offset.x - scale.x, offset.y - scale.y));
				if (FaceType == FaceTypes.Band)
				{
					texels.Add(new Vector2(offset.x - innerScale.x, offset.y - innerScale.y));
				}

				texels.Add(new Vector2(offset.x + scale.x, offset.y - scale.y));
				if (FaceType == FaceTypes.Band)
				{
					texels.Add(new Vector2(offset.x + innerScale.x, offset.y - innerScale.y));
				}

				texels.Add(new Vector2(offset.x + scale.x, offset.y + scale.y));
				if (FaceType == FaceTypes.Band)
				{
					texels.Add(new Vector2(offset.x + innerScale.x, offset.y + innerScale.y));
				}

				texels.Add(new Vector2(offset.x - scale.x, offset.y + scale.y));
				if (FaceType == FaceTypes.Band)
				{
					texels.Add(new Vector2(offset.x - innerScale.x, offset.y + innerScale.y));
					texels.Add(new Vector2(offset.x - scale.x, offset.y - scale.y));
					texels.Add(new Vector2(offset.x - innerScale.x, offset.y - innerScale.y));
				}

				if (FaceType == FaceTypes.Band)
				{
					uvs.Add(new Vector2(uvOffset.x, uvOffset.y));
					uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y));
					uvs.Add(new Vector2(uvOffset.x, uvOffset.y + uvSize.y * 1f / 4));
					uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y + uvSize.y * 1f / 4));
					uvs.Add(new Vector2(uvOffset.x, uvOffset.y + uvSize.y * 2f / 4));
					uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y + uvSize.y * 2f / 4));
					uvs.Add(new Vector2(uvOffset.x, uvOffset.y + uvSize.y * 3f / 4));
					uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y + uvSize.y * 3f / 4));
					uvs.Add(new Vector2(uvOffset.x, uvOffset.y + uvSize.y));
					uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y + uvSize.y));
				}
			}
			else
			{
				float totalAngle;
				// Equal angles mean a full circle.
				if (lastAngle == firstAngle)
				{
					totalAngle = 360;
				}
				else
				{
					totalAngle = Toolkit.GetAngle360(lastAngle - firstAngle);
				}

				// resolution + 1 samples are taken so the closing sample lands on the end angle;
				// angle 0 lies on -x. Band UVs run v from 0 to 1 along the loop, with u at 0 on
				// the outer edge and 1 on the inner edge.
				for (int i = 0; i <= resolution; i++)
				{
					float angle = (totalAngle / resolution * i + firstAngle) * (Mathf.PI / 180.0f);
					var rot = new Vector2(-Mathf.Cos(angle), Mathf.Sin(angle));
					texels.Add(Vector2.Scale(rot, scale) + offset);

					if (FaceType == FaceTypes.Band)
					{
						texels.Add(Vector2.Scale(rot, innerScale) + offset);
					}

					if (FaceType == FaceTypes.Band)
					{
						uvs.Add(new Vector2(uvOffset.x, uvOffset.y + uvSize.y * (float)i / resolution));
						uvs.Add(new Vector2(uvOffset.x + uvSize.x, uvOffset.y + uvSize.y * (float)i / resolution));
					}
				}
			}
			Texels = texels.ToArray();
			UVs = uvs.ToArray();
			CreateMesh();
		}

		/// <summary>
		/// Vertex order inside a quad, as written by AddQuadToMesh.
		/// </summary>
		public const int QuadV00 = 0;
		public const int QuadV10 = 1;
		public const int QuadV11 = 2;
		public const int QuadV01 = 3;

		public const int TriV00 = 0;
		public const int TriV11 = 1;
		public const int TriV01 = 2;

		/// <summary>
		/// Creates the sphere.
		/// </summary>
		/// <param name="xMin">the value to set.</param>
		/// <param name="xMax">the value to set.</param>
		/// <param name="xResolution">the value to set.</param>
		/// <param name="yMin">the value to set.</param>
		/// <param name="yMax">the value to set.</param>
		/// <param name="yResolution">the value to set.</param>
		/// <param name="radius">the value to set.</param>
		/// <param name="offset">the value to set.</param>
		/// <param name="uvOffset">the value to set.</param>
		/// <param name="uvSize">the value to set.</param>
		/// <param name="uvIsFlat">the value to set.</param>
		public void CreateSphere(float xMin, float xMax, int xResolution , float yMin, float yMax, int yResolution, Vector3 radius, Vector3 offset, Vector2 uvOffset, Vector2 uvSize, bool uvIsFlat)
		{
			// Both resolutions are at least 2, and angles are clamped to 0-360 and 0-180; a 0-0
			// horizontal range means a full turn. The inputs are stored back into fields so
			// CreateMesh can rebuild the same sphere.
			if (xResolution < 2)
			{
				xResolution = 2;
			}
			if (yResolution < 2)
			{
				yResolution = 2;
			}
			xMin = Mathf.Clamp(xMin, 0f, 360f);
			xMax = Mathf.Clamp(xMax, 0f, 360f);
			if (xMin == 0f && xMax == 0f)
			{
				xMax = 360f;
			}
			float xSpan = Mathf.Abs(xMax - xMin);
			yMin = Mathf.Clamp(yMin, 0f, 180f);
			yMax = Mathf.Clamp(yMax, 0f, 180f);
			float ySpan = yMax - yMin;

			SphereHorizontalAngle = new MinMaxRange(xMin, xMax);
			SphereHorizontalResolution = xResolution;
			SphereVerticalAngle = new MinMaxRange(yMin, yMax);
			SphereVerticalResolution = yResolution;
			SphereUVIsFlat = uvIsFlat;

			TexelsOffset = uvOffset;
			TexelsScale = uvSize;
			VerticesScale = radius;
			VerticesOffset = offset;
			FaceType = FaceTypes.Sphere;

			PrepareMeshForCreating();

			// One index slot per grid point. Collapsed points share a vertex, so a slot holds an
			// index rather than always a fresh vertex.
			int longitudes = xResolution + 1;
			int latitudes = yResolution + 1;
			int[] indices = new int[longitudes * latitudes];

			float degToRad = Mathf.PI / 180;
			for (int latitude = 0; latitude < latitudes; latitude++)
			{
				bool isSingleNorthPole;
				float latitudeDegree;
				float v;
				// Latitude 0 is the +Y pole and 180 the -Y pole. The first row collapses to one
				// vertex when yMin is 0, and the last row does the same when yMax is 180.
				if (latitude == 0)
				{
					latitudeDegree = yMin;
					v = 0;
					isSingleNorthPole = yMin <= 0;
				}
				else if (latitude == yResolution)
				{
					latitudeDegree = yMax;
					v = 1;
					isSingleNorthPole = yMax >= 180;
				}
				else
				{
					v = (float)latitude / yResolution;
					latitudeDegree = yMin + ySpan * v;
					isSingleNorthPole = false;
				}

				int northPole = mVertices.Count;
				for (int longitude = 0; longitude < longitudes; longitude++)
				{
					// With a full 360 degree span, the last column reuses the row's first vertex
					// so the seam closes.
					bool isMillin360Edge = xSpan == 360 && longitude >= xResolution;
					bool isDuplicateNorthPole = isSingleNorthPole && longitude > 0 || isMillin360Edge;

					// North Pole
					indices[latitude * longitudes + longitude] = isDuplicateNorthPole ? northPole : mVertices.Count;

					if (isDuplicateNorthPole)
					{
						continue;
					}

					float u = (float)longitude / xResolution;
					float longitudeDegree = xMin + (xMax - xMin) * u;
					Vector3 unitSpherePosition = Quaternion.Euler(latitudeDegree - 90f, longitudeDegree, 0) * Vector3.forward;
					Vector2 texel;
					if (uvIsFlat)
					{
						// Flat mapping projects onto the XY plane, mirrored: x of 1 gives texel x
						// 0, and y of 1 gives texel y 0.
						texel.x = 1 - (unitSpherePosition.x + 1) / 2;
						texel.y = 1 - (unitSpherePosition.y + 1) / 2;
					}
					else
					{
						texel.x = 1 - u;
						texel.y = 1 - v;
					}
					mVertices.Add(Vector3.Scale(unitSpherePosition, radius) + offset);

					if (!HasComplexUVs)
					{
						mUVs.Add(Vector2.Scale(texel, uvSize) + uvOffset);
					}
					else
					{
						mUV1s.Add(Vector2.Scale(texel, uvSize) + uvOffset);
						mUV2s.Add(Vector4.zero);
					}
				}
			}

			// Each cell splits into (a,c,b) and (b,c,d). A triangle is skipped when its two
			// same-row corners collapsed into one pole vertex.
			for (int y = 0; y < latitudes - 1; y++)
			{
				for (int x = 0; x < longitudes - 1; x++)
				{
					int index = y * longitudes + x;

					int a = indices[index];
					int c = indices[index + longitudes];
					int b = indices[index + 1];
					int d = indices[index + longitudes + 1];

					if (a != b)
					{
						mTriangles.Add(a);
						mTriangles.Add(c);
						mTriangles.Add(b);
					}

					if (c != d)
					{
						mTriangles.Add(b);
						mTriangles.Add(c);
						mTriangles.Add(d);
					}
				}
			}

			FinishMesh();
		}

		/// <summary>
		/// Creates the mesh.
		/// </summary>
		public void CreateMesh()
		{
			// Sphere meshes are rebuilt from the stored sphere fields, with VerticesScale.x reused
			// as the z radius. Fewer than three texels returns without touching the existing mesh.
			if (FaceType == FaceTypes.Sphere)
			{
				CreateSphere(SphereHorizontalAngle.Min, SphereHorizontalAngle.Max, SphereHorizontalResolution,
					SphereVerticalAngle.Min, SphereVerticalAngle.Max, SphereVerticalResolution,
					new Vector3(VerticesScale.x, VerticesScale.y, VerticesScale.x), VerticesOffset,
					TexelsOffset, TexelsScale, SphereUVIsFlat);
				return;
			}
			if (Texels == null)
			{
				return;
			}
			if (Texels.Length < 3)
			{
				return;
			}

			PrepareMeshForCreating();

			float textureWidth = 1f;
			float textureHeight = 1f;

			// A single-pass loop used only for break. It prefers the shader main texture, then the
			// material's texture, and otherwise falls back to 1x1.
			while (true)
			{
				Texture2D tex = GetShaderTex(ShaderProps.MainTex);
				if (tex != null)
				{
					textureWidth = tex.width;
					textureHeight = tex.height;
					break;
				}

				if (Material != null && Material.mainTexture != null)
				{
					textureWidth = Material.mainTexture.width;
					textureHeight = Material.mainTexture.height;
					break;
				}

				break;
			}

			// A non-positive TextureSizeForTexels axis falls back to the real texture size when
			// computing UVs.
			float textureX = TextureSizeForTexels.x;
			if (textureX <= 0)
			{
				textureX = textureWidth;
			}
			float textureY = TextureSizeForTexels.y;
			if (textureY <= 0)
			{
				textureY = textureHeight;
			}
			Vector2 referencePointShift;
			// The texels' bounding box, with the reference point placed at Pivot within it. For
			// example, x from 0 to 200 with pivot 0.5 gives 100, so texel 200 maps to 100 /
			// TexelsPerUnit 100 = 1 before scale and offset.
			var topLeft = new Vector2(Texels[0].x, Texels[0].y);
			var bottomRight = new Vector2(topLeft.x, topLeft.y);
			for (int vertInd = 1; vertInd < Texels.Length; vertInd++)
			{
				Vector2 e = Texels[vertInd];
				if (e.x < topLeft.x)
				{
					topLeft.x = e.x;
				}
				if (e.y < topLeft.y)
				{
					topLeft.y = e.y;
				}
				if (e.x > bottomRight.x)
				{
					bottomRight.x = e.x;
				}
				if (e.y > bottomRight.y)
				{
					bottomRight.y = e.y;
				}
			}
			var boundarySize = bottomRight - topLeft;
			boundarySize.Scale(Pivot);
			referencePointShift = boundarySize + topLeft;

			for (int vertInd = 0; vertInd < Texels.Length; vertInd++)
			{
				Vector2 texel = Texels[vertInd];
				var x = texel.x - referencePointShift.x;
				var y = texel.y - referencePointShift.y;
				Vector3 vert;
				vert.x = x / TexelsPerUnit * VerticesScale.x + VerticesOffset.x;
				// Negated because texel y grows downward while Unity y grows upward.
				vert.y = -y / TexelsPerUnit * VerticesScale.y + VerticesOffset.y;
				vert.z = VerticesOffset.z;
				mVertices.Add(vert);

				Vector2 uv;
				// UVs[i] overrides the computed UV for the same index. Extra texels get UVs from
				// their texel position; for example, texel x 50 in a 200-wide texture with scale 1
				// and offset 0 gives u 0.25. v is flipped for the same reason as vertex y.
				if (vertInd < UVs.Length)
				{
					uv = UVs[vertInd];
				}
				else
				{
					uv = new Vector2();
					uv.x = (x * TexelsScale.x + referencePointShift.x + TexelsOffset.x) / textureX;
					uv.y = 1 - (y * TexelsScale.y + referencePointShift.y + TexelsOffset.y) / textureY;
				}

				// With HasComplexUVs, the UV goes to channel 0 via mUV1s and channel 1 gets zeros,
				// so both lists must hold one entry per vertex.
				if (!HasComplexUVs)
				{
					mUVs.Add(uv);
				}
				else
				{
					mUV1s.Add(uv);
					mUV2s.Add(Vector4.zero);
				}

				// Colors are collected only when they will be uploaded; SetColors needs one per
				// vertex.
				if (HasColorOnVertices)
				{
					mColors.Add(Color);
				}
			}

			// A zig-zag from both ends of the outline, which fits a convex polygon given in order.
			// Five texels give (0,1,4), (1,3,4), (1,2,3).
			if (FaceType == FaceTypes.Convex)
			{
				int v0 = 0;
				int v1 = Texels.Length - 1;
				while (true)
				{
					if (v1 <= v0 + 1)
					{
						break;
					}
					mTriangles.Add(v0);
					mTriangles.Add(v0 + 1);
					mTriangles.Add(v1);
					v0++;
					if (v1 - 1 <= v0)
					{
						break;
					}
					mTriangles.Add(v0);
					mTriangles.Add(v1 - 1);
					mTriangles.Add(v1);
					v1--;
				}
			}
			else if(FaceType == FaceTypes.Concave)
			{
				// Each consecutive triple is its own triangle; one or two leftover texels are
				// ignored.
				int v;
				for (v = 0; v + 2 < Texels.Length; v += 3)
				{
					mTriangles.Add(v);
					mTriangles.Add(v + 1);
					mTriangles.Add(v + 2);
				}
			}
			else if (FaceType == FaceTypes.Band)
			{
				// Texels are alternating outer/inner pairs, as written by CreateCircleOrBand. Each
				// pair and the next form a quad, and incomplete tail triangles are skipped.
				int i;
				for (i = 0; i < Texels.Length; i += 2)
				{
					int
					v00 = i,
					v11 = i + 1,
					v01 = i + 2,
					v10 = i + 3;
					if (v01 < Texels.Length)
					{
						// U-mapping: Left to Right
						mTriangles.Add(v11);
						mTriangles.Add(v00);
						mTriangles.Add(v01);
					}
					if (v10 < Texels.Length)
					{
						// U-mapping: Left to Right
						mTriangles.Add(v11);
						mTriangles.Add(v01);
						mTriangles.Add(v10);
					}
				}
			}
			FinishMesh();
		}

		/// <summary>
		/// Adds the quad to mesh.
		/// </summary>
		/// <returns>the resulting int.</returns>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		/// <param name="v11">the value to set.</param>
		/// <param name="u0">the value to set.</param>
		/// <param name="u1">the value to set.</param>
		/// <param name="color">the value to set.</param>
		public int AddQuadToMesh(Vector3 v00, Vector3 v10, Vector3 v01, Vector3 v11, Vector2 u0, Vector2 u1, Color color)
		{
			// Vertices are stored as 00, 10, 11, 01, so triangles (0,1,2) and (0,2,3) cover the
			// quad; u0 is the 00 corner and u1 the 11 corner. Returns the first vertex index for
			// ChangeQuadVerticesOnMesh. Nothing is uploaded until FinishMesh.
			int old = mVertices.Count;
			mVertices.Add(v00);
			mVertices.Add(v10);
			mVertices.Add(v11);
			mVertices.Add(v01);
			if (!HasComplexUVs)
			{
				mUVs.Add(u0);
				mUVs.Add(new Vector2(u1.x, u0.y));
				mUVs.Add(u1);
				mUVs.Add(new Vector2(u0.x, u1.y));
			}
			else
			{
				mUV1s.Add(u0);
				mUV1s.Add(new Vector2(u1.x, u0.y));
				mUV1s.Add(u1);
				mUV1s.Add(new Vector2(u0.x, u1.y));

				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
			}

			mColors.Add(color);
			mColors.Add(color);
			mColors.Add(color);
			mColors.Add(color);

			mTriangles.Add(old);
			mTriangles.Add(old + 1);
			mTriangles.Add(old + 2);

			mTriangles.Add(old);
			mTriangles.Add(old + 2);
			mTriangles.Add(old + 3);

			return old;
		}

		/// <summary>
		/// Adds the quad to mesh.
		/// </summary>
		/// <returns>the resulting int.</returns>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		/// <param name="v11">the value to set.</param>
		/// <param name="u0">the value to set.</param>
		/// <param name="u1">the value to set.</param>
		/// <param name="c00">the value to set.</param>
		/// <param name="c10">the value to set.</param>
		/// <param name="c01">the value to set.</param>
		/// <param name="c11">the value to set.</param>
		public int AddQuadToMesh(Vector3 v00, Vector3 v10, Vector3 v01, Vector3 v11, Vector2 u0, Vector2 u1, Color c00, Color c10, Color c01, Color c11)
		{
			int old = mVertices.Count;
			mVertices.Add(v00);
			mVertices.Add(v10);
			mVertices.Add(v11);
			mVertices.Add(v01);
			if (!HasComplexUVs)
			{
				mUVs.Add(u0);
				mUVs.Add(new Vector2(u1.x, u0.y));
				mUVs.Add(u1);
				mUVs.Add(new Vector2(u0.x, u1.y));
			}
			else
			{
				mUV1s.Add(u0);
				mUV1s.Add(new Vector2(u1.x, u0.y));
				mUV1s.Add(u1);
				mUV1s.Add(new Vector2(u0.x, u1.y));

				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
			}

			mColors.Add(c00);
			mColors.Add(c10);
			mColors.Add(c11);
			mColors.Add(c01);

			mTriangles.Add(old);
			mTriangles.Add(old + 1);
			mTriangles.Add(old + 2);

			mTriangles.Add(old);
			mTriangles.Add(old + 2);
			mTriangles.Add(old + 3);

			return old;
		}
		
		/// <summary>
		/// Changes the quad vertices on mesh.
		/// </summary>
		/// <param name="i">the value to set.</param>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		/// <param name="v11">the value to set.</param>
		public void ChangeQuadVerticesOnMesh(int i, Vector3 v00, Vector3 v10, Vector3 v01, Vector3 v11)
		{
			// Out-of-range indices are ignored silently. Changes show only after
			// RefreshMeshVertices.
			if (i < 0)
			{
				return;
			}
			if (i + 3 >= mVertices.Count)
			{
				return;
			}
			mVertices[i] = v00;
			mVertices[i + 1] = v10;
			mVertices[i + 2] = v11;
			mVertices[i + 3] = v01;
		}

		/// <summary>
		/// Adds the triangle to mesh.
		/// </summary>
		/// <returns>the resulting int.</returns>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		/// <param name="u0">the value to set.</param>
		/// <param name="u1">the value to set.</param>
		/// <param name="color">the value to set.</param>
		public int AddTriangleToMesh(Vector3 v00, Vector3 v10, Vector3 v01, Vector2 u0, Vector2 u1, Color color)
		{
			// v10 takes u1.x with u0.y, and v01 takes u0.x with u1.y.
			int old = mVertices.Count;
			mVertices.Add(v00);
			mVertices.Add(v10);
			mVertices.Add(v01);
			if (!HasComplexUVs)
			{
				mUVs.Add(u0);
				mUVs.Add(new Vector2(u1.x, u0.y));
				mUVs.Add(new Vector2(u0.x, u1.y));
			}
			else
			{
				mUV1s.Add(u0);
				mUV1s.Add(new Vector2(u1.x, u0.y));
				mUV1s.Add(new Vector2(u0.x, u1.y));

				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
			}

			mColors.Add(color);
			mColors.Add(color);
			mColors.Add(color);

			mTriangles.Add(old);
			mTriangles.Add(old + 1);
			mTriangles.Add(old + 2);

			return old;
		}
		
		/// <summary>
		/// Adds the triangle to mesh.
		/// </summary>
		/// <returns>the resulting int.</returns>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		/// <param name="u0">the value to set.</param>
		/// <param name="u1">the value to set.</param>
		/// <param name="c00">the value to set.</param>
		/// <param name="c10">the value to set.</param>
		/// <param name="c01">the value to set.</param>
		public int AddTriangleToMesh(Vector3 v00, Vector3 v10, Vector3 v01, Vector2 u0, Vector2 u1, Color c00, Color c10, Color c01)
		{
			int old = mVertices.Count;
			mVertices.Add(v00);
			mVertices.Add(v10);
			mVertices.Add(v01);
			if (!HasComplexUVs)
			{
				mUVs.Add(u0);
				mUVs.Add(new Vector2(u1.x, u0.y));
				mUVs.Add(new Vector2(u0.x, u1.y));
			}
			else
			{
				mUV1s.Add(u0);
				mUV1s.Add(new Vector2(u1.x, u0.y));
				mUV1s.Add(new Vector2(u0.x, u1.y));

				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
				mUV2s.Add(Vector4.zero);
			}

			mColors.Add(c00);
			mColors.Add(c10);
			mColors.Add(c01);

			mTriangles.Add(old);
			mTriangles.Add(old + 1);
			mTriangles.Add(old + 2);

			return old;
		}
		
		/// <summary>
		/// Changes the triangle vertices on mesh.
		/// </summary>
		/// <param name="i">the value to set.</param>
		/// <param name="v00">the value to set.</param>
		/// <param name="v10">the value to set.</param>
		/// <param name="v01">the value to set.</param>
		public void ChangeTriangleVerticesOnMesh(int i, Vector3 v00, Vector3 v10, Vector3 v01)
		{
			if (i < 0)
			{
				return;
			}
			if (i + 2 >= mVertices.Count)
			{
				return;
			}
			mVertices[i] = v00;
			mVertices[i + 1] = v10;
			mVertices[i + 2] = v01;
		}
		
		/// <summary>
		/// Prepares the mesh for creating.
		/// </summary>
		public void PrepareMeshForCreating()
		{
			// Components and the Mesh object are reused across builds; only the buffers are
			// cleared, so every build starts from empty lists.
			if (mMeshFilter == null)
			{
				mMeshFilter = gameObject.GetComponent<MeshFilter>();
				if (mMeshFilter == null)
				{
					mMeshFilter = gameObject.AddComponent<MeshFilter>();
				}
			}
			if (mMeshRenderer == null)
			{
				mMeshRenderer = Toolkit.AddOneComponent<MeshRenderer>(gameObject);
				ReloadRenderers();
			}

			if (mMesh == null)
			{
				mMesh = new Mesh();
				mMesh.name = gameObject.name + "-mesh";
			}
			
			RefreshShader();

			mVertices.Clear();
			mColors.Clear();
			mUVs.Clear();
			mUV1s.Clear();
			mUV2s.Clear();
			mTriangles.Clear();
		}

		/// <summary>
		/// Finishs the mesh.
		/// </summary>
		public void FinishMesh()
		{
			// vertices visibility
			if (FaceVisibility == FaceVisibilities.Back ||
			    FaceVisibility == FaceVisibilities.Both)
			{
				// The count is taken before the loop so triangles appended for Both are not
				// mirrored again. Back swaps the winding in place; Both appends a reversed copy,
				// doubling the triangles.
				int last = mTriangles.Count;
				for (int iVert=0; iVert<last; iVert+=3)
				{
					int v0 = mTriangles[iVert];
					int v1 = mTriangles[iVert+1];
					int v2 = mTriangles[iVert+2];
					if (FaceVisibility == FaceVisibilities.Back)
					{
					    mTriangles[iVert+1] = v2;
					    mTriangles[iVert+2] = v1;
					}
					else
					{
					    mTriangles.Add(v0);
					    mTriangles.Add(v2);
					    mTriangles.Add(v1);
					}
				}
			}

			// Update the mesh
			mMesh.SetVertices(mVertices);
			if (!HasComplexUVs)
			{
				mMesh.SetUVs(0, mUVs);
			}
			else
			{
				mMesh.SetUVs(0, mUV1s);
				mMesh.SetUVs(1, mUV2s);
			}
			
			if (HasColorOnVertices)
			{
				mMesh.SetColors(mColors);
			}
			// Triangles are set after vertices because their indices must fall within the vertex
			// count.
			mMesh.SetTriangles(mTriangles, 0);
			mMesh.RecalculateNormals();
			mMesh.RecalculateBounds();
			mMeshFilter.mesh = mMesh;
			// Every build reassigns Material from DefaultMaterial.
			Material = DefaultMaterial;
		}
		
		/// <summary>
		/// Refreshs the mesh vertices.
		/// </summary>
		public void RefreshMeshVertices()
		{
			// Uploads positions edited in place, without touching UVs, triangles or bounds.
			if (mMesh == null)
			{
				return;
			}
			mMesh.SetVertices(mVertices);
			mMesh.RecalculateNormals();
			mMeshFilter.mesh = mMesh;
		}

		/// <summary>
		/// Constructs the mesh.
		/// </summary>
		public void ConstructMesh()
		{
			CreateMesh();
			RebuildShader(false);
			RefreshPainters();
		}

		/// <summary>
		/// ins the component ready start.
		/// </summary>
		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
			LoadMesh();
		}
		
		/// <summary>
		/// ins the component destroying.
		/// </summary>
		protected override void OnComponentIsDestroying()
		{
			// The mesh is released before base teardown.
			DeleteMesh();
			
			base.OnComponentIsDestroying();
		}

		public enum FaceTypes
		{
			Convex = 0,
			Concave = 1,
			Band = 2,
			Sphere = 3,
		}

		public enum FaceVisibilities
		{
			Front = 0,
			Back = 1,
			Both = 2,
		}
	}
}
