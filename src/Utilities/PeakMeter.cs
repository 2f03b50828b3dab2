using System;
using NAudio.Dsp;

namespace Renlarix.MediaKit.Sample.Utilities
{
    public static class PeakMeter
    {
        // The frames are zero-padded to 4096 points, so the spectrum can be read at each band's own
        // frequency rather than at the nearest of a few coarse bins.
        private const int TransformExponent = 12;
        private const int TransformLength = 1 << TransformExponent;
        // The levels 0 to 255 span this many decibels below a full-scale tone.
        private const double DecibelRange = 60.0;

        /// <summary>
        /// Returns a level, 0 to 255, for each meter frequency, from the spectrum of the buffer's
        /// stereo frames mixed to mono.
        /// </summary>
        public static byte[] CalculateFrequencies(short[] samples, int samplesPerSecond)
        {
            int frameCount = samples.Length / 2;
            Complex[] spectrum = new Complex[TransformLength];
            for (int frame = 0; frame < frameCount; frame++)
            {
                double mono = (samples[2 * frame] + samples[2 * frame + 1]) / 65536.0;
                spectrum[frame].X = (float)(mono * FastFourierTransform.HannWindow(frame, frameCount));
            }
            FastFourierTransform.FFT(true, TransformExponent, spectrum);

            // The transform divides by its length, the window halves a tone and the negative
            // frequencies take the other half of it.
            double fullScale = frameCount / 4.0 / TransformLength;
            int[] frequencies = FourierTransform.MeterFrequencies;
            byte[] levels = new byte[frequencies.Length];
            for (int band = 0; band < frequencies.Length; band++)
            {
                if (frequencies[band] * 2 < samplesPerSecond)
                {
                    Complex bin = spectrum[(int)Math.Round((double)frequencies[band] * TransformLength / samplesPerSecond)];
                    double decibels = 20 * Math.Log10(Math.Sqrt(bin.X * bin.X + bin.Y * bin.Y) / fullScale);
                    levels[band] = (byte)Math.Clamp((decibels + DecibelRange) * 255 / DecibelRange, 0, 255);
                }
            }

            return levels;
        }
    }
}
