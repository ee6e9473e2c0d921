/*
 * Root frame transform of a canvas; it places itself in front of the main camera and follows it.
 * The canvas calls RefreshInCamera after each camera late update. When the camera's update index
 * or full-screen view rect has changed, the whole subtree under this transform is marked dirty and
 * refreshed. The overridden placement step then maps canvas units into camera space.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    //命名規則:{自己定義的標籤}{自己定義的類別名稱}
    public class BsFrameCanvasTransform : BsFrameTransform
    {
        /// <summary>
        /// Camera update index and view rect seen at the last refresh; each late update compares
        /// the camera against them.
        /// </summary>
        public int lastCameraUpdateIndex = -1;
        public Rect lastViewRect = new(0f, 0f, 0f, 0f);

        public BsFrameCanvas Canvas
        {
            get
            {
                if (mCanvas == null)
                {
                    this.LoadComponent<BsFrameCanvas>();
                }
                return mCanvas;
            }
        }

        public virtual void OnCanvasIsLoadedAndUseThisComponent(BsFrameCanvas newCanvas)
        {
            mCanvas = newCanvas;
        }

        public void RefreshInCamera()
        {
            var camera = MainCamera;
            if (camera == null)
            {
                return;
            }

            int lastCameraUpdateIndex0 = camera.CameraUpdateIndex;
            Rect viewRect0 = camera.GetViewRectOfFullScreen();
            if (viewRect0 != lastViewRect || lastCameraUpdateIndex!= lastCameraUpdateIndex0)
            {
                lastViewRect = viewRect0;
                this.lastCameraUpdateIndex = lastCameraUpdateIndex0;

                SetDirty(true);
                RefreshTransform();
            }
        }

        protected override void OnRefreshingTransform()
        {
            var camera = MainCamera;
            if (camera ==null)
            {
                return;
            }

            var parentCanvasRect = ParentCanvasRect;
            // Canvas-to-camera factor. A view height of 10 over a parent rect height of 20 gives
            // 0.5, so a centre offset of 4 becomes 2 along the camera's axis and the scale is
            // halved too.
            float viewHeight2ParentCanvasRectHeight = camera.GetViewHeight() / parentCanvasRect.height;
            var canvasOffset = (mCanvasRect.center - parentCanvasRect.center);

            // The z term is the current world-z distance to the camera, used as the camera-local
            // depth.
            var localOffset = new Vector3(
                canvasOffset.x * viewHeight2ParentCanvasRectHeight,
                canvasOffset.y * viewHeight2ParentCanvasRectHeight,
                transform.position.z - camera.transform.position.z);

            transform.position = camera.transform.TransformPoint(localOffset);
            transform.rotation = camera.transform.rotation;
            transform.localScale = mCanvasScale * viewHeight2ParentCanvasRectHeight;
        }
    }
}
