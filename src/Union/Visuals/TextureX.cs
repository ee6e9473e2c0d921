/*
 * Static helpers over Unity Texture2D objects and TextureXBitmap pixel buffers: texture creation,
 * analysis of a rectangle of a texture (packed alpha-coverage bits, hue histogram and dominant hue
 * range, bounding box of visible pixels), JPEG decoding, block-average downscaling, table-driven
 * resampling, power-of-two padding, and drawing of antialiased lines and radial arc patterns. The
 * analysis methods read the whole texture with GetPixels and index rows as ty*texture.width
 * without clamping, so the rect must lie inside the texture. Resampling shares one static table of
 * four-corner weights, built on first use. ScaleDownToPOT chains GetSizeOfScaleDownToPOT,
 * ScalePixels and EnlargeToPOT.
 */
using UnityEngine;
using System;
using Union.Common;

namespace Union.Visuals {

#region Texture class extension in Unity
public static class TextureX {

	#region Create New Texture
	/////////////////////////////////////////////////////////////////////////////
	// Functions for Unity's Texture
	//

	public static Texture2D CreateWorkTexture2D(int width, int height, bool hasAlpha) {
		// ARGB32 when alpha is wanted, RGB24 otherwise, and never mipmapped; DecodeJPG's fallback
		// uses one of these as a throwaway 2x2 texture and destroys it after reading its pixels.
		if (hasAlpha) {
			return new Texture2D(width, height, TextureFormat.ARGB32, false);
		} else {
			return new Texture2D(width, height, TextureFormat.RGB24, false);
		}
	}

	/// <summary>
	/// Same format rule as CreateWorkTexture2D, but the mipmap and linear-colour-space flags are
	/// passed to the Texture2D constructor; DecodeJPG, DividePixels and ScalePixels build their
	/// result textures here.
	/// </summary>
	public static Texture2D CreateTexture2D(int width, int height, bool hasAlpha, bool isMipMap, bool IsLinearColorSpace = false) {
		if (hasAlpha) {
			return new Texture2D(width, height, TextureFormat.ARGB32, isMipMap, IsLinearColorSpace);
		} else {
			return new Texture2D(width, height, TextureFormat.RGB24, isMipMap, IsLinearColorSpace);
		}
	}

	#endregion
	#region Image recognition: Alpha Map
	// Alpha Map is 1-bit depth data that is made for recognizing any alpha >= alphaLimit on 1/alphaMapDivider regions of Unity's Texture.
	// Coordinating:
	//    ex. 
	//    For image data that the size is 24x24 and divider value is 6:
	//    image 0,0~5,5 --> alpha map 0,0

	public static void CreateAlphaMapOnTexture(Texture2D texture, Rect textureRect, float alphaLimit, int alphaMapDivider, out int[] alphaMap, out int alphaMapWidth, out int alphaMapHeight) {
		// Outputs are reset first, so the early return on a null texture leaves a null map and
		// zero sizes. The map packs one bit per divider x divider cell, 32 cells per int with the
		// lowest bit first, in rows of alphaMapWidthIntUnit ints. The divider must be at least 1.
		alphaMap = null;
		alphaMapWidth = 0;
		alphaMapHeight = 0;

		if (texture == null) {
			return;
		}

		Color[] pixels = texture.GetPixels();

		int tx0 = Mathf.FloorToInt(textureRect.x);
		int ty0 = Mathf.FloorToInt(textureRect.y);
		int tx1 = Mathf.FloorToInt(textureRect.x + textureRect.width);
		int ty1 = Mathf.FloorToInt(textureRect.y + textureRect.height);

		int textureRectWidth = tx1 - tx0;
		int textureRectHeight = ty1 - ty0;

		// Sizes round up so a partial block at the right or top edge still gets a cell. Example: a
		// 26-pixel-wide rect with divider 6 gives (26+5)/6 = 5 cells, and (5+31)/32 = 1 int per
		// row.
		alphaMapWidth = (textureRectWidth + (alphaMapDivider-1))/alphaMapDivider;
		int alphaMapWidthIntUnit = (alphaMapWidth + 31)/32;
		alphaMapHeight = (textureRectHeight + (alphaMapDivider-1))/alphaMapDivider;
		alphaMap = new int[alphaMapWidthIntUnit*alphaMapHeight];
		for(int i = 0; i < alphaMap.Length; i++) {
			alphaMap[i] = 0;
		}

		for(int ty = ty0; ty < ty1; ty++) {
			// GetPixels lays pixels out left to right, bottom to top with stride texture.width, so
			// ty counts up from the texture's bottom row.
			int tCol = ty * texture.width;

			for(int tx = tx0; tx < tx1; tx++) {
				int p = tx + tCol;
				Color c = pixels[p];
				// A single pixel at or above alphaLimit anywhere in a block is enough to set that
				// block's bit.
				if (c.a < alphaLimit) {
					continue;
				}

				int amx = (tx - tx0)/alphaMapDivider;
				int amy = (ty - ty0)/alphaMapDivider;

				// Example with divider 6 and rect origin 0,0: pixel (13, 7) falls in cell (2, 1),
				// so with one int per row it sets bit 2 of alphaMap[1].
				alphaMap[amx/32 + amy*alphaMapWidthIntUnit] |= 1<<(amx&31);
			}
		}

		return;
	}
	#endregion

	#region New Pixels: pooled allocated buffer / NewPixels from Texture2D / NewPixels with scaling

	public static TextureXPOTPixelsContainer NewPixels(Texture2D texture, int width = -1, int height = -1) {
		// Forwards to the shared TextureXPOTPixels.Current instance; a width or height of -1 is
		// passed through to it as given.
		return TextureXPOTPixels.Current.NewPixels(texture, width, height);
	}

	public static TextureXPOTPixelsContainer NewPixels(Color32[] sourcePixels, int width, int height, int sourceWidth = -1, int sourceHeight = -1) {
		return TextureXPOTPixels.Current.NewPixels(sourcePixels, width, height, sourceWidth, sourceHeight);
	}
	
	public static TextureXPOTPixelsContainer NewPixels(int width, int height) {
		return TextureXPOTPixels.Current.NewPixels(width, height);
	}

	public static void DeletePixels(TextureXPOTPixelsContainer pixels) {
		// Hands a container obtained from NewPixels back to the same shared instance.
		TextureXPOTPixels.Current.DeletePixels(pixels);
	}
	#endregion

	#region Recognition: Color hue & Top range of Hue

	public static void CountColorsOnTexture(int[] countersByHue, out float saturationAvg, Texture2D texture, Rect textureRect, float minSaturationPercent) {
		// The counters are cleared before the texture check, so a null texture still leaves an
		// all-zero histogram and saturationAvg 0. A null or empty counter array returns without
		// touching anything.
		saturationAvg = 0.0f;

		if (countersByHue == null) {
			return;
		}
		if (countersByHue.Length <= 0) {
			return;
		}
		for(int i = 0; i < countersByHue.Length; i++) {
			countersByHue[i] = 0;
		}

		if (texture == null) {
			return;
		}

		Color[] pixels = texture.GetPixels();

		int tx0 = Mathf.FloorToInt(textureRect.x);
		int ty0 = Mathf.FloorToInt(textureRect.y);
		int tx1 = Mathf.FloorToInt(textureRect.x + textureRect.width);
		int ty1 = Mathf.FloorToInt(textureRect.y + textureRect.height);

		float minSaturation;
		// The threshold is given in percent: 20 becomes 0.2. Zero or a negative value turns the
		// saturation filter off.
		if (minSaturationPercent > 0.0f) {
			minSaturation = minSaturationPercent/100;
		} else {
			minSaturation = 0.0f;
		}

		float alphaSum = 0.0f;

		for(int ty = ty0; ty < ty1; ty++) {
			int tCol = ty * texture.width;

			for(int tx = tx0; tx < tx1; tx++) {
				int p = tx + tCol;
				Color c = pixels[p];
				// Fully transparent pixels contribute nothing; a partly transparent pixel counts
				// once in the histogram but is weighted by its alpha in the saturation average.
				if (c.a == 0.0f) {
					continue;
				}

				var hsb = HSBColor.FromColor(c);

				// Ignore under the minimum saturation
				if (minSaturation > 0.0f && hsb.s < minSaturation) {
					continue;
				}

				// A hue in 0..1 picks one of countersByHue.Length equal buckets. With 12 buckets a
				// hue of 0.99 lands in bucket 11, and a hue of exactly 1.0 gives 12 and is clamped
				// back to 11.
				int h = Mathf.FloorToInt(hsb.h*countersByHue.Length);
				if (h < 0) {
					h = 0;
				} else if (h > countersByHue.Length-1) {
					h = countersByHue.Length-1;
				}

				saturationAvg += hsb.s*c.a;
				alphaSum += c.a;
				countersByHue[h]++;
			}
		}

		// Alpha-weighted mean saturation of the counted pixels: saturation 0.8 at alpha 1 and 0.2
		// at alpha 0.5 average (0.8+0.1)/1.5 = 0.6. With no counted pixels the result stays 0.
		if (alphaSum > 0.0f) {
			saturationAvg = saturationAvg/alphaSum;
		} else {
			saturationAvg = 0.0f;
		}

		return;
	}

	public static void CalculateTopRangeOfHueOnTexture(out float hueMin, out float hueMax, out float saturationAvg,
		Texture2D texture, Rect textureRect, int hueResolution, float topRangePercent, float minSaturationPercent) {
		// These defaults cover the full hue circle and are returned as-is when hueResolution is
		// not positive.
		hueMin = 0.0f;
		hueMax = 1.0f;
		saturationAvg = 0.0f;

		if (hueResolution <= 0) {
			return;
		}

		var hueCounts = new int[hueResolution];
		CountColorsOnTexture(hueCounts, out saturationAvg,
			texture, textureRect,
			minSaturationPercent);

		// One pass finds the smallest bucket, the largest bucket and the index of the first
		// largest bucket (the peak hue); later buckets with an equal count don't move the peak.
		int hueTotalMin = hueCounts[0];
		int hueTotalMax = hueTotalMin;
		int hueTotalMaxIndex = 0;
		for(int i = 1; i < hueCounts.Length; i++) {
			int c = hueCounts[i];
			if (c < hueTotalMin) {
				hueTotalMin = c;
			} else if (c > hueTotalMax) {
				hueTotalMax = c;
				hueTotalMaxIndex = i;
			}
		}

		// A bucket qualifies when its count reaches the point topRangePercent of the way from the
		// smallest count to the largest. Example: min 2, max 102 and 30 percent give
		// floor(100*30/100)+2 = 32.
		var hueTotalLimit = Mathf.FloorToInt((hueTotalMax - hueTotalMin) * topRangePercent / 100.0f) + hueTotalMin;

		float hmin = -1.0f;
		float hmax = -1.0f;
		float hminOpposite = -1.0f;
		float hmaxOpposite = -1.0f;
		// The qualifying hues are spanned twice, once directly and once rotated half a turn
		// (hue+0.5 wrapped into 0..1). A cluster crossing the 0/1 seam, such as buckets at 0.95
		// and 0.05, spans 0.9 directly but only 0.1 when rotated (0.45..0.55).
		for(int h = 0; h < hueCounts.Length; h++) {
			int c = hueCounts[h];
			if (c < hueTotalLimit) {
				continue;
			}

			float hv = (float)h/(float)hueResolution;

			// Get opposite hue value: azimuth clockwise 0 degree is hue 0.0
			float hvOpposite = (hv<0.5f) ? hv+0.5f : hv-0.5f;

			// The first qualifying bucket seeds all four bounds; after that each bucket can only
			// widen them.
			if (hmin < 0.0f) {
				hmax = hmin = hv;
				hmaxOpposite = hminOpposite = hvOpposite;
			} else {
				if (hv < hmin) {
					hmin = hv;
				}
				if (hv > hmax) {
					hmax = hv;
				}
				if (hvOpposite < hminOpposite) {
					hminOpposite = hvOpposite;
				}
				if (hvOpposite > hmaxOpposite) {
					hmaxOpposite = hvOpposite;
				}
			}
		}

		float hdiff = hmax-hmin;
		float hdiffOpposite = hmaxOpposite-hminOpposite;

		float hvTotalMax = (float)hueTotalMaxIndex / (float)hueResolution;

		// Get opposite hue value: azimuth clockwise 0 degree is hue 0.0
		float hvTotalMaxOpposite = (hvTotalMax<0.5f) ? hvTotalMax+0.5f : hvTotalMax-0.5f;

		// The direct span is chosen only when it is strictly narrower than the rotated one and
		// contains the peak hue. Otherwise the rotated span is used if it holds the rotated peak,
		// so a tie goes to the rotated form.
		if (hdiff < hdiffOpposite && hvTotalMax >= hmin && hvTotalMax <= hmax) {
			hueMin = hmin;
			hueMax = hmax;
		} else if (hvTotalMaxOpposite >= hminOpposite && hvTotalMaxOpposite <= hmaxOpposite) {
			// Rotating the bounds back undoes the half turn. In the seam example hueMin becomes
			// 0.95 and hueMax 0.05, so hueMin greater than hueMax means the range wraps through
			// hue 0.
			hueMin = (hminOpposite<0.5f) ? hminOpposite+0.5f : hminOpposite-0.5f;
			hueMax = (hmaxOpposite<0.5f) ? hmaxOpposite+0.5f : hmaxOpposite-0.5f;
		} else {
			// No result: default values are acceptable
		}

		return;
	}

	#endregion

	#region Recognition: Minimum texture bounds

	/// <summary>
	/// Finds the smallest rectangle that holds every pixel with non-zero alpha inside textureRect,
	/// in whole-texture pixel coordinates rather than coordinates relative to the rect, then grows
	/// it by border on each side. A null texture returns an empty Rect with no border added.
	/// </summary>
	public static Rect CalculateUsedRectOnTexture(Texture2D texture, Rect textureRect, float border) {

		if (texture == null) {
			return new Rect();
		}

		Color[] pixels = texture.GetPixels();

		int tx0 = Mathf.FloorToInt(textureRect.x);
		int ty0 = Mathf.FloorToInt(textureRect.y);
		int tx1 = Mathf.FloorToInt(textureRect.x + textureRect.width);
		int ty1 = Mathf.FloorToInt(textureRect.y + textureRect.height);

		// -1 is invalid value
		int mx0 = -1;
		int my0 = -1;
		int mx1 = -1;
		int my1 = -1;

		for(int ty = ty0; ty < ty1; ty++) {
			int tCol = ty * texture.width;

			for(int tx = tx0; tx < tx1; tx++) {
				int p = tx + tCol;
				Color c = pixels[p];
				if (c.a == 0.0f) {
					continue;
				}

				// The first visible pixel seeds both corners; after that each later pixel can only
				// push the corners outward.
				if (mx0 < 0) {
					mx1 = mx0 = tx;
					my1 = my0 = ty;
				} else {
					if (tx < mx0) {
						mx0 = tx;
					}
					if (ty < my0) {
						my0 = ty;
					}
					if (tx > mx1) {
						mx1 = tx;
					}
					if (ty > my1) {
						my1 = ty;
					}
				}
			}
		}


		Rect r;
		if (mx0 < 0) {
			r = new Rect();
		} else {
			// The corners are inclusive, hence the +1: visible pixels in columns 3..7 give x 3 and
			// width 5.
			r = new Rect(mx0, my0, mx1-mx0+1, my1-my0+1);
		}

		// The border is applied even when no pixel is visible, so an empty result with border 2
		// becomes a 4x4 rect at (-2, -2).
		if (border > 0.0f) {
			r.x -= border;
			r.y -= border;
			r.width += border*2.0f;
			r.height += border*2.0f;
		}

		return r;
	}
	#endregion

	#region Decoding images: JPG
	//  -public static Texture2D  DecodeJPG(byte[] jpgBytes, bool isMipMap, bool useDecoder = false);
	//  	: just maps to Texture2D::LoadImage
	//  -public static TextureXBitmap DecodeJPG(TextureXBitmap bitmap, byte[] jpgBytes, bool useDecoder = false);
	//  	: decode jpg using KeyJ.NanoJPEG ahead of Texture2D::LoadImage

	public static Texture2D DecodeJPG(byte[] jpgBytes, bool isMipMap, bool useDecoder = false, bool IsLinearColorSpace = false) {
		// LoadImage resizes the 2x2 placeholder to the decoded image, so its starting size doesn't
		// matter.
		Texture2D texture = CreateTexture2D(2, 2, false, isMipMap, IsLinearColorSpace);
		texture.LoadImage(jpgBytes);
		return texture;
	}

	/// <summary>
	/// Fills in and returns the same bitmap instance. With useDecoder, the bundled decoder is given
	/// bitmap.Pixels before decoding, and on NJ_OK its width, height and pixels replace the
	/// bitmap's. On any other result, or when useDecoder is false, Unity's LoadImage decodes the
	/// bytes instead.
	/// </summary>
	public static TextureXBitmap DecodeJPG(TextureXBitmap bitmap, byte[] jpgBytes, bool useDecoder = false) {

		if (useDecoder) {
			var nj = new KeyJ.NanoJPEG();
			nj.njInit();
			nj.njUseColor32Pixels(bitmap.Pixels);
			var result = nj.njDecode(jpgBytes);

			if (result == KeyJ.nj_result_t.NJ_OK) {
				bitmap.Width = nj.njGetWidth();
				bitmap.Height = nj.njGetHeight();
				bitmap.Pixels = nj.njGetColor32Pixels();
				return bitmap;
			}
		}

		// Fallback path: a temporary texture decodes the bytes, its pixels are copied out with
		// GetPixels32, and the texture is destroyed so the Unity object doesn't outlive the call.
		Texture2D texture = CreateWorkTexture2D(2, 2, false);
		texture.LoadImage(jpgBytes);
		bitmap.Width = texture.width;
		bitmap.Height = texture.height;
		bitmap.Pixels = texture.GetPixels32();
		Toolkit.DestroyObject(texture);

		return bitmap;
	}
	#endregion

	#region Dividing/Scaling texture pixels

	public static void Fill(TextureXBitmap target, Color32 color) {
		// Does nothing for a bitmap with no buffer or a non-positive size. Otherwise every element
		// of the buffer is set, including any past Width*Height.
		if (target.Pixels == null || target.Width <= 0 || target.Height <= 0) {
			return;
		}

		for(int i = 0; i < target.Pixels.Length; i++) {
			target.Pixels[i] = color;
		}
	}

	/// <summary>
	/// Texture wrapper around the bitmap overload: averages the texture's pixels in divider x
	/// divider blocks, adds a border of repeated edge blocks, and uploads the result into a new
	/// texture whose mipmap flag comes from the source's mipmapCount. Apply pushes the pixels to
	/// the GPU.
	/// </summary>
	public static Texture2D DividePixels(out Rect sourceRectOnResized, Texture2D sourceOriginalTexture, bool sourceHasAlpha, int divider, int border = 0) {

		// get source texture's pixels
		var rawColor = sourceOriginalTexture.GetPixels32();
		// wrap pixels
		var sourceResized = new TextureXBitmap(rawColor, sourceOriginalTexture.width, sourceOriginalTexture.height, sourceHasAlpha);
		// divide
		var newImage = DividePixels(out sourceRectOnResized, sourceResized, divider, border);

		// make new texture
		var newTexture = CreateTexture2D(newImage.Width, newImage.Height, newImage.HasAlpha, sourceOriginalTexture.mipmapCount>0, false);
		// set pixels to new texture and save
		newTexture.SetPixels32(newImage.Pixels);
		newTexture.Apply();

		return newTexture;
	}

	public static TextureXBitmap DividePixels(out Rect sourceRectOnResized, TextureXBitmap source, int divider, int border = 0) {
		// A divider below 1 becomes 1 (a plain copy plus border), and a negative border becomes 0.
		if (divider < 1) {
			divider = 1;
		}
		if (border < 0) {
			border = 0;
		}
		// Where the shrunk source sits inside the result: offset by border, and sized by exact
		// division so a partial last block shows as a fraction (width 10 with divider 4 gives
		// 2.5). It is set before the empty check, so it holds a value even when source is returned
		// unchanged.
		sourceRectOnResized = new Rect(border, border, (float)source.Width/divider, (float)source.Height/divider);
		if (source.Width <= 0 || source.Height <= 0 || source.Pixels == null) {
			return source;
		}

		// divided size (a partial block at the right or top still makes a pixel) and the border around it
		var dividedWidth = (source.Width + divider - 1)/divider;
		// Example: width 10 with divider 4 gives 3 columns, and the last column averages only
		// source columns 8 and 9. With border 1 the result is 5 wide.
		var dividedHeight = (source.Height + divider - 1)/divider;
		var target = new TextureXBitmap(dividedWidth + border*2, dividedHeight + border*2, source.HasAlpha);

		for (int ty = 0; ty < target.Height; ty++) {
			// the border repeats the nearest edge block
			var sy0 = Math.Min(Math.Max(ty - border, 0), dividedHeight - 1)*divider;
			// Clamping the block index makes border pixels reuse the nearest edge block: with
			// border 1, target columns 0 and 4 take blocks 0 and 2. sy1 and sx1 stop at the image
			// edge, so partial blocks average fewer pixels.
			var sy1 = Math.Min(sy0 + divider, source.Height);
			for (int tx = 0; tx < target.Width; tx++) {
				var sx0 = Math.Min(Math.Max(tx - border, 0), dividedWidth - 1)*divider;
				var sx1 = Math.Min(sx0 + divider, source.Width);

				// average of the block
				int r = 0, g = 0, b = 0, a = 0;
				for (int sy = sy0; sy < sy1; sy++) {
					for (int sx = sx0; sx < sx1; sx++) {
						var c = source.Pixels[sx + sy*source.Width];
						r += c.r;
						g += c.g;
						b += c.b;
						a += c.a;
					}
				}
				// n counts only the pixels actually summed, so partial blocks aren't darkened. n
				// is at least 1 because every block starts inside the image.
				var n = (sx1 - sx0)*(sy1 - sy0);
				target.Pixels[tx + ty*target.Width] = new Color32((byte)(r/n), (byte)(g/n), (byte)(b/n), (byte)(a/n));
			}
		}

		return target;
	}

	/// <summary>
	/// Resampling table parameters: each source pixel is split into ScaleInpixelStep x
	/// ScaleInpixelStep sub-positions, easing slots 0..3 select a curve, and weights are integers
	/// in which ScaleInpixelForRatioOne plays the part of 1.0.
	/// </summary>
	private static int ScaleInpixelStep = 10;
	private static int[] ScaleInpixelMap = null;
	/// <summary>
	/// Slot 0 relies on the default int value 0.
	/// </summary>
	private static int ScaleInpixelForExpRatio00;
	private static int ScaleInpixelForExpRatio05 = 1;
	private static int ScaleInpixelForExpRatio10 = 2;
	private static int ScaleInpixelForExpRatio15 = 3;
	private static int ScaleInpixelForExpRatioSize = 4;
	private static int ScaleInpixelForRatioOne = 1000;

	/// <summary>
	/// Builds the table once; later calls return immediately. The layout is 10 x 10 sub-positions x
	/// 4 slots x 4 corner weights = 1600 ints, addressed through GetInpixelMapOffset. The field is
	/// assigned before the loops, so the GetInpixelMapOffset calls below find it non-null and don't
	/// call back into this method.
	/// </summary>
	private static void BuildInpixelMapForScaling() {
		if (ScaleInpixelMap != null) {
			return;
		}

		ScaleInpixelMap = new int[ScaleInpixelStep * ScaleInpixelStep * ScaleInpixelForPixelSize * ScaleInpixelForExpRatioSize];

		var stepF = (float)ScaleInpixelStep;
		var oneF = (float)ScaleInpixelForRatioOne;
		var tempf = new int[ScaleInpixelForPixelSize];

		// Slot 0 is built with curve value 0.0 and slots 2 and 3 both with 1.0, so in ScalePixels
		// any expRatio from 0.75 up gets identical weights.
		for(var expOffset = 0; expOffset < ScaleInpixelForExpRatioSize; expOffset++) {
			float expRatio;
			if (expOffset == ScaleInpixelForExpRatio05) {
				expRatio = 0.5f; // hold-out scaling
			} else if (expOffset == ScaleInpixelForExpRatio10) {
				expRatio = 1.0f; // linear scaling
			} else if (expOffset == ScaleInpixelForExpRatio15) {
				expRatio = 1.0f;
			} else {
				expRatio = 0.0f;
			}

			for(var iy = 0; iy < ScaleInpixelStep; iy++) {
				for(var ix = 0; ix < ScaleInpixelStep; ix++) {

					var mapStartOffset = GetInpixelMapOffset(ix, iy, expOffset);
					var sumpf = 0;
					for(var pixelOffset = 0; pixelOffset < ScaleInpixelForPixelSize; pixelOffset++) {
						// Bit 0 of the corner index picks the left (0) or right (1) neighbour, and
						// bit 1 picks the first (0) or next (1) row. The near neighbour gets the
						// eased remaining distance, step-ix.
						var xs = ((pixelOffset&1)==0) ? ScaleInpixelStep-ix : ix;
						var ys = ((pixelOffset&2)==0) ? ScaleInpixelStep-iy : iy;

						var xrf = (float)Toolkit.ExpRatio(xs/stepF, expRatio);
						var yrf = (float)Toolkit.ExpRatio(ys/stepF, expRatio);
						var xri = Mathf.RoundToInt(xrf*oneF);
						var yri = Mathf.RoundToInt(yrf*oneF);
						// Products of the two eased factors in thousandths; integer division
						// truncates.
						var pf = xri*yri/ScaleInpixelForRatioOne;

						sumpf += pf;
						tempf[pixelOffset] = pf;
					}

					for (var pixelOffset = 0; pixelOffset < ScaleInpixelForPixelSize; pixelOffset++) {
						var pf = tempf[pixelOffset];

						// Normalises the four weights to sum to about 1000 whatever the curve: raw
						// 480, 200, 200, 80 (sum 960) become 500, 208, 208, 83. Truncation can
						// leave the total slightly under 1000.
						pf = pf * ScaleInpixelForRatioOne/sumpf;
						ScaleInpixelMap[mapStartOffset + pixelOffset] = pf;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the index of the first of four corner weights for a sub-position and slot, computed
	/// as (iX + iY*10 + slot*100)*4, and builds the table on first use. Out-of-range coordinates
	/// and slots are clamped to the table edge. Example: iX 3, iY 5, slot 2 gives (3+50+200)*4 =
	/// 1012.
	/// </summary>
	private static int GetInpixelMapOffset(int iX, int iY, int iExpRatio, int iPixel = 0) {
		if (ScaleInpixelMap == null) {
			BuildInpixelMapForScaling();
		}
		if (iX < 0) {
			iX = 0;
		} else if (iX >= ScaleInpixelStep) {
			iX = ScaleInpixelStep-1;
		}

		if (iY < 0) {
			iY = 0;
		} else if (iY >= ScaleInpixelStep) {
			iY = ScaleInpixelStep-1;
		}

		if (iPixel < 0) {
			iPixel = 0;
		} else if (iPixel >= ScaleInpixelForPixelSize) {
			iPixel = ScaleInpixelForPixelSize-1;
		}

		if (iExpRatio < 0) {
			iExpRatio = 0;
		} else if (iExpRatio >= ScaleInpixelForExpRatioSize) {
			iExpRatio = ScaleInpixelForExpRatioSize-1;
		}

		return (iX + iY * ScaleInpixelStep + iExpRatio * (ScaleInpixelStep*ScaleInpixelStep)) * ScaleInpixelForPixelSize;
	}

	/// <summary>
	/// Integer interpolation from c1 toward c2 by p12/pOne, with pOne defaulting to 1000 when not
	/// positive: red 100 to 200 at p12 250 gives 125. Each channel is clamped to 0..255, so a p12
	/// outside 0..pOne extrapolates but can't wrap a byte.
	/// </summary>
	private static Color32 ColorLerp(Color32 c1, Color32 c2, int p12, int pOne = 0) {
		if (pOne <= 0) {
			pOne = ScaleInpixelForRatioOne;
		}

		var r = c1.r + (c2.r-c1.r)*p12/pOne;
		if (r < 0) {
			r = 0;
		} else if (r > 255) {
			r = 255;
		}

		var g = c1.g + (c2.g-c1.g)*p12/pOne;
		if (g < 0) {
			g = 0;
		} else if (g > 255) {
			g = 255;
		}

		var b = c1.b + (c2.b-c1.b)*p12/pOne;
		if (b < 0) {
			b = 0;
		} else if (b > 255) {
			b = 255;
		}

		var a = c1.a + (c2.a-c1.a)*p12/pOne;
		if (a < 0) {
			a = 0;
		} else if (a > 255) {
			a = 255;
		}

		return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
	}

	/// <summary>
	/// Resamples source into the top-left scaledWidth x scaledHeight area of target, with row 0 as
	/// the buffer's first row. The rest of target is filled by repeating each row's last scaled
	/// pixel and then the last row. Invalid sizes, or a target smaller than the scaled size, return
	/// source instead of target, so callers get a different instance back on failure.
	/// </summary>
	public static TextureXBitmap ScalePixels(TextureXBitmap target, int scaledWidth, int scaledHeight, TextureXBitmap source, float expRatio = 0.0f) {

		if (target.Width < scaledWidth || target.Height < scaledHeight || scaledWidth <= 0 || scaledHeight <= 0) {
			return source;
		}
		if (source.Width <= 0 || source.Height <= 0 || source.Pixels == null) {
			return source;
		}
		if (target.Pixels == null) {
			target.Pixels = new Color32[target.Width*target.Height];
		}
		target.HasAlpha = source.HasAlpha;

		int expOffset;
		// expRatio snaps to a prebuilt slot: below 0.25 slot 0, below 0.75 slot 1, below 1.25 slot
		// 2, anything larger slot 3.
		if (expRatio < 0.25f) {
			expOffset = ScaleInpixelForExpRatio00;
		} else if (expRatio < 0.75f) {
			expOffset = ScaleInpixelForExpRatio05;
		} else if (expRatio < 1.25f) {
			expOffset = ScaleInpixelForExpRatio10;
		} else {
			expOffset = ScaleInpixelForExpRatio15;
		}

		Color32 col = new Color32();
		Color32 col0 = new Color32();
		for (int ty = 0; ty < scaledHeight; ty++) {
			if (ty > target.Height) {
				continue;
			}

			// The source row is found in tenths: source height 100 scaled to 40 at ty 13 gives
			// 13*100*10/40 = 325, which is row 32 at sub-position 5 between rows 32 and 33.
			int stepy = ty*source.Height*ScaleInpixelStep/scaledHeight;
			int sy = stepy/ScaleInpixelStep;
			stepy %= ScaleInpixelStep;

			for(int tx = 0; tx < scaledWidth; tx++) {
				if (tx > target.Width) {
					continue;
				}

				int stepx = tx*source.Width*ScaleInpixelStep/scaledWidth;
				int sx = stepx/ScaleInpixelStep;
				stepx %= ScaleInpixelStep;

				int sr = 0;
				int sg = 0;
				int sb = 0;
				int sf = 0;

				// use in-pixel table
				int mapStart = GetInpixelMapOffset(stepx, stepy, expOffset);
				// mapStart is a multiple of 4, so the low two bits of mapOffset equal the corner
				// index the weight was built for, and they pick that same neighbour here.
				int mapEnd = mapStart + ScaleInpixelForPixelSize;
				int sri;
				for (int mapOffset = mapStart; mapOffset < mapEnd; mapOffset++) {
					sri = ScaleInpixelMap[mapOffset];
					int sxi = ((mapOffset&1)==0) ? sx : sx+1;
					// Neighbours past the last column or row are clamped onto it, so the edge
					// pixel is reused rather than read out of range.
					if (sxi < 0) {
						sxi = 0;
					} else if (sxi >= source.Width) {
						sxi = source.Width-1;
					}

					int syi = ((mapOffset&2)==0) ? sy : sy+1;
					if (syi < 0) {
						syi = 0;
					} else if (syi >= source.Height) {
						syi = source.Height-1;
					}

					var c = source.Pixels[sxi+syi*source.Width];

					int ca;
					if (source.HasAlpha) {
						ca = c.a;
					} else {
						ca = 255;
					}

					// Colours are weighted by alpha times table weight and divided by the summed
					// weight below, so transparent neighbours don't pull the colour toward black.
					// The worst case, 255*255*1000 per corner and four corners, stays well inside
					// int.
					sr += c.r * ca * sri;
					sg += c.g * ca * sri;
					sb += c.b * ca * sri;
					sf += ca * sri;
				}

				// sf is zero only when every weighted neighbour is transparent or every weight is
				// zero. The pixel then keeps the previous colour's rgb with alpha 0, and target is
				// marked as having alpha.
				if (sf > 0) {
					sr /= sf;
					if (sr < 0) {
						sr = 0;
					} else if (sr > 255) {
						sr = 255;
					}

					sg /= sf;
					if (sg < 0) {
						sg = 0;
					} else if (sg > 255) {
						sg = 255;
					}

					sb /= sf;
					if (sb < 0) {
						sb = 0;
					} else if (sb > 255) {
						sb = 255;
					}

					// The summed weight, divided by the corner count and clamped to 255, becomes
					// the output alpha. For a source with alpha it is overridden to 255 below;
					// otherwise a value under 255 marks target as having alpha.
					sf /= ScaleInpixelForPixelSize;
					if (sf < 0) {
						sf = 0;
					} else if (sf > 255) {
						sf = 255;
					}

					if (source.HasAlpha) {
						// render texture's alpha as 0xff
						sf = 255;
					} else if (sf < 0xff) {
						target.HasAlpha = true;
					}

					col = new Color32((byte)sr, (byte)sg, (byte)sb, (byte)sf);
				} else {
					col.a = 0;
					target.HasAlpha = true;
				}

				target.Pixels[tx+ty*target.Width] = col;
			}

			// vertical line margin
			var col00 = (scaledWidth > 0 && scaledWidth < target.Width) ? target.Pixels[scaledWidth-1+ty*target.Width] : col0;
			// Columns right of the scaled area repeat the row's last scaled pixel, so the padding
			// continues the edge colour.
			for(int tx = scaledWidth; tx < target.Width; tx++) {
				target.Pixels[tx+ty*target.Width] = col00;
			}
		}

		// Remained margin of target texture
		for(int ty = scaledHeight; ty < target.Height; ty++) {
			// Rows below the scaled area copy the row above them, extending the bottom scaled row
			// down to the target's height.
			if(ty > 0) {
				for (int tx = 0; tx < target.Width; tx++) {
					target.Pixels[tx+ty*target.Width] = target.Pixels[tx+(ty-1)*target.Width];
				}
			} else {
				for (int tx = 0; tx < target.Width; tx++) {
					target.Pixels[tx+ty*target.Width] = col0;
				}
			}
		}

		return target;
	}

	/// <summary>
	/// Texture wrapper: wraps the source pixels, resamples them into a targetWidth x targetHeight
	/// bitmap, and uploads that bitmap into a new texture sized and alpha-flagged from it. If the
	/// bitmap overload rejects the sizes it returns the source bitmap, and the new texture then has
	/// the source's size and pixels.
	/// </summary>
	public static Texture2D ScalePixels(int targetWidth, int targetHeight, int scaledWidth, int scaledHeight,
		Texture2D sourceOriginalTexture, bool sourceHasAlpha, float expRatio = 0.0f) {
		// get source texture's pixels
		var rawColor = sourceOriginalTexture.GetPixels32();
		// wrap pixels and new image
		var sourceResized = new TextureXBitmap(rawColor, sourceOriginalTexture.width, sourceOriginalTexture.height, sourceHasAlpha);

		var resizedTexture = new TextureXBitmap(targetWidth, targetHeight);
		resizedTexture = ScalePixels(resizedTexture, scaledWidth, scaledHeight, sourceResized, expRatio);

		// make new texture
		var newTexture = CreateTexture2D(resizedTexture.Width, resizedTexture.Height, resizedTexture.HasAlpha, sourceOriginalTexture.mipmapCount>0, false);
		// set pixels to new texture and save
		newTexture.SetPixels32(resizedTexture.Pixels);
		newTexture.Apply();

		return newTexture;
	}

	#region Scaling texture to POT-size pixels
	/// <summary>
	/// Shrinks source to fit under half of its next power-of-two size, then pads the result to a
	/// power-of-two bitmap. The out sizes give the content area inside the padding: the source size
	/// when nothing is done, otherwise the scaled size. Source comes back unchanged when it is
	/// empty or already a power of two in both dimensions.
	/// </summary>
	public static TextureXBitmap ScaleDownToPOT(TextureXBitmap target, out int textureOriginalWidth, out int textureOriginalHeight, TextureXBitmap source) {
		textureOriginalWidth = source.Width;
		textureOriginalHeight = source.Height;
		if (source.Width <= 0 || source.Height <= 0 || source.Pixels == null) {
			return source;
		}

		int potScaledWidth;
		int potScaledHeight;
		if (!GetSizeOfScaleDownToPOT(out potScaledWidth, out potScaledHeight,
			source.Width, source.Height)) {
			return source;
		}


		int potAlignedWidth;
		int potAlignedHeight;
		// Example: 300x200 scales to 192x128, and this pads it to 256x128. If the work bitmap is
		// already power-of-two sized, EnlargeToPOT returns it unchanged rather than filling
		// target.
		GetSizeOfEnlargedToPOT(out potAlignedWidth, out potAlignedHeight,
			potScaledWidth, potScaledHeight);
		var workPixels = new TextureXBitmap(potAlignedWidth, potAlignedHeight, source.HasAlpha);

		workPixels = ScalePixels(workPixels, potScaledWidth, potScaledHeight, source);

		textureOriginalWidth = potScaledWidth;
		textureOriginalHeight = potScaledHeight;

		return EnlargeToPOT(target, workPixels);
	}

	/// <summary>
	/// Computes a down-scaled size that keeps the aspect ratio and fits within half the next power
	/// of two of each side. Returns false and leaves the input size when a side is not positive or
	/// both sides are already powers of two.
	/// </summary>
	public static bool GetSizeOfScaleDownToPOT(out int scaledWidth, out int scaledHeight, int textureWidth, int textureHeight) {

		scaledWidth = textureWidth;
		scaledHeight = textureHeight;
		if (textureWidth <= 0 || textureHeight <= 0) {
			return false;
		}

		int potWidth;
		int potHeight;
		if (!GetSizeOfEnlargedToPOT(out potWidth, out potHeight, textureWidth, textureHeight)) {
			return false;
		}

		potWidth >>= 1;
		potHeight >>= 1;

		// Integer percentages pick the side that must shrink more. That side gets its halved power
		// of two, and the other follows the aspect ratio, clamped to at least 1 and to one less
		// than its own halved power of two. Example: 300x200 halves 512x256 to 256x128; 85 against
		// 64 percent picks height, giving 128, and width becomes 300*128/200 = 192.
		if (potWidth*100/textureWidth < potHeight*100/textureHeight) {
			scaledWidth = potWidth;
			scaledHeight = textureHeight*potWidth/textureWidth;
			if (scaledHeight < 1) {
				scaledHeight = 1;
			} else if (scaledHeight >= potHeight) {
				scaledHeight = potHeight-1;
			}
		} else {
			scaledHeight = potHeight;
			scaledWidth = textureWidth*potHeight/textureHeight;
			if (scaledWidth < 1) {
				scaledWidth = 1;
			} else if (scaledWidth >= potWidth) {
				scaledWidth = potWidth-1;
			}
		}

		return true;
	}
	#endregion

	#region Enlarging texture to POT-size pixels
	/// <summary>
	/// Copies source into the top-left of target and pads it to the next power of two in each
	/// dimension, extending each row with its last pixel and then repeating the last row. target's
	/// buffer is reused if it is large enough and reallocated otherwise. Source itself is returned
	/// when it is empty or already a power of two both ways, so the result may not be target.
	/// </summary>
	public static TextureXBitmap EnlargeToPOT(TextureXBitmap target, TextureXBitmap source)
	{
		if (source.Width <= 0 || source.Height <= 0 || source.Pixels == null) {
			return source;
		}

		int potWidth;
		int potHeight;
		if (!GetSizeOfEnlargedToPOT(out potWidth, out potHeight,
			source.Width, source.Height)) {
			return source;
		}

		target.Width = potWidth;
		target.Height = potHeight;
		if (target.Pixels == null) {
			target.Pixels = new Color32[target.Width*target.Height];
		} else if (target.Pixels.Length < target.Width*target.Height) {
			target.Pixels = new Color32[target.Width*target.Height];
		}

		target.HasAlpha = source.HasAlpha;

		Color32 col0 = new Color32();
		for (int ty = 0; ty < source.Height; ty++) {

			// horizontally copy
			for(int tx = 0; tx < source.Width; tx++) {
				target.Pixels[tx+ty*target.Width] = source.Pixels[tx+ty*source.Width];
			}

			// vertical line margin
			var col00 = (source.Width > 0) ? source.Pixels[source.Width-1+ty*source.Width] : col0;
			// Example: 300x200 becomes 512x256, where columns 300..511 of each row copy column 299
			// and rows 200..255 then copy row 199.
			for(int tx = source.Width; tx < potWidth; tx++) {
				target.Pixels[tx+ty*target.Width] = col00;
			}
		}

		// Remained margin of target texture
		for(int ty = source.Height; ty < potHeight; ty++) {
			if(ty > 0) {
				for (int tx = 0; tx < potWidth; tx++) {
					target.Pixels[tx+ty*target.Width] = target.Pixels[tx+(ty-1)*target.Width];
				}
			} else {
				for (int tx = 0; tx < potWidth; tx++) {
					target.Pixels[tx+ty*target.Width] = col0;
				}
			}
		}

		return target;
	}

	/// <summary>
	/// Outputs Mathf.NextPowerOfTwo of each side and returns true only if at least one side
	/// changes: 300x256 gives 512x256 and true, while 256x256 gives false. Non-positive sizes
	/// return false and echo the inputs.
	/// </summary>
	public static bool GetSizeOfEnlargedToPOT(out int potWidth, out int potHeight, int textureWidth, int textureHeight) {
		potWidth = textureWidth;
		potHeight = textureHeight;
		if (textureWidth <= 0 || textureHeight <= 0) {
			return false;
		}

		potWidth = Mathf.NextPowerOfTwo(textureWidth);
		potHeight = Mathf.NextPowerOfTwo(textureHeight);
		if (textureWidth == potWidth && textureHeight == potHeight) {
			return false;
		}

		return true;
	}
	#endregion
	#endregion

	#region Draw on texture pixels
	/// <summary>
	/// Number of corner weights per table entry, one for each pixel of the 2x2 neighbourhood. The
	/// table code reads this field only when a method runs, which is after static initialisation.
	/// </summary>
	private static int ScaleInpixelForPixelSize = 4;

	/// <summary>
	/// Fractional part of x for the line drawer: 2.3 gives 0.3. For negative x it returns 1 minus
	/// that, so -0.25 gives 1-0.75 = 0.25.
	/// </summary>
	private static float DrawLine_GetF(float x) {
		if (x < 0.0f) {
			return (1.0f - (x - Mathf.Floor(x)));
		} else {
			return x - Mathf.Floor(x);
		}
	}
	/// <summary>
	/// Complement of DrawLine_GetF: 2.3 gives 0.7.
	/// </summary>
	private static float DrawLine_GetRF(float x) {
		return (1.0f - DrawLine_GetF(x));
	}

	/// <summary>
	/// Blends colour c at coverage alpha into one pixel; a null buffer or coordinates outside the
	/// bitmap are ignored. The source coverage combines alpha, c.a and blend.SourceAlpha. The
	/// destination weight and the resulting alpha depend on blend.Type, and a type not handled in
	/// the switch keeps the weighted destination alpha.
	/// </summary>
	public static void DrawPoint(TextureXBitmap target, int x, int y, Color32 c, float alpha, TextureXBlend blend) {
		if (target.Pixels == null) {
			return;
		}
		if (x < 0 || x >= target.Width || y < 0 || y >= target.Height) {
			return;
		}

		var index = x + y*target.Width;
		var c0 = target.Pixels[index];

		var cSourceAlpha = alpha * ((float)c.a/255.0f) * blend.SourceAlpha;
		var cDestAlpha = (float)c0.a/255.0f * blend.DestAlpha;
		var cTargetAlpha = cDestAlpha;
		switch(blend.Type) {
			// Example: source coverage 0.5 over an opaque pixel with DestAlpha 1 keeps half of the
			// destination, and alpha becomes 0.5+0.5 = 1.
			case TextureXBlend.Types.OneMinusAlpha:
				cDestAlpha *= (1.0f - cSourceAlpha);
				cTargetAlpha = cSourceAlpha + cDestAlpha;
				if (cTargetAlpha >= 1.0f) {
					cTargetAlpha = 1.0f;
				}
				break;
			case TextureXBlend.Types.One:
				cTargetAlpha = cSourceAlpha + cDestAlpha;
				if (cTargetAlpha >= 1.0f) {
					cTargetAlpha = 1.0f;
				}
				break;
			case TextureXBlend.Types.AlphaMax:
				// The destination weight is the complement of the source coverage, so the two
				// always sum to 1, and alpha is raised to 1 when it is below that.
				cDestAlpha = 1.0f - cSourceAlpha;
				if (cSourceAlpha+cDestAlpha > cTargetAlpha) {
					cTargetAlpha = cSourceAlpha+cDestAlpha;
					if (cTargetAlpha >= 1.0f) {
						cTargetAlpha = 1.0f;
					}
				}
				break;
		}

		// Colour channels use alpha alone as the source weight rather than the combined coverage,
		// and the post-blend cDestAlpha as the destination weight; the sum is divided by 255 and
		// capped at 255. Example: weights 127 and 127 mix red 200 over red 100 into
		// (25400+12700)/255 = 149.
		int csi = Mathf.FloorToInt(alpha*255.0f);
		if (csi > 255) {
			csi = 255;
		} else if (csi < 0) {
			csi = 0;
		}

		int cdi = Mathf.FloorToInt(cDestAlpha*255.0f);
		if (cdi > 255) {
			cdi = 255;
		} else if (cdi < 0) {
			cdi = 0;
		}

		int r = (c.r*csi + c0.r*cdi)/255;
		if (r >= 255) {
			r = 255;
		}

		int g = (c.g*csi + c0.g*cdi)/255;
		if (g >= 255) {
			g = 255;
		}

		int b = (c.b*csi + c0.b*cdi)/255;
		if (b >= 255) {
			b = 255;
		}

		int ai = Mathf.FloorToInt(cTargetAlpha*255.0f);
		if (ai > 255) {
			ai = 255;
		} else if (ai < 0) {
			ai = 0;
		}

		c0.r = (byte)r;
		c0.g = (byte)g;
		c0.b = (byte)b;
		c0.a = (byte)ai;

		target.Pixels[index] = c0;
	}

	/// <summary>
	/// Draws length pixels from (x, y) along x (isX) or along y. The first pixel takes a0, the
	/// inner ones ac and the last a1; a single pixel takes the mean of a0 and a1, and zero draws
	/// nothing. Example: length 3 draws a0, ac, a1. A negative length falls into the general case
	/// and draws two pixels, a0 then a1.
	/// </summary>
	public static void DrawStripe(TextureXBitmap target, int x, int y, int length, bool isX, Color32 c, float a0, float ac, float a1, TextureXBlend blend) {
		if(length == 0) {
			// ignore
		} else if(length == 1) {
			DrawPoint(target, x, y, c, (a0+a1)/2.0f, blend);
		} else {
			int lx, ly;
			if (isX) {
				lx = 1; // horizontal
				ly = 0;
			} else {
				lx = 0; // vertical
				ly = 1;
			}

			DrawPoint(target, x, y, c, a0, blend);
			for(;;) {
				x += lx;
				y += ly;
				length -= 1;
				if (length <= 1) {
					break;
				}
				DrawPoint(target, x, y, c, ac, blend);
			}
			DrawPoint(target, x, y, c, a1, blend);
		}
	}

	/// <summary>
	/// Antialiased line: steps the major axis one pixel at a time and, at each step, draws a stripe
	/// of thickness pixels across the line. Each stripe starts at the floor of the exact minor
	/// coordinate, and its first and last pixels are shaded by how far the line lies between two
	/// pixels.
	/// </summary>
	public static void DrawLine(TextureXBitmap target, float x0, float y0, float x1, float y1, Color32 color, TextureXBlend blend, int thickness) {
		bool steep = Math.Abs(y1-y0) > Math.Abs(x1-x0);

		float a, b, a1, b1;
		// For steep lines the axes are swapped so that a is always the major axis, and the
		// endpoints are swapped so that a increases. The argument order in the DrawStripe calls
		// swaps the axes back.
		if (steep) {
			a = y0;
			b = x0;
			a1 = y1;
			b1 = x1;
		} else {
			a = x0;
			b = y0;
			a1 = x1;
			b1 = y1;
		}

		if (a > a1) {
			float t = a;
			a = a1;
			a1 = t;

			t = b;
			b = b1;
			b1 = t;
		}

		float abs_a = a1 - a;
		float abs_b = b1 - b;
		// Minor-axis change per major step; its magnitude is at most 1 because a is the longer
		// axis.
		float dAB_a = abs_b/abs_a;

		// first endpoint
		float ar = Mathf.Round(a);
		// The first endpoint snaps to the nearest whole major coordinate, and the minor coordinate
		// moves along the slope to match; bra is the endpoint's coverage along the major axis.
		// Example: (0.2, 1.5) to (4.2, 3.5) with slope 0.5 gives ar 0, br 1.4 and bra 1-frac(0.7)
		// = 0.3, so the stripe at x 0 starts at y 1 with 0.6*0.3 = 0.18 and ends with 0.4*0.3 =
		// 0.12.
		float br = b + dAB_a * (ar-a);
		float bra = DrawLine_GetRF(a+0.5f);
		int ari = Mathf.FloorToInt(ar);
		int bri = Mathf.FloorToInt(br);

		if (steep) {
			DrawStripe(target, bri, ari, thickness, true, color, DrawLine_GetRF(br)*bra, bra, DrawLine_GetF(br)*bra, blend);
		} else {
			DrawStripe(target, ari, bri, thickness, false, color, DrawLine_GetRF(br)*bra, bra, DrawLine_GetF(br)*bra, blend);
		}

		// Minor coordinate for the first interior column, one step past the first endpoint:
		// 1.4+0.5 = 1.9 in the example.
		float brc = br+dAB_a;

		// second endpoint
		ar = Mathf.Round(a1);
		// The second endpoint works the same way but uses coverage F(a1+0.5) instead of its
		// complement: a1 4.2 gives ar 4, br 3.4 and bra frac(4.7) = 0.7.
		br = b1 + dAB_a * (ar-a1);
		bra = DrawLine_GetF(a1+0.5f);
		int ari1 = Mathf.FloorToInt(ar);
		int bri1 = Mathf.FloorToInt(br);

		if (steep) {
			DrawStripe(target, bri1, ari1, thickness, true, color, DrawLine_GetRF(br)*bra, bra, DrawLine_GetF(br)*bra, blend);
		} else {
			DrawStripe(target, ari1, bri1, thickness, false, color, DrawLine_GetRF(br)*bra, bra, DrawLine_GetF(br)*bra, blend);
		}

		if(steep) {
			// Steep case: the major axis is y, so each interior stripe runs horizontally from the
			// floor of the minor x coordinate.
			for (int x = ari+1, xce = ari1-1; x <= xce; x++)
			{
				int yi = Mathf.FloorToInt(brc);
				DrawStripe(target, yi, x, thickness, true, color, DrawLine_GetRF(brc), 1.0f, DrawLine_GetF(brc), blend);
				brc += dAB_a;
			}
		} else {
			// Interior columns lie strictly between the endpoints and have full coverage along the
			// major axis. In the example they are x 1..3, and the first starts at y 1 shaded 0.1,
			// then 0.9 when thickness is 2.
			for (int x = ari+1, xce = ari1-1; x <= xce; x++)
			{
				int yi = Mathf.FloorToInt(brc);
				DrawStripe(target, x, yi, thickness, false, color, DrawLine_GetRF(brc), 1.0f, DrawLine_GetF(brc), blend);
				brc += dAB_a;
			}
		}
	}

	/// <summary>
	/// Fills the whole target with angular sectors around (cx, cy), overwriting each pixel rather
	/// than blending. Arcs follow one another by their Angle, rotated by angle. Each sector's
	/// colour depends on distance from the centre through GetArcColor, and the end of each sector
	/// fades into the next over both arcs' StepAngle. Null or empty arcs leave target untouched.
	/// </summary>
	public static void DrawCircleArcs(TextureXBitmap target, float cx, float cy, float radius, float angle, TextureXBlend blend,
		TextureXCircleArc[] arcs)
	{
		if (arcs == null) {
			return;
		}
		if (arcs.Length <= 0) {
			return;
		}

		// Cumulative start angles, with one more entry than arcs: entry i+1 is where arc i ends,
		// capped at 360. The last entry is stretched to 360 so the sectors close the circle.
		// Example: angles 90, 90, 90 give 0, 90, 180, 360.
		var angleArcOffsets = new float[arcs.Length+1];
		angleArcOffsets[0] = 0.0f;
		for(int i = 0; i < arcs.Length; i++) {
			float sa = arcs[i].Angle + angleArcOffsets[i];
			if (i >= arcs.Length-1) {
				// closed adjust
				if (sa < 360.0f) {
					sa = 360.0f;
				}
			}
			if (sa > 360.0f) {
				sa = 360.0f;
			}

			angleArcOffsets[i+1] = sa;
		}

		// A lookup of 361 slots, each 360/361 degrees wide, maps an angle straight to its arc
		// index without a search; -1 marks a slot that no arc reached.
		int resAngle = 361;
		var angleResMap = new int[resAngle];
		for(int i = 0; i < resAngle; i++) {
			angleResMap[i] = -1;
		}

		float oneStep = 360.0f/angleResMap.Length;
		float af = 0.0f;

		for(int arcOffset = 0; arcOffset < angleArcOffsets.Length-1; arcOffset++) {
			var aa = angleArcOffsets[arcOffset+1];
			// af carries on across arcs, so each arc claims the slots from the previous arc's end
			// up to its own end. A slot reached by two arcs keeps the later one, because it is
			// written last.
			while(af <= aa) {
				int ai = Mathf.RoundToInt(af/oneStep);
				if (ai >= angleResMap.Length) {
					break;
				}
				angleResMap[ai] = arcOffset;
				af += oneStep;
			}
		}

		for(int iy = 0; iy < target.Height; iy++) {
			float py = iy - cy;
			for(int ix = 0; ix < target.Width; ix++) {
				float px = ix - cx;

				// The pixel angle comes from Toolkit.GetAngle with y negated, is offset by angle
				// and is normalised by GetAngle360; pr is the distance from the centre.
				float pa = Toolkit.GetAngle(new Vector2(px, -py));
				pa = Toolkit.GetAngle360(pa+angle);
				var pr = Mathf.Sqrt(px*px+py*py);

				var pc = new Color32(0, 0, 0, 0);

				// This loop runs once and uses break as an early exit; a pixel whose angle maps to
				// an empty slot stays transparent black.
				for(;;) {
					int ia = Mathf.RoundToInt(pa/oneStep);
					if (ia < 0) {
						ia = 0;
					} else if (ia >= angleResMap.Length) {
						ia = angleResMap.Length-1;
					}
					var arcOffset = angleResMap[ia];
					if (arcOffset < 0) {
						break;
					}

					for(;;) {
						if (pa >= angleArcOffsets[arcOffset]) {
							break;
						} else if (arcOffset+1 >= angleArcOffsets.Length) {
							break;
						} else if (pa < angleArcOffsets[arcOffset+1]) {
							break;
						}
						arcOffset++;
					}

					var arc1 = arcs[arcOffset];
					var arc0A = angleArcOffsets[arcOffset];
					TextureXCircleArc arc0 = null;
					float arc0B = 0.0f;

					// With two or more arcs, arc0 is the following arc, wrapping from the last arc
					// to the first, and arc0B is where the current arc ends.
					if (arcs.Length >= 2) {
						int arcOffsetR = arcOffset+1;
						if (arcOffsetR >= arcs.Length) {
							arc0 = arcs[0];
						} else {
							arc0 = arcs[arcOffsetR];
						}
						arc0B = angleArcOffsets[arcOffsetR];
					}

					if(arc0 != null) {
						// The fade zone is the last StepAngle(current)+StepAngle(next) degrees of
						// the current arc, capped at the arc's own width. Example: an arc spanning
						// 0..90 with step angles 5 and 5 fades over 80..90, so a pixel at 85
						// degrees mixes the two colours half and half.
						float azWidth = arc1.StepAngle+arc0.StepAngle;
						if (azWidth > arc0B-arc0A) {
							azWidth = arc0B-arc0A;
						}

						float a = pa - (arc0B - azWidth);
						if (a > 0.0f) {
							a /= azWidth;
							if (a < 0.0f) {
								a = 0.0f;
							} else if (a > 1.0f) {
								a = 1.0f;
							}

							var c1 = GetArcColor(radius, pr, arc1);
							var c0 = GetArcColor(radius, pr, arc0);

							// When one side is transparent at this radius, the mix is eased with
							// that arc's BorderExpRatio (mirrored for the next arc) instead of
							// being linear.
							if (c1.a == 0) {
								a = (float)Toolkit.ExpRatio(a, arc1.BorderExpRatio);
							} else if(c0.a == 0) {
								a = 1.0f-(float)Toolkit.ExpRatio(1.0f-a, arc0.BorderExpRatio);
							}

							pc = ColorLerp(c1, c0, Mathf.RoundToInt(ScaleInpixelForRatioOne*a));
							break;
						}
					}

					// Outside the fade zone, or when there is only one arc, the pixel takes the
					// current arc's colour at its distance.
					pc = GetArcColor(radius, pr, arc1);
					break;
				}

				target.Pixels[ix+iy*target.Width] = pc;
			}
		}
	}

	/// <summary>
	/// Radial colour for an arc at distance py from the centre, with R0..R3 as fractions of radius:
	/// solid C0 inside R0, C0 to C1 eased by BorderExpRatio up to R1, C1 to C2 linear up to R2, C2
	/// to C3 eased the mirrored way up to R3, and solid C3 beyond. Example: radius 100, R1 0.5, R2
	/// 0.9 and distance 70 give (0.7-0.5)/0.4 = 0.5, a 500/1000 mix of C1 and C2.
	/// </summary>
	public static Color32 GetArcColor(float radius, float py, TextureXCircleArc arc)
	{
		Color32 cc;
		if (py < arc.R0*radius) {
			cc = arc.C0;
		} else if (py < arc.R1*radius) {
			// arc.C0 --> arc.C1
			cc = ColorLerp(arc.C0, arc.C1, Mathf.RoundToInt(ScaleInpixelForRatioOne*
				(float)Toolkit.ExpRatio((py/radius-arc.R0)/(arc.R1-arc.R0), arc.BorderExpRatio)));
		} else if (py < arc.R2*radius) {
			// arc.C1 --> arc.C2
			cc = ColorLerp(arc.C1, arc.C2, Mathf.RoundToInt(ScaleInpixelForRatioOne*(py/radius-arc.R1)/(arc.R2-arc.R1)));
		} else if (py < arc.R3*radius) {
			// arc.C2 --> arc.C3
			cc = ColorLerp(arc.C2, arc.C3, Mathf.RoundToInt(ScaleInpixelForRatioOne*(1-(float)Toolkit.ExpRatio(1-(py/radius-arc.R2)/(arc.R3-arc.R2), arc.BorderExpRatio))));
		} else {
			cc = arc.C3;
		}

		return cc;
	}

	public static void DrawFunction(TextureXBitmap target, float x0, float y0, TextureXDrawFunction func, float size) {

	}
	#endregion

}
#endregion
}
