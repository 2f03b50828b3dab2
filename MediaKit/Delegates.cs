namespace Renlarix.MediaKit.Delegates
{
    public delegate void SampleReadyDelegate(object sender, short[] samples);

    public delegate void DownloadProgressChangedDelegate(object sender, double downloadProgress);

    public delegate void AudioPreProcessorDelegate(byte[] rawSamples);
}
