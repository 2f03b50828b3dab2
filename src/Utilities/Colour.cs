namespace Renlarix.MediaKit.Sample.Utilities
{
    public static class Colour
    {
        /// <summary>
        /// Packs a colour into the ARGB int that WriteableBitmap.Pixels holds.
        /// </summary>
        public static int BuildColour(byte alpha, byte red, byte green, byte blue)
        {
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }
    }
}
