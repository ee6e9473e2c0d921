/*
 * Builds a mesh from code (box, sphere, torus or cylinder) or takes an existing one, then
 * optionally bends it, remaps its UVs or combines it with a second mesh through Net3dBool solid
 * operations, and puts the result on a GameObject with a renderer and collider. Process is the
 * entry point: it resolves the source, operand and result objects, builds or copies the mesh and
 * runs the selected operation. It can then save the mesh as an asset, set up the result object and
 * hand its output to the components chained in Next and MoreNexts. Each chained component receives
 * that output through SetSource before its own Process runs, so a chain works as a pipeline whose
 * last output ends up in ResultMesh. The m-prefixed fields hold state between calls, and the
 * resolved result object is kept until CleanProcess, which also destroys result objects flagged
 * temporary and walks the same chain.
 */
using UnityEngine;
using Union.Common;
using System;
using System.Collections.Generic;
using Net3dBool;

namespace Union.Visuals
{
	/// <summary>
	/// Use to create primitives from Code.
	/// </summary>
	[AddComponentMenu("Union/ProceduralMesh")]
	public class ProceduralMesh : LoadableComponent 
	{
		/// <summary>
		/// Selects what Process does after it builds or picks the mesh. The four Op values run the
		/// Net3dBool step, Bending and UVOnly edit a copy of the mesh, and Shape and Transforming
		/// make Process place the result with the OpSource offset, rotation and scale instead of
		/// copying the source's pose.
		/// </summary>
		public enum Operations:int
        {
			NotSelected,
        	Shape,
        	UVOnly,
        	SaveOnly,
        	OpUnion,
        	OpIntersection,
        	OpSubtract,
        	OpAdd,
        	Bending,
        	Transforming
        }
        
        /// <summary>
        /// None makes CreateMesh return null, so Process uses the source object's mesh instead.
        /// </summary>
        public enum Shapes:int { None, Box, Sphere, Torus, Cylinder }
        
        public Operations Operation;
        public Shapes Shape;

        /// <summary>
        /// Sizes every generated shape and collider. For a box it gives the edge lengths; for a
        /// sphere, the diameters. For a torus, x is the ring radius, y the outward tube radius and
        /// z the vertical tube radius. For a cylinder, x is the top diameter, y the height and z
        /// the bottom diameter. ApplyBending also reads it as the extent of the mesh being bent,
        /// even when that mesh came from the source object.
        /// </summary>
        public Vector3 Scale = Vector3.one;
        /// <summary>
        /// Subdivision counts. Sphere, torus and cylinder use LongitudeParts around their axis, and
        /// box faces use these counts as grid cells, raised to RoundingParts * 2 + 2 when rounding
        /// is on. Only the box reads DepthParts.
        /// </summary>
        public int LongitudeParts = 16;
        public int LatitudeParts = 16;
        public int DepthParts = 1;
        /// <summary>
        /// Only provide effect on 'Box'.
        /// </summary>
        public float RoundingScale = 0.1f;
        /// <summary>
        /// Bend angles in degrees: x curls the mesh around the X axis along its height, and y curls
        /// it around the Y axis along its width. A value of zero or less leaves that axis unbent.
        /// Box and sphere apply the bend inside their creators whatever the Operation; other meshes
        /// are bent only when Operation is Bending.
        /// </summary>
        public Vector2 BendingAngle = Vector2.zero;
        /// <summary>
        /// Only provide effect on 'Box'.
        /// </summary>
        public int RoundingParts;

        /// <summary>
        /// Normal rounds box edges on a circular profile; Cut45 flattens them into a bevel plane.
        /// </summary>
        public enum RoundingTypes:int { Normal, Cut45 }
		/// <summary>
		/// Only for Rounding
		/// </summary>
		public ProceduralMesh.RoundingTypes RoundingType;
        
        /// <summary>
        /// Shape uses each creator's own UV layout. The planar modes project vertex positions onto
        /// the named pair of axes; ZY takes u from z and v from y.
        /// </summary>
        public enum UVMappings:int { Shape, PlanarXY, PlanarXZ, PlanarZY }
		/// <summary>
		/// If it is not set, the material of the source object's mesh renderer is reused.
		/// </summary>
        public Material DefaultMaterial;
		/// <summary>
		/// Degrees by which every computed UV is turned around the UV origin, after tiling and
		/// offset are applied.
		/// </summary>
		public float UVAngle;
        public UVMappings UVMapping;
        /// <summary>
        /// When true, planar UVs are normalized to the bounding box of the processed vertex range,
        /// giving 0..1 across it. When false, vertices are first taken to world space through this
        /// component's transform.
        /// </summary>
        public bool UVIsLocal = true;
        public Vector2 UVTiling = Vector2.one;
        public Vector2 UVOffset = Vector2.zero;
        /// <summary>
        /// Box and Sphere colliders are sized from Scale, not from the mesh bounds; Mesh and
        /// ConvexMesh use the result mesh.
        /// </summary>
        public enum ColliderShapes:int { None, Box, Sphere, Mesh, ConvexMesh }
        /// <summary>
        /// It will try to find collider material from previous, source object or itself.
        /// </summary>
        public ColliderShapes ColliderShape;
        /// <summary>
        /// 'PhysicMaterial' is used to make up friction on a collider.
        /// </summary>
        public PhysicMaterial ColliderMaterial;
		/// <summary>
		/// The local and world transformoffset of operation source.
		/// </summary>
        public Vector3 OpSourceOffset = Vector3.zero;
        /// <summary>
        /// The local and world transform rotation of operation source.
        /// </summary>
        public Vector3 OpSourceRotation = Vector3.zero;
        /// <summary>
        /// The local and world transform scale of operation source.
        /// </summary>
        public Vector3 OpSourceScale = Vector3.one;

        /// <summary>
        /// Asset path for the result mesh. A trailing slash or backslash marks a folder, and
        /// '.asset' is appended when it is missing.
        /// </summary>
        public string SaveMeshPath;
		/// <summary>
		/// The initial source.
		/// </summary>
		public GameObject SourceObject;
		/// <summary>
		/// Name of the source, searched under SourceObject if it is set, otherwise under the result object
		/// and then under this object's parent.
		/// </summary>
        public string SourceName;
        /// <summary>
        /// For 'Operation' only, this is a reference to the operand object.
        /// </summary>
        public GameObject OpSourceObject;
        /// <summary>
        /// This is for 'Ops' only, searched under 'OpSourceObject' if it is set, otherwise under the result object
		/// and then under this object's parent.
        /// </summary>
        public string OpSourceName;
		/// <summary>
		/// The object that receives the result.
		/// </summary>
		public GameObject ResultObject;
		/// <summary>
		/// Name of the result, searched under ResultObject if it is set, otherwise under
		/// this object's parent.
		/// </summary>
        public string ResultName;
        /// <summary>
        /// Written to MeshRenderer.enabled on the result, so a hidden result can still feed a
        /// collider or a chain.
        /// </summary>
        public bool IsResultRendererEndabled = true;
        /// <summary>
        /// Takes effect only when ResultName is set. The object found or created under that name is
        /// then flagged, and CleanProcess destroys it.
        /// </summary>
        public bool IsResultTemporary;

        /// <summary>
        /// When true, OnComponentIsLoading runs Process once the base loading step is done.
        /// </summary>
        public bool IsProducingAtLoading;

		/// <summary>
		/// Chained steps run after this result is ready: Next first, then MoreNexts in array order,
		/// with null entries skipped.
		/// </summary>
		public ProceduralMesh Next;
        public ProceduralMesh[] MoreNexts = new ProceduralMesh[0];

        public int ProceduralOrderIndex = -1;


		/// <summary>
		/// Resolved inputs of the last Process, kept between calls. SetSource writes the source
		/// pair, and when a name search finds nothing Process falls back to these earlier values.
		/// </summary>
		private GameObject mSourceObject;
		private Mesh mSourceMesh;
        private GameObject mOpSourceObject;
        private Mesh mOpSourceMesh;

		/// <summary>
		/// Output of Process; after the chained steps run, it holds the result of the last non-null
		/// chained component.
		/// </summary>
		private Mesh mResultMesh;
		public Mesh SourceMesh { get { return mSourceMesh; } }
		public Mesh OpSourceMesh { get { return mOpSourceMesh; } }
		public Mesh ResultMesh { get { return mResultMesh; } }
		/// <summary>
		/// Resolved once and reused by later Process calls until CleanProcess clears it.
		/// </summary>
		private GameObject mResultObject;
		public GameObject Result { get { return mResultObject; } }
		/// <summary>
		/// Set only when both ResultName and IsResultTemporary are used; CleanProcess reads it to
		/// decide whether to destroy the result object.
		/// </summary>
		private bool mIsResultObjectTemporary;

		#region Internal ***

        private void LoadOperations()
		{
		}

		/// <summary>
		/// Clears the cached result so the next Process resolves or recreates its result object,
		/// and repeats this through Next and MoreNexts. The cached source and operand are left as
		/// they are.
		/// </summary>
		public void CleanProcess()
		{
			mResultMesh = null;

			if(mResultObject != null)
			{
				// The result object is destroyed only when it was flagged temporary and is not
				// this component's own GameObject.
				if(mIsResultObjectTemporary && mResultObject != gameObject)
				{
					// Unity defers Destroy to the end of the frame, so detaching first stops
					// FindChildUnderParent from matching the dying object by name in a Process run
					// within the same frame.
					mResultObject.transform.SetParent(null);
					GameObject.Destroy(mResultObject);
				}

				mResultObject = null;
				mIsResultObjectTemporary = false;
			}

			// Index -1 stands for Next, so a single loop covers Next followed by every MoreNexts
			// entry; Process walks the chain the same way.
			for(int i = -1; i < MoreNexts.Length; ++i)
			{
				ProceduralMesh pm;
				if(i == -1)
					pm = Next;
				else
					pm = MoreNexts[i];

				if(pm == null)
					continue;

				pm.CleanProcess();
			}
		}

		#endregion

		#region Override Methods ***

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();
			LoadOperations();
			if(IsProducingAtLoading)
				Process();
		}

		/// <summary>
		/// Called by the preceding component of a chain before its Process. Both values are
		/// fallbacks: Process replaces the object when SourceObject is set or SourceName finds a
		/// child, and replaces the mesh when the resolved object has a MeshFilter with a mesh.
		/// </summary>
		public void SetSource(GameObject sourceObject, Mesh sourceMesh)
		{
			mSourceObject = sourceObject;
			mSourceMesh = sourceMesh;
		}

		public void Process()
		{
			// With a name and SourceObject set, only direct children of SourceObject are searched,
			// and a miss leaves the source null. Without SourceObject the search runs under
			// ResultObject, then under this object's parent, and keeps the earlier source if both
			// searches miss.
			if(!string.IsNullOrEmpty(SourceName))
			{
				// The previous source is kept aside because mSourceObject is cleared, so that a
				// failed search can be detected before falling back to it.
				GameObject src = mSourceObject;
				mSourceObject = null;

				if(SourceObject != null)
					mSourceObject = FindChildUnderParent(SourceObject, SourceName);
				else
				{
					if(ResultObject != null)
						mSourceObject = FindChildUnderParent(ResultObject, SourceName);

					if(mSourceObject == null && transform.parent != null)
						mSourceObject = FindChildUnderParent(transform.parent.gameObject, SourceName);

					if(mSourceObject == null)
						mSourceObject = src;
				}
			}
			else
			{
				// Without a name, an explicit SourceObject wins first, then a source passed in by
				// SetSource, then this GameObject itself.
				if(SourceObject != null)
					mSourceObject = SourceObject;
				
				if(mSourceObject == null)
					mSourceObject = gameObject;
			}

			if(mSourceObject != null)
			{
				// Only a MeshFilter's sharedMesh can replace mSourceMesh; an object without one
				// keeps the mesh passed by SetSource or left by an earlier run.
				MeshFilter mf = mSourceObject.GetComponent<MeshFilter>();
				if(mf != null)
				{
					Mesh msM;
					if((msM = mf.sharedMesh) != null)
						mSourceMesh = msM;
				}
			}

            // The operand is resolved like the source, except that with no name and no
            // OpSourceObject the earlier operand stays, and there is no fallback to this
            // GameObject.
            if (!string.IsNullOrEmpty(OpSourceName))
            {
                GameObject src = mOpSourceObject;
                mOpSourceObject = null;

				if(OpSourceObject != null)
					mOpSourceObject = FindChildUnderParent(OpSourceObject, OpSourceName);
				else
				{
					if(ResultObject != null)
						mOpSourceObject = FindChildUnderParent(ResultObject, OpSourceName);

					if(mOpSourceObject == null && transform.parent != null)
						mOpSourceObject = FindChildUnderParent(transform.parent.gameObject, OpSourceName);

					if(mOpSourceObject == null)
						mOpSourceObject = src;
				}
            }
			else if(OpSourceObject != null)
				mOpSourceObject = OpSourceObject;
            
            if (mOpSourceObject != null)
            {
                MeshFilter mf = mOpSourceObject.GetComponent<MeshFilter>();
                if (mf != null)
                {
                	Mesh msM;
                    if ((msM = mf.sharedMesh) != null)
                        mOpSourceMesh = msM;
                }
            }

			// A generated shape takes priority; Shape None gives null and the source mesh is used
			// instead.
			Mesh shape = CreateMesh();
			if(shape == null && mSourceMesh != null)
				shape = mSourceMesh;
			if(shape != null)
			{
				// Box and Sphere are left out because CreateBox and CreateSphere already bend
				// their vertices; bending again here would apply the angle twice.
				if (Operation == Operations.Bending && Shape != Shapes.Box && Shape != Shapes.Sphere)
                {
                    // The source mesh still belongs to its owner, so it is copied before its
                    // vertices are changed.
                    if(shape == mSourceMesh)
                        shape = Mesh.Instantiate(shape);

                    Vector3[] vertices = shape.vertices;
                    Vector3[] normals = shape.normals;
                    ApplyBending(vertices, normals);
                    shape.vertices = vertices;
                    shape.normals = normals;
                    // Bounds must follow the moved vertices, or culling keeps using the unbent
                    // box.
                    shape.RecalculateBounds();
				}

				// Rewrites the UVs of the shape, or of a copy of the source mesh, with the planar
				// mapping. Shape mapping has no projection to apply, so it is skipped.
				if(Operation == Operations.UVOnly && UVMapping != UVMappings.Shape)
				{
					if(shape == mSourceMesh)
						shape = Mesh.Instantiate(shape);
				
					Vector3[] vertices = shape.vertices;
					Vector2[] uvs = shape.uv;
					ApplyUV(vertices, uvs);
					shape.vertices = vertices;
					shape.uv = uvs;
				}
				
				// The shape becomes the result unless the solid step below replaces it.
				mResultMesh = shape;

                Mesh opSource = mOpSourceMesh;
				if(Operation == Operations.OpAdd || Operation == Operations.OpIntersection || Operation == Operations.OpSubtract || Operation == Operations.OpUnion)
				{
					// Both inputs are required for a solid step; a missing one throws and names
					// the component and the object that was searched.
					if(shape == null)
						throw new UnityException("No source for this process:" + this + ", source object:" + mSourceObject);
					if(opSource == null)
						throw new UnityException("No operand source for this process:" + this + ", op object:" + mOpSourceObject);
					
					// Both solids store material index 0 in the third UV component.
					Solid source = ConvertMeshToSolid(shape, 0);
					Solid operand = ConvertMeshToSolid(opSource, 0);

					// The operand is brought into the source's local space. Its vertices pass
					// through the offset/rotation/scale matrix, then its own local-to-world
					// matrix, then the source's world-to-local matrix, giving worldToLocal(source)
					// * localToWorld(operand) * TSR. The identity checks only skip needless
					// products. Example: with both objects on the same transform and default
					// OpSource fields, the operand is used as it is.
					Matrix4x4 localTransform;
					if(mSourceObject != null)
						localTransform = mSourceObject.transform.worldToLocalMatrix;
					else
						localTransform = Matrix4x4.identity;

					Matrix4x4 opTransform;
                    if (mOpSourceObject != null)
                        opTransform = mOpSourceObject.transform.localToWorldMatrix;
                    else
                        opTransform = Matrix4x4.identity;

                    Matrix4x4 opTSR = Toolkit.TSR(OpSourceOffset, OpSourceRotation, OpSourceScale);
                    if(!opTSR.isIdentity)
                        opTransform = opTransform * opTSR;
                    if (!localTransform.isIdentity)
						opTransform = localTransform * opTransform;
					if(!opTransform.isIdentity)
						operand.ApplyMatrix(opTransform);
					
					Solid solid = null;
					// OpAdd merges the two solids with ComposeSolidByMerge and no splitting. The
					// other three build a BooleanModeller from source and operand and take its
					// union, intersection or difference.
					if(Operation == Operations.OpAdd)
						solid = BooleanModeller.ComposeSolidByMerge(source, operand);
					else
					{
						BooleanModeller modeller = new BooleanModeller(source, operand);
						
						switch(Operation)
						{
						case Operations.OpUnion:
							solid = modeller.getUnion();
							break;
						case Operations.OpIntersection:
							solid = modeller.getIntersection();
							break;
						case Operations.OpSubtract:
							solid = modeller.getDifference();
							break;
						}
					}

					// A null solid leaves mResultMesh as the unmodified shape.
					if(solid != null)
						mResultMesh = ConvertSolidToMesh(solid, null);
				}

				// A result that is still the source mesh is copied, so later saving and chained
				// steps never change the source object's mesh.
				if(mResultMesh == mSourceMesh)
					mResultMesh = Mesh.Instantiate(mResultMesh);
			}

			// Resolved only on the first run, or after CleanProcess; later runs reuse the same
			// object even if ResultName or ResultObject has changed.
			if(mResultObject == null)
			{
				// With ResultName, only direct children of ResultObject are searched, or of this
				// object's parent when ResultObject is null; a miss leaves null so that a new
				// object is created below. Without a name, the result is ResultObject or this
				// GameObject.
				if(!string.IsNullOrEmpty(ResultName))
				{
					if(ResultObject != null)
						mResultObject = FindChildUnderParent(ResultObject, ResultName);
					else if(transform.parent != null)
						mResultObject = FindChildUnderParent(transform.parent.gameObject, ResultName);
				}
				else if(ResultObject != null)
					mResultObject = ResultObject;
				else
					mResultObject = gameObject;
			}

			// A named result that was not found is created as a new GameObject and parented under
			// ResultObject or this object's parent; with no parent, the transform passed is null.
			if(!string.IsNullOrEmpty(ResultName))
			{
				if(mResultObject == null)
				{
					mResultObject = new GameObject();
					if(!string.IsNullOrEmpty(ResultName))
						mResultObject.name = ResultName;
					else
						mResultObject.name = mResultMesh.name;
					Transform parent;
					if(ResultObject != null)
						parent = ResultObject.transform;
					else
						parent = transform.parent;
					Toolkit.SetParentAndReset(mResultObject, parent);
				}
				
				// The flag applies to any object matched by name, including an existing child
				// found by the search, so CleanProcess will destroy that object too.
				if(IsResultTemporary)
					mIsResultObjectTemporary = true;
			}

			// When nothing was produced, the result object's current mesh is adopted, so saving,
			// colliders and chained steps still get a mesh.
			if(mResultMesh == null && mResultObject != null)
			{
				MeshFilter mf = mResultObject.GetComponent<MeshFilter>();
				if(mf != null)
					mResultMesh = mf.sharedMesh;
			}
			// Example: SaveMeshPath 'Assets/Meshes/' with ResultName 'Arch' becomes
			// 'Assets/Meshes/Arch.asset'. Without a name, a random number from 0 to 999999 is
			// appended, as in 'Assets/Meshes/Mesh4821.asset', and a path without the extension
			// gets '.asset' added.
			if(mResultMesh != null && !string.IsNullOrEmpty(SaveMeshPath))
			{
				string meshPath = SaveMeshPath;
				if(meshPath.EndsWith("/") || meshPath.EndsWith("\\"))
				{
					if(!string.IsNullOrEmpty(ResultName))
						meshPath += ResultName;
					else
						meshPath += "Mesh" + UnityEngine.Random.Range(0, 1000000);
				}
				
				if(!meshPath.EndsWith(".asset"))
					meshPath += ".asset";
				
				// The mesh returned by CreateOrReplaceAsset replaces the in-memory one, so the
				// filter and collider below reference the saved asset; a null return throws.
				var targetMesh = Toolkit.CreateOrReplaceAsset(mResultMesh, meshPath);
				if(targetMesh == null)
					throw new UnityException("Mesh was not saved! The path was:" + meshPath);
				mResultMesh = targetMesh;
			}

			if(mResultObject != null)
			{
                // In Shape and Transforming modes the result is placed with the OpSource offset,
                // rotation and scale in its parent's space. Otherwise it copies the source's world
                // position, world rotation and local scale.
                if (Operation == Operations.Shape || Operation == Operations.Transforming)
				{
					mResultObject.transform.localPosition = OpSourceOffset;
					mResultObject.transform.localRotation = Quaternion.Euler(OpSourceRotation);
					mResultObject.transform.localScale = OpSourceScale;
				}
				else if(mSourceObject != null)
				{
					mResultObject.transform.position = mSourceObject.transform.position;
					mResultObject.transform.rotation = mSourceObject.transform.rotation;
					mResultObject.transform.localScale = mSourceObject.transform.localScale;
				}

				if(mResultMesh != null)
				{
					MeshFilter mf = mResultObject.GetComponent<MeshFilter>();
					if(mf == null)
						mf = mResultObject.AddComponent<MeshFilter>();
					mf.sharedMesh = mResultMesh;

					MeshRenderer mr = mResultObject.GetComponent<MeshRenderer>();
					if(mr == null)
						mr = mResultObject.AddComponent<MeshRenderer>();
					// The material falls back from DefaultMaterial to the source object's renderer
					// material; when neither exists, the renderer keeps the material it had.
					Material mt = DefaultMaterial;
					if(mt == null && mSourceObject != null)
					{
						MeshRenderer tMr = mSourceObject.GetComponent<MeshRenderer>();
						if(tMr != null)
							mt = tMr.sharedMaterial;
					}
					if(mt != null)
						mr.sharedMaterial = mt;

					if(mr != null)
						mr.enabled = IsResultRendererEndabled;
				}

				//For safeness, always destory old collider
				Collider collider = mResultObject.GetComponent<Collider>();
				// Only the first Collider is looked at. One of the requested type is reused, and
				// otherwise a new one is added and the old one is destroyed at the end. With
				// ColliderShape None, newCol becomes null, so any existing collider is removed.
				Collider newCol = collider;
				if(ColliderShape != ColliderShapes.None)
				{
					if(ColliderShape == ColliderShapes.Sphere)
					{
						if(!(newCol is SphereCollider))
							newCol = mResultObject.AddComponent<SphereCollider>();
						SphereCollider sc = (SphereCollider)newCol;
						// The radius comes from Scale.x alone, whatever the mesh's real size; for
						// example, Scale (2, 4, 2) gives radius 1.
						sc.radius = this.Scale.x / 2;
					}
					else if(ColliderShape == ColliderShapes.Box)
					{
						if(!(newCol is BoxCollider))
							newCol = mResultObject.AddComponent<BoxCollider>();
						BoxCollider bc = (BoxCollider)newCol;
						// The box size copies Scale, and the collider's center is left as it was.
						bc.size = Scale;
					}
					else
					{
						if(!(newCol is MeshCollider))
							newCol = mResultObject.AddComponent<MeshCollider>();
						MeshCollider mc = (MeshCollider)newCol;
						mc.sharedMesh = mResultMesh;
						// ConvexMesh and Mesh share this branch and differ only in the convex
						// flag.
						mc.convex = ColliderShape == ColliderShapes.ConvexMesh;
					}
				}
				else
					newCol = null;
				
				if(newCol != null)
				{
					// The physic material falls back from ColliderMaterial to the source object's
					// collider, then to the collider that was on the result before.
					PhysicMaterial colMat = ColliderMaterial;
					if(colMat == null && mSourceObject != null)
					{
						Collider srcCol = mSourceObject.GetComponent<Collider>();
						if(srcCol != null)
							colMat = srcCol.sharedMaterial;
					}
					if(colMat == null && collider != null)
						colMat = collider.sharedMaterial;
					if(colMat != null)
						newCol.sharedMaterial = colMat;
				}
				
				if(newCol != collider)
					GameObject.Destroy(collider);
			}

			// Each chained step gets this result object and the current mResultMesh. That field is
			// then replaced by the step's result, null included. A later MoreNexts entry therefore
			// gets the previous step's mesh as its fallback mesh, while its source object stays
			// this component's result object.
			for(int i = -1; i < MoreNexts.Length; ++i)
			{
				ProceduralMesh pm;
				if(i == -1)
					pm = Next;
				else
					pm = MoreNexts[i];

				if(pm == null)
					continue;

				pm.SetSource(mResultObject, mResultMesh);
				pm.Process();

				mResultMesh = pm.ResultMesh;
			}
		}

        /// <summary>
        /// Searches direct children only, from the last child to the first, so with duplicate names
        /// the last match is returned; returns null when no child matches.
        /// </summary>
        private GameObject FindChildUnderParent(GameObject parentObject, string name)
        {
            for (int i = parentObject.transform.childCount - 1; i >= 0; --i)
            {
                var t = parentObject.transform.GetChild(i);
                var go = t.gameObject;
                if (go.name == name)
                    return go;
            }
            return null;
        }

		/// <summary>
		/// Dispatches on Shape; each creator returns a new Mesh named after this GameObject with
		/// '-mesh' appended.
		/// </summary>
		public Mesh CreateMesh()
		{
			if(Shape == Shapes.Box)
				return CreateBox();
            if (Shape == Shapes.Sphere)
                return CreateSphere();
            if (Shape == Shapes.Torus)
                return CreateTorus();
            if (Shape == Shapes.Cylinder)
                return CreateCylinder();
            return null;
		}

        /// <summary>
        /// 注意：我们发现Color32[] colors = mesh.colors32; 病不能正常的读写。
        /// 于是我们改为使用Color颜色数据。
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        private Solid ConvertMeshToSolid(Mesh mesh, int materialIndex)
        {
            // Copies each Unity mesh channel into Net3dBool types one element at a time. Array
            // lengths are kept, so an empty color or normal channel is passed on as an empty
            // array.
            var verticesSource = mesh.vertices;
            Point3d[] verticesTarget = new Point3d[verticesSource.Length];
            for (int i = 0; i < verticesTarget.Length; ++i)
                verticesTarget[i] = new Point3d(verticesSource[i].x, verticesSource[i].y, verticesSource[i].z);

            var colorsSource = mesh.colors;
            Color3f[] colorsTarget = new Color3f[colorsSource.Length];
            for (int i = 0; i < colorsTarget.Length; ++i)
                colorsTarget[i] = new Color3f(colorsSource[i].r, colorsSource[i].g, colorsSource[i].b);
            
            var normalsSource = mesh.normals;
            Vector3d[] normalsTarget = new Vector3d[normalsSource.Length];
            for (int i = 0; i < normalsTarget.Length; ++i)
                normalsTarget[i] = new Vector3d(normalsSource[i].x, normalsSource[i].y, normalsSource[i].z);

			// Each UV becomes a point whose z is materialIndex; ConvertSolidToMesh reads back only
			// x and y.
			var uvmSources = mesh.uv;
			Point3d[] uvmTargets = new Point3d[uvmSources.Length];
			for (int i = 0; i < uvmTargets.Length; ++i)
				uvmTargets[i] = new Point3d(uvmSources[i].x, uvmSources[i].y, materialIndex);
            
            // Triangle indices are copied unchanged, so they still refer to the vertex order of
            // the arrays above.
            var indicesSource = mesh.triangles;
            int[] indicesTarget = new int[indicesSource.Length];
            for (int i = 0; i < indicesTarget.Length; ++i)
                indicesTarget[i] = indicesSource[i];
            
            return new Solid(verticesTarget, indicesTarget, colorsTarget, normalsTarget, uvmTargets);
        }

        /// <summary>
        /// Fills the given mesh, or a new one when it is null, from the solid's arrays, narrowing
        /// doubles to floats.
        /// </summary>
        private Mesh ConvertSolidToMesh(Solid solid, Mesh mesh)
		{
			if(mesh == null)
				mesh = new Mesh();
		
			var verticesSource = solid.getVertices();
			Vector3[] verticesTarget = new Vector3[verticesSource.Length];
			for(int i = 0; i < verticesTarget.Length; ++i)
			{
				var verticeSource = verticesSource[i];
				verticesTarget[i] = new Vector3((float)verticeSource.x, (float)verticeSource.y, (float)verticeSource.z);
			}
			// Vertices go in before triangles because Unity checks triangle indices against the
			// current vertex count.
			mesh.vertices = verticesTarget;

			mesh.triangles = solid.getIndices();

			var colorsSource = solid.getColors();
			Color[] colorsTarget = new Color[colorsSource.Length];
			for(int i = 0; i < colorsTarget.Length; ++i)
			{
				var colorSource = colorsSource[i];
				colorsTarget[i] = new Color((float)colorSource.r, (float)colorSource.g, (float)colorSource.b);
			}
			mesh.colors = colorsTarget;

			var normalsSource = solid.getNormals();
			// When the solid has no normals, Unity computes them from the triangles instead.
			if(normalsSource.Length > 0)
			{
				Vector3[] normalsTarget = new Vector3[normalsSource.Length];
				for(int i = 0; i < normalsTarget.Length; ++i)
				{
					var normalSource = normalsSource[i];
					normalsTarget[i] = new Vector3((float)normalSource.x, (float)normalSource.y, (float)normalSource.z);
				}
				mesh.normals = normalsTarget;
			}
			else
				mesh.RecalculateNormals();

			var uvmSources = solid.getUVMs();
			Vector2[] uvTargets = new Vector2[uvmSources.Length];
			for(int i = 0; i < uvTargets.Length; ++i)
			{
				var uvmSource = uvmSources[i];
				uvTargets[i] = new Vector2((float)uvmSource.x, (float)uvmSource.y);
			}
			mesh.uv = uvTargets;
			return mesh;
		}

        public void ClearMesh()
        {
        }

		/// <summary>
		/// Projects vertices v0 through v0 + vn - 1 onto a plane and writes their UVs in place. The
		/// range is clamped to the end of the array, and a start out of range or a non-planar
		/// mapping writes nothing. uvs must be at least as long as the range's end.
		/// </summary>
		private void ApplyUV(Vector3[] vertices, Vector2[] uvs, int v0, int vn, UVMappings mapping, float uvAngle, bool uvIsLocal, Vector2 uv0, Vector2 uvT)
		{
			if(mapping != UVMappings.PlanarXY && mapping != UVMappings.PlanarXZ && mapping != UVMappings.PlanarZY)
				return;

			if(v0 < 0 || v0 >= vertices.Length)
				return;
			
			int ve = v0 + vn - 1;
			if(ve > vertices.Length - 1)
				ve = vertices.Length - 1;

			// The range's bounds are needed for local normalization; the first vertex seeds both
			// min and max, so their starting values are always overwritten.
			Vector3 size;
			Vector3 max = Vector3.zero;
			Vector3 min = Vector3.one;
			for(int i = v0; i <= ve; ++i)
			{
				var v = vertices[i];
				if(i == v0)
					max = min = v;
				else
				{
					if(v.x < min.x)	min.x = v.x;
					if(v.y < min.y)	min.y = v.y;
					if(v.z < min.z)	min.z = v.z;
					if(v.x > max.x)	max.x = v.x;
					if(v.y > max.y)	max.y = v.y;
					if(v.z > max.z)	max.z = v.z;
				}
			}
			size = max - min;

			for(int i = v0; i <= ve; ++i)
			{
				Vector3 v = vertices[i];
				
				// World mode uses this component's transform, not the result object's.
				if(uvIsLocal)
				{
					// Example: with x spanning -0.5 to 0.5, a vertex at 0.25 maps to 0.75. An axis
					// with zero extent maps to 0 instead of dividing by zero.
					v -= min;
					
					if(size.x > 0)
                        v.x /= size.x;
					else
						v.x = 0;
					if (size.y > 0)
						v.y /= size.y;
					else 
						v.y = 0;
					if (size.z > 0)
						v.z /= size.z;
					else
						v.z = 0;
				}
				else
					v = transform.TransformPoint(v);
								
                Vector2 v2;

				if(mapping == UVMappings.PlanarXY)
					v2 = new Vector2(v.x, v.y);
				else if(mapping == UVMappings.PlanarXZ)
					v2 = new Vector2(v.x, v.z);
				else
					v2 = new Vector2(v.z, v.y);
				
                uvs[i] = ApplyUV(v2.x, v2.y, uvAngle, uv0, uvT);
			}
		}

		private void ApplyUV(Vector3[] vertices, Vector2[] uvs)
		{
			ApplyUV(vertices, uvs, 0, vertices.Length, UVMapping, UVAngle, UVIsLocal, UVOffset, UVTiling);
		}
		
		private Vector2 ApplyUV(float u, float v)
		{
			return ApplyUV(u, v, UVAngle, UVOffset, UVTiling);
		}

        /// <summary>
        /// Tiling scales first, the offset shifts, and only then the rotation turns the point
        /// around the UV origin, so the offset turns with it. Example: u = 1 and v = 0 with tiling
        /// 1, offset 0 and angle 90 give (0, 1).
        /// </summary>
        private Vector2 ApplyUV(float u, float v, float angle, Vector2 offset, Vector2 tiling)
        {
			var v2 = new Vector2(offset.x + tiling.x * u, offset.y + tiling.y * v);
            return (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * v2);
		}

        private void ApplyBending(Vector3[] vertices, Vector3[] normals)
		{
            ApplyBending(vertices, normals, BendingAngle);
		}

        /// <summary>
        /// Bends vertices and normals in place, once per axis. Each axis gets a bend radius R =
        /// (extent / 2) / sin(angle / 2), where the extent comes from Scale. normals must be at
        /// least as long as vertices.
        /// </summary>
        private void ApplyBending(Vector3[] vertices, Vector3[] normals, Vector2 angles)
        {
            float deg2Rad = Mathf.Deg2Rad;

            // x
            float xAngle = angles.x;
            float xR = 0;
            if (xAngle > 0)
            {
                // r cannot be too large
                xR = xAngle / 2;
                // The half angle is capped at 89.9 degrees, which keeps the sine below 1 and R
                // finite.
                if (xR > 89.9f) xR = 89.9f;
                xR = Mathf.Sin(xR * deg2Rad);
                // A near-zero sine from a tiny angle means no bend on this axis.
                if (xR <= 1e-05f)
                    xR = 0;
                else
                {
                    // R is kept at least Scale.z. Example: angles.x 90 with Scale (1, 1, 1) gives
                    // half angle 45, sin 0.707 and R = 0.5 / 0.707 = 0.707, which is then raised
                    // to 1.
                    xR = Scale.y / 2 / xR;
                    if (xR < Scale.z)
                        xR = Scale.z;
                }
            }
            

            // y
            float yAngle = angles.y;
            float yR = 0;
            if (yAngle > 0)
            {
                // r cannot be too large
                yR = yAngle / 2;
                if (yR > 89.9f) yR = 89.9f;
                yR = Mathf.Sin(yR * deg2Rad);
                if (yR <= 1e-05f)
                    yR = 0;
                else
                {
                    yR = Scale.x / 2 / yR;
                    if (yR < Scale.z)
                        yR = Scale.z;
                }
            }

            // With both angles zero or negative there is nothing to bend, and the arrays are left
            // untouched.
            if (xR <= 0 && yR <= 0)
                return;

            // The bend center sits R behind the origin on -Z. A vertex at y = 0, z = 0 stays in
            // place because its distance to the center is R and its angle is 0.
            float xZOffset = -xR, yZOffset = -yR;
            
            for(int i = 0; i < vertices.Length; ++i)
            {
                Vector3 v = vertices[i];
                Vector3 n = normals[i];
                
                if (xR > 0)
                {
                    float zOffset = v.z - xZOffset;
                    // The angle grows with position along the bent extent: with xAngle 90 and
                    // Scale.y 1, y from -0.5 to 0.5 sweeps -45 to 45 degrees. The vertex is placed
                    // at distance z + R from the center along that angle, and the normal is turned
                    // by the same angle.
                    float angle = v.y / Scale.y * xAngle;
                    v.y = zOffset * Mathf.Sin(angle * deg2Rad);
                    v.z = zOffset * Mathf.Cos(angle * deg2Rad) + xZOffset;
                    n = Quaternion.AngleAxis(angle, Vector3.right) * n;
                }
                // The Y-axis bend works on the vertex after the X bend, so setting both angles
                // combines the two bends.
                if (yR > 0)
                {
                    float zOffset = v.z - yZOffset;
                    float angle = v.x / Scale.x * yAngle;
                    v.x = zOffset * Mathf.Sin(angle * deg2Rad);
                    v.z = zOffset * Mathf.Cos(angle * deg2Rad) + yZOffset;
                    n = Quaternion.AngleAxis(angle, Vector3.up) * n;
                }

                vertices[i] = v;
                normals[i] = n;
            }
        }

        #endregion
        
        #region Creators **
        
        /// <summary>
        /// Builds a box of size Scale centered on the origin from six separately meshed faces with
        /// optional rounded edges. Faces share no vertices, so each face keeps its own normals and
        /// UVs.
        /// </summary>
        private Mesh CreateBox()
		{
			Mesh mesh = new Mesh();
			mesh.name = gameObject.name + "-mesh";

            // halfPI holds PI, and roundPI and startPI both come to PI / 4. A rounding band's
            // angle therefore starts at PI / 4 on its outer row and rises toward PI / 2, which the
            // flat rows use through sin 1 and cos 0.
            float halfPI = Mathf.PI;
            float roundPI = halfPI / 4;
            float startPI = halfPI / 2 - roundPI;



            List<Vector2> uvs = new List<Vector2>();
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            List<Vector3> normals = new List<Vector3>();

            // corner is the rounding radius, kept above 0.0001 and below half of each edge so that
            // 2 * corner stays shorter than every edge. Example: RoundingScale 0.1 with Scale.y
            // 0.1 gives 0.1 / 2.01 = 0.0498.
            float corner = RoundingScale;
            if (corner > Scale.x / 2.01f)
                corner = Scale.x / 2.01f;
            if (corner > Scale.y / 2.01f)
                corner = Scale.y / 2.01f;
            if (corner > Scale.z / 2.01f)
                corner = Scale.z / 2.01f;
            if (corner < 0.0001f)
                corner = 0.0001f;

            // Hold each face's first vertex index and vertex count, so that UVs can be applied
            // face by face once all faces are built.
            int[] faceVertsIndices = new int[6];
            int[] faceVertsCounts = new int[6];

            for (int face = 0; face < 6; ++face)
			{
				// start is the face's top-left corner on the unit cube, longitude and lat are the
				// unit directions of its columns and rows, and depth is its outward normal. rX and
				// rY are cell counts, and scaleU and scaleV are the face's edge lengths.
				Vector3 start, longitude, lat, depth;
				int rX, rY;
				float scaleU, scaleV;
				switch(face)
				{
                // Faces 0 and 1 are the -Z and +Z sides, 2 and 3 the +X and -X sides, 4 the top
                // (+Y) and 5 the bottom (-Y).
                case 0:
                    start = new Vector3(-0.5f, 0.5f, -0.5f);
                    longitude = new Vector3(1, 0, 0);
                    lat = new Vector3(0, -1, 0);
                    depth = new Vector3(0, 0, -1);
                    rX = LongitudeParts; rY = LatitudeParts;
                    scaleU = Scale.x; scaleV = Scale.y;
					break;
				case 1:
                    start = new Vector3(0.5f, 0.5f, 0.5f);
                    longitude = new Vector3(-1, 0, 0);
                    lat = new Vector3(0, -1, 0);
                    depth = new Vector3(0, 0, 1);
                    rX = LongitudeParts;
                    rY = LatitudeParts;
                    scaleU = Scale.x;
                    scaleV = Scale.y;
					break;
				case 2:
                    start = new Vector3(0.5f, 0.5f, -0.5f);
                    longitude = new Vector3(0, 0, 1);
                    lat = new Vector3(0, -1, 0);
                    depth = new Vector3(1, 0, 0);
                    rX = DepthParts;
                    rY = LatitudeParts;
                    scaleU = Scale.z;
                    scaleV = Scale.y;
                    break;
				case 3:
                    start = new Vector3(-0.5f, 0.5f, 0.5f);
                    longitude = new Vector3(0, 0, -1);
                    lat = new Vector3(0, -1, 0);
                    depth = new Vector3(-1, 0, 0);
                    rX = DepthParts;
                    rY = LatitudeParts;
                    scaleU = Scale.z;
                    scaleV = Scale.y;
                    break;
				case 4:
                    start = new Vector3(-0.5f, 0.5f, 0.5f);
                    longitude = new Vector3(1, 0, 0);
                    lat = new Vector3(0, 0, -1);
                    depth = new Vector3(0, 1, 0);
                    rX = LongitudeParts;
                    rY = DepthParts;
                    scaleU = Scale.x;
                    scaleV = Scale.z;
                    break;
                case 5:
					default:
                    start = new Vector3(-0.5f, -0.5f, -0.5f);
                    longitude = new Vector3(1, 0, 0);
                    lat = new Vector3(0, 0, 1);
                    depth = new Vector3(0, -1, 0);
                    rX = LongitudeParts;
                    rY = DepthParts;
                    scaleU = Scale.x;
                    scaleV = Scale.z;
					break;
				}

                int rParts = RoundingParts;
                // With rounding, each side needs rParts rows for its rounded band and at least two
                // cells between the bands. Example: RoundingParts 3 with LatitudeParts 4 gives rY
                // = 8.
                if (rParts > 0 && rX < rParts * 2 + 2)
                    rX = rParts * 2 + 2;
                if (rParts > 0 && rY < rParts * 2 + 2)
                    rY = rParts * 2 + 2;

                // Scaling start turns the unit-cube corner into real coordinates; the base offsets
                // below are already in scaled units.
                start = Vector3.Scale(start, Scale);

                // Each face adds (rX + 1) * (rY + 1) vertices row by row, so a new row starts
                // every rX + 1 vertices, which the triangle indices below rely on.
                faceVertsIndices[face] = verts.Count;
                for (int ptIndex = 0; ptIndex <= rY; ptIndex++)
				{
                    // baseD = -corner puts the rounding center one corner radius inside the face;
                    // flat points get a depth offset of +corner, which brings them back onto the
                    // face plane.
                    float baseD = -corner;
                    float latCos, latSin, baseH;
                    // Rows before rParts lie in the upper rounded band centered at baseH = corner,
                    // and rows after rY - rParts lie in the lower band centered at scaleV -
                    // corner. Rows in between are spread evenly between those two centers. Example
                    // without rounding (rParts 0): baseH = ptIndex * scaleV / rY, with latSin 1
                    // and latCos 0.
                    if (ptIndex < rParts)
                    {
                        float angle = (roundPI) * ((float)ptIndex / rParts) + startPI;
                        latCos = -Mathf.Cos(angle);
                        latSin = Mathf.Sin(angle);
                        baseH = corner;
                    }
                    else if (ptIndex > rY - rParts)
                    {
                        float angle = (roundPI) * ((float)(rY - ptIndex) / rParts) + startPI;
                        latCos = Mathf.Cos(angle);
                        latSin = Mathf.Sin(angle);
                        baseH = scaleV - corner;
                    }
                    else
                    {
                        baseH = rParts > 0 ? (ptIndex - rParts) * (scaleV - 2 * corner) / (rY - 2 * rParts) + corner : ptIndex * scaleV / rY;
                        latSin = 1;
                        latCos = 0;
                    }

                    for (int ptLongiIndex = 0; ptLongiIndex <= rX; ptLongiIndex++)
					{
                        float longCos, longSin, baseU;
                        // Columns follow the same three-band rule across the face's width.
                        if (ptLongiIndex < rParts)
                        {
                            float angle = (roundPI) * ((float)ptLongiIndex / rParts) + startPI;
                            longCos = -Mathf.Cos(angle);
                            longSin = Mathf.Sin(angle);
                            baseU = corner;
                        }
                        else if (ptLongiIndex > rX - rParts)
                        {
                            float angle = (roundPI) * ((float)(rX - ptLongiIndex) / rParts) + startPI;
                            longCos = Mathf.Cos(angle);
                            longSin = Mathf.Sin(angle);
                            baseU = scaleU - corner;
                        }
                        else
                        {
                            baseU = rParts > 0 ? (ptLongiIndex - rParts) * (scaleU - 2 * corner) / (rX - 2 * rParts) + corner : ptLongiIndex * scaleU / rX;
                            longSin = 1;
                            longCos = 0;
                        }

                        // Row and column angles combine into a direction from the rounding center.
                        // On flat points it is pure depth (offsetU 0, offsetH 0, offsetD 1), on
                        // edge bands it tilts toward that edge, and in corner cells both tilts
                        // combine.
                        float offsetU = longCos * latSin;
                        float offsetH = latCos * longSin;
                        float offsetD = latSin * longSin;
                        float muli;
						// Normal scales the direction to unit length, so points lie on a sphere of
						// radius corner. Cut45 divides by the sum of absolute components, never by
						// less than 1, so points lie on the plane |u| + |h| + |d| = 1, a flat
						// bevel.
						switch(RoundingType)
						{
						case RoundingTypes.Normal:
                            // Ellipse method: Sqrt(x^2 + y^2 + z^2) = 1
                            muli = Mathf.Sqrt(offsetU * offsetU + offsetH * offsetH + offsetD * offsetD);
							break;
						case RoundingTypes.Cut45:
                            // Cut 45 method: x + y + z = 1
                            muli = Mathf.Abs(offsetU) + Mathf.Abs(offsetH) + Mathf.Abs(offsetD);
                            if (muli < 1)
                                muli = 1;
							break;
						default:
							muli = 1;
							break;
						}
                        if (muli != 1)
                        {
                            offsetU /= muli;
                            offsetH /= muli;
                            offsetD /= muli;
                        }
                        // 放缩后的方向矢量乘上指定的扩展长度、宽度、高度
                        offsetU = baseU + offsetU * corner;
                        offsetH = baseH + offsetH * corner;
                        offsetD = baseD + offsetD * corner;
						// r is the surface point and center the rounding center it was pushed out
						// from, so r - center serves as the normal.
						Vector3 r = start + longitude * offsetU + lat * offsetH + depth * offsetD;
                        Vector3 center = start + longitude * baseU + lat * baseH + depth * baseD;
						int k = verts.Count;
						verts.Add(r);
                        Vector3 normal = r - center;

                        // Cut45 snaps each normal component to its sign, so a bevel normal such as
                        // (1, 0, 1) points diagonally before normalizing, while flat points keep
                        // the face normal.
                        switch(RoundingType)
                        {
                        case RoundingTypes.Cut45:
                            normal = r - center;
                            if(normal.x < 0)
                                normal.x = -1;
                            else if(normal.x > 0)
                                normal.x = 1;
                            if (normal.y < 0)
                                normal.y = -1;
                            else if (normal.y > 0)
                                normal.y = 1;
                            if (normal.z < 0)
                                normal.z = -1;
                            else if (normal.z > 0)
                                normal.z = 1;
                            break;
                        }

                        normals.Add(normal.normalized);

                        // UVs are placeholders here and are filled per face once all vertices
                        // exist.
                        uvs.Add(Vector2.zero);

                        // The last column and last row only close cells, so a quad starts only at
                        // vertices that have a neighbour to the right and below. k + 1 is the next
                        // column and k + rX + 1 the next row, and the split diagonal alternates on
                        // (column + row) parity in a checkerboard.
                        if (ptLongiIndex < rX && ptIndex < rY)
						{
							if((ptLongiIndex + ptIndex) % 2 == 1)
							{
								tris.Add(k);
								tris.Add(k + 1);
								tris.Add(k + (rX + 1));
								tris.Add(k + 1);
								tris.Add(k + (rX + 1) + 1);
								tris.Add(k + (rX + 1));

							}
							else
							{
								tris.Add(k);
								tris.Add(k + 1);
								tris.Add(k + (rX + 1) + 1);
								tris.Add(k);
								tris.Add(k + (rX + 1) + 1);
								tris.Add(k + (rX + 1));
							}
                        }
                    }
                }

                faceVertsCounts[face] = verts.Count - faceVertsIndices[face];
			}

            Vector3[] vertixes = verts.ToArray();
            Vector3[] normal2s = normals.ToArray();
            Vector2[] uvs2 = uvs.ToArray();
            int[] triangles = tris.ToArray();

            // UVs are applied per face range. With Shape mapping, each face gets the planar
            // projection of its own plane, and offset and tiling are adjusted per face; any other
            // mapping uses the same projection on every face.
            for (int f = 0; f < 6; ++f)
            {
                int v0 = faceVertsIndices[f], vn = faceVertsCounts[f];
                var mode = UVMapping;
                var uvO = UVOffset;
                var uvT = UVTiling;
                if(UVMapping == UVMappings.Shape)
                {
                    switch(f)
                    {
                    case 0:
                        mode = UVMappings.PlanarXY;
                        break;
                    case 1:
                        // Face 1 mirrors u with negative tiling and shifts it by tiling plus
                        // Scale.z / Scale.x. Example: Scale (2, 1, 1) with tiling 1 gives offset
                        // 1.5 and tiling -1.
                        uvO.x += uvT.x + (Scale.z / Scale.x);
                        uvT.x *= -1;
                        mode = UVMappings.PlanarXY;
                        break;
                    case 2:
                        uvO.x += uvT.x;
                        // Side faces scale u by Scale.z / Scale.x (0.5 for Scale (2, 1, 1)),
                        // because local normalization maps every face to 0..1 regardless of its
                        // width.
                        uvT.x *= Scale.z / Scale.x;
                        mode = UVMappings.PlanarZY;
                        break;
                    case 3:
                        uvT.x *= -Scale.z / Scale.x;
                        mode = UVMappings.PlanarZY;
                        break;
                    case 4:
                        uvO.y += uvT.y;
                        uvT.y *= Scale.z / Scale.y;
                        mode = UVMappings.PlanarXZ;
                        break;
                    case 5:
                        uvT.y *= -Scale.z / Scale.y;
                        mode = UVMappings.PlanarXZ;
                        break;
                    default:
                        continue;
                    }
                }
                ApplyUV(vertixes, uvs2, v0, vn, mode, UVAngle, UVIsLocal, uvO, uvT);
            }
            // Bending runs after the UVs are set, so texture coordinates follow the unbent layout.
            ApplyBending(vertixes, normal2s);
            
            mesh.vertices = vertixes;
            mesh.normals = normal2s;
            mesh.uv = uvs2;
            // Triangles are set after vertices because Unity checks indices against the vertex
            // count.
            mesh.triangles = triangles;
            mesh.RecalculateBounds();

			return mesh;
		}
		
		/// <summary>
		/// Builds an ellipsoid with radii Scale / 2 as a latitude-longitude grid. Each pole is a
		/// ring of LongitudeParts + 1 coincident vertices, so every column has its own pole UV.
		/// </summary>
		private Mesh CreateSphere()
		{
			Mesh mesh = new Mesh();
			mesh.name = gameObject.name + "-mesh";

			// The rows are the north pole ring, LatitudeParts inner rings and the south pole ring,
			// each LongitudeParts + 1 wide. Example: 16 and 16 give 17 * 18 = 306 vertices.
			Vector3[] vertices = new Vector3[(LongitudeParts + 1) * (LatitudeParts + 2)];
			float pi = Mathf.PI;
			float _2pi = pi * 2.0f;
			
			// Generate the mesh data
			int start = 0, baseIndex = LongitudeParts + 1, end = vertices.Length - (LongitudeParts + 1);
			
			// North cap
			for(int n = 0; n <= LongitudeParts; ++n)
				vertices[n + start] = Vector3.up * Scale.y / 2;
			
			// latitudes
			for(int lt = 0; lt < LatitudeParts; ++lt)
			{
				// Inner rings are spaced evenly in polar angle with the poles excluded: ring lt
				// sits at PI * (lt + 1) / (LatitudeParts + 1).
				float latAngle = pi * (float)(lt + 1) / (LatitudeParts + 1);
				float sin = Mathf.Sin(latAngle);
				float cos = Mathf.Cos(latAngle);
				
				for(int lg = 0; lg <= LongitudeParts; ++lg)
				{
					// The last column reuses angle 0, so it duplicates the first column's position
					// and can carry u = 1 while the first column has u = 0.
					float longAngle = _2pi * (float)(lg == LongitudeParts ? 0 : lg) / LongitudeParts;
					float sin2 = Mathf.Sin(longAngle);
					float cos2 = Mathf.Cos(longAngle);
					
					vertices[lg + lt * (LongitudeParts + 1) + baseIndex] = new Vector3(sin * cos2 * Scale.x / 2, cos * Scale.y / 2, sin * sin2 * Scale.z / 2);
				}
			}
			
			// South cap
			for(int n = 0; n <= LongitudeParts; ++n)
				vertices[n + end] = Vector3.up * -Scale.y / 2;
			
			// Normals
			Vector3[] normals = new Vector3[vertices.Length];
			for(int n = 0; n < vertices.Length; n++)
			{
				Vector3 v = vertices[n];
				// Ellipsoid normals come from the gradient: each component is divided by its
				// squared scale, which matches the radius after normalizing. Near-zero scales
				// switch to branches that zero some components instead of dividing.
				if(Mathf.Abs(Scale.x) <= 0.0001f)
					v.y = v.z = 0;
				else if(Mathf.Abs(Scale.y) <= 0.0001f)
					v.x = v.z = 0;
				else if(Mathf.Abs(Scale.z) <= 0.0001f)
					v.y = v.z = 0;
				else
				{
					v.x = v.x / (Scale.x * Scale.x);
					v.y = v.y / (Scale.y * Scale.y);
					v.z = v.z / (Scale.z * Scale.z);
				}
				normals[n] = v.normalized;
			}
			
			// Uvs
			Vector2[] uvs = new Vector2[vertices.Length];
			// Shape mapping wraps u once around the longitude and runs v from 1 at the north pole
			// to 0 at the south pole.
			if(UVMapping == UVMappings.Shape)
			{
				// North cap
                for (int n = 0; n <= LongitudeParts; ++n)
                {
                    uvs[n + start] = ApplyUV((float)n / (float)LongitudeParts, 1);
                }
				
				// Latitudes
				for(int lt = 0; lt < LatitudeParts; ++lt)
				{
					for(int lg = 0; lg <= LongitudeParts; ++lg)
                        uvs[lg + lt * (LongitudeParts + 1) + baseIndex] = ApplyUV((float)lg / (float)LongitudeParts, 1 - (float)(lt + 1) / (float)(LatitudeParts + 1));
				}
				
				// South cap
                for (int n = 0; n <= LongitudeParts; ++n)
                {
                    uvs[n + end] = ApplyUV((float)n / (float)LongitudeParts, 0);
                }
			}
			else
				ApplyUV(vertices, uvs);
			
			int verticesCount = vertices.Length;
			// The array holds verticesCount * 2 triangles, more than the 2 * LongitudeParts *
			// LatitudeParts written below. Entries past i stay 0 and form zero-area triangles on
			// vertex 0.
			int faceCount = verticesCount * 2;
			int indicesCount = faceCount * 3;
			
			int[] triangles = new int[indicesCount];
			int i = 0;
			
			// North cap
			for(int m = 0; m < LongitudeParts; ++m)
			{
                // Each north cap triangle joins two neighbours on the first inner ring with that
                // column's copy of the pole.
                triangles[i++] = m + 1 + baseIndex;
				triangles[i++] = m + baseIndex;
				triangles[i++] = m + start;
			}
			
			// Latitudes
			for(int lt = 0; lt < LatitudeParts - 1; ++lt)
			{
				for(int lg = 0; lg < LongitudeParts; ++lg)
				{
					// Each cell between ring lt and ring lt + 1 becomes two triangles; next is the
					// same column one ring further south.
					int current = lg + lt * (LongitudeParts + 1) + baseIndex;
                    int next = current + (LongitudeParts + 1);

					triangles[i++] = current;
					triangles[i++] = current + 1;
					triangles[i++] = next + 1;

					triangles[i++] = current;
					triangles[i++] = next + 1;
					triangles[i++] = next;
				}
			}
			
			// South cap
			for(int m = 0; m < LongitudeParts; ++m)
			{
                // The south cap fans from the pole ring at end to the last inner ring just before
                // it.
                int cur = end;
				int next = cur - (LongitudeParts + 1);
                triangles[i++] = m + cur;
				triangles[i++] = m + next;
				triangles[i++] = m + 1 + next;
			}

			// The sphere is bent here, which is why Process skips bending for spheres.
			ApplyBending(vertices, normals);
			
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();

			return mesh;
		}
		
		/// <summary>
		/// Builds a torus lying in the XZ plane: ring centers sit on a circle of radius Scale.x,
		/// and around each one is a tube section with radius Scale.y outward and Scale.z
		/// vertically.
		/// </summary>
		private Mesh CreateTorus()
		{
			Mesh mesh = new Mesh();
			mesh.name = gameObject.name + "-mesh";

			Vector3[] vertices = new Vector3[(LatitudeParts + 1) * (LongitudeParts + 1)];
			float _2Pi = Mathf.PI * 2;
			for (int lt = 0; lt <= LatitudeParts; ++lt)
			{
				// The last ring and the last column reuse index 0, so the seams are duplicate
				// positions that carry their own UVs.
				int ltIndex = lt == LatitudeParts ? 0 : lt;
				float lts = (float)ltIndex / LatitudeParts * _2Pi;
				
				Vector3 ltCenter = new Vector3(Mathf.Cos(lts) * Scale.x, 0, Mathf.Sin(lts) * Scale.x);

				for (int lg = 0; lg <= LongitudeParts; ++lg)
				{
					int lgIndex = lg == LongitudeParts ? 0 : lg;
                    float lgs = (float)lgIndex / LongitudeParts * _2Pi;

					// The cross-section is built in the XY plane and turned by -lts around Y, so
					// its x axis points from the torus center through the ring center. Example: at
					// lts 0 the offset is (sin(lgs) * Scale.y, cos(lgs) * Scale.z, 0).
					Vector3 lgAxis = Quaternion.AngleAxis(-lts * Mathf.Rad2Deg, Vector3.up) *
						new Vector3(Mathf.Sin(lgs) * Scale.y, Mathf.Cos(lgs) * Scale.z);
                    
                    vertices[lg + lt * (LongitudeParts + 1)] = ltCenter + lgAxis;
				}
			}
			
			Vector3[] normals = new Vector3[vertices.Length];
			for (int lt = 0; lt <= LatitudeParts; ++lt)
			{
				int ltIndex = lt == LatitudeParts ? 0 : lt;
				float lts = (float)ltIndex / LatitudeParts * _2Pi;

				Vector3 ltCenter = new Vector3(Mathf.Cos(lts) * Scale.x, 0, Mathf.Sin(lts) * Scale.x);

				for (int lg = 0; lg <= LongitudeParts; ++lg)
				{
                    // Normals point from the ring center to the vertex, which is exact when
                    // Scale.y equals Scale.z.
                    normals[lg + lt * (LongitudeParts + 1)] = (vertices[lg + lt * (LongitudeParts + 1)] - ltCenter).normalized;
                }
			}
			
			Vector2[] uvs = new Vector2[vertices.Length];
			// Shape mapping runs u around the ring and v around the tube, each from 0 to 1.
			if(UVMapping == UVMappings.Shape)
			{
				for (int lt = 0; lt <= LatitudeParts; ++lt)
				{
					for (int lg = 0; lg <= LongitudeParts; ++lg)
                        uvs[lg + lt * (LongitudeParts + 1)] = ApplyUV((float)lt / LatitudeParts, (float)lg / LongitudeParts);
				}
			}
			else
				ApplyUV(vertices, uvs);
			
			int verticesCount = vertices.Length;
			int faceCount = verticesCount * 2;
			int indicesCount = faceCount * 3;
			
			int[] triangles = new int[indicesCount];
			int i = 0;
			// Each row is joined to the next, and the final row wraps to row 0. Since the final
			// row duplicates row 0, those quads have zero area. The i check stops writing before
			// the array runs out, and unwritten entries stay 0.
			for (int lt = 0; lt <= LatitudeParts; ++lt)
			{
				int nextLt = lt < LatitudeParts ? lt + 1 : 0;
				for (int lg = 0; lg <= LongitudeParts - 1; ++lg)
				{
                    int cur = lg + lt * (LongitudeParts + 1);
                    int next = lg + nextLt * (LongitudeParts + 1);
					if(i < triangles.Length - 6)
					{
						triangles[i++] = cur;
						triangles[i++] = next;
						triangles[i++] = next + 1;

						triangles[i++] = cur;
						triangles[i++] = next + 1;
						triangles[i++] = cur + 1;
					}
				}
			}
			
			// This method applies no bending; Process bends the torus afterwards when Operation is
			// Bending.
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			
			return mesh;
		}
		
		/// <summary>
		/// Builds a capped cylinder or truncated cone centered on the origin, with height Scale.y,
		/// bottom radius Scale.z / 2 and top radius Scale.x / 2. Caps and side have separate
		/// vertices, so the caps keep flat normals.
		/// </summary>
		private Mesh CreateCylinder()
		{
			Mesh mesh = new Mesh();
			mesh.name = gameObject.name + "-mesh";

            float height = Scale.y;
            float bottomRadius = Scale.z / 2;
            float topRadius = Scale.x / 2;

			int segments = LongitudeParts;
			int heightSegments = 1;
			int ringCount = segments + 1;

			// Layout: 0 is the bottom center, 1..segments the bottom ring, segments + 1 the top
			// center and segments + 2..2 * segments + 1 the top ring. Then come segments + 1 side
			// pairs (top, bottom), the last copying the first to close the seam. Example: 16
			// segments give 68 vertices.
			Vector3[] vertices = new Vector3[ ringCount + ringCount + segments * heightSegments * 2 + 2];
			int i = 0;
			float pi = Mathf.PI;
			float _2pi = pi * 2;

            // Subtracting half the height centers the shape vertically; inside this method, this
            // local named transform hides the component's transform.
            Vector3 transform = new Vector3(0, height / 2, 0);

            // Bottom cap
            vertices[i++] = new Vector3(0.0f, 0.0f, 0.0f) - transform;
			while(i <= segments)
			{	// Bottom vertices			
				// i runs from 1 to segments, so the ring's last vertex lands on angle 2 * PI, the
				// same position as angle 0.
				float angle = (float)i / (float)segments * _2pi;
				vertices[i] = new Vector3(Mathf.Cos(angle) * bottomRadius, 0.0f, Mathf.Sin(angle) * bottomRadius) - transform;
				i++;
			}
			
			// Top cap
			vertices[i++] = new Vector3(0.0f, height, 0.0f) - transform;
            while(i <= segments * 2 + 1)
			{	// Top vertices
				float angle = (float)(i - segments - 1) / (float)segments * _2pi;
				vertices[i] = new Vector3(Mathf.Cos(angle) * topRadius, height, Mathf.Sin(angle) * topRadius) - transform;
				i++;
			}
			// Sides
			int iSmooth = 0;
			while(i <= vertices.Length - 4)
			{
				float angle = (float)iSmooth / (float)segments * _2pi;
                vertices[i] = new Vector3(Mathf.Cos(angle) * topRadius, height, Mathf.Sin(angle) * topRadius) - transform;
                vertices[i + 1] = new Vector3(Mathf.Cos(angle) * bottomRadius, 0, Mathf.Sin(angle) * bottomRadius) - transform;
                i += 2;
				iSmooth++;
            }
            // The closing side pair copies the first pair's positions here and its normals further
            // down.
            vertices[i] = vertices[segments * 2 + 2];
            vertices[i + 1] = vertices[segments * 2 + 3];

			// normals		
			Vector3[] normales = new Vector3[vertices.Length];
			i = 0;
			// Bottom cap
			while(i <= segments)
            {	
				normales[i++] = Vector3.down;
			}
			// Top cap
			while(i <= segments * 2 + 1)
            {	
				normales[i++] = Vector3.up;
			}
			// Sides	
			iSmooth = 0;
			while(i <= vertices.Length - 4)
			{
				float angle = (float)iSmooth / (float)segments * 360;
                // Side normals tilt with the radius difference. Equal radii give (height, 0, 0),
                // which rotated by -angle is horizontal and points the same way as the vertex; a
                // wider bottom tilts the normal upward.
                Vector3 vertical = new Vector3(height ,bottomRadius - topRadius, 0);
                vertical = Quaternion.Euler(0, -angle, 0) * vertical;
                vertical = vertical.normalized;

                normales[i] = vertical;
                normales[i + 1] = vertical;

                i += 2;
				iSmooth++;
			}
            normales[i] = normales[segments * 2 + 2];
            normales[i + 1] = normales[segments * 2 + 3];

			// triangles
			int nbTriangles = segments + segments + (segments * heightSegments * 2);
			int[] triangles = new int[nbTriangles * 3 + 3 ];

			// Bottom cap
			int u = 0;
			int u3 = 0;
			// Bottom fan around vertex 0; the final triangle wraps from vertex segments back to
			// vertex 1.
			while(u < segments - 1)
			{
				triangles[u3++] = 0; 
				triangles[u3++] = u + 1; 
				triangles[u3++] = u + 2;
				u++;
			}
			triangles[u3++] = 0;
			triangles[u3++] = u + 1; 
			triangles[u3++] = 1;
			u++;

			// Top cap
			while(u < segments * 2)
			{	
				// Top fan around the top center at index ringCount, with index order reversed from
				// the bottom fan so it faces the other way.
				triangles[u3++] = u + 2; 
				triangles[u3++] = u + 1; 
				triangles[u3++] = ringCount;  
				u++;
			}
			triangles[u3++] = ringCount + 1;
			triangles[u3++] = u + 1; 
			triangles[u3++] = ringCount;
			u++;
			// u skips one more step so that the side loop starts at the first side pair, index 2 *
			// segments + 2.
			u++;

			// Sides
			while(u <= nbTriangles)
			{
				// Each pass joins two side pairs: u and u + 2 are top vertices, and u + 1 and u +
				// 3 are bottom ones.
				triangles[u3++] = u + 2; 
				triangles[u3++] = u + 1; 
				triangles[u3++] = u + 0;  
				u++;
				triangles[u3++] = u + 1;
				triangles[u3++] = u + 2; 
				triangles[u3++] = u + 0;  
				u++;
			}

			Vector2[] uvs = new Vector2[vertices.Length];
			// Shape mapping draws each cap as a disc centered at (0.5, 0.5) with radius 0.5.
			if(UVMapping == UVMappings.Shape)
			{
				int k = 0;
				// Bottom cap
				uvs[k++] = ApplyUV(0.5f, 0.5f);
				while(k <= segments)
				{
					float angle = (float)k / (float)segments * _2pi;
					uvs[k] = ApplyUV(Mathf.Cos(angle) * 0.5f + 0.5f, Mathf.Sin(angle) * 0.5f + 0.5f);
					k++;
				}
					
				// Top cap
                uvs[k++] = ApplyUV(0.5f, 0.5f);
				while(k <= segments * 2 + 1)
				{
					float angle = (float)k / (float)segments * _2pi;
					uvs[k] = ApplyUV(Mathf.Cos(angle) * 0.5f + 0.5f, Mathf.Sin(angle) * 0.5f + 0.5f);
					k++;
				}
				
				// Sides
				float u3V = height / ((bottomRadius + topRadius) / 2);
				float u3U = pi;
				int iSmooth2 = 0;
				while(k <= uvs.Length - 4)
				{
					float t = (float)iSmooth2 / (float)segments;
					uvs[k] = ApplyUV(t * u3U, u3V);
					uvs[k + 1] = ApplyUV(t * u3U, 0);
					k += 2;
					iSmooth2++;
				}
				uvs[k] = ApplyUV(u3U, u3V); 
				uvs[k + 1] = ApplyUV(u3U, 0);
			}
			else
				ApplyUV(vertices, uvs);
			
			mesh.vertices = vertices;
			mesh.normals = normales;
			mesh.uv = uvs;
			mesh.triangles = triangles; 
			mesh.RecalculateBounds();
			
			return mesh;

		}

        #endregion
    }
}
