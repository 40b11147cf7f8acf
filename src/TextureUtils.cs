/*
 * Scales a texture by bilinear sampling on the CPU, reading every source pixel once and writing
 * the result with a single SetPixels call.
 */
using System;
using UnityEngine;

namespace ColoringLuna
{
    public static class TextureUtils
    {
        public enum ImageFilterMode
        {
            Biliner
        }

        /// <summary>
        /// A new texture of the source's size times scale, each pixel sampled bilinearly at its centre.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D source, ImageFilterMode filterMode, float scale)
        {
            // Sizes are truncated, so a 5x5 source at scale 0.5 becomes 2x2.
            var result = new Texture2D((int)(source.width * scale), (int)(source.height * scale));
            Color[] src = source.GetPixels();
            var dst = new Color[result.width * result.height];
            for (int y = 0; y < result.height; y++)
            {
                // Maps the centre of result row y back into source space and clamps it to the
                // first and last rows. At scale 0.5, y 0 gives v = 0.5, halfway between rows 0 and
                // 1.
                float v = Math.Clamp((y + 0.5f) / scale - 0.5f, 0, source.height - 1);
                // y1 is held at the last row, so the edge row pairs with itself instead of
                // indexing past the array.
                int y0 = (int)v, y1 = Math.Min(y0 + 1, source.height - 1);
                for (int x = 0; x < result.width; x++)
                {
                    float u = Math.Clamp((x + 0.5f) / scale - 0.5f, 0, source.width - 1);
                    int x0 = (int)u, x1 = Math.Min(x0 + 1, source.width - 1);
                    // u - x0 weights the right neighbour, and v - y0 below weights the upper row.
                    Color bottom = Lerp(src[y0 * source.width + x0], src[y0 * source.width + x1], u - x0);
                    Color top = Lerp(src[y1 * source.width + x0], src[y1 * source.width + x1], u - x0);
                    dst[y * result.width + x] = Lerp(bottom, top, v - y0);
                }
            }

            result.SetPixels(dst);
            return result;
        }

        private static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
