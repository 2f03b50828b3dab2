/*
 * Each test starts its own page session and drives it with click, set, drag and select commands,
 * reading results back through show. The tests cover start-up, loading from a file or a URL, play,
 * pause and stop, seeking, download progress, the end of the clip and a file that fails to load.
 * Fixed sleeps check that nothing changes, and WaitFor checks that something does.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Renlarix.MediaKit.Sample.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Copies the bundled dts.mp3 under a new name, overwriting any earlier copy, so the page
        /// shows a name that differs from the default; the returned path serves as the typed line.
        /// </summary>
        private static string CopyOfDts(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "dts.mp3"), path, true);
            return path;
        }

        [Fact]
        public void StartShowsVersionsAndLoadsDtsFromTheSite()
        {
            using (PageSession page = new PageSession())
            {
                Assert.Matches(@"^demo: .*1\.0\.0\.0 \| mediakit: .*1\.0\.0\.0$", page.Show("versionTextBlock"));
                Assert.Equal("dts.mp3", page.Show("nameTextBlock"));
                Assert.Equal("00:03", page.Show("durationTextBlock"));
                Assert.Equal("4", page.Show("toggleButton"));
            }
        }

        [Fact]
        public void OpenFileLoadsTheChosenFileAndAnEmptyLineCancels()
        {
            using (PageSession page = new PageSession())
            {
                // The path given as the typed line answers the open-file prompt.
                page.Execute("click loadLocalButton", CopyOfDts(Path.GetTempPath(), "chosen.mp3"));
                page.WaitFor("nameTextBlock", name => name == "chosen.mp3");
                // Before the first play, a newly loaded file stays Stopped instead of playing.
                page.WaitFor("mediaElement", state => state == "Stopped");
                Assert.Equal("00:03", page.Show("durationTextBlock"));

                // Empty input cancels, and nothing changes. The fixed sleep gives a wrong load
                // time to show up, because there is no change to wait for.
                page.Execute("click loadLocalButton", "");
                Thread.Sleep(300);
                Assert.Equal("chosen.mp3", page.Show("nameTextBlock"));
                Assert.Equal("Stopped", page.Show("mediaElement"));
            }
        }

        [Fact]
        public void OpenUrlLoadsTheUrlOnOkAndNothingOnCancel()
        {
            // served.mp3 is placed beside dts.mp3, which the URL below expects the page's server
            // to offer.
            CopyOfDts(AppContext.BaseDirectory, "served.mp3");
            using (PageSession page = new PageSession())
            {
                page.Execute("click loadInternetButton");
                // The URL box is filled in beforehand with the address of the default file.
                Assert.Equal("http://localhost:" + page.Port + "/dts.mp3", page.Show("urlTextBox"));
                page.Execute("set urlTextBox http://localhost:" + page.Port + "/served.mp3");
                page.Execute("click cancelButton");
                Thread.Sleep(300);
                Assert.Equal("dts.mp3", page.Show("nameTextBlock"));
                // After Cancel, urlTextBox is missing from the show output altogether.
                Assert.DoesNotContain("urlTextBox", page.Execute("show"));

                // The URL is not set again, yet served.mp3 loads, so the box keeps the address
                // typed before Cancel.
                page.Execute("click loadInternetButton");
                page.Execute("click okButton");
                page.WaitFor("nameTextBlock", name => name == "served.mp3");
                page.WaitFor("mediaElement", state => state == "Stopped");
            }
        }

        [Fact]
        public void PlayPauseAndStopDriveTheToggleTimeAndSlider()
        {
            using (PageSession page = new PageSession())
            {
                page.Execute("click toggleButton");
                Assert.Equal(";", page.WaitFor("toggleButton", glyph => glyph == ";"));
                page.WaitFor("currentTimeTextBlock", time => time == "00:01");
                // The slider's shown value starts with its position, and after one second of play
                // that position starts with "1".
                Assert.StartsWith("1", page.Show("positionSlider"));

                page.Execute("click toggleButton");
                Assert.Equal("4", page.Show("toggleButton"));
                // A paused position must stay the same across half a second.
                string paused = page.Show("positionSlider");
                Thread.Sleep(500);
                Assert.Equal(paused, page.Show("positionSlider"));

                page.Execute("click stopButton");
                Assert.Equal("Stopped", page.Show("mediaElement"));
                page.Execute("click toggleButton");
                string restarted = page.WaitFor("positionSlider", position => position != paused);
                // The first space-separated token of the slider value is its numeric position, so
                // playing after Stop starts below the paused point.
                Assert.True(double.Parse(restarted.Split(' ')[0]) < double.Parse(paused.Split(' ')[0]), restarted);

                // After the first play, a newly loaded file plays by itself.
                page.Execute("click loadLocalButton", CopyOfDts(Path.GetTempPath(), "next.mp3"));
                page.WaitFor("nameTextBlock", name => name == "next.mp3");
                page.WaitFor("mediaElement", state => state == "Playing");
            }
        }

        [Fact]
        public void DraggingThePositionSliderSeeks()
        {
            using (PageSession page = new PageSession())
            {
                page.Execute("click toggleButton");
                page.WaitFor("mediaElement", state => state == "Playing");
                // A drag to 2000 lands at 00:02. The wait only needs the time to leave 00:00, and
                // the assert then pins the exact second.
                page.Execute("drag positionSlider 2000");
                Assert.Equal("00:02", page.WaitFor("currentTimeTextBlock", time => time != "00:00"));
            }
        }

        [Fact]
        public void DownloadProgressReachesOneHundredPercent()
        {
            using (PageSession page = new PageSession())
            {
                // The slider value ends with the download progress as a percentage.
                page.WaitFor("positionSlider", slider => slider.EndsWith("progress 100%"));
            }
        }

        [Fact]
        public void TheEndStopsTheTimerAndClearsAndAFailedFileLeavesThePageWorking()
        {
            using (PageSession page = new PageSession())
            {
                page.Execute("click toggleButton");
                page.WaitFor("mediaElement", state => state == "Playing");
                // Drawing is seen during play first. The end of the clip then leaves the element
                // Paused, not Stopped, with a black picture.
                page.WaitUntil(() => page.LitPixels() > 0);
                page.WaitFor("mediaElement", state => state == "Paused");
                Assert.Equal(0, page.LitPixels());
                // A time that stays the same across 400 ms shows the timer stopped at the end.
                string time = page.Show("currentTimeTextBlock");
                Thread.Sleep(400);
                Assert.Equal(time, page.Show("currentTimeTextBlock"));

                string notAnMp3 = Path.Combine(Path.GetTempPath(), "notes.mp3");
                // A text file named .mp3 still shows its name, but the element ends up Closed.
                File.WriteAllText(notAnMp3, "These are notes, not an MP3.");
                page.Execute("click loadLocalButton", notAnMp3);
                page.WaitFor("nameTextBlock", name => name == "notes.mp3");
                page.WaitFor("mediaElement", state => state == "Closed");

                page.Execute("click loadLocalButton", CopyOfDts(Path.GetTempPath(), "after.mp3"));
                // The page still works after the failure, and because playback has started before,
                // the next file plays by itself.
                page.WaitFor("mediaElement", state => state == "Playing");
            }
        }
    }
}
