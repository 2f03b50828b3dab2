// Replaces the outside pitch shifter that the page's Pitch Shift and Duet effects call; it hands
// on to NAudio.Core's SmbPitchShifter.
using NAudio.Dsp;

namespace Mike.Rules
{
    public static class PitchShifter
    {
        // One shifter, so that its overlap state carries from one buffer to the next.
        private static readonly SmbPitchShifter _shifter = new SmbPitchShifter();

        public static void PitchShift(float pitchShift, long numSampsToProcess, long fftFrameSize, long osamp, float sampleRate, float[] indata)
        {
            _shifter.PitchShift(pitchShift, numSampsToProcess, fftFrameSize, osamp, sampleRate, indata);
        }
    }
}
