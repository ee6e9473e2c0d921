using UnityEngine;

namespace Union.Visuals {
  public partial class ColliderInteractor {

    //Colliders

    // World rect of the renderers of the shape source and its children, and the radius of the circle around that rect.
    // Without any renderer it is an empty rect at the source's position and a zero radius.
    static void SeekWorldRectAndRadiusOf(GameObject shapeSource, out Rect worldRect, out float radius) {
      var p = shapeSource.transform.position;
      worldRect = new Rect(p.x, p.y, 0, 0);
      var isFound = false;
      foreach (var r in shapeSource.GetComponentsInChildren<Renderer>(false)) {
        var b = r.bounds;
        if (!isFound) {
          // The first renderer replaces the seed rect, so the source's own position is not part of
          // the union.
          worldRect = new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
          isFound = true;
          continue;
        }
        worldRect.xMin = Mathf.Min(worldRect.xMin, b.min.x);
        worldRect.yMin = Mathf.Min(worldRect.yMin, b.min.y);
        worldRect.xMax = Mathf.Max(worldRect.xMax, b.max.x);
        worldRect.yMax = Mathf.Max(worldRect.yMax, b.max.y);
      }
      // Half the diagonal, so the circle holds the whole rect; a 6 x 8 rect gives a radius of 5.
      radius = worldRect.size.magnitude / 2;
    }
  }
}
