// Stand-in for the TextureScale helper script (global namespace, TextureScale.Bilinear): resizes a texture in place,
// each new pixel blended bilinearly from the four old pixels around its centre.

using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] target = new Color[newWidth * newHeight];

        for (int y = 0; y < newHeight; y++)
        {
            float sy = Mathf.Clamp((y + 0.5f) * height / newHeight - 0.5f, 0f, height - 1);
            int y0 = (int)sy;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float fy = sy - y0;

            for (int x = 0; x < newWidth; x++)
            {
                float sx = Mathf.Clamp((x + 0.5f) * width / newWidth - 0.5f, 0f, width - 1);
                int x0 = (int)sx;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float fx = sx - x0;

                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
                target[y * newWidth + x] = Color.Lerp(bottom, top, fy);
            }
        }

        tex.Resize(newWidth, newHeight);
        tex.SetPixels(target);
        tex.Apply();
    }
}
