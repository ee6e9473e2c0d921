/*
 * Hierarchical layout node that positions and sizes a Unity object inside its parent's rect, or
 * inside the canvas's rect when it has no parent. Each node links to the nearest BsFrameTransform
 * above it, keeps a list of children, and takes its canvas from the nearest canvas transform.
 * SetDirty marks a node and reports upward, so ancestors know they have dirty children.
 * RefreshTransform then walks down from any node, recomputing dirty rects and scales from the
 * parent's rect. It applies the result to the transform, sprite renderer, colliders,
 * RectTransform, text and sprite link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Union.Common;
using Union.Visuals;

namespace Bs
{
    //命名規則:{自己定義的標籤}{自己定義的類別名稱}
    public class BsFrameTransform : LoadableComponent
    {
        /// <summary>
        /// When set, CanvasSize is added to the relative size instead of driving a scale, and
        /// OnRefreshingTransform moves the object without touching its rotation or scale.
        /// </summary>
        public bool isOnlyPositioning = false;

        // frame:attributes
        public Vector2 RelativeOffset = new Vector2(0.5f, 0.5f);  // 0 is left, 0.5 is center, 1 is right
        /// <summary>
        /// Extra offset, in parent-rect units, added after RelativeOffset has placed the centre.
        /// </summary>
        public Vector2 CanvasOffset = new Vector2(0f, 0f);
        /// <summary>
        /// Fraction of the parent rect's size; (0, 0) gives an empty area unless CanvasSize is set.
        /// </summary>
        public Vector2 RelativeSize = new Vector2(0f, 0f);
        /// <summary>
        /// Design size per axis; a non-zero axis keeps the rect at this size and scales the object
        /// so it fills the relative area.
        /// </summary>
        public Vector2 CanvasSize = new Vector2(0f, 0f);

        // frame:property
        List<BsFrameTransform> mChildren = new List<BsFrameTransform>();
        protected BsFrameCanvas mCanvas;
        /// <summary>
        /// Rect this node lays out in, in the same space as its parent's rect; its children read it
        /// as their ParentCanvasRect.
        /// </summary>
        protected Rect mCanvasRect = Rect.zero;
        protected Vector3 mCanvasScale = Vector3.one;
        BsFrameTransform mParent;

        /// <summary>
        /// isDirty means this node must recompute itself; isChildDirty means some node below it
        /// must.
        /// </summary>
        protected bool isDirty = false;
        protected bool isChildDirty = false;
        
        SpriteLink mLink;
        /// <summary>
        /// Local rotation and scale captured at load: each refresh resets the rotation to this
        /// value and multiplies the computed scale by mOriginalScale.
        /// </summary>
        protected Quaternion mOriginalRotation = Quaternion.identity;
        AnySprite sprite;    // used to refresh size locally
        
        protected Vector3 mOriginalScale = Vector3.one;

        public BsFrameCanvas Canvas => mCanvas;
        public BsFrameTransform Parent => mParent;
        public List<BsFrameTransform> Children => mChildren;
        public Rect CanvasRect => mCanvasRect;
        public Vector2 CanvasScale => mCanvasScale;

        public Rect ParentCanvasRect
        {
            get
            {
                if (mParent != null)
                {
                    return mParent.CanvasRect;
                }

                if (mCanvas != null)
                {
                    return mCanvas.CanvasRect;
                }

                return Rect.zero;
            }
        }

        public Vector2 ParentCanvasScale
        {
            get
            {
                if (mParent != null)
                {
                    return mParent.CanvasScale;
                }

                return Vector3.one;
            }
        }

        public OrthoCamera MainCamera
        {
            get
            {
                var mainCamera = Globals.Current.MainCamera;
                if (mainCamera == null)
                {
                    return null;
                }

                if (mainCamera is not OrthoCamera)
                {
                    return null;
                }

                return (OrthoCamera)mainCamera;
            }
        }

        public SpriteLink Link
        {
            get
            {
                if (mLink == null)
                {
                    mLink = this.LoadComponent<SpriteLink>();
                    // With no SpriteLink present but a sprite on this object, one is added and
                    // loaded with IsActiveByStart taken from the sprite's active state. That state
                    // is then set again, so the sprite ends as it was before.
                    if (mLink == null && sprite != null)
                    {
                        bool isActive = sprite.gameObject.activeSelf;
                        mLink = gameObject.AddComponent<SpriteLink>();
                        mLink.IsActiveByStart = isActive;
                        mLink.LoadComponent();
                        sprite.gameObject.SetActive(isActive);
                    }
                }

                return mLink;
            }
        }

        // frame:methods:game_events
        void LoadTransform()
        {
            sprite = GetComponent<AnySprite>();
            mOriginalRotation = transform.localRotation;
            mOriginalScale = transform.localScale;

            RefreshHyByParent();

            SetDirty(true);
        }
        public void LoadHy()
        {
            this.LoadComponent();
            RefreshHyByParent();
            // Recurses into every BsFrameTransform returned by LoadChildren, skipping this one
            // when it is among them.
            var children = this.LoadChildren<BsFrameTransform>();
            foreach (var child in children)
            {
                if (child == this)
                {
                    continue;
                }
                child.LoadHy();
            }
        }

        protected void RefreshHyByParent()
        {
            // Nearest BsFrameTransform above this object; while it matches the current parent,
            // nothing changes.
            BsFrameTransform tempParent = this.LoadAnyParent<BsFrameTransform>();
            if (tempParent == mParent)
            {
                return;
            }

            // Detaching marks this node dirty, so it is recomputed against the new parent's rect.
            RemoveFromParent();
            mParent = tempParent;

            if (mParent != null)
            {
                tempParent.mChildren.Add(this);

                // A canvas-transform parent supplies its canvas directly; otherwise the nearest
                // canvas transform above the parent does, and mCanvas keeps its old value when
                // none is found.
                if (mParent is BsFrameCanvasTransform)
                {
                    mCanvas = ((BsFrameCanvasTransform)mParent).Canvas;
                }
                else
                {
                    var canvasTransform = mParent.LoadAnyParent<BsFrameCanvasTransform>();
                    if (canvasTransform != null)
                    {
                        mCanvas = canvasTransform.Canvas;
                    }
                }

                // Flags the new parent's branch so the next refresh from above reaches this node.
                mParent.OnChildTransformIsSetAsDirty();
            }
        }

        protected void RemoveFromParent()
        {
            if (mParent == null)
            {
                return;
            }

            SetDirty(true);
            BsFrameTransform tempParent = mParent;
            mParent = null;
            tempParent.mChildren.Remove(this);
        }

        /// <summary>
        /// The parameter here is not the field of the same name: true also marks every descendant
        /// dirty. Once isDirty is set, later calls return at once, including requests to mark
        /// children, until RefreshTransform clears it.
        /// </summary>
        public void SetDirty(bool isChildDirty = false)
        {
            if (isDirty)
            {
                return;
            }

            isDirty = true;

            if (isChildDirty)
            {
                foreach (var child in mChildren)
                {
                    child.SetDirty(isChildDirty);
                }
            }

            if (mParent != null)
            {
                mParent.OnChildTransformIsSetAsDirty();
            }
        }

        protected virtual void OnChildTransformIsSetAsDirty()
        {
            if (isChildDirty)
            {
                return;
            }

            isChildDirty = true;
            if (mParent != null)
            {
                mParent.OnChildTransformIsSetAsDirty();
            }
        }

        public void RefreshTransform(bool isForced = false, bool isForcedOnChildren = false)
        {
            // Nothing is computed for a node without a canvas, and its children are not visited
            // either.
            if (mCanvas == null)
            {
                return;
            }

            bool isParentDirty = isDirty || isForced;
            bool isChildrenDirty = isChildDirty || isParentDirty || isForcedOnChildren;
            // Flags are cleared before the work, so dirt reported during this refresh sets them
            // again.
            isDirty = false;
            isChildDirty = false;


            if (isParentDirty)
            {
                var canvasRect0 = mCanvasRect;
                var parentCanvasRect = ParentCanvasRect;

                Vector2 xyPerCanvasSize = Vector2.zero;
                if (parentCanvasRect.width > 0 && parentCanvasRect.height > 0)
                {
                    xyPerCanvasSize = new Vector2(1f / parentCanvasRect.width, 1f / parentCanvasRect.height);
                }


                // Worked case: parent rect (0, 0, 100, 50), RelativeSize (0.5, 1) and CanvasSize
                // (10, 25) give area (50, 50) and scales 5 and 2. The Min makes the uniform scale
                // 2, and the final size is (10, 25). With RelativeOffset (0.5, 0.5), the centre is
                // (50, 25) and the rect starts at (45, 12.5).
                Vector2 canvasAreaSize = Vector2.Scale(parentCanvasRect.size, RelativeSize);
                Vector3 canvasScale = Vector3.one;

                if (CanvasSize.x != 0f)
                {
                    if (isOnlyPositioning)
                    {
                        canvasAreaSize.x += CanvasSize.x;
                    }
                    else
                    {
                        canvasScale.x = canvasAreaSize.x / CanvasSize.x;
                        canvasAreaSize.x = CanvasSize.x;
                    }
                }

                if (CanvasSize.y != 0f)
                {
                    if (isOnlyPositioning)
                    {
                        canvasAreaSize.y += CanvasSize.y;
                    }
                    else
                    {
                        canvasScale.y = canvasAreaSize.y / CanvasSize.y;
                        canvasAreaSize.y = CanvasSize.y;
                    }
                }


                // An axis whose scale came out 0, because its relative area was 0, borrows the
                // other axis, and both 0 fall back to 1. An axis with CanvasSize 0 keeps scale 1
                // and joins the Min, so then the uniform scale never exceeds 1.
                if (canvasScale.x == 0f)
                {
                    if (canvasScale.y == 0f)
                    {
                        canvasScale = Vector2.one;
                    }
                    else
                    {
                        canvasScale.x = canvasScale.y;
                    }
                }
                else
                {
                    if (canvasScale.y == 0f)
                    {
                        canvasScale.y = canvasScale.x;
                    }
                    else
                    {
                        canvasScale.x = canvasScale.y = Mathf.Min(canvasScale.x, canvasScale.y);
                    }
                }

                canvasScale.z = canvasScale.x;

                Vector2 canvasCenter = parentCanvasRect.position
                    + Vector2.Scale(RelativeOffset, parentCanvasRect.size)
                    + CanvasOffset;

                mCanvasScale = Vector3.Scale(canvasScale, mOriginalScale);
                mCanvasRect.position = canvasCenter - canvasAreaSize * 0.5f;
                mCanvasRect.size = canvasAreaSize;

                // Applies the new rect to the Unity transform; the canvas transform overrides this
                // to place itself relative to the camera.
                OnRefreshingTransform();

                if (sprite != null)
                {
                    var spriteRenderer = sprite.SpriteRenderer;
                    if (spriteRenderer)
                    {
                        // SpriteRenderer.size applies only in sliced and tiled modes, so simple
                        // sprites keep their own size and colliders.
                        if (spriteRenderer.drawMode == SpriteDrawMode.Sliced || spriteRenderer.drawMode == SpriteDrawMode.Tiled)
                        {
                            spriteRenderer.size = mCanvasRect.size;

                            var boxCollider = spriteRenderer.GetComponent<BoxCollider2D>();
                            if (boxCollider != null)
                            {
                                boxCollider.size = mCanvasRect.size;
                            }

                            var circleCollider = spriteRenderer.GetComponent<CircleCollider2D>();
                            if (circleCollider != null)
                            {
                                // A circle collider gets half the larger side as its radius, for
                                // example 4 for an 8 by 6 rect.
                                circleCollider.radius = Mathf.Max(mCanvasRect.size.x, mCanvasRect.size.y) * 0.5f;
                            }
                        }
                    }

                    if (transform is RectTransform)
                    {
                        RectTransform rectTransform = (RectTransform)transform;
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, mCanvasRect.size.x);
                        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mCanvasRect.size.y);
                    }

                    if (sprite is TextMeshProSprite)
                    {
                        ((TextMeshProSprite)sprite).RefreshText();
                    }

                    Link.RefreshLink();
                }

                // When the rect moved or resized, children are marked dirty so the loop below
                // recomputes them; with isForcedOnChildren they are forced anyway, so marking is
                // skipped.
                if (!isForcedOnChildren && canvasRect0 != mCanvasRect)
                {
                    foreach (var child in mChildren)
                    {
                        child.SetDirty();
                    }
                }
            }

            if (isChildrenDirty)
            {
                foreach (var child in mChildren)
                {
                    // The children-force flag arrives at each direct child as isForced; deeper
                    // nodes recompute only if dirty, which the rect-change check above provides.
                    child.RefreshTransform(isForcedOnChildren);
                }
            }
        }

        public void RefreshAllTransform(bool isForced = false)
        {
            if (mCanvas == null)
            {
                return;
            }

            // Climbs the parent chain to the top node and refreshes from there, forcing that node
            // and its direct children when isForced is set.
            if (mParent != null)
            {
                mParent.RefreshAllTransform(isForced);
                return;
            }

            RefreshTransform(isForced, isForced);
        }

        protected virtual void OnRefreshingTransform()
        {
            // Local position is the offset between this rect's centre and the parent rect's
            // centre, keeping the current local z.
            var canvasOffset = (mCanvasRect.center - ParentCanvasRect.center);
            transform.localPosition = new Vector3(canvasOffset.x, canvasOffset.y, transform.localPosition.z);

            if (!isOnlyPositioning)
            {
                transform.localRotation = mOriginalRotation;
                transform.localScale = mCanvasScale;
            }
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
            LoadTransform();
        }

        protected override void OnComponentIsLoaded()
        {
            base.OnComponentIsLoaded();
        }


    }
}
