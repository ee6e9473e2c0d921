/*
 * A blurred shadow copy of a source sprite, positioned by the scene's shadow light. GenerateShadow
 * builds a blur texture with the light's shadow colour blended into the overlay colour and records
 * the blur scale it produced. It then calls RefreshShadow, which moves, scales and fades this
 * object to match the light.
 */
using UnityEngine;
using Union.Common;

namespace Union.Visuals {
  [AddComponentMenu("Union/Sprites/Drop Shadow Sprite")]
  public class DropShadowSprite : BlurSprite {

    [Range(0, 100)]
    public float ShadowDistance;
    [Range(0, 100)]
    public float ShadowSize;
    [Range(0, 10)]
    public float ShadowScale = 1f;
    [HideInInspector]
    public Vector2 GeneratedBlurScale = Vector2.one;
    private DropShadowLight mLight;

    public DropShadowLight Light {
      get {
        if (mLight == null) {
          // The light is looked up lazily from Globals.Current and cached once it is found.
          mLight = Globals.Current.ShadowerLight;
        }
        return mLight;
      }
    }

    protected override void OnComponentIsLoading() {
      base.OnComponentIsLoading();
      LoadShadow();
    }

    private void LoadShadow() {
      ;
    }

    public void RefreshShadow() {
      if (Light == null) return;
      var anySprite = LoadSource();
      if (anySprite == null) return;

      var distance = ShadowDistance;
      if (Sprite != null) {
        // ShadowDistance is in pixels when a Sprite is set. For example, 50 with 100 pixels per
        // unit gives 0.5 world units.
        distance = distance / Sprite.pixelsPerUnit;
      }
      transform.position = Light.ProjectShadow(anySprite.transform.position, distance);
      // Dividing by GeneratedBlurScale compensates for the scale recorded from the last blur. For
      // example, a recorded scale of 2 with ShadowScale 1 gives a local scale of 0.5.
      transform.localScale = new Vector3(ShadowScale / GeneratedBlurScale.x, ShadowScale / GeneratedBlurScale.y, 1f);
      this.LocalTransparency = Light.ShadowTransparency;
    }

    public bool GenerateShadow(bool isPreviewing) {
      if (Light == null) return false;

      var anySprite = LoadSource();
      if (anySprite == null) return false;

      var sp = UseGeneratorHelper();
      // Alpha-blends the light's shadow colour over the configured overlay colour. For example, an
      // overlay red of 1, a shadow red of 0 and an alpha of 0.75 give 1*0.25 + 0*0.75 = 0.25.
      sp.BlurOverlayColor.r = BlurHelper.BlurOverlayColor.r * (1 - Light.ShadowColor.a) + Light.ShadowColor.r * Light.ShadowColor.a;
      sp.BlurOverlayColor.g = BlurHelper.BlurOverlayColor.g * (1 - Light.ShadowColor.a) + Light.ShadowColor.g * Light.ShadowColor.a;
      sp.BlurOverlayColor.b = BlurHelper.BlurOverlayColor.b * (1 - Light.ShadowColor.a) + Light.ShadowColor.b * Light.ShadowColor.a;
      sp.BlurOverlayColor.a = 1;

      // The scale is recorded and the shadow is repositioned only after a successful generation.
      if (GenerateBlurTexture(isPreviewing, sp) == false) return false;

      this.GeneratedBlurScale = sp.GeneratedBlurScale;
      RefreshShadow();
      return true;
    }

  }
}
