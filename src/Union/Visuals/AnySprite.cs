using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Union.Common;

namespace Union.Visuals {

    /// <summary>
    /// This script is a component for a sprite-shaped rectangle on 3D world.
    /// <para>You can load a texture image to the sprite renderer directly, or through the shaders.</para>
    /// <para>You can pass in alpha channel value through the shaders which offer the multiply alpha mode of render.</para>
    /// <para>You can animate the sprite through the transparnecy, color tint, position, scale and the rotation.</para>
    /// <para>A simple HeadsUpDisplay management can assign parent and clip variables to control the siblings' display on the view.</para>
    /// <para>You can convert any images into a LODSprite, which will be batching to render.</para>
    /// </summary>
    [AddComponentMenu("Union/Sprites/Any Sprite (Editor only)")]
    public class AnySprite : PureCameraComponent {

        /// <summary>
        /// This script is a component for a sprite-shaped rectangle on 3D world.
        /// <para>You can load a texture image to the sprite renderer directly, or through the shaders.</para>
        /// <para>You can pass in alpha channel value through the shaders which offer the multiply alpha mode of render.</para>
        /// <para>You can animate the sprite through the transparnecy, color tint, position, scale and the rotation.</para>
        /// <para>A simple HeadsUpDisplay management can assign parent and clip variables to control the siblings' display on the view.</para>
        /// <para>You can convert any images into a LODSprite, which will be batching to render.</para>
        /// </summary>
        public AnySprite() {

        }

        #region PUBLIC_MEMBERS

        // Sprite-shape blurring status. No Shared as the blur effect is used very rarely that doesnt worth to put it to common vars of all AnySprite instance.
        [HideInInspector]
        /// <summary>
        /// Mark if the sprite are bluring through the FocusBlurCamera.
        /// </summary>
        public bool IsBluring;

        /// <summary>
        /// Mark if the sprite are invisible by the transparency if parent changed to transparent channel.
        /// </summary>
        public bool IsActiveByTransparency;

        /// <summary>
        /// The default render material.
        /// </summary>
        public Material DefaultMaterial;

        /// <summary>
        /// If the sprite are used as a LODSprite, this var will link to the LODSprite instance.
        /// </summary>
        public LODSprite LODSprite;

        /// <summary>
        /// Convenient var for quick pass in transparency value at the creating time of instance.
        /// <para>In case becasue the parent change maybe later than the instance creation, it may fail on the pass of the parent to pass the correct transparency value at a time.</para>
        /// </summary>
        public float TransparencyFirst = 1.0f;

        // Shared by the Recycler that clips the Icon in the progress bar.
        private bool mIsClipAligning;
        private float mClipAlignX;
        private float mClipAlignY;
        private bool mIsClipFitting;
        private Rect mClipOnViewRect = new Rect(0, 0, 0, 0);
        private Sprite mClippedSprite;

        // Blur shader var's. Blur should assign to FocusBlurCamera of MainCamera
        [HideInInspector]
        /// <summary>
        /// Offset position for checking the blur level. By default, it checks the blur level of the sprite's transform.position of (0, 0, 0) point. If sprite is children of a 3D object, but the object is out of camera, the sprite will not blur. Thus assign a offset position to keep bluring according position with parent, otherwise the sprite will be blured wrongly. 
        /// </summary>
        public Vector3 blurOffset = Vector3.zero;
        private FocusBlurCamera mBlurCamera;

        #endregion

        #region UPDATING_MEMBERS

        protected Shader currentShader;
        protected ShaderTypes currentShaderType;
        [HideInInspector]
        /// <summary>
        /// The Texture2D of textPack1 setting for the shader of texture converion in the runtime.
        /// </summary>
        public Texture2D shaderText1;
        [HideInInspector]
        /// <summary>
        /// The Texture2D of textPack2 setting for the shader of texture converion in the runtime or editing.
        /// </summary>
        public Texture2D shaderText2;

        [HideInInspector]
        /// <summary>
        /// MColor#1 of shader color setting in the runtime or editing.
        /// </summary>
        public Color shaderColor1 = new Color(1, 1, 1, 1);
        [HideInInspector]
        /// <summary>
        /// MColor#2 of shader color setting in the runtime or editing. In some shader method, It is used for overlay color.
        /// </summary>
        public Color shaderColor2 = new Color(1, 1, 1, 1);
        [HideInInspector]
        /// <summary>
        /// MColor#3 of shader color setting in the runtime or editing. Usually for HSB shader.
        /// </summary>
        public Color shaderColor3 = new Color(1, 1, 1, 1);
        [HideInInspector]
        /// <summary>
        /// MColor#4 of shader color setting in the runtime or editing. Usually for HSB shader.
        /// </summary>
        public Color shaderColor4 = new Color(1, 1, 1, 1);
        [HideInInspector]
        /// <summary>
        /// MColor#5 of shader color setting in the runtime or editing. Usually for HSB shader.
        /// </summary>
        public Color shaderColor5 = new Color(1, 1, 1, 1);

        /// <summary>
        /// The default ±10000 corners act as an effectively unbounded rect. This slot also serves
        /// as BlobLayer and as the MaskTex UV.
        /// </summary>
        [HideInInspector]
        /// <summary>
        /// MVector4#1 of shader color setting in the runtime or editing.
        /// </summary>
        public Vector4 shaderVector1 = new Vector4(-10000.0f, -10000.0f, 10000.0f, 10000.0f);
        [HideInInspector]
        /// <summary>
        /// MVector4#2 of shader color setting in the runtime or editing.
        /// </summary>
        public Vector4 shaderVector2 = new Vector4(-10000.0f, -10000.0f, 10000.0f, 10000.0f);
        [HideInInspector]
        /// <summary>
        /// MVector4#3 of shader color setting in the runtime or editing.
        /// </summary>
        public Vector4 shaderVector3 = new Vector4(-10000.0f, -10000.0f, 10000.0f, 10000.0f);
        [HideInInspector]
        /// <summary>
        /// MVector4#4 of shader color setting in the runtime or editing.
        /// </summary>
        public Vector4 shaderVector4 = new Vector4(-10000.0f, -10000.0f, 10000.0f, 10000.0f);

        protected MaterialPropertyBlock properties;
        protected Color mColor;

        #endregion

        #region PAINTERS_MEMBERS

        private bool areRenderersLoaded;
        protected SpriteRenderer mSpriteRenderer;
        protected Renderer mDefaultRenderer;

        #endregion

        #region TRANSPARENCY_MEMBERS

        protected float mLocalTransparency;
        protected float mTransparency;

        #endregion

        #region ACCESSORS

        /// <summary>
        /// Transparency value between 0 (invisible) and 1 (visible).
        /// </summary>
        public float Transparency {
            get {
                // A negative mTransparency is the "not computed yet" sentinel set at awake, on
                // reuse and by ResetTransparency. Reading the property resolves it lazily.
                if (mTransparency < 0.0f) RefreshTransparency();
                return mTransparency;
            }
            set { SetTransparency(value); }
        }

        /// <summary>
        /// Local transparency value between 0 (invisible) and 1 (visible).
        /// <para>This local transparency only affect the rendering of it's own for the final Transparency, instead of forward to it's children.</para>
        /// </summary>
        public float LocalTransparency {
            get {
                return mLocalTransparency;
            }
            set {
                SetLocalTransparency(value);
            }
        }

        /// <summary>
        /// The tint color to rendering the Sprite.
        /// </summary>
        public Color Color {
            get {
                return mColor;
            }
            set {
                SetColor(value);
            }
        }

        /// <summary>
        /// The renderer component of the sprite, which may be a renderer meshed with MeshRenderer, Mesh or TextMeshPro. 
        /// </summary>
        public Renderer Renderer {
            get {
                if (!areRenderersLoaded) ReloadRenderers();
                return mDefaultRenderer;
            }
        }

        /// <summary>
        /// The renderer component of the sprite, which is a SpriteRenderer.
        /// </summary>
        public SpriteRenderer SpriteRenderer {
            get {
                if (!areRenderersLoaded) ReloadRenderers();
                return mSpriteRenderer;
            }
        }

        /// <summary>
        /// The Texture2D from Sprite.texture, which using SpriteRenderer mode.
        /// </summary>
        public Texture2D SpriteTexture {
            get {
                if (Sprite == null) return null;
                return Sprite.texture;
            }
        }

        /// <summary>
        /// The Sprite asset, which using SpriteRenderer mode.
        /// </summary>
        public Sprite Sprite {
            get {
                if (!areRenderersLoaded) ReloadRenderers();
                if (mSpriteRenderer == null) return null;
                return mSpriteRenderer.sprite;
            }
            set {
                if (!areRenderersLoaded) ReloadRenderers();
                // Without a SpriteRenderer, assigning a sprite has no effect.
                if (mSpriteRenderer == null) return;
                mSpriteRenderer.sprite = value;
            }
        }

        /// <summary>
        /// The Meterial from Renderer.sharedMaterial. Both SpriteRenderer and the others may use it.
        /// <para>If there is no Renderer component, the DefaultMaterial is used instead.</para>
        /// </summary>
        public Material Material {
            get {
                Renderer renderer = Renderer;
                if (renderer == null) return DefaultMaterial;

                return renderer.sharedMaterial;
            }
            set {
                Renderer renderer = Renderer;
                // Without a renderer, the value is only kept as DefaultMaterial and no shader
                // check runs.
                if (renderer == null) { DefaultMaterial = value; return; }

                if (renderer.sharedMaterial == value) return;
                renderer.sharedMaterial = value;
                CheckShaderUpdatingForNewMaterial(false);
            }
        }

        /// <summary>
        /// The shader assigned to the new instance of Material.
        /// </summary>
        public Shader Shader {
            get {
                return currentShader;
            }
            set {
                if (currentShader == value) return;
                currentShader = value;
                currentShaderType = GetShaderTypeOfShader(currentShader);
                RebuildShader();
            }
        }

        /// <summary>
        /// The type of the current Shader assigned to the Material.
        /// </summary>
        public ShaderTypes ShaderType {
            get {
                LoadComponent();
                return currentShaderType;
            }
        }

        /// <summary>
        /// Return the type of the current Shader assigned to the Material without loading (for OnRecyclerIsReused useage)
        /// </summary>
        public ShaderTypes xShaderType {
            // This reads the cached type without LoadComponent, so it can be stale before the
            // component has loaded.
            get {
                return currentShaderType;
            }
        }

        /// <summary>
        /// For clipping view helper (Usually used by a container of the sprite)
        /// </summary>
        public Rect ClipOnViewRect {
            get {
                return mClipOnViewRect;
            }
        }

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Flush immediatly the dirtied properties (filling the MaterialPropertyBlock immediately). This may rudely call LoadComponent.
        /// </summary>
        public void Flush() {
            LoadComponent();
            OnAnySpriteIsFlushing();
        }

        /// <summary>
        /// It will be caught when Flush have been called.
        /// </summary>
        public virtual void OnAnySpriteIsFlushing() {
            // This resets the clip state to an empty rect, after which RefreshClipOnView is a
            // no-op until SetClipOnViewRect is called again. Overrides should call the base method
            // to keep that reset.
            mClipOnViewRect = new Rect(0, 0, 0, 0);
            mIsClipAligning = false;
            mClipAlignX = 0;
            mClipAlignY = 0;
            mIsClipFitting = false;
        }

        /// <summary>
        /// Partly copy an another AnySprite to fit in the target Rect on screen. Usually use in an Icon in the progress bar.
        /// </summary>
        /// <param name="other">The source sprite to copy</param>
        /// <param name="clipOnViewRect">The Target clipping Rect on World View</param>
        /// <param name="isFitting">Wether the source will be scaled to fit the clipped size.</param>
        /// <param name="isAligning">Wether the source to be forced to align</param>
        /// <param name="alignX">Align horizontally (-1.0 is left, 1.0 is right)</param>
        /// <param name="alignY">Align vertically (-1.0 is top, 1.0 is bottom)</param>
        public void CopySpriteClippedOnView(AnySprite other, Rect clipOnViewRect, bool isFitting = false, bool isAligning = false, float alignX = 0.0f, float alignY = 0.0f) {
            // Returns without change when the clip rect is empty or negative in size, or when
            // there is no source. A zeroed mClipOnViewRect therefore makes RefreshClipOnView do
            // nothing.
            if (clipOnViewRect.width <= 0.0f || clipOnViewRect.height <= 0.0f || other == null) return;
            LoadComponent();
            other.LoadComponent();

            // Use OrthoCameraSpriteMesh to correct the clipRect at first...
            if (!(MainCamera is OrthoCamera)) return;
            // Only an OrthoCamera is handled, because worldPos comes from its WorldToViewPoint.
            // With any other camera the sprite is left unchanged. The source must have a
            // SpriteRenderer with a sprite, since its texture and pixelsPerUnit are read below.
            OrthoCamera mainCamera = (OrthoCamera)MainCamera;

            Vector2 worldPos = mainCamera.WorldToViewPoint(other.transform.position);
            Texture2D texture = other.Sprite.texture;
            Vector2 centrality = Vector2.one / 2.0f;
            Vector2 sourceSize = new Vector2(texture.width, texture.height);
            // An AlphaJPGSprite reports its loaded size. That size replaces the texture size, so
            // the pixel rect is computed in those dimensions.
            AlphaJPGSprite jpgSprite = other.GetComponent<AlphaJPGSprite>(); if (jpgSprite != null) { sourceSize.x = jpgSprite.LoadedWidth; sourceSize.y = jpgSprite.LoadedHeight; }

            Vector2 orgScale;
            if (isFitting) {
                Vector2 viewToLeftTop = worldPos - clipOnViewRect.min;
                Vector2 rightBottomToView = clipOnViewRect.max - worldPos;

                // Fitting scales the copy so its half extent reaches the clip edge farthest from
                // the sprite centre, and never below 1. Example: a 200x100 px source at 100 px per
                // unit has half sizes of 1 x 0.5 units. With the centre 1.5 units from the far x
                // edge and 0.7 from the far y edge, the scales are 1.5 and 1.4.
                orgScale.x = Mathf.Max(1.0f, Mathf.Max(viewToLeftTop.x, rightBottomToView.x) / (sourceSize.x / 2.0f / other.Sprite.pixelsPerUnit));
                orgScale.y = Mathf.Max(1.0f, Mathf.Max(viewToLeftTop.y, rightBottomToView.y) / (sourceSize.y / 2.0f / other.Sprite.pixelsPerUnit));
                // Both axes take the larger of the two scales so the copy keeps its aspect ratio.
                // In the example above, both become 1.5.
                orgScale.x = orgScale.y = Mathf.Max(orgScale.x, orgScale.y);

                transform.localScale = new Vector3(orgScale.x, orgScale.y, 1);
            } else {
                orgScale = other.transform.localScale;
            }

            // Calculate the actural values from the clipped rectangle
            Vector2 orgRect = new Vector2(sourceSize.x * orgScale.x, sourceSize.y * orgScale.y) / other.Sprite.pixelsPerUnit;
            Vector2 orgHalfSize = new Vector2(orgRect.x * centrality.x, orgRect.y * centrality.y);
            Vector2 orgRectMin = worldPos - orgHalfSize;
            Vector2 orgRectMax = orgRectMin + orgRect;
            Vector2 orgRectBase = orgRectMin;
            if (orgRectMin.x < clipOnViewRect.xMin) orgRectMin.x = clipOnViewRect.xMin;
            if (orgRectMin.y < clipOnViewRect.yMin) orgRectMin.y = clipOnViewRect.yMin;
            if (orgRectMax.x > clipOnViewRect.xMax) orgRectMax.x = clipOnViewRect.xMax;
            if (orgRectMax.y > clipOnViewRect.yMax) orgRectMax.y = clipOnViewRect.yMax;
            Vector2 targetRect = orgRectMax - orgRectMin;

            Rect clippedRect; //targetRect coordinates recalculated through the clipOnViewRect
            clippedRect = new Rect();
            // World-unit trims are converted into texture pixels of the source. Example: an extent
            // 3 units wide over a 200 px source, trimmed by 0.75 on the left, gives x = 0.75 / 3 *
            // 200 = 50 px.
            clippedRect.x = ((orgRectMin.x - orgRectBase.x) / orgRect.x) * sourceSize.x;
            clippedRect.y = ((orgRectMin.y - orgRectBase.y) / orgRect.y) * sourceSize.y;
            clippedRect.width = (targetRect.x / orgRect.x) * sourceSize.x;
            clippedRect.height = (targetRect.y / orgRect.y) * sourceSize.y;

            if (isAligning) {
                Vector2 sourceMin = clippedRect.min;
                Vector2 sourceMax = clippedRect.max;
                Vector2 unusedMin = sourceMin - Vector2.zero;
                Vector2 unusedMax = sourceSize - sourceMax;

                if (alignX > 0.0f) {
                    // Aligning slides the source window inside the untrimmed margins while the
                    // window keeps its size. A positive value moves it toward the texture's
                    // minimum edge, a negative value toward its maximum edge. Example: x = 50 and
                    // width 100 on a 200 px source leave 50 px free on each side. alignX = 1 moves
                    // x to 0, and alignX = -1 moves x to 100.
                    sourceMin.x -= unusedMin.x * alignX;
                } else if (alignX < 0.0f) {
                    sourceMin.x += unusedMax.x * -alignX;
                }

                if (alignY > 0.0f) {
                    sourceMin.y -= unusedMin.y * alignY;
                } else if (alignY < 0.0f) {
                    sourceMin.y += unusedMax.y * -alignY;
                }
                clippedRect = new Rect(sourceMin, clippedRect.size);
            }

            Vector2 orgPivot;
            // When a sprite clips itself, the pivot is placed where the old centre falls inside
            // the clipped region, so the visible part stays where it was on screen. Copies from
            // another sprite are centred instead.
            if (other == this) {
                orgPivot = new Vector2((worldPos.x - orgRectMin.x) / targetRect.x, (worldPos.y - orgRectMin.y) / targetRect.y);
            } else {
                orgPivot = centrality;
            }
            // The new sprite is assigned before the previous clipped sprite is destroyed, so the
            // renderer never points at a destroyed sprite. Only sprites created here are
            // destroyed. The original asset is never touched.
            Sprite previousClippedSprite = mClippedSprite;
            mClippedSprite = Sprite.Create(texture, clippedRect, orgPivot);
            SpriteRenderer.sprite = mClippedSprite;
            Toolkit.DestroyObject(previousClippedSprite);
        }

        /// <summary>
        /// Fresh the clip on the view rect.
        /// </summary>
        public void RefreshClipOnView() {
            CopySpriteClippedOnView(this, mClipOnViewRect, mIsClipFitting, mIsClipAligning, mClipAlignX, mClipAlignY);
        }

        /// <summary>
        /// Set the clipping view rect.
        /// </summary>
        /// <param name="ViewRect">The Target clipping Rect on World View</param>
        /// <param name="isFitting">Wether the source will be scaled to fit the clipped size.</param>
        /// <param name="isAligning">Wether the source to be forced to align</param>
        /// <param name="alignX">Align horizontally (-1.0 is left, 1.0 is right)</param>
        /// <param name="alignY">Align vertically (-1.0 is top, 1.0 is bottom)</param>
        public void SetClipOnViewRect(Rect ViewRect, bool isFitting = false, bool isAligning = false, float alignX = 0.0f, float alignY = 0.0f) {
            // The align values are compared only while aligning, because CopySpriteClippedOnView
            // ignores them otherwise. A change in them alone then triggers no re-clip.
            if (mClipOnViewRect == ViewRect && isFitting == mIsClipFitting && isAligning == mIsClipAligning && (!isAligning || (alignX == mClipAlignX && alignY == mClipAlignY))) return;
            mClipOnViewRect = ViewRect;
            mIsClipFitting = isFitting;
            mIsClipAligning = isAligning;
            mClipAlignX = alignX;
            mClipAlignY = alignY;
            RefreshClipOnView();
        }

        /// <summary>
        /// Set the sprite's bluring enabled for FocusBlurCamera.
        /// </summary>
        /// <param name="enabled">Blur enable flag</param>
        public void SetBluring(bool enabled) {
            if (IsBluring == enabled) return;
            IsBluring = enabled;
            if (IsBluring) ResetCamera();
        }

        /// <summary>
        /// Set the blurOffset for calculating in OnAnySpriteIsFadingToBlur method.
        /// </summary>
        /// <param name="newOffset">new blurOffset</param>
        public void SetBluringOffset(Vector3 newOffset) {
            if (blurOffset == newOffset) return;
            blurOffset.Set(newOffset.x, newOffset.y, newOffset.z);
            if (IsBluring) ResetCamera();
        }

        private void ResetCamera() {
            if (IsBluring) {
                LoadComponent();
                if (IsBluring) {
                    // Blurring stays on only when the main camera is a FocusBlurCamera. Otherwise
                    // IsBluring is switched off, and UpdateCamera never reads an unset
                    // mBlurCamera.
                    if (mMainCamera is FocusBlurCamera) {
                        mBlurCamera = (FocusBlurCamera)mMainCamera;
                    } else {
                        IsBluring = false;
                    }
                }
            }
            if (IsBluring) RefreshOnLateUpdate();
        }

        /// <summary>
        /// Update to refresh the transform changed during the LateUpdate of MainCamera (Use in base.OnCameraIsLateUpdating)
        /// </summary>
        public void UpdateCamera() {
            if (IsBluring) {
                // The blur ratio is sampled at the position plus blurOffset, so a sprite parented
                // to a 3D object can follow that object's depth.
                float weight = mBlurCamera.GetBlurRatioAt(transform.position + blurOffset);
                OnAnySpriteIsFadingToBlur(weight);
            }
            // The late-update registration is dropped after one update. OnCameraIsLateUpdating
            // re-registers it each frame while blurring is on.
            transform.hasChanged = false;
            RemoveFromOnLateUpdate();
        }

        /// <summary>
        /// It will be caught when the camera is LookAt is regreshed.
        /// </summary>
        protected virtual void OnAnySpriteIsBillboarding() {
        }

        /// <summary>
        /// Object out of camera will no LateUpdate called. You can still receive the adjust call in the next frame for bluring effect.
        /// </summary>
        /// <param name="fadeValue">fading ratio 0.0f at far, 1.0f at near</param>
        protected virtual void OnAnySpriteIsFadingToBlur(float fadeValue) {
        }

        /// <summary>
        /// Called after the MainCamera created.
        /// </summary>
        protected override void OnCameraIsLoaded() {
            base.OnCameraIsLoaded();
            if (IsBluring) RefreshOnLateUpdate();
        }

        /// <summary>
        /// When LateUpdate of MainCamera is called, updated the blur level.
        /// </summary>
        public override void OnCameraIsLateUpdating() {
            base.OnCameraIsLateUpdating();
            if (IsBluring) RefreshOnLateUpdate();
        }
        #endregion

        #region SHADER_METHODS
        /// <summary>
        /// Load the shader by the Material
        /// </summary>
        private void LoadShader() {
            CheckShaderUpdatingForNewMaterial(true);
        }

        /// <summary>
        /// Recheck the Material if something changed.
        /// </summary>
        /// <param name="isForcedRebuilding"></param>
        public void CheckShaderUpdatingForNewMaterial(bool isForcedRebuilding) {
            LoadComponent();
            Material material = Material;
            if (material != null) {
                // Unless forced, a material whose shader is unchanged skips the rebuild. A null
                // material still rebuilds, which clears the shader state.
                if (currentShader == material.shader && !isForcedRebuilding) return;
                currentShader = material.shader;
                currentShaderType = GetShaderTypeOfShader(currentShader);
            }
            RebuildShader();
        }

        /// <summary>
        /// Recheck the Material and refresh the Shader with the default setting.
        /// </summary>
        public void xCheckShaderUpdatingForNewMaterial() {
            LoadComponent();
            Material material = Material;
            // Unlike CheckShaderUpdatingForNewMaterial, this never returns early and does not
            // assign currentShader back to the material.
            if (material != null) {
                currentShader = material.shader;
                currentShaderType = GetShaderTypeOfShader(currentShader);
            }

            // Force the default setting (as Dropped when the property update to keep in the renderer)
            if (SpriteRenderer != null) {
                // Clearing the MainTex override lets RefreshShaderTex fall back to the sprite's
                // texture.
                SetShaderTex(ShaderProps.MainTex, null);
                SetShaderColor(ShaderProps.Color, SpriteRenderer.color);
            }
            RefreshShader();
        }

        public static ShaderTypes GetShaderTypeOfShader(Shader shader) {
            // Unknown names, such as third-party shaders, fall back to Basic. Both mask shaders
            // map to Mask, but GetShaderOfShaderType returns only MaskSprite, so the round trip is
            // not exact.
            if (shader.name == "Union/BasicSprite") return ShaderTypes.Basic;
            else if (shader.name == "Union/ColorDodgeSprite") return ShaderTypes.ColorDodge;
            else if (shader.name == "Union/ClipOverlaySprite") return ShaderTypes.ClipOverlay;
            else if (shader.name == "Union/HSBSprite") return ShaderTypes.HSB;
            else if (shader.name == "Union/HSBShadow") return ShaderTypes.HSBShadow;
            else if (shader.name == "Union/DesaturatorSprite") return ShaderTypes.Desaturator;
            else if (shader.name == "Union/Combine2Sprite") return ShaderTypes.Combine2;
            else if (shader.name == "Union/MaskSprite" || shader.name == "Union/MaskColorStoreSprite") return ShaderTypes.Mask;
            else if (shader.name == "Union/SkewSprite") return ShaderTypes.Skew;
            else if (shader.name.StartsWith("TMPro")) return ShaderTypes.TextMeshPro;
            else if (shader.name.StartsWith("UI/Blur")) return ShaderTypes.GaussianBlur;
            else if (shader.name == "Union/TransparentUnlitMesh") return ShaderTypes.TransparentUnlitMesh;
            else if (shader.name == "Union/BlobMesh") return ShaderTypes.BlobMesh;
            else return ShaderTypes.Basic;
        }

        public static Shader GetShaderOfShaderType(ShaderTypes shaderType) {
            Shader newShader = null;
            switch (shaderType) {
                // Shader.Find returns null for shaders not included in the build. TextMeshPro and
                // GaussianBlur have no shader here, so they return null.
                case ShaderTypes.Basic: newShader = Shader.Find("Union/BasicSprite"); break;
                case ShaderTypes.ColorDodge: newShader = Shader.Find("Union/ColorDodgeSprite"); break;
                case ShaderTypes.ClipOverlay: newShader = Shader.Find("Union/ClipOverlaySprite"); break;
                case ShaderTypes.Desaturator: newShader = Shader.Find("Union/DesaturatorSprite"); break;
                case ShaderTypes.Combine2: newShader = Shader.Find("Union/Combine2Sprite"); break;
                case ShaderTypes.Mask: newShader = Shader.Find("Union/MaskSprite"); break;
                case ShaderTypes.Skew: newShader = Shader.Find("Union/SkewSprite"); break;
                case ShaderTypes.TextMeshPro: return null;
                case ShaderTypes.HSB: newShader = Shader.Find("Union/HSBSprite"); break;
                case ShaderTypes.HSBShadow: newShader = Shader.Find("Union/HSBShadow"); break;
                case ShaderTypes.GaussianBlur: return null;
                case ShaderTypes.TransparentUnlitMesh: newShader = Shader.Find("Union/TransparentUnlitMesh"); break;
                case ShaderTypes.BlobMesh: newShader = Shader.Find("Union/BlobMesh"); break;
            }
            return newShader;
        }

        /// <summary>
        /// Clean up the Shader assigned to the Material instance.
        /// </summary>
        public void ClearShader() {
            currentShader = null;
            currentShaderType = ShaderTypes.Basic;

            shaderText1 = null;
            shaderText2 = null;
        }

        /// <summary>
        /// Rebuild the characteristics of the Material.
        /// </summary>
        /// <param name="isEditing">It is in the Unity Editor mode.</param>
        public void RebuildShader(bool isEditing = false) {
            LoadComponent();
            Material material = Material;
            if (material == null) {
                // It should be no any Material or Shader assignments
                ClearShader();
                return;
            } else {
                // There is a Shader variable, assigned by the Inspector
                if (currentShader != null) material.shader = currentShader;

                // Initialize the material to a empty (without any images a loading time) state in case there is not any initial values.
                // Otherwise, uploading the shaderText1 or color setting (during the editing) or SpriteRenderer (when using the SpriteRenderer on Playing).
                if (Application.isPlaying) {
                    // In play mode the sprite's texture is stored as the MainTex override. In the
                    // editor the override is cleared instead, so nothing runtime-only gets
                    // serialized.
                    if (SpriteRenderer != null) {
                        if (Sprite != null) SetShaderTex(ShaderProps.MainTex, Sprite.texture);
                        // The current SpriteRenderer colour is copied into shaderColor1.
                        // RefreshShaderColor later writes it back to the same renderer.
                        SetShaderColor(ShaderProps.Color, SpriteRenderer.color);
                    }
                } else if (SpriteRenderer != null) {
                    SetShaderTex(ShaderProps.MainTex, null);
                    SetShaderColor(ShaderProps.Color, SpriteRenderer.color);
                }
            }
            RefreshShader();
        }

        protected bool IsUsingPropertiesBlock() {
            // The block is created lazily on first use, so the property writes that follow never
            // see a null block.
            if (properties == null) properties = new MaterialPropertyBlock();
            return true;
        }

        /// <summary>
        /// Render the Shader.
        /// </summary>
        protected void RefreshShader() {
            // TextMeshPro manages its own material, so nothing is pushed and the property block is
            // left unapplied.
            if (currentShaderType == ShaderTypes.TextMeshPro) return;

            // Every property is staged with false and the block is applied once at the end, which
            // avoids one SetPropertyBlock call per property.
            RefreshShaderTex(ShaderProps.MainTex, false);
            RefreshShaderColor(ShaderProps.Color, false);

            switch (currentShaderType) {
                case ShaderTypes.Basic:
                    break;
                case ShaderTypes.ColorDodge:
                    break;
                case ShaderTypes.ClipOverlay:
                    RefreshShaderColor(ShaderProps.ColorOverlay, false);
                    RefreshShaderVector4(ShaderProps.ClipRect, false);
                    break;
                case ShaderTypes.Desaturator:
                    RefreshShaderColor(ShaderProps.ColorOverlay, false);
                    break;
                case ShaderTypes.Combine2:
                    RefreshShaderTex(ShaderProps.BlendTex, false);
                    RefreshShaderFloat(ShaderProps.BlendAlpha, false);
                    break;
                case ShaderTypes.Mask:
                    RefreshShaderTexUV(ShaderProps.MainClip, false);
                    RefreshShaderTex(ShaderProps.MaskTex, false);
                    RefreshShaderTexUV(ShaderProps.MaskTex, false);
                    break;
                case ShaderTypes.Skew:
                    RefreshShaderFloat(ShaderProps.HorizontalSkew, false);
                    RefreshShaderFloat(ShaderProps.VerticalSkew, false);
                    break;
                case ShaderTypes.HSB:
                case ShaderTypes.HSBShadow:
                    RefreshShaderColor(ShaderProps.RC, false); // .shaderColor2
                    RefreshShaderColor(ShaderProps.GC, false); // .shaderColor3
                    RefreshShaderColor(ShaderProps.BC, false); // .shaderColor4
                    RefreshShaderColor(ShaderProps.SC, false); // .shaderColor5
                    break;
                case ShaderTypes.GaussianBlur:
                    RefreshShaderColor(ShaderProps.TintColor, false);
                    RefreshShaderFloat(ShaderProps.BlurSpacing, false);
                    RefreshShaderFloat(ShaderProps.BlurVibrancy, false);
                    break;
                case ShaderTypes.BlobMesh:
                    RefreshShaderVector4(ShaderProps.BlobLayer, false);
                    RefreshShaderVector4(ShaderProps.BlobColorEffects, false);
                    RefreshShaderVector4(ShaderProps.BlobMoveEffects, false);
                    RefreshShaderVector4(ShaderProps.BlobLerpColor, false);
                    break;
            }

            if (IsUsingPropertiesBlock()) {
                Renderer renderer = Renderer;
                if (renderer != null)
                    renderer.SetPropertyBlock(properties); // set MaterialPropertyBlock
            }
        }

        /// <summary>
        /// Set the Texture2D both pass to the Shader if using both main UV and additional UV.
        /// </summary>
        /// <param name="propType">The type of the property of the Texture2D</param>
        /// <param name="tex">The texture to be rendered</param>
        /// <param name="texUVOffset">The UV offset to be rendered with</param>
        /// <param name="texUVScale">The UV scale to be rendered with</param>
        public void SetShaderTex(ShaderProps propType, Texture2D tex, Vector2 texUVOffset, Vector2 texUVScale) {
            SetShaderTex(propType, tex);
            SetShaderTexUV(propType, texUVOffset, texUVScale);
        }

        /// <summary>
        /// Set the Texture2D only to be rendered with the Shader.
        /// </summary>
        /// <param name="propType">The type of the property of the Texture2D</param>
        /// <param name="tex">The texture to be rendered</param>
        public void SetShaderTex(ShaderProps propType, Texture2D tex) {
            switch (propType) {
                case ShaderProps.MainTex:
                    if (shaderText1 == tex) return;
                    shaderText1 = tex;
                    break;
                case ShaderProps.BlendTex:
                case ShaderProps.MaskTex:
                    if (shaderText2 == tex) return;
                    shaderText2 = tex;
                    break;
                default: throw new UnityException("Invalid property type for texture:" + propType);
            }
            RefreshShaderTex(propType, true);
        }

        /// <summary>
        /// Do refreshing the texture for the shader.
        /// </summary>
        /// <param name="propType">The type of the property of the Texture2D</param>
        /// <param name="isUpdatingPropertiesBlock">If you had already set all properties then call it  await to call. (Otherwise it will call the Renderer.SetPropertyBlock() once again)</param>
        public void RefreshShaderTex(ShaderProps propType, bool isUpdatingPropertiesBlock) {
            if (currentShaderType == ShaderTypes.TextMeshPro) return;

            string attribute = null;
            Texture2D tex = null;
            switch (propType) {
                case ShaderProps.MainTex:
                    attribute = "_MainTex";
                    tex = shaderText1;
                    // Without an explicit MainTex override, the sprite's own texture is used.
                    if (tex == null && Sprite != null) tex = Sprite.texture;
                    break;
                case ShaderProps.MaskTex:
                    attribute = "_MaskTex";
                    tex = shaderText2;
                    break;
                case ShaderProps.BlendTex:
                    attribute = "_BlendTex";
                    tex = shaderText2;
                    break;
                default: throw new UnityException("Invalid property type for texture:" + propType);
            }

            // Use the renderer MaterialPropertyBlock, rather than the shared Material.
            if (IsUsingPropertiesBlock()) {
                // A null texture is not written, so the block keeps any texture it already holds
                // for this attribute.
                if (tex != null) properties.SetTexture(attribute, tex);
                if (isUpdatingPropertiesBlock) {
                    Renderer renderer = Renderer;
                    if (renderer != null)
                        renderer.SetPropertyBlock(properties); // set MaterialPropertyBlock
                }
            } else {
                Material material = Material;
                if (material != null) {
                    if (tex != null) material.SetTexture(attribute, tex);
                }
            }
        }

        /// <summary>
        /// Get the Texture2D assigned to the Shader.
        /// </summary>
        /// <param name="propType">The type of the property of the Texture2D</param>
        /// <returns></returns>
        public Texture2D GetShaderTex(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.MainTex: return shaderText1;
                case ShaderProps.BlendTex:
                case ShaderProps.MaskTex: return shaderText2;
                default: throw new UnityException("Invalid property type for texture:" + propType);
            }
        }

        /// <summary>
        /// Set the Color for the Shader or PropertyBlock.
        /// </summary>
        /// <param name="propType">The type of the property of the Color</param>
        /// <param name="color">The color to be rendered by the Shader</param>
        public void SetShaderColor(ShaderProps propType, Color color) {
            switch (propType) {
                // Color and TintColor share shaderColor1, and ColorOverlay and RC share
                // shaderColor2.
                case ShaderProps.Color: if (shaderColor1 == color) return; shaderColor1 = color; break;
                case ShaderProps.ColorOverlay: if (shaderColor2 == color) return; shaderColor2 = color; break;
                case ShaderProps.RC: if (shaderColor2 == color) return; shaderColor2 = color; break;
                case ShaderProps.GC: if (shaderColor3 == color) return; shaderColor3 = color; break;
                case ShaderProps.BC: if (shaderColor4 == color) return; shaderColor4 = color; break;
                case ShaderProps.SC: if (shaderColor5 == color) return; shaderColor5 = color; break;
                case ShaderProps.TintColor: if (shaderColor1 == color) return; shaderColor1 = color; break;
                default: throw new UnityException("Invalid property type for color:" + propType);
            }
            RefreshShaderColor(propType, true);
        }

        /// <summary>
        /// Do refreshing the color for the shader.
        /// </summary>
        /// <param name="propType">The type of the property of the Color</param>
        /// <param name="isUpdatingPropertiesBlock">If you had already set all properties then call it  await to call. (Otherwise it will call the Renderer.SetPropertyBlock() once again)</param>
        public void RefreshShaderColor(ShaderProps propType, bool isUpdatingPropertiesBlock) {
            if (currentShaderType == ShaderTypes.TextMeshPro) return;

            string attribute = null;
            Color color = new Color(1, 1, 1, 1);
            switch (propType) {
                case ShaderProps.Color:
                    attribute = "_Color";
                    color = shaderColor1;
                    // With a SpriteRenderer, the main tint goes straight to SpriteRenderer.color
                    // and never into the property block or material.
                    if (SpriteRenderer != null) { //Sprite Renderer
                        mSpriteRenderer.color = color;
                        return;
                    }
                    break;
                case ShaderProps.ColorOverlay: attribute = "_ColorOverlay"; color = shaderColor2; break;
                case ShaderProps.RC: attribute = "_RC"; color = ConvertHSBSpriteColorToShader(shaderColor2, ShaderProps.RC); break;
                case ShaderProps.GC: attribute = "_GC"; color = ConvertHSBSpriteColorToShader(shaderColor3, ShaderProps.GC); break;
                case ShaderProps.BC: attribute = "_BC"; color = ConvertHSBSpriteColorToShader(shaderColor4, ShaderProps.BC); break;
                // For SC, the stored shaderColor5 is sent as is.
                case ShaderProps.SC: attribute = "_SC"; color = ConvertHSBSpriteColorToShader(shaderColor5, ShaderProps.SC); color = shaderColor5; break; //Offset will be pass with color
                case ShaderProps.TintColor: attribute = "_TintColor"; color = shaderColor1; break;
                default: throw new UnityException("Invalid property type for color:" + propType);
            }

            if (IsUsingPropertiesBlock()) {
                properties.SetColor(attribute, color);
                if (isUpdatingPropertiesBlock) {
                    Renderer renderer = Renderer;
                    if (renderer != null)
                        renderer.SetPropertyBlock(properties, 0); // set MaterialPropertyBlock
                }
            } else {
                Material material = Material;
                if (material != null) {
                    material.SetColor(attribute, color);
                }
            }
        }

        /// <summary>
        /// Get the Color setting assigned to the Shader.
        /// </summary>
        /// <param name="propType">The type of the property of the Color</param>
        /// <returns></returns>
        public Color GetShaderColor(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.Color: return shaderColor1;
                case ShaderProps.ColorOverlay: return shaderColor2;
                case ShaderProps.RC: return shaderColor2;
                case ShaderProps.GC: return shaderColor3;
                case ShaderProps.BC: return shaderColor4;
                case ShaderProps.SC: return shaderColor5;
                case ShaderProps.TintColor: return shaderColor1;
                default: throw new UnityException("Invalid property type for color:" + propType);
            }
        }

        /// <summary>
        /// Set the Vector4 setting for the Shader or the PropertyBlock.
        /// </summary>
        /// <param name="propType">The type of the property</param>
        /// <param name="pos">Position of the Vector4</param>
        /// <param name="size">Size of the Vector4</param>
        public void SetShaderVector4(ShaderProps propType, Vector2 pos, Vector2 size) {
            // Position and size are stored as min and max corners. Example: pos (10, 20) with size
            // (30, 40) gives (10, 20, 40, 60).
            SetShaderVector4(propType, new Vector4(pos.x, pos.y, pos.x + size.x, pos.y + size.y));
        }

        /// <summary>
        /// Set the Vector4 setting for the Shader or the PropertyBlock.
        /// </summary>
        /// <param name="propType">The type of the property</param>
        /// <param name="vector">The Vector4 setting to the Shader</param>
        public void SetShaderVector4(ShaderProps propType, Vector4 vector) {
            switch (propType) {
                case ShaderProps.ClipRect: if (shaderVector1 == vector) return; shaderVector1 = vector; break;
                case ShaderProps.BlobLayer: if (shaderVector1 == vector) return; shaderVector1 = vector; break;
                case ShaderProps.BlobColorEffects: if (shaderVector2 == vector) return; shaderVector2 = vector; break;
                case ShaderProps.BlobMoveEffects: if (shaderVector3 == vector) return; shaderVector3 = vector; break;
                case ShaderProps.BlobLerpColor: if (shaderVector4 == vector) return; shaderVector4 = vector; break;
                default: throw new UnityException("Invalid property type for vector4:" + propType);
            }
            RefreshShaderVector4(propType, true);
        }

        /// <summary>
        /// Do refreshing the vector4 for the shader.
        /// </summary>
        /// <param name="propType">The type of the property</param>
        /// <param name="isUpdatingPropertiesBlock">If you had already set all properties then call it  await to call. (Otherwise it will call the Renderer.SetPropertyBlock() once again)</param>
        public void RefreshShaderVector4(ShaderProps propType, bool isUpdatingPropertiesBlock) {
            if (currentShaderType == ShaderTypes.TextMeshPro) return;
            string attribute = null;
            Vector4 vector = new Vector4(-10000, -10000, 10000, 10000);
            switch (propType) {
                case ShaderProps.ClipRect: attribute = "_ClipRect"; vector = shaderVector1; break;
                case ShaderProps.BlobLayer: attribute = "_Layer"; vector = shaderVector1; break;
                case ShaderProps.BlobColorEffects: attribute = "_ColorEffects"; vector = shaderVector2; break;
                case ShaderProps.BlobMoveEffects: attribute = "_MoveEffects"; vector = shaderVector3; break;
                case ShaderProps.BlobLerpColor: attribute = "_LerpColor"; vector = shaderVector4; break;
                default: throw new UnityException("Invalid property type for vector4:" + propType);
            }

            // Use the renderer MaterialPropertyBlock, rather than the shared Material.
            if (IsUsingPropertiesBlock()) {
                properties.SetVector(attribute, vector);
                if (isUpdatingPropertiesBlock) {
                    Renderer renderer = Renderer;
                    if (renderer != null) renderer.SetPropertyBlock(properties);
                }
            } else {
                Material material = Material;
                if (material != null) material.SetVector(attribute, vector);
            }
        }

        /// <summary>
        /// Get the Vector4 setting from the Shader
        /// </summary>
        /// <param name="propType">The type of the property</param>
        /// <returns></returns>
        public Vector4 GetShaderVector4(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.ClipRect: return shaderVector1;
                case ShaderProps.BlobLayer: return shaderVector1;
                case ShaderProps.BlobColorEffects: return shaderVector2;
                case ShaderProps.BlobMoveEffects: return shaderVector3;
                case ShaderProps.BlobLerpColor: return shaderVector4;
                default: throw new UnityException("Invalid property type for rect:" + propType);
            }
        }

        /// <summary>
        /// Set the single float property for the Shader or the PropertyBlock.
        /// </summary>
        /// <param name="propType">The type of the Shader property</param>
        /// <param name="value">The float value to be set up</param>
        public void SetShaderFloat(ShaderProps propType, float value) {
            switch (propType) {
                // BlendAlpha, HorizontalSkew and BlurSpacing all live in shaderVector2.x, and
                // VerticalSkew and BlurVibrancy in shaderVector2.y. Which one is meaningful
                // depends on the current shader type.
                case ShaderProps.BlendAlpha: if (shaderVector2.x == value) return; shaderVector2.x = value; break;
                case ShaderProps.HorizontalSkew: if (shaderVector2.x == value) return; shaderVector2.x = value; break;
                case ShaderProps.VerticalSkew: if (shaderVector2.y == value) return; shaderVector2.y = value; break;
                case ShaderProps.BlurSpacing: if (shaderVector2.x == value) return; shaderVector2.x = value; break;
                case ShaderProps.BlurVibrancy: if (shaderVector2.y == value) return; shaderVector2.y = value; break;
                default: throw new UnityException("Invalid property type for value:" + propType);
            }
            RefreshShaderFloat(propType, true);
        }

        /// <summary>
        /// Do refreshing the single float value for the shader.
        /// </summary>
        /// <param name="propType">The type of the Shader property</param>
        /// <param name="isUpdatingPropertiesBlock">If you had already set all properties then call it  await to call. (Otherwise it will call the Renderer.SetPropertyBlock() once again)</param>
        public void RefreshShaderFloat(ShaderProps propType, bool isUpdatingPropertiesBlock) {
            if (currentShaderType == ShaderTypes.TextMeshPro) return;
            string attribute = null;
            float value = 0.0f;
            switch (propType) {
                case ShaderProps.BlendAlpha: attribute = "_BlendAlpha"; value = shaderVector2.x; break;
                case ShaderProps.HorizontalSkew: attribute = "_HorizontalSkew"; value = shaderVector2.x; break;
                case ShaderProps.VerticalSkew: attribute = "_VerticalSkew"; value = shaderVector2.y; break;
                case ShaderProps.BlurSpacing: attribute = "_Size"; value = shaderVector2.x; break;
                case ShaderProps.BlurVibrancy: attribute = "_Vibrancy"; value = shaderVector2.y; break;
                default: throw new UnityException("Invalid property type for value:" + propType);
            }

            // Use the renderer MaterialPropertyBlock, rather than the shared Material.
            if (IsUsingPropertiesBlock()) {
                properties.SetFloat(attribute, value);
                if (isUpdatingPropertiesBlock) {
                    Renderer renderer = Renderer;
                    if (renderer != null) renderer.SetPropertyBlock(properties);
                }
            } else {
                Material material = Material;
                if (material != null) material.SetFloat(attribute, value);
            }
        }

        /// <summary>
        /// Get the single float value from the Shader.
        /// </summary>
        /// <param name="propType">The type of the Shader property</param>
        /// <returns></returns>
        public float GetShaderFloat(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.BlendAlpha: return shaderVector2.x;
                case ShaderProps.HorizontalSkew: return shaderVector2.x;
                case ShaderProps.VerticalSkew: return shaderVector2.y;
                case ShaderProps.BlurSpacing: return shaderVector2.x;
                case ShaderProps.BlurVibrancy: return shaderVector2.y;
                default: throw new UnityException("Invalid property type for value:" + propType);
            }
        }

        /// <summary>
        /// Set the Texture2D UV property together for the Shader or the PropertyBlock.
        /// </summary>
        /// <param name="propType">The type of the Texture2D property</param>
        /// <param name="texUVOffset">The UV offset</param>
        /// <param name="texUVScale">The UV scale</param>
        public void SetShaderTexUV(ShaderProps propType, Vector2 texUVOffset, Vector2 texUVScale) {
            switch (propType) {
                case ShaderProps.MaskTex:
                    // The MaskTex UV shares shaderVector1 with ClipRect and BlobLayer, so setting
                    // any one of these overwrites the others.
                    if (shaderVector1.z == texUVOffset.x && shaderVector1.w == texUVOffset.y && shaderVector1.x == texUVScale.x && shaderVector1.y == texUVScale.y) return;
                    shaderVector1.x = texUVScale.x; shaderVector1.y = texUVScale.y;
                    shaderVector1.z = texUVOffset.x; shaderVector1.w = texUVOffset.y;
                    break;
                case ShaderProps.MainClip:
                    // The MainClip UV shares shaderVector2 with the float properties and
                    // BlobColorEffects.
                    if (shaderVector2.z == texUVOffset.x && shaderVector2.w == texUVOffset.y && shaderVector2.x == texUVScale.x && shaderVector2.y == texUVScale.y) return;
                    shaderVector2.x = texUVScale.x; shaderVector2.y = texUVScale.y;
                    shaderVector2.z = texUVOffset.x; shaderVector2.w = texUVOffset.y;
                    break;
                default: throw new UnityException("Invalid property type for vector2:" + propType);
            }
            RefreshShaderTexUV(propType, true);
        }

        /// <summary>
        /// Do refreshing the Texture2D UV property together for the shader.
        /// </summary>
        /// <param name="propType">The type of the Texture2D property</param>
        /// <param name="isUpdatingPropertiesBlock">If you had already set all properties then call it  await to call. (Otherwise it will call the Renderer.SetPropertyBlock() once again)</param>
        public void RefreshShaderTexUV(ShaderProps propType, bool isUpdatingPropertiesBlock) {
            if (currentShaderType == ShaderTypes.TextMeshPro) return;

            string attribute = null;
            Vector2 offset = Vector2.zero;
            Vector2 scale = Vector2.one;
            switch (propType) {
                case ShaderProps.MaskTex:
                    attribute = "_MaskTex";
                    scale = new Vector2(shaderVector1.x, shaderVector1.y);
                    offset = new Vector2(shaderVector1.z, shaderVector1.w);
                    break;
                case ShaderProps.MainClip:
                    attribute = "_MainClip";
                    scale = new Vector2(shaderVector2.x, shaderVector2.y);
                    offset = new Vector2(shaderVector2.z, shaderVector2.w);
                    break;
                default: throw new UnityException("Invalid property type for vector2:" + propType);
            }

            if (IsUsingPropertiesBlock()) {
                // The shader receives one "_ST" vector: scale in xy, offset in zw. This matches
                // how shaderVector1 and shaderVector2 store it.
                properties.SetVector(attribute + "_ST", new Vector4(scale.x, scale.y, offset.x, offset.y));
                if (isUpdatingPropertiesBlock) {
                    Renderer renderer = Renderer;
                    if (renderer != null) renderer.SetPropertyBlock(properties);
                }
            } else {
                Material material = Material;
                if (material != null) {
                    material.SetTextureOffset(attribute, offset);
                    material.SetTextureScale(attribute, scale);
                }
            }
        }

        /// <summary>
        /// Get the Texture2D UV Offset property from the Shader
        /// </summary>
        /// <param name="propType">The type of the Texture2D property</param>
        /// <returns></returns>
        public Vector2 GetShaderTexUVOffset(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.MaskTex: return new Vector2(shaderVector1.z, shaderVector1.w);
                case ShaderProps.MainClip: return new Vector2(shaderVector2.z, shaderVector2.w);
                default: throw new UnityException("Invalid property type for rect:" + propType);
            }
        }

        /// <summary>
        /// Get the Texture2D UV Scale property from the Shader
        /// </summary>
        /// <param name="propType">The type of the Texture2D property</param>
        /// <returns></returns>
        public Vector2 GetShaderTexUVScale(ShaderProps propType) {
            switch (propType) {
                case ShaderProps.MaskTex: return new Vector2(shaderVector1.x, shaderVector1.y);
                case ShaderProps.MainClip: return new Vector2(shaderVector2.x, shaderVector2.y);
                default: throw new UnityException("Invalid property type for rect:" + propType);
            }
        }

        /// <summary>
        /// Get the color from the HSBSprite Shader setting and the input color.
        /// </summary>
        /// <param name="color">The source sample color from Texture2D</param>
        /// <returns></returns>
        public Color GetHSBSpritePixel(Color color) {
            Color RC = GetShaderColor(ShaderProps.RC);
            Color GC = GetShaderColor(ShaderProps.GC);
            Color BC = GetShaderColor(ShaderProps.BC);
            Color SC = GetShaderColor(ShaderProps.SC);
            // Each output channel is the dot product of a row's rgb with the input rgb, plus that
            // row's stored alpha minus 0.5. The stored alpha is the signed value, not the shader
            // one. Example: RC = (1, 0, 0, 0.75) with input r = 0.4 gives r = 0.4 + 0.25 = 0.65.
            // An alpha of 0.5 adds nothing.
            return new Color(
                RC.r * color.r + RC.g * color.g + RC.b * color.b + (RC.a - 0.5f),
                GC.r * color.r + GC.g * color.g + GC.b * color.b + (GC.a - 0.5f),
                BC.r * color.r + BC.g * color.g + BC.b * color.b + (BC.a - 0.5f)
            );
        }

        /// <summary>
        /// Get the shader color by HSBSprite Shader. Usually be used during the Inspector is editing.
        /// </summary>
        /// <param name="color">The AnySprite.HSBSpriteColor of the Color type</param>
        /// <param name="propType">The RC, GC, BC or SC of the Shader property</param>
        /// <returns></returns>
        public static Color ConvertHSBSpriteColorToShader(Color color, ShaderProps propType) {
            // The RC, GC and BC rows keep their rgb weights and convert only alpha, which is the
            // signed offset. SC converts all four channels. The inverse is
            // ConvertShaderToHSBSpriteColor, and other property types pass through unchanged.
            if (propType == ShaderProps.RC || propType == ShaderProps.GC || propType == ShaderProps.BC)
                return new Color(color.r, color.g, color.b, ConvertSignedAlphaToShader(color.a));
            else if (propType == ShaderProps.SC)
                return new Color(ConvertSignedAlphaToShader(color.r), ConvertSignedAlphaToShader(color.g), ConvertSignedAlphaToShader(color.b), ConvertSignedAlphaToShader(color.a));
            else return color;
        }

        /// <summary>
        /// Convert the Shader setting to the HSBSprite Shader. Usually be used during the Editor is editing.
        /// </summary>
        /// <param name="color">The shader color</param>
        /// <param name="propType">The RC, GC, BC or SC of the Shader property</param>
        /// <returns></returns>
        public static Color ConvertShaderToHSBSpriteColor(Color color, ShaderProps propType) {
            if (propType == ShaderProps.RC || propType == ShaderProps.GC || propType == ShaderProps.BC)
                return new Color(color.r, color.g, color.b, ConvertShaderToSignedAlpha(color.a));
            else if (propType == ShaderProps.SC)
                return new Color(ConvertShaderToSignedAlpha(color.r), ConvertShaderToSignedAlpha(color.g), ConvertShaderToSignedAlpha(color.b), ConvertShaderToSignedAlpha(color.a));
            else return color;
        }

        public static float ConvertSignedAlphaToShader(float a) {
            // The halves of the 0..1 range swap places, so the signed midpoint 0.5 becomes 0.
            // Examples: 0.75 becomes 0.25, 0.25 becomes 0.75, and 1.0 becomes 0.5. Signed 0 also
            // becomes 0.5, so 0 and 1 land on the same shader value.
            if (a >= 0.5f) return a - 0.5f;
            else return a + 0.5f;
        }

        public static float ConvertShaderToSignedAlpha(float a) {
            // This undoes ConvertSignedAlphaToShader. Examples: 0.25 becomes 0.75, 0 becomes 0.5,
            // and 0.5 becomes 1.0. Because 0.5 maps back to 1, a signed alpha of 0 comes back as
            // 1.
            if (a <= 0.5f) return a + 0.5f;
            else return a - 0.5f;
        }
        #endregion

        #region PAINTERS_METHODS

        private void AwakePainters() {
            ReloadRenderers();
            // The tint starts from the serialized shaderColor1, so the Color property matches the
            // inspector value after awake.
            mColor = GetShaderColor(ShaderProps.Color);
        }

        private void LoadPainters() {
        }

        /// <summary>
        /// Search the local Renderer of SpriteRenderer component.
        /// </summary>
        public void ReloadRenderers() {
            areRenderersLoaded = true;
            // GetComponent<Renderer> also finds a SpriteRenderer, so both fields can point at the
            // same component. The flag is set even if nothing is found, so there is no re-search
            // until ReloadRenderers or SetRenderer runs again.
            this.mDefaultRenderer = this.GetComponent<Renderer>();
            this.mSpriteRenderer = this.GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Set the RGBA tint color of the Sprite.
        /// </summary>
        /// <param name="color">RGBA tint color</param>
        public void SetColor(Color color) {
            LoadComponent();
            // Exact per-channel equality means an identical colour causes no refresh of this
            // sprite or its children.
            if (mColor.r == color.r && mColor.g == color.g && mColor.b == color.b && mColor.a == color.a) return;
            mColor.r = color.r;
            mColor.g = color.g;
            mColor.b = color.b;
            mColor.a = color.a;
            RefreshTransparencyOnChildren();
            OnAnySpriteIsChangedTransparency();
        }

        /// <summary>
        /// Refreshing all paints for the Shader or renderer after changing the Renderer.
        /// </summary>
        public void RefreshPainters() {
            LoadComponent();
            OnAnySpriteIsChangedTransparency();
        }

        private void RefreshColorAndTransparencyOnPainters() {
            LoadComponent();
            // While the value is still unresolved, the transparency is computed first.
            // RefreshTransparency calls back here through OnAnySpriteIsChangedTransparency with a
            // resolved value, so the colour is applied exactly once.
            if (mTransparency < 0.0f) {
                RefreshTransparency();
                return;
            }
            Color color = mColor;
            // Only in play mode is the alpha multiplied by transparency. In the editor the tint is
            // written as set, so serialized colours are not faded.
            if (Application.isPlaying) {
                color.a *= mTransparency;
            }
            SetShaderColor(ShaderProps.Color, color);
        }

        protected void SetRenderer(Renderer renderer) {
            // The runtime type is checked because a SpriteRenderer passed as a Renderer would
            // otherwise bind this overload and leave mSpriteRenderer stale.
            if (renderer is SpriteRenderer) { SetRenderer((SpriteRenderer)renderer); return; }
            mDefaultRenderer = renderer;
            RefreshPainters();
        }

        protected void SetRenderer(SpriteRenderer renderer) {
            mDefaultRenderer = renderer;
            mSpriteRenderer = renderer;
            RefreshPainters();
        }

        #endregion

        #region HEADSUP_DISPLAY_METHODS

        // For HeadsUpDisplay management
        private Transform mParentT;
        private AnySprite mParent;
        /// <summary>
        /// Get the parent of it's based on the head-up-display controling.
        /// </summary>
        public AnySprite Parent {
            get {
                if (transform.parent == null) {
                    mParentT = null;
                    mParent = null;
                    return null;
                }
                // The parent is cached by transform identity and looked up again only after
                // reparenting.
                if (mParentT != null && mParentT == transform.parent) return mParent;
                mParentT = transform.parent;
                mParent = LoadComponent<AnySprite>(mParentT);
                return mParent;
            }
        }

        // Children list
        private List<Transform> mChildrenT = new List<Transform>();
        private List<AnySprite> mChildren = new List<AnySprite>();
        /// <summary>
        /// Get the children want to display.
        /// </summary>
        public List<AnySprite> Children {
            get {
                // The cache is reused only when the child count matches and every child is the
                // same transform in the same order. Any reorder, insert or removal triggers a full
                // rebuild. With no children the loop never runs, so the empty lists are simply
                // cleared again.
                if (transform.childCount == mChildrenT.Count) {
                    for (int i = 0; i < transform.childCount; i++) {
                        if (transform.GetChild(i) != mChildrenT[i]) break;
                        if (i == transform.childCount - 1) return mChildren;
                    }
                }
                mChildrenT.Clear(); mChildren.Clear();
                for (int i = 0; i < transform.childCount; i++) {
                    Transform childT = transform.GetChild(i);
                    mChildrenT.Add(childT);

                    AnySprite child = LoadComponent<AnySprite>(childT);
                    mChildren.Add(child);
                }
                return mChildren;
            }
        }

        #endregion

        #region TRANSPARENCY_METHODS

        private void AwakeTransparency() {
            mTransparency = -1.0f;
            mLocalTransparency = TransparencyFirst;
        }

        /// <summary>
        /// Reset the tranparency, usually together with changing parent. 
        /// </summary>
        public void ResetTransparency() {
            mTransparency = -1.0f;
            RefreshTransparency();
        }

        /// <summary>
        /// Set local transparency without influence parent back. (-parent * color.a) / parent == -? like -1 * 1 / 1 == -1 (ultimately become visible)
        /// </summary>
        /// <param name="localTransparency"></param>
        public void SetLocalTransparency(float localTransparency) {
            // The value is clamped before comparing, so out-of-range input that clamps to the
            // current value causes no refresh.
            if (localTransparency < 0.0f) localTransparency = 0.0f;
            else if (localTransparency > 1.0f) localTransparency = 1.0f;
            if (mLocalTransparency == localTransparency) return;
            mLocalTransparency = localTransparency;
            RefreshTransparency();
        }

        /// <summary>
        /// Set absolute transparency. (If parent is being half means 100% this will be 200%, so it is better to do on the last part)
        /// </summary>
        /// <param name="transparency"></param>
        public void SetTransparency(float transparency) {
            // The requested value is divided by the parent value so that the effective result
            // matches the request. Example: with a parent value of 0.5, a request of 0.4 stores a
            // local value of 0.8. A request of 0.8 would need 1.6, is clamped to 1, and ends up at
            // 0.5. With a parent value of 0, the request is stored unchanged as the local value.
            float parentValue = GetParentTransparency();
            if (parentValue > 0.0f) transparency /= parentValue;

            SetLocalTransparency(transparency);
        }

        /// <summary>
        /// Only get the effective transparency alpha value through the shader.
        /// </summary>
        /// <returns></returns>
        public float GetTransparencyValue() {
            return mTransparency;
        }

        /// <summary>
        /// Get the parent alpha value only.
        /// </summary>
        /// <returns></returns>
        protected float GetParentTransparency() {
            float parentValue = 1.0f;
            AnySprite parent = Parent;
            if (parent != null) {
                // A parent that has not computed its value yet (-1) is refreshed first, so the
                // sentinel is never multiplied in.
                if (parent.mTransparency < 0.0f) parent.RefreshTransparency();
                parentValue = parent.mTransparency * parent.Color.a;
            }
            return parentValue;
        }

        /// <summary>
        /// Totally refreshing the alpha value.
        /// </summary>
        public void RefreshTransparency() {
            RefreshTransparency(GetParentTransparency());
        }

        /// <summary>
        /// Refreshing alpha value through the parent's alpha value if it changed during runtime.
        /// </summary>
        /// <param name="parentValue">Parent alpha value</param>
        protected void RefreshTransparency(float parentValue) {
            // The effective value is the local value times the parent's transparency times the
            // parent's tint alpha. Example: parent transparency 0.8 and alpha 0.5 give a parent
            // value of 0.4. A local value of 0.5 then gives 0.2. The result is clamped to 0..1.
            float transparency = mLocalTransparency * parentValue;
            if (transparency < 0.0f) transparency = 0.0f;
            else if (transparency > 1.0f) transparency = 1.0f;
            // An unchanged value stops the recursion here, so children are only revisited when
            // this node actually changes. Resetting mTransparency to -1 beforehand forces a full
            // pass, because a clamped result is never negative.
            if (mTransparency == transparency) return;

            LoadComponent();
            mTransparency = transparency;

            // With this flag, a value of exactly 0 deactivates the GameObject and anything above 0
            // reactivates it.
            if (IsActiveByTransparency) {
                if (mTransparency > 0.0f) gameObject.SetActive(true); else gameObject.SetActive(false);
            }

            // Recursive children
            RefreshTransparencyOnChildren();
            OnAnySpriteIsChangedTransparency();
        }

        private void RefreshTransparencyOnChildren() {
            List<AnySprite> children = Children;
            for (int i = 0; i < children.Count; i++) {
                AnySprite child = children[i];
                // Entries may be null, and those children are skipped.
                if (child == null) continue;
                // Children receive this node's transparency times its tint alpha. This is why
                // SetColor also pushes to the children even though only the colour changed.
                child.RefreshTransparency(mTransparency * Color.a);
            }
        }

        /// <summary>
        /// Call when the transparency value has been changed. (Except the child transparency over flow 1.0)
        /// </summary>
        public virtual void OnAnySpriteIsChangedTransparency() {
            RefreshColorAndTransparencyOnPainters();
        }

        #endregion

        #region RECYCLER_EVENT_METHODS

        /// <summary>
        /// Called when create a new recycling instance in the sprites.
        /// </summary>
        public virtual void OnRecyclerIsCreated() {
        }

        /// <summary>
        /// Called when a new recycling instance in the sprites is ready to be existed.
        /// </summary>
        public virtual void OnRecyclerIsReused() {
            // Reset to the sentinel so the painter refresh recomputes transparency from the
            // current parent. A value left over from the previous use could otherwise
            // short-circuit the equality check.
            mTransparency = -1.0f;
            mLocalTransparency = TransparencyFirst;
            ResetCamera();

            // Refresh the Renderer component and shader
            RefreshPainters();

            // Refreshing the transparency to be shown
            RefreshTransparency();
        }

        /// <summary>
        /// Called when a recycling instance in the sprites will be put to rest.
        /// </summary>
        public virtual void OnRecyclerIsRecycled() {
        }

        #endregion

        #region LOADABLE_METHODS

        protected override void OnComponentIsAwaking() {
            base.OnComponentIsAwaking();
            AwakePainters();
            AwakeTransparency();
        }

        protected override void OnComponentIsLoading() {
            base.OnComponentIsLoading();
            LoadPainters();
            LoadShader();
            // The initial transparency is computed here, after the shader is loaded. With
            // IsActiveByTransparency and a zero result, this deactivates the object before its
            // first render.
            RefreshTransparency(); // Set GO.SetActive(false) at first

            // For LODSprite before rendering by batch rending.
            if (LODSprite != null) LODSprite.OnSourceSpriteIsLoaded(this);
        }
        #endregion

        /// <summary>
        /// Default layer name
        /// </summary>
        public static string DefaultLayerName = "Default";
        /// <summary>
        /// Full image post fix name for resizing
        /// </summary>
        private static string _textureResizingOriginalImageSuffix = ".xfull";
        /// <summary>
        /// Meta extension name
        /// </summary>
        private static string _textureResizingMetaExt = ".meta";
        /// <summary>
        /// JPG extension name
        /// </summary>
        private static string _textureResizingJPGExt = ".jpg";
        /// <summary>
        /// PNG extension name
        /// </summary>
        private static string _textureResizingPNGExt = ".png";
        /// <summary>
        /// LOD image post fix name
        /// </summary>
        private static string _textureResizingLODImageSuffix = ".xlod";

        /// <summary>
        /// ShaderProps for UVs and, Colors, Textures
        /// </summary>
        public enum ShaderProps {
            /// <summary>
            /// The explicit numbers keep serialized values stable, because Unity stores enums as
            /// integers. Renumbering would change saved assets.
            /// </summary>
            MainTex = 0,
            Color = 1,
            ColorOverlay = 2,
            ClipRect = 3,

            BlendTex = 4,
            BlendAlpha = 5,

            MaskTex = 6,
            MainClip = 7,

            HorizontalSkew = 8,
            VerticalSkew = 9,

            RC = 10,
            GC = 11,
            BC = 12,
            SC = 13,

            TintColor = 14,
            BlurSpacing = 15,
            BlurVibrancy = 16,
            /// <summary>
            /// GradentColor is handled by no setter or refresher here, and passing it to them
            /// throws.
            /// </summary>
            GradentColor = 17,
            BlobLayer = 18,
            BlobColorEffects = 19,
            BlobMoveEffects = 20,
            BlobLerpColor = 21
        }

        /// <summary>
        /// Enumeration for Shaders
        /// </summary>
        public enum ShaderTypes {
            /// <summary>
            /// These values are serialized as integers, so renumbering would change what saved
            /// assets refer to.
            /// </summary>
            Basic = 0,
            ColorDodge = 1,
            ClipOverlay = 2,
            Desaturator = 3,
            Combine2 = 4,
            Mask = 5,
            Skew = 6,
            TextMeshPro = 7,
            HSB = 8,
            HSBShadow = 9,
            GaussianBlur = 10,
            TransparentUnlitMesh = 11,
            BlobMesh = 12
        }

        //For LODSprite
        public enum _TextureResizingType {
            ResizeFromFull,
            CopyToFull,
            BackToFull,
            LODSprite,
            LODSpriteForced
        }

    }

}
