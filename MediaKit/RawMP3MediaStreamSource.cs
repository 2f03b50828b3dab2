using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using NLayer;
using Renlarix.MediaKit.Delegates;
using Renlarix.MediaKit.IO;

namespace Renlarix.MediaKit
{
    /// <summary>
    /// Decodes an MP3 into 16-bit PCM for a MediaElement, handing each buffer of raw samples to an
    /// audio pre-processor before it plays and to SampleReady for visualisation.
    /// </summary>
    public class RawMP3MediaStreamSource : MediaStreamSource, IRawMediaStreamSource
    {
        // The page's visualisations are written for buffers of 1024 shorts.
        private const int SamplesPerBuffer = 1024;

        private static readonly Dictionary<MediaSampleAttributeKeys, string> _noSampleAttributes = new Dictionary<MediaSampleAttributeKeys, string>();

        private readonly SeekableStream _seekableStream;
        private readonly object _decoderLock = new object();
        private MpegFile _decoder;
        private MediaStreamDescription _streamDescription;
        private AudioPreProcessorDelegate _audioPreProcessor;
        private int _channels;

        public event SampleReadyDelegate SampleReady;

        public event DownloadProgressChangedDelegate DownloadProgressChanged;

        public RawMP3MediaStreamSource(SeekableStream seekableStream)
        {
            _seekableStream = seekableStream;
            _seekableStream.DownloadProgressChanged += (sender, downloadProgress) => DownloadProgressChanged?.Invoke(this, downloadProgress);
        }

        public int SamplesPerSecond { get; private set; }

        public TimeSpan Position
        {
            get
            {
                lock (_decoderLock)
                {
                    return _decoder?.Time ?? TimeSpan.Zero;
                }
            }
            set
            {
                lock (_decoderLock)
                {
                    if (_decoder != null)
                    {
                        _decoder.Time = value;
                    }
                }
            }
        }

        public void SetAudioPreProcessor(AudioPreProcessorDelegate audioPreProcessor)
        {
            _audioPreProcessor = audioPreProcessor;
        }

        public void Dispose()
        {
            // The stream goes first, so that a decode waiting for bytes ends and frees the lock.
            _seekableStream.Dispose();
            lock (_decoderLock)
            {
                _decoder?.Dispose();
                _decoder = null;
            }
        }

        protected override void OpenMediaAsync()
        {
            TimeSpan duration;
            try
            {
                lock (_decoderLock)
                {
                    _decoder = new MpegFile(_seekableStream);
                    SamplesPerSecond = _decoder.SampleRate;
                    _channels = _decoder.Channels;
                    duration = _decoder.Duration;
                }
            }
            catch (Exception exception) when (exception is InvalidDataException || exception is ObjectDisposedException)
            {
                ErrorOccurred(exception.Message);
                return;
            }

            // WAVEFORMATEX of 16-bit PCM, little-endian, as hex.
            string waveFormat = ToHex(1, 2) + ToHex(_channels, 2) + ToHex(SamplesPerSecond, 4)
                + ToHex(SamplesPerSecond * _channels * 2, 4) + ToHex(_channels * 2, 2) + ToHex(16, 2) + ToHex(0, 2);
            _streamDescription = new MediaStreamDescription(MediaStreamType.Audio,
                new Dictionary<MediaStreamAttributeKeys, string> { { MediaStreamAttributeKeys.CodecPrivateData, waveFormat } });
            ReportOpenMediaCompleted(
                new Dictionary<MediaSourceAttributesKeys, string>
                {
                    { MediaSourceAttributesKeys.Duration, duration.Ticks.ToString() },
                    { MediaSourceAttributesKeys.CanSeek, "true" }
                },
                new[] { _streamDescription });
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            byte[] rawSamples = new byte[SamplesPerBuffer * 2];
            int read = 0;
            TimeSpan timestamp = TimeSpan.Zero;
            lock (_decoderLock)
            {
                // After Dispose the decoder is gone, and the media ends.
                if (_decoder != null)
                {
                    timestamp = _decoder.Time;
                    // NLayer counts this in bytes of float samples, twice the bytes of the shorts.
                    read = _decoder.ReadSamplesInt16(rawSamples, 0, rawSamples.Length * 2);
                }
            }

            if (read == 0)
            {
                // A sample with no stream ends the media.
                ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, null, 0, 0, 0, 0, _noSampleAttributes));
                return;
            }

            // A short last buffer is padded with silence, so every buffer holds 1024 shorts.
            _audioPreProcessor?.Invoke(rawSamples);
            short[] samples = new short[SamplesPerBuffer];
            Buffer.BlockCopy(rawSamples, 0, samples, 0, rawSamples.Length);
            SampleReady?.Invoke(this, samples);

            long duration = TimeSpan.TicksPerSecond * SamplesPerBuffer / _channels / SamplesPerSecond;
            ReportGetSampleCompleted(new MediaStreamSample(_streamDescription, new MemoryStream(rawSamples), 0, rawSamples.Length, timestamp.Ticks, duration, _noSampleAttributes));
        }

        protected override void SeekAsync(long seekToTime)
        {
            Position = TimeSpan.FromTicks(seekToTime);
            ReportSeekCompleted(seekToTime);
        }

        protected override void CloseMedia()
        {
            Dispose();
        }

        private static string ToHex(int value, int byteCount)
        {
            return Convert.ToHexString(BitConverter.GetBytes(value), 0, byteCount);
        }
    }
}
