/*
 * Maintains a pyramid of occupancy grids for one shape on a scatter plane and uses it both for
 * overlap tests and for picking random placement points away from occupied cells. Level 0 is
 * rasterized from a sphere or from a rotated, optionally textured rectangle through the ScScatter
 * conversions. Each coarser level is rebuilt from the one below by RefreshMapsAboveFine, so a
 * coarse cell summarizes a 2×2 block as Empty, Partly or Full. IsOverlapping and Add compare two
 * ScMaps level by level in a shared absolute grid built on that halving. CreateOdds scores the
 * free cells of one level and sorts them into buckets. DealPlacebyOdds then draws positions that
 * favour the highest buckets, while cells marked by ExcludePlace fall to the lowest bucket.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Union.Scatter
{
    public class ScMap
    {
        public ScScatter Scatter = null;

        public ScMap(ScScatter scatter)
        {
            Scatter = scatter;
            AwakeOdds();
        }
        
        /// <summary>
        /// Values stored in each field byte. The fine level, as filled by SetBySphere, SetByRect
        /// and Fill, holds only Empty or Full; Partly appears on coarser levels where a 2×2 block
        /// is mixed.
        /// </summary>
        public enum Fields
        {
            Empty = 0,
            Partly,
            Full,
        }

        /// <summary>
        /// One grid per dividing level, index 0 being the fine map and each next one roughly half
        /// the size; null until CreateMaps runs and again after DeleteMaps.
        /// </summary>
        private ScOneMap[] mapsByDividings = null;
        /// <summary>
        /// While set, CreateMaps (when the size differs), DeleteMaps and RefreshMapsAboveFine
        /// throw. This also makes SetBySphere, SetByRect and Fill throw whenever they need to
        /// rebuild or refresh the levels.
        /// </summary>
        private bool mapsAreLocked = false;

        public bool IsLocked { get { return mapsAreLocked; } set { mapsAreLocked = value; } }

        /// <summary>
        /// Fine-grid position of the rectangle center, written only by SetByRect when the map
        /// position changes.
        /// </summary>
        private int fineCenterX = 0;
        private int fineCenterY = 0;
        /// <summary>
        /// -1 marks that no maps exist, so the first CreateMaps call never takes the same-size
        /// early return.
        /// </summary>
        private int fineWidth = -1;
        private int fineHeight = -1;
        /// <summary>
        /// Angle of the last rectangle rasterized by SetByRect; a different angle forces a new
        /// rasterization even when the fine size is unchanged.
        /// </summary>
        private float angle = 0f;
        public int FineMapCenterX { get { return fineCenterX; } }
        public int FineMapCenterY { get { return fineCenterY; } }
        public int FineMapWidth { get { return fineWidth; } }
        public int FineMapHeight { get { return fineHeight; } }

        /// <summary>
        /// Extent of the last shape's box on the plane. SetByRect stores the full width and height,
        /// while SetBySphere stores half the extent (radius plus border on each axis).
        /// </summary>
        private Vector2 mContainerSize = Vector2.zero;
        public Vector2 ContainerSize { get { return mContainerSize; } }

        private void AwakeMaps()
        {
            mapsAreLocked = false;
            fineCenterX = 0;
            fineCenterY = 0;
            fineWidth = -1;
            fineHeight = -1;
            angle = 0f;
            mContainerSize = Vector2.zero;
        }

        /// <summary>
        /// Allocates the pyramid with one level per dividing reported by Scatter, each level
        /// width/2+1 by height/2+1 of the level below; 100×60 with three dividings gives 100×60,
        /// 51×31 and 26×16. The +1 covers the extra coarse cell needed when a level's position is
        /// odd. When the size matches the current one nothing happens, so existing fields are kept
        /// and callers that need a clean grid must overwrite them.
        /// </summary>
        public void CreateMaps(int fineWidth, int fineHeight)
        {
            if (this.fineWidth == fineWidth
                && this.fineHeight == fineHeight)
            {
                return;
            }
            // The size check comes first, so a locked map asked for its current size returns
            // quietly instead of throwing.
            if (mapsAreLocked)
            {
                throw new UnityException("Maps are locked, can't be recreate!");
            }
            DeleteMaps();
            this.fineWidth = fineWidth;
            this.fineHeight = fineHeight;
            int demand = Scatter.GetDividingsNumber();
            mapsByDividings = new ScOneMap[demand];
            int width = fineWidth;
            int height = fineHeight;
            // Every level starts at the origin; RefreshMapsAboveFine later derives the coarser
            // positions from the fine map.
            for (int depth = 0; depth < demand; depth++)
            {
                ScOneMap map = new ScOneMap();
                mapsByDividings[depth] = map;
                map.dividingIndex = depth;
                map.posX = 0;
                map.posY = 0;
                map.width = width;
                map.height = height;
                if (map.width > 10000)
                {
                    Debug.Log("map create:"+ map.width+"*"+ map.height+", dividingIndex:"+depth);
                }
                map.fields = new byte[map.width * map.height];
                for (int i = 0; i < map.fields.Length; i++)
                {
                    map.fields[i] = 0;
                }
                width = width / 2 + 1;
                height = height / 2 + 1;
            }
        }

        /// <summary>
        /// Resets width and height to -1 so the next CreateMaps always reallocates; the odds grids
        /// and excluded places are left as they are.
        /// </summary>
        public void DeleteMaps()
        {
            if (mapsAreLocked)
            {
                throw new UnityException("Maps are locked, can't be recreate!");
            }
            mapsByDividings = null;
            fineWidth = -1;
            fineHeight = -1;
        }

        /// <summary>
        /// Returns level 0, or null when no maps exist.
        /// </summary>
        public ScOneMap GetFineMap()
        {
            if (mapsByDividings == null)
            {
                return null;
            }
            if (mapsByDividings.Length <= 0)
            {
                return null;
            }
            return mapsByDividings[0];
        }

        public ScOneMap GetOneMap(int dividingIndex)
        {
            if (mapsByDividings == null)
            {
                return null;
            }
            if (dividingIndex < 0 || dividingIndex >= mapsByDividings.Length)
            {
                return null;
            }
            return mapsByDividings[dividingIndex];
        }

        /// <summary>
        /// Takes absolute fine-grid coordinates. They are divided by the level's divider from
        /// Scatter and shifted by the level's position, and anything outside the level reads as
        /// Empty, as does a null map.
        /// </summary>
        public Fields GetOneMapFieldAtFinePos(ScOneMap map, int fineX, int fineY)
        {
            if (map == null)
            {
                return Fields.Empty;
            }
            ScScatter.Dividings dividing = Scatter.GetDivindingsInOrder(map.dividingIndex);
            int div = Scatter.GetDividerToFine(dividing);
            int x = fineX / div - map.posX;
            int y = fineY / div - map.posY;
            if (x < 0 || y < 0 || x >= map.width || y >= map.height)
            {
                return Fields.Empty;
            }
            return (Fields)(map.fields[x + y * map.width]);
        }

        public int GetOneMapsNumber()
        {
            if (mapsByDividings == null)
            {
                return 0;
            }
            return mapsByDividings.Length;
        }

        /// <summary>
        /// Rebuilds every level above the fine map in order, each from the level just below it held
        /// in just, so each pass reads an already refreshed level. A coarse cell at absolute (x, y)
        /// covers fine cells (2x..2x+1, 2y..2y+1), and their bytes are summed. Four Full children
        /// give 8 and make the cell Full, four Empty ones give Empty, and any mix, such as 2+2+1+0
        /// = 5, gives Partly.
        /// </summary>
        public void RefreshMapsAboveFine()
        {
            if (mapsAreLocked)
            {
                throw new UnityException("Maps are locked, can't be refreshed!");
            }
            if (mapsByDividings == null)
            {
                return;
            }
            ScOneMap just; ScOneMap map; just = GetFineMap();
            for (int mindex = 1; mindex < mapsByDividings.Length; mindex++)
            {
                map = GetOneMap(mindex);
                if (map == null)
                {
                    break;
                }
                // Halving the position with a shift keeps all levels on one absolute grid, which
                // Add and IsOverlapping rely on when they compare two maps cell by cell. The shift
                // rounds negative odd positions down, so -3 becomes -2.
                map.posX = just.posX >> 1;
                map.posY = just.posY >> 1;
                int left = map.posX;
                int top = map.posY;
                int right = map.posX + map.width;
                int bottom = map.posY + map.height;
                for (int y = top; y < bottom; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        byte amount = 0;
                        int jx = (x << 1) - just.posX;
                        int jy = (y << 1) - just.posY;
                        for (int c = 0; c < 4; c++)
                        {
                            int nx = jx + (c & 1);
                            int ny = jy + ((c & 2) >> 1);
                            // Children outside the finer level count as Empty, so a coarse cell at
                            // an edge can be Full only when all four of its children lie inside.
                            if (nx < 0 || ny < 0)
                            {
                                continue;
                            }
                            if (nx >= just.width || ny >= just.height)
                            {
                                continue;
                            }
                            amount += just.fields[nx + ny * just.width];
                        }
                        int index = x - left + (y - top) * map.width;
                        if (amount <= 0)
                        {
                            map.fields[index] = 0;
                        }
                        else if (amount >= 8)
                        {
                            map.fields[index] = 2;
                        }
                        else
                        {
                            map.fields[index] = 1;
                        }
                    }
                }
                just = map;
            }
        }

        /// <summary>
        /// Returns the half extent of the sphere's box on each axis: the radius plus any positive
        /// border. center is not used. For radius 3 and border 1 the result is (4, 4).
        /// </summary>
        public Vector2 GetContainerSizeBySphere(Vector2 center, float radius, float border)
        {
            if (border > 0f)
            {
                radius += border;
            }
            return new Vector2(radius, radius);
        }

        /// <summary>
        /// Rasterizes a circle of radius plus border around center into the fine map, making the
        /// inside Full when isFull and everything Empty otherwise. The coarser levels are rebuilt
        /// afterwards if the size or the position changed.
        /// </summary>
        public void SetBySphere(Vector2 center, float radius, float border, bool isFull)
        {
            mContainerSize = GetContainerSizeBySphere(center, radius, border);
            if (border > 0f)
            {
                radius += border;
            }
            // The plane size passed is twice the half extent and the corner is center minus the
            // half extent, so the fine map spans the square around the circle, border included.
            int mapWidth; int mapHeight; Scatter.ConvertPlaneSizeToFineMap(out mapWidth, out mapHeight, mContainerSize * 2f);
            if (mapWidth <= 0 || mapHeight <= 0)
            {
                return;
            }
            int mapX; int mapY; Scatter.ConvertPlanePosToFineMap(out mapX, out mapY, center - mContainerSize);
            ScOneMap map = GetFineMap();
            bool mapChanged = false;
            // Rasterization happens only when the fine size changes. When only the center moves,
            // the fields are kept and only the position below is updated, so the cells keep the
            // shape from the last rasterization.
            if (fineWidth != mapWidth || fineHeight != mapHeight)
            {
                CreateMaps(mapWidth, mapHeight);
                map = GetFineMap();
                mapChanged = true;
                if (!isFull)
                {
                    for (int i = 0; i < map.fields.Length; i++)
                    {
                        map.fields[i] = 0;
                    }
                }
                else
                {
                    // A cell becomes Full when the plane point returned for it by
                    // ConvertFineMapPosToPlane lies within radius (border included) of center;
                    // comparing squared lengths avoids a square root.
                    float radius2 = radius * radius;
                    for (int y = 0; y < mapHeight; y++)
                    {
                        for (int x = 0; x < mapWidth; x++)
                        {
                            int field = x + y * mapWidth;
                            Vector2 mapPos = Scatter.ConvertFineMapPosToPlane(mapX + x, mapY + y);
                            if ((mapPos - center).sqrMagnitude <= radius2)
                            {
                                map.fields[field] = 2;
                            }
                            else
                            {
                                map.fields[field] = 0;
                            }
                        }
                    }
                }
            }
            // After CreateMaps the fine map sits at (0, 0), so this step also places a freshly
            // created map; any size or position change rebuilds the coarser levels.
            if (mapX != map.posX || mapY != map.posY)
            {
                map.posX = mapX;
                map.posY = mapY;
                mapChanged = true;
            }
            if (mapChanged)
            {
                RefreshMapsAboveFine();
            }
        }

        /// <summary>
        /// Finds the axis-aligned box of the rectangle rotated by angle degrees. It rotates the
        /// vectors (size.x, size.y) and (size.x, -size.y) and keeps the larger absolute component
        /// on each axis, then adds the border on both sides. For size (4, 2) at 90 degrees both
        /// vectors become (2, 4) in absolute value, so the box is (2, 4); with border 1 it is (4,
        /// 6).
        /// </summary>
        public Vector2 GetContainerSizeByRect(Vector2 center, Vector2 size, float angle, float border)
        {
            Vector2 containerSize = new Vector2(size.x, size.y);
            float angleSin = 0f, angleCos = 0f;
            if (angle != 0f)
            {
                angleSin = -Mathf.Sin(Mathf.Deg2Rad * angle);
                angleCos = Mathf.Cos(Mathf.Deg2Rad * angle);
                Vector2 box1Size = new Vector2(size.x * angleCos - size.y * angleSin, size.y * angleCos + size.x * angleSin);
                Vector2 box2Size = new Vector2(size.x * angleCos - (-size.y) * angleSin, (-size.y) * angleCos + size.x * angleSin);
                if (box1Size.x < 0.0f) box1Size.x = -box1Size.x;
                if (box1Size.y < 0.0f) box1Size.y = -box1Size.y;
                if (box2Size.x < 0.0f) box2Size.x = -box2Size.x;
                if (box2Size.y < 0.0f) box2Size.y = -box2Size.y;
                containerSize = box1Size;
                if (containerSize.x < box2Size.x) containerSize.x = box2Size.x;
                if (containerSize.y < box2Size.y) containerSize.y = box2Size.y;
            }
            if (border > 0f)
            {
                containerSize.x += border * 2f;
                containerSize.y += border * 2f;
            }
            return containerSize;
        }

        /// <summary>
        /// Rasterizes a rectangle of the given size into the fine map, rotated by angle around
        /// center and widened by border. A cell can be made Full by the rectangle alone, by a set
        /// bit of a packed alpha map, or by a texel with nonzero alpha, each sampled over
        /// textureRect. Rasterization reruns when the fine size or the angle changes, or when
        /// IsTextureChanged is set; otherwise only the position is updated.
        /// </summary>
        public void SetByRect(Vector2 center, Vector2 size, float angle, float border, bool isFull, Texture2D texture, Rect textureRect, bool IsTextureChanged, int[] alphaMap, int alphaMapWidth, int alphaMapHeight, int alphaMapDivider)
        {
            mContainerSize = GetContainerSizeByRect(center, size, angle, border);
            int mapWidth; int mapHeight; Scatter.ConvertPlaneSizeToFineMap(out mapWidth, out mapHeight, mContainerSize);
            if (mapWidth <= 0 || mapHeight <= 0)
            {
                return;
            }
            int mapX; int mapY; Scatter.ConvertPlanePosToFineMap(out mapX, out mapY, center - mContainerSize * 0.5f);
            ScOneMap map = GetFineMap();
            bool mapChanged = false;
            if (fineWidth != mapWidth || fineHeight != mapHeight
                || this.angle != angle || IsTextureChanged)
            {
                this.angle = angle;
                CreateMaps(mapWidth, mapHeight);
                map = GetFineMap();
                mapChanged = true;
                float angleSin = 0f, angleCos = 0f;
                if (angle != 0f)
                {
                    angleSin = -Mathf.Sin(Mathf.Deg2Rad * angle);
                    angleCos = Mathf.Cos(Mathf.Deg2Rad * angle);
                }
                // An empty alpha map is treated as none, so either the texture pixels or the plain
                // rectangle decide coverage instead.
                if (alphaMap != null
                    && alphaMap.Length <= 0)
                {
                    alphaMap = null;
                }
                Color32[] textureColors = null;
                int textureWidth = 0, texColorXmin = 0, texColorYmin = 0, texColorXmax = 0, texColorYmax = 0;
                // The texture rect is widened to whole texels by flooring its minimum and ceiling
                // its maximum. Pixels are read only when no alpha map is given, because an alpha
                // map only needs these bounds from the texture. With an alpha map but no texture,
                // the bounds stay 0 and every sample below is rejected.
                if (texture != null)
                {
                    textureWidth = texture.width;
                    texColorXmin = Mathf.FloorToInt(textureRect.min.x);
                    texColorYmin = Mathf.FloorToInt(textureRect.min.y);
                    texColorXmax = Mathf.CeilToInt(textureRect.max.x);
                    texColorYmax = Mathf.CeilToInt(textureRect.max.y);
                    if (alphaMap == null)
                    {
                        textureColors = texture.GetPixels32();
                    }
                }
                // CreateMaps keeps the old fields when the size is unchanged, so every field is
                // overwritten here. An unrotated plain rectangle fills its whole box, border
                // included, in one step. All other cases start Empty and are marked by the passes
                // below.
                if (isFull
                    && textureColors == null
                    && alphaMap == null
                    && angle == 0f)
                {
                    for (int i = 0; i < map.fields.Length; i++)
                    {
                        map.fields[i] = 2;
                    }
                }
                else
                {
                    for (int i = 0; i < map.fields.Length; i++)
                    {
                        map.fields[i] = 0;
                    }
                }
                if (isFull
                    && (textureColors != null || alphaMap != null || angle != 0f))
                {
                    // Each pass grows the test box on every side by wt = b * FineUnit, in steps of
                    // four fine units, until wt reaches border. Passes only ever set cells Full,
                    // so the result is the union of the shape stretched over each box size. A
                    // border of 10 fine units gives passes at 0, 4, 8 and 10. A border of 0 or
                    // less gives one pass, and a negative border shrinks the box by that amount.
                    for (int b = 0;; b+=4
                        )
                    {
                        float wt = (float)b * Scatter.FineUnit;
                        if (wt > border)
                        {
                            wt = border;
                        }
                        Vector2 wbox = new Vector2(size.x + wt * 2f, size.y + wt * 2f);
                        Vector2 wboxHalf = wbox * 0.5f;
                        for (int y = 0; y < mapHeight; y++)
                        {
                            for (int x = 0; x < mapWidth; x++)
                            {
                                int field = x + y * mapWidth;
                                Vector2 mapPos = Scatter.ConvertFineMapPosToPlane(mapX + x, mapY + y);
                                Vector2 dif = mapPos - center;
                                Vector2 rotatedDif;
                                // angleSin holds the negated sine, so this rotates the offset by
                                // -angle into the rectangle's own frame, where the box test is
                                // axis-aligned.
                                if (angle != 0f)
                                {
                                    rotatedDif = new Vector2(dif.x * angleCos - dif.y * angleSin, dif.y * angleCos + dif.x * angleSin);
                                }
                                else
                                {
                                    rotatedDif = dif;
                                }
                                if (rotatedDif.x >= -wboxHalf.x && rotatedDif.x <= wboxHalf.x
                                    && rotatedDif.y >= -wboxHalf.y && rotatedDif.y <= wboxHalf.y)
                                {
                                    if (textureColors == null && alphaMap == null)
                                    {
                                        map.fields[field] = 2;
                                    }
                                    else
                                    {
                                        // The local offset is mapped linearly from the box onto
                                        // the texture rect. For a box 6 wide over texels 0..64,
                                        // the center gives (0 + 3) * 64 / 6 = 32. A point on the
                                        // box's far edge maps to the rect maximum, which the range
                                        // check below rejects.
                                        int texX = (int)((rotatedDif.x + wboxHalf.x) * (texColorXmax - texColorXmin) / wbox.x) + texColorXmin;
                                        int texY = (int)((rotatedDif.y + wboxHalf.y) * (texColorYmax - texColorYmin) / wbox.y) + texColorYmin;
                                        if (texX < texColorXmin || texY < texColorYmin || texX >= texColorXmax || texY >= texColorYmax)
                                        {
                                            continue;//texture is too small
                                        }
                                        if (alphaMap != null)
                                        {
                                            // The alpha map is a bit set packed 32 bits per int,
                                            // with (alphaMapWidth + 31) / 32 ints per row. It is
                                            // indexed by the texel offset from the rect minimum
                                            // divided by alphaMapDivider. With alphaMapWidth 40 a
                                            // row holds 2 ints, and column 35 is bit 3 of the
                                            // second int.
                                            int invAlphaMapWidth = (alphaMapWidth + 31) / 32;
                                            int invAlphaX = (texX - texColorXmin) / alphaMapDivider;
                                            int invAlphaY = (texY - texColorYmin) / alphaMapDivider;
                                            if ((alphaMap[(invAlphaX >> 5) + invAlphaY * invAlphaMapWidth] & (1 << (invAlphaX & 31))) != 0)
                                            {
                                                map.fields[field] = 2;
                                            }
                                        }
                                        else if (textureColors != null)
                                        {
                                            Color32 color = textureColors[texX + texY * textureWidth];
                                            // Color32 alpha is a byte, so this test passes for any
                                            // alpha of 1 or more.
                                            if (color.a >= 0.01f)
                                            {
                                                map.fields[field] = 2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (wt >= border)
                        {
                            break;
                        }
                    }
                }
            }
            // The fine center is converted only when the position changes, so it keeps its
            // previous value when only the shape changed.
            if (mapX != map.posX || mapY != map.posY)
            {
                map.posX = mapX;
                map.posY = mapY;
                Scatter.ConvertPlanePosToFineMap(out fineCenterX, out fineCenterY, center);
                mapChanged = true;
            }
            if (mapChanged)
            {
                RefreshMapsAboveFine();
            }
        }

        /// <summary>
        /// Sets the whole fine map Full or Empty and rebuilds the coarser levels. It does nothing
        /// when there are no maps and throws through RefreshMapsAboveFine when the map is locked.
        /// </summary>
        public void Fill(bool isFull)
        {
            ScOneMap map = GetFineMap();
            if (map == null)
            {
                return;
            }
            if (isFull)
            {
                for (int i = 0; i < map.fields.Length; i++)
                {
                    map.fields[i] = 2;
                }
            }
            else
            {
                for (int i = 0; i < map.fields.Length; i++)
                {
                    map.fields[i] = 0;
                }
            }
            RefreshMapsAboveFine();
        }

        /// <summary>
        /// Merges other into this map level by level, over the levels both have, aligning the two
        /// by the difference of their positions. A non-empty cell of other overwrites the matching
        /// cell unless that cell is already Full, so Full wins over Partly. Cells of other outside
        /// this map's extent are dropped. Coarser levels are merged directly rather than rebuilt
        /// from the merged fine map.
        /// </summary>
        public void Add(ScMap other)
        {
            if (other == null)
            {
                return;
            }
            int demand = GetOneMapsNumber();
            int olen = other.GetOneMapsNumber();
            for (int depth = 0; depth < demand; depth++)
            {
                if (depth >= olen)
                {
                    break;
                }
                ScOneMap map = GetOneMap(depth);
                ScOneMap omap = other.GetOneMap(depth);
                int difX = omap.posX - map.posX;
                int difY = omap.posY - map.posY;
                for (int y = 0; y < omap.height; y++)
                {
                    for (int x = 0; x < omap.width; x++)
                    {
                        int oindex = x + y * omap.width;
                        int x2 = x + difX;
                        int y2 = y + difY;
                        if (x2 < 0 || y2 < 0)
                        {
                            continue;
                        }
                        if (x2 >= map.width || y2 >= map.height)
                        {
                            continue;
                        }
                        int index = x2 + y2 * map.width;
                        Fields field = (Fields)(map.fields[index]);
                        if (field == Fields.Full)
                        {
                            continue;
                        }
                        Fields ofield = (Fields)(omap.fields[oindex]);
                        if (ofield == Fields.Empty)
                        {
                            continue;
                        }
                        map.fields[index] = (byte)ofield;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates are relative to the fine map's own origin, not absolute like those of
        /// GetOneMapFieldAtFinePos; anything outside reads as Empty.
        /// </summary>
        public Fields GetFineFieldMapAt(int posX, int posY)
        {
            ScOneMap map = GetFineMap();
            if (map == null)
            {
                return Fields.Empty;
            }
            if (posX < 0 || posY < 0)
            {
                return Fields.Empty;
            }
            if (posX >= map.width || posY >= map.height)
            {
                return Fields.Empty;
            }
            return (Fields)(map.fields[posX + posY * map.width]);
        }

        public bool IsFullFieldOnFineMapAt(int posX, int posY)
        {
            return (GetFineFieldMapAt(posX, posY) == Fields.Full);
        }

        /// <summary>
        /// Tests whether the two shapes share an occupied cell by descending from the coarsest
        /// level. A non-empty pair where either side is Full proves an overlap, since a Full coarse
        /// cell built by RefreshMapsAboveFine has only Full cells below it. A pair of Partly cells
        /// is stored, and only its four children are examined on the next finer level. The search
        /// returns false as soon as a level stores no pair.
        /// </summary>
        public bool IsOverlapping(ScMap other)
        {
            if (other == null)
            {
                return false;
            }
            // places is a ring buffer of absolute (x, y) pairs supplied by Scatter. placeIndex
            // reads the pairs stored for the previous level, which end at placeIndex1, while
            // placeIndex2 appends pairs for the next level. A placeIndex of -1 marks the first
            // level, which is scanned in full.
            int[] places = Scatter.GetMapOverlappingPlaces();
            int placeIndex = -1, placeIndex1 = 0, placeIndex2 = 0;
            int demand = GetOneMapsNumber();
            int olen = other.GetOneMapsNumber();
            // The walk starts at this map's coarsest level and stops at the first depth that other
            // does not have.
            for (int depth = demand - 1; depth >= 0; depth--)
            {
                if (depth >= olen)
                {
                    break;
                }
                ScOneMap map = GetOneMap(depth);
                ScOneMap omap = other.GetOneMap(depth);
                int dfX = omap.posX - map.posX;
                int dfY = omap.posY - map.posY;
                if (placeIndex < 0)
                {
                    for (int py = 0; py < omap.height; py++)
                    {
                        for (int px = 0; px < omap.width; px++)
                        {
                            int oindex = px + py * omap.width;
                            Fields ofield = (Fields)(omap.fields[oindex]);
                            if (ofield == Fields.Empty)
                            {
                                continue;
                            }
                            int x1 = px + dfX;
                            int y1 = py + dfY;
                            if (x1 < 0 || y1 < 0)
                            {
                                continue;
                            }
                            if (x1 >= map.width || y1 >= map.height)
                            {
                                continue;
                            }
                            int index = x1 + y1 * map.width;
                            Fields field = (Fields)(map.fields[index]);
                            if (field == Fields.Empty)
                            {
                                continue;
                            }
                            if (field == Fields.Full || ofield == Fields.Full)
                            {
                                return true;
                            }
                            // Pairs are stored in absolute coordinates of this level, so the next
                            // level finds their children at twice these values in both maps.
                            places[placeIndex2++] = px + omap.posX; places[placeIndex2++] = py + omap.posY;
                            if (placeIndex2 >= places.Length)
                            {
                                placeIndex2 = 0;
                            }
                        }
                    }
                }
                else
                {
                    for (;;)
                    {
                        if (placeIndex == placeIndex1)
                        {
                            break;
                        }
                        int opx = places[placeIndex++], opy = places[placeIndex++];
                        if (placeIndex >= places.Length)
                        {
                            placeIndex = 0;
                        }
                        // A stored cell (opx, opy) has its children at absolute (2opx..2opx+1,
                        // 2opy..2opy+1) on this finer level; they are then made relative to each
                        // map's own position.
                        int mux = opx << 1, muy = opy << 1;
                        int x1 = mux - map.posX;
                        int y1 = muy - map.posY;
                        int mox = mux - omap.posX;
                        int moy = muy - omap.posY;
                        for (int i = 0; i < 4; i++)
                        {
                            int mox1 = mox + (i & 1);
                            int moy1 = moy + ((i & 2) >> 1);
                            if (mox1 < 0 || moy1 < 0)
                            {
                                continue;
                            }
                            if (mox1 >= omap.width || moy1 >= omap.height)
                            {
                                continue;
                            }
                            int oindex = mox1 + moy1 * omap.width;
                            Fields ofield = (Fields)(omap.fields[oindex]);
                            if (ofield == Fields.Empty)
                            {
                                continue;
                            }
                            int x2 = x1 + (i & 1);
                            int y2 = y1 + ((i & 2) >> 1);
                            if (x2 < 0 || y2 < 0)
                            {
                                continue;
                            }
                            if (x2 >= map.width || y2 >= map.height)
                            {
                                continue;
                            }
                            int index = x2 + y2 * map.width;
                            Fields field = (Fields)(map.fields[index]);
                            if (field == Fields.Empty)
                            {
                                continue;
                            }
                            if (field == Fields.Full || ofield == Fields.Full)
                            {
                                return true;
                            }
                            places[placeIndex2++] = mox1 + omap.posX; places[placeIndex2++] = moy1 + omap.posY;
                            if (placeIndex2 >= places.Length)
                            {
                                placeIndex2 = 0;
                            }
                        }
                    }
                }
                // When a level stores no Partly pair, no deeper level can overlap. Otherwise the
                // pairs just written become the read range for the next level.
                if (placeIndex2 == placeIndex1)
                {
                    break;
                }
                placeIndex = placeIndex1;
                placeIndex1 = placeIndex2;
            }
            return false;
        }

        /// <summary>
        /// Cap on the odds value of a single cell.
        /// </summary>
        private static int oddsMaxInChunk = 100;
        /// <summary>
        /// Number of buckets. It is also the value ExcludePlace writes, which is large enough to
        /// push any marked cell into bucket 0.
        /// </summary>
        private static int oddsDistributionLimit = 100;

        protected int oddsDividingIndex = -1;
        protected ScScatter.Dividings oddsDividing = ScScatter.Dividings.D16;
        protected int[] oddsMap = null;
        protected int oddsMaxInMap = 0;
        protected int[] oddsExcludedMap = null;
        protected int oddsExcludedCounter = 0;
        /// <summary>
        /// Buckets of cells grouped by odds value, allocated once. After CreateOdds,
        /// oddsUsedDistributions lists the non-empty buckets in ascending order.
        /// </summary>
        protected ScOddsMapDistribution[] oddsDistributions = null;
        protected ScOddsMapDistribution[] oddsUsedDistributions = null;
        protected int oddsUsedDistributionsNumber = 0;
        protected int oddsAllDistributedOddsNumber = 0;
        protected int oddsTopDistributedOddsNumber = 0;
        /// <summary>
        /// Cache of up to 20 dealt (x, y) cells, consumed from the end by DealPlacebyOdds and
        /// refilled when empty.
        /// </summary>
        protected int[] oddsDealtMapPlaces = new int[40];
        protected int oddsDealtMapPlaceSize = 0;

        private void AwakeOdds()
        {
        }

        /// <summary>
        /// Drops the odds grids, so HasOdds returns false and DealPlacebyOdds throws; the bucket
        /// arrays are kept for reuse.
        /// </summary>
        public void ClearOdds()
        {
            oddsMap = null;
            oddsExcludedMap = null;
            oddsExcludedCounter = 0;
            oddsMaxInMap = -1;
            oddsDividingIndex = -1;
            oddsDealtMapPlaceSize = 0;
        }

        /// <summary>
        /// Scores every free cell of one level by its distance from occupied cells and sorts the
        /// cells into buckets for DealPlacebyOdds. A negative index reuses the last level. The
        /// grids are reallocated only when the level or its size changes, which also clears
        /// exclusions, so exclusions survive a recomputation of the same level.
        /// </summary>
        public void CreateOdds(int dividingIndex = -1)
        {
            if (dividingIndex < 0)
            {
                dividingIndex = oddsDividingIndex;
            }
            ScOneMap map = GetOneMap(dividingIndex);
            if (map == null)
            {
                ClearOdds();
                return;
            }
            if (oddsDividingIndex != dividingIndex
                || oddsMap == null || oddsMap.Length != map.width * map.height)
            {
                oddsDividing = Scatter.GetDivindingsInOrder(dividingIndex);
                oddsDividingIndex = dividingIndex;
                oddsMap = new int[map.width * map.height];
                oddsExcludedMap = new int[map.width * map.height];
                ClearExcludedPlaces();
            }
            oddsMaxInMap = -1;
            if (oddsDistributions == null)
            {
                oddsDistributions = new ScOddsMapDistribution[oddsDistributionLimit];
                for (int i = 0; i < oddsDistributions.Length; i++)
                {
                    oddsDistributions[i] = new ScOddsMapDistribution();
                }
                oddsUsedDistributions = new ScOddsMapDistribution[oddsDistributionLimit];
                oddsUsedDistributionsNumber = 0;
                oddsAllDistributedOddsNumber = 0;
                oddsTopDistributedOddsNumber = 0;
            }
            int step;
            // step is a percentage bonus for runs that touch a line's end. It is derived from
            // ScatteringBorderForUnits b as 100 / ((1 - b) / 2) - 100. So b = 0 gives 100, b = 0.5
            // gives 300, b of 0.98 or more gives the ceiling of 10000, and b of -1 or less gives
            // 0.
            if (Scatter.ScatteringBorderForUnits > -1f)
            {
                float borFromOne = 1f - (Scatter.ScatteringBorderForUnits + 1f) / 2f;
                float enoughForBorFromOne = 1f / oddsMaxInChunk;
                if (borFromOne <= enoughForBorFromOne)
                {
                    step = oddsMaxInChunk * 100;
                }
                else
                {
                    step = Mathf.FloorToInt(100f / borFromOne - 100f);
                }
            }
            else
            {
                step = 0;
            }
            // Four sweeps cover the level: st 0 walks rows, st 1 columns, st 2 diagonals going
            // down to the right and st 3 diagonals going up to the right. Negative ids start on
            // the top row (the bottom row for st 3) at column -id, and other ids start in column 0
            // at row id. numOnce clips each diagonal to the cells inside the map.
            for (int st = 0; st < 4; st++)
            {
                int amux = 0;
                int amuy = 0;
                if (st != 1)
                {
                    amux = 1;
                }
                if (st == 1 || st == 2)
                {
                    amuy = 1;
                }
                else if (st == 3)
                {
                    amuy = -1;
                }
                int sta = 0;
                int fin = 0;
                if (amuy != 0)
                {
                    sta = -(map.width - 1);
                }
                if (amux != 0)
                {
                    fin = map.height - 1;
                }
                int num = 0;
                if (amux != 0)
                {
                    num = map.width;
                    if (amuy != 0
                        && num > map.height)
                    {
                        num = map.height;
                    }
                }
                else if (amuy != 0)
                {
                    num = map.height;
                }
                for (int id = sta; id <= fin; id++)
                {
                    int absId = id < 0 ? (-id) : id;
                    int startX; int startY;
                    if (id < 0)
                    {
                        startX = absId;
                        if (amuy >= 0)
                        {
                            startY = 0;
                        }
                        else
                        {
                            startY = map.height - 1;
                        }
                    }
                    else
                    {
                        startY = absId;
                        startX = 0;
                    }
                    int numOnce = num;
                    if (amux != 0
                        && amuy != 0)
                    {
                        if (amuy > 0)
                        {
                            if (id < 0)
                            {
                                numOnce = map.width - startX;
                            }
                            else
                            {
                                numOnce = map.height - startY;
                            }
                        }
                        else
                        {
                            if (id < 0)
                            {
                                numOnce = map.width - startX;
                            }
                            else
                            {
                                numOnce = startY + 1;
                            }
                        }
                        if (numOnce > num)
                        {
                            numOnce = num;
                        }
                    }
                    int ii = 0;
                    for (; ii < numOnce;)
                    {
                        int indexA = startX + ii * amux + (startY + ii * amuy) * map.width;
                        // Occupied cells score 0. Otherwise a free run is found from ii up to ii1,
                        // which is the next occupied cell or the line end.
                        if (map.fields[indexA] != 0)
                        {
                            oddsMap[indexA] = 0;
                            ii++;
                            continue;
                        }
                        int ii1 = ii;
                        for (;;)
                        {
                            ii1++;
                            if (ii1 >= numOnce)
                            {
                                break;
                            }
                            indexA = startX + ii1 * amux + (startY + ii1 * amuy) * map.width;
                            if (map.fields[indexA] != 0)
                            {
                                break;
                            }
                        }
                        int ii2 = ii;
                        for (;;)
                        {
                            // Each cell of a run takes the smaller of its distances to the run's
                            // start and to its end, so a run of 5 free cells scores 1, 2, 3, 2, 1.
                            // When the run begins at the line start, or its end index reaches
                            // map.width, that side adds length * step / 100. With step 100, a
                            // 5-cell run from the line start scores 5, 4, 3, 2, 1, so an edge
                            // counts as farther away than an occupied cell.
                            int oddsPure = ii2 - ii + 1;
                            if (ii <= 0)
                            {
                                oddsPure += (ii1 - ii) * step / 100;
                            }
                            int oddsPureB = ii1 - ii2;
                            if (ii1 >= map.width)
                            {
                                oddsPureB += (ii1 - ii) * step / 100;
                            }
                            int oddsCur = (oddsPure < oddsPureB) ? oddsPure : oddsPureB;
                            indexA = startX + ii2 * amux + (startY + ii2 * amuy) * map.width;
                            int oddsMem;
                            // The first sweep writes every cell; later sweeps keep the minimum, so
                            // each cell ends with its smallest score over all four directions,
                            // capped at oddsMaxInChunk.
                            if (st <= 0)
                            {
                                oddsMem = oddsCur;
                            }
                            else
                            {
                                oddsMem = oddsMap[indexA];
                                if (oddsMem > oddsCur)
                                {
                                    oddsMem = oddsCur;
                                }
                            }
                            if (oddsMem > oddsMaxInChunk)
                            {
                                oddsMem = oddsMaxInChunk;
                            }
                            // oddsMaxInMap is raised to oddsCur, which is at least the stored
                            // value, so it never falls below any stored score and the bucket index
                            // below stays under oddsDistributionLimit.
                            if (oddsMem > oddsMaxInMap)
                            {
                                oddsMaxInMap = oddsCur;
                            }
                            oddsMap[indexA] = oddsMem;
                            ii2++;
                            if (ii2 >= ii1)
                            {
                                break;
                            }
                        }
                        ii = ii2;
                    }
                }
            }
            // A value still at -1 means no free cell was scored, so the odds are dropped.
            if (oddsMaxInMap < 0)
            {
                ClearOdds();
                return;
            }
            for (int d = 0; d < oddsDistributionLimit; d++)
            {
                ScOddsMapDistribution distri = oddsDistributions[d];
                distri.index = 0;
                distri.number = 0;
            }
            for (int i = 0; i < oddsMap.Length; i++)
            {
                int amount = oddsMap[i];
                if (amount <= 0)
                {
                    continue;
                }
                // Scores are scaled to buckets 0..99 against the peak: with a peak of 9, score 9
                // goes to bucket 90 and score 1 to bucket 10. An excluded cell subtracts 100 and
                // always lands in bucket 0.
                int distiIndex = amount * oddsDistributionLimit / (oddsMaxInMap + 1);
                int amountExluded = oddsExcludedMap[i];
                if (amountExluded > 0)
                {
                    distiIndex -= amountExluded;
                    if (distiIndex < 0)
                    {
                        distiIndex = 0;
                    }
                }
                oddsDistributions[distiIndex].number++;
            }
            // Counting first lets each bucket's coordinate arrays grow to fit before the second
            // pass fills them; the arrays never shrink.
            foreach (ScOddsMapDistribution di in oddsDistributions)
            {
                if (di.number > di.xs.Length)
                {
                    di.xs = new int[di.number];
                }
                if (di.number > di.ys.Length)
                {
                    di.ys = new int[di.number];
                }
            }
            // This pass repeats the same bucket calculation, so each cell is stored in the bucket
            // it was counted in.
            for (int oy = 0; oy < map.height; oy++)
            {
                int oix = oy * map.width;
                for (int ox = 0; ox < map.width; ox++)
                {
                    int oindex = ox + oix;
                    int amount = oddsMap[oindex];
                    if (amount <= 0)
                    {
                        continue;
                    }
                    int distiIndex = amount * oddsDistributionLimit / (oddsMaxInMap + 1);
                    int amountExluded = oddsExcludedMap[oindex];
                    if (amountExluded > 0)
                    {
                        distiIndex -= amountExluded;
                        if (distiIndex < 0)
                        {
                            distiIndex = 0;
                        }
                    }
                    ScOddsMapDistribution distri = oddsDistributions[distiIndex];
                    distri.xs[distri.index] = ox;
                    distri.ys[distri.index] = oy;
                    distri.index++;
                }
            }
            oddsUsedDistributionsNumber = 0;
            oddsAllDistributedOddsNumber = 0;
            for (int d = 0; d < oddsDistributionLimit; d++)
            {
                ScOddsMapDistribution distri = oddsDistributions[d];
                if (distri.number > 0)
                {
                    oddsUsedDistributions[oddsUsedDistributionsNumber++] = distri;
                    oddsAllDistributedOddsNumber += distri.number;
                }
            }
            // Sets how many of the best-ranked cells the final draws in DealPlacebyOdds choose
            // from. It is 5% of all free cells, at least 64, and at least the size of the lowest
            // non-empty bucket.
            oddsTopDistributedOddsNumber = oddsAllDistributedOddsNumber * 5 / 100;//top percentage
            if (oddsTopDistributedOddsNumber < 64)//predefined minimum
            {
                oddsTopDistributedOddsNumber = 64;
            }
            if (oddsUsedDistributionsNumber > 0)
            {
                ScOddsMapDistribution distri = oddsUsedDistributions[0];
                if (oddsTopDistributedOddsNumber < distri.number)
                {
                    oddsTopDistributedOddsNumber = distri.number;
                }
            }
            oddsDealtMapPlaceSize = 0;
        }

        public bool HasOdds() { return (oddsMap != null); }

        /// <summary>
        /// Resets all exclusions; the grid must already have been allocated by CreateOdds.
        /// Exclusions affect bucket assignment only when CreateOdds runs again.
        /// </summary>
        public void ClearExcludedPlaces()
        {
            for (int index = 0; index < this.oddsExcludedMap.Length; index++)
            {
                this.oddsExcludedMap[index] = 0;
            }
            oddsExcludedCounter = 0;
        }

        /// <summary>
        /// Marks the odds cell that contains planePos by converting it to fine coordinates and then
        /// to the odds level with that level's divider; positions off the level are ignored. The
        /// counter grows on every successful call, even when the same cell is marked twice.
        /// </summary>
        public void ExcludePlace(Vector2 planePos)
        {
            if (oddsMap == null)
            {
                return;
            }
            if (oddsDividingIndex < 0)
            {
                return;
            }
            int fineX; int fineY; Scatter.ConvertPlanePosToFineMap(out fineX, out fineY, planePos);
            if (fineX < 0 || fineY < 0)
            {
                return;
            }
            ScOneMap map = GetOneMap(oddsDividingIndex);
            int div = Scatter.GetDividerToFine(oddsDividing);
            fineX = fineX / div - map.posX;
            fineY = fineY / div - map.posY;
            if (fineX < 0 || fineY < 0)
            {
                return;
            }
            if (fineX >= map.width || fineY >= map.height)
            {
                return;
            }
            oddsExcludedMap[fineX + fineY * map.width] = oddsDistributionLimit;
            oddsExcludedCounter++;
        }

        public int GetExcludedCounter()
        {
            return oddsExcludedCounter;
        }

        /// <summary>
        /// Returns a random plane point inside one cell of the odds level; the cell is uniform when
        /// there are no buckets and otherwise comes from a cache of 20 draws. Cells are ranked from
        /// the highest bucket down, and each fill draws ranks between from and from + c, with c
        /// halving each time. For 1000 free cells and a top number of 64, the draws use 500..999,
        /// 250..499, 125..249, then 0..63 for the remaining 17. The cache is read from the end, so
        /// the 17 top draws are used first.
        /// </summary>
        public Vector2 DealPlacebyOdds()
        {
            if (oddsMap == null)
            {
                throw new UnityException("There is no odds created!");
            }
            ScOneMap map = GetOneMap(oddsDividingIndex);
            int x = Scatter.ScatteringRandom(0, map.width);
            int y = Scatter.ScatteringRandom(0, map.height);
            if (oddsUsedDistributionsNumber > 0)
            {
                if (oddsDealtMapPlaceSize == 0)
                {
                    int left = oddsAllDistributedOddsNumber; int from = left;
                    for (;;)
                    {
                        if (oddsDealtMapPlaceSize >= oddsDealtMapPlaces.Length)
                        {
                            break;
                        }
                        int c = from >> 1;//odd prefer
                        from -= c;
                        if (from < 0)
                        {
                            from = 0;
                        }
                        if (c < oddsTopDistributedOddsNumber)
                        {
                            c = oddsTopDistributedOddsNumber;
                            if (c > left)
                            {
                                c = left;
                            }
                            from = 0;
                        }
                        int mms = Scatter.ScatteringRandom(from, from + c);
                        int pox; int poy;
                        // The rank is located by subtracting bucket sizes from the highest bucket
                        // down, and a rank past every bucket falls back to the highest bucket. The
                        // cell is then drawn at random within the chosen bucket.
                        for (int d = oddsUsedDistributionsNumber - 1;; d--)
                        {
                            ScOddsMapDistribution distri;
                            if (d < 0)
                            {
                                distri = oddsUsedDistributions[oddsUsedDistributionsNumber - 1];
                            }
                            else
                            {
                                distri = oddsUsedDistributions[d];
                                if (mms >= distri.number)
                                {
                                    mms -= distri.number;
                                    continue;
                                }
                            }
                            mms = Scatter.ScatteringRandom(0, distri.number);
                            pox = distri.xs[mms]; poy = distri.ys[mms];
                            break;
                        }
                        oddsDealtMapPlaces[oddsDealtMapPlaceSize++] = pox;
                        oddsDealtMapPlaces[oddsDealtMapPlaceSize++] = poy;
                    }
                }
                if (oddsDealtMapPlaceSize > 0)
                {
                    // Pairs are pushed as x then y, so y is popped first.
                    y = oddsDealtMapPlaces[--oddsDealtMapPlaceSize];
                    x = oddsDealtMapPlaces[--oddsDealtMapPlaceSize];
                }
            }
            // The cell's corners are scaled back to fine coordinates with the level's divider, and
            // the result is a random plane point between them.
            int div = Scatter.GetDividerToFine(oddsDividing);
            Vector2 start = Scatter.ConvertFineMapPosToPlane((map.posX + x) * div, (map.posY + y) * div);
            Vector2 end = Scatter.ConvertFineMapPosToPlane((map.posX + x + 1) * div, (map.posY + y + 1) * div);
            Vector2 diff = end - start;
            return start + new Vector2(Scatter.ScatteringRandom(0f, diff.x), Scatter.ScatteringRandom(0f, diff.y));
        }
    }

    /// <summary>
    /// One level of the pyramid: fields is row-major with index x + y * width, and posX, posY place
    /// the level in its own absolute grid.
    /// </summary>
    public class ScOneMap
    {
        public byte[] fields = null;
        public int posX = 0;
        public int posY = 0;
        public int width = 0;
        public int height = 0;

        public int dividingIndex = -1;
    }

    /// <summary>
    /// One odds bucket: number counts its cells for the current CreateOdds, index is the fill
    /// cursor, and xs and ys hold the cells' level coordinates in arrays that only grow.
    /// </summary>
    public class ScOddsMapDistribution
    {
        public int number = 0;
        public int index = 0;
        public int[] xs = new int[10];
        public int[] ys = new int[10];
    }
}
