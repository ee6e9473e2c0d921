using UnityEngine;
using System.Collections.Generic;
using Union.Visuals;
using Union.Common;
using System;

namespace Union.Session
{
    /// <summary>
    /// Base class of session item
    /// </summary>
    public abstract class SessionItem : Item
    {

        /// <summary>
        /// state of making snapshot
        /// </summary>
        public enum InspectingToMakeSnapshotResults
        {
            Locked,             // skip any snap shot because it's locked by some one, like the decorator
            SkipItem,           // should be skipped but descendants should be inspected
            NotMakeIt,          // should not be made but descendeants should be inspected also
            MakeIt,             // should be made to snapshot
        }


        // configuration properties
        public string Name;         // name, filter name might be this string + "_" + number
        public bool IsPrefabOrSource;

        /// <summary>
        /// (public) "": none "tag": reference session created by scene object that tagged with this string, where currently
        /// don't find dynamic creating session in session item
        /// </summary>
        public string PrefabSceneTag;
        public Transform SizeTransfrom = null;  // if assigned,  the size will be in accordance with transform scale
        public string Filters;                  // names of filters (sperated by comma)
        public Vector2 Size = Vector2.zero;   // define the size of item, for collision checking (2D)
        public Vector2 SizeOffset = Vector2.zero;   // define the size position of item, for collision checking (2D)
        public SessionItemContent SourceContent;           // configurate the content when the item is created by session from some source or prefab item
        public AnySprite DefaultSprite = null;

        // runtime state
        private Session mSession;
        private bool mIsLoadedAsSourceOrPrefab;
        private bool mIsPredefinedOnSession;
        private bool mIsLoaded;
        private SessionItemSlice mSlice;
        private SessionItemContent mContent;
        private AnySprite mSprite;
        private SpriteRenderer mSpriteRenderer;
        private bool mIsUpdating;
        private int mUniqueIndex = -1;

        // filters stored as pairs of filter ID and item index in filter
        private static int filterIDAndIndices_offsetID;
        private static int filterIDAndIndices_offsetIndexInFilter = 1;
        /// <summary>
        /// This counts the pairs in use. Pairs at or beyond it are spare capacity, and their ID
        /// slot may hold -1.
        /// </summary>
        private int filtersNumber;
        private int[] filterIDAndIndices = new int[0];
        private int xFiltersOpenMask;

        // runtime properties

        // size
        /// <summary>
        /// valid size considering size transform refered
        /// </summary>
        public Vector2 SizeValid
        {
            get
            {
                var size = Size;
                if (SizeTransfrom != null)
                {
                    // Size is scaled by the transform's local scale. Size (2, 1) with localScale
                    // (3, 2) gives (6, 2).
                    size = new Vector2(size.x * SizeTransfrom.localScale.x, size.y * SizeTransfrom.localScale.y);
                }
                return size;
            }
        }

        /// <summary>
        /// valid size offset considering size transform refered
        /// </summary>
        public Vector2 SizeOffsetValid
        {
            get
            {
                var offset = SizeOffset;
                if (SizeTransfrom != null)
                {
                    // This adds the world position difference in x and y, dropping z.
                    // SizeTransfrom at (5, 1, 0) and this item at (2, 1, 0) add (3, 0).
                    offset = offset + (Vector2)(SizeTransfrom.position - transform.position);
                }
                return offset;
            }
        }

        /// <summary>
        /// ref of the session slice, if it was
        /// </summary>
        public SessionItemSlice Slice
        {
            get
            {
                return mSlice;
            }
        }

        /// <summary>
        /// is item loaded as source or prefab
        /// </summary>
        public bool IsLoadedAsSourceOrPrefab
        {
            get
            {
                return mIsLoadedAsSourceOrPrefab;
            }
        }

        /// <summary>
        /// session item is loaded on compiling session
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return mIsLoaded;
            }
        }

        /// <summary>
        /// item is predefined on session, being slices will not
        /// </summary>
        public bool IsPredefinedOnSession
        {
            get
            {
                return mIsPredefinedOnSession;
            }
        }

        /// <summary>
        /// is item active
        /// </summary>
        public bool IsActiveInSession
        {
            get
            {
                return Session.IsActive;
            }
        }

        /// <summary>
        /// is item updating
        /// </summary>
        public bool IsUpdatingInSession
        {
            get
            {
                // activeSelf checks only this GameObject, not its parents. The setter changes just
                // the flag, so the getter can still be false after setting true. IsActiveInSession
                // throws when there is no session.
                return IsActiveInSession && gameObject.activeSelf && mIsUpdating;
            }
            set
            {
                mIsUpdating = value;
            }
        }

        /// <summary>
        /// the ref of session
        /// </summary>
        public Session Session    // the ref of session
        {
            // Once loaded, only mSession counts. Before that, only a prefab or source item with a
            // non-empty PrefabSceneTag falls back to a scene search by tag. Nothing caches the
            // result, so the search repeats on every access.
            get
            {
                // is it loaded to session
                if (mSession != null)
                {
                    return mSession;   // it has been loaded
                }

                // is it prefab, even source item
                if (IsPrefabOrSource)
                {
                    // get session by tag in prefab
                    if (!string.IsNullOrEmpty(PrefabSceneTag))
                    {
                        var session = PrefabSession;
                        if (session != null)
                        {
                            return session;
                        }
                    }
                }

                return null;   // not session found
            }
        }

        /// <summary>
        /// the session in tagged object
        /// </summary>
        public Session PrefabSession
        {
            get
            {
                // is it loaded to session
                if (mSession != null)
                {
                    return mSession;   // it has been loaded
                }

                // this one should only be called as the source or prefab has been implemented
                Session session = GetSessionByTag(PrefabSceneTag);

                return session;
            }
        }

        /// <summary>
        /// unique index of item in session
        /// </summary>
        public int UniqueIndex
        {
            get
            {
                // The index is assigned lazily on first read and kept afterwards. The first read
                // needs a session; otherwise Session is null and this throws.
                if(mUniqueIndex < 0)
                {
                    mUniqueIndex = this.Session.UniqueItemIndex;
                }
                return mUniqueIndex;
            }
        }

        /// <summary>
        /// the sprite of item, may be provided as DefaultSprite
        /// </summary>
        public AnySprite Sprite
        {
            get
            {
                // if it's not yet done, get the default sprite in the item
                if(mSprite == null)
                {
                    // DefaultSprite wins over a component. If neither exists, null is not cached
                    // and the lookup repeats on every access.
                    if(DefaultSprite == null)
                    {
                        mSprite = this.GetComponent<AnySprite>();
                    }
                    else
                    {
                        mSprite = DefaultSprite;
                    }
                }

                return mSprite;
            }
        }

        /// <summary>
        /// the sprite renderer of item
        /// </summary>
        public SpriteRenderer SpriteRenderer
        {
            get
            {
                // if it's not yet done, get the renderer in the item
                if (mSpriteRenderer == null)
                {
                    mSpriteRenderer = this.GetComponent<SpriteRenderer>();
                }

                return mSpriteRenderer;
            }
        }

        /// <summary>
        /// the rect defined by size
        /// </summary>
        public virtual Rect Rect
        {
            get
            {
                return GetRectOfSize();
            }
        }

        /// <summary>
        /// the rect of defined size
        /// </summary>
        public virtual Rect DefinedRect
        {
            get
            {
                return GetRectOfDefinedSize();
            }
        }

        /// <summary>
        /// the size is sphere
        /// </summary>
        public bool IsSizeSphere
        {
            get
            {
                // single x or y to be zero to define circle bound
                if (Size.x <= 0)
                {
                    return true;
                }
                else if (Size.y <= 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// the content of session, may be provided from source or prefab, extracting from item
        /// </summary>
        public SessionItemContent Content
        {
            get
            {
                return mContent;
            }
        }

        /// <summary>
        /// the ref of default interactor in the session item
        /// </summary>
        public SessionItemInteractor Interactor
        {
            get
            {
                // Children are searched again on every access; nothing is cached.
                return GetComponentInChildren<SessionItemInteractor>();
            }
        }

        /// <summary>
        /// the refs of interactors in the session item
        /// </summary>
        public SessionItemInteractor[] Interactors
        {
            get
            {
                return GetComponentsInChildren<SessionItemInteractor>();
            }
        }

        /// <summary>
        /// get seesion from tagged object
        /// </summary>
        /// <param name="tag">the tag</param>
        /// <returns>null: no object has tag or no session on the object</returns>
        public static Session GetSessionByTag(string tag)
        {
            // null name tagged object
            if (string.IsNullOrEmpty(tag))
            {
                return null;
            }

            // null tagged object
            var o = GameObject.FindGameObjectWithTag(tag);
            if (o == null)
            {
                return null;
            }

            // null session in object
            var s = o.GetComponentInChildren<Session>();

            // done
            return s;
        }

        #region public functions

        #region for creating items

        /// <summary>
        /// handle hardcoding item created as session items 
        /// </summary>
        public void OnItemIsPredefinedOnSession()
        {
            mIsPredefinedOnSession = true;
        }

        /// <summary>
        /// get the size rect
        /// </summary>
        /// <param name="size">the size</param>
        /// <param name="t">the transform as offset position base, default value is to keep in local scope</param>
        /// <returns></returns>
        public static Rect GetRectOfSize(Vector2 size, Vector2 sizeOffset, Transform t = null)
        {
            Rect rect = new Rect();
            rect.width = size.x;
            // A y at or below zero makes a square of side x, which matches the circle case of
            // IsSizeSphere.
            if(size.y > 0)
            {
                rect.height = size.y;
            }
            else
            {
                rect.height = rect.width;
            }

            // in offset should be in the center of x and y
            rect.x = sizeOffset.x - rect.width / 2;
            rect.y = sizeOffset.y - rect.height / 2;

            // keep in scope by transform
            if (t != null)
            {
                // Corners are scaled by lossyScale and then moved by position; rotation is not
                // applied. With min (-1, 0), max (3, 2), lossyScale (2, 2) and position (10, 0),
                // min becomes (8, 0) and max (16, 4), so width 8 and height 4.
                var min = rect.min;
                var max = rect.max;
                min.Scale(t.lossyScale);
                max.Scale(t.lossyScale);
                min += (Vector2)t.position;
                max += (Vector2)t.position;
                rect = new Rect(min, max - min);
            }
            
            return rect;
        }

        /// <summary>
        /// get the size rect
        /// </summary>
        /// <param name="isLocal">whether local position</param>
        /// <returns></returns>
        public Rect GetRectOfSize(bool isLocal = false)
        {
            // isLocal skips only this transform. The valid size and offset still include
            // SizeTransfrom.
            return GetRectOfSize(SizeValid, SizeOffsetValid, isLocal ? null : transform);
        }

        /// <summary>
        /// get the rect of the defined size
        /// </summary>
        /// <returns></returns>
        public Rect GetRectOfDefinedSize()
        {
            // This uses the raw Size and SizeOffset, with neither SizeTransfrom nor this transform
            // applied.
            return GetRectOfSize(Size, SizeOffset, null);
        }

        #endregion // for creating items

        #region functions defined for item routine

        /// <summary>
        /// delegate when the item is loaded as source or prefab item
        /// </summary>
        /// <param name="session">the session</param>
        public virtual void OnSessionItemIsLoadingAsSourceOrPrefab(Session session)
        {
            // A source or prefab is never tied to a slice. SourceContent is forwarded only when it
            // is itself flagged as prefab or source.
            mIsLoadedAsSourceOrPrefab = true;
            mSession = session;
            mSlice = null;

            // delegate to sub content
            if (SourceContent != null && SourceContent.IsPrefabOrSource)
            {
                SourceContent.OnSessionItemContentIsLoadingAsSourceOrPrefab(this);
            }
        }

        /// <summary>
        /// delegate when the item has content loaded
        /// </summary>
        /// <param name="newContent">the new loaded content ref by the item</param>
        public virtual void OnSessionItemHasLoadedContent(SessionItemContent newContent)
        {
            mContent = newContent;
        }

        /// <summary>
        /// delegate when the session item is assigned by unique index
        /// </summary>
        /// <param name="uniqueIndex">the unique index of item in session</param>
        public virtual int OnSessionItemHasUniqueIndex(int uniqueIndex)
        {
            // The first index wins and is never replaced. The returned value tells the caller
            // which index the item actually keeps, and removal does not reset it.
            if (mUniqueIndex < 0)
            {
                mUniqueIndex = uniqueIndex;
            }
            return mUniqueIndex;
        }

        /// <summary>
        /// delegated when the item is loaded as session item, which might be called many times
        /// </summary>
        /// <param name="session">the session</param>
        public void OnSessionItemIsLoading(Session session)
        {
            // mIsLoaded and mSession are set before LoadFilters because gathering and adding
            // filters go through Session. With mSession still null, an item that is not a prefab
            // would have no session here.
            mIsLoaded = true;
            mSession = session;

            // load filters
            LoadFilters();

            // tell the child to prepare everything
            OnSessionItemIsLoading();

            // item content load session has done
            if (Content != null)
            {
                Content.OnSessionItemContentIsLoaded(this);
            }
        }

        /// <summary>
        /// delegated when the item is loaded as session item by session slice
        /// </summary>
        /// <param name="slice">the slice</param>
        public void OnSessionItemIsLoading(SessionItemSlice slice)
        {
            mIsLoaded = true;
            mSession = slice.Session;

            // prepare by slice
            OnSessionItemIsPreparingBySlice(slice);

            // load filters
            LoadFilters();

            // tell the child to prepare everything
            OnSessionItemIsLoading();

            // item content load session has done
            if (Content != null)
            {
                Content.OnSessionItemContentIsLoaded(this);
            }
        }

        /// <summary>
        /// delegate when is being created and predefined in session, which might be called once
        /// </summary>
        /// <param name="slice">the session item slice</param>
        public void OnSessionItemIsPreparingBySlice(SessionItemSlice slice)
        {
            // preparations
            mSlice = slice;
            // The slice's values overwrite this item's own Size and SizeOffset.
            Size = slice.Size;
            SizeOffset = slice.SizeOffset;

            // tell the child to prepare everything
            OnSessionItemIsPreparingBySlice();
        }

        /// <summary>
        /// delegate when slice is prepared
        /// </summary>
        protected virtual void OnSessionItemIsPreparingBySlice()
        {
            // prepared by slice attributes
            if((mSlice.Set & SessionItemSlice.Sets.Position) != 0)
            {
                // slicing
                gameObject.transform.position = mSlice.gameObject.transform.position;
            }
            // Position above is copied in world space. Rotation and scale are copied in local
            // space, relative to each object's own parent.
            if ((mSlice.Set & SessionItemSlice.Sets.Rotation) != 0)
            {
                // slicing
                gameObject.transform.localRotation = mSlice.gameObject.transform.localRotation;
            }
            if ((mSlice.Set & SessionItemSlice.Sets.Scale) != 0)
            {
                // slicing
                gameObject.transform.localScale = mSlice.gameObject.transform.localScale;
            }

            // color and hsb
            if ((mSlice.Set & SessionItemSlice.Sets.ColorAndTransparency) == SessionItemSlice.Sets.ColorAndTransparency
                && Sprite != null)
            {
                // This block runs only when every bit of ColorAndTransparency is set in Set. Color
                // then takes the whole slice color, while Transparency alone takes only its alpha
                // and keeps this sprite's RGB. The shader check runs whenever the slice has a
                // sprite, even if neither flag copied anything.
                var ss = mSlice.Sprite;
                if (ss != null)
                {
                    var c = Sprite.Color;
                    var cs = ss.Color;
                    if ((mSlice.Set & SessionItemSlice.Sets.Color) != 0)
                    {
                        Sprite.Color = cs;
                    }
                    else if ((mSlice.Set & SessionItemSlice.Sets.Transparency) != 0)
                    {
                        c.a = cs.a;
                        Sprite.Color = c;
                    }
                    Sprite.CheckShaderUpdatingForNewMaterial(true);
                }
            }
        }

        /// <summary>
        /// delegated when the item is loaded as session item, which might be called many times
        /// </summary>
        protected virtual void OnSessionItemIsLoading()
        {
            // item content is loading with the session
            if (Content != null)
            {
                Content.OnSessionItemContentIsLoading(this);
            }
        }

        /// <summary>
        /// delegated when the item was removed from session
        /// </summary>
        public virtual void OnSessionItemIsRemoved()
        {
            // Cached references are dropped, and Sprite and SpriteRenderer are looked up again on
            // next use. mIsLoaded, mUniqueIndex and the stored filter pairs are left as they are.
            mScene = null;
            mSession = null;
            mSlice = null;
            mContent = null;
            mSprite = null;
            mSpriteRenderer = null;
        }

        #endregion // functions defined for item routine


        #region functions defined for item in session

        /// <summary>
        /// copy slice color and HSB in to sprite
        /// </summary>
        /// <param name="sprite">the defined sprite</param>
        protected void CopySliceColorAndHSBTo(AnySprite sprite)
        {
            // there should be defined session slice
            if (Slice == null || sprite == null)
            {
                return;
            }

            // The sprite is loaded first so that ShaderType below reflects its component.
            sprite.LoadComponent();

            // get sprite as dest
            var from = Slice.Sprite;
            if (from == null)
            {
                return;
            }

            // both sprites should be HSB
            if (sprite.ShaderType == AnySprite.ShaderTypes.HSB || sprite.ShaderType == AnySprite.ShaderTypes.HSBShadow)
            {
                // HSB channels are copied only when both sprites use an HSB shader. The color copy
                // below happens regardless and takes the full color, not only alpha.
                if (from.ShaderType == AnySprite.ShaderTypes.HSB || from.ShaderType == AnySprite.ShaderTypes.HSBShadow)
                {
                    // HSB
                    sprite.SetShaderColor(AnySprite.ShaderProps.RC, from.GetShaderColor(AnySprite.ShaderProps.RC));
                    sprite.SetShaderColor(AnySprite.ShaderProps.GC, from.GetShaderColor(AnySprite.ShaderProps.GC));
                    sprite.SetShaderColor(AnySprite.ShaderProps.BC, from.GetShaderColor(AnySprite.ShaderProps.BC));
                    sprite.SetShaderColor(AnySprite.ShaderProps.SC, from.GetShaderColor(AnySprite.ShaderProps.SC));
                }
            }

            // alpha of color
            if (sprite.Color != from.Color)
            {
                sprite.Color = from.Color;
            }
        }

        /// <summary>
        /// create a slice version of item
        /// </summary>
        /// <param name="sliceObject">the defined object for slicing</param>
        /// <returns>null: not implemented, including item is a slice already</returns>
        public SessionItemSlice CreateSlice(GameObject sliceObject = null)
        {
            // only true source item could be sliced
            if (!IsPrefabOrSource)
            {
                return null;
            }

            // no slice object, create one 
            if(sliceObject == null)
            {
                // The new object keeps the source's parent and local transform, so the slice
                // starts where the source is.
                sliceObject = new GameObject();
                sliceObject.transform.SetParent(this.transform.parent);
                sliceObject.transform.localPosition = this.transform.localPosition;
                sliceObject.transform.localRotation = this.transform.localRotation;
                sliceObject.transform.localScale = this.transform.localScale;
            }

            // slice object
            var slice = OnSessionItemIsCreatingSliceAsSource(sliceObject);
            if (slice == null)
            {
                return null;
            }

            // all of the attributes
            slice.SourcePrefab = this;      // the source/prefab item for this slice, item unique index will be assigned by session
            slice.Set = SessionItemSlice.Sets.All;  // normally, all of the values here are important to distsguish item here

            // remove any interactor
            var inter = slice.GetComponent<SessionItemInteractor>();
            if(inter != null)
            {
                // remove all collider in interactor, should be removed before
                var cs = inter.GetComponentsInChildren<Collider2D>();
                // Colliders under the interactor are destroyed first, then the interactor itself,
                // so the slice carries no interaction.
                foreach(var c in cs)
                {
                    Toolkit.DestroyComponent(c);
                }

                // remove interactor, should be removed before
                inter = Toolkit.DestroyLoadableComponent(inter);
            }

            return slice;
        }

        /// <summary>
        /// on session is already loaded, called by session when auto loading
        /// It will be called by OnSessionIsStarted() after called OnSessionIsLoaded() of all session items
        /// </summary>
        public virtual void OnSessionIsLoaded()
        {
        }

        /// <summary>
        /// on session is already started, called by session when start.
        /// It will be called by OnSessionIsStarted() after called OnSessionIsLoaded() of all session items
        /// </summary>
        public virtual void OnSessionIsStarted()
        {
        }

        /// <summary>
        /// on session is in inactive state, called by session when inactive.
        /// This should include the basic initial stuffs anyway by default coding <br/>
        /// In decending stage, it will be called by OnItemIsInactivated(), after the state IsItemActivated was cleared
        /// </summary>
        public virtual void OnSessionIsInactive()
        {
            // for backward calling, this one should be override in subclasses
        }

        /// <summary>
        /// on session is in active state, called by session when active. 
        /// This should include the basic initial stuffs anyway by default coding <br/>
        /// In acending stage, it will calledOnItemIsActivated() after IsItemActivated was set
        /// </summary>
        public virtual void OnSessionIsActive()
        {
            // for backward calling, this one should be override in subclasses
        }

        /// <summary>
        /// on session is in active state, called by session when active. This one should not include any 
        /// initial stuffs anyway. user should make the color blending to focus current stuff by copy from session
        /// </summary>
        public virtual void OnSessionIsUpdating()
        {
            // for backward calling, this one should be override in subclasses
        }

        /// <summary>
        /// on session is in the update state and is required to get next "physics" updating <br/>
        /// This should include checking whether current period is complete and get ready for the next updating but 
        /// don't do the item state changing. Actual state changings should be implemented in subclass definition
        /// </summary>
        /// <returns>got ready for the next updating</returns>
        public virtual bool OnSessionIsGettingNextUpdating()
        {
            // for backward calling, this one should be override in subclasses
            return false;
        }

        /// <summary>
        /// deleagted when controlled session is to try locking all interested items to be interacted by interactor
        /// </summary>
        /// <param name="interactor">optional interactor, null: normal item</param>
        /// <param name="interaction">optional state, default is normal state, avoid of locking the interactor</param>
        /// <returns>true to be locked, easy to override by derivative, as long as the session mechanism is controllable</returns>
        public virtual bool OnSessionItemIsInspectingToBeInteracted(SessionItemInteractor interactor, SessionItemInteractor.Interactions interaction)
        {
            // no session
            if (this.Session == null)
            {
                // Interaction is refused until the item has a session and that session has
                // started.
                return false;
            }

            // not started
            if (!this.Session.IsStarted)
            {
                return false;
            }

            return true;    // done
        }

        /// <summary>
        /// delegated when the session item is interacted by some interactor
        /// </summary>
        /// <param name="interactor">the interactor</param>
        /// <param name="interaction">the type of interaction</param>
        /// <returns>is the interaction over</returns>
        public virtual bool OnSessionItemIsInteracted(SessionItemInteractor interactor, SessionItemInteractor.Interactions interaction)
        {
            return false;
        }

        /// <summary>
        /// delegate to create a slice of item as source
        /// </summary>
        /// <param name="sliceObject">the obj holding the slice script ref</param>
        /// <returns>null: no implementation</returns>
        protected virtual SessionItemSlice OnSessionItemIsCreatingSliceAsSource(GameObject sliceObject)
        {
            // by default
            return null;
        }

        /// <summary>
        /// delegated when has new current place in session play
        /// </summary>
        public virtual void OnSessionHasNewPlaceInThePlay()
        {
        }

        /// <summary>
        /// to detect what how item should be snapshot by current
        /// </summary>
        /// <returns> </returns>
        public virtual InspectingToMakeSnapshotResults OnSessionIsInspectingToMakeSnapshot()
        {
            // source/prefab
            if (IsPrefabOrSource)
            {
                // Skipped items still have their descendants inspected. Skipped are sources and
                // prefabs, slices that are not single items, and non-slice items that are not
                // predefined; the rest get NotMakeIt. The base never returns MakeIt or Locked.
                return InspectingToMakeSnapshotResults.SkipItem;
            }

            // checking slice items
            if (Slice != null)
            {
                if (!Slice.IsOneItem)
                {
                    return InspectingToMakeSnapshotResults.SkipItem;
                }
            }
            // only predefined items work
            else if (!IsPredefinedOnSession)
            {
                return InspectingToMakeSnapshotResults.SkipItem;
            }

            // go ahead
            return InspectingToMakeSnapshotResults.NotMakeIt;
        }

        /// <summary>
        /// on session is in the state of making snapshot
        /// </summary>
        public virtual void OnSessionIsMakingSnapshot()
        {
        }

        #endregion // functions defined for item in session            

        #endregion // public functions

        #region filter functions

        /// <summary>
        /// load filters
        /// </summary>
        private void LoadFilters()
        {
            // load filters, user should provide the filter names strings
            var filters = GatherDefinedFilters();
            AddFilters(filters);
        }

        /// <summary>
        /// remove from all filters, while removing item
        /// </summary>
        public void RemoveFilters()
        {
            // remove from all filters
            while (filtersNumber > 0)
            {
                // need to remove the number times for ensuring all removed clearly
                int i = filtersNumber - 1;
                int ii = i * 2;
                SessionFilter sf = Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]);
                // A stored ID that the session cannot resolve is treated as broken state.
                if (sf == null)
                {
                    // invalid, error handling
                    throw new UnityException("Wrong filter handling! Invalid filter ID at removing.");
                }

                // remove it for item does not removed filter so matter
                RemoveFilter(sf);
                if (filtersNumber > i)
                {
                    // error handling
                    throw new UnityException("Wrong filter handling! Filter could not be removed from item.");
                }
            }
        }

        /// <summary>
        /// enlarge the space for filters
        /// </summary>
        /// <param name="additionalFiltersNumber">the number for enlarging</param>
        private void EnlargeFilters(int additionalFiltersNumber = 1)
        {
            // calculate the expected minimal
            int expectedFiltersNumber = filtersNumber + additionalFiltersNumber;
            // Length / 2 is the capacity in pairs. Nothing is reallocated while it covers the
            // requested count.
            if (expectedFiltersNumber <= filterIDAndIndices.Length / 2)
            {
                return; // space is enough
            }

            // enlarge
            expectedFiltersNumber = (expectedFiltersNumber + 10) * 125 / 100;
            int[] a = new int[expectedFiltersNumber * 2];
            // Only spare pairs get marked. The loop starts at filtersNumber, so it never touches
            // the slots the copy below fills. Index slots of spare pairs stay 0.
            for (int i = filtersNumber; i < expectedFiltersNumber; i++)
            {
                a[i * 2] = -1;  // dangling structure
            }
            if (filtersNumber > 0)
            {
                Array.Copy(filterIDAndIndices, a, filtersNumber * 2);
            }

            // migrate
            filterIDAndIndices = a;
        }

        /// <summary>
        /// add filters to item
        /// </summary>
        /// <param name="filters">a,b,c</param>
        public void AddFilters(List<SessionFilter> filters)
        {
            // Null and empty lists are ignored.
            if (filters == null)
            {
                return;
            }

            // continue
            if (filters.Count <= 0)
            {
                return;
            }

            // one by one
            foreach (var filter in filters)
            {
                AddFilter(filter);
            }
        }

        /// <summary>
        /// adding the filter for item, create one if it doesn't exist
        /// </summary>
        /// <param name="filterName">the filter</param>
        public void AddFilter(string filterName)
        {
            if (string.IsNullOrEmpty(filterName))
            {
                return;
            }

            // add the filter if not added
            AddFilter(this.Session.SeekFilter(filterName));
        }

        /// <summary>
        /// adding the filter for item, create one if it doesn't exist
        /// </summary>
        /// <param name="filter">null: do nothing</param>
        public void AddFilter(SessionFilter filter)
        {
            if (filter == null)
            {
                return;
            }
            this.Session.AddFilterToItem(this, filter);
        }

        /// <summary>
        /// removing the filter from item
        /// </summary>
        /// <param name="filterName">the filter</param>
        public void RemoveFilter(string filterName)
        {
            // do nothing if null
            if (string.IsNullOrEmpty(filterName))
            {
                return;
            }
            // GetFilter is used, so an unknown name does nothing rather than creating a filter.
            RemoveFilter(Session.GetFilter(filterName));
        }

        /// <summary>
        /// removing the filter to item
        /// </summary>
        /// <param name="filter">null: do nothing</param>
        public void RemoveFilter(SessionFilter filter)
        {
            // do nothing if null
            if (filter == null)
            {
                return;
            }

            this.Session.RemoveFilterFromItem(this, filter);
        }

        /// <summary>
        /// get the filter stored in item
        /// </summary>
        /// <param name="filterName">name of the filter</param>
        /// <returns>the ref to filter, null: no filter stored in</returns>
        public SessionFilter GetFilter(string filterName)
        {
            // This looks up without adding. A filter that exists in the session but not on this
            // item gives null.
            SessionFilter filter = this.Session.GetFilter(filterName);
            int iiHere = GetFilterIndexHere(filter);
            if (iiHere < 0)
            {
                return null;
            }
            return filter;
        }
        
        /// <summary>
        /// seek the filter, and add it to item
        /// </summary>
        /// <param name="filterName">name of the filter</param>
        /// <returns>the ref to filter, null: no filter stored in</returns>
        public SessionFilter SeekFilter(string filterName)
        {
            // The session's SeekFilter is used here instead of GetFilter. The filter is added to
            // this item when not already stored.
            SessionFilter filter = this.Session.SeekFilter(filterName);
            int iiHere = GetFilterIndexHere(filter);
            if (iiHere >= 0)
            {
                return filter;
            }

            // add to the filter in session item
            this.Session.AddFilterToItem(this, filter);
            return filter;
        }

        /// <summary>
        /// to test wether the filter is assigned in the item
        /// </summary>
        /// <param name="filter">null: return false</param>
        /// <returns></returns>
        public bool HasFilter(SessionFilter filter)
        {
            int iiHere = GetFilterIndexHere(filter);
            if (iiHere < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// to test wether any of the filters is assigned in the item
        /// </summary>
        /// <param name="filters">the filters</param>
        /// <returns></returns>
        public bool HasFilter(List<SessionFilter> filters)
        {
            // A null list throws, and an empty list returns false.
            foreach(var filter in filters)
            {
                int iiHere = GetFilterIndexHere(filter);
                if (iiHere >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// to test wether the filter is assigned in the item
        /// </summary>
        /// <param name="filterName">name of the filter</param>
        /// <returns></returns>
        public bool HasFilter(string filterName)
        {
            SessionFilter filter = this.Session.GetFilter(filterName);
            int iiHere = GetFilterIndexHere(filter);
            if (iiHere < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// test whether the filter is defined in the filter expressions slice, which could be handled by session, which
        /// don't change filter references list in item <br/>
        /// presets: turning on
        /// </summary>
        /// <param name="filterName">the filter names</param>
        /// <param name="isPrefix">true: the test will on the prefix of filters in the filter, false: all of the filter names</param>
        /// <returns></returns>
        public bool HasFilterDefined(string filterName, bool isPrefix = false)
        {
            // This tests the Filters text, not the stored pairs, so it can answer before filters
            // are loaded.
            return this.Session.IsFilterDefinedInFilters(Filters, filterName, isPrefix);
        }

        /// <summary>
        /// find the filter by name prefix
        /// </summary>
        /// <param name="filterNamePrefix">name prefix</param>
        /// <returns></returns>
        public SessionFilter GetFilterByPrefix(string filterNamePrefix)
        {
            // The prefix is normalized with FilterNameFix before comparing, and an empty result
            // returns null. The first match in stored order is returned, and that order shifts
            // when filters are removed.
            filterNamePrefix = Session.FilterNameFix(filterNamePrefix);
            if (string.IsNullOrEmpty(filterNamePrefix))
            {
                return null;
            }

            // find the filter with the prefix
            for (int i = 0; i < filtersNumber; i++)
            {
                int ii = i * 2;
                SessionFilter filter = Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]);
                if (filter == null)
                {
                    continue;
                }

                // find one
                if (filter.Name.StartsWith(filterNamePrefix))
                {
                    return filter;
                }
            }

            // not found
            return null;
        }

        /// <summary>
        /// get the filter by index here
        /// </summary>
        /// <param name="filterIndexHere">filterIndexHere</param>
        /// <returns></returns>
        public SessionFilter GetFilter(int filterIndexHere)
        {
            if (filterIndexHere < 0 || filterIndexHere >= filtersNumber)
            {
                return null;
            }
            int ii = filterIndexHere * 2;
            return Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]);
        }

        /// <summary>
        /// get defined filters assigned in the item
        /// </summary>
        /// <param name="filters">null: alloc new list, otherwise return it back with content from item added</param>
        /// <returns></returns>
        public List<SessionFilter> GetFilters(List<SessionFilter> filters = null)
        {
            // allocate new for null inputted
            if (filters == null)
            {
                // Results are appended; a list passed in is not cleared.
                filters = new List<SessionFilter>();
            }

            // gather the filters
            for (int i = 0; i < filtersNumber; i++)
            {
                int ii = i * 2;
                SessionFilter filter = Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]);
                if (filter == null)
                {
                    continue;
                }
                filters.Add(filter);
            }
            return filters;
        }

        /// <summary>
        /// get filters with name prefix
        /// </summary>
        /// <param name="filterNamePrefix">name prefix</param>
        /// <param name="filters">null: alloc new list, otherwise return it back with content added</param>
        /// <returns></returns>
        public List<SessionFilter> GetFiltersByPrefix(string filterNamePrefix, List<SessionFilter> filters = null)
        {
            // allocate new for null inputted
            if (filters == null)
            {
                filters = new List<SessionFilter>();
            }

            // check prefix
            filterNamePrefix = Session.FilterNameFix(filterNamePrefix);
            if (string.IsNullOrEmpty(filterNamePrefix))
            {
                return filters;
            }

            // find the filter with the prefix
            for (int i = 0; i < filtersNumber; i++)
            {
                int ii = i * 2;
                SessionFilter filter = Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]);
                if (filter == null)
                {
                    continue;
                }

                // find one
                if (filter.Name.StartsWith(filterNamePrefix))
                {
                    filters.Add(filter);
                }
            }
            return filters;
        }

        /// <summary>
        /// get the index of filter in array filterIDAndIndices
        /// </summary>
        /// <param name="filter">the filter</param>
        /// <returns></returns>
        public int GetFilterIndexHere(SessionFilter filter)
        {
            if (filter == null)
            {
                return -1;
            }

            // This is a linear scan over the stored pairs. It returns the pair position, or -1 for
            // a null or absent filter.
            int a, aa = 0;
            for (a = 0; a < filtersNumber; a++)
            {
                aa = a * 2;

                // found equal items
                if (filterIDAndIndices[aa + filterIDAndIndices_offsetID] == filter.ID)
                {
                    break;
                }
            }

            // not found
            if (a >= filtersNumber)
            {
                return -1;
            }

            return a;
        }

        /// <summary>
        /// get the index of item in the filter
        /// </summary>
        /// <param name="filter">the filter</param>
        /// <returns></returns>
        public int GetItemIndexInFilter(SessionFilter filter)
        {
            // get index here
            int i = GetFilterIndexHere(filter);
            if (i < 0)
            {
                return -1;
            }

            // get item index in the filter
            int ii = i * 2;
            return filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter];
        }

        /// <summary>
        ///  delegated to gathering the defined filters
        /// </summary>
        /// <returns>list of filters to add</returns>
        public List<SessionFilter> GatherDefinedFilters()
        {
            // A null list is passed so the override allocates a new one.
            return OnItemIsGatheringDefinedFilters(null);
        }

        /// <summary>
        /// delegated when gathering defined filters
        /// </summary>
        /// <param name="filters">the filter list to add, input as alloc new one when it's null</param>
        /// <returns>the filter list added with items</returns>
        public virtual List<SessionFilter> OnItemIsGatheringDefinedFilters(List<SessionFilter> filters)
        {
            // the item filters
            filters = this.Session.SeekFilters(Filters, filters);

            // the slice filters, when the item is a slice
            if (this.Slice != null)
            {
                filters = Slice.OnItemIsGatheringDefinedFilters(filters);
            }

            return filters;
        }

        /// <summary>
        /// delegate when item is to be added to the filter, but not real added yet
        /// </summary>
        /// <param name="filter">the filter</param>
        /// <param name="indexInFilter">the index of item in the filter</param>
        /// <returns>the index in the item</returns>
        public int OnItemIsAddingToFilter(SessionFilter filter, int indexInFilter)
        {
            if (filter == null)
            {
                return -1;
            }
            // A filter already stored here is not added twice; -1 means nothing was added.
            if (GetFilterIndexHere(filter) >= 0)
            {
                return -1;
            }

            // add a new one
            EnlargeFilters(1);
            // New pairs are appended. The returned value is the pair position, not the array
            // offset.
            int filterIndex = filtersNumber++;
            var ii = filterIndex * 2;
            filterIDAndIndices[ii + filterIDAndIndices_offsetID] = filter.ID;
            filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter] = indexInFilter;

            // done
            return filterIndex;
        }

        /// <summary>
        /// delegate when item is going to be removed from the filter
        /// </summary>
        /// <param name="filter">the filter</param>
        /// <param name="filterIndex">the index of filter in the item</param>
        /// <returns>the index of item in the filter</returns>
        public int OnItemIsRemovingFromFilter(SessionFilter filter, int filterIndex = -1)
        {
            // optional filterIndex
            if (filterIndex < 0)
            {
                filterIndex = GetFilterIndexHere(filter);
            }
            // The index must lie in [0, filtersNumber), otherwise -1 is returned and nothing
            // changes.
            if (filterIndex < 0 || filterIndex >= filtersNumber)
            {
                return -1;
            }

            // confirm the indexInFilter and filter ID
            var ii = filterIndex * 2;
            // The given index must still hold this filter's ID, so a stale index returns -1
            // instead of removing another filter.
            if (filter.ID != filterIDAndIndices[ii + filterIDAndIndices_offsetID])
            {
                return -1;
            }
            // The item's index in the filter is read before the last pair can overwrite this slot
            // below. It is the value returned.
            int iif = filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter];

            // remove the one by overwriting from the last one
            int a = filtersNumber - 1;
            int aa = a * 2;
            // When the removed pair is already last, nothing moves and no change notice is sent.
            if (filterIndex < a)
            {
                filterIDAndIndices[ii + filterIDAndIndices_offsetID] = filterIDAndIndices[aa + filterIDAndIndices_offsetID];
                filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter] = filterIDAndIndices[aa + filterIDAndIndices_offsetIndexInFilter];
                // informing the filter info is changed
                Session.OnFilterIndexInItemIsChanged(this, Session.GetFilter(filterIDAndIndices[ii + filterIDAndIndices_offsetID]), filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter], filterIndex);
            }
            // reset the last one
            filterIDAndIndices[aa + filterIDAndIndices_offsetID] = -1;
            filterIDAndIndices[aa + filterIDAndIndices_offsetIndexInFilter] = -1;
            filtersNumber--;

            // done
            return iif;
        }

        /// <summary>
        /// informed when changing index of item in the filter
        /// </summary>
        /// <param name="filter">the filter</param>
        /// <param name="filterIndex">the index of filter in item</param>
        /// <param name="newItemIndexInFilter">new item index in the filter</param>
        public void OnItemIndexInFilterIsChanged(SessionFilter filter, int filterIndex, int newItemIndexInFilter)
        {
            if(filter == null || filterIndex < 0 || newItemIndexInFilter < 0)
            {
                return;
            }

            // Negative arguments are ignored above. An index beyond the stored pairs means the
            // item and the filter disagree, so it is raised.
            if (filterIndex >= filtersNumber)
            {
                throw new UnityException("Wrong session item index stored for filter!");
            }

            // assignment
            var ii = filterIndex * 2;
            filterIDAndIndices[ii + filterIDAndIndices_offsetIndexInFilter] = newItemIndexInFilter;
        }

        #endregion // filter functions

        #region string functions

        /// <summary>
        /// the name of the game object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.gameObject.name;
        }

        #endregion // string functions

        #region inherited GUI by update

        /// <summary>
        /// delegated when there is new GUI by updating in game inspector
        /// </summary>
        /// <param name="isEditor">the GUI event is called by editor</param>
        public override void OnGUIByInGameInspector(bool isEditor)
        {
            base.OnGUIByInGameInspector(isEditor);

            // filters
            bool isFilterOpen = ((xFiltersOpenMask & 1) != 0);
            var newIsFilterOpen = GUILayout.Toggle(isFilterOpen, "Filters");
            if (newIsFilterOpen != isFilterOpen)
            {
                xFiltersOpenMask = newIsFilterOpen ? xFiltersOpenMask | 1 : xFiltersOpenMask & ~1;
            }

            // open filters
            if (newIsFilterOpen)
            {
                OpenGUITab();
                // The loop runs until GetFilter gives null: past the last stored pair, or at a
                // pair whose ID the session cannot resolve.
                for (int ii = 0; ; ii++)
                {
                    var filter = GetFilter(ii);
                    if (filter == null)
                    {
                        break;
                    }

                    // a filter
                    int fOpenBitPlace = 1 << (ii + 1);
                    bool isFItemOpen = ((xFiltersOpenMask & fOpenBitPlace) != 0);
                    // The label shows the filter name, its item count, then its slice count.
                    var newIsFItemOpen = GUILayout.Toggle(isFItemOpen, filter.Name + ": " + filter.ItemsNumber + " / " + filter.Slices.Count);
                    if (newIsFItemOpen != isFItemOpen)
                    {
                        xFiltersOpenMask = newIsFItemOpen ? xFiltersOpenMask | fOpenBitPlace : xFiltersOpenMask & ~fOpenBitPlace;
                    }

                    // each item
                    if (newIsFItemOpen)
                    {
                        OpenGUITab();
                        for (int ffi = 0; ffi < filter.ItemsNumber; ffi++)
                        {
                            // display item
                            filter.Items[ffi].OnGUIOnItemByGameInspector(isEditor, this);
                        }
                        CloseGUITab();
                    }
                }
                CloseGUITab();
            }
        }

        #endregion // inherited GUI by update
    }
}
