/*
 * Frame root that ties a camera component and a frame transform, both found among its active
 * children, to one canvas area. Loading finds and loads the camera component first, then the
 * transform, and hands each a reference back to this canvas. Each camera late update reaches
 * OnCameraCompenentIsLateUpdated, which asks the transform to check the camera and refresh.
 * CanvasRect supplies the area the frame tree lays out in.
 */
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    //命名規則:{自己定義的標籤}{自己定義的類別名稱}
    public class BsFrameCanvas : BsFrameItem
    {
        /// <summary>
        /// Chooses whether CanvasRect is the main camera's safe-area view rect or its full-screen
        /// view rect.
        /// </summary>
        public bool IsSafeArea;
        BsFrameCanvasCameraComponent cameraComponent;
        BsFrameCanvasTransform transformComponent;

        /* [src:Methods:Load] *********************************************************************************************/
        public BsFrameCanvasCameraComponent CameraComponent => cameraComponent;

        public Rect CanvasRect
        {
            get
            {
                Rect canvasRect = new Rect();
                if (transformComponent == null)
                {
                    // An empty Rect is returned until both a transform component and an
                    // orthographic main camera are available.
                    return canvasRect;
                }

                OrthoCamera mainCamera = transformComponent.MainCamera;
                if (mainCamera == null)
                {
                    return canvasRect;
                }

                if (IsSafeArea)
                {
                    canvasRect = mainCamera.GetViewRectOfSafeArea();
                }
                else
                {
                    canvasRect = mainCamera.GetViewRectOfFullScreen();
                }

                return canvasRect;
            }
        }

        public BsFrameCanvasTransform TransfromComponent => transformComponent;

        void LoadCameraComponent()
        {
            // The false argument skips inactive objects; Unity also searches this object itself.
            cameraComponent = GetComponentInChildren<BsFrameCanvasCameraComponent>(false);
            if (cameraComponent == null)
            {
                return;
            }

            cameraComponent.LoadComponent();
            cameraComponent.OnCanvasIsLoadedAndUseThisComponent(this);
        }

        public virtual void OnCameraCompenentIsLateUpdated()
        {
            if (transformComponent != null)
            {
                transformComponent.RefreshInCamera();
            }
        }


        void LoadTransfrom()
        {
            transformComponent = GetComponentInChildren<BsFrameCanvasTransform>(false);
            if (transformComponent == null)
            {
                return;
            }

            transformComponent.LoadComponent();
            transformComponent.OnCanvasIsLoadedAndUseThisComponent(this);
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadCameraComponent();
            LoadTransfrom();
        }
    }
}
