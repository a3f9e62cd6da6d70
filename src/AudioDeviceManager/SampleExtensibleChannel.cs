/*
 * Turns a byte-based wave source into stereo float samples with a level meter and a volume
 * control. The constructor picks a converter from the source encoding and bit depth, upmixes mono
 * to stereo, then chains a meter and a volume stage. Read pulls samples through that whole chain,
 * and Volume and PreVolumeMeter reach into its last two stages.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;

namespace AudioDeviceManager
{
    /// <summary>
    /// Simple channel for fading in/out
    /// </summary>
    public class SampleExtensibleChannel : ISampleProvider
    {
        private VolumeSampleProvider volumeProvider;
        private MeteringSampleProvider preVolumeMeter;
        private WaveFormat waveFormat;

        public SampleExtensibleChannel(IWaveProvider waveProvider)
        {
            ISampleProvider sampleProvider;

            // PCM at any depth and extensible below 32 bits go to an integer converter; only 8, 16
            // and 24 bits are handled, and any other depth, such as 12-bit PCM, throws
            // InvalidOperationException.
            if ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Pcm) ||
                ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Extensible) &&
                (waveProvider.WaveFormat.BitsPerSample != 32)))
            {
                if (waveProvider.WaveFormat.BitsPerSample == 8)
                    sampleProvider = new Pcm8BitToSampleProvider(waveProvider);
                else if (waveProvider.WaveFormat.BitsPerSample == 16)
                    sampleProvider = new Pcm16BitToSampleProvider(waveProvider);
                else if (waveProvider.WaveFormat.BitsPerSample == 24)
                    sampleProvider = new Pcm24BitExtensibleToSampleProvider(waveProvider);
                else
                    throw new InvalidOperationException("Unsupported operation");
            }
            else if ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat) ||
                ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Extensible) &&
                (waveProvider.WaveFormat.BitsPerSample == 32)))
            {
                // IEEE float and 32-bit extensible sources are read as floats directly.
                sampleProvider = new WaveToSampleProvider(waveProvider);
            }
            else
            {
                throw new ArgumentException("Unsupported source encoding");
            }

            // A mono source becomes stereo by copying each sample to both channels; sources with
            // two or more channels pass unchanged.
            if (sampleProvider.WaveFormat.Channels == 1)
            {
                sampleProvider = new MonoToStereoSampleProvider(sampleProvider);
            }

            waveFormat = sampleProvider.WaveFormat;
            // The meter sits before the volume stage, so PreVolumeMeter reports levels unaffected
            // by Volume.
            preVolumeMeter = new MeteringSampleProvider(sampleProvider);
            volumeProvider = new VolumeSampleProvider(preVolumeMeter);
       }

        public int Read(float[] buffer, int offset, int sampleCount)
        {
            return volumeProvider.Read(buffer, offset, sampleCount);
        }

        public WaveFormat WaveFormat { get { return waveFormat; } }

        /// <summary>
        /// Volume of this channel. 1.0 = full volume
        /// </summary>
        public float Volume
        {
            get { return volumeProvider.Volume; }
            set { volumeProvider.Volume = value; }
        }

        public event EventHandler<StreamVolumeEventArgs> PreVolumeMeter
        {
            add { preVolumeMeter.StreamVolume += value; }
            remove { preVolumeMeter.StreamVolume -= value; }
        }
    }
}
