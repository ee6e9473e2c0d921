/*
 * An orthographic camera that holds the names of the non-blurred and full-blur rectangles and maps
 * world positions into its own view space for blur queries. Update runs the base camera update
 * first and then UpdateBluring. UpdateBluring only records the current CameraUpdateIndex, so
 * repeated calls within one camera update return early.
 */
using System;
using UnityEngine;

namespace Union.Visuals
{
    public class FocusBlurCamera : OrthoCamera
    {

        #region Binding Blur Rects

        public static String BlurOffRectName = "NonBlur";
        public static String BlurFullRectName = "FullBlur";

        #endregion

        #region Initialization Blur Rects

        /// <summary>
        /// When true, y is forced to 0 before projection, so only x and z affect the view point.
        /// </summary>
        public Boolean IsIgnoreY = true;

        private int bluringCameraUpdateIndex;

        private Rect blurOffRelativeRect;
        private Rect blurFullRelativeRect;
        

        public Single MinimumSizeToStrechRects = 1F;

        private void AwakeBluring()
        {
            // This starting value is what the first UpdateBluring call compares against
            // CameraUpdateIndex.
            bluringCameraUpdateIndex = -1000;
        }
        

        private void LoadBluring()
        {
        }

        #endregion

        #region Blur focusing

        private void UpdateBluring()
        {
            if (bluringCameraUpdateIndex == CameraUpdateIndex) {
                return;
            }
            bluringCameraUpdateIndex = CameraUpdateIndex;
        }

        public Single GetBlurRatioAt(Vector3 pos)
        {

            Vector3 p = pos;
            p.x = pos.x;
            if (IsIgnoreY) {
                p.y = 0F;
            }
            else {
                p.y = pos.y;
            }
            p.z = pos.z;

            Vector2 v2 = base.WorldToViewPoint(p);
            if (MinimumSizeToStrechRects > 0F && base.Camera.orthographicSize > 0F && base.Camera.orthographicSize < MinimumSizeToStrechRects) {
             
                // Example: an orthographic size of 0.5 with a minimum of 1 gives a factor of 0.5,
                // which pulls each view point halfway toward the view centre.
                float strech = base.Camera.orthographicSize / MinimumSizeToStrechRects;
                Vector2 v2c = base.GetViewPosition();
                v2 = (v2 - v2c) * strech + v2c;
            }

            return 0F;
        }

        #endregion

        #region Component

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();

            AwakeBluring();
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadBluring();
        }

        protected override void Update()
        {
            base.Update();

            UpdateBluring();
        }

        #endregion
    }
}
