/*
 * Tests the raw MP3 media stream source and SeekableStream. The playback tests give a MediaElement
 * its own dispatcher thread and hand it a source through BeginInvoke, as the UI thread would. They
 * then wait for its events through TaskCompletionSource objects with time limits. The
 * SeekableStream tests feed it through an anonymous pipe, so the test decides when bytes arrive
 * and when the download ends.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Renlarix.MediaKit.IO;
using Xunit;

namespace Renlarix.MediaKit.Sample.Tests
{
    public class MediaKitTests
    {
        private static MediaElement MediaElementOnItsOwnUIThread()
        {
            // The new dispatcher becomes Dispatcher.Current, and an element created after it takes
            // that dispatcher, so it has to be made before the element.
            Dispatcher dispatcher = new Dispatcher();
            new Thread(dispatcher.Run) { IsBackground = true }.Start();
            return new MediaElement();
        }

        private static RawMP3MediaStreamSource SourceOf(string path)
        {
            // SeekableStream is given the file's length as its total size, which the tests below
            // show it uses when seeking from the end.
            return new RawMP3MediaStreamSource(new SeekableStream(File.OpenRead(path), new FileInfo(path).Length));
        }

        [Fact]
        public void DtsOpensPlaysThroughThePreProcessorSeeksAndEnds()
        {
            MediaElement mediaElement = MediaElementOnItsOwnUIThread();
            RawMP3MediaStreamSource source = SourceOf(Path.Combine(AppContext.BaseDirectory, "dts.mp3"));
            TaskCompletionSource<TimeSpan> opened = new TaskCompletionSource<TimeSpan>();
            TaskCompletionSource ended = new TaskCompletionSource();
            // Buffers come in on another thread while the test thread reads them, hence the
            // concurrent queue.
            ConcurrentQueue<short[]> buffers = new ConcurrentQueue<short[]>();
            mediaElement.MediaOpened += (sender, e) => opened.SetResult(mediaElement.NaturalDuration.TimeSpan);
            mediaElement.MediaEnded += (sender, e) => ended.SetResult();
            source.SampleReady += (sender, samples) => buffers.Enqueue(samples);
            // The pre-processor marks the first sample of each buffer as 0x1234.
            source.SetAudioPreProcessor(rawSamples => { rawSamples[0] = 0x34; rawSamples[1] = 0x12; });

            mediaElement.Dispatcher.BeginInvoke(() => mediaElement.SetSource(source));

            Assert.True(opened.Task.Wait(5000));
            Assert.Equal(TimeSpan.FromSeconds(3), opened.Task.Result);
            Assert.True(SpinWait.SpinUntil(() => buffers.Count >= 10, 5000));
            Assert.All(buffers, samples => Assert.Equal(1024, samples.Length));
            // The bytes 0x34 then 0x12 read as one little-endian 16-bit sample give 0x1234. So the
            // pre-processor has run on the raw bytes before they became the buffers that
            // SampleReady passes on.
            Assert.All(buffers, samples => Assert.Equal(0x1234, samples[0]));
            // A non-zero sample after the first shows that the buffers carry decoded audio and not
            // only the mark.
            Assert.Contains(buffers, samples => samples.Skip(1).Any(sample => sample != 0));

            source.Position = TimeSpan.FromSeconds(2.5);
            Assert.InRange(source.Position.TotalSeconds, 2.4, 2.6);
            // After the seek to 2.5 s about half a second is left, so the end is expected within
            // 1.5 s, and afterwards the element stands Paused rather than Closed.
            Assert.True(ended.Task.Wait(1500));
            Assert.Equal(MediaElementState.Paused, mediaElement.CurrentState);
        }

        [Fact]
        public void AFileThatIsNoMp3GivesMediaFailed()
        {
            string path = Path.Combine(Path.GetTempPath(), "text.mp3");
            File.WriteAllText(path, "Only text.");
            MediaElement mediaElement = MediaElementOnItsOwnUIThread();
            TaskCompletionSource<ExceptionRoutedEventArgs> failed = new TaskCompletionSource<ExceptionRoutedEventArgs>();
            mediaElement.MediaFailed += (sender, e) => failed.SetResult(e);

            mediaElement.Dispatcher.BeginInvoke(() => mediaElement.SetSource(SourceOf(path)));

            Assert.True(failed.Task.Wait(5000));
            Assert.NotNull(failed.Task.Result.ErrorException);
            Assert.Equal(MediaElementState.Closed, mediaElement.CurrentState);
        }

        [Fact]
        public void SeekableStreamReadWaitsForItsBytesAndSeeksAnywhere()
        {
            byte[] content = Enumerable.Range(0, 200).Select(value => (byte)value).ToArray();
            using (AnonymousPipeServerStream download = new AnonymousPipeServerStream(PipeDirection.Out))
            using (SeekableStream stream = new SeekableStream(new AnonymousPipeClientStream(PipeDirection.In, download.ClientSafePipeHandle), 200))
            {
                download.Write(content, 0, 100);
                // Only 100 of the 200 bytes have arrived, so the read at 150 has to wait; the 300
                // ms only show that it has not yet returned.
                stream.Position = 150;
                byte[] buffer = new byte[50];
                Task<int> read = Task.Run(() => stream.Read(buffer, 0, 50));
                Assert.False(read.Wait(300));

                download.Write(content, 100, 100);
                Assert.True(read.Wait(5000));
                Assert.Equal(50, read.Result);
                Assert.Equal(content.Skip(150), buffer);

                // Seeking 10 before the end of the declared 200 bytes gives 190, and a read of 50
                // then returns just the 10 that are left.
                Assert.Equal(190, stream.Seek(-10, SeekOrigin.End));
                Assert.Equal(10, stream.Read(buffer, 0, 50));
                // Going back 180 from 200 gives 20. A pipe cannot go back, so reading bytes 20 to
                // 49 again shows that the stream keeps the bytes it has already received.
                Assert.Equal(20, stream.Seek(-180, SeekOrigin.Current));
                Assert.Equal(30, stream.Read(buffer, 0, 30));
                Assert.Equal(content.Skip(20).Take(30), buffer.Take(30));
            }
        }

        [Fact]
        public void SeekableStreamReadEndsWithASourceThatEndsEarly()
        {
            using (AnonymousPipeServerStream download = new AnonymousPipeServerStream(PipeDirection.Out))
            using (SeekableStream stream = new SeekableStream(new AnonymousPipeClientStream(PipeDirection.In, download.ClientSafePipeHandle), 200))
            {
                download.Write(new byte[] { 1, 2, 3 }, 0, 3);
                Task<int> read = Task.Run(() => stream.Read(new byte[10], 0, 10));
                Assert.False(read.Wait(300));
                // Closing the writing end ends the source after 3 of the declared 200 bytes, and
                // the waiting read then returns those 3 instead of waiting on.
                download.Dispose();
                Assert.True(read.Wait(5000));
                Assert.Equal(3, read.Result);
            }
        }
    }
}
