/*
 * Copies a region of one texture into a region of another: both are unpacked into [x, y] arrays,
 * destination pixels are overwritten, and the whole destination is written back.
 */
using UnityEngine;

public static class Blit {
    public static void Perform(Texture2D source, Rect sourcerect, Texture2D dest, Rect destrect)
    {
        Color[,] sourcepixels = GetPixelArray(source);
        Color[,] destpixels = GetPixelArray(dest);

        // Both rects are fractions of their texture's size, and the far end is exclusive: xMin
        // 0 to xMax 0.5 on a 100-pixel-wide texture covers columns 0 through 49.
        for (int i = Mathf.RoundToInt(destrect.xMin * dest.width); i < Mathf.RoundToInt(destrect.xMax * dest.width); i++)
        {
            for (int j = Mathf.RoundToInt(destrect.yMin * dest.height); j < Mathf.RoundToInt(destrect.yMax * dest.height); j++)
            {
                // Maps the pixel's centre back through the ratio of rect sizes and takes the source
                // pixel it falls in.
                int sourceindexx = Mathf.FloorToInt((sourcerect.xMin+((i+0.5f)/dest.width-destrect.xMin)*sourcerect.width/destrect.width)*source.width); 
                int sourceindexy = Mathf.FloorToInt((sourcerect.yMin+((j+0.5f)/dest.height-destrect.yMin)*sourcerect.height/destrect.height)*source.height);
                destpixels[i  , j] = sourcepixels[sourceindexx, sourceindexy];
            }
        }

        SetPixelArray(dest, destpixels);
    }

    static Color[,] GetPixelArray(Texture2D source) {

        Color[,] result = new Color[source.width, source.height];

        Color[] pixels = source.GetPixels();

        for (int i = 0; i < pixels.Length; i++)
        {
            // GetPixels runs row by row, so with width 4 entry 6 lands at x 2, y 1.
            result[i % source.width, i / source.width] = pixels[i];
        }

        return result;
    }

    static void SetPixelArray(Texture2D target, Color[,] pixels) {
        Color[] result = new Color[target.width * target.height];

        for (int i = 0; i < pixels.GetLength(0); i++)
        {
            for (int j = 0; j < pixels.GetLength(1); j++)
            {
                result[i + j * target.width] = pixels[i, j];
            }
        }


        // SetPixels updates only the CPU copy; the texture needs Apply before the change is drawn.
        target.SetPixels(result);
    }
}
