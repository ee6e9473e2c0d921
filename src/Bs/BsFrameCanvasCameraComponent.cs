/*
 * Camera hook for a BsFrameCanvas. The canvas registers itself here while loading, and on every
 * camera late update this component notifies that canvas before running the base late-update
 * refresh.
 */
using Union.Common;
using Union.Visuals;

namespace Bs
{
    public class BsFrameCanvasCameraComponent : PureCameraComponent
    {
        BsFrameCanvas mCanvas;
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

        protected override void OnCameraIsLoaded()
        {
            base.OnCameraIsLoaded();

            RefreshOnLateUpdate();
        }

        public override void OnCameraIsLateUpdating()
        {
            if (mCanvas != null)
            {
                // The canvas is notified first, so its frame transform reacts to camera changes
                // before RefreshOnLateUpdate runs.
                mCanvas.OnCameraCompenentIsLateUpdated();
            }
            RefreshOnLateUpdate();
        }
    }
}
