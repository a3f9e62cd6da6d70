using System;
using NAudio.Wave;
using NAudio.Utils;

namespace AudioDeviceManager
{
    /// <summary>
    /// Base class for simple SampleProvider implementations
    /// </summary>
    public abstract class SampleExtensibleProviderConverterBase : ISampleProvider
    {
        /// <summary>
        /// Constructs a new SampleProvider
        /// </summary>
        /// <param name="source">The source stream with PCM</param>
        public SampleExtensibleProviderConverterBase(IWaveProvider source)
        {
            this.source = source;
            // The output is declared as 32-bit Extensible at the source rate and channel count,
            // whatever the source bit depth. SampleExtensibleToWaveProvider accepts this encoding.
            waveFormat = new WaveFormatExtensible(source.WaveFormat.SampleRate, 32, source.WaveFormat.Channels);
        }

        /// <summary>
        /// The waveformat of this sample provider
        /// </summary>
        public WaveFormat WaveFormat { get { return waveFormat; } }

        /// <summary>
        /// Reads from this provider
        /// </summary>
        public abstract int Read(float[] buffer, int offset, int count);

        /// <summary>
        /// Ensure space in the source buffer
        /// </summary>
        /// <param name="sourceBytesRequired">The number of bytes required</param>
        protected void EnsureSourceBuffer(int sourceBytesRequired)
        {
            // The buffer is only replaced when too small, so it may be longer than the last read.
            // Use only the bytes the source returned.
            sourceBuffer = BufferHelpers.Ensure(sourceBuffer, sourceBytesRequired);
        }

        /// <summary>
        /// Source stream
        /// </summary>
        protected IWaveProvider source;
        private WaveFormat waveFormat;
        /// <summary>
        /// Buffer used to read from source stream
        /// </summary>
        protected byte[] sourceBuffer;
    }
}
