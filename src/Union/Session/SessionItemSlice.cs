/*
 * Manages a slice of a Session that creates and tracks up to ItemsNumber session items, kept in an
 * array filled up to mItemsCounter. OnSessionItemSliceIsLoading must run first: it binds the
 * session, takes a new ID and loads the source prefab. After that, items register through
 * OnSessionItemIsCreated and leave through OnSessionItemIsRemoved. Size, offset and scale give the
 * slice's rect, which falls back to the source prefab before loading. Filters are gathered from
 * MoreFilters and the source prefab, and the session sets the resulting list.
 */
using System;
using System.Collections.Generic;
using Union.Visuals;
using UnityEngine;

namespace Union.Session
{
    /// <summary>
    ///     Abstract class of SessionItem Slice.<br />
    ///     In the case of one item, the item MUST be created before creating a slice;
    ///     In the case of multiple items, the items must be created before creating a slice because of the concept of
    ///     'Snapshot'.
    /// </summary>
    public abstract class SessionItemSlice : MonoBehaviour
    {
        /// <summary>
        ///     Defines the ways of what set(SessionItem3D should be recovery or store).
        /// </summary>
        [Flags]
        public enum Sets
        {
            Position = 1,

            Rotation = 2,

            Scale = 4,

            Transparency = 8,

            Color = 16,

            /// <summary>
            /// Composite values OR the single flags: Transform is 1|2|4 = 7, ColorAndTransparency
            /// is 8|16 = 24 and All is 31.
            /// </summary>
            Transform = Position | Rotation | Scale,

            ColorAndTransparency = Transparency | Color,

            All = Transform | ColorAndTransparency
        }

        public string Source;

        public SessionItem SourcePrefab;

        public string MoreFilters;
        public Vector2 Size = Vector2.zero;

        public Vector2 SizeOffset = Vector2.zero;

        public Vector2 SizeScale = Vector2.one;

        public Sets Set = Sets.All;

        /// <summary>
        /// Zero or less means unlimited: ItemsLeft returns -1, IsCreatingItem stays true and
        /// created items are not recorded in the array.
        /// </summary>
        public int ItemsNumber = 1;

        [HideInInspector, NonSerialized] public Vector2 DefinedSize = Vector2.zero;

        [HideInInspector, NonSerialized] public Vector2 DefinedSizeOffset = Vector2.zero;

        /// <summary>
        /// Stays -1 until loading assigns an ID from the session.
        /// </summary>
        private int mID = -1;
        private Session mSession;

        private List<SessionFilter> mFilters = new List<SessionFilter>();

        /// <summary>
        /// Only the first mItemsCounter entries are registered items; entries past the counter are
        /// null.
        /// </summary>
        private SessionItem[] mItems;
        private int mItemsCounter;
        private string mName;
        
        protected SessionItemSlice()
        {
        }

        public bool IsOneItem => ItemsNumber == 1;

        public bool IsPrepared => mSession != null;

        public Session Session => mSession;

        public AnySprite Sprite => GetComponent<AnySprite>();

        public SpriteRenderer SpriteRenderer => GetComponent<SpriteRenderer>();

        public int ID
        {
            get
            {
                // Needs both an assigned ID and a session, so asking before
                // OnSessionItemSliceIsLoading throws; Name depends on this too.
                if (mID < 0 || mSession == null)
                {
                    throw new UnityException("Slice is not loaded so ID can not be asked:" + this);
                }

                return mID;
            }
        }

        public Rect Rect => GetRectOfSize();

        public string Name
        {
            get
            {
                // The name is computed once and cached, so later changes to Source or SourcePrefab
                // do not alter it.
                if (!string.IsNullOrEmpty(mName))
                {
                    return mName;
                }

                string str = null;
                // A single-pass loop whose breaks pick the first available base: Source, then the
                // prefab's Name, then the GameObject name, then the literal Slice; e.g. empty
                // Source, a prefab named Tree and ID 4 give Tree-4.
                for (;;)
                {
                    if (!string.IsNullOrEmpty(Source))
                    {
                        str = Source;
                        break;
                    }

                    if (SourcePrefab != null && !string.IsNullOrEmpty(SourcePrefab.Name))
                    {
                        str = SourcePrefab.Name;
                        break;
                    }

                    str = name;
                    if (string.IsNullOrEmpty(str))
                    {
                        str = "Slice";
                    }

                    break;
                }

                mName = str + "-" + ID;

                return mName;
            }
        }

        /// <summary>
        /// A Size.x of zero or less defers to the source prefab, or counts as a sphere when there
        /// is none; otherwise a non-positive Size.y marks a sphere, e.g. Size (2,0) is a sphere and
        /// (2,3) is not.
        /// </summary>
        public bool IsSizeSphere =>
            Size.x <= 0 ? SourcePrefab != null ? SourcePrefab.IsSizeSphere : true : Size.y <= 0;

        public List<SessionFilter> Filters => mFilters;

        /// <summary>
        /// Null until at least one item has been registered.
        /// </summary>
        public SessionItem OneItem => mItemsCounter <= 0 ? null : mItems[0];

        public int ItemsCounter => mItemsCounter;

        /// <summary>
        /// E.g. ItemsNumber 3 with one item created leaves 2; -1 means there is no limit.
        /// </summary>
        public int ItemsLeft => ItemsNumber <= 0 ? -1 : ItemsNumber - mItemsCounter;

        public List<SessionItem> ItemsCreated => GetItemsCreated(null, null);

        /// <summary>
        /// True when unlimited or while fewer than ItemsNumber items exist; with ItemsNumber 2 it
        /// turns false once the second item is registered.
        /// </summary>
        public bool IsCreatingItem =>
            ItemsNumber <= 0 ? true : mItemsCounter >= ItemsNumber ? false : true;

        public bool IsFirstItemCreated(SessionItem item)
        {
            if (item == null || mItemsCounter <= 0)
            {
                return false;
            }

            return mItems[0] == item;
        }

        public bool IsItemCreatedAt(SessionItem item, int index = 0)
        {
            if (item == null || index < 0 || index >= mItemsCounter)
            {
                return false;
            }

            return mItems[index] == item;
        }

        public SessionItem GetItemCreatedAt(int index = 0)
        {
            if (index < 0 || index >= mItemsCounter)
            {
                return null;
            }

            return mItems[index];
        }

        public T GetItemCreatedAt<T>(int index = 0) where T : SessionItem
        {
            if (index < 0 || index >= mItemsCounter)
            {
                return null;
            }

            var item = mItems[index];
            if (!(item is T))
            {
                return null;
            }

            return (T) item;
        }

        /// <summary>
        /// Linear search over the registered entries; returns -1 when the item is absent or null.
        /// </summary>
        public int GetIndexOfItemCreated(SessionItem item)
        {
            if (item == null || mItemsCounter <= 0)
            {
                return -1;
            }

            for (int i = 0; i < mItemsCounter; i++)
            {
                if (item == mItems[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        ///     Get all items this slice holds.
        /// </summary>
        /// <param name="itemLimit">Limit the list to this item.</param>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<SessionItem> GetItemsCreated(SessionItem itemLimit = null, List<SessionItem> items = null)
        {
            // Appends to the caller's list when one is given, so results can accumulate across
            // calls without a new allocation.
            if (items == null)
            {
                items = new List<SessionItem>();
            }

            if (mItemsCounter <= 0)
            {
                return items;
            }

            // The itemLimit entry is excluded: items are copied in array order until it is met,
            // e.g. a limit at index 2 yields entries 0 and 1. Because removal moves the last item
            // into the gap, array order can differ from creation order.
            for (int i = 0; i < mItemsCounter; i++)
            {
                var item = mItems[i];
                if (itemLimit != null && itemLimit == item)
                {
                    break;
                }

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        ///     Get all items this slice holds.
        /// </summary>
        public List<T> GetItemsCreated<T>(T itemLimit = null, List<T> items = null) where T : SessionItem
        {
            if (items == null)
            {
                items = new List<T>();
            }

            if (mItemsCounter <= 0)
            {
                return items;
            }

            // Walks the whole array; null entries past the counter fail the type test and are
            // skipped, as are items of other types.
            foreach (var item in mItems)
            {
                if (!(item is T))
                {
                    continue;
                }

                if (itemLimit != null && itemLimit == (T) item)
                {
                    break;
                }

                items.Add((T) item);
            }

            return items;
        }

        public void OnSessionItemSliceIsLoading(Session session)
        {
            // A slice joins one session only; loading it a second time throws.
            if (mSession != null)
            {
                throw new UnityException("This slice is already putted into a session!");
            }

            mSession = session;
            mID = session.NewSliceID();
            mItemsCounter = 0;
            // Loads the source prefab into the session before the derived hook runs, so overrides
            // can rely on it being loaded.
            if (SourcePrefab != null)
            {
                Session.LoadItemAsSourceOrPrefab(SourcePrefab);
            }

            OnSessionItemSliceIsLoading();
        }

        protected virtual void OnSessionItemSliceIsLoading()
        {
        }

        public virtual void OnSessionItemSliceIsMakingSnapshot()
        {
        }

        /// <summary>
        ///     This function is called by SessionItem who is trying to create or recycle and slice
        ///     is creating items.
        ///     If this function is called then ID is available.
        /// </summary>
        /// <param name="item"></param>
        public virtual void OnSessionItemIsCreated(SessionItem item)
        {
            // Requires OnSessionItemSliceIsLoading first; a null item is ignored, but only after
            // that check.
            if (!IsPrepared)
            {
                throw new UnityException("Item slice must be prepared before creating an item from it:" + this);
            }

            if (item == null)
            {
                return;
            }

            if (ItemsNumber > 0)
            {
                // A full slice throws rather than silently dropping the item.
                if (mItemsCounter >= ItemsNumber)
                {
                    throw new UnityException("Item slice is full, new items can't be created:" + this);
                }

                // Allocated lazily at ItemsNumber entries; when a new array is made, the
                // registered prefix is copied into it.
                if (mItems == null)
                {
                    mItems = new SessionItem[ItemsNumber];
                }
                else if (mItems.Length <= ItemsNumber)
                {
                    var items2 = new SessionItem[ItemsNumber];
                    if (mItemsCounter > 0)
                    {
                        Array.Copy(mItems, items2, mItemsCounter);
                    }

                    mItems = items2;
                }

                mItems[mItemsCounter++] = item;
            }
        }

        /// <summary>
        ///     This function is called by SessionItem who is trying to destroy or recycle and slice
        ///     is destroying items.
        /// </summary>
        /// <param name="item"></param>
        public virtual void OnSessionItemIsRemoved(SessionItem item)
        {
            // Items that this slice does not hold are ignored.
            if (mItemsCounter > 0)
            {
                var i = GetIndexOfItemCreated(item);
                if (i < 0)
                {
                    return;
                }

                // Swap-remove: the last entry fills the gap, so removal takes constant time but
                // changes indices, e.g. removing index 0 from three items moves the item at index
                // 2 to index 0.
                var index = mItemsCounter - 1;
                if (i != index)
                {
                    mItems[i] = mItems[index];
                    i = index;
                }

                mItems[i] = null;
                mItemsCounter--;
            }
        }

        public void OnSessionItemSliceIsSettingFilterList(List<SessionFilter> filters)
        {
            // Keeps the given list itself in place of the empty default.
            mFilters = filters;
        }

        public bool HasFilter(SessionFilter filter)
        {
            if (filter == null)
            {
                return false;
            }

            return mFilters.Contains(filter);
        }

        public bool HasFilter(string filterName)
        {
            // Resolves the name through Session, so it needs a loaded slice.
            return HasFilter(Session.GetFilter(filterName));
        }

        public Rect GetRectOfSize(bool isLocal = false)
        {
            // E.g. Size (2,1) with SizeScale (1,2) gives (2,2).
            var size = Vector2.Scale(Size, SizeScale);
            var offset = SizeOffset;

            // Before loading, an unset Size borrows the prefab's valid size, scaled by SizeScale,
            // and its valid offset plus SizeOffset.
            if (!IsPrepared && Size == Vector2.zero && SourcePrefab != null)
            {
                size = Vector2.Scale(SourcePrefab.SizeValid, SizeScale);
                offset = SourcePrefab.SizeOffsetValid + SizeOffset;
            }

            return SessionItem.GetRectOfSize(size, offset, isLocal ? null : transform);
        }

        public virtual List<SessionFilter> OnItemIsGatheringDefinedFilters(List<SessionFilter> filters)
        {
            // MoreFilters are sought first, and then the source prefab adds its own filters to the
            // same list.
            filters = Session.SeekFilters(MoreFilters, filters);
            if (SourcePrefab != null)
            {
                filters = SourcePrefab.OnItemIsGatheringDefinedFilters(filters);
            }

            return filters;
        }
    }
}
