/*
 * Checks the audio effects in two ways. One test drives the sample page through a PageSession and
 * reads back the raw audio that lands in the output file given to it. The other feeds a 440 Hz
 * sine through PitchShifter.PitchShift buffer by buffer and counts the rising zero crossings in
 * what comes back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Mike.Rules;
using Xunit;

namespace Renlarix.MediaKit.Sample.Tests
{
    public class EffectTests
    {
        // The stereo frames of the last tenth of a second that the audio device played.
        private static short[][] LastFramesPlayed(string audioOutputFile)
        {
            byte[] pcm = File.ReadAllBytes(audioOutputFile);
            // Each frame is 4 bytes, a left and a right 16-bit sample, so 4410 frames are a tenth
            // of a second at 44100 Hz. A 400,000-byte file holds 100,000 frames, and frames 95,590
            // to 99,999 are read.
            return Enumerable.Range(pcm.Length / 4 - 4410, 4410)
                .Select(frame => new[] { BitConverter.ToInt16(pcm, frame * 4), BitConverter.ToInt16(pcm, frame * 4 + 2) }).ToArray();
        }

        [Fact]
        public void TheChosenEffectChangesWhatPlays()
        {
            string audioOutputFile = Path.Combine(Path.GetTempPath(), "effects.pcm");
            // Deleting first keeps the output of an earlier run from being read.
            File.Delete(audioOutputFile);
            using (PageSession page = new PageSession(audioOutputFile))
            {
                page.Execute("set effectSlider 100");
                page.Execute("click toggleButton");
                // The pause lets playback after the change write more than the tenth of a second
                // that is read.
                Thread.Sleep(600);
                short[][] panned = LastFramesPlayed(audioOutputFile);
                Assert.All(panned, frame => Assert.Equal(0, frame[0]));
                Assert.Contains(panned, frame => Math.Abs((int)frame[1]) > 10000);

                page.Execute("select effectsComboBox 0");
                Thread.Sleep(600);
                short[][] unchanged = LastFramesPlayed(audioOutputFile);
                Assert.Contains(unchanged, frame => Math.Abs((int)frame[0]) > 10000);
                Assert.Contains(unchanged, frame => Math.Abs((int)frame[1]) > 10000);
            }
        }

        [Fact]
        public void PitchShiftDoublesAToneFrequency()
        {
            float[] buffer = new float[512];
            int crossings = 0;
            for (int start = 0; start < 512 * 40; start += 512)
            {
                for (int index = 0; index < 512; index++)
                {
                    buffer[index] = 0.5F * (float)Math.Sin(2 * Math.PI * 440 * (start + index) / 44100.0);
                }
                PitchShifter.PitchShift(2.0F, 512, 1024, 4, 44100, buffer);
                // Only the last ten of the forty buffers are counted, and a crossing between the
                // last sample of one buffer and the first of the next is not counted.
                if (start >= 512 * 30)
                {
                    crossings += Enumerable.Range(1, 511).Count(index => buffer[index - 1] < 0 && buffer[index] >= 0);
                }
            }

            // Ten buffers of 512 frames hold 51 cycles of 440 Hz, and 102 of 880 Hz.
            Assert.InRange(crossings, 95, 109);
        }
    }
}
