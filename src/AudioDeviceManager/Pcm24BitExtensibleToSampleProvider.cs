using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AudioDeviceManager
{
    /// <summary>
    /// Converts from 24 bit PCM to IEEE float
    /// </summary>
    public class Pcm24BitExtensibleToSampleProvider : SampleExtensibleProviderConverterBase
    {
        /// <summary>
        /// Converts from 24 bit PCM to 32 bit floating point
        /// </summary>
        /// <param name="source">Source sample provider</param>
        public Pcm24BitExtensibleToSampleProvider(IWaveProvider source) : base(source)
        {
        }

        /// <summary>
        /// Reads samples from this 24 bit PCM EXTENSIBLE provider
        /// </summary>
        /// <param name="buffer">Sample buffer</param>
        /// <param name="offset">Offset into sample buffer</param>
        /// <param name="count">Number of samples required</param>
        /// <returns>Number of samples read</returns>
        public override int Read(float[] buffer, int offset, int count)
        {
            // Three bytes per sample, and count includes every channel: 100 stereo frames are 200
            // samples, or 600 bytes.
            int sourceBytesRequired = count * 3;
            EnsureSourceBuffer(sourceBytesRequired);
            int bytesRead = source.Read(sourceBuffer, 0, sourceBytesRequired);
            int sourceSamples = bytesRead / 3;
            int destOffset = offset;
            for (int sample = 0; sample < bytesRead; sample += 3)
            {
                // Little-endian bytes. Casting the high byte to sbyte sign-extends, so bytes 00 00
                // 80 give -8388608.
                int sample24 = (((sbyte) sourceBuffer[sample + 2]) << 16) |
                               (sourceBuffer[sample + 1] << 8) |
                               (sourceBuffer[sample]);
                // Dividing by 2^23 scales into [-1, 1): -8388608 becomes -1.0, and 8388607 lands
                // just under 1.0.
                buffer[destOffset++] = sample24 / 8388608f;
            }
            return sourceSamples;
        }
    }
}
