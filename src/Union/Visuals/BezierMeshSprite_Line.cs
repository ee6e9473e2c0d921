/*
 * Holds the mesh data for one segment of a BezierMeshSprite, running from P0 to an optional P1.
 * Creating the line or calling SetDirty flags both its geometry and its cached points as stale. It
 * then asks the owning sprite to rebuild its mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Union.Visuals {

  [Serializable]
  public class BezierMeshSprite_Line {

    public BezierMeshSprite Sprite;
    public BezierPoint P0;
    public BezierPoint P1;
    public GameObject MeshObject;
    public MeshFilter MeshFilter;
    public MeshRenderer MeshRenderer;
    public Mesh Mesh;
    public bool HasFirstCoverInFaces = false;
    public bool HasLastCoverInFaces = false;
    public bool IsCacheDirty = false;
    public int CacheResolution = 0;
    public bool IsDirty = false;
    
    public int LineIndex = -1;
    public float T0 = -1;
    public float T1 = -1;
    public int Resolution = -1;
    public List<Vector3> Vertices = new List<Vector3>();
    public List<Vector2> UVs = new List<Vector2>();
    public List<Vector2> UVs2 = new List<Vector2>();
    public List<int> Faces = new List<int>();
    public List<int> Faces2 = new List<int>();
    public List<Color> Colors = new List<Color>();
    public Vector3[] CachePoints = new Vector3[0];
    public Vector3[] CacheTangents = new Vector3[0];

    public void OnLineIsCreatedInSprite(BezierMeshSprite sprite,
      BezierPoint p0, BezierPoint p1 = null) {
      // Sprite is assigned before SetDirty runs, so the owning sprite is notified about the new
      // line.
      Sprite = sprite;
      P0 = p0;
      P1 = p1;
      IsCacheDirty = true;
      SetDirty();
    }

    public void SetDirty() {
      IsDirty = true;
      SetCacheDirty();
      // A line that is not yet attached to a sprite only flags itself, and nothing is rebuilt.
      if (Sprite != null) {
        Sprite.SetMeshDirty(false);
      }
    }

    /// <summary>
    /// Sets only IsCacheDirty. Unlike SetDirty, it neither sets IsDirty nor notifies the sprite.
    /// </summary>
    public void SetCacheDirty() {
      IsCacheDirty = true;
    }
  }
  

}
