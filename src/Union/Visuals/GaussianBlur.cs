/*
 * Turns a rectangle of a source pixel array into a blurred, optionally padded, rescaled and tinted
 * RGBA pixel array, driven by the serialized settings on GaussianBlur. CreateBlurBitmap does the
 * work in order: it sizes the output, builds a sparse kernel of integer offsets with fixed-point
 * weights, splits the source rectangle into per-channel byte arrays, blurs in RGB or in
 * hue/saturation/brightness space, applies the overlay colours and centres the result in the
 * output buffer. It also records GeneratedBlurScale, so that property has meaning only after a
 * call. CopyTo and IsSameAs copy and compare the settings as one unit.
 */
using System;
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
	[Serializable]
	public class GaussianBlur
	{
		public static string BluredPathAssets = "/Assets";

		//========================================================
		// public enums
		//========================================================

		public enum BlurTypes
		{
			Average			= 0,
			Distance		= 1,
			Gaussian		= 2
		}

		public BlurTypes	BlurType = BlurTypes.Distance;
		[Range(0, 100)]
		public float		BlurSize = 0;
		/// <summary>
		/// Kernel steps on each side of the centre. Values of 0 or less, or values above the
		/// rounded blur radius, make CreateBlurBitmap sample every pixel offset within the radius.
		/// A positive blurStepsGlobal argument overrides this field.
		/// </summary>
		[Range(-1, 100)]
		public int			BlurSteps = 1;
		[Range(1, 10)]
		public int			BlurPreviewSteps = 4;

		/// <summary>
		/// Tint blended over the blurred colour in proportion to its alpha; the default alpha of 0
		/// leaves colours unchanged.
		/// </summary>
		public Color		BlurOverlayColor = new Color(1, 1, 1, 0);
		/// <summary>
		/// Applied through HSBColor.Add after the colour overlay, and only when its alpha is above
		/// zero.
		/// </summary>
		public HSBColor		BlurOverlayHSB = new HSBColor(0, 0.5f, 0.5f);
		public bool			IsBlurOnHSBColor;
		public bool			IsBlurKeepingSourceAlpha;

		/// <summary>
		/// When set, the output grows by the rounded blur radius on every side so the blur can
		/// spread outwards; otherwise the output keeps the source size and the content shrinks by
		/// that margin instead.
		/// </summary>
		public bool			IsBluredTextureEnlargedByBlurSize;

		/// <summary>
		/// Scales both the output and the content area down; values of 1 leave the sizes as they
		/// are.
		/// </summary>
		[Range(0, 1)]
		public float		BluredTextureScale = 1;
		/// <summary>
		/// Rounds the output buffer up to powers of two and centres the blurred area inside it,
		/// leaving transparent padding around it.
		/// </summary>
		public bool			IsBluredTexturePow2;

		public string		BluredTextureFolder = string.Empty;
		public string		BluredTexturePrefix = string.Empty;
		public string		BluredTextureSuffix = "-blur";

		/// <summary>
		/// Weights are fixed-point integers in which 1 &lt;&lt; 10 = 1024 stands for full weight,
		/// so a normalized weight of 0.5 becomes 512.
		/// </summary>
		private static int	blurForceOneShift = 10;
		private static float blurForceOne = 1 << blurForceOneShift;

		/// <summary>
		/// Ratio of content size to source size from the last CreateBlurBitmap call. It stays (1,
		/// 1) until then, and CopyTo and IsSameAs neither copy nor compare it.
		/// </summary>
		private Vector2		mGeneratedBlurScale = Vector2.one;
		public Vector2 GeneratedBlurScale
		{
			get
			{
				return mGeneratedBlurScale;
			}
		}

		/// <summary>
		/// Copies every serialized setting. IsSameAs compares the same fourteen fields, so a new
		/// setting has to be added to both.
		/// </summary>
		public void CopyTo(GaussianBlur other)
		{
			other.BlurType = this.BlurType;
			other.BlurSize = this.BlurSize;
			other.BlurSteps = this.BlurSteps;
			other.BlurPreviewSteps = this.BlurPreviewSteps;

			other.BlurOverlayColor = this.BlurOverlayColor;
			other.BlurOverlayHSB = this.BlurOverlayHSB;
			other.IsBlurOnHSBColor = this.IsBlurOnHSBColor;
			other.IsBlurKeepingSourceAlpha = this.IsBlurKeepingSourceAlpha;

			other.IsBluredTextureEnlargedByBlurSize = this.IsBluredTextureEnlargedByBlurSize;

			other.BluredTextureScale = this.BluredTextureScale;
			other.IsBluredTexturePow2 = this.IsBluredTexturePow2;

			other.BluredTextureFolder = this.BluredTextureFolder;
			other.BluredTexturePrefix = this.BluredTexturePrefix;
			other.BluredTextureSuffix = this.BluredTextureSuffix;
		}

		public bool IsSameAs(GaussianBlur other)
		{
			if(other.BlurType != this.BlurType) return false;
			if(other.BlurSize != this.BlurSize) return false;
			if(other.BlurSteps != this.BlurSteps) return false;
			if(other.BlurPreviewSteps != this.BlurPreviewSteps) return false;

			if(other.BlurOverlayColor != this.BlurOverlayColor) return false;
			if(other.BlurOverlayHSB != this.BlurOverlayHSB) return false;
			if(other.IsBlurOnHSBColor != this.IsBlurOnHSBColor) return false;
			if(other.IsBlurKeepingSourceAlpha != this.IsBlurKeepingSourceAlpha) return false;

			if(other.IsBluredTextureEnlargedByBlurSize != this.IsBluredTextureEnlargedByBlurSize) return false;

			if(other.BluredTextureScale != this.BluredTextureScale) return false;
			if(other.IsBluredTexturePow2 != this.IsBluredTexturePow2) return false;

			if(other.BluredTextureFolder != this.BluredTextureFolder) return false;
			if(other.BluredTexturePrefix != this.BluredTexturePrefix) return false;
			if(other.BluredTextureSuffix != this.BluredTextureSuffix) return false;

			return true;
		}

		public bool CreateBlurTexturePNG(out Texture2D blurTexture, Texture2D sourceTexture, Rect sourceRect, bool isExitedWithLog, bool isPreviewing)
		{
			blurTexture = null;

			// A missing source texture goes through ErrorOnRegenerateBlurTexture, which logs only
			// when isExitedWithLog is set and returns false.
			if(sourceTexture == null)	return this.ErrorOnRegenerateBlurTexture(isExitedWithLog, "There is no source texture on sprite:" + this);

			return false;
		}

		/// <summary>
		/// Precondition: sourceRect must lie inside the sourceTextureWidth-wide sourcePixels array,
		/// because its pixels are read by row-major index. On return, blurPixels holds
		/// blurTextureWidth × blurTextureHeight pixels and the method returns true.
		/// </summary>
		public bool CreateBlurBitmap(out Color32[] blurPixels, out int blurTextureWidth, out int blurTextureHeight, int blurStepsGlobal, Color32[] sourcePixels, int sourceTextureWidth, int sourceTextureHeight, Rect sourceRect)
		{
			// MAKE IT AN INT FOR AVOIDING BAD BLURS
			float blurSizeF = this.BlurSize + 0.495f;

			// The 0.495 bias before CeilToInt gives even a BlurSize of 0 a one-pixel radius: 0
			// becomes 0.495 and then 1, while 10 becomes 10.495 and then 11.
			int blurSizeI = Mathf.CeilToInt(blurSizeF);

			// The rectangle is widened outwards to whole pixels, so a pixel that is only partly
			// covered is included.
			int sourceMinX = Mathf.FloorToInt(sourceRect.min.x);
			int sourceMinY = Mathf.FloorToInt(sourceRect.min.y);
			int sourceMaxX = Mathf.CeilToInt(sourceRect.max.x);
			int sourceMaxY = Mathf.CeilToInt(sourceRect.max.y);

			int sourceCenterX = (sourceMaxX + sourceMinX) / 2;
			int sourceCenterY = (sourceMaxY + sourceMinY) / 2;

			int sourceWidth = sourceMaxX - sourceMinX;
			int sourceHeight = sourceMaxY - sourceMinY;

			// orgWidth/orgHeight is the size the source content takes inside the output;
			// bluredWidth/bluredHeight is the size of the whole blurred area.
			int orgWidth = sourceWidth;
			int orgHeight = sourceHeight;

			int bluredWidth = sourceWidth;
			int bluredHeight = sourceHeight;

			// eg. 0->50:0->50	blurSize:10
			// Z:100
			// edge:0->10
			// center:10->40
			if(this.IsBluredTextureEnlargedByBlurSize)
			{
				// Example: a 50-pixel source with BlurSize 10 (radius 11) gives a 72-pixel blurred
				// area holding 50 pixels of content. Without enlargement the area stays 50 wide
				// and the content shrinks to 28.
				bluredWidth += blurSizeI * 2;
				bluredHeight += blurSizeI * 2;
			}
			else
			{
				orgWidth -= blurSizeI * 2;
				orgHeight -= blurSizeI * 2;
			}

			if(this.BluredTextureScale < 1.0f)
			{
				// CeilToInt stops small scales from rounding sizes down to zero. The clamps below
				// catch sizes that collapse or go negative, such as a non-enlarged source narrower
				// than twice the radius.
				bluredWidth = Mathf.CeilToInt(bluredWidth * this.BluredTextureScale);
				bluredHeight = Mathf.CeilToInt(bluredHeight * this.BluredTextureScale);

				orgWidth = Mathf.CeilToInt(orgWidth * this.BluredTextureScale);
				orgHeight = Mathf.CeilToInt(orgHeight * this.BluredTextureScale);
			}

			if(bluredWidth < 1)		bluredWidth = 1;
			if(bluredHeight < 1)	bluredHeight = 1;

			if(orgWidth < 1)		orgWidth = 1;
			if(orgHeight < 1)		orgHeight = 1;

			blurTextureWidth = bluredWidth;
			blurTextureHeight = bluredHeight;

			if(this.IsBluredTexturePow2)
			{
				blurTextureWidth = Mathf.NextPowerOfTwo(bluredWidth);
				blurTextureHeight = Mathf.NextPowerOfTwo(bluredHeight);
			}

			// Centres the blurred area in the power-of-two buffer: a 72-pixel area in a 128-pixel
			// texture starts at (128 - 72) / 2 = 28.
			int bluredMinX = (blurTextureWidth - bluredWidth) / 2;
			int bluredMinY = (blurTextureHeight - bluredHeight) / 2;
			int bluredMaxX = bluredMinX + bluredWidth;
			int bluredMaxY = bluredMinY + bluredHeight;

			int bluredCenterX = (bluredMaxX + bluredMinX) / 2;
			int bluredCenterY = (bluredMaxY + bluredMinY) / 2;

			// With the 50 → 28 example this records 0.56.
			mGeneratedBlurScale = new Vector2((float)orgWidth / (float)sourceWidth, (float)orgHeight / (float)sourceHeight);

			blurPixels = new Color32[blurTextureWidth * blurTextureHeight];

			int[]	offsetX;
			int[]	offsetY;
			int[]	offsetPowers;

			int		halfOffsetCount;
			int		halfOffsetMiddle;

			int blurSteps = (blurStepsGlobal > 0) ? blurStepsGlobal : this.BlurSteps;

			if(blurSteps > blurSizeI)	blurSteps = -1;

			int countCenter;
			if(blurSteps > 0)
			{
				countCenter = blurSteps;

				if(countCenter > blurSizeI)	countCenter = blurSizeI;
			}
			else
			{
				countCenter = blurSizeI;
			}

			// The kernel is a countAll × countAll grid whose indices are stretched to the full
			// radius. With radius 11 and 4 steps, countAll is 9 and countBorder is 23, so x = 1
			// samples offset 23 / 9 = 2 and x = 4 samples offset 92 / 9 = 10. Fewer steps
			// therefore sample more sparsely without shrinking the blur.
			int countAll = 1 + countCenter * 2;

			int countBorder = 1 + blurSizeI * 2;

			float blurSizeF_Square = blurSizeF * blurSizeF;

			// The arrays are sized (countAll + 2)², which exceeds the countAll² grid points that
			// can be stored.
			int tempCount = countAll + 2;
			tempCount *= tempCount;

			offsetX = new int[tempCount];
			offsetY = new int[tempCount];
			offsetPowers = new int[tempCount];

			float[] offsetPowersRaw = new float[tempCount];

			halfOffsetCount = 0;
			halfOffsetMiddle = 0;

			float offsetPowerMax = 0;

			for(int y = -countCenter; y <= countCenter; y++)
			{
				for(int x = -countCenter; x <= countCenter; x++)
				{
					int sx = x * countBorder / countAll;
					int sy = y * countBorder / countAll;

					float offsetPower = 0;

					if(this.BlurType == BlurTypes.Average)
					{
						offsetPower = 1;
					}
					else if(this.BlurType == BlurTypes.Distance)
					{
						int distance_Square = sx * sx + sy * sy;
						// Distance weights fall linearly from 1 at the centre to 0 at radius
						// blurSizeF; offsets outside that circle keep weight 0 and are dropped
						// below.
						if(distance_Square <= blurSizeF_Square)
						{
							offsetPower = (blurSizeF - Mathf.Sqrt((float)distance_Square)) / blurSizeF;
							if(offsetPower > 1)	offsetPower = 1;
						}
					}
					else if(this.BlurType == BlurTypes.Gaussian)
					{
						int distance_Square = sx * sx + sy * sy;
						// Gaussian weights use sigma = radius / 2.57. The constant factor cancels
						// when the weights are normalized to the largest one below.
						float segma = blurSizeF / 2.57f;
						offsetPower = Mathf.Exp(
							-distance_Square / (2 * segma * segma)
							)
							/ (Mathf.PI * 2 * segma * segma);
					}

					// Zero-weight offsets are not stored, so halfOffsetCount counts only the
					// samples that contribute.
					if(offsetPower <= 0)	continue;

					offsetX[halfOffsetCount] = sx;
					offsetY[halfOffsetCount] = sy;
					offsetPowersRaw[halfOffsetCount] = offsetPower;

					// Records where the centre sample was stored so the per-pixel loops can start
					// from it.
					if(x == 0 && y == 0)	halfOffsetMiddle = halfOffsetCount;

					if(offsetPower > offsetPowerMax)	offsetPowerMax = offsetPower;

					halfOffsetCount++;
				}
			}

			for(int offsetIndex = 0;
				offsetIndex < halfOffsetCount; offsetIndex++)
			{
				float offsetPower = offsetPowersRaw[offsetIndex];

				if(offsetPowerMax > 0)
				{
					offsetPower /= offsetPowerMax;
				}

				// Each weight is normalized to the strongest one and then converted to fixed
				// point, so the centre of a Distance or Gaussian kernel, and every Average weight,
				// becomes 1024.
				offsetPowers[offsetIndex] = Mathf.FloorToInt(offsetPower * blurForceOne);
			}

			// Copies the source rectangle into separate channel arrays indexed by (x - sourceMinX)
			// + (y - sourceMinY) * sourceWidth, so the blur loops work in rectangle-local
			// coordinates. The centre is made local to match.
			int originalCount = sourceWidth * sourceHeight;

			byte[] originalAlphas = new byte[originalCount];
			byte[] originalRs = new byte[originalCount];
			byte[] originalGs = new byte[originalCount];
			byte[] originalBs = new byte[originalCount];

			sourceCenterX -= sourceMinX;
			sourceCenterY -= sourceMinY;

			for(int sy = sourceMinY; sy < sourceMaxY; sy++)
			{
				for(int sx = sourceMinX; sx < sourceMaxX; sx++)
				{
					int originalIndex = sx + sy * sourceTextureWidth;
					int targetIndex = (sx - sourceMinX) + (sy - sourceMinY) * sourceWidth;

					Color32 pixel = sourcePixels[originalIndex];

					originalAlphas[targetIndex] = pixel.a;
					originalRs[targetIndex] = pixel.r;
					originalGs[targetIndex] = pixel.g;
					originalBs[targetIndex] = pixel.b;
				}
			}

			int blurOverlayR = 0;
			int blurOverlayG = 0;
			int blurOverlayB = 0;
			int blurOverlayAlphaReverse = 255;

			// Premultiplies the overlay by its alpha in 0–255 integers and keeps 255 minus its
			// alpha as the weight left for the blurred colour. For example, pure red at alpha 0.5
			// gives overlay red 128 and a remaining weight of 255 - 128 = 127.
			if(this.BlurOverlayColor.a > 0)
			{
				blurOverlayR = Mathf.FloorToInt(this.BlurOverlayColor.r * this.BlurOverlayColor.a * 256);
				if(blurOverlayR > 255)	blurOverlayR = 255;

				blurOverlayG = Mathf.FloorToInt(this.BlurOverlayColor.g * this.BlurOverlayColor.a * 256);
				if(blurOverlayG > 255)	blurOverlayG = 255;

				blurOverlayB = Mathf.FloorToInt(this.BlurOverlayColor.b * this.BlurOverlayColor.a * 256);
				if(blurOverlayB > 255)	blurOverlayB = 255;

				blurOverlayAlphaReverse = Mathf.FloorToInt(this.BlurOverlayColor.a * 256);
				if(blurOverlayAlphaReverse > 255)	blurOverlayAlphaReverse = 255;

				blurOverlayAlphaReverse = 255 - blurOverlayAlphaReverse;
			}

			int blurCount = bluredWidth * bluredHeight;

			byte[] blurAlphas = new byte[blurCount];
			byte[] blurRs = new byte[blurCount];
			byte[] blurGs = new byte[blurCount];
			byte[] blurBs = new byte[blurCount];

			// Makes the blurred-area centre local too; each output pixel is then mapped back to a
			// source pixel by its offset from this centre.
			bluredCenterX -= bluredMinX;
			bluredCenterY -= bluredMinY;

			if(!this.IsBlurOnHSBColor)
			{
				for(int sy = 0; sy < bluredHeight; sy++)
				{
					for(int sx = 0; sx < bluredWidth; sx++)
					{
						int x = sx - bluredCenterX;
						int y = sy - bluredCenterY;

						// Scales the offset from output space into source space. With 28 content
						// pixels from a 50-pixel source, output x = 11 is 14 left of centre 25,
						// maps to -14 * 50 / 28 = -25, and so reads source column 0.
						int tx = x * sourceWidth / orgWidth;
						int ty = y * sourceHeight / orgHeight;

						int cx = tx + sourceCenterX;
						int cy = ty + sourceCenterY;

						long sumR = 0;
						long sumG = 0;
						long sumB = 0;
						long sumPower = 0;
						long sumA = 0;

						long sumAlpha;
						// In keep-alpha mode, -1 marks that no alpha has been taken yet; the first
						// non-transparent sample then supplies its alpha unchanged.
						if(this.IsBlurKeepingSourceAlpha)
						{
							sumAlpha = -1;
						}
						else
						{
							sumAlpha = 0;
						}

						for(int offsetIndex = 0;
							offsetIndex < halfOffsetCount; offsetIndex++)
						{
							// Starts at the centre sample and wraps around, so in keep-alpha mode
							// the centre pixel's own alpha wins whenever it is not transparent.
							int offsetRotedIndex = offsetIndex + halfOffsetMiddle;
							if(offsetRotedIndex >= halfOffsetCount)
							{
								offsetRotedIndex -= halfOffsetCount;
							}

							int sourceX = cx + offsetX[offsetRotedIndex];
							int sourceY = cy + offsetY[offsetRotedIndex];

							int blurPower = offsetPowers[offsetRotedIndex];

							// Samples outside the source rectangle add nothing to colour or alpha,
							// but their weight still goes into sumA below, so the blurred alpha
							// fades out towards and past the edges.
							if(sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
							{
								int index = sourceX + sourceY * sourceWidth;
								
								byte alpha = originalAlphas[index];
								
								if(alpha > 0)
								{
									// Colour is weighted by alpha as well, so transparent
									// neighbours do not darken the result. It is skipped when the
									// overlay is fully opaque, because the blend below would
									// multiply it by zero.
									if(blurOverlayAlphaReverse > 0)
									{
										int blurPower2 = blurPower * alpha / 255;

										sumR += originalRs[index] * blurPower2;
										sumG += originalGs[index] * blurPower2;
										sumB += originalBs[index] * blurPower2;
										sumPower += blurPower2;
									}

									if(!this.IsBlurKeepingSourceAlpha)
									{
										sumAlpha += alpha * blurPower;
									}
									else if(sumAlpha < 0)
									{
										sumAlpha = alpha;
									}
								}
							}

							sumA += blurPower;
						}

						int finalIndex = sx + sy * bluredWidth;

						// Pixels with no weight or no alpha become fully transparent black.
						if(sumA > 0 && sumAlpha > 0f)
						{
							if(sumPower > 0)
							{
								// sumR/G/B become alpha-weighted averages in the 0–255 range.
								sumR /= sumPower;
								sumG /= sumPower;
								sumB /= sumPower;
							}

							if(!this.IsBlurKeepingSourceAlpha)
							{
								// Averages alpha over all sample weights, including samples that
								// fell outside the source.
								sumAlpha /= sumA;
							}

							if(blurOverlayAlphaReverse < 255)
							{
								// Blends the blurred colour, scaled by the remaining weight, with
								// the premultiplied overlay and clamps each channel to 255.
								sumR = sumR * blurOverlayAlphaReverse / 255 + blurOverlayR;
								if(sumR > 255)	sumR = 255;

								sumG = sumG * blurOverlayAlphaReverse / 255 + blurOverlayG;
								if(sumG > 255)	sumG = 255;

								sumB = sumB * blurOverlayAlphaReverse / 255 + blurOverlayB;
								if(sumB > 255)	sumB = 255;
							}

							if(this.BlurOverlayHSB.a > 0)
							{
								HSBColor originalColorHSB = new HSBColor(new Color((float)sumR / 255.0f, (float)sumG / 255.0f, (float)sumB / 255.0f));

								Color targetColor = HSBColor.Add(originalColorHSB, this.BlurOverlayHSB).ToColor();

								sumR = (int)(targetColor.r * 255.0f);
								sumG = (int)(targetColor.g * 255.0f);
								sumB = (int)(targetColor.b * 255.0f);
							}


							blurRs[finalIndex] = (byte)sumR;
							blurGs[finalIndex] = (byte)sumG;
							blurBs[finalIndex] = (byte)sumB;
							blurAlphas[finalIndex] = (byte)sumAlpha;
						}
						else
						{
							blurRs[finalIndex] = 0;
							blurGs[finalIndex] = 0;
							blurBs[finalIndex] = 0;
							blurAlphas[finalIndex] = 0;
						}
					}
				}
			}
			else
			{
				for(int sy = 0; sy < bluredHeight; sy++)
				{
					for(int sx = 0; sx < bluredWidth; sx++)
					{
						int x = sx - bluredCenterX;
						int y = sy - bluredCenterY;

						int tx = x * sourceWidth / orgWidth;
						int ty = y * sourceHeight / orgHeight;

						int cx = tx + sourceCenterX;
						int cy = ty + sourceCenterY;

						long sumR = 0;
						long sumG = 0;
						long sumB = 0;
						long sumPower = 0;
						long sumA = 0;

						long sumAlpha;
						if(this.IsBlurKeepingSourceAlpha)
						{
							sumAlpha = -1;
						}
						else
						{
							sumAlpha = 0;
						}

						// This branch averages hue, saturation and brightness instead of RGB,
						// storing them ×255 in the sumR/G/B accumulators. hueFirst stays -1 until
						// the first coloured sample sets the reference hue.
						float hueFirst = -1;

						for(int offsetIndex = 0;
							offsetIndex < halfOffsetCount; offsetIndex++)
						{
							int offsetRotedIndex = offsetIndex + halfOffsetMiddle;
							if(offsetRotedIndex >= halfOffsetCount)
							{
								offsetRotedIndex -= halfOffsetCount;
							}

							int sourceX = cx + offsetX[offsetRotedIndex];
							int sourceY = cy + offsetY[offsetRotedIndex];

							int blurPower = offsetPowers[offsetRotedIndex];

							if(sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
							{
								int sourceIndex = sourceX + sourceY * sourceWidth;
								
								byte alpha = originalAlphas[sourceIndex];
								
								if(alpha > 0)
								{
									if(blurOverlayAlphaReverse > 0)
									{
										int blurPower2 = blurPower * alpha / 255;

										HSBColor hsb = new HSBColor(
											new Color(
												originalRs[sourceIndex] / 255.0f,
												originalGs[sourceIndex] / 255.0f,
												originalBs[sourceIndex] / 255.0f));

										// Hue is shifted up by 1 and then unwrapped against the
										// first sample, so averaging goes the short way round. A
										// first hue of 0.95 (1.95) and a later 0.05 (1.05) makes
										// the later one 2.05; their average of about 2.0 comes
										// back near 0/1 below instead of landing at 0.5.
										float hue = hsb.h + 1.0f;

										if(hueFirst < 0)	hueFirst = hue;

										if(hue > hueFirst)
										{
											if(hue > hueFirst + 0.5f)	hue -= 1;
										}
										else
										{
											if(hue < hueFirst - 0.5f)	hue += 1;
										}

										sumR += (int)(hue * 255.0f) * blurPower2;
										sumG += (int)(hsb.s * 255.0f) * blurPower2;
										sumB += (int)(hsb.b * 255.0f) * blurPower2;
										sumPower += blurPower2;
									}

									if(!this.IsBlurKeepingSourceAlpha)
									{
										sumAlpha += alpha * blurPower;
									}
									else if(sumAlpha < 0)
									{
										sumAlpha = alpha;
									}
								}
							}

							sumA += blurPower;
						}

						int finalIndex = sx + sy * bluredWidth;

						if(sumA > 0 && sumAlpha > 0f)
						{
							if(sumPower > 0)
							{								
								sumR /= sumPower;
								sumG /= sumPower;
								sumB /= sumPower;
							}

							if(!this.IsBlurKeepingSourceAlpha)
							{
								sumAlpha /= sumA;
							}

							float hueBlur = sumR / 255.0f;
							float satBlur = sumG / 255.0f;
							float valBlur = sumB / 255.0f;

							// Undoes the +1 shift and wraps by one turn when the hue falls outside
							// [0, 1).
							hueBlur -= 1.0f;
							if(hueBlur >= 1.0f)
							{
								hueBlur -= 1.0f;
							}
							else if(hueBlur < 0)
							{
								hueBlur += 1.0f;
							}

							HSBColor hsb = new HSBColor(hueBlur, satBlur, valBlur);
							Color rgb = hsb.ToColor();

							int tempR = (int)(rgb.r * 255.0f);
							int tempG = (int)(rgb.g * 255.0f);
							int tempB = (int)(rgb.b * 255.0f);

							// The RGB overlay and then the HSB overlay are applied here the same
							// way as in the RGB branch.
							if(blurOverlayAlphaReverse < 255)
							{
								tempR = tempR * blurOverlayAlphaReverse / 255 + blurOverlayR;
								if(tempR > 255)	tempR = 255;

								tempG = tempG * blurOverlayAlphaReverse / 255 + blurOverlayG;
								if(tempG > 255)	tempG = 255;

								tempB = tempB * blurOverlayAlphaReverse / 255 + blurOverlayB;
								if(tempB > 255)	tempB = 255;
							}

							if(this.BlurOverlayHSB.a > 0)
							{
								HSBColor originalColorHSB = new HSBColor(new Color((float)tempR / 255.0f, (float)tempG / 255.0f, (float)tempB / 255.0f));

								Color targetColor = HSBColor.Add(originalColorHSB, this.BlurOverlayHSB).ToColor();

								tempR = (int)(targetColor.r * 255.0f);
								tempG = (int)(targetColor.g * 255.0f);
								tempB = (int)(targetColor.b * 255.0f);
							}

							blurRs[finalIndex] = (byte)tempR;
							blurGs[finalIndex] = (byte)tempG;
							blurBs[finalIndex] = (byte)tempB;
							blurAlphas[finalIndex] = (byte)sumAlpha;
						}
						else
						{
							blurRs[finalIndex] = 0;
							blurGs[finalIndex] = 0;
							blurBs[finalIndex] = 0;
							blurAlphas[finalIndex] = 0;
						}
					}
				}
			}

			// Copies the blurred area into its centred place in the output; padding pixels keep
			// the default Color32, which is transparent black.
			for(int targetY = bluredMinY; targetY < bluredMaxY; targetY++)
			{
				for(int targetX = bluredMinX; targetX < bluredMaxX; targetX++)
				{
					int originalIndex = targetX + targetY * blurTextureWidth;
					int blurIndex = (targetX - bluredMinX) + (targetY - bluredMinY) * bluredWidth;

					blurPixels[originalIndex] = new Color32()
					{
						r = blurRs[blurIndex],
						g = blurGs[blurIndex],
						b = blurBs[blurIndex],
						a = blurAlphas[blurIndex]
					};
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false so callers can return its result directly. A null or empty message is
		/// replaced by a generic text before logging.
		/// </summary>
		public bool ErrorOnRegenerateBlurTexture(bool isExitedWithLog, string message)
		{
			if(isExitedWithLog)
			{
				if(string.IsNullOrEmpty(message))		message = "Error happened!";

				Debug.Log("GENERAGE BLUR:" + message);
			}

			return false;
		}
	}
}
