/*
 * Starts one hosted page per test on its own port and wraps its text commands in helpers. The
 * constructor returns only once the media element reports Stopped. Show picks one value out of the
 * show output, WaitFor and WaitUntil poll such values, and Picture decodes the image file whose
 * path show reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SilverlightHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlarix.MediaKit.Sample.Tests
{
    // The page as the host starts it, driven by the host's commands; each session has its own port.
    internal sealed class PageSession : IDisposable
    {
        /// <summary>
        /// Each session takes the next value, so the first gets 18081 and no two sessions in a run
        /// share a port.
        /// </summary>
        private static int _lastPort = 18080;

        internal PageSession(string audioOutputFile = null)
        {
            Port = Interlocked.Increment(ref _lastPort);
            Plugin = new Plugin(Port, audioOutputFile);
            WaitFor("mediaElement", state => state == "Stopped");
        }

        internal int Port { get; }

        internal Plugin Plugin { get; }

        internal string Execute(string command, string typedLine = null)
        {
            // Console input is replaced before every command, so any line the command reads comes
            // from typedLine, or from empty input when none is given.
            Console.SetIn(new StringReader(typedLine ?? String.Empty));
            return Plugin.Execute(command);
        }

        internal string Show(string name)
        {
            string prefix = name + ": ";
            // For a line "nameTextBlock: dts.mp3" this returns "dts.mp3"; the ": " in the prefix
            // stops one name matching a longer one, and First throws when the name is absent.
            return Execute("show").Split('\n').Select(line => line.TrimEnd('\r')).First(line => line.StartsWith(prefix)).Substring(prefix.Length);
        }

        internal string WaitFor(string name, Func<string, bool> condition)
        {
            string shown = null;
            WaitUntil(() => condition(shown = Show(name)), () => name + " stayed " + shown);
            return shown;
        }

        internal void WaitUntil(Func<bool> condition, Func<string> failure = null)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked first, so one that already holds returns at once;
                // otherwise it is polled every 20 ms and fails after ten seconds.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), failure?.Invoke());
                Thread.Sleep(20);
            }
        }

        // The RGB of each pixel of outputImage, from the picture that show writes.
        internal int[] Picture()
        {
            byte[] picture = File.ReadAllBytes(Show("outputImage"));
            // The header runs to the first newline, then every three bytes form one pixel, such as
            // 00 7F FF giving 0x007FFF; a trailing partial pixel is dropped.
            int header = Array.IndexOf(picture, (byte)'\n') + 1;
            return Enumerable.Range(0, (picture.Length - header) / 3)
                .Select(pixel => (picture[header + 3 * pixel] << 16) | (picture[header + 3 * pixel + 1] << 8) | picture[header + 3 * pixel + 2]).ToArray();
        }

        internal int LitPixels()
        {
            return Picture().Count(pixel => pixel != 0);
        }

        public void Dispose()
        {
            Plugin.Dispose();
        }
    }
}
