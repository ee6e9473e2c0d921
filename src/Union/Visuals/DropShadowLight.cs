/*
 * Places drop shadows for DropShadowSprite components and triggers their refresh or regeneration.
 * ProjectShadow offsets a caster's position along the light's direction. The two bulk methods
 * reach either the objects tagged ShadowTag or, when the tag is empty, every DropShadowSprite that
 * Resources.FindObjectsOfTypeAll returns.
 */
using UnityEngine;
using Union.Common;

namespace Union.Visuals {
  public class DropShadowLight : LoadableComponent {

    public enum LightTypes {
      Directional,
      Spot
    }
    public LightTypes LightType;
    public string ShadowTag = string.Empty;
    [Range(0, 10)]
    public float ShadowDistanceRatio = 1f;
    public Color ShadowColor = Color.black;
    [Range(0, 1f)]
    public float ShadowTransparency = 1f;
    public Vector3 ShadowOffset = Vector3.zero;

    public Vector3 ProjectShadow(Vector3 center, float shadowDistance) {
      Vector3 v;
      float sr;
      // Directional: the direction is the light's z rotation applied to +X, and the distance is
      // multiplied by ShadowDistanceRatio. For example, a z angle of 90 with ratio 1 moves a
      // shadow of distance 0.5 by 0.5 units along +Y.
      if (LightType == LightTypes.Directional) {
        v = Quaternion.Euler(new Vector3(0, 0, base.transform.rotation.eulerAngles.z)) * Vector3.right;
        sr = ShadowDistanceRatio;
      }
      else if (LightType == LightTypes.Spot) {
        // Spot: the shadow points away from the light in the XY plane and grows with the caster's
        // distance from it. For example, a caster 3 units away, with ratio 2 and distance 0.5,
        // moves 3*2*0.5 = 3 units. A caster exactly at the light normalizes to zero and gets only
        // ShadowOffset.
        v = center - base.transform.position;
        v.z = 0;
        if (ShadowDistanceRatio > 0) {
          sr = v.magnitude * ShadowDistanceRatio;
        }
        else {
          sr = 0;
        }
        v.Normalize();
      }
      else {
        v = Vector3.down;
        sr = 1f;
      }
      return center + v * (shadowDistance * sr) + ShadowOffset;
    }

    public void RefreshAllShadows() {
      if (!string.IsNullOrEmpty(ShadowTag)) {
        var shadows = GameObject.FindGameObjectsWithTag(ShadowTag);
        foreach (var i in shadows) {
          var ds = i.GetComponent<DropShadowSprite>();
          if (ds == null) continue;
          ds.RefreshShadow();
        }
      }
      else {
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not just active
        // scene instances.
        var shadows = Resources.FindObjectsOfTypeAll<DropShadowSprite>();
        foreach (var i in shadows) {
          i.RefreshShadow();
        }
      }
    }

    public void GenerateAllShadows(bool isPreviewing) {
      if (!string.IsNullOrEmpty(ShadowTag)) {
        var shadows = GameObject.FindGameObjectsWithTag(ShadowTag);
        foreach (var i in shadows) {
          var ds = i.GetComponent<DropShadowSprite>();
          if (ds == null) continue;
          ds.GenerateShadow(isPreviewing);
        }
      }
      else {
        var shadows = Resources.FindObjectsOfTypeAll<DropShadowSprite>();
        foreach (var i in shadows) {
          i.GenerateShadow(isPreviewing);
        }
      }
    }
  }
}
