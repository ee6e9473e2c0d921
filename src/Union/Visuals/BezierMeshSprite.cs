/*
 * Builds a Unity mesh along a chain of Bezier segments and answers geometric queries along it.
 * Each segment is a BezierMeshSprite_Line that joins two BezierPoint objects. Loading turns
 * PointsDefined into lines whose joints share point objects. RefreshLinesOrder gives each line a
 * slice [T0, T1] of one global parameter 0..1, in proportion to its estimated length, and picks
 * its sample counts; each dirty line is then sampled into a flat band, a two-sided band or a box
 * section, optionally as its own child mesh. Point, tangent, color and size queries map a global t
 * to a line through GetLineAt, while nearest-point queries scan per-line sample caches.
 */
using System.Collections.Generic;
using UnityEngine;
using Union.Common;
using UnityEngine.SceneManagement;

namespace Union.Visuals
{
	/// <summary>
	/// The serialized fields below are read again at every rebuild, so changing them only shows
	/// once lines are marked dirty and the mesh is refreshed.
	/// </summary>
	[AddComponentMenu( "Union/Sprites/Bezier Mesh Sprite" )]
	public class BezierMeshSprite : AnySprite
	{

		/************************************/
		/*             VISUAL               */
		/************************************/
		public enum Types
		{
			/// <summary>
			/// One quad strip with two vertices per sample.
			/// </summary>
			Band,
			/// <summary>
			/// The same strip plus a second set of triangles with reversed winding, so it shows
			/// from both sides.
			/// </summary>
			Band2Sided,
			/// <summary>
			/// Four vertices per sample form a box section; the first and last lines also get end
			/// caps.
			/// </summary>
			Cubic
		}

		public Types Type;
		/// <summary>
		/// When above zero, an interior sample is dropped if the cosine between its tangent and the
		/// last kept tangent is at least 1 - ResolutionBendMin; 0.01 drops samples that bend less
		/// than about 8 degrees.
		/// </summary>
		public float ResolutionBendMin;
		/// <summary>
		/// Above 1, once more than 1/ResolutionForced of the global t has passed since the last
		/// kept sample, the next one is kept whatever its bend; at 1 or below every interior sample
		/// may be dropped.
		/// </summary>
		public int ResolutionForced;

		/// <summary>
		/// With a second material each per-line mesh gets two submeshes; with IsUV2 the second
		/// submesh draws duplicated vertices that carry the UV2 coordinates.
		/// </summary>
		public Material Material2;
		public bool IsUV2;

		/// <summary>
		/// When set, each vertex gets the color GetColorAt returns for its sample.
		/// </summary>
		public bool IsColored;

		/// <summary>
		/// Default ratio for CreateHandles; handle lengths are this fraction of the neighbouring
		/// chord lengths.
		/// </summary>
		public float HandleRatio;

		/// <summary>
		/// Only when set does RefreshLine turn a line's vertex lists into a Mesh on a child object
		/// of its own.
		/// </summary>
		public bool HasLineSeperatedMesh;
		/// <summary>
		/// Empty means meshes live on this object itself; otherwise they live on a child of this
		/// name, created on demand.
		/// </summary>
		public string MeshLayerName;


		/************************************/
		/*             POINTS               */
		/************************************/
		public BezierPoint[] PointsDefined = new BezierPoint[] {};
		/// <summary>
		/// Default half-width, in global t, of the finite difference GetTangentAt uses; it is
		/// capped at 0.1.
		/// </summary>
		public float TangentStep = 0.001f;



		/************************************/
		/*             VALUES               */
		/************************************/
		public Vector3 Up = Vector3.back;
		/// <summary>
		/// Multiplies the interpolated point sizes: x is the band width across the curve, y the box
		/// height for Cubic; Cubic UV splitting also reads this field directly.
		/// </summary>
		public Vector3 Size = Vector3.one;
		/// <summary>
		/// Samples per unit of estimated length, plus 2; a line about 3 units long gets ceil(3 * 12
		/// + 2) = 38 segments.
		/// </summary>
		public float ResolutionByUnit = 12;

		/// <summary>
		/// u runs across the band from 0 to 1 and v is the global t, both scaled by UVSize and then
		/// shifted by UVOffset, so textures run on across line joins.
		/// </summary>
		public Vector2 UVOffset = new Vector2( 0, 0 );
		public Vector2 UVSize = new Vector2( 1, 1 );
		/// <summary>
		/// When non-zero, u uses a half-wide window whose start follows the curve direction (see
		/// the UV step in CreateModelAsBandOrCubic).
		/// </summary>
		public Vector2 UVOffsetByDirection = Vector2.zero;

		/// <summary>
		/// Same rules as the first UV set, applied only when Material2 is set and IsUV2 is on.
		/// </summary>
		public Vector2 UV2Offset = new Vector2( 0, 0 );

		public Vector2 UV2Size = new Vector2( 1, 1 );
		public Vector2 UV2OffsetByDirection = Vector2.zero;

		/// <summary>
		/// Cached samples per unit of estimated length; these caches feed the nearest-point
		/// queries.
		/// </summary>
		public float CacheResolutionByUnit = 12;



		/************************************/
		/*             LINES                */
		/************************************/
		protected List<BezierMeshSprite_Line> mLines = new List<BezierMeshSprite_Line>();

		/// <summary>
		/// When false, loading builds the lines but leaves mesh building to a later ConstructMesh
		/// call.
		/// </summary>
		public bool IsCreatingAtStart = true;

		/// <summary>
		/// Set by structural edits and CreateHandles, and cleared by RefreshLinesOrder, which
		/// recomputes T ranges, resolutions and cover flags.
		/// </summary>
		protected bool areLinesOrderDirty;
		/// <summary>
		/// Gates RefreshLines as a whole: dirty lines are rebuilt only while this is set, so call
		/// SetMeshDirty after edits.
		/// </summary>
		protected bool areLinesMeshDirty;
		
		
		
		/************************************/
		/*             MESH                 */
		/************************************/
		protected MeshFilter mMeshFilter;

		protected MeshRenderer mMeshRenderer;
		public MeshRenderer MeshRenderer {
			get {
				return mMeshRenderer;
			}
		}

		protected Mesh mMesh;
		public Mesh Mesh {
			get {
				return mMesh;
			}
		}




		/************************************/
		/*             PROPERTIES           */
		/************************************/
		public int LinesNumber {
			get {
				return mLines.Count;
			}
		}

		public BezierPoint FirstPoint {
			get {
				// Null when there are no lines.
				if ( LinesNumber <= 0 ) {
					return null;
				}
				return GetPointOfLine( 0, 0 );
			}
		}

		public BezierPoint LastPoint {
			get {
				if ( LinesNumber <= 0 ) {
					return null;
				}
				// The end point of the last line.
				return GetPointOfLine( LinesNumber - 1, 1 );
			}
		}
		





		/************************************/
		/*       CONSTRUCT & DESTRUCT       */
		/************************************/
		private void LoadMesh ()
		{
			// A zero vector stays zero when normalized, so it falls back to Vector3.back.
			Up = Up.normalized;
			if ( Up.magnitude <= 0 ) {
				Up = Vector3.back;
			}

			areLinesOrderDirty = true;
			areLinesMeshDirty = true;
			// Restarts the counter that numbers the per-line child objects.
			lineMeshIndex = 1;

			LoadPoints( PointsDefined );

			if ( IsCreatingAtStart ) {
				ConstructMesh();
			}
		}

		public void LoadPoints ( BezierPoint[] points )
		{
			// Existing lines are always cleared first, so null input or input with fewer than two
			// points leaves the sprite empty.
			DeleteLines();

			if ( points == null ) {
				return;
			}
			if ( points.Length < 2 ) {
				return;
			}

			// 2 firsts
			AddLine( points[ 0 ], points[ 1 ] );

			// next maybe
			for ( int i = 2; i < points.Length; i++ ) {
				// Each further point is appended through AddPoint, which starts the new line at
				// the previous line's P1 object; consecutive lines therefore share a point
				// instance.
				AddPoint( points[ i ] );
			}
		}


		/// <summary>
		/// Inserts a line between two independent points; an index of -1 or past the end appends
		/// it.
		/// </summary>
		public void AddLine ( BezierPoint p0, BezierPoint p1, int index = -1 )
		{
			// next
			if ( index < 0 ) {
				index = LinesNumber;
			}

			// refresh order
			areLinesOrderDirty = true;

			// create new line
			BezierMeshSprite_Line line = new BezierMeshSprite_Line();
			line.OnLineIsCreatedInSprite( this, p0, p1 );

			// link
			if ( index >= LinesNumber ) {
				mLines.Add( line );
			} else {
				mLines.Insert( index, line );
			}

			// refresh
			if ( index > 0 ) {
				mLines[ index - 1 ].SetDirty();
			}
			if ( index < LinesNumber - 1 ) {
				mLines[ index + 1 ].SetDirty();
			}
		}

		/// <summary>
		/// Inserts a point into the chain and needs at least one existing line. With lines
		/// (A,B),(B,C), AddPoint(p, 1) makes L0 end at p and inserts (p,B), giving A-p-B-C. Index 0
		/// makes p the new first point, and -1 or the line count appends a line from the last P1 to
		/// p.
		/// </summary>
		public void AddPoint ( BezierPoint p, int index = -1 )
		{
			// points ?
			if ( LinesNumber <= 0 ) {
				return;
			}

			// next
			if ( index < 0 ) {
				index = LinesNumber;
			}

			// refresh order
			areLinesOrderDirty = true;

			// is new one in middle
			if ( index < LinesNumber ) {

				// one point is moved, so previous line has to change too
				if ( index > 0 ) {
					// The previous line now ends at the new point instead of the old joint.
					BezierMeshSprite_Line prevLine = mLines[ index - 1 ];
					prevLine.P1 = p;
					prevLine.SetDirty();
				}

				// point 2 has to change
				BezierMeshSprite_Line nextLine = mLines[ index ];
				nextLine.SetDirty();

				// create and add
				BezierMeshSprite_Line line = new BezierMeshSprite_Line();
				// The new line joins p to the old start of the line it is pushed after.
				line.OnLineIsCreatedInSprite( this, p, nextLine.P0 );
				mLines.Insert( index, line );

			} else { // it is at the end

				// mechanical update
				BezierMeshSprite_Line lastLine = mLines[ LinesNumber - 1 ];

				// create and add
				BezierMeshSprite_Line line = new BezierMeshSprite_Line();
				line.OnLineIsCreatedInSprite( this, lastLine.P1, p );
				mLines.Add( line );
			}
		}

		/// <summary>
		/// Destroys every per-line mesh object and, when a separate layer child is used, its
		/// children and then the layer itself (through DeleteMesh).
		/// </summary>
		public void DeleteLines ()
		{
			// free meshes
			foreach ( BezierMeshSprite_Line line in mLines ) {
				if ( line.MeshObject != null ) {
					Toolkit.Destroy( line.MeshObject );
				}
			}
			
			GameObject layer = GetMeshLayer();
			if ( layer != gameObject ) {
				Toolkit.DestroyChildren( layer );
			}
			
			mLines.Clear();
			areLinesOrderDirty = true;
			
			DeleteMesh();
		}


		/// <summary>
		/// Removes one line; an out-of-range index removes the last line, and an empty list does
		/// nothing.
		/// </summary>
		public void DeleteLine ( int lineIndex )
		{
			if ( mLines.Count <= 0 ) {
				return;
			}
			if ( lineIndex < 0 || lineIndex >= mLines.Count ) {
				lineIndex = mLines.Count - 1;
			}

			// The neighbours are marked dirty before removal, while the indices still point at
			// them.
			if ( lineIndex > 0 ) {
				mLines[ lineIndex - 1 ].SetDirty();
			}
			if ( lineIndex < LinesNumber - 1 ) {
				mLines[ lineIndex + 1 ].SetDirty();
			}

			// free mesh
			BezierMeshSprite_Line line = mLines[ lineIndex ];
			mLines.RemoveAt( lineIndex );
			if ( line.MeshObject != null ) {
				Toolkit.Destroy( line.MeshObject );
			}

			// Raises the sprite-level flag so the next RefreshLines runs.
			SetMeshDirty();
		}




		/************************************/
		/*           PROPERTIES             */
		/************************************/
		public BezierMeshSprite_Line GetLine ( int index )
		{
			if ( mLines.Count <= 0 ) {
				return null;
			}
			if ( index < 0 ) {
				index = mLines.Count + index;
			}
			if ( index < 0 || index >= mLines.Count ) {
				return null;
			}
			return mLines[ index ];
		}

		public BezierPoint GetPointOfLine ( int lineIndex, int pointIndexInLine )
		{
			BezierMeshSprite_Line line = GetLine( lineIndex );
			if ( line == null ) {
				return null;
			}
			// Zero or below selects the start point; any positive value selects the end point.
			if ( pointIndexInLine <= 0 ) {
				return line.P0;
			}
			return line.P1;
		}








		/************************************/
		/*             SET                  */
		/************************************/

		public void SetMeshDirty ( bool areAllLines = false )
		{
			// With areAllLines each line is also marked dirty, forcing a full rebuild instead of
			// only the lines already dirty.
			areLinesMeshDirty = true;
			if ( areAllLines ) {
				foreach ( BezierMeshSprite_Line line in mLines ) {
					line.SetDirty();
				}
			}
		}


		/// <summary>
		/// Recomputes Bezier handles from point positions so joints are smooth. A negative ratio
		/// means HandleRatio. With isOnlyOnDirtyLines, lines that are not dirty are skipped, and
		/// the lines that are processed stay dirty.
		/// </summary>
		public void CreateHandles ( float handleRatio = -1, bool isOnlyOnDirtyLines = false )
		{
			if ( handleRatio < 0 ) {
				handleRatio = HandleRatio;
			}

			// then compute handles
			for ( int i = 0; i < mLines.Count; i++ ) {
				BezierMeshSprite_Line line = mLines[ i ];

				// if mode is shift, ignore old points
				if ( isOnlyOnDirtyLines == true && line.IsDirty == false ) {
					continue;
				}

				// update
				line.SetDirty();

				// is there a line before ?
				BezierMeshSprite_Line prevLine = null;
				// A neighbour counts only if its joint position equals this line's end, so chains
				// with gaps are treated as separate pieces.
				if ( i > 0 ) {
					prevLine = mLines[ i - 1 ];
					if ( prevLine.P1.P != line.P0.P ) {
						prevLine = null;
					}
				}

				// is there a line after ?
				BezierMeshSprite_Line lastLine = null;
				if ( i < mLines.Count - 1 ) {
					lastLine = mLines[ i + 1 ];
					if ( lastLine.P0.P != line.P1.P ) {
						lastLine = null;
					}
				}

				// when no more line, one line is one handle
				if ( lastLine == null && prevLine == null ) {
					// An isolated line gets straight handles along its chord: P0 (0,0,0), P1
					// (4,0,0) and ratio 0.25 give HNext (1,0,0) and HPrev (-1,0,0).
					Vector3 diff = line.P1.P - line.P0.P;
					line.P0.HNext = diff * handleRatio;
					line.P1.HPrev = diff * -handleRatio;
					line.P1.HNext = line.P0.HPrev = Vector3.zero;
					continue;
				}

				// compute last
				if ( lastLine != null ) {

					// check diffs
					Vector3 diffPrev = line.P0.P - line.P1.P;
					// The handle direction is the difference of unit vectors toward the next and
					// previous endpoints. Example: P0 (0,0,0), P1 (2,0,0), next end (2,3,0) give
					// direction (1,1,0) normalized; with ratio 0.5, HPrev is about (-0.71,-0.71,0)
					// and HNext about (1.06,1.06,0).
					Vector3 diffNext = lastLine.P1.P - line.P1.P;
					Vector3 diffPrevOri = line.P1.P + diffPrev.normalized;
					Vector3 diffNextOri = line.P1.P + diffNext.normalized;
					Vector3 diffDir = diffNextOri - diffPrevOri;

					// use diff
					Vector3 v = diffDir.normalized;
					line.P1.HPrev = v * diffPrev.magnitude * -handleRatio;
					line.P1.HNext = v * diffNext.magnitude * handleRatio;
				}

				// no next, but fellow prev
				if ( prevLine != null ) {
					// The start handles are copied from the previous line's end point, which was
					// set earlier in this ascending loop unless that line was skipped.
					line.P0.HPrev = prevLine.P1.HPrev;
					line.P0.HNext = prevLine.P1.HNext;
				}

				// finish next
				if ( lastLine == null ) {
					Vector3 diff = line.P1.P - line.P0.P;
					Vector3 pp, nn;
					// A chain end with no next line builds its incoming handle from the two
					// vectors Toolkit.GetPP3 returns for P0.HNext against the chord direction: the
					// first negated, plus the second.
					Toolkit.GetPP3( out pp, out nn, line.P0.HNext, diff.normalized );
					line.P1.HPrev = ( pp * -1 ) + nn;
					line.P1.HNext = Vector3.zero;
				}

				// finish prev
				if ( prevLine == null ) {
					Vector3 diff = line.P1.P - line.P0.P;
					Vector3 pp, nn;
					// The same construction at the chain start, mirrored onto P0.HNext from
					// P1.HPrev.
					Toolkit.GetPP3( out pp, out nn, line.P1.HPrev, diff.normalized );
					line.P0.HNext = ( pp * -1 ) + nn;
					line.P0.HPrev = Vector3.zero;
				}
			}
	
			// order dirty
			areLinesOrderDirty = true;
		}


		/// <summary>
		/// Assigns each line its index, its global range and its sample counts; it runs only when
		/// the order flag is set.
		/// </summary>
		public void RefreshLinesOrder ()
		{
			if ( areLinesOrderDirty == false ) {
				return;
			}
			areLinesOrderDirty = false;

			// first order evaluate
			float tot = 0;
			for ( int i = 0; i < mLines.Count; i++ ) {
				BezierMeshSprite_Line line = mLines[ i ];
				line.LineIndex = i;

				// compute the distance (totally approximative)
				float dist = ( line.P0.P + line.P0.HNext - ( line.P1.P + line.P1.HPrev ) ).magnitude + line.P0.HNext.magnitude + line.P1.HPrev.magnitude;

				// The estimated length is the distance between the handle tips plus both handle
				// lengths: P0 at 0 with HNext (1,0,0) and P1 at (3,0,0) with HPrev (-1,0,0) give 1
				// + 1 + 1 = 3.
				float addition = tot + dist;
				line.T0 = tot;
				line.T1 = addition;
				tot = addition;

				// line resolution
				int lineResolution = Mathf.CeilToInt( ( dist * ResolutionByUnit ) + 2 );
				// A changed resolution marks the line for a rebuild; a changed cache resolution
				// invalidates only its sample cache.
				if ( lineResolution != line.Resolution ) {
					line.Resolution = lineResolution;
					line.SetDirty();
				}

				// cache resolution
				int cacheResolution = Mathf.CeilToInt( ( dist * CacheResolutionByUnit ) + 2 );
				if ( cacheResolution != line.CacheResolution ) {
					line.CacheResolution = cacheResolution;
					line.SetCacheDirty();
				}
			}

			// second ratio
			for ( int i = 0; i < mLines.Count; i++ ) {
				BezierMeshSprite_Line line = mLines[ i ];
				// Dividing by the total makes the ranges tile 0..1: lengths 3 and 3 give [0, 0.5]
				// and [0.5, 1].
				line.T0 /= tot;
				line.T1 /= tot;

				// first line has to cover in faces
				bool hasCover0 = ( i == 0 );
				// Only the first and last lines carry the Cubic end caps, so caps are re-flagged
				// whenever the order changes.
				bool hasCover1 = ( i == mLines.Count - 1 );
				if ( line.HasFirstCoverInFaces != hasCover0 || line.HasLastCoverInFaces != hasCover1 ) {
					line.HasFirstCoverInFaces = hasCover0;
					line.HasLastCoverInFaces = hasCover1;
					line.SetDirty();
				}
			}
		}




		/************************************/
		/*           MESH REFRESH           */
		/************************************/
		public void RefreshLines ()
		{
			// refresh
			RefreshLinesOrder();

			// no refresh
			if ( areLinesMeshDirty == false ) {
				// Without the sprite-level flag nothing is rebuilt, even if single lines are
				// dirty.
				return;
			}
			areLinesMeshDirty = false;

			// refresh each line
			foreach ( BezierMeshSprite_Line line in mLines ) {

				// points
				RefreshPointsAndTangentsCache( line );

				// lines
				RefreshLine( line );
			}
		}


		/// <summary>
		/// Regenerates the geometry of one dirty line and, for separated meshes, uploads it to a
		/// fresh Mesh on the line's child object.
		/// </summary>
		private void RefreshLine ( BezierMeshSprite_Line line )
		{
			if ( line == null ) {
				return;
			}
			if ( line.IsDirty == false ) {
				return;
			}
			line.IsDirty = false;

			// a first try for a band 
			if ( Type == Types.Band || Type == Types.Band2Sided || Type == Types.Cubic ) {
				CreateModelAsBandOrCubic( line );
			}

			// in case of separated mesh, assign it to a mesh object
			if ( HasLineSeperatedMesh ) {
				GameObject layer = GetMeshLayer();

				// Each rebuild takes a new number from lineMeshIndex for the child's name.
				line.MeshObject = Toolkit.CreateObjectAndReset( line.MeshObject, name + "-line-" + ( lineMeshIndex++ ), layer.transform );

				if ( line.MeshFilter == null ) {
					line.MeshFilter = line.MeshObject.GetComponent<MeshFilter>();
					if ( line.MeshFilter == null ) {
						line.MeshFilter = line.MeshObject.AddComponent<MeshFilter>();
					}
				}
				if ( line.MeshRenderer == null ) {
					line.MeshRenderer = line.MeshObject.GetComponent<MeshRenderer>();
					if ( line.MeshRenderer == null ) {
						line.MeshRenderer = line.MeshObject.AddComponent<MeshRenderer>();
					}
				}
				// With a second material the renderer gets both materials, matching the two
				// submeshes built below.
				if ( Material2 != null ) {
					Material[] ms = new Material[ 2 ];
					ms[ 0 ] = Material;
					ms[ 1 ] = Material2;
					line.MeshRenderer.sharedMaterials = ms;
				} else {
					line.MeshRenderer.sharedMaterial = Material;
				}

				// build mesh
				line.Mesh = new Mesh();
				line.Mesh.name = line.MeshObject.name + "-mesh";

				// 2d material
				if ( Material2 != null ) {

					// 2 uv set
					if ( IsUV2 ) {
						// make vertices double to have a different UV
						int faceCount = line.Vertices.Count;
						// The vertex and color lists are doubled and UVs becomes UVs followed by
						// UVs2, so the second copy carries the UV2 values. Faces2 is Faces shifted
						// by the original count: with 4 vertices, index 2 becomes 6.
						for ( int i = 0; i < faceCount; i++ ) {
							line.Vertices.Add( line.Vertices[ i ] );
							if ( IsColored ) {
								line.Colors.Add( line.Colors[ i ] );
							}
						}
						for ( int i = 0; i < line.UVs2.Count; i++ ) {
							line.UVs.Add( line.UVs2[ i ] );
						}
						line.UVs2.Clear();
						for ( int i = 0; i < line.UVs.Count; i++ ) {
							line.UVs2.Add( line.UVs[ i ] );
						}
						line.Faces2.Clear();
						for ( int i = 0; i < line.Faces.Count; i++ ) {
							line.Faces2.Add( line.Faces[ i ] + faceCount );
						}
					}

					// use 2 materials
					line.Mesh.subMeshCount = 2;

					// vertices and uvs
					line.Mesh.SetVertices( line.Vertices );
					// Both UV channels get the combined list; without IsUV2 both submeshes draw
					// the same triangles.
					line.Mesh.SetUVs( 0, line.UVs );
					line.Mesh.SetUVs( 1, line.UVs );
					if ( IsColored ) {
						line.Mesh.SetColors( line.Colors );
					}
					line.Mesh.SetTriangles( line.Faces, 0 );
					if ( IsUV2 ) {
						line.Mesh.SetTriangles( line.Faces2, 1 );
					} else {
						line.Mesh.SetTriangles( line.Faces, 1 );
					}

				} else { // another simple material
					line.Mesh.SetVertices( line.Vertices );
					line.Mesh.SetUVs( 0, line.UVs );
					if ( IsColored ) {
						line.Mesh.SetColors( line.Colors );
					}
					line.Mesh.subMeshCount = 1;
					line.Mesh.SetTriangles( line.Faces, 0 );
				}

				// final
				line.Mesh.RecalculateNormals();
				// The mesh is created anew on each rebuild and assigned to the filter.
				line.MeshFilter.mesh = line.Mesh;
			}
		}



		/// <summary>
		/// Samples a line's global range into vertices, colors, UVs and triangles, choosing the
		/// layout from Type. It clears the line's lists first, so every call rebuilds the whole
		/// line.
		/// </summary>
		private void CreateModelAsBandOrCubic ( BezierMeshSprite_Line line )
		{
			// clear
			line.Faces.Clear();
			line.Faces2.Clear();
			line.Vertices.Clear();
			line.UVs.Clear();
			line.UVs2.Clear();
			line.Colors.Clear();

			// for each ratio
			Vector3 lastUpDir = Up;
			float lastT = 0;
			// The minimum gap for decimation; with ResolutionForced at 1 or below it is 1, which
			// covers any interior sample.
			float minStep = ResolutionForced > 1 ? 1 / (float) ResolutionForced : 1;

			// start faces
			if ( Type == Types.Cubic && line.HasFirstCoverInFaces ) {
				// The start cap uses the first sample's four vertices, which are always at indices
				// 0 to 3 because the lists were just cleared.
				line.Faces.AddRange( new int[ 6 ] { 2, 1, 0, 0, 3, 2 } );
			}

			int prevVerticesCount = 0;
			// Resolution + 1 samples cover the line's global range from T0 to T1 inclusive;
			// positions and tangents come from the global queries.
			for ( int i = 0; i <= line.Resolution; i++ ) {

				// point ratio
				float prcT = ( i / (float) line.Resolution ) * ( line.T1 - line.T0 ) + line.T0;
				Vector3 p = GetPointAt( prcT );

				// tangent
				Vector3 up = GetTangentAt( prcT );

				// remove unecessary resolution
				if ( ResolutionBendMin > 0 && i > 0 && i < line.Resolution ) {

					// bez is optimizable ?
					if ( prcT - lastT <= minStep ) {

						// compare, and when directions not enought different, forget
						float cosbetween = Vector3.Dot( up, lastUpDir );
						// Both tangents are unit vectors, so the dot product is the cosine of the
						// bend; a skipped sample adds no vertices, and the next kept one simply
						// joins the previous kept one.
						if ( cosbetween >= 1 - ResolutionBendMin ) {
							continue;
						}
					}
				}
				lastUpDir = up;
				lastT = prcT;

				// compute other points
				Vector3 size = GetSizeAt( prcT );
				// The width direction is perpendicular to both the Up axis and the tangent, and is
				// scaled by the sample's width.
				Vector3 across = Vector3.Cross( Up, up ).normalized * size.x;
				Vector3 p0 = p - across / 2;
				Vector3 p1 = p + across / 2;

				// create vertices
				prevVerticesCount = line.Vertices.Count;
				// Kept samples append their vertices back to back, so the next sample always
				// starts 2 (band) or 4 (box) indices later.
				int nextIndex = prevVerticesCount + 2;
				if ( Type == Types.Cubic ) {

					// compute height
					Vector3 offsetUp = Up * ( size.y / 2 );
					// The box is made by moving the two width points up and down by half the
					// height along Up.
					Vector3 p2 = p0 - offsetUp;
					Vector3 p3 = p1 - offsetUp;
					p0 += offsetUp;
					p1 += offsetUp;

					// vertices
					line.Vertices.Add( p1 );
					// Per sample the order is top right, top left, bottom left, bottom right; the
					// face indices below rely on it.
					line.Vertices.Add( p0 );
					line.Vertices.Add( p2 );
					line.Vertices.Add( p3 );
					nextIndex += 2;

				} else {

					// vertices
					line.Vertices.Add( p1 );
					line.Vertices.Add( p0 );
				}

				// colors
				if ( IsColored ) {
					// One color per vertex of the sample, repeated 2 or 4 times.
					Color color = GetColorAt( prcT );
					line.Colors.Add( color );
					line.Colors.Add( color );
					if ( Type == Types.Cubic ) {
						line.Colors.Add( color );
						line.Colors.Add( color );
					}
				}

				// create uvs
				for ( int j = 1; j <= 2; j++ ) {

					// uv set
					List<Vector2> uvs = null;
					Vector2 uvOffset;
					Vector2 uvSize;
					Vector2 uvOffsetByDirection;
					if ( j == 1 ) {
						// The main UV set is skipped when Material is null, leaving it empty; the
						// second is filled only for Material2 with IsUV2.
						if ( Material == null ) {
							continue;
						}
						uvs = line.UVs;
						uvOffset = UVOffset;
						uvSize = UVSize;
						uvOffsetByDirection = UVOffsetByDirection;
					} else if ( j == 2 ) {
						if ( Material2 == null || IsUV2 == false ) {
							continue;
						}
						uvs = line.UVs2;
						uvOffset = UV2Offset;
						uvSize = UV2Size;
						uvOffsetByDirection = UV2OffsetByDirection;
					} else {
						continue;
					}

					// uv
					float uvX0 = 0;
					float uvX1 = 1;
					float cvX0 = 1;
					float cvX1 = 0;
					if ( uvOffsetByDirection != Vector2.zero ) {

						// compute a factor base on top
						Vector2 v = new Vector2( up.x, up.y ).normalized;
						// The 2D tangent picks the start of a half-wide u window: a tangent of
						// (1,0) with direction (1,0) gives dot 1, so u spans 0.5..1, and the
						// opposite tangent gives 0..0.5.
						cvX1 = uvX0 = ( ( Vector2.Dot( v, uvOffsetByDirection ) + 1 ) / 4F );// 50%
						uvX1 = uvX0 + 0.5F;
						cvX0 = cvX1 + 0.5F;
					}

					// no 2 sides, so merge two sizes also in the middle of the shadow band
					if ( Type == Types.Cubic ) {
						// Box UVs share the window in proportion to width and height: with Size
						// (1,1) and no direction, the top gets u 0..0.5 and the side edge ends at
						// 1.
						float sizeTot = Size.x * 1 + Size.y * 1;
						uvX1 = ( uvX1 - uvX0 ) * Size.x / sizeTot + uvX0;
						cvX1 = ( cvX0 - cvX1 ) * Size.y / sizeTot + cvX1;
					}

					// uv set
					Vector2 vside = Vector2.Scale( new Vector2( uvX0, prcT ), uvSize ) + uvOffset;
					// v is the global t, not the line-local one, so the texture does not restart
					// at joins.
					Vector2 vside2 = Vector2.Scale( new Vector2( uvX1, prcT ), uvSize ) + uvOffset;

					// cubic has 4 vertices
					if ( Type == Types.Cubic ) {
						Vector2 cvtop = Vector2.Scale( new Vector2( cvX1, prcT ), uvSize ) + uvOffset;
						Vector2 cvside = Vector2.Scale( new Vector2( cvX0, prcT ), uvSize ) + uvOffset;
						uvs.Add( vside );
						uvs.Add( vside2 );
						uvs.Add( cvside );
						uvs.Add( cvtop );
					} else {
						uvs.Add( vside );
						uvs.Add( vside2 );
					}
				}

				// end
				if ( i == line.Resolution ) {
					// The last sample adds vertices only, because there is no next sample to
					// connect to.
					break;
				}

				// front faces
				line.Faces.Add( prevVerticesCount + 1 );
				// Two triangles join this sample's pair to the next one; for Cubic these are the
				// top face, between the raised vertices.
				line.Faces.Add( nextIndex + 1 );
				line.Faces.Add( nextIndex );
				line.Faces.Add( nextIndex );
				line.Faces.Add( prevVerticesCount );
				line.Faces.Add( prevVerticesCount + 1 );

				// back faces
				if ( Type == Types.Band2Sided ) {
					// The same quad with reversed winding.
					line.Faces.Add( prevVerticesCount + 1 );
					line.Faces.Add( nextIndex );
					line.Faces.Add( nextIndex + 1 );
					line.Faces.Add( nextIndex );
					line.Faces.Add( prevVerticesCount + 1 );
					line.Faces.Add( prevVerticesCount );
				}

				// link between
				if ( Type == Types.Cubic ) {
					// Three more quads connect the left side (vertices 1 and 2), the right side (0
					// and 3) and the bottom (2 and 3) to the next sample.
					int[] quadArray = { nextIndex + 2, nextIndex + 1, prevVerticesCount + 1, prevVerticesCount + 1, prevVerticesCount + 2, nextIndex + 2, nextIndex + 3, prevVerticesCount + 3, prevVerticesCount, prevVerticesCount, nextIndex, nextIndex + 3, prevVerticesCount + 3, nextIndex + 3, nextIndex + 2, nextIndex + 2, prevVerticesCount + 2, prevVerticesCount + 3 };
					line.Faces.AddRange( quadArray );
				}
			}

			// end faces
			if ( Type == Types.Cubic && line.HasLastCoverInFaces ) {
				// prevVerticesCount still holds the last sample's first index, so the cap closes
				// the final box section.
				line.Faces.AddRange( new int[ 6 ] { prevVerticesCount, prevVerticesCount + 1, prevVerticesCount + 2, prevVerticesCount + 2, prevVerticesCount + 3, prevVerticesCount } );
			}
		}



		/************************************/
		/*           MESH CONSTRUCT         */
		/************************************/
		public void ConstructMesh ()
		{
			// Builds lines and meshes first, then calls the shader and painter refresh steps.
			CreateMesh();

			// create mesh
			RebuildShader();

			RefreshPainters();
		}


		/// <summary>
		/// Clears the old mesh, refreshes lines and ensures the layer has a MeshFilter and
		/// MeshRenderer; it does nothing more when there are no lines.
		/// </summary>
		public void CreateMesh ()
		{
			// destroy previous meshes
			DeleteMesh();

			// not enought
			if ( mLines.Count < 1 ) {
				return;
			}

			// refresh lines
			RefreshLines();

			// mesh
			GameObject layer = GetMeshLayer();
			if ( mMeshFilter == null ) {
				mMeshFilter = layer.GetComponent<MeshFilter>();
				if ( mMeshFilter == null ) {
					mMeshFilter = layer.AddComponent<MeshFilter>();
				}
			}
			if ( mMeshRenderer == null ) {
				mMeshRenderer = layer.GetComponent<MeshRenderer>();
				if ( mMeshRenderer == null ) {
					mMeshRenderer = layer.AddComponent<MeshRenderer>();
				}
			}

			// build mesh
			mMesh = new Mesh();
			mMesh.name = layer.name + "-mesh";

			// as first sprite shown
			Material = DefaultMaterial;
		}


		/// <summary>
		/// Detaches the filter's mesh and destroys the layer object only when it is a separate
		/// child, never this object.
		/// </summary>
		public void DeleteMesh ()
		{
			// mesh
			if ( mMeshFilter != null ) {
				mMeshFilter.mesh = null;
			}

			// meshes must be destroyed
			GameObject layer = GetMeshLayer();
			if ( layer != gameObject ) {
				Toolkit.Destroy( layer );
			}
		}




		/************************************/
		/*             Layer                */
		/************************************/
		private GameObject GetMeshLayer ( bool isCreatingIfNotFound = true )
		{
			// An empty name means this object itself serves as the layer.
			if ( string.IsNullOrEmpty( MeshLayerName ) ) {
				return gameObject;
			}

			GameObject layer = Toolkit.FindChild( gameObject, MeshLayerName, true, false );
			if ( layer != null ) {
				return layer;
			}
			// With creation disabled, a missing child falls back to this object.
			if ( isCreatingIfNotFound == false ) {
				return gameObject;
			}

			layer = Toolkit.CreateObject( MeshLayerName, this.transform );

			return layer;
		}





		/************************************/
		/*             Get Point            */
		/************************************/

		private void RefreshPointsAndTangentsCache ( BezierMeshSprite_Line line )
		{
			// no need to refresh
			if ( line.IsCacheDirty == false ) {
				// Re-samples the cache only when it is marked dirty. The arrays grow with 20%
				// slack (a resolution of 50 allocates 60) and never shrink.
				return;
			}
			line.IsCacheDirty = false;

			// array resize out of bounds (take some room)
			if ( line.CachePoints.Length < line.CacheResolution ) {
				int newLength = line.CacheResolution * 120 / 100;
				line.CachePoints = new Vector3[ newLength ];
				line.CacheTangents = new Vector3[ newLength ];
			}

			// create cache
			for ( int i = 0; i < line.CacheResolution; i++ ) {
				// Samples i/CacheResolution for i below CacheResolution, so a line's exact end T1
				// is never cached.
				float prcT = ( i / (float) line.CacheResolution ) * ( line.T1 - line.T0 ) + line.T0;
				line.CachePoints[ i ] = GetPointAt( prcT );
				line.CacheTangents[ i ] = GetTangentAt( prcT );
			}
		}
		/************************************/
		/*             Get Near             */
		/************************************/
		public float GetNearestToWorldPoint ( Vector3 point )
		{
			// Converts the world point into local space, where the curve samples live.
			return GetNearestToPoint( transform.InverseTransformPoint( point ) );
		}

		public float GetNearestToPoint ( Vector3 point )
		{
			// Brute force over every cached sample; it returns the global t of the closest sample,
			// or -1 when there are no lines.
			Vector3 pRes = Vector3.zero;
			float lsqrd = -1;
			float tRes = -1;
			for ( int j = 0; j < mLines.Count; j++ ) {
				BezierMeshSprite_Line line = mLines[ j ];

				// create cache
				RefreshPointsAndTangentsCache( line );

				// check
				for ( int i = 0; i < line.CacheResolution; i++ ) {
					Vector3 p = line.CachePoints[ i ];
					float sqrd = ( p - point ).sqrMagnitude;
					// A negative best distance marks "nothing found yet", so the first sample
					// always wins.
					if ( sqrd < lsqrd || lsqrd < 0 ) {
						lsqrd = sqrd;
						pRes = p;
						tRes = ( i / (float) line.CacheResolution ) * ( line.T1 - line.T0 ) + line.T0;
					}
				}
			}
			return tRes;
		}

		public float GetNearestToWorldPlane ( Vector3 point, Vector3 normal, bool isOnPlane = false )
		{
			// Only the point is converted to local space; the normal is used as given.
			return GetNearestToPlane( transform.InverseTransformPoint( point ), normal, isOnPlane );
		}

		public float GetNearestToPlane ( Vector3 point, Vector3 normal, bool isOnPlane = false )
		{
			Vector3 pRes = Vector3.zero;
			float lsqrd = -1;
			float tRes = -1;
			for ( int j = 0; j < mLines.Count; j++ ) {
				BezierMeshSprite_Line line = mLines[ j ];

				// create cache
				RefreshPointsAndTangentsCache( line );

				// check
				for ( int i = 0; i < line.CacheResolution; i++ ) {
					Vector3 p = line.CachePoints[ i ];

					// on normal
					float sqrd = Vector3.Dot( p - point, normal );
					// Without isOnPlane, this ranks samples by absolute distance to the plane.
					// With it, each sample is projected onto the plane and ranked by squared
					// distance to the point; the projection is exact only for a unit normal.
					if ( isOnPlane == false ) {
						sqrd = Mathf.Abs( sqrd );
					} else {
						p -= normal * sqrd;
						sqrd = ( p - point ).sqrMagnitude;
					}

					if ( sqrd < lsqrd || lsqrd < 0 ) {
						lsqrd = sqrd;
						pRes = p;
						tRes = ( i / (float) line.CacheResolution ) * ( line.T1 - line.T0 ) + line.T0;
					}
				}
			}
			return tRes;
		}



		/************************************/
		/*             Get At               */
		/************************************/
		public float GetTimeAt ( int lineIndex, float tLine = 0 )
		{
			// refresh
			RefreshLinesOrder();

			// Maps a line-local t to a global t: T0 0.25, T1 0.75 and tLine 0.5 give 0.5. An
			// out-of-range index uses the last line, and no lines gives 0.
			if ( mLines.Count <= 0 ) {
				return 0;
			}
			if ( lineIndex < 0 || lineIndex >= mLines.Count ) {
				lineIndex = mLines.Count - 1;
			}

			BezierMeshSprite_Line line = mLines[ lineIndex ];

			tLine = Mathf.Clamp01( tLine );
			return line.T0 + ( line.T1 - line.T0 ) * tLine;
		}


		/// <summary>
		/// Finds the line holding the clamped global t, then applies the offset, walking into
		/// neighbours only across joints whose positions match. It returns false only when there
		/// are no lines.
		/// </summary>
		private bool GetLineAt ( out int lineIndex, out float tLine, float t, float offset = 0 )
		{
			// refresh
			RefreshLinesOrder();

			// not enought
			lineIndex = -1;
			tLine = 0;
			if ( mLines.Count < 1 ) {
				return false;
			}

			// find line
			t = Mathf.Clamp01( t );
			BezierMeshSprite_Line line = null;
			for ( int i = 0; i < mLines.Count; i++ ) {

				// not in range
				line = mLines[ i ];
				// A t on a shared boundary picks the earlier line, because the search stops at the
				// first match.
				if ( t < line.T0 || t > line.T1 ) {
					continue;
				}

				// justified
				lineIndex = i;
				break;
			}

			// fix end
			if ( lineIndex < 0 ) {
				// If no range contains t, the end of the last line is used.
				lineIndex = mLines.Count - 1;
				line = mLines[ lineIndex ];
				t = 1;
			}

			// no line found
			if ( line == null ) {
				return false;
			}

			// clamp t
			float tOver = Mathf.Clamp01( t + offset );

			// check offset in previous line
			while ( tOver < line.T0 ) { // has to be offseted

				// already in the begining
				if ( lineIndex <= 0 ) {
					tOver = line.T0;
					break;
				}

				// can link with previous line
				BezierMeshSprite_Line previousLine = mLines[ lineIndex - 1 ];
				// At a gap the offset stops at this line's start instead of jumping to a
				// disconnected line.
				if ( line.P0.P != previousLine.P1.P ) {
					tOver = line.T0;
					break;
				}

				// become previous line
				line = previousLine;
				lineIndex--;
			}

			// check offset in next line
			while ( tOver > line.T1 ) { // has to be offseted

				// already at the end
				if ( lineIndex >= mLines.Count ) {
					tOver = line.T1;
					break;
				}

				// can link with next line
				BezierMeshSprite_Line nextLine = mLines[ lineIndex + 1 ];
				// Likewise, at a gap the forward walk clamps to this line's end.
				if ( line.P1.P != nextLine.P0.P ) {
					tOver = line.T1;
					break;
				}

				// become next line
				line = nextLine;
				lineIndex++;
			}

			// update t over
			t = tOver;

			// no line found
			if ( line == null ) {
				return false;
			}

			// tline
			if ( t >= line.T1 ) {
				tLine = 1;

			} else if ( t <= line.T0 ) {
				tLine = 0;

			} else if ( line.T1 > line.T0 ) {
				// Local t is the position inside the range: T0 0.5, T1 1 and t 0.75 give 0.5.
				tLine = Mathf.Clamp01( ( t - line.T0 ) / ( line.T1 - line.T0 ) );

			} else {
				tLine = 0;
			}

			return true;
		}


		/// <summary>
		/// The zero vector is returned only when there are no lines.
		/// </summary>
		public Vector3 GetPointAt ( float t, float offset = 0 )
		{
			int lineIndex;
			float tLine;

			// get line
			if ( !GetLineAt( out lineIndex, out tLine, t, offset ) ) {
				return Vector3.zero;
			}

			// point
			BezierMeshSprite_Line line = GetLine( lineIndex );
			// Evaluates the cubic between the line's two points at the local t.
			return line.P0.GetPointAtTime( tLine, line.P1 );
		}


		public Vector3 GetWorldPointAt ( float t )
		{
			return transform.TransformPoint( GetPointAt( t ) );
		}


		/// <summary>
		/// Returns a unit tangent from the points at t - step and t + step; these can lie on
		/// connected neighbour lines.
		/// </summary>
		public Vector3 GetTangentAt ( float t, float step = 0 )
		{
			// not enought
			if ( mLines.Count < 1 ) {
				return Vector3.zero;
			}

			// no small step
			if ( step <= 0 ) {
				step = TangentStep;
			}
			// Steps are clamped to at most 0.1 of the whole curve.
			if ( step > 0.1F ) {
				step = 0.1F;
			}

			// find directions

			// direction line
			int lineIndex0;
			float tLine0;

			// get line
			if ( !GetLineAt( out lineIndex0, out tLine0, t ) ) {
				return Vector3.zero;
			}

			BezierMeshSprite_Line line0 = GetLine( lineIndex0 );

			// previous direction line
			int lineIndexPrev;
			float tLinePrev;
			if ( !GetLineAt( out lineIndexPrev, out tLinePrev, t, -step ) ) {

				// same line, but other bound (min)
				lineIndexPrev = lineIndex0;
				tLinePrev = 0;
			}
			BezierMeshSprite_Line linePrev = GetLine( lineIndexPrev );

			// At a line's very start, when the backward sample stays on the same line, the start
			// point's handle gives the direction: HNext, or else HPrev reversed.
			if ( lineIndexPrev == lineIndex0 && tLine0 <= 0 ) {

				// get hnext tangent
				Vector3 d = line0.P0.HNext.normalized;
				if ( d != Vector3.zero ) {
					return d;
				}

				// get hprev tangent
				d = line0.P0.HPrev.normalized * -1;
				if ( d != Vector3.zero ) {
					return d;
				}
			}

			// direction line
			int lineIndex1;
			float tLine1;

			// get line
			if ( !GetLineAt( out lineIndex1, out tLine1, t, step ) ) {

				// same line, but other bound (max)
				lineIndex1 = lineIndex0;
				tLine1 = 1;
			}
			BezierMeshSprite_Line line1 = GetLine( lineIndex1 );
			// At a line's very end the end point's handles are used in the same way.
			if ( lineIndex1 == lineIndex0 && tLine0 >= 1 ) {

				// get hnext tangent
				Vector3 d = line0.P1.HNext.normalized;
				if ( d != Vector3.zero ) {
					return d;
				}

				// get hprev tangent
				d = line0.P1.HPrev.normalized * -1;
				if ( d != Vector3.zero ) {
					return d;
				}
			}

			// resolve
			Vector3 pt = linePrev.P0.GetPointAtTime( tLinePrev, linePrev.P1 );
			Vector3 pn = line1.P0.GetPointAtTime( tLine1, line1.P1 );
			// Normal case: a central difference between the two offset samples.
			return ( pn - pt ).normalized;
		}


		/// <summary>
		/// Blends the two point colors by the smoothed local ratio and tints by the sprite Color;
		/// returns white when there are no lines.
		/// </summary>
		public Color GetColorAt ( float t )
		{
			int lineIndex;
			float tLine;
			if ( !GetLineAt( out lineIndex, out tLine, t ) ) {
				return Color.white;
			}

			BezierMeshSprite_Line line = GetLine( lineIndex );
			Color c = Color.Lerp( line.P0.Color, line.P1.Color, Toolkit.GetSmoothRatio( tLine ) );
			return c * Color;
		}


		/// <summary>
		/// Blends point sizes the same way and scales them by Size; with no lines it returns
		/// Vector3.one unscaled.
		/// </summary>
		public Vector3 GetSizeAt ( float t )
		{
			int lineIndex;
			float tLine;
			if ( !GetLineAt( out lineIndex, out tLine, t ) ) {
				return Vector3.one;
			}

			BezierMeshSprite_Line line = GetLine( lineIndex );
			Vector3 s = Vector3.Lerp( line.P0.Size, line.P1.Size, Toolkit.GetSmoothRatio( tLine ) );
			return Vector3.Scale( s, Size );
		}


		/************************************/
		/*          Move points             */
		/************************************/
		public void MovePoints ( Vector3 offset )
		{
			// Translates every point, cached sample and built vertex by the offset.
			for ( int i = 0; i < mLines.Count; i++ ) {
				BezierMeshSprite_Line line = mLines[ i ];
				// A start point shared with the previous line's end was already moved there, so it
				// is moved only when it is a different point.
				if ( i == 0 || mLines[ i - 1 ].P1 != line.P0 ) {
					line.P0.P += offset;
				}
				line.P1.P += offset;

				// The cache is brought up to date and then shifted by the same offset.
				RefreshPointsAndTangentsCache( line );
				for ( int j = 0; j < line.CacheResolution; j++ ) {
					line.CachePoints[ j ] += offset;
				}

				// Lines with their own mesh move their child object; otherwise their stored vertex
				// list is shifted.
				if ( line.Mesh != null ) {
					line.MeshObject.transform.localPosition += offset;
				} else {
					for ( int j = 0; j < line.Vertices.Count; j++ ) {
						line.Vertices[ j ] += offset;
					}
				}
			}
		}


		/************************************/
		/*              Component           */
		/************************************/
		protected override void OnComponentIsLoading ()
		{
			// Loading the component builds the lines from PointsDefined, and the mesh too when
			// IsCreatingAtStart is set.
			base.OnComponentIsLoading();

			// init
			LoadMesh();
		}





		/// <summary>
		/// Running counter used to give per-line child objects distinct names; LoadMesh resets it
		/// to 1.
		/// </summary>
		private int lineMeshIndex = 1;







	}
}
