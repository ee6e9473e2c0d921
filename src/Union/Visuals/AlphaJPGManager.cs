/*
 * Shares textures between AlphaJPGSprite objects by texture name, counts how many sprites use
 * each, and lends reusable pixel buffers and a capped set of static textures to texture-building
 * code. One instance is found by tag or created on demand through Current. Sprites call
 * LoadTextureInSprite to get a texture, created once through the first sprite that asks, and
 * FlushTextureFromSprite to give it back. The serialized ManagedTextures array and a name
 * dictionary hold the same entries and are rebuilt whenever their counts differ. Sweeps over every
 * sprite share loaded assets, flush all textures or restore them, and the build hooks flush before
 * and refresh after.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Union.Visuals
{
    /// <summary>
    /// Component on the tagged manager object; its buffer getters share one array per kind among
    /// all callers.
    /// </summary>
    public class AlphaJPGManager : MonoBehaviour
    {
        #region Declarations
        public static string Tag = "AlphaJPGManager";
        public static string TextureJPGExt = ".jpg";
        public static string TexturePNGExt = ".png";
        public static string TextureAlphaPackExt = ".alpha";
        public static string TextureBytesExt = ".bytes";

        public enum TextureJPGModifiers
        {
            Original,
            EnlargeToPOT,
            ScaleDownToPOT
        }

        public enum TextureAlphaEncodings
        {
            Default,
            PNG,
            Packed
        }

        public int TextureJPGQuality = 50;
        public int TextureQualityDividerUpscaler = 1;
        public int TextureQualityDividerLimit = 1;
        public TextureJPGModifiers TextureJPGModifier = TextureJPGModifiers.Original;
        public byte TextureAlphaLimit = 0;
        public TextureAlphaEncodings TextureAlphaEncoding = TextureAlphaEncodings.PNG;
        public bool IsTextureSourceKeepedReadable = true;
        public string TextureFolder = string.Empty;
        public string TextureSubFolder = string.Empty;
        public string TexturePrefix = string.Empty;
        public string TextureSuffix = string.Empty;
        /// <summary>
        /// Sum of sprite loads minus flushes across all managed textures;
        /// FlushTexturesFromAllSprites resets it to zero.
        /// </summary>
        public int TexturesUseCounter = 0;

        /// <summary>
        /// Serialized list of shared textures; each entry's Index is its position here.
        /// </summary>
        public AlphaJPGManagerTexture[] ManagedTextures = new AlphaJPGManagerTexture[0];
        /// <summary>
        /// Lookup of the same entries by Name, rebuilt from the array by RefreshManagedTextures.
        /// </summary>
        private Dictionary<string, AlphaJPGManagerTexture> managedTexturesByName = new Dictionary<string, AlphaJPGManagerTexture>();

        /// <summary>
        /// Cached instance returned by Current.
        /// </summary>
        private static AlphaJPGManager mManager = null;
        /// <summary>
        /// Name prefix given to static textures so IsStaticTexture can recognize them.
        /// </summary>
        private static string creatingManagedStaticTextureNamePrefix = "XstaticX-";
        /// <summary>
        /// Maximum number of distinct static ids GetStaticTexture will create.
        /// </summary>
        public int StaticTexturesNumberLimit = 2;
        /// <summary>
        /// Reusable buffers handed out by the pixel getters below; each one only grows.
        /// </summary>
        private Color32[] creatingManagedTextureLoadingPixels = new Color32[] { };
        /// <summary>
        /// Lengths the buffers are grown to on Start, so large sizes can be allocated up front.
        /// </summary>
        public int DefinedLoadingPixels = 0;
        private Color32[] creatingManagedTextureLoadingAlphaPixels = new Color32[] { };
        public int DefinedLoadingAlphaPixels = 0;
        private Color32[] creatingManagedTextureScaledPixels = new Color32[] { };
        public int DefinedScaledPixels = 0;
        private Color32[] creatingManagedTexturePotPixels = new Color32[] { };
        public int DefinedPotPixels = 0;
        private Color32[] creatingManagedTextureBlockPixels32 = new Color32[] { };
        public int DefinedBlockPixels32 = 0;
        private Color[] creatingManagedTextureBlockPixels = new Color[] { };
        public int DefinedBlockPixels = 0;
        /// <summary>
        /// Static textures by id; these survive FlushTexturesFromAllSprites.
        /// </summary>
        private Dictionary<string, Texture2D> creatingManagedStaticTexturesByStaticId = new Dictionary<string, Texture2D>();

        #endregion

        #region Methods

        #region Properties

        /// <summary>
        /// Returns the cached manager, finding or creating it on first access; LoadManager throws
        /// if the tagged object lacks the component.
        /// </summary>
        public static AlphaJPGManager Current
        {
            get
            {
                if (mManager != null)
                {
                    return mManager;
                }
                AlphaJPGManager.LoadManager();
                return mManager;
            }
        }

        #endregion

        #region Texture processing

        public static string PathAssets = "/Assets";

        /// <summary>
        /// Integer division of the platform divider by TextureQualityDividerUpscaler, raised to at
        /// least 1 and capped at TextureQualityDividerLimit. Example: platform 4 and upscaler 2
        /// give 2, and a limit of 1 turns that into 1; platform 1 and upscaler 2 give 0, raised to
        /// 1.
        /// </summary>
        public static int TextureQualityDivider
        {
            get
            {
                int texturesQualityDiv = Globals.PlatformQualityTextureDivider / AlphaJPGManager.Current.TextureQualityDividerUpscaler;
                if (texturesQualityDiv < 1)
                {
                    texturesQualityDiv = 1;
                }
                if (texturesQualityDiv > AlphaJPGManager.Current.TextureQualityDividerLimit)
                {
                    return AlphaJPGManager.Current.TextureQualityDividerLimit;
                }
                return texturesQualityDiv;
            }
        }

        /// <summary>
        /// Uses the object tagged with Tag, creating a new tagged object with the component when
        /// none exists, and caches the component in mManager; an existing tagged object without the
        /// component throws.
        /// </summary>
        public static void LoadManager()
        {
            GameObject xObj = GameObject.FindGameObjectWithTag(Tag);
            AlphaJPGManager mng = null;
            if (xObj == null)
            {
                xObj = new GameObject("AlphaJPGManager");
                xObj.tag = Tag;
                mng = xObj.AddComponent<AlphaJPGManager>();
            }
            else
            {
                mng = xObj.GetComponent<AlphaJPGManager>();
                if (mng == null)
                {
                    throw new UnityException("There is no AlphaJPGManager component in its object:" + xObj);
                }
            }
            mManager = mng;
        }

        /// <summary>
        /// Looks the manager up without creating or caching it; returns null when no tagged object
        /// exists.
        /// </summary>
        public static AlphaJPGManager SeekManager()
        {
            GameObject xObj = GameObject.FindGameObjectWithTag(Tag);
            if (xObj == null)
            {
                return null;
            }
            return xObj.GetComponent<AlphaJPGManager>();
        }

        /// <summary>
        /// Rebuilds the name dictionary from ManagedTextures and renumbers each Index when the two
        /// counts differ, for example when the array holds entries and the dictionary is still
        /// empty. Equal counts are taken as in sync. If two entries share a Name the later one
        /// wins, the counts stay unequal, and the rebuild repeats on each call.
        /// </summary>
        private void RefreshManagedTextures()
        {
            if (this.managedTexturesByName.Count == this.ManagedTextures.Length)
            {
                return;
            }

            this.managedTexturesByName.Clear();
            for (int i = 0; i < this.ManagedTextures.Length; i++)
            {
                AlphaJPGManagerTexture managedTexture = this.ManagedTextures[i];
                this.managedTexturesByName[managedTexture.Name] = managedTexture;
                managedTexture.Index = i;
            }
        }

        /// <summary>
        /// Gives the sprite the shared texture for its name, creating it on first request through
        /// that sprite. Returns true at once, without counting, if the sprite already holds a
        /// texture, and false for a null sprite or a failed creation. Each success increments the
        /// entry's SpriteCounter and TexturesUseCounter, then hands the sprite the texture and its
        /// loaded size.
        /// </summary>
        public bool LoadTextureInSprite(AlphaJPGSprite sprite)
        {
            if (sprite == null)
            {
                return false;
            }
            if (sprite.Texture != null)
            {
                return true;
            }

            string managedTextureName = sprite.GetTextureName();

            this.RefreshManagedTextures();
            AlphaJPGManagerTexture managedTexture = null;
            if (!this.managedTexturesByName.TryGetValue(managedTextureName, out managedTexture))
            {
                // A new name gets the next Index and the array is rebuilt from the dictionary one
                // longer, keeping both the same size; with two entries the new one gets Index 2 in
                // an array of 3.
                managedTexture = new AlphaJPGManagerTexture();
                managedTexture.Name = managedTextureName;
                managedTexture.Index = this.managedTexturesByName.Count;
                this.managedTexturesByName[managedTextureName] = managedTexture;

                this.ManagedTextures = new AlphaJPGManagerTexture[managedTexture.Index + 1];
                foreach (KeyValuePair<string, AlphaJPGManagerTexture> pair in this.managedTexturesByName)
                {
                    this.ManagedTextures[pair.Value.Index] = pair.Value;
                }
            }

            // An entry may have no texture yet, for example one left by an earlier failed
            // creation, so creation is retried here rather than only for new entries.
            if (managedTexture.Texture == null)
            {
                managedTexture.Texture = sprite.CreateManagedTexture(out managedTexture.LoadedWidth, out managedTexture.LoadedHeight, false);
                if (managedTexture.Texture == null)
                {
                    return false;
                }
            }

            managedTexture.SpriteCounter++;
            this.TexturesUseCounter++;

            if (sprite != null)
            {
                sprite.OnManagedTextureIsLoaded(managedTexture.Texture, managedTexture.LoadedWidth, managedTexture.LoadedHeight);
            }

            return true;
        }

        /// <summary>
        /// Releases the sprite's hold on its shared texture: a registered name drops both counters
        /// by one, and the sprite is notified even when the name is unknown. The texture is not
        /// destroyed here; a sprite without a texture returns true with no change.
        /// </summary>
        public bool FlushTextureFromSprite(AlphaJPGSprite sprite)
        {
            if (sprite == null)
            {
                return false;
            }
            if (sprite.Texture == null)
            {
                return true;
            }

            string managedTextureName = sprite.GetTextureName();

            this.RefreshManagedTextures();
            AlphaJPGManagerTexture managedTexture = null;
            if (this.managedTexturesByName.TryGetValue(managedTextureName, out managedTexture))
            {
                managedTexture.SpriteCounter--;
                this.TexturesUseCounter--;
            }

            if (sprite != null)
            {
                sprite.OnManagedTextureIsFlushed(sprite.Texture);
            }

            return true;
        }

        /// <summary>
        /// Loads assets once per texture path and shares them. The first pass defines undefined
        /// sprites, skipping failures and empty paths, and records the first sprite per path and
        /// the first already holding an RGB asset. The second asks the recorded sprite of each path
        /// without assets to refresh them. The third gives every sprite still lacking a texture its
        /// path's assets and loads the texture. Example: three sprites share a path without assets;
        /// one refresh serves all three.
        /// </summary>
        public void RefreshAllSprites()
        {
            AlphaJPGSprite[] sprites = UnityEngine.Object.FindObjectsOfType<AlphaJPGSprite>();
            Dictionary<string, AlphaJPGSprite> spritesByTexturePath = new Dictionary<string, AlphaJPGSprite>();
            Dictionary<string, AlphaJPGSprite> spritesWithLoadedAssetsByTexturePath = new Dictionary<string, AlphaJPGSprite>();

            foreach (AlphaJPGSprite sprite in sprites)
            {
                if (!sprite.Source.IsDefined)
                {
                    if (!sprite.DefineSprite(true))
                    {
                        continue;
                    }
                }
                if (string.IsNullOrEmpty(sprite.Source.TexturePath))
                {
                    continue;
                }
                if (!spritesByTexturePath.ContainsKey(sprite.Source.TexturePath))
                {
                    spritesByTexturePath[sprite.Source.TexturePath] = sprite;
                }
                if (sprite.TextureRGBAsset == null)
                {
                    continue;
                }
                if (!spritesWithLoadedAssetsByTexturePath.ContainsKey(sprite.Source.TexturePath))
                {
                    spritesWithLoadedAssetsByTexturePath[sprite.Source.TexturePath] = sprite;
                }
            }

            foreach (KeyValuePair<string, AlphaJPGSprite> pair in spritesByTexturePath)
            {
                if (spritesWithLoadedAssetsByTexturePath.ContainsKey(pair.Value.Source.TexturePath))
                {
                    continue;
                }
                // Paths whose refresh fails are left out, so their sprites stay without a texture
                // in the last pass.
                if (!pair.Value.RefreshAssets(false, true))
                {
                    continue;
                }
                spritesWithLoadedAssetsByTexturePath[pair.Value.Source.TexturePath] = pair.Value;
            }

            foreach (AlphaJPGSprite sprite in sprites)
            {
                if (!sprite.Source.IsDefined)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(sprite.Source.TexturePath))
                {
                    continue;
                }
                if (sprite.Texture == null)
                {
                    AlphaJPGSprite s = null;
                    if (!spritesWithLoadedAssetsByTexturePath.TryGetValue(sprite.Source.TexturePath, out s))
                    {
                        continue;
                    }
                    sprite.TextureRGBAsset = s.TextureRGBAsset;
                    sprite.TextureAlphaAsset = s.TextureAlphaAsset;
                    sprite.LoadTexture(false, true);
                }
            }
        }

        /// <summary>
        /// Flushes every defined sprite, then passes each non-static managed texture to
        /// Toolkit.DestroyObject and empties the registry; TexturesUseCounter is set to zero rather
        /// than counted down. Emptying the array makes its count differ from the dictionary's, so
        /// the refresh call clears the dictionary too.
        /// </summary>
        public void FlushTexturesFromAllSprites()
        {
            AlphaJPGSprite[] sprites = UnityEngine.Object.FindObjectsOfType<AlphaJPGSprite>();
            foreach (AlphaJPGSprite sprite in sprites)
            {
                if (!sprite.Source.IsDefined)
                {
                    continue;
                }
                sprite.FlushTexture();
            }
            this.TexturesUseCounter = 0;
            foreach (AlphaJPGManagerTexture managedTexture in this.ManagedTextures)
            {
                if (managedTexture == null)
                {
                    continue;
                }
                if (this.IsStaticTexture(managedTexture.Texture))
                {
                    continue;
                }
                Toolkit.DestroyObject(managedTexture.Texture);
            }
            this.ManagedTextures = new AlphaJPGManagerTexture[0];
            this.RefreshManagedTextures();
        }

        /// <summary>
        /// Asks each defined sprite to restore its texture; undefined ones are skipped.
        /// </summary>
        public void RestoreTexturesFromAllSprites()
        {
            AlphaJPGSprite[] sprites = UnityEngine.Object.FindObjectsOfType<AlphaJPGSprite>();
            foreach (AlphaJPGSprite sprite in sprites)
            {
                if (!sprite.Source.IsDefined)
                {
                    continue;
                }
                sprite.RestoreTexture();
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Before a build, textures are flushed from all sprites; after it, RefreshAllSprites
        /// reloads them.
        /// </summary>
        public virtual void OnBuildBefore()
        {
            this.FlushTexturesFromAllSprites();
        }

        public virtual void OnBuildAfter()
        {
            this.RefreshAllSprites();
        }
        #endregion

        #region Creating textures

        /// <summary>
        /// Grows each buffer to its configured Defined length; a buffer already as long or longer
        /// is kept, so zero leaves it unchanged.
        /// </summary>
        private void LoadPixels()
        {
            if (DefinedLoadingPixels > this.creatingManagedTextureLoadingPixels.Length)
            {
                this.creatingManagedTextureLoadingPixels = new Color32[DefinedLoadingPixels];
            }

            if (DefinedLoadingAlphaPixels > this.creatingManagedTextureLoadingAlphaPixels.Length)
            {
                this.creatingManagedTextureLoadingAlphaPixels = new Color32[DefinedLoadingAlphaPixels];
            }

            if (DefinedScaledPixels > this.creatingManagedTextureScaledPixels.Length)
            {
                this.creatingManagedTextureScaledPixels = new Color32[DefinedScaledPixels];
            }

            if (DefinedPotPixels > this.creatingManagedTexturePotPixels.Length)
            {
                this.creatingManagedTexturePotPixels = new Color32[DefinedPotPixels];
            }

            if (DefinedBlockPixels32 > this.creatingManagedTextureBlockPixels32.Length)
            {
                this.creatingManagedTextureBlockPixels32 = new Color32[DefinedBlockPixels32];
            }

            if (DefinedBlockPixels > this.creatingManagedTextureBlockPixels.Length)
            {
                this.creatingManagedTextureBlockPixels = new Color[DefinedBlockPixels];
            }
        }

        /// <summary>
        /// Debug text listing the current length of each buffer.
        /// </summary>
        public string xGetManagedTexturePixelsReport()
        {
            string xReport = string.Empty;
            xReport = 
                "loading:" + this.creatingManagedTextureLoadingPixels.Length +
                ", alpha:" + this.creatingManagedTextureLoadingAlphaPixels.Length +
                ", scaled:" + this.creatingManagedTextureScaledPixels.Length +
                ", pot:" + this.creatingManagedTexturePotPixels.Length +
                ", block32:" + this.creatingManagedTextureBlockPixels32.Length +
                ", block:" + this.creatingManagedTextureBlockPixels.Length;
            return xReport;
        }

        /// <summary>
        /// Returns the shared loading buffer if it holds at least width * height entries, otherwise
        /// replaces it with one of exactly that size. The array can be longer than asked, such as
        /// 1024 entries for a 16x16 request, so callers use only the first width * height, and a
        /// later call returns the same array.
        /// </summary>
        public Color32[] GetLoadingPixels(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTextureLoadingPixels != null) && (this.creatingManagedTextureLoadingPixels.Length >= lenX))
            {
                return this.creatingManagedTextureLoadingPixels;
            }
            this.creatingManagedTextureLoadingPixels = new Color32[lenX];
            return this.creatingManagedTextureLoadingPixels;
        }

        /// <summary>
        /// Same reuse rule as GetLoadingPixels, for the alpha loading buffer.
        /// </summary>
        public Color32[] GetLoadingAlphaPixels(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTextureLoadingAlphaPixels != null) && (this.creatingManagedTextureLoadingAlphaPixels.Length >= lenX))
            {
                return this.creatingManagedTextureLoadingAlphaPixels;
            }
            this.creatingManagedTextureLoadingAlphaPixels = new Color32[lenX];
            return this.creatingManagedTextureLoadingAlphaPixels;
        }

        /// <summary>
        /// Same reuse rule, for the scaled-pixel buffer.
        /// </summary>
        public Color32[] GetScaledPixels(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTextureScaledPixels != null) && (this.creatingManagedTextureScaledPixels.Length >= lenX))
            {
                return this.creatingManagedTextureScaledPixels;
            }
            this.creatingManagedTextureScaledPixels = new Color32[lenX];
            return this.creatingManagedTextureScaledPixels;
        }

        /// <summary>
        /// Same reuse rule, for the power-of-two buffer.
        /// </summary>
        public Color32[] GetPotPixels(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTexturePotPixels != null) && (this.creatingManagedTexturePotPixels.Length >= lenX))
            {
                return this.creatingManagedTexturePotPixels;
            }
            this.creatingManagedTexturePotPixels = new Color32[lenX];
            return this.creatingManagedTexturePotPixels;
        }

        /// <summary>
        /// Same reuse rule, but the buffer holds Color rather than Color32 values.
        /// </summary>
        public Color[] GetBlockPixels(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTextureBlockPixels != null) && (this.creatingManagedTextureBlockPixels.Length >= lenX))
            {
                return this.creatingManagedTextureBlockPixels;
            }
            this.creatingManagedTextureBlockPixels = new Color[lenX];
            return this.creatingManagedTextureBlockPixels;
        }

        /// <summary>
        /// Same reuse rule, for the Color32 block buffer.
        /// </summary>
        public Color32[] GetBlockPixels32(int width, int height)
        {
            int lenX = width * height;
            if ((this.creatingManagedTextureBlockPixels32 != null) && (this.creatingManagedTextureBlockPixels32.Length >= lenX))
            {
                return this.creatingManagedTextureBlockPixels32;
            }
            this.creatingManagedTextureBlockPixels32 = new Color32[lenX];
            return this.creatingManagedTextureBlockPixels32;
        }

        /// <summary>
        /// Returns the texture already made for this id, or creates one of the given size and
        /// format while fewer than StaticTexturesNumberLimit exist; past the limit it warns and
        /// returns null. An existing id ignores the size arguments. With the default limit of 2, a
        /// third distinct id gets null.
        /// </summary>
        public Texture2D GetStaticTexture(string staticId, int width, int height, bool hasAlpha, bool isMipMap, bool isLinearColorSpace = false)
        {
            if (string.IsNullOrEmpty(staticId))
            {
                return null;
            }
            Texture2D xTexture = null;
            if (this.creatingManagedStaticTexturesByStaticId.TryGetValue(staticId, out xTexture))
            {
                return xTexture;
            }
            if (this.creatingManagedStaticTexturesByStaticId.Count >= this.StaticTexturesNumberLimit)
            {
                Debug.LogWarning("AlphaJPGManager:GetStaticTexture(): Cant get this static texture and cant be created more! id:" + staticId);
                return null;
            }

            xTexture = TextureX.CreateTexture2D(width, height, hasAlpha, isMipMap, isLinearColorSpace);
            this.creatingManagedStaticTexturesByStaticId[staticId] = xTexture;
            // The name prefix lets IsStaticTexture spot it, so FlushTexturesFromAllSprites keeps
            // it.
            xTexture.name = AlphaJPGManager.creatingManagedStaticTextureNamePrefix + staticId;
            return xTexture;
        }

        /// <summary>
        /// True for a texture whose name carries the static prefix or that is one of the stored
        /// static textures; false for null.
        /// </summary>
        public bool IsStaticTexture(Texture2D texture)
        {
            if (texture == null)
            {
                return false;
            }
            if (texture.name.StartsWith(AlphaJPGManager.creatingManagedStaticTextureNamePrefix))
            {
                return true;
            }
            return this.creatingManagedStaticTexturesByStaticId.ContainsValue(texture);
        }

        #endregion

        #region Actions handling

        /// <summary>
        /// Pre-sizes the buffers before the first sprite refresh, so the texture building it
        /// triggers can reuse them.
        /// </summary>
        void Start()
        {
            this.LoadPixels();
            this.RefreshAllSprites();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Serializable registry entry: one shared texture, its loaded size, the number of sprites
    /// currently using it, its name key and its position in ManagedTextures.
    /// </summary>
    [Serializable]
    public class AlphaJPGManagerTexture
    {
        public Texture2D Texture;
        public int LoadedWidth = 0;
        public int LoadedHeight = 0;
        public int SpriteCounter = 0;
        public string Name = string.Empty;
        public int Index = -1;
    }
}
