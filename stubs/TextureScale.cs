// Stand-in for the TextureScale helper script (global TextureScale): resamples a texture's pixels
// to a new size with bilinear filtering.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] result = new Color[newWidth * newHeight];
        if (width > 0 && height > 0 && source.Length >= width * height)
        {
            // Pixel centres map onto each other so that the corners stay the corners.
            float stepX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
            float stepY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;
            for (int y = 0; y < newHeight; y++)
            {
                float sy = y * stepY;
                int y0 = (int)sy;
                int y1 = y0 + 1 < height ? y0 + 1 : y0;
                float fy = sy - y0;
                for (int x = 0; x < newWidth; x++)
                {
                    float sx = x * stepX;
                    int x0 = (int)sx;
                    int x1 = x0 + 1 < width ? x0 + 1 : x0;
                    float fx = sx - x0;
                    Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
                    Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
                    result[y * newWidth + x] = Color.Lerp(bottom, top, fy);
                }
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }
}
