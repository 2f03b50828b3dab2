// Replaces the outside drawing library's WriteableBitmap extensions, written from the page's calls:
// each writes the Pixels array, and points outside the bitmap are left out.
using System;
using System.Windows.Media.Imaging;

namespace Schulte.Silverlight.Graphics
{
    public static class WriteableBitmapExtensions
    {
        public static void SetPixel(this WriteableBitmap bitmap, int x, int y, int colour)
        {
            if (x >= 0 && y >= 0 && x < bitmap.PixelWidth && y < bitmap.PixelHeight)
            {
                bitmap.Pixels[y * bitmap.PixelWidth + x] = colour;
            }
        }

        public static void SetPixel(this WriteableBitmap bitmap, int x, int y, byte red, byte green, byte blue)
        {
            bitmap.SetPixel(x, y, (255 << 24) | (red << 16) | (green << 8) | blue);
        }

        /// <summary>
        /// Draws a line from (x1, y1) to (x2, y2), both ends included.
        /// </summary>
        public static void DrawLine(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, int colour)
        {
            int steps = Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            for (int step = 0; step <= steps; step++)
            {
                double fraction = steps == 0 ? 0 : (double)step / steps;
                bitmap.SetPixel((int)Math.Round(x1 + (x2 - x1) * fraction), (int)Math.Round(y1 + (y2 - y1) * fraction), colour);
            }
        }

        /// <summary>
        /// Fills the rectangle from (x1, y1) up to, not including, (x2, y2).
        /// </summary>
        public static void DrawFilledRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, int colour)
        {
            for (int y = y1; y < y2; y++)
            {
                for (int x = x1; x < x2; x++)
                {
                    bitmap.SetPixel(x, y, colour);
                }
            }
        }
    }
}
