/*
 * Turns a chosen image into a "my photos" level and drives the per-frame game loop.
 * InsertMediaIntoMyPhotos consumes the pending media path, loads and shrinks the image, and picks
 * a dominant tint. It writes a round PNG thumbnail and a JPEG map image under
 * Application.persistentDataPath, then saves the level list with BinaryFormatter and calls
 * ReloadMyPhotos. ReloadMyPhotos re-reads that data, pads or trims it to the package's level
 * count, and creates or destroys each level's map and thumb prefabs. Separately, loading runs
 * LoadAll once and each Update runs either the autoplayer or UpdateInner, optionally wrapped in a
 * one-shot exception logger.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;
using Union.Visuals;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Bs
{
////-- game
    ////
    //// purpose: game control
    public partial class BsGame : LoadableComponent, BsPerformanceListener
    {
        ////-- xEdit
        private Texture2D LoadImageAtPath(string path)
        {
            // Returns null rather than throwing for a missing path or file, so callers only need a
            // null check.
            if (string.IsNullOrEmpty(path)) { return null; }
            if (!File.Exists(path)) { return null; }
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Path.GetExtension includes the dot and is lowercased here. Files with the map-image
            // suffix (written as JPEG further down) or ".jpeg" load as RGB24 with no alpha;
            // anything else gets RGBA32.
            TextureFormat textureFormat = (extension == BsGame.MyPhotosDataFileSuffix || extension == ".jpeg") ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            // The 2x2 size is only a placeholder, because LoadImage replaces the size with that of
            // the decoded file. Passing false keeps the pixels readable, which GetPixels32 relies
            // on later.
            Texture2D image = new Texture2D(2, 2, textureFormat, false);
            try
            {
                // A false result means the bytes could not be decoded. The placeholder texture is
                // handed to Toolkit.DestroyObject so a failed load does not leave an object
                // behind.
                if (!image.LoadImage(File.ReadAllBytes(path), false))
                {
                    image = Toolkit.DestroyObject<Texture2D>(image); return null;
                }
            }
            catch (Exception exception)
            {
                // A read or decode exception is logged and treated the same as an undecodable
                // file, so the caller sees only null.
                Debug.LogException(exception); image = Toolkit.DestroyObject<Texture2D>(image); return null;
            }
            return image;
        }
        /// <summary>
        /// Reports a pending insert only while the selecting phase is over and a media path is
        /// still waiting.
        /// </summary>
        public bool IsInsertingMediaIntoMyPhotos()
        {
            // While selection is in progress, no insert is reported even if a path is already set.
            if (this.myPhotosIsSelecting != false) { return false; }
            return !string.IsNullOrEmpty(this.myPhotosInsertingMediaPath);
        }
        private void InsertMediaIntoMyPhotos()
        {
            // Guarded by IsInsertingMediaIntoMyPhotos, so calling this every frame is harmless
            // when nothing is pending.
            if (this.IsInsertingMediaIntoMyPhotos() == false) { return; }
            string path = this.myPhotosInsertingMediaPath;
            // The path is cleared before any check that can return early. A failed load, or a call
            // with no current level, therefore consumes the request instead of retrying it on
            // every call.
            this.myPhotosInsertingMediaPath = null;
            if (this.myPhotosPackage.CurrentLevel == null || this.myPhotosLevelIndex < 0) { return; }
            BsGame.BsMyPhotosLevel level = this.myPhotosData.levels[this.myPhotosLevelIndex];
            // The loaded texture is owned by this method from here on, and is either destroyed or
            // stored before the method ends.
            Texture2D image = this.LoadImageAtPath(path);
            if (image == null) { return; }
            ////-- scale map image to fit maximum map dimensions (if necessary)
            int width = image.width;
            int height = image.height;
            if (width < 1 || height < 1) { return; }
            // Width is clamped first, then height, so both limits hold and the aspect ratio is
            // kept up to integer truncation. With limits of 1000 and 1000, a 4000x3000 image
            // becomes 1000x750. The height step then leaves it unchanged.
            if (width > Lobby.MyPhotosMapWidthMax)
            {
                height = (height * Lobby.MyPhotosMapWidthMax) / width;
                width = Lobby.MyPhotosMapWidthMax;
            }
            if (height > Lobby.MyPhotosMapHeightMax)
            {
                width = (width * Lobby.MyPhotosMapHeightMax) / height;
                height = Lobby.MyPhotosMapHeightMax;
            }
            // Extreme aspect ratios can truncate to zero. With a width limit of 1000, a 5000x1
            // image gives height 1*1000/5000 = 0, which is raised to 1 here.
            if (width < 1) { width = 1; }
            if (height < 1) { height = 1; }
            // The image is only ever shrunk, never enlarged. After this, image.width and
            // image.height are read as the scaled size, and the pixel array below is taken from
            // the scaled image.
            if (width < image.width || height < image.height) { TextureScale.Bilinear(image, width, height); }
            Color32[] pixels = image.GetPixels32();
            ////-- find color that is richest in saturated pixels
            const int showComponentCount = BsGame.MyPhotosThumbnailDominantColorBits;
            // Only the top showComponentCount bits of each 8-bit channel are kept, and the three
            // channels are packed into one bucket index. With 2 bits, the shift is 6, the mask is
            // 3 and there are 64 buckets.
            const int showComponentShift = 8 - showComponentCount;
            const int showComponentMask = (1 << showComponentCount) - 1;
            const int showComponentTripleMask = (1 << (showComponentCount + showComponentCount + showComponentCount)) - 1;
            float[] colorSums = new float[showComponentTripleMask + 1];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                // Pixels with alpha 16 or less are skipped, so transparent areas do not vote for
                // the tint.
                if (c.a <= 16) { continue; }
                HSBColor hsb = new HSBColor(c); float strength = hsb.b; 
                // The bucket index is r<<2n | g<<n | b. With 2 bits, pixel (200, 100, 30) gives r
                // 3, g 1, b 0, so the index is 48 + 4 + 0 = 52.
                int index =
                    (((c.r >> showComponentShift) & showComponentMask) << (showComponentCount * 2)) +
                    (((c.g >> showComponentShift) & showComponentMask) << showComponentCount) +
                    ((c.b >> showComponentShift) & showComponentMask);
                index &= showComponentTripleMask;
                // The weight is the HSBColor's b component, and it counts twice above 0.5. A pixel
                // with b 0.8 adds 1.6, while b 0.4 adds only 0.4, so brighter buckets win.
                colorSums[index] += strength + ((strength > 0.5f) ? strength : 0f);
            }
            int colorIndex = -1; float colorSum = 0f;
            for (int i = 0; i < colorSums.Length; i++)
            {
                float sum = colorSums[i];
                // The first bucket seeds the maximum, and a later bucket must be strictly greater
                // to replace it, so ties keep the lower index. If every sum is zero (for example,
                // a fully transparent image), bucket 0 is chosen, which decodes to black.
                if (colorIndex < 0 || sum > colorSum) { colorIndex = i; colorSum = sum; }
            }
            // Decodes the winning bucket back to its lowest corner colour. With 2 bits, index 52
            // gives (3<<6, 1<<6, 0) = (192, 64, 0), each divided by 255.
            Color mapThumbColor = new Color((((colorIndex >> (showComponentCount * 2)) & showComponentMask) << showComponentShift) / 255f, (((colorIndex >> showComponentCount) & showComponentMask) << showComponentShift) / 255f, ((colorIndex & showComponentMask) << showComponentShift) / 255f);
            HSBColor mapThumbHsb = new HSBColor(mapThumbColor);
            // Brightness and saturation are raised to at least 0.25, so a black or grey winner
            // still gives a visible tint.
            if (mapThumbHsb.b < 0.25f) { mapThumbHsb.b = 0.25f; }
            if (mapThumbHsb.s < 0.25f) { mapThumbHsb.s = 0.25f; }
            mapThumbColor = mapThumbHsb.ToColor();
            level.ThumbColor[0] = mapThumbColor.r;
            level.ThumbColor[1] = mapThumbColor.g;
            level.ThumbColor[2] = mapThumbColor.b;
            level.ThumbColor[3] = 1f; ////-- alpha == 1 so that we know we have a thumb color
            ////-- save thumb picture as 200x200 anti-aliased round image with transparent corners
            const int thumbImageSize = BsGame.BsMyPhotosLevel.ThumbImageSize;
            // Unwritten entries keep default Color32 values, which are fully transparent. This
            // gives the thumbnail its clear corners.
            Color32[] thumbPixels = new Color32[thumbImageSize * thumbImageSize];
            int thumbCenterX = thumbImageSize / 2; int thumbCenterY = thumbImageSize / 2;
            float thumbRadius = (float)thumbCenterX;
            int width2 = image.width; int height2 = image.height;
            int imageCenterX = width2 / 2; int imageCenterY = height2 / 2;
            int imageBox = Math.Min(width2, height2);
            for (int y = 0; y < thumbImageSize; y++)
            {
                for (int x = 0; x < thumbImageSize; x++)
                {
                    float vx = (float)(x - thumbCenterX); float vy = (float)(y - thumbCenterY);
                    float r = Mathf.Sqrt(vx * vx + vy * vy);
                    // The radius is half the side, 100 for a 200 square. Pixels at distance 100.5
                    // or more stay transparent.
                    if (r >= thumbRadius + 0.5f) { continue; }
                    // The fade is 255 inside the circle and partial only on its outer pixel ring.
                    // At distance 100 it is 0.5*255 = 127.5, rounded to 128. At distance 99.5 or
                    // less it is clamped to 255.
                    int fade = Mathf.RoundToInt((thumbRadius + 0.5f - r) * 255f);
                    if (fade <= 0) { continue; }
                    if (fade > 255) { fade = 255; }
                    // Maps thumbnail offsets onto a centred square of side min(width, height). For
                    // a 1000x750 image, the box is 750, so x 0 maps to -375+500 = 125 and x 199
                    // maps to 371+500 = 871. Out-of-range samples are skipped and stay
                    // transparent.
                    int cropX = ((x - thumbCenterX) * imageBox / thumbImageSize) + imageCenterX; if (cropX < 0 || cropX >= width2) { continue; }
                    int cropY = ((y - thumbCenterY) * imageBox / thumbImageSize) + imageCenterY; if (cropY < 0 || cropY >= height2) { continue; }
                    Color32 color = pixels[cropX + (cropY * width2)];
                    color.a = (byte)fade;
                    thumbPixels[x + (y * thumbImageSize)] = color;
                }
            }
            Texture2D thumbImage = TextureX.CreateTexture2D(thumbImageSize, thumbImageSize, true, false, false);
            thumbImage.SetPixels32(thumbPixels);
            thumbImage.Apply();
            byte[] thumbCodedImage = thumbImage.EncodeToPNG();
            // The thumbnail file name joins the prefix, the level index and the thumb suffix. Only
            // this relative name is stored in the level, and the persistent data path is prepended
            // whenever it is read.
            string thumbLocalFileName = BsGame.MyPhotosDataFilePrefix + this.myPhotosLevelIndex + BsGame.MyPhotosThumbFileSuffix;
            string thumbFileName = Application.persistentDataPath + "/" + thumbLocalFileName;
            File.WriteAllBytes(thumbFileName, thumbCodedImage);
            level.ThumbImageFileName = thumbLocalFileName;
            // The new thumbnail replaces the cached texture for this slot, so the reload below
            // shows it without reading the PNG back. If the index does not fit the cache, the
            // texture is destroyed once its PNG is written.
            if (this.myPhotosLevelIndex >= 0 && this.myPhotosLevelIndex < this.myPhotosThumbTextures.Length)
            {
                this.myPhotosThumbTextures[this.myPhotosLevelIndex] = thumbImage;
            }
            else
            {
                thumbImage = Toolkit.DestroyObject<Texture2D>(thumbImage);
            }
            ////-- save picture as 90% jpeg (portrait pictures are rotated when not on desktop)
            if (image.height * 5 > image.width * 6 && !Globals.IsDesktop)
            {
                // This branch runs only when height*5 > width*6, that is, when height/width
                // exceeds 1.2. For example, 750x1000 gives 5000 > 4500 and is rotated on
                // non-desktop builds, while 1000x1100 gives 5500 < 6000 and is not.
                int width3 = image.width; int height3 = image.height;
                Color32[] rotatedPixels = new Color32[height3 * width3];
                for (int x = 0; x < height3; x++)
                {
                    for (int y = 0; y < width3; y++)
                    {
                        Color32 color = pixels[y + (x * width3)];
                        // Source row x becomes destination column height3-1-x, and source column y
                        // becomes destination row y. The result is a quarter turn into a texture
                        // that is height3 wide and width3 tall.
                        rotatedPixels[(height3 - 1 - x) + (y * height3)] = color;
                    }
                }
                // The unrotated texture is destroyed before it is replaced, so only one full-size
                // texture is alive at a time.
                image = Toolkit.DestroyObject<Texture2D>(image);
                image = TextureX.CreateTexture2D(height3, width3, false, false, false);
                image.SetPixels32(rotatedPixels);
                image.Apply();
                pixels = rotatedPixels;
            }
            // The map is stored as a JPEG at quality 90. MapWidth and MapHeight are read
            // afterwards, so they record the rotated size when a rotation happened.
            byte[] codedImage = image.EncodeToJPG(90);
            string localFileName = BsGame.MyPhotosDataFilePrefix + this.myPhotosLevelIndex + BsGame.MyPhotosDataFileSuffix;
            string fileName = Application.persistentDataPath + "/" + localFileName;
            File.WriteAllBytes(fileName, codedImage);
            level.MapWidth = image.width;
            level.MapHeight = image.height;
            level.MapImageFileName = localFileName;
            image = Toolkit.DestroyObject<Texture2D>(image);
            ////-- save persistence
            this.SaveMyPhotosData();
            this.ReloadMyPhotos();
        }
        /// <summary>
        /// Rebuilds every level's prefabs from the persisted state on disk. Both cached map image
        /// slots are flushed first, because the data they were loaded from may have changed.
        /// </summary>
        private void ReloadMyPhotos()
        {
            if (this.IsMyPhotos == false) { return; }
            this.FlushMapImageForMyPhotos();
            this.FlushMapImageForMyPhotosOnFinished();
            this.LoadMyPhotosData();
            // The thumbnail cache is sized once, to the package's level count, and survives later
            // reloads. Textures stored by InsertMediaIntoMyPhotos are therefore reused.
            if (this.myPhotosThumbTextures == null) { this.myPhotosThumbTextures = new Texture2D[this.myPhotosPackage.Levels.Length]; }
            ////-- create missing persisted levels
            var levels = new List<BsGame.BsMyPhotosLevel>();
            for (int i = 0; i < this.myPhotosPackage.Levels.Length; i++)
            {
                BsLevelInfo level = this.myPhotosPackage.Levels[i];
                BsGame.BsMyPhotosLevel persistedLevel = null;
                // The rebuilt list always has exactly Levels.Length entries. Missing persisted
                // levels are padded with empty ones, and extra persisted levels past the package
                // size are dropped.
                if (this.myPhotosData.levels.Length <= i)
                {
                    persistedLevel = new BsGame.BsMyPhotosLevel();
                }
                else
                {
                    persistedLevel = this.myPhotosData.levels[i];
                }
                levels.Add(persistedLevel);
                ////-- instantiate map and thumb image
                if (string.IsNullOrEmpty(persistedLevel.MapImageFileName))
                {
                    level.MapPrefab = Toolkit.Destroy<BsMap>(level.MapPrefab);
                    level.MapThumbPrefab = Toolkit.Destroy<AnySprite>(level.MapThumbPrefab);
                }
                else
                {
                    if (level.MapPrefab == null) { level.MapPrefab = Toolkit.InstantiateAndLoad<BsMap>(Lobby.MyPhotosMapPrefab, level.transform); }
                    // A map prefab without Colors gets a child sprite named "colors", and a
                    // SpriteRenderer is added to the map prefab.
                    if (level.MapPrefab.Colors == null)
                    {
                        level.MapPrefab.Colors = Toolkit.CreateObject<AnySprite>("colors", level.MapPrefab.transform);
                        level.MapPrefab.AddOneComponent<SpriteRenderer>();
                    }
                    // During this loop, myPhotosData.levels is still the array read from disk.
                    // Padded indices past its length therefore get no thumbnail until after the
                    // assignment at the end of the method.
                    Texture2D thumb = this.LoadThumbImageForMyPhotosMap(i);
                    Color thumbColor; thumbColor.r = persistedLevel.ThumbColor[0]; thumbColor.g = persistedLevel.ThumbColor[1]; thumbColor.b = persistedLevel.ThumbColor[2]; thumbColor.a = persistedLevel.ThumbColor[3];
                    // An alpha above zero is the flag written by InsertMediaIntoMyPhotos to mark a
                    // stored tint. With either a thumbnail or a tint, a thumb prefab is kept.
                    if (thumbColor.a > 0f || thumb != null)
                    {
                        if (level.MapThumbPrefab == null) { level.MapThumbPrefab = Toolkit.InstantiateAndLoad<AnySprite>(Lobby.MyPhotosThumbPrefab, level.transform); }
                        if (thumb != null)
                        {
                            // The pivot is the sprite's centre, and a white tint shows the
                            // thumbnail's own colours unchanged. Without a thumbnail, the flat
                            // stored tint is used instead.
                            level.MapThumbPrefab.Sprite = Sprite.Create(thumb, new Rect(0f, 0f, thumb.width, thumb.height), Vector2.one / 2f);
                            level.MapThumbPrefab.Color = Color.white;
                        }
                        else { level.MapThumbPrefab.Color = thumbColor; }
                        // The thumb prefab is left inactive here.
                        level.MapThumbPrefab.gameObject.SetActive(false);
                    }
                    else
                    {
                        level.MapThumbPrefab = Toolkit.Destroy<AnySprite>(level.MapThumbPrefab);
                    }
                    if (level.MapPrefab == null) { level.MapPrefab = Toolkit.InstantiateAndLoad<BsMap>(Lobby.MyPhotosMapPrefab, level.transform); }
                }
            }
            // The padded or trimmed list replaces the loaded array. Later index checks against
            // levels.Length then match the package's level count.
            this.myPhotosData.levels = levels.ToArray();
        }
        /// <summary>
        /// Keeps a single cached map image, keyed by level index. Asking again for the same level
        /// returns the cached texture; asking for another level destroys the previous image before
        /// loading.
        /// </summary>
        private Texture2D LoadMapImageForMyPhotosMap(int levelIndex)
        {
            if (this.myPhotosCurrentMapImageOnLevelIndex >= 0 && this.myPhotosCurrentMapImageOnLevelIndex == levelIndex && this.myPhotosCurrentMapImage != null) { return this.myPhotosCurrentMapImage; }
            if (levelIndex < 0 || levelIndex >= this.myPhotosData.levels.Length) { return null; }
            this.FlushMapImageForMyPhotos();
            BsGame.BsMyPhotosLevel level = this.myPhotosData.levels[levelIndex];
            string fileName = Application.persistentDataPath + "/" + level.MapImageFileName;
            this.myPhotosCurrentMapImage = this.LoadImageAtPath(fileName);
            // On failure, the index stays at -1 from the flush, so the next call retries the load
            // instead of returning a stale image.
            if (this.myPhotosCurrentMapImage == null) { return null; }
            this.myPhotosCurrentMapImageOnLevelIndex = levelIndex;
            return this.myPhotosCurrentMapImage;
        }
        /// <summary>
        /// Serves thumbnails from the per-level cache, falling back to the stored PNG. A failed
        /// load is not cached, so it is attempted again on the next call.
        /// </summary>
        private Texture2D LoadThumbImageForMyPhotosMap(int levelIndex)
        {
            if (levelIndex < 0 || levelIndex >= this.myPhotosThumbTextures.Length || levelIndex >= this.myPhotosData.levels.Length) { return null; }
            Texture2D thumb = this.myPhotosThumbTextures[levelIndex];
            if (thumb != null) { return thumb; }
            BsGame.BsMyPhotosLevel level = this.myPhotosData.levels[levelIndex];
            if (string.IsNullOrEmpty(level.ThumbImageFileName)) { return null; }
            string fileName = Application.persistentDataPath + "/" + level.ThumbImageFileName;
            thumb = this.LoadImageAtPath(fileName);
            if (thumb == null) { return null; }
            this.myPhotosThumbTextures[levelIndex] = thumb;
            return thumb;
        }
        /// <summary>
        /// Destroys the cached map image and resets the index, so the next
        /// LoadMapImageForMyPhotosMap reads from disk.
        /// </summary>
        private void FlushMapImageForMyPhotos()
        {
            this.myPhotosCurrentMapImageOnLevelIndex = -1;
            this.myPhotosCurrentMapImage = Toolkit.DestroyObject<Texture2D>(this.myPhotosCurrentMapImage);
        }
        /// <summary>
        /// Moves the current map image into a second slot, destroying any earlier one there. A
        /// later flush of the current slot then cannot destroy the image kept for the finished
        /// state.
        /// </summary>
        private void SetMapImageForMyPhotosToFinished()
        {
            this.FlushMapImageForMyPhotosOnFinished();
            this.myPhotosCurrentMapImageOnFinished = this.myPhotosCurrentMapImage;
            this.myPhotosCurrentMapImage = null; this.myPhotosCurrentMapImageOnLevelIndex = -1;
        }
        private void FlushMapImageForMyPhotosOnFinished()
        {
            this.myPhotosCurrentMapImageOnFinished = Toolkit.DestroyObject<Texture2D>(this.myPhotosCurrentMapImageOnFinished);
        }
        private void SaveMyPhotos()
        {
            if (this.IsMyPhotos == false) { return; }
            this.SaveMyPhotosData();
        }
        /// <summary>
        /// File.Create overwrites any existing data file with the serialized level list. Nothing is
        /// written unless IsMyPhotos is true.
        /// </summary>
        private void SaveMyPhotosData()
        {
            if (this.IsMyPhotos == false) { return; }
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            FileStream fileStream = File.Create(Application.persistentDataPath + "/" + BsGame.MyPhotosDataFileName);
            binaryFormatter.Serialize(fileStream, this.myPhotosData);
            fileStream.Close();
        }
        /// <summary>
        /// A missing file leaves the in-memory data as it is. Only a null value is replaced with an
        /// empty BsMyPhotosData.
        /// </summary>
        public void LoadMyPhotosData()
        {
            if (this.IsMyPhotos == false) { return; }
            string fileName = Application.persistentDataPath + "/" + BsGame.MyPhotosDataFileName;
            try
            {
                if (File.Exists(fileName))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The binder limits which types the stream may name, so unexpected content
                    // throws during Deserialize.
                    binaryFormatter.Binder = new BsGame.BsMyPhotosBinder();
                    FileStream fileStream = File.Open(fileName, FileMode.Open);
                    this.myPhotosData = (BsGame.BsMyPhotosData)binaryFormatter.Deserialize(fileStream);
                    fileStream.Close();
                }
            }
            catch (Exception)
            {
                // Any failure, including a rejected type or a corrupt file, discards the data,
                // which is then replaced with an empty list below.
                this.myPhotosData = null;
            }
            if (this.myPhotosData == null)
            {
                this.myPhotosData = new BsGame.BsMyPhotosData();
            }
        }
        private void DeleteMyPhotosPersistence()
        {
            // Replaces the data with an empty list and writes it. When IsMyPhotos is false,
            // SaveMyPhotos writes nothing, so only the in-memory data is reset.
            this.myPhotosData = new BsGame.BsMyPhotosData(); this.SaveMyPhotos();
        }
        ////-- the class
            protected override void OnComponentIsAwaking()
            {
                base.OnComponentIsAwaking();
            }
            protected override void OnComponentIsLoaded()
            {
                base.OnComponentIsLoaded();
                // Game and lobby info are copied from BsGlobals before any Load step runs.
                this.GameInfo = BsGlobals.GameInfo;
                this.LobbyInfo = BsGlobals.LobbyInfo;
                ////-- setup random
                if (this.Random == null) { this.Random = this.LoadComponent<RandomList>(); }
                if (this.Random != null)
                {
                    // The seed is the sum of the current time's fields. At 13:45:30.250 it is
                    // 250+30+45+13 = 338, so it stays within a small range of values.
                    DateTime now = DateTime.Now; this.Random.SeedDefault = now.Millisecond + now.Second + now.Minute + now.Hour; this.Random.ResetRandom();
                }
                this.xLoadTest();
                // The try wrapper is used only while logging is on and the Exception flag is set.
                // Otherwise exceptions from loading propagate unchanged.
                if (this.xIsLog == true && (this.xLog & BsGame.xLogs.Exception) != 0)
                {
                    try { this.LoadAll(); }
                    catch (Exception exception)
                    {
                        // The catch turns off the autoplayer, logs the exception, sends the log
                        // and clears the Exception flag. After that, Update takes the unguarded
                        // path, so only the first exception is caught and reported this way.
                        Debug.LogError(exception.Message + "\n" + exception.StackTrace); this.autoplayerIsOn = false; this.xPrintLog(BsGame.xLogs.Exception, "OnComponentIsLoaded").xPrintLog("EXCEPTION:").xPrintLog(exception.Message).xPrintLog(", source:").xPrintLog(exception.Source).xPrintLog("\n").xPrintLog(exception.StackTrace).xPrintLog("\n\n").xPrintLn(); this.xSendLog(); this.xLog &= ~BsGame.xLogs.Exception;
                    }
                }
                else
                {
                    this.LoadAll();
                }
            }
            private void LoadAll()
            {
                // The loaders run once, in this fixed order, with the my photos loader before the
                // lobby loader.
                LoadAccelerometer(); LoadAutoplayer(); LoadPerformance(); LoadBenefit(); LoadUI(); LoadMap(); LoadControl(); LoadMyPhotos(); LoadLobby(); LoadShops(); LoadComplete(); LoadRate(); LoadSettings(); LoadTrophies(); LoadMusic(); LoadAction();
            }
            private void UpdateAll()
            {
                ////-- make automatic player do it all instead of player
                if (this.autoplayerIsOn == true)
                {
                    // With the autoplayer on, this branch runs instead of UpdateInner.
                    this.UpdateAutoplayer();
                }
                ////-- make player play and automatic player update otherwise
                else
                {
                    // Without the autoplayer, the autoplayer still gets its not-selected update,
                    // and the game then advances by this frame's delta time.
                    this.UpdateAutoplayerIfNotSelected(); this.UpdateInner(Time.deltaTime);
                }
                ////-- test
                if (this.xIsGameTest == true) { this.xUpdateTest(); }
            }
            private void UpdateInner(float time)
            {
                // The time is stored before any subsystem update, so every update in this frame
                // reads the same value.
                this.UpdateTime = time;
                this.UpdatePerformance();
                this.UpdateAccelerometer();
                this.UpdateAction();
                this.UpdateUI();
                this.UpdateControl();
                this.UpdateCurrentMap();
                this.UpdateLobby();
                this.UpdateShop();
                this.UpdateComplete();
                this.UpdateRate();
                this.UpdateMusic();
                this.UpdateSettings();
                this.UpdateTrophies();
       }
            public void Update()
            {
                this.xUpdateRandomFrameRates();
                if (this.xIsLog == true && (this.xLog & BsGame.xLogs.Exception) != 0)
                {
                    // Uses the same one-shot exception wrapper as loading. Once either wrapper
                    // catches an exception, the cleared flag sends both paths to their unguarded
                    // branch.
                    try { this.UpdateAll(); }
                    catch (Exception exception)
                    {
                        Debug.LogError(exception.Message + "\n" + exception.StackTrace); this.autoplayerIsOn = false; this.xPrintLog(BsGame.xLogs.Exception, "Update").xPrintLog("EXCEPTION:").xPrintLog(exception.Message).xPrintLog(", source:").xPrintLog(exception.Source).xPrintLog("\n").xPrintLog(exception.StackTrace).xPrintLog("\n\n").xPrintLn(); this.xSendLog(); this.xLog &= ~BsGame.xLogs.Exception;
                    }
                }
                else
                {
                    this.UpdateAll();
                }
            }
            public void LateUpdate()
            {
            }
            ////-- test
            private void xLoadTest()
            {
                // The game test and its debug overlay always start off. In particular, the canvas
                // is hidden further down because xIsGameTest is false at that point.
                this.xIsGameTest = false;
                this.xTestIsVisible = false;
                if (BsGlobals.Current.IsBeta)
                {
                    // Beta builds restore the elapsed beta time from PlayerPrefs, starting from 0
                    // on first run. Other builds hide the countdown and zero the timer.
                    this.xTimerToBetaTest = PlayerPrefs.GetFloat(xTimeToBetaTestPrefs, 0f);
                }
                else
                {
                    if (this.xContainerToBetaTest != null) { this.xContainerToBetaTest.gameObject.SetActive(false); }
                    this.xTimerToBetaTest = 0f;
                }
                this.xDebugTimer = 0f;
                this.xDebugTexts.Clear();
                if (this.xDebugContainerSprite != null)
                {
                    this.xDebugContainerSprite.LoadAllComponents();
                    this.xDebugContainerSprite.gameObject.SetActive(this.xTestIsVisible);
                }
                if (this.xCanvas != null)
                {
                    this.xCanvas.LoadComponent();
                    this.xCanvas.Transform.LoadHy();
                    this.xCanvas.Transform.RefreshAllTransform(false);
                }
                if (this.xIsGameTest == false)
                {
                    if (this.xCanvas != null) { this.xCanvas.gameObject.SetActive(false); }
                }
            }
            private void xSetupTest()
            {
                this.xIsGameTest = false;
                if (this.xIsGameTest == false)
                {
                    this.HideButton(this.xLogButton);
                    this.HideButton(this.xLogButton2);
                    this.HideButton(this.xTestButton);
                    this.HideButton(this.xAutoplayerButton);
                    this.HideButton(this.xTestSceneButton);
                    this.HideButton(this.xDepthTestButton);
                }
            }
            /// <summary>
            /// Beta time accumulates unscaled delta time, so pausing or slowing Time.timeScale does
            /// not stop it.
            /// </summary>
            private void xUpdateTest()
            {
                if (BsGlobals.Current.IsBeta)
                {
                    float previousTimer = this.xTimerToBetaTest;
                    this.xTimerToBetaTest += Time.unscaledDeltaTime;
                    // The log is sent only on the frame where the timer crosses the threshold, not
                    // on every later frame.
                    if (previousTimer < xTimeToBetaTest && this.xTimerToBetaTest >= xTimeToBetaTest) { this.xSendLog(); }
                    this.xSaveTimerToBetaTest += Time.unscaledDeltaTime;
                    // The timer is written to PlayerPrefs at most once every 10 seconds, so a
                    // restart loses at most about that much beta time.
                    if (this.xSaveTimerToBetaTest >= 10f)
                    {
                        PlayerPrefs.SetFloat(xTimeToBetaTestPrefs, this.xTimerToBetaTest);
                        this.xSaveTimerToBetaTest = 0f;
                    }
                    ////-- beta time is over
                    if (this.xTimerToBetaTest >= xTimeToBetaTest + 300f)
                    {
                        // Five minutes past the beta limit, the app quits. The external page is
                        // opened only once, because Action is set to Exited on the first pass.
                        if (this.Action != BsGame.Actions.Exited) { Application.OpenURL("https://studio.example"); }
                        this.Action = BsGame.Actions.Exited;
                        Application.Quit();
                        return;
                    }
                    if (this.Action == BsGame.Actions.LobbyPlay)
                    {
                        if (this.xContainerToBetaTest != null) { this.xContainerToBetaTest.gameObject.SetActive(true); }
                        if (this.xTimeToBetaText != null)
                        {
                            // Minutes left are rounded up and never go below zero. For example, 90
                            // seconds left gives ceil(1.5) = 2.
                            this.xTimeToBetaText.text = "TIME LEFT: " + Mathf.CeilToInt(Mathf.Max(0f, (xTimeToBetaTest - this.xTimerToBetaTest) / 60f)) + " MIN.";
                        }
                    }
                    else if (this.xContainerToBetaTest != null)
                    {
                        this.xContainerToBetaTest.gameObject.SetActive(false);
                    }
                }
                this.xIsGameTest = false;
            }
            public void xNextLevel()
            {
            }
            public void xMixLevel()
            {
            }
            private void xUpdateBenefitUI()
            {
            }
            public void xChangeBenefit()
            {
            }
            public void xChangeDepthColoring()
            {
            }
            public void xDebug(string text)
            {
            }
            /// <summary>
            /// Every xPrintLog overload returns the same instance, which is what lets the exception
            /// handlers chain calls into a single expression.
            /// </summary>
            public BsGame xPrintLog(BsGame.xLogs log)
            {
                return this;
            }
            public BsGame xPrintLog(BsGame.xLogs log, string method)
            {
                return this;
            }
            public BsGame xPrintLog(string text)
            {
                return this;
            }
            public BsGame xPrintLog(float value)
            {
                return this;
            }
            public BsGame xPrintLog(Vector3 value)
            {
                return this;
            }
            public BsGame xPrintLog(Vector2 value)
            {
                return this;
            }
            public BsGame xPrintLog(Rect value)
            {
                return this;
            }
            public BsGame xPrintLog(Color value)
            {
                return this;
            }
            public BsGame xPrintLog(Enum value)
            {
                return this;
            }
            public BsGame xPrintLog(bool value)
            {
                return this;
            }
            public BsGame xPrintLog(BsMap value, bool isDetailed = false)
            {
                return this;
            }
            public BsGame xPrintLog(BsPackageInfo value, bool isDetailed = false)
            {
                return this;
            }
            public BsGame xPrintLog(BsLevelInfo value, bool isDetailed = false)
            {
                return this;
            }
            public BsGame xPrintLog(BsPersistencePurchaserProduct value)
            {
                return this;
            }
            public BsGame xPrintLog(BsButton value)
            {
                return this;
            }
            public BsGame xPrintLog(int value)
            {
                return this;
            }
            public BsGame xPrintLogLn(BsGame.xLogs log, string text)
            {
                return this;
            }
            public BsGame xPrintLn()
            {
                return this;
            }
            public void xSendLog()
            {
            }
            private void xUpdateRandomFrameRates()
            {
            }
            private static int[] lobbyPackageDimensionsByLevelNumber = new int[] {
                0, ////-- not accessed
                101, 201, 301, ////-- mda
                202, -303, 302, 303, ////-- int
                402, 303, 403, 503, 403, 503, 404, 503, 404, -505, 603, 703, 504, 505, 604, 505, 604, 505, 605, 704, 605, 705, 605
            };
            public static float xCaptureCursorAppearTime = 0.1f;
            public static float xCaptureCursorDisappearTime = 0.3f;
            public static float xCaptureCursorKeepTime = 0.25f;
            public static float xSlidingScreens = 8.1f;
            public static float xShuffle = 75f;
            ////-- my photos persistence
            [Serializable]
            private class BsMyPhotosData
            {
                /// <summary>
                /// Starts as an empty array rather than null, so Length checks in ReloadMyPhotos
                /// work on fresh data.
                /// </summary>
                public BsGame.BsMyPhotosLevel[] levels = new BsGame.BsMyPhotosLevel[0];
            }
            [Serializable]
            private class BsMyPhotosLevel
            {
                public const int ThumbImageSize = 200;
                public const int ThumbImageHeight = 200;
                /// <summary>
                /// Both file names are relative to Application.persistentDataPath. An empty
                /// MapImageFileName marks a slot with no photo.
                /// </summary>
                public string ThumbImageFileName;
                public int MapWidth;
                public int MapHeight;
                public string MapImageFileName;
                /// <summary>
                /// Stores RGBA. An alpha above zero marks the tint as set by
                /// InsertMediaIntoMyPhotos.
                /// </summary>
                public float[] ThumbColor = new float[4];
            }
            private sealed class BsMyPhotosBinder : SerializationBinder
            {
                public override Type BindToType(string assemblyName, string typeName)
                {
                    // Passing false makes an unknown name yield null rather than throw, and null
                    // matches none of the allowed types below.
                    Type type = Type.GetType(typeName + ", " + assemblyName, false);
                    // Only the two data classes, the level array, float arrays and strings pass.
                    // Anything else throws, which LoadMyPhotosData catches and answers with empty
                    // data.
                    if (type == typeof(BsGame.BsMyPhotosData) || type == typeof(BsGame.BsMyPhotosLevel) || type == typeof(BsGame.BsMyPhotosLevel[]) || type == typeof(float[]) || type == typeof(string)) { return type; }
                    throw new SerializationException("unexpected type in my photos data");
                }
            }
            ////-- enums
            public enum Actions
            {
                Awaking,
                Loading,
                Setup,
                SetupFinished,
                /// <summary>
                /// Set by the beta expiry before Application.Quit, which also stops the external
                /// page from opening twice.
                /// </summary>
                Exited,
                WarningBegin,
                WarningFadingOut,
                Warning,
                WarningEnd,
                Continue,
                BeginOnSelectedLevel,
                BeginFadingOut,
                BeginLoadMap,
                BeginBuildMap,
                BeginFadingIn,
                BeginLoadingWait,
                BeginLoadingShowText,
                BeginLoadingReady,
                BeginAppearing,
                BeginFinished,
                GameStart,
                GamePlay,
                CompleteBegin,
                CompleteFinishCurrentMap,
                CompleteLoadNextMap,
                CompleteBuildNextMap,
                CompleteEffect,
                CompleteText,
                CompleteWaitBeforeNextButton,
                CompleteWaitButtons,
                CompleteFullscreen,
                CompleteFadingOut,
                CompleteWaitAfterFadedOut,
                FinishBegin,
                FinishFadingOut,
                FinishEnd,
                LobbyFromContinue,
                LobbyFromSettings,
                LobbyFromTrophies,
                LobbyFromGame,
                LobbyReload,
                LobbyFadingIn,
                /// <summary>
                /// The only action in which xUpdateTest shows the beta countdown container.
                /// </summary>
                LobbyPlay,
                LobbyLevelToPlayBegin,
                LobbyLevelToPlayFadingOut,
                LobbyLevelToPlaySetsContinue,
                LobbyLevelToPlayFinished,
                LobbyToSettingsBegin,
                LobbyToSettingsFadingOut,
                LobbyToSettingsSetsContinue,
                LobbyToSettingsFinished,
                LobbyToTrophiesBegin,
                LobbyToTrophiesFadingOut,
                LobbyToTrophiesSetsContinue,
                LobbyToTrophiesFinished,
                SettingsFromLobby,
                SettingsReload,
                SettingsFadingIn,
                Settings,
                SettingsToBackToLobby,
                SettingsToBackToLobbyFadingOut,
                SettingsToBackToLobbyFinished,
                TrophiesFromLobby,
                TrophiesReload,
                TrophiesFadingIn,
                Trophies,
                TrophiesToBackToLobby,
                TrophiesToBackToLobbyFadingOut,
                TrophiesToBackToLobbyFinished
            }
            public enum CompleteActions
            {
                NotSelected,
                Selected,
                Appearing,
                StandBy,
                Disappearing,
                Disappeared
            }
            private enum ControlActions
            {
                StandBy,
                SlidingBegin,
                SlidingTutorial,
                SlidingAppear,
                SlidingWaiting,
                SlidingClosed,
                SlidingReady,
                SlidingEnd,
                MLYBegin,
                MLYFirstWaiting,
                MLYAppear,
                MLYTutorial,
                MLYLayers,
                MLYReady,
                MLYEnd
            }
            private enum ControlArrowsActions
            {
                Off,
                WaitingFirst,
                WaitingAfterSwipe,
                Active,
                Over,
                Control,
                Pulsing
            }
            private enum ControlHintActions
            {
                Off,
                HintBegin,
                HintCharging,
                HintCharged,
                HintMovingBegin,
                HintMoving,
                HintMovingReady
            }
            private enum ControlTutorialActions
            {
                Off,
                BackToNormal,
                SlidingBegin,
                SlidingFirst,
                SlidingFirstClosing,
                SlidingWait,
                SlidingShow,
                MLYBegin,
                MLYDone,
                MLYWaitFirstLayer,
                MLYShowFirstLayer,
                MLYWaitFirstSelected,
                MLYShowFirstSelected,
                MLYWaitFirstReady,
                MLYShowFirstReady,
                MLYWaitNextLayer,
                MLYShowNextLayer,
                MLYWaitOneSelected,
                MLYShowOneSelected,
                HintBegin,
                Hint,
                HintEnd,
                TapFreeBegin,
                TapFree,
                TapFreeSelectionEnd,
                TapFreeShowButtonOn,
                TapFreeShowButtonOff,
                TapFreeEnd,
                ArrowKeysBegin,
                ArrowKeys,
                ArrowKeysEnd,
                NextLevel
            }
            private enum ControlTutorialMovements
            {
                First,
                Controlled,
                Presented
            }
            public enum ControlTypes
            {
                NotSelected,
                Sliding,
                MultiLayerYLocked,
                FreeSliding
            }
            public enum LobbyActions
            {
                Loading,
                Off,
                Reloading,
                Standby,
                Dragging,
                DraggingFinished,
                ZoomingIn,
                ZoomingInFast,
                Zoomed,
                ZoomingOut,
                Finishing,
                Finished,
                MyPhotosBegin,
                MyPhotosHidingButtons,
                MyPhotosSelecting,
                MyPhotosInserting,
                MyPhotosEnd
            }
            private enum MusicActions
            {
                Loading,
                Game
            }
            private enum PerformanceModes
            {
                Loading,
                Lobby,
                Game,
                Building
            }
            public enum RateActions
            {
                NotSelected,
                Selected,
                Appearing,
                StandBy,
                Disappearing,
                Disappeared,
                TextsFadingOut
            }
        ////-- xEnd
    }
}
