/*
 * Builds blob geometry by handing out quads and triangles across a pool of MeshSprite clones of
 * one source sprite. Each clone takes vertices until it nears VertexLimit, and then the next one
 * takes over. Callers get back a single integer that encodes both the clone and the vertex, and
 * GetMeshAndVertex decodes it later. Use it in this order: PrepareMeshes to reset, then CreateQuad
 * or CreateTriangle as often as needed, then FinishMeshes. The Set* methods cache shader vectors,
 * apply them to every active clone, and FinishMeshes applies them again, so values set before a
 * clone existed still reach it.
 */
using System;
using System.Collections.Generic;
using Union.Common;
using Union.Visuals;
using UnityEngine;

namespace Bs
{
    public class BsBlobMesh : LoadableComponent
    {
        /// <summary>
        /// Multiplier that packs a clone index and a vertex index into one int: global = meshIndex
        /// * MeshVertexShift + local. Decoding only works while local stays below this value, which
        /// is why LoadSprites clamps VertexLimit under it.
        /// </summary>
        public static int MeshVertexShift = 100000;

        public Vector2 UnitSize = Vector2.one;
        public float PlaceRandom = 0.5f;
        public Vector2 SizeRatio = Vector2.one;
        public float ZRange = 1;
        public MeshSprite SpriteSource;
        public int PreloadingSpriteNumber;
        /// <summary>
        /// Per-clone vertex cap. A clone is reused only while its count plus the new vertices stays
        /// strictly below this value. LoadSprites clamps it to the range 10 to MeshVertexShift - 1.
        /// </summary>
        public int VertexLimit = 15000;
        /// <summary>
        /// Offset for the transparent triangle that seeds every new clone, spanning from this point
        /// to this point plus (1,1,1).
        /// </summary>
        public Vector3 BoundTrianglePoint = Vector3.zero;

        /// <summary>
        /// Clones in use, in creation order; a list position is the meshIndex encoded in vertex
        /// indices.
        /// </summary>
        private List<MeshSprite> mSprites = new List<MeshSprite>();
        /// <summary>
        /// Seeded clones that are ready but not in use; CreateVertices takes the last one first.
        /// </summary>
        private List<MeshSprite> mFreeMeshSprites = new List<MeshSprite>();
        private int vc;
        /// <summary>
        /// Cached shader vectors, pushed to every clone by FinishMeshes and by the Set* methods.
        /// </summary>
        private Vector4 layerProps = Vector4.zero;
        private Vector4 colorEffectsProps = new Vector4(0, 0, 1, 0);
        private Vector4 moveEffectsProps = new Vector4(1, 0, 0, 0);
        private Color color = Color.white;

        public BsBlobMesh()
        {
        }

        public List<MeshSprite> Sprites
        {
            get { return mSprites; }
        }

        /// <summary>
        /// Finds the source sprite (a child if none is assigned) and hides it so only clones
        /// render. VertexLimit is clamped only when a source exists.
        /// </summary>
        private void LoadSprites()
        {
            if (SpriteSource == null)
            {
                SpriteSource = LoadChild<MeshSprite>();
            }
            if (SpriteSource == null)
                return;
            SpriteSource.gameObject.SetActive(false);
            if (VertexLimit < 10)
                VertexLimit = 10;
            else if (VertexLimit >= MeshVertexShift)
                VertexLimit = MeshVertexShift - 1;
        }

        /// <summary>
        /// Destroys every clone in use instead of returning it to the free pool, then tops the free
        /// pool up to PreloadingSpriteNumber seeded clones. The loop stops early if instantiation
        /// returns null.
        /// </summary>
        public void ClearMeshes()
        {
            var sprites = mSprites.ToArray();
            mSprites.Clear();
            foreach (var sprite in sprites)
            {
                Toolkit.Destroy(sprite);
            }
            if (SpriteSource != null)
            {
                while (mFreeMeshSprites.Count < PreloadingSpriteNumber)
                {
                    var freeSprite = Toolkit.InstantiateAndLoad<MeshSprite>(SpriteSource, transform);
                    if (freeSprite == null)
                        break;
                    freeSprite.gameObject.SetActive(true);
                    mFreeMeshSprites.Add(freeSprite);
                    freeSprite.name = SpriteSource.name + "-" + mFreeMeshSprites.Count;
                    freeSprite.PrepareMeshForCreating();
                    freeSprite.AddTriangleToMesh(Vector3.zero + BoundTrianglePoint, Vector3.one + BoundTrianglePoint, Vector3.up + BoundTrianglePoint, Vector2.zero, Vector2.one, Color.clear);
                }
            }
        }

        public void PrepareMeshes()
        {
            ClearMeshes();
        }

        /// <summary>
        /// Reapplies all cached effect vectors before finishing each clone's mesh.
        /// </summary>
        public void FinishMeshes()
        {
            foreach (var sprite in mSprites)
            {
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobLayer, layerProps);
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobColorEffects, colorEffectsProps);
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobMoveEffects, moveEffectsProps);
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobLerpColor, color);
                sprite.FinishMesh();
            }
        }

        #region Vertices

        /// <summary>
        /// Picks the clone that receives vertexNumber new vertices. It reuses the last active clone
        /// if the new total stays under VertexLimit. Otherwise it takes a free clone or
        /// instantiates and seeds a new one, then appends it. Example: with the limit at 15000 and
        /// 14998 vertices, a quad (4) gives 15002, which is not below 15000, so a new clone is
        /// used. With no SpriteSource it returns a null sprite and meshIndex -1.
        /// </summary>
        private void CreateVertices(out MeshSprite meshSprite, out int meshIndex, int vertexNumber)
        {
            meshSprite = null;
            meshIndex = -1;
            if (SpriteSource == null)
                return;
            vc += vertexNumber;
            meshIndex = mSprites.Count - 1;
            if (meshIndex >= 0)
            {
                meshSprite = mSprites[meshIndex];
                if (meshSprite.GetVertices.Count + vertexNumber < VertexLimit)
                    return;
            }
            if (mFreeMeshSprites.Count > 0)
            {
                var lastIndex = mFreeMeshSprites.Count - 1;
                meshSprite = mFreeMeshSprites[lastIndex];
                mFreeMeshSprites.RemoveAt(lastIndex);
            }
            else
            {
                meshSprite = Toolkit.InstantiateAndLoad<MeshSprite>(SpriteSource, transform);
                meshSprite.gameObject.SetActive(true);
                meshSprite.name = SpriteSource.name + "-" + (mSprites.Count + 1);
                meshSprite.PrepareMeshForCreating();
                meshSprite.AddTriangleToMesh(Vector3.zero + BoundTrianglePoint, Vector3.one + BoundTrianglePoint, Vector3.up + BoundTrianglePoint, Vector2.zero, Vector2.one, Color.clear);
            }
            // The new clone goes at the end, so its index is the count before the Add.
            meshIndex = mSprites.Count;
            mSprites.Add(meshSprite);
        }

        public bool CreateQuad(out int vertexIndex)
        {
            vertexIndex = -1;
            MeshSprite meshSprite;
            int meshIndex;
            CreateVertices(out meshSprite, out meshIndex, 4);
            if (meshSprite == null)
                return false;
            // The index is taken before the quad is added, so it points at the quad's first
            // vertex. For example, clone 2 holding 40 vertices yields 200040.
            vertexIndex = meshIndex * MeshVertexShift + meshSprite.GetVertices.Count;
            meshSprite.AddQuadToMesh(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector2.zero, Vector2.one, Color.white);
            return true;
        }

        public bool CreateTriangle(out int vertexIndex)
        {
            vertexIndex = -1;
            MeshSprite meshSprite;
            int meshIndex;
            CreateVertices(out meshSprite, out meshIndex, 3);
            if (meshSprite == null)
                return false;
            vertexIndex = meshIndex * MeshVertexShift + meshSprite.GetVertices.Count;
            meshSprite.AddTriangleToMesh(Vector3.zero, Vector3.zero, Vector3.zero, Vector2.zero, Vector2.one, Color.white);
            return true;
        }

        /// <summary>
        /// Reverses the packing of CreateQuad and CreateTriangle. For 200040, the clone is 200040 /
        /// 100000 = 2 and the local vertex is 200040 % 100000 = 40. It returns false for a negative
        /// index, a missing clone, or a local vertex past that clone's count.
        /// </summary>
        public bool GetMeshAndVertex(out MeshSprite meshSprite, out int meshVertexIndex, int vertexIndex)
        {
            meshSprite = null;
            meshVertexIndex = -1;
            if (SpriteSource == null || vertexIndex < 0)
                return false;
            var meshIndex = vertexIndex / MeshVertexShift;
            if (meshIndex >= mSprites.Count)
                return false;
            meshSprite = mSprites[meshIndex];
            meshVertexIndex = vertexIndex % MeshVertexShift;
            if (meshVertexIndex >= meshSprite.GetVertices.Count)
                return false;
            return true;
        }

        #endregion

        #region Effects

        public void SetLayerProps(Vector4 layerProps)
        {
            this.layerProps = layerProps;
            foreach (var sprite in mSprites)
            {
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobLayer, layerProps);
            }
        }

        public void SetEffectProps(Vector4 colorEffects, Vector4 moveEffects)
        {
            colorEffectsProps = colorEffects;
            moveEffectsProps = moveEffects;
            foreach (var sprite in mSprites)
            {
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobColorEffects, colorEffects);
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobMoveEffects, moveEffects);
            }
        }

        public void SetColor(Color color)
        {
            this.color = color;
            foreach (var sprite in mSprites)
            {
                sprite.SetShaderVector4(AnySprite.ShaderProps.BlobLerpColor, color);
            }
        }

        #endregion

        #region MonoBehaviour

        protected override void OnComponentIsLoaded()
        {
            base.OnComponentIsLoaded();
            LoadSprites();
        }

        #endregion
    }
}
