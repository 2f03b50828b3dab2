namespace Renlarix.MediaKit.Sample.Utilities
{
    public static class FourierTransform
    {
        /// <summary>
        /// The band frequencies, in Hz, that PeakMeter reports a level for.
        /// </summary>
        internal static int[] MeterFrequencies { get; private set; }

        public static void SetMeterFrequencies(int[] frequencies)
        {
            MeterFrequencies = frequencies;
        }
    }
}
