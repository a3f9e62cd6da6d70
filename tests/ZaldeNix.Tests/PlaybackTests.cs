/*
 * Tests the NAudio-based playback pieces: SampleExtensibleChannel, which turns PCM into stereo
 * floats scaled by its volume, and LoopStream, which starts its source over while looping is on.
 * Wav builds an in-memory WAV file from raw bytes and hands back a reader over it.
 */
using System;
using System.IO;
using AudioDeviceManager;
using NAudio.Utils;
using NAudio.Wave;
using Xunit;

namespace ZaldeNix.Tests
{
    public class PlaybackTests
    {
        private static WaveFileReader Wav(WaveFormat format, byte[] data)
        {
            var stream = new MemoryStream();
            // IgnoreDisposeStream keeps the MemoryStream open when the writer is disposed, and
            // that disposal is what finishes the WAV header.
            using (var writer = new WaveFileWriter(new IgnoreDisposeStream(stream), format))
            {
                writer.Write(data, 0, data.Length);
            }
            // Rewound so the reader parses the header from the start.
            stream.Position = 0;
            return new WaveFileReader(stream);
        }

        [Theory]
        [InlineData(24, new byte[] { 0x00, 0x00, 0x40, 0x00, 0x00, 0xE0 })]
        [InlineData(16, new byte[] { 0x00, 0x40, 0x00, 0xE0 })]
        public void ChannelTurnsMonoPcmIntoStereoFloatsAtItsVolume(int bitsPerSample, byte[] halfThenMinusQuarter)
        {
            // Two mono samples, half and minus a quarter of full scale, at volume 0.5 should come
            // out as 0.25 and -0.125, each written twice for left and right.
            var channel = new SampleExtensibleChannel(Wav(new WaveFormat(8000, bitsPerSample, 1), halfThenMinusQuarter));
            channel.Volume = 0.5f;
            var bytes = new byte[6 * sizeof(float)];

            int read = new SampleExtensibleToWaveProvider(channel).Read(bytes, 0, bytes.Length);

            // Only 4 floats exist, so 16 of the 24 bytes asked for are filled.
            Assert.Equal(4 * sizeof(float), read);
            Assert.Equal(2, channel.WaveFormat.Channels);
            float[] samples = new float[4];
            Buffer.BlockCopy(bytes, 0, samples, 0, read);
            Assert.Equal(new[] { 0.25f, 0.25f, -0.125f, -0.125f }, samples);
        }

        [Fact]
        public void ChannelRefusesPcm32AndUnknownEncodings()
        {
            // 32-bit PCM and A-law are refused with different exception types.
            Assert.Throws<InvalidOperationException>(() => new SampleExtensibleChannel(new BufferedWaveProvider(new WaveFormat(8000, 32, 1))));
            Assert.Throws<ArgumentException>(() => new SampleExtensibleChannel(new BufferedWaveProvider(WaveFormat.CreateALawFormat(8000, 1))));
        }

        [Fact]
        public void LoopStreamStartsOverOnlyWhileLooping()
        {
            byte[] source = { 1, 2, 3, 4 };
            var loop = new LoopStream(Wav(new WaveFormat(8000, 16, 1), source));
            var buffer = new byte[10];

            // Ten bytes take the four-byte source twice and then its first two bytes.
            Assert.Equal(10, loop.Read(buffer, 0, buffer.Length));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2 }, buffer);

            loop.EnableLooping = false;
            // With looping off the read ends at the source's end: the two bytes left, then
            // nothing.
            Assert.Equal(2, loop.Read(buffer, 0, buffer.Length));
            Assert.Equal(0, loop.Read(buffer, 0, buffer.Length));
        }
    }
}
