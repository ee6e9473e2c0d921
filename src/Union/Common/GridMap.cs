/*
 * Spatial grid that buckets GridItem objects by the cells their rectangles cover, so rectangle
 * queries only scan nearby cells. On load the map size is split into cells, the cell size is
 * refitted, and the grid origin is placed so the map is centred on the transform, shifted by
 * MapOffset. Adding or removing an item updates each covered cell list and marks a cached per-cell
 * free-height table dirty. FindPlacesFor rebuilds that table when needed and scans it for empty
 * rectangles of a requested size and aspect.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Union;
using Union.Common;
using Union.Visuals;

namespace Union.Common
{
	[AddComponentMenu("Union/Common/GridMap")]
    public class GridMap : LoadableComponent
    {
        public Vector2 MapOffset = Vector2.zero;
		public Vector2 MapSize = Vector2.one;
		/// <summary>
		/// MapUnit is the requested cell size; LoadMap overwrites it with the fitted size.
		/// </summary>
		public Vector2 MapUnit = Vector2.one;
		public Vector2 Position
        {
            get { return mPosition; }
        }
        private Vector2 mPosition = Vector2.zero;
        /// <summary>
        /// Row-major cell lists indexed x + y * mapWidth; a list is created on first add, so a cell
        /// may be null or empty.
        /// </summary>
        private List<GridItem>[] map;
        private int mapWidth;
        private int mapHeight;

        /// <summary>
        /// A non-positive size or unit leaves map null, so AddItem and RemoveItem then only mark
        /// the table dirty. One extra cell is added per axis and the unit shrinks to fit: size 10
        /// with unit 3 gives ceil(3.33)+1 = 5 cells of 2.
        /// </summary>
        private void LoadMap()
        {
            if (MapSize.x <= 0 || MapSize.y <= 0 || MapUnit.x <= 0 || MapUnit.y <= 0)
                return;

            mapWidth = Mathf.CeilToInt(MapSize.x / MapUnit.x) + 1;
            mapHeight = Mathf.CeilToInt(MapSize.y / MapUnit.y) + 1;
            MapUnit.x = MapSize.x / mapWidth;
            MapUnit.y = MapSize.y / mapHeight;

            // mPosition is the minimum corner of the grid in world XY, and every cell index is
            // measured from it.
            mPosition = (Vector2)transform.position - MapSize / 2 + MapOffset;

            map = new List<GridItem>[mapWidth * mapHeight];
        }
        /// <summary>
        /// Adds the item once to each cell its rectangle covers, clipped to the map. RemoveItem
        /// walks the cells of the item's current rectangle, so the rectangle must not change
        /// between adding and removing the item.
        /// </summary>
        public void AddItem(GridItem item)
        {
            if (item == null) return;
            int x0, y0, xs, ys;
            if ((map != null) && GetMapRect(item, out x0, out y0, out xs, out ys))
            {
                for (int i = 0; i < ys; i++)
                {
                    for (int j = 0; j < xs; j++)
                    {
                        int k = j + x0 + (i + y0) * mapWidth;
                        List<GridItem> a = map[k];
                        if (a == null)
                        {
                            a = new List<GridItem>();
                            map[k] = a;
                        }
                        if (a.Contains(item))
                            continue;
                        a.Add(item);
                    }
                }
            }

            SetPlacingDirty();
        }

        public void RemoveItem(GridItem item)
        {
            if (item == null) return;
            int x0, y0, xs, ys;
            if ((map != null) && GetMapRect(item, out x0, out y0, out xs, out ys))
            {
                for (int i = 0; i < ys; i++)
                {
                    for (int j = 0; j < xs; j++)
                    {
                        int k = j + x0 + (i + y0) * mapWidth;
                        List<GridItem> a = map[k];
                        if (a == null) continue;
                        a.Remove(item);
                    }
                }
            }

            SetPlacingDirty();
        }


        /// <summary>
        /// Wraps the Rect overload using the item's GetGridRect.
        /// </summary>
        public bool GetMapRect(GridItem item, out int x0, out int y0, out int xs, out int ys, bool isValidOnly=false)
        {
            x0 = y0 = xs = ys = 0;
            if (item == null) return false;
            Rect r = item.GetGridRect();
            if (GetMapRect(r, out x0, out y0, out xs, out ys, isValidOnly))
                return true;
            return false;
        }
        /// <summary>
        /// Converts a world size to a cell count by rounding up, adding one per axis when
        /// isMaximumSize; more than one cell beyond the map fails, and exactly one beyond is
        /// clamped. With unit 2, size 5 gives 3 cells, or 4 as a maximum.
        /// </summary>
        public bool GetMapSize(Vector2 size, out int xs, out int ys, bool isMaximumSize=false)
        {
            xs = ys = 0;
            if (size.x <= 0 || size.y <= 0)
                return false;
            xs = Mathf.CeilToInt(size.x / MapUnit.x);
            ys = Mathf.CeilToInt(size.y / MapUnit.y);
            if (isMaximumSize)
            {
                xs++; ys++;
            }
            if (xs > mapWidth + 1 || ys > mapHeight + 1)
            {
                xs = ys = 0;
                return false; // too much
            }
            if (xs > mapWidth) xs = mapWidth;
            if (ys > mapHeight) ys = mapHeight;
            return true;
        }
        /// <summary>
        /// World rect of a cell range, shrunk by insideR on every side so it does not touch
        /// neighbouring cells; with unit 2, origin 0, x0 1 and xs 2 it gives x 2.001 and width
        /// 3.998.
        /// </summary>
        public Rect GetRect(int x0, int y0, int xs, int ys, float insideR = 0.001f)
        {
            if (xs <= 0 || ys <= 0) return Rect.zero;
            return new Rect(
                    x0 * MapUnit.x + mPosition.x + insideR,
                    y0 * MapUnit.y + mPosition.y + insideR,
                    xs * MapUnit.x - insideR * 2,
                    ys * MapUnit.y - insideR * 2
                );
        }

        /// <summary>
        /// Covers cells from the floor of the min edge to the ceiling of the max edge, so 2.5 to
        /// 5.5 with unit 2 gives x0 1 and xs 2. isValidOnly rejects a rect that reaches outside the
        /// map; otherwise the rect is clamped, and one lying fully outside ends with no cells and
        /// false.
        /// </summary>
        public bool GetMapRect(Rect rect, out int x0, out int y0, out int xs, out int ys, bool isValidOnly=false)
        {
            ys = xs = y0 = x0 = 0;
            if (rect.width <= 0 || rect.height <= 0)
                return false;
            x0 = Mathf.FloorToInt((rect.xMin - mPosition.x) / MapUnit.x);
            y0 = Mathf.FloorToInt((rect.yMin - mPosition.y) / MapUnit.y);
            int ix = Mathf.CeilToInt((rect.xMax - mPosition.x) / MapUnit.x);
            int iy = Mathf.CeilToInt((rect.yMax - mPosition.y) / MapUnit.y);
            if(isValidOnly)
            {
                if(x0<0 || y0<0 || ix>mapWidth || iy>mapHeight)
                { ys = xs = y0 = x0 = 0; return false; }
            }
            else
            {
                if(x0<0) x0=0;
                if(y0<0) y0=0;
                if(ix>mapWidth) ix=mapWidth;
                if(iy>mapHeight) iy=mapHeight;
            }
            if(ix<=x0 || iy<=y0)
            { ys = xs = y0 = x0 = 0; return false; }
            xs = ix - x0;
            ys = iy - y0;

            return true;
        }

        /// <summary>
        /// Collects every GridItem in the rect into the reused list, then returns the first that is
        /// a T in cell order, or null when none is.
        /// </summary>
        public T GetItemFrom<T>(Rect rect, float overlappingMin = -1) where T : GridItem
        {
            _temp_GetItemFromMap_items.Clear();
            _temp_GetItemFromMap_items = GetItemsFrom<GridItem>(rect,overlappingMin, _temp_GetItemFromMap_items, false);
            if (_temp_GetItemFromMap_items.Count <= 0) return default(T);

            foreach (GridItem item in _temp_GetItemFromMap_items)
            {
                if (item is T)
                    return (T)item;
            }
            return default(T);
        }
        /// <summary>
        /// Items already in the passed list count as found, keyed by GetGridID, so an item spanning
        /// several cells is added only once. A negative overlappingMin skips the overlap test, and
        /// isOnlyFirst returns after the first new match.
        /// </summary>
        public List<T> GetItemsFrom<T>(Rect rect, float overlappingMin=-1, List<T> items = null, bool isOnlyFirst = false) where T : GridItem
        {
            if (items == null)
                items = new List<T>();
            int x, y, xs, ys;
            if (!GetMapRect(rect, out x, out y, out xs, out ys))
                return items;

            Dictionary<int, T> addedItems = new Dictionary<int, T>();
            foreach (T item in items)
            { addedItems[item.GetGridID()] = item; }
            for (int i = 0; i < ys; i++)
            {
                for (int j = 0; j < xs; j++)
                {
                    int k = j + x + (i + y) * mapWidth;
                    List<GridItem> a = map[k];
                    if (a == null) continue;
                    foreach (GridItem item in a)
                    {
                        if (!(item is T)) continue;
                        if (addedItems.ContainsKey(item.GetGridID())) continue;
                        if (overlappingMin >= 0)
                        {
                            float overlapping = Toolkit.RectOverlapping(item.GetGridRect(), rect);
                            if (overlapping < overlappingMin) continue;
                        }
                        items.Add((T)item);
                        if (isOnlyFirst)
                            return items;
                        addedItems[item.GetGridID()] = (T)item;
                    }
                }
            }
            return items;
        }

        private void LoadPlacing()
        {
            isPlacingDirty = true;
        }
        private void SetPlacingDirty()
        {
            isPlacingDirty = true;
        }
        private bool isPlacingDirty = false;
        private List<GridItem> _temp_GetItemFromMap_items = new List<GridItem>();
        private int[] verticalPlacingMap = null;
        /// <summary>
        /// For each column, walks from the top row down counting consecutive empty cells, so each
        /// entry is the free run from that cell up to the next occupied one. In a 6-row column with
        /// items at rows 4 and 1, rows 5 to 0 get 1, 0, 1, 2, 0, 1.
        /// </summary>
        private void RefreshVerticalPlacingMap()
        {
            if (verticalPlacingMap != null && !isPlacingDirty) return;
            if (verticalPlacingMap == null)
                verticalPlacingMap = new int[mapWidth * mapHeight];
            for (int j=0;j<mapWidth;j++)
            {
                int emptyBefore = 0;
                for (int i = mapHeight - 1; i >= 0; i--)
                {
                    int k = j + i * mapWidth;
                    List<GridItem> a = map[k];
                    if (a == null)
                    {
                        emptyBefore++;
                    }
                    else if (a.Count <= 0)
                    {
                        emptyBefore++;
                    }
                    else
                    {
                        emptyBefore = 0;
                    }
                    verticalPlacingMap[k] = emptyBefore;
                }
            }
            isPlacingDirty = false;
        }
        /// <summary>
        /// Returns the first rect from the largest-only search, or Rect.zero when nothing fits.
        /// </summary>
        public Rect FindPlaceFor(Vector2 size, float ratioMin = 1.0f)
        {
            List<Rect> rs = FindPlacesFor(size, ratioMin, true);
            if (rs.Count <= 0) return Rect.zero;
            return rs[0];
        }
        /// <summary>
        /// Counts sizes in cells: the target as a maximum size, and a lower bound scaled by
        /// ratioMin of at least 1 by 1. From each cell it extends right while the smallest free
        /// height stays at least what that width needs at the target aspect, and keeps the widest
        /// run. Runs of at least wMin by hMin are reported.
        /// </summary>
        public List<Rect> FindPlacesFor(Vector2 size, float ratioMin = 1.0f, bool isLargestOnly=false)
        {
            RefreshVerticalPlacingMap();
            List<Rect> rects = new List<Rect>();
            int ws, hs;
            if (!GetMapSize(size, out ws, out hs, true))
                return rects;
            int wMin, hMin;
            if (ratioMin <= 0)
            {
                wMin = 1; hMin = 1;
            }
            else
            {
                if (!GetMapSize(size * ratioMin, out wMin, out hMin))
                    return rects;
                if (wMin < 1) wMin = 1;
                if (hMin < 1) hMin = 1;
            }
            float largestRatio = 0;
            // A target 4 cells wide and 2 high gives 0.5, so a 3-cell run needs floor(1.5) = 1
            // free cell of height.
            float sizeWHRatio = (float)hs / (float)ws;
            for (int i=0;i<mapHeight;i++)
            {
                for (int j=0;j<mapWidth;j++)
                {
                    int w = 0, h = 0, hm = 0;
                    for (int ij=j;ij<mapWidth;ij++)
                    {
                        int k = ij + i * mapWidth;
                        int wc = ij - j + 1;
                        int hv = verticalPlacingMap[k];
                        // hm is the smallest free height seen in the run so far; hv is clamped to
                        // it, so the rectangle never rises above any column's free space.
                        if (hm == 0 || hv < hm)
                            hm = hv;
                        else
                            hv = hm;
                        int hvRequired = Mathf.FloorToInt(wc * sizeWHRatio);
                        if(hm < hvRequired || hm == 0) break; // can't continue on left
                        w = wc; h = hv;
                    }
                    if (w >= wMin && h >= hMin)
                    {
                        if (isLargestOnly)
                        {
                            // A new best ratio clears the list before adding, so the first entry
                            // is the first rect to reach the highest ratio; rects with an equal or
                            // lower ratio are still appended after it.
                            float r = Mathf.Min(w / wMin, h / hMin); // largetRatio is always max at this point
                            if(r>largestRatio)
                            {
                                largestRatio = r;
                                rects.Clear();
                            }
                        }
                        Rect rect = GetRect(j, i, w, h);
                        rects.Add(rect);
                    }
                }
            }
            return rects;
        }


        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();
        }
        /// <summary>
        /// The map must be laid out before items can be stored, and LoadPlacing marks the
        /// free-height table for rebuilding.
        /// </summary>
        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();

            LoadMap();
            LoadPlacing();
        }
    }
}
