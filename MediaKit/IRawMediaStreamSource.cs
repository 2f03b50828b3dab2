using System;
using Renlarix.MediaKit.Delegates;

namespace Renlarix.MediaKit
{
    public interface IRawMediaStreamSource : IDisposable
    {
        event SampleReadyDelegate SampleReady;

        event DownloadProgressChangedDelegate DownloadProgressChanged;

        TimeSpan Position { get; set; }

        int SamplesPerSecond { get; }

        void SetAudioPreProcessor(AudioPreProcessorDelegate audioPreProcessor);
    }
}
