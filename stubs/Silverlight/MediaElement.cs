// Stands in for Silverlight's MediaElement. Opening and playing run off the UI thread, and the
// events come on the UI thread's dispatcher. The audio device is silent: it takes each sample at
// the pace of its duration and, given a file, appends the PCM that it plays to it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Playing,
        Paused,
        Stopped
    }

    public class MediaElement : FrameworkElement
    {
        internal static string AudioOutputFile;

        private MediaStreamSource _mediaStreamSource;
        private Uri _source;
        // Each open, play, pause and stop starts a new generation; work of an older one is dropped.
        private volatile int _generation;

        public bool AutoPlay { get; set; } = true;

        public MediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public event EventHandler<RoutedEventArgs> CurrentStateChanged;

        public event EventHandler<RoutedEventArgs> MediaOpened;

        public event EventHandler<RoutedEventArgs> MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Uri Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                Close();
            }
        }

        public void SetSource(MediaStreamSource mediaStreamSource)
        {
            Close();
            _mediaStreamSource = mediaStreamSource;
            int generation = _generation;
            SetState(MediaElementState.Opening);
            Start(() =>
            {
                try
                {
                    IDictionary<MediaSourceAttributesKeys, string> attributes = mediaStreamSource.Open();
                    OnGeneration(generation, () =>
                    {
                        NaturalDuration = new Duration(TimeSpan.FromTicks(long.Parse(attributes[MediaSourceAttributesKeys.Duration])));
                        SetState(MediaElementState.Stopped);
                        MediaOpened?.Invoke(this, new RoutedEventArgs());
                        if (AutoPlay)
                        {
                            Play();
                        }
                    });
                }
                catch (InvalidOperationException exception)
                {
                    OnGeneration(generation, () =>
                    {
                        _mediaStreamSource = null;
                        SetState(MediaElementState.Closed);
                        MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs(exception));
                    });
                }
            });
        }

        public void Play()
        {
            if (CurrentState == MediaElementState.Paused || CurrentState == MediaElementState.Stopped)
            {
                int generation = ++_generation;
                SetState(MediaElementState.Playing);
                MediaStreamSource mediaStreamSource = _mediaStreamSource;
                Start(() => PlayOn(mediaStreamSource, generation));
            }
        }

        public void Pause()
        {
            if (CurrentState == MediaElementState.Playing)
            {
                _generation++;
                SetState(MediaElementState.Paused);
            }
        }

        public void Stop()
        {
            if (CurrentState == MediaElementState.Playing || CurrentState == MediaElementState.Paused)
            {
                _generation++;
                _mediaStreamSource.Seek(0);
                SetState(MediaElementState.Stopped);
            }
        }

        private void Close()
        {
            _generation++;
            _mediaStreamSource?.Close();
            _mediaStreamSource = null;
            SetState(MediaElementState.Closed);
        }

        private void PlayOn(MediaStreamSource mediaStreamSource, int generation)
        {
            Stopwatch clock = Stopwatch.StartNew();
            long played = 0;
            while (generation == _generation)
            {
                MediaStreamSample sample = mediaStreamSource.GetSample();
                if (sample.Stream == null)
                {
                    OnGeneration(generation, () =>
                    {
                        SetState(MediaElementState.Paused);
                        MediaEnded?.Invoke(this, new RoutedEventArgs());
                    });
                    return;
                }

                if (AudioOutputFile != null && generation == _generation)
                {
                    byte[] pcm = new byte[sample.Count];
                    sample.Stream.Position = sample.Offset;
                    sample.Stream.ReadExactly(pcm);
                    using (FileStream output = new FileStream(AudioOutputFile, FileMode.Append))
                    {
                        output.Write(pcm);
                    }
                }

                played += sample.Duration;
                Thread.Sleep(TimeSpan.FromTicks(Math.Max(0, played - clock.Elapsed.Ticks)));
            }
        }

        private void OnGeneration(int generation, Action action)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (generation == _generation)
                {
                    action();
                }
            });
        }

        private static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private void SetState(MediaElementState state)
        {
            if (state != CurrentState)
            {
                CurrentState = state;
                CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
