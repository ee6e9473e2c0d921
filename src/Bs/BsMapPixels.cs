/*
 * Holds a map image as a texture, a pixel array, or both, and builds whichever is missing when it
 * is asked for. Constructors accept nothing, a texture, an already loaded sprite, or a raw Color32
 * array. The sprite path reads pixels into a TextureX power-of-two container when
 * BsMap.IsPOTPixels is set, or into a flat array otherwise. It can then rebuild a texture and put
 * it into the sprite. CopyPixels resamples by nearest neighbour, and Flush drops all data, hands
 * owned textures to BsMap.AddTextureToGC and resets the size to zero.
 */
using UnityEngine;

using Union.Common;
using Union.Visuals;

namespace Bs
{
	public class BsMapPixels
	{
		/// <summary>
		/// Values are tested with bitwise AND, so they can be combined; Default asks for no copy
		/// and does update the sprite.
		/// </summary>
		public enum Settings
		{
			Default = 0,
			MakeACopyForNormalSprite = 1,
			DontUpdateForSprite = 2,
		}

		BsMap map;
		string mTextureName;
		Texture2D mTexture;
		Color32[] mPixels;
		/// <summary>
		/// mTextureIsManaged marks a texture this class owns; only an owned texture is passed to
		/// BsMap.AddTextureToGC on Flush.
		/// </summary>
		bool mTextureHasAlpha, mTextureIsManaged;

		/// <summary>
		/// When present, this container takes precedence over mPixels in SourcePixels and
		/// GetTexture.
		/// </summary>
		TextureXPOTPixelsContainer mPOTPixels;

		Rect mTextureRect = new Rect ();

		public BsMapPixels (BsMap map)
		{
			this.map = map;
			mPixels = null;
			mTexture = null;
			mTextureName = string.Empty;
			mTextureRect = new Rect ();
			mTextureIsManaged = false;
			mTextureHasAlpha = false;
			Width = Height = 0;
		}

		/// <summary>
		/// The pixels are not read here; SourcePixels reads them from the texture on first access.
		/// </summary>
		public BsMapPixels (BsMap map, Texture2D texture, bool isTextureManaged = false)
		{
			this.map = map;
			mPixels = null;
			mTexture = texture;
			if (mTexture == null) {
				mTextureName = string.Empty;
				mTextureRect = new Rect ();
				Width = Height = 0;
				mTextureHasAlpha = false;
			} else {
				mTextureName = mTexture.name;
				Width = mTexture.width;
				Height = mTexture.height;
				mTextureRect = new Rect (0, 0, mTexture.width, mTexture.height);
				mTextureHasAlpha = false;
			}
			mTextureIsManaged = isTextureManaged;
		}

		// The sprite must be already loaded
		public BsMapPixels (BsMap map, AnySprite sprite, BsMapPixels.Settings settings = Settings.Default) : this (map)
		{
			// A null sprite leaves the empty instance, whose zero size makes IsValid false.
			if (sprite == null) {
				return;
			}

			Texture2D textureCopy = null;

			// A plain sprite reuses its own texture, while an AlphaJPG sprite loads its texture
			// and keeps the original size.
			AlphaJPGSprite alphaJpgSprite = sprite.GetComponent<AlphaJPGSprite> ();
			if (alphaJpgSprite == null) {
				mTexture = sprite.SpriteTexture;
				mTextureIsManaged = false;
				if (mTexture == null) {
					return;
				}
				Width = mTexture.width;
				Height = mTexture.height;
				mTextureName = mTexture.name;
				mTextureRect = new Rect (0, 0, mTexture.width, mTexture.height);
				mTextureHasAlpha = false;

				// Without MakeACopyForNormalSprite, the sprite's texture is used as is, unowned,
				// and the sprite is never updated.
				if ((settings & Settings.MakeACopyForNormalSprite) == 0) {
					return;
				}

				// Clearing mTexture makes GetTexture build a new owned texture from the copied
				// pixels instead of reusing the sprite's.
				textureCopy = mTexture;
				mTexture = null;
				if (BsMap.IsPOTPixels) {
					mPOTPixels = TextureX.NewPixels (textureCopy, Width, Height);
				} else {
					mPixels = textureCopy.GetPixels32 ();
				}
			} else {
				if (!alphaJpgSprite.LoadTexture (false, true)) {
					return;
				}
				textureCopy = alphaJpgSprite.Texture;
				if (textureCopy == null) {
					return;
				}
				int ww = textureCopy.width, hh = textureCopy.height;
				Width = alphaJpgSprite.TextureOriginalWidth;
				Height = alphaJpgSprite.TextureOriginalHeight;
				mTextureHasAlpha = (alphaJpgSprite.TextureAlphaAsset != null);

				if (BsMap.IsPOTPixels) {
					mPOTPixels = TextureX.NewPixels (textureCopy, Width, Height);
				} else {
					mPixels = textureCopy.GetPixels32 ();
					// Nearest-neighbour rescale to the original size, e.g. ww 512 and Width 1000
					// gives x 999 maps to 999*512/1000 = 511; the clamps keep the indices in
					// range.
					if (Width != ww || Height != hh) {
						Color32[] wwhh = mPixels;
						mPixels = new Color32[Width * Height];
						for (int y = 0; y < Height; y++) {
							int hy = y * hh / Height;
							if (hy >= hh) {
								hy = hh - 1;
							}
							for (int x = 0; x < Width; x++) {
								int wx = x * ww / Width;
								if (wx >= ww) {
									wx = ww - 1;
								}
								mPixels [x + y * Width] = wwhh [wx + hy * ww];
							}
						}
					}
				}
			}

			// Unless DontUpdateForSprite is set, a texture is built from the pixels and the
			// AlphaJPG component is flushed and removed before the sprite is replaced.
			if ((settings & Settings.DontUpdateForSprite) == 0) {
				GetTexture ();
				if (alphaJpgSprite != null) {
					// We destroy the alpha sprite, that's important
					alphaJpgSprite.FlushTextureAndDeleteSource ();
					Toolkit.DestroyComponent (alphaJpgSprite);
					alphaJpgSprite = null;
				}
				// Vector2.one / 2 puts the pivot at the sprite's centre.
				sprite.Sprite = Sprite.Create (mTexture, mTextureRect, Vector2.one / 2);
				sprite.Sprite.name = mTexture.name; // important in order to flush sprite once used by the pixels map
			}
		}
		public BsMapPixels (BsMap map, Color32[] pixels, int width, int height)
		{
			this.map = map;
			mPixels = pixels;
			mTexture = null;
			mTextureRect = new Rect ();
			mTextureIsManaged = false;
			Width = width;
			Height = height;
		}

		#region Accessor

		public Color32[] SourcePixels {
			get {
				if (mPOTPixels != null) {
					return mPOTPixels.Pixels;
				} else if (mPixels != null) {
					return mPixels;
				} else {
					// The array read from the texture is cached, so later calls return the same
					// array.
					mPixels = (mTexture != null) ? mTexture.GetPixels32 () : null;
					return mPixels;
				}
			}
		}

		public int SourcePixelsWidth {
			get {
				// The container's width can differ from Width, and CopyPixels uses it as the row
				// stride.
				if (mPOTPixels != null) {
					return mPOTPixels.Width;
				} else if (SourcePixels == null) {
					return 0;
				} else {
					return Width;
				}
			}
		}

		public int SourcePixelsHeight {
			get {
				if (mPOTPixels != null) {
					return mPOTPixels.Height;
				} else if (SourcePixels == null) {
					return 0;
				} else {
					return Height;
				}
			}
		}

		public bool IsValid {
			get { return Width > 0 && Height > 0; }
		}

		public Vector2 Size {
			get { return new Vector2 (Width, Height); }
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public Texture2D Texture {
			get { return GetTexture (); }
		}

		public Texture2D GetTexture ()
		{
			if (mTexture == null) {
				if (BsMap.IsPOTPixels && mPOTPixels != null) {
					// The texture takes the container's size, while the rect below still uses
					// Width and Height.
					mTexture = TextureX.CreateTexture2D (mPOTPixels.Width, mPOTPixels.Height, mTextureHasAlpha, true, false);
					mTexture.name = mTextureName + "-map-pot";
					mTexture.SetPixels32 (mPOTPixels.Pixels);
				} else {
					mTexture = TextureX.CreateTexture2D (Width, Height, mTextureHasAlpha, true, false);
					mTexture.name = mTextureName + "-map";
					mTexture.SetPixels32 (mPixels);
				}
				mTexture.Apply ();
				mTextureRect = new Rect (0, 0, Width, Height);
				// A texture built here is owned, so Flush hands it to the GC list.
				mTextureIsManaged = true;
			}
			return mTexture;
		}

		/// <summary>
		/// A negative size falls back to Width or Height, and a buffer of the wrong length is
		/// replaced, so callers must use the returned array. For example, Width 4 copied at width 2
		/// gives x 1 maps to 1*4/2 = 2, which takes every second pixel.
		/// </summary>
		public Color32[] CopyPixels (Color32[] copyPixels = null, int copyWidth = -1, int copyHeight = -1)
		{
			Color32[] pixels = SourcePixels;
			int pixelsWidth = SourcePixelsWidth;
			int pixelsHeight = SourcePixelsHeight;
			if (copyWidth < 0) {
				copyWidth = Width;
			}
			if (copyHeight < 0) {
				copyHeight = Height;
			}
			if (copyPixels == null) {
				copyPixels = new Color32[copyWidth * copyHeight];
			} else if (copyPixels.Length != copyWidth * copyHeight) {
				copyPixels = new Color32[copyWidth * copyHeight];
			}
			for (int y = 0; y < copyHeight; y++) {
				int hy = y * Height / copyHeight;
				if (hy >= Height) {
					hy = Height - 1;
				}
				for (int x = 0; x < copyWidth; x++) {
					int wx = x * Width / copyWidth;
					if (wx >= Width) {
						wx = Width - 1;
					}

					// Coordinates scale from Width and Height, but each row is indexed with the
					// source's own width.
					copyPixels [x + y * copyWidth] = pixels [wx + hy * pixelsWidth];
				}
			}

			return copyPixels;
		}

		#endregion

		public void Flush (bool isKeepingTexture = false)
		{
			if (mPOTPixels != null) {
				TextureX.DeletePixels (mPOTPixels);
				mPOTPixels = null;
			}
			mPixels = null;
			// With isKeepingTexture set, the texture is not queued for release, but this object
			// still drops its reference to it.
			if (mTexture != null && mTextureIsManaged && !isKeepingTexture) {
				BsMap.AddTextureToGC (mTexture);
			}
			mTexture = null;
			mTextureRect = new Rect ();
			mTextureIsManaged = false;
			Width = Height = 0;
		}


	}
}
