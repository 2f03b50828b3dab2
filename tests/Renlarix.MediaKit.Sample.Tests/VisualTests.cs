/*
 * Checks the page's visuals through a live session and calls the peak meter directly on made-up
 * samples.
 */
using System;
using System.Linq;
using System.Threading;
using Renlarix.MediaKit.Sample.Utilities;
using Xunit;

namespace Renlarix.MediaKit.Sample.Tests
{
    public class VisualTests
    {
        [Fact]
        public void EachVisualDrawsNoneClearsAndFadeKeepsPartOfTheLastFrame()
        {
            using (PageSession page = new PageSession())
            {
                page.Execute("click toggleButton");
                page.WaitFor("mediaElement", state => state == "Playing");
                // Each listed visual must light more than 1000 pixels within the wait; visual 0 is
                // None and visual 2 is tested further down.
                foreach (int visual in new[] { 1, 3, 4, 5 })
                {
                    page.Execute("select visualComboBox " + visual);
                    page.WaitUntil(() => page.LitPixels() > 1000, () => "visual " + visual + " drew nothing");
                }
                // After the last visual in the loop, fftScanHUD shows empty text and peakMeterHUD
                // is collapsed.
                Assert.Equal(String.Empty, page.Show("fftScanHUD"));
                Assert.Equal("Collapsed", page.Show("peakMeterHUD"));

                // The page posts each render twice over, so None is chosen once the renders of
                // the last buffers are done.
                page.Execute("click toggleButton");
                Thread.Sleep(200);
                page.Execute("select visualComboBox 0");
                // Choosing None clears the picture at once and collapses fftScanHUD.
                Assert.Equal(0, page.LitPixels());
                Assert.Equal("Collapsed", page.Show("fftScanHUD"));

                // The playback is sought back to the start, visual 2 is chosen, and play resumes
                // so that a fresh trace is drawn.
                page.Execute("drag positionSlider 0");
                page.Execute("select visualComboBox 2");
                page.Execute("click toggleButton");
                Thread.Sleep(300);
                // The lit pixel count without the effect is the baseline that the faded count must
                // exceed twice over.
                int trace = page.LitPixels();
                page.Execute("click enableClearEffectCheckBox");
                Thread.Sleep(300);
                // The traces in neither of the oscilloscope's two colours are the faded ones.
                int faded = page.Picture().Count(pixel => pixel != 0 && pixel != 0x007FFF && pixel != 0x00FF00);
                Assert.True(faded > 2 * trace, faded + " faded pixels beside a trace of " + trace);
            }
        }

        [Fact]
        public void PeakMeterLevelsFollowTheTone()
        {
            // A half-scale 1000 Hz tone on both channels, and silence.
            short[] tone = Enumerable.Range(0, 1024).Select(index => (short)(16384 * Math.Sin(2 * Math.PI * 1000 * (index / 2) / 44100.0))).ToArray();
            // The meter frequencies are set through a static call, so they apply to every
            // CalculateFrequencies call that follows, one level per frequency.
            FourierTransform.SetMeterFrequencies(new[] { 1000, 8000, 16000 });

            byte[] levels = PeakMeter.CalculateFrequencies(tone, 44100);
            Assert.InRange(levels[0], 200, 255);
            Assert.InRange(levels[1], 0, 50);
            Assert.Equal(new byte[3], PeakMeter.CalculateFrequencies(new short[1024], 44100));
            // At a rate of 22050, whose half is 11025, the 16000 Hz band is expected to read zero.
            Assert.Equal(0, PeakMeter.CalculateFrequencies(tone, 22050)[2]);
        }
    }
}
