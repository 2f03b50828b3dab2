// Stands in for Silverlight's brushes, transforms, shapes and WriteableBitmap. WriteableBitmap keeps
// its picture in Pixels (premultiplied ARGB ints, as in Silverlight); the host writes it out.
using System.Windows.Media;
using System.Windows.Shapes;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class MatrixTransform : Transform
    {
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : ImageSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; }

        public int PixelHeight { get; }

        public int[] Pixels { get; }

        // Nothing is on a screen to refresh: the host reads Pixels when asked to show the page.
        public void Invalidate()
        {
        }

        // Draws the element from the top left corner; the only element rendered is a filled
        // rectangle, blended over the pixels by its brush's alpha.
        public void Render(UIElement element, Transform transform)
        {
            Rectangle rectangle = (Rectangle)element;
            Color color = ((SolidColorBrush)rectangle.Fill).Color;
            int[] source = { color.B, color.G, color.R, 255 };
            int width = Math.Min(PixelWidth, (int)rectangle.Width);
            int height = Math.Min(PixelHeight, (int)rectangle.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * PixelWidth + x;
                    int blended = 0;
                    for (int channelIndex = 0; channelIndex < 4; channelIndex++)
                    {
                        int channel = (Pixels[index] >> (channelIndex * 8)) & 255;
                        blended |= (channel + (source[channelIndex] - channel) * color.A / 255) << (channelIndex * 8);
                    }
                    Pixels[index] = blended;
                }
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}
