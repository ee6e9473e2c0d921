// Stand-in for KeyJ's NanoJPEG port (KeyJ.NanoJPEG, KeyJ.nj_result_t) with its Color32 output: decodes JPEG bytes through
// StbImageSharp into Color32 pixels in Unity's order (bottom row first, as Texture2D.GetPixels32 gives them), into the
// buffer given by njUseColor32Pixels when it is big enough, else into a new one.

namespace KeyJ
{
    using System;

    using StbImageSharp;
    using UnityEngine;

    public enum nj_result_t
    {
        NJ_OK = 0,
        NJ_NO_JPEG,
        NJ_UNSUPPORTED,
        NJ_OUT_OF_MEM,
        NJ_INTERNAL_ERR,
        NJ_SYNTAX_ERROR,
    }

    public class NanoJPEG
    {
        private Color32[] mPixels;
        private int mWidth;
        private int mHeight;

        public void njInit()
        {
            mPixels = null;
            mWidth = 0;
            mHeight = 0;
        }

        public void njUseColor32Pixels(Color32[] pixels)
        {
            mPixels = pixels;
        }

        public nj_result_t njDecode(byte[] jpeg)
        {
            if (jpeg == null || jpeg.Length < 2 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
            {
                return nj_result_t.NJ_NO_JPEG;
            }

            ImageResult image;
            try
            {
                // Progressive JPEGs decode here through StbImageSharp, while NanoJPEG itself
                // returns NJ_UNSUPPORTED for them.
                image = ImageResult.FromMemory(jpeg, ColorComponents.RedGreenBlue);
            }
            catch (Exception)
            {
                return nj_result_t.NJ_SYNTAX_ERROR;
            }

            int width = image.Width;
            int height = image.Height;
            byte[] data = image.Data;

            if (mPixels == null || mPixels.Length < width * height)
            {
                mPixels = new Color32[width * height];
            }

            for (int y = 0; y < height; y++)
            {
                int source = y * width * 3;
                int target = (height - 1 - y) * width;

                for (int x = 0; x < width; x++, source += 3)
                {
                    mPixels[target + x] = new Color32(data[source], data[source + 1], data[source + 2], 255);
                }
            }

            mWidth = width;
            mHeight = height;
            return nj_result_t.NJ_OK;
        }

        public int njGetWidth()
        {
            return mWidth;
        }

        public int njGetHeight()
        {
            return mHeight;
        }

        public Color32[] njGetColor32Pixels()
        {
            return mPixels;
        }
    }
}
