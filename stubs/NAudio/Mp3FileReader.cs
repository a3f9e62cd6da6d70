// Stand-in for Mp3FileReader of the NAudio 2.2.1 package, which cannot be had here (it needs NAudio.WinForms,
// which is not served). It hands on to NAudio.Core's Mp3FileReaderBase with NAudio.WinMM's ACM MP3 decoder.
namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(string mp3FileName)
            : base(mp3FileName, mp3Format => new AcmMp3FrameDecompressor(mp3Format))
        {
        }
    }
}
