// Stands in for Silverlight's MediaStreamSource: the media element asks a source one thing at a time
// (open, a sample, a seek) and waits for the source's report of it.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        Audio
    }

    public enum MediaStreamAttributeKeys
    {
        CodecPrivateData
    }

    public enum MediaSourceAttributesKeys
    {
        CanSeek,
        Duration
    }

    public enum MediaSampleAttributeKeys
    {
    }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            // The silent device takes the samples as they come, so it reads no format.
        }
    }

    public class MediaStreamSample
    {
        /// <summary>
        /// This stub drops the description, the timestamp and the attributes; Silverlight's
        /// MediaStreamSample keeps them and exposes them as MediaStreamDescription, Timestamp and
        /// Attributes.
        /// </summary>
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, long duration, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            Stream = stream;
            Offset = offset;
            Count = count;
            Duration = duration;
        }

        public Stream Stream { get; }

        public long Offset { get; }

        public long Count { get; }

        public long Duration { get; }
    }

    public abstract class MediaStreamSource
    {
        private readonly object _requestLock = new object();
        private readonly AutoResetEvent _reported = new AutoResetEvent(false);
        private object _report;
        private string _errorDescription;

        protected abstract void OpenMediaAsync();

        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);

        protected abstract void SeekAsync(long seekToTime);

        protected abstract void CloseMedia();

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            Report(mediaStreamAttributes);
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            Report(mediaStreamSample);
        }

        protected void ReportSeekCompleted(long timeSeekedTo)
        {
            Report(timeSeekedTo);
        }

        protected void ErrorOccurred(string errorDescription)
        {
            // Here the waiting request throws InvalidOperationException with this text; in
            // Silverlight, ErrorOccurred instead makes the media element raise MediaFailed.
            _errorDescription = errorDescription;
            Report(null);
        }

        private void Report(object report)
        {
            _report = report;
            _reported.Set();
        }

        private object Request(Action request)
        {
            lock (_requestLock)
            {
                _errorDescription = null;
                request();
                _reported.WaitOne();
                if (_errorDescription != null)
                {
                    throw new InvalidOperationException(_errorDescription);
                }

                return _report;
            }
        }

        internal IDictionary<MediaSourceAttributesKeys, string> Open()
        {
            return (IDictionary<MediaSourceAttributesKeys, string>)Request(OpenMediaAsync);
        }

        internal MediaStreamSample GetSample()
        {
            return (MediaStreamSample)Request(() => GetSampleAsync(MediaStreamType.Audio));
        }

        internal void Seek(long time)
        {
            Request(() => SeekAsync(time));
        }

        internal void Close()
        {
            CloseMedia();
        }
    }
}
