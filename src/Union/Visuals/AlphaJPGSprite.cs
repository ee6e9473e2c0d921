using System;

using Union.Common;
using Union.Visuals;

using UnityEngine;


#pragma warning disable 0162

namespace Union.Visuals
{
    using static Union.Common.Globals;
    [AddComponentMenu("Union/Sprites/Alpha JPG Sprite")]
    public class AlphaJPGSprite : MonoBehaviour
    {
        public AlphaJPGSpriteSource Source = new AlphaJPGSpriteSource();

        public string        TextureFolder    = string.Empty;
        public Texture2D     Texture          = null;
        public TextAsset     TextureRGBAsset  = null;
        public TextAsset     TextureAlphaAsset= null;
        public int           TextureJPGQuality = -1;
        public AlphaJPGManager.TextureJPGModifiers TextureJPGModifier;
        public int           TextureOriginalWidth  =0;
        public int           TextureOriginalHeight =0;
        [NonSerialized]
        [HideInInspector]
        public int           LoadedWidth      = -1;
        [HideInInspector]
        public int           LoadedHeight     = -1;
        public bool          IsTextureAtStart  = false;
        public AlphaJPGManager.TextureAlphaEncodings TextureAlphaEncoding;
        public string           StaticTextureID=null;

        public AlphaJPGManager Manager { get { return AlphaJPGManager.Current; } }


        public bool DefineSprite(bool isExitedWithLog = true)
        {
            return false;
        }

        public bool RefreshAssets(bool isCreatingForced=false, bool isExitedWithLog=true)
        {
            return Source.IsDefined && ((TextureRGBAsset==null
                                   || (!string.IsNullOrEmpty(TextureRGBAsset.name) || isCreatingForced))
                 ? CreateAssets(isExitedWithLog)
                 : true);
        }

        public bool CreateAssets(bool isExitedWithLog=true)
        {
            return false;
        }

        public bool ClearAssets()
        {
            TextureAlphaAsset= null;
            TextureRGBAsset = null;
            return RestoreTexture();
        }

        public string GetTextureName()
        {
            return Texture!=null
                 ? Texture.name
                 : Source.IsDefined&&TextureRGBAsset!=null
                 ? TextureRGBAsset.name+" (loaded)"
                 : null;
        }

        public Texture2D CreateManagedTexture(out int loadedWidth, out int loadedHeight, bool isExitedWithLog=true)
        {
            if (!Source.IsDefined || TextureRGBAsset==null)
            {
                loadedWidth = -1;
                loadedHeight= -1;
                return null;
            }

            Texture2D texture=null;
            long elapsedTime= System.DateTime.Now.Ticks;

            bool isAlphaJPG = TextureAlphaAsset!=null;
            bool isMipMap   = Source.IsMipMap;


            bool isJPGConvertedByTexture;
            isJPGConvertedByTexture = true;
#if !UNITY_EDITOR
            if (!Application.isPlaying)
            {
                isJPGConvertedByTexture = true;
            }
#endif
            isJPGConvertedByTexture&=!isAlphaJPG;

            if (isJPGConvertedByTexture)
            {
                texture=TextureX.DecodeJPG(TextureRGBAsset.bytes, isMipMap, false, Source.IsLinearColorSpace);
                if (texture!=null)
                {
                    // texture in image
                    texture.name=GetTextureName();
                    for(;;)
                    {
                        // default
                        loadedWidth = TextureOriginalWidth;
                        loadedHeight= TextureOriginalHeight;
                        if (loadedWidth>0 && loadedHeight>0)
                        {
                            break;
                        }

                        // (width,height)==(max,max)
                        if (texture.width == Source.TextureWidth && texture.height == Source.TextureHeight)
                        {
                            loadedWidth       = texture.width;
                            loadedHeight      = texture.height;
                            break;
                        }

                        // Is (Source.TextureWidth,Source.TextureHeight)*(pot+?) == (texture.width, texture.height)?
                        int result_width, result_height;
                        if (TextureX.GetSizeOfEnlargedToPOT(out result_width, out result_height, Source.TextureWidth, Source.TextureHeight)
                            && result_width  == texture.width
                            && result_height == texture.height)
                        {
                            loadedWidth       = Source.TextureWidth;
                            loadedHeight      = Source.TextureHeight;
                            break;
                        }

                        // Is (result_width,result_height)<=(Source.TextureWidth,Source.TextureHeight)*(pot+?) == (texture.width, texture.height)?
                        int output_width, output_height;
                        if (   TextureX.GetSizeOfScaleDownToPOT(out output_width, out output_height, Source.TextureWidth, Source.TextureHeight)
                            && TextureX.GetSizeOfEnlargedToPOT (out result_width, out result_height, output_width, output_height)
                            && result_width  == texture.width
                            && result_height == texture.height)
                        {
                            loadedWidth       = output_width;
                            loadedHeight      = output_height;
                            break;
                        }

                        // default
                        loadedWidth       = Source.TextureWidth;
                        loadedHeight      = Source.TextureHeight;

                        break;
                    }
                    StaticTextureID = null;
                    if (Application.isPlaying && PersistenceGlobals.xIsConsole)
                    {
                        Debug.Log("AlphaJPGSprite:TEXTURE loaded in "+(int)((System.DateTime.Now.Ticks-elapsedTime)/TimeSpan.TicksPerMillisecond)+"ms:"+texture.name+", texture size:"+texture.width+"x"+texture.height
                                +", loaded:" + loadedWidth +"x"+ loadedHeight+", loaded through texture.");
                    }
                    texture.wrapMode=TextureWrapMode.Clamp;
                    return texture;
                }
            }


            bool isLowQuality = PlatformQuality.IsLow || !String.IsNullOrEmpty(StaticTextureID);
            TextureXBitmap pixels0 = new TextureXBitmap(Manager.GetLoadingPixels(Source.TextureWidth,Source.TextureHeight)
                                                       ,Source.TextureWidth,Source.TextureHeight, isAlphaJPG);
            pixels0 = TextureX.DecodeJPG(pixels0, TextureRGBAsset.bytes, isLowQuality);
            if (isAlphaJPG)
            {
                if (TextureAlphaAsset.name.Contains(AlphaJPGManager.TexturePNGExt))
                {
                    TextureXBitmap pixels1 = new TextureXBitmap(Manager.GetLoadingAlphaPixels(Source.TextureWidth,Source.TextureHeight)
                                                               ,Source.TextureWidth,Source.TextureHeight, false);
                    pixels1 = TextureX.DecodeJPG(pixels1, TextureAlphaAsset.bytes, isLowQuality);
                    int width = pixels1.Width < pixels0.Width ? pixels1.Width : pixels0.Width;
                    for (int y=0, ye  = (pixels1.Height < pixels0.Height ? pixels1.Height : pixels0.Height); y < ye; ++y)
                    {
                        for (int x=0, index=pixels1.Width*y; x < width; ++x, ++index)
                        {
                            byte alpha = pixels1.Pixels[index].r;
                            if (alpha != 0xFF)
                            {
                                pixels0.Pixels[pixels0.Width*y + x].a = alpha;
                            }
                        }
                    }
                }
                else
                if (TextureAlphaAsset.name.Contains(AlphaJPGManager.TextureAlphaPackExt))
                {
                    byte[] alphaRGBList= TextureAlphaAsset.bytes;
                    for (int indexX=0, indexEx=0; indexX < pixels0.Pixels.Length && indexEx<alphaRGBList.Length;)
                    {
                        byte alpha = alphaRGBList[indexEx++];
                        pixels0.Pixels[indexX++].a = alpha;
                        if (alpha==0 || alpha==0xFF)
                        {
                            if (indexEx>=alphaRGBList.Length)
                            {
                                break;
                            }
                            for(int alphaCount=alphaRGBList[indexEx++];alphaCount>0&&indexX<pixels0.Pixels.Length;alphaCount--)
                            {
                                pixels0.Pixels[indexX++].a = alpha;
                            }
                        }
                    }
                }
            }


            loadedWidth          = pixels0.Width;
            loadedHeight         = pixels0.Height;
            if (!String.IsNullOrEmpty(StaticTextureID))
            {
                texture = Manager.GetStaticTexture(StaticTextureID, pixels0.Width,pixels0.Height,pixels0.HasAlpha, isMipMap,Source.IsLinearColorSpace);
            }
            if (texture==null)
            {
                texture = TextureX.CreateTexture2D(pixels0.Width,pixels0.Height,pixels0.HasAlpha, isMipMap, Source.IsLinearColorSpace);
                texture.name = GetTextureName();
                StaticTextureID = null;
            }

            if (texture.format == TextureFormat.ARGB32 || texture.format == TextureFormat.RGB24)
            {
                Color32[] blockPixels = Manager.GetBlockPixels32(pixels0.Width,1);
                for(int y=0; y<pixels0.Height;++y)
                {
                    for(int x=0,jy=y*pixels0.Width; x<pixels0.Width;++x,++jy)
                    {
                        blockPixels[x] = pixels0.Pixels[jy];
                    }
                    texture.SetPixels32(0,y,pixels0.Width,1,blockPixels);
                }
            }
            else
            {
                Color[] blockPixels = Manager.GetBlockPixels(pixels0.Width,1);
                for(int y=0; y<pixels0.Height;++y)
                {
                    for(int x=0,jy=y*pixels0.Width; x<pixels0.Width;++x,++jy)
                    {
                        blockPixels[x] = pixels0.Pixels[jy];
                    }
                    texture.SetPixels(0,y,pixels0.Width,1,blockPixels);
                }
            }
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.Apply(true,false);


            if (Application.isPlaying && PersistenceGlobals.xIsConsole)
            {
                Debug.Log("AlphaJPGSprite:TEXTURE loaded in "+(int)((System.DateTime.Now.Ticks-elapsedTime)/TimeSpan.TicksPerMillisecond)+"ms:"+texture.name+", texture size:"+texture.width+"x"+texture.height
                        +", loaded:" + loadedWidth +"x"+ loadedHeight+", decoded, converted.");
            }

            return texture;
        }

        public bool CreateTexture(bool isExitedWithLog=true)
        {
            return LoadTexture(true, isExitedWithLog);
        }

        public bool LoadTexture(bool isReloadingForced=false, bool isExitedWithLog=true)
        {
            if (  !Source.IsDefined
               || TextureRGBAsset==null)
            {
                FlushTexture();
                return false;
            }
            if (isReloadingForced)
            {
                FlushTexture();
            }
            if (Texture==null && !Manager.LoadTextureInSprite(this))
            {
                return ErrorOnReloadSprite(isExitedWithLog, "Can't load texture in manager for this sprite:"+this);
            }

            SpriteRenderer spriteRenderer = gameObject.AddOneComponent<SpriteRenderer>();
            var sourceWidthF  = (float)LoadedWidth;
            var sourceHeightF = (float)LoadedHeight;
            var sourcePosition= Source.SpriteRect;
            sourcePosition.x *= sourceWidthF;
            sourcePosition.y *= sourceHeightF;
            sourcePosition.width *= sourceWidthF;
            sourcePosition.height*= sourceHeightF;
            var pivot = new Vector2(Source.Pivot.x*LoadedWidth/Texture.width, Source.Pivot.y*LoadedHeight/Texture.height);
            var sprite = Sprite.Create(Texture, sourcePosition
                                      ,pivot
                                      ,Source.PixelsPerUnit,Source.Extrude,Source.MeshType,Source.Border);
            sprite.name = Texture.name+" ("+(int)sourcePosition.x+"x"+(int)sourcePosition.y+"-"+(int)sourcePosition.width+"x"+sourcePosition.height+")";
            spriteRenderer.sprite = sprite;
            var anyRenderer = GetComponent<AnySprite>();
            if (anyRenderer!=null)
            {
                anyRenderer.RefreshClipOnView();
                anyRenderer.ReloadRenderers();
            }
            return true;
        }

        public bool FlushTexture()
        {
            if (Texture==null)
            {
                return true;
            }
            if (!Source.IsDefined)
            {
                return false;
            }
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer!=null)
            {
                spriteRenderer.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0,0,1,1), new Vector2(0.5f,0.5f));
            }
            return Manager.FlushTextureFromSprite(this);
        }

        void FlushTextureOnDestroying()
        {
            if (Texture==null)
            {
                return;
            }
            if (!Source.IsDefined)
            {
                return;
            }
            AlphaJPGManager alphaJPGManager = AlphaJPGManager.SeekManager();
            if (alphaJPGManager==null)
            {
                return;
            }
            alphaJPGManager.FlushTextureFromSprite(this);
        }

        public void FlushTextureAndDeleteSource()
        {
            FlushTexture();
            Source.IsDefined=false;
        }

        public virtual void OnManagedTextureIsLoaded(Texture2D texture, int loadedWidth, int loadedHeight)
        {
            Texture    = texture;
            LoadedWidth= loadedWidth;
            LoadedHeight=loadedHeight;
        }

        public virtual void OnManagedTextureIsFlushed(Texture2D texture)
        {
            if (Texture!= texture)
            {
                return;
            }
            Texture      = null;
            LoadedWidth  = -1;
            LoadedHeight = -1;
        }

        public bool RestoreTexture()
        {
            return false;
        }

        public bool RefreshIt(bool isLoadingTexture=false, bool isDefiningSprite=false,bool isCreatingAssets=false, bool isExitedWithLog=true)
        {
            if ( isLoadingTexture && !CreateTexture(true   ) )
            {
                return false;
            }
            return true;
        }

        public bool ErrorOnReloadSprite(bool isExitedWithLog, string message)
        {
            if (isExitedWithLog)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = "Error happened!";
                }
                Debug.Log("ALPHA JPG:"+message);
            }
            return false;
        }

        void Start()
        {
            if (IsTextureAtStart)
            {
                LoadTexture(false,false);
            }
        }

        protected void OnDestroy()
        {
            FlushTextureOnDestroying();
        }
        static Color32 emptyColor = new Color32(0,0,0,0);
    }


    [Serializable]
    public class AlphaJPGSpriteSource
    {
        public bool    IsDefined         = false;
        public string  TexturePath       = null;
        public int     TextureWidth      = 0;
        public int     TextureHeight     = 0;
        public bool    IsLinearColorSpace=false;
        public int     SpriteIDInTexture = -1;
        public Rect    TextureRect       = new Rect(0,0,1,1);
        public Vector2 Pivot             = new Vector2(0.5f,0.5f);
        public bool    IsMipMap          = true;
        public Rect    SpriteRect        = new Rect(0,0,100,100);
        public float   PixelsPerUnit     = 100.0f;
        public uint    Extrude           = 1;
        public SpriteMeshType MeshType   = SpriteMeshType.Tight;
        public Vector4 Border            = Vector4.zero;
    }
}
