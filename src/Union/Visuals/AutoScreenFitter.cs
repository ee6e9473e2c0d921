using UnityEngine;
using Union.Common;

namespace Union.Visuals
{
  /// <summary>
  /// Atuotmatic screen-sensitive manipulator of the similar to canvas-based components left to the screen.
  /// </summary>
  public class AutoScreenFitter : LoadableComponent
  {
    /// <summary>
    /// The main orthographic camera.
    /// </summary>
    protected OrthoCamera mMainCamera;
    /// <summary>
    /// The unit size of the item.
    /// </summary>
    public Vector2 UnitSize = Vector2.one;
    /// <summary>
    /// The scale by the unit dimensions.
    /// </summary>
    public Vector3 Scale = Vector3.one;
    /// <summary>
    /// Whether or not constrain the sizes by the larger side.
    /// </summary>
    public bool IsConstrainSource = true;

    /// <summary>
    /// The relative border for the screen.
    /// </summary>
    public Rect ScreenArea = new Rect(0f, 0f, 1f, 1f);

    /// <summary>
    /// The camera update index by the batch updating action.
    /// </summary>
    private int pureCameraUpdateIndex = -1;

    /// <summary>
    /// Do the fitting by repositioning and changing the cache scales.
    /// </summary>
    public void RefreshFitting()
    {
      if (mMainCamera == null) return;

      var r = mMainCamera.GetViewRectOfFullScreen();
      // The remap is skipped when ScreenArea is the full unit rect. For example, ScreenArea (0.5,
      // 0, 0.5, 1) on a view of (0, 0, 10, 6) gives (5, 0, 5, 6).
      if (ScreenArea.x != 0 || ScreenArea.y != 0 || ScreenArea.width != 1 ||
        ScreenArea.height != 1)
      {
        r = new Rect
        {
          x = ScreenArea.x * r.width + r.x,
          y = ScreenArea.y * r.height + r.y,
          width = ScreenArea.width * r.width,
          height = ScreenArea.height * r.height
        };
      }

      // Counts how many units fit on each side. A view of 10×6 with UnitSize 1×1 gives (10, 6),
      // and constraining takes the larger value, giving (10, 10).
      var s = new Vector2(r.size.x / UnitSize.x, r.size.y / UnitSize.y);
      if (IsConstrainSource) s.x = s.y = Mathf.Max(s.x, s.y);

      // Pure constant fitting depending on the main camera and mask area ratio to screen area
      var c = mMainCamera.ViewToWorldPoint(r.center);
      // Keeps the object's own depth.
      c.z = transform.position.z;
      transform.position = c;
      transform.localScale =
        new Vector3(Scale.x * s.x, Scale.y * s.y, Scale.z);
    }

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();

      // Optimize with the linked value - the main camera
      if (Globals.Current.MainCamera is OrthoCamera)
        mMainCamera = (OrthoCamera)Globals.Current.MainCamera;

      RefreshFitting();
    }
    private void Update()
    {
      if (mMainCamera == null) return;

      // Refits only when the camera reports a new update index. The initial -1 forces a refit on
      // the first frame.
      if (mMainCamera.CameraUpdateIndex == pureCameraUpdateIndex) return;
      pureCameraUpdateIndex = mMainCamera.CameraUpdateIndex; // Done actually now

      RefreshFitting();
    }

  }
}
