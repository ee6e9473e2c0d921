// Stand-in for the Unity engine (UnityEngine): textures. Texture2D keeps its pixels in memory (rows from the bottom,
// index y*width+x); ImageConversion decodes PNG/JPG through StbImageSharp and encodes through StbImageWriteSharp;
// RenderTexture only carries its size (nothing is rendered).
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;
		internal int mMipmapCount = 1;

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
		public TextureWrapMode wrapMode { get; set; }
		public int mipmapCount { get { return mMipmapCount; } }
	}

	public sealed class Texture2D : Texture
	{
		private static Texture2D sWhiteTexture;

		private TextureFormat mFormat;
		private bool mMipChain;
		internal Color32[] mPixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			mMipChain = mipChain;
			Reinitialize(width, height, textureFormat, new Color32[width * height]);
		}

		/// <summary>
		/// The linear flag is dropped; in Unity it marks the texture as holding linear rather than
		/// sRGB colour data, which only matters when drawing, and nothing is drawn here.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
			: this(width, height, textureFormat, mipChain)
		{
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (sWhiteTexture == null)
				{
					sWhiteTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
					sWhiteTexture.SetPixels32(Fill(16, new Color32(255, 255, 255, 255)));
				}
				return sWhiteTexture;
			}
		}

		public TextureFormat format { get { return mFormat; } }

		////-- size, format and pixels together (ctor, Resize, LoadImage)
		internal void Reinitialize(int width, int height, TextureFormat textureFormat, Color32[] pixels)
		{
			mWidth = width;
			mHeight = height;
			mFormat = textureFormat;
			mMipmapCount = 1;
			if (mMipChain)
			{
				for (int size = Math.Max(width, height); size > 1; size >>= 1) { mMipmapCount++; }
			}
			mPixels = pixels;
			DropAlpha(0, mPixels.Length);
		}

		private void DropAlpha(int start, int count)
		{
			if (mFormat != TextureFormat.RGB24) { return; }
			for (int i = start; i < start + count; i++) { mPixels[i].a = 255; }
		}

		private static Color32[] Fill(int count, Color32 color)
		{
			Color32[] pixels = new Color32[count];
			for (int i = 0; i < count; i++) { pixels[i] = color; }
			return pixels;
		}

		public bool Resize(int width, int height)
		{
			Reinitialize(width, height, mFormat, new Color32[width * height]);
			return true;
		}

		#region Pixels
		public Color32[] GetPixels32()
		{
			return (Color32[])mPixels.Clone();
		}

		public Color32[] GetPixels32(int miplevel)
		{
			return MipPixels(miplevel);
		}

		public Color[] GetPixels()
		{
			return ToColors(mPixels);
		}

		public Color[] GetPixels(int miplevel)
		{
			return ToColors(MipPixels(miplevel));
		}

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, mPixels, mPixels.Length);
			DropAlpha(0, mPixels.Length);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, mPixels, (y + j) * mWidth + x, blockWidth);
				DropAlpha((y + j) * mWidth + x, blockWidth);
			}
		}

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < mPixels.Length; i++) { mPixels[i] = colors[i]; }
			DropAlpha(0, mPixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++) { mPixels[(y + j) * mWidth + x + i] = colors[j * blockWidth + i]; }
				DropAlpha((y + j) * mWidth + x, blockWidth);
			}
		}

		private static Color[] ToColors(Color32[] pixels)
		{
			if (pixels == null) { return null; }
			Color[] colors = new Color[pixels.Length];
			for (int i = 0; i < pixels.Length; i++) { colors[i] = pixels[i]; }
			return colors;
		}

		////-- a mip level: the base halved (2x2 box average) level times, made on request whether or not the texture
		////-- keeps a mip chain (the callers read levels of pictures loaded without one); null past the 1x1 level
		private Color32[] MipPixels(int miplevel)
		{
			if (miplevel < 0 || (Math.Max(mWidth, mHeight) >> miplevel) == 0) { return null; }
			Color32[] source = (Color32[])mPixels.Clone();
			int w = mWidth, h = mHeight;
			for (int level = 0; level < miplevel; level++)
			{
				int w2 = Math.Max(1, w >> 1), h2 = Math.Max(1, h >> 1);
				Color32[] target = new Color32[w2 * h2];
				for (int y = 0; y < h2; y++)
				{
					int y0 = Math.Min(y * 2, h - 1), y1 = Math.Min(y * 2 + 1, h - 1);
					for (int x = 0; x < w2; x++)
					{
						int x0 = Math.Min(x * 2, w - 1), x1 = Math.Min(x * 2 + 1, w - 1);
						Color32 a = source[y0 * w + x0], b = source[y0 * w + x1], c = source[y1 * w + x0], d = source[y1 * w + x1];
						target[y * w2 + x] = new Color32((byte)((a.r + b.r + c.r + d.r + 2) / 4), (byte)((a.g + b.g + c.g + d.g + 2) / 4),
							(byte)((a.b + b.b + c.b + d.b + 2) / 4), (byte)((a.a + b.a + c.a + d.a + 2) / 4));
					}
				}
				source = target; w = w2; h = h2;
			}
			return source;
		}
		#endregion

		/// <summary>
		/// Both Apply overloads do nothing. Unity uploads the pixels to the GPU and, when asked,
		/// rebuilds mips or frees the CPU copy so that later reads throw. Here mPixels stays the
		/// only copy and stays readable, and mip levels are built from it on each read.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		/// <summary>
		/// Leaves the pixels unchanged; Unity copies a rectangle of the active render target into
		/// the texture at destX, destY, and RenderTexture here holds no image to copy.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			mWidth = width;
			mHeight = height;
		}

		public static RenderTexture active { get; set; }
	}

	////-- PNG/JPG codecs; stb stores rows from the top, Unity from the bottom
	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			return LoadImage(tex, data, false);
		}

		/// <summary>
		/// markNonReadable is ignored, so the pixels stay readable afterwards; in Unity they would
		/// then live only on the GPU.
		/// </summary>
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 4) { return false; }
			bool isPng = data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
			bool isJpg = data[0] == 0xFF && data[1] == 0xD8;
			if (!isPng && !isJpg) { return false; }
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, isPng ? StbImageSharp.ColorComponents.RedGreenBlueAlpha : StbImageSharp.ColorComponents.RedGreenBlue);
			}
			catch (Exception)
			{
				return false;
			}
			if (image == null || image.Data == null) { return false; }
			int components = isPng ? 4 : 3;
			Color32[] pixels = new Color32[image.Width * image.Height];
			for (int y = 0; y < image.Height; y++)
			{
				int row = (image.Height - 1 - y) * image.Width * components;
				for (int x = 0; x < image.Width; x++)
				{
					int i = row + x * components;
					pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], isPng ? image.Data[i + 3] : (byte)255);
				}
			}
			tex.Reinitialize(image.Width, image.Height, isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24, pixels);
			return true;
		}

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			bool hasAlpha = tex.format != TextureFormat.RGB24;
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopRowFirst(tex, hasAlpha), tex.width, tex.height,
					hasAlpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
				return stream.ToArray();
			}
		}

		public static byte[] EncodeToJPG(this Texture2D tex, int quality)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(TopRowFirst(tex, false), tex.width, tex.height,
					StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
				return stream.ToArray();
			}
		}

		private static byte[] TopRowFirst(Texture2D tex, bool hasAlpha)
		{
			int components = hasAlpha ? 4 : 3;
			int width = tex.width, height = tex.height;
			byte[] data = new byte[width * height * components];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 color = tex.mPixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * components;
					data[i] = color.r; data[i + 1] = color.g; data[i + 2] = color.b;
					if (hasAlpha) { data[i + 3] = color.a; }
				}
			}
			return data;
		}
	}
}
