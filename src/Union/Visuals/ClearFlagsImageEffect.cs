/*
 * A camera image effect that keeps a persistent screen-sized render texture and routes each
 * rendered frame through it. It can use two optional materials: one writes into the stored
 * texture, and the other draws the result to the screen. Turning IsOn on or off enables the
 * component and allocates or frees the texture.
 */
using UnityEngine;
using Union.Common;

namespace Union.Visuals {

  [ExecuteInEditMode]
  public class ClearFlagsImageEffect : MonoBehaviour {

    public Material BlitToPastMaterial;
    public Material BlitToScreenMaterial;
    public bool IsOnDefault = false;
    public bool IsOn {
      get { return enabled; }
      set {
        IsOnDefault = value;
        enabled = value;
        UpdateRenderImage();
      }
    }

    private RenderTexture _pastFrame;

    void Start() {
      // Applies the serialized default at start, which enables or disables the component and
      // allocates or frees the texture.
      IsOn = IsOnDefault;
    }

    public void UpdateRenderImage() {
      if (IsOn == false) {
        _pastFrame = Toolkit.DestroyObject(_pastFrame);
        return;
      }
      var w = Screen.width;
      var h = Screen.height;
      // The texture is recreated whenever the screen size changes, for example from 1920x1080 to
      // 1280x720, so the blits below never target a texture of the wrong size.
      if (_pastFrame == null) {
        _pastFrame = new RenderTexture(w, h, 16);
      }
      else if (_pastFrame.width != w || _pastFrame.height != h) {
        _pastFrame = Toolkit.DestroyObject(_pastFrame);
        _pastFrame = new RenderTexture(w, h, 16);
      }
    }

    void LateUpdate() {
      ;
    }

    void OnRenderImage(RenderTexture src, RenderTexture dst) {
      UpdateRenderImage();
      if (IsOn == false) return;

      if (BlitToPastMaterial == null && BlitToScreenMaterial == null) {
        Graphics.Blit(src, dst);
        return;
      }

      // With only a screen material, the raw frame is stored and the screen material is applied to
      // the source directly.
      if (BlitToPastMaterial == null) {
        Graphics.Blit(src, _pastFrame);
        Graphics.Blit(src, dst, BlitToScreenMaterial);
        return;
      }

      // Otherwise the past-frame material writes into the stored texture, and that texture becomes
      // the source for the screen output.
      Graphics.Blit(src, _pastFrame, BlitToPastMaterial);
      if (BlitToScreenMaterial == null) {
        Graphics.Blit(_pastFrame, dst);
        return;
      }
      Graphics.Blit(_pastFrame, dst, BlitToScreenMaterial);
    }
  }
}
