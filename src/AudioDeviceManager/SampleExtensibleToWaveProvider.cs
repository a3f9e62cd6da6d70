using System;
using System.Linq;
using System.Text;
using NAudio.Wave;

namespace AudioDeviceManager
{
    /// <summary>
    /// A WaveProvider that wraps an ISampleProvider.
    /// Useful when using an ISampleProvider with classes that require a WaveProvider
    /// e.g. MediaFoundationEncoder.
    /// </summary>
    public class SampleExtensibleToWaveProvider : IWaveProvider
    {
        /// <summary>
        /// Initializes a new SampleToWaveProvider
        /// </summary>
        /// <param name="source">Source sample provider</param>
        public SampleExtensibleToWaveProvider(ISampleProvider source)
        {
            // Extensible is accepted without checking its bit depth.
            if (source.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat &&
                source.WaveFormat.Encoding != WaveFormatEncoding.Extensible)
                throw new ArgumentException("Must be already floating point");

            this.source = source;
        }

        /// <summary>
        /// Reads from this WaveProvider
        /// Will always fill the buffer
        /// </summary>
        /// <param name="buffer">Buffer to be filled with sample data</param>
        /// <param name="offset">Offset to write to within the buffer</param>
        /// <param name="count">Number of bytes to read</param>
        /// <returns>Number of bytes read</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            // Four bytes per float. A count that is not a multiple of 4 drops the remainder: count
            // 10 gives 2 samples and returns 8.
            int sampleCount = count/4;
            // The float view shares the caller's byte array, so samples are written in place.
            // offset/4 turns the byte offset into a float index, which assumes offset is a
            // multiple of 4.
            WaveBuffer waveBuffer = new WaveBuffer(buffer);
            return source.Read(waveBuffer.FloatBuffer, offset/4, sampleCount)*4;
        }

        /// <summary>
        /// The WaveFormat of this WaveProvider
        /// </summary>
        public WaveFormat WaveFormat
        {
            get { return source.WaveFormat; }
        }

        ISampleProvider source;
    }
}
