/*
 * Plays a WAV or MP3 file through a shared-mode WASAPI output, optionally looping a WAV file and
 * optionally forcing an audio application type while the output is initialised. Load stops and
 * closes whatever was open, creates a new output device for the endpoint chosen by SetMMDevice (or
 * the default one), and builds a reader chain: file reader, SampleExtensibleChannel,
 * NotifyingSampleProvider, SampleExtensibleToWaveProvider. Play, Pause, Stop and Seek then drive
 * the device and the reader, with IsLooped deciding which of the two stream fields is used. When
 * playback stops, AudioStopped is raised through a dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using AudioApplicationDataCOMLib;
using NAudio.Dmo;
using NAudio.CoreAudioApi;

namespace AudioDeviceManager
{
    public class AudioPlayer : IDisposable
    {
        /// <summary>
        /// Created by CreateDevice and disposed and cleared by CloseFile, so each Load gets a new
        /// device.
        /// </summary>
        private IWavePlayer playbackDevice;
        /// <summary>
        /// After a successful Load only one of these two readers is set: loopedFileStream when
        /// IsLooped was true at load time, fileStream otherwise.
        /// </summary>
        private WaveStream fileStream;
        private LoopStream loopedFileStream;
        /// <summary>
        /// Endpoint chosen by SetMMDevice; null means CreateDevice uses the system default output.
        /// </summary>
        private MMDevice _MMDevice;
        /// <summary>
        /// Changed only by Play, Pause and Stop; it is not cleared when the device stops on its own
        /// at the end of the file.
        /// </summary>
        private bool _isPlaying;
        
        /// <summary>
        /// Read by CreateInputStream at Load time and again by Stop, Seek, Position, Size and
        /// TotalTime, so those members use the reader from the last Load only while this flag keeps
        /// the value it had then.
        /// </summary>
        public bool IsLooped { get; set; }

        public event EventHandler AudioStopped;

        public IWavePlayer PlayBackDevice
        {
            get
            {
                return playbackDevice;
            }
        }

        public AudioPlayer()
        {
        }

        ~AudioPlayer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs the same teardown whether called from Dispose or the finalizer: Stop, then
        /// CloseFile, which itself disposes and clears the device.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            Stop();
            CloseFile();
            if (playbackDevice != null)
                playbackDevice.Dispose();
        }

        /// <summary>
        /// Loads an audio file and reinitializes the playback device so we're ready to start playing
        /// </summary>
        public void Load(string fileName, string forceApplicationName)
        {
            // Stop runs before CloseFile so the device is halted before the readers it pulls from
            // are disposed; EnsureDeviceCreated must run before OpenFile because OpenFile calls
            // Init on the device.
            Stop();
            CloseFile();
            EnsureDeviceCreated();
            OpenFile(fileName, forceApplicationName);
        }

        private void OpenFile(string fileName, string forceApplicationName)
        {
            ISampleProvider sampleProvider = CreateInputStream(fileName);

            // A null forceApplicationName means no forced type. Names are matched
            // case-sensitively: "Default" and "Communication" map to their own types, and any
            // other string, such as "default", selects APPLICATION_SOUND_EFFECTS.
            AudioApplicationDataCOM audioAppComPolicyConfig = null;
            if (forceApplicationName != null)
            {
                audioAppComPolicyConfig = new AudioApplicationDataCOM();
                EAudioApplicationType eAppType = EAudioApplicationType.APPLICATION_DEFAULT;
                if (forceApplicationName.Equals("Default"))
                {
                    eAppType = EAudioApplicationType.APPLICATION_DEFAULT;
                }
                else if (forceApplicationName.Equals("Communication"))
                {
                    eAppType = EAudioApplicationType.APPLICATION_COMMUNICATION;
                }
                else
                {
                    eAppType = EAudioApplicationType.APPLICATION_SOUND_EFFECTS;
                }
                // The forced type is set before Init, so it is in place while the output is
                // initialised.
                audioAppComPolicyConfig.SetForcedApplicationType(eAppType);
            }
            try
            {
                playbackDevice.Init(new SampleExtensibleToWaveProvider(sampleProvider));
            }
            finally
            {
                // Cleared in the finally block, so the forced type is removed even when Init
                // throws.
                if (forceApplicationName != null)
                {
                    audioAppComPolicyConfig.SetNoForcedApplicationType();
                }
            }
        }

        /// <summary>
        /// Same stop, close, create and open sequence as the other Load overload, without forcing
        /// an application type.
        /// </summary>
        public void Load(string fileName)
        {
            Stop();
            CloseFile();
            EnsureDeviceCreated();
            OpenFile(fileName);
         }

        /// <summary>
        /// Takes effect only at the next CreateDevice, that is the next Load; a null id selects the
        /// default render endpoint for the multimedia role.
        /// </summary>
        public void SetMMDevice(string mmDeviceId)
        {
            MMDeviceEnumerator MMDeviceEnum = new MMDeviceEnumerator();
            
            if (mmDeviceId != null)
            {
                _MMDevice = MMDeviceEnum.GetDevice(mmDeviceId);
            }
            else
            {
                _MMDevice = MMDeviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
        }

        /// <summary>
        /// Disposes both readers and the output device and clears the fields, so IsLoaded and Play
        /// report nothing loaded until the next Load.
        /// </summary>
        public void CloseFile()
        {
            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
            }

            if (loopedFileStream != null)
            {
                loopedFileStream.Dispose();
                loopedFileStream = null;
            }
            // n.b. may not want to call Close on the playbackDevice anyway, as we can reuse it - 
            // but need to make sure we've called init again
            if (playbackDevice != null)
            {
                playbackDevice.PlaybackStopped -= OnPlaybackStopped;
                playbackDevice.Dispose();
                playbackDevice = null;
            }
        }

        private void OpenFile(string fileName)
        {
            ISampleProvider sampleProvider = CreateInputStream(fileName);
            playbackDevice.Init(new SampleExtensibleToWaveProvider(sampleProvider));
        }

        /// <summary>
        /// Looping accepts only names ending in ".wav" and wraps the raw WaveFileReader in
        /// LoopStream; non-looping accepts ".wav" (through OpenWavStream) and ".mp3". The extension
        /// checks are case-sensitive, so "song.WAV" throws InvalidOperationException. The reader is
        /// then wrapped in SampleExtensibleChannel, which yields float samples, and in
        /// NotifyingSampleProvider.
        /// </summary>
        private ISampleProvider CreateInputStream(string fileName)
        {
            SampleExtensibleChannel sampleChannel = null;

            if (IsLooped)
            {
                if (fileName.EndsWith(".wav"))
                {
                    WaveFileReader waveFileReader = new WaveFileReader(fileName);
                    loopedFileStream = new LoopStream(waveFileReader);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported extension");
                }
                sampleChannel = new SampleExtensibleChannel(loopedFileStream);
            }
            else
            {
                if (fileName.EndsWith(".wav"))
                {
                    fileStream = OpenWavStream(fileName);
                }
                else if (fileName.EndsWith(".mp3"))
                {
                    fileStream = new Mp3FileReader(fileName);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported extension");
                }
                sampleChannel = new SampleExtensibleChannel(fileStream);
            }

            var notifyingSampleProvider = new NotifyingSampleProvider(sampleChannel);
            return notifyingSampleProvider;
        }

        /// <summary>
        /// WAV data already in PCM, extensible or IEEE float format is returned as read; any other
        /// encoding is converted to PCM and wrapped in BlockAlignReductionStream so reads need not
        /// match the block size.
        /// </summary>
        private static WaveStream OpenWavStream(string fileName)
        {
            WaveStream readerStream = new WaveFileReader(fileName);

            if (readerStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm &&
                readerStream.WaveFormat.Encoding != WaveFormatEncoding.Extensible &&
                readerStream.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
            {
                readerStream = WaveFormatConversionStream.CreatePcmStream(readerStream);
                readerStream = new BlockAlignReductionStream(readerStream);
            }

            return readerStream;
        }

        private void EnsureDeviceCreated()
        {
            if (playbackDevice == null)
            {
                CreateDevice();
            }
        }

        /// <summary>
        /// Shared mode, no event-driven sync (false) and 300 ms latency; without a chosen endpoint
        /// WasapiOut opens the default device.
        /// </summary>
        private void CreateDevice()
        {
            if (_MMDevice != null)
            {
                playbackDevice = new WasapiOut(_MMDevice, AudioClientShareMode.Shared, false, 300);
            }
            else
            {
                playbackDevice = new WasapiOut(AudioClientShareMode.Shared, false, 300);
            }
        }

        /// <summary>
        /// Returns false when no device or reader exists or the device is already playing. The
        /// handler is removed and re-added so it stays attached once however often Play runs; that
        /// step is skipped when resuming from Pause.
        /// </summary>
        public bool Play()
        {
            if (playbackDevice != null && (fileStream != null || loopedFileStream != null))
            {
                if (playbackDevice.PlaybackState != PlaybackState.Playing)
                {
                    if (playbackDevice.PlaybackState != PlaybackState.Paused)
                    {
                        playbackDevice.PlaybackStopped -= OnPlaybackStopped;
                        playbackDevice.PlaybackStopped += OnPlaybackStopped;
                    }

                    playbackDevice.Play();
                    _isPlaying = true;
                    return true;
                }
            }
            return false;
        }

        public void Pause()
        {
            if (playbackDevice != null)
            {
                playbackDevice.Pause();
                _isPlaying = false;
            }
        }

        public bool IsPlaying()
        {
            return _isPlaying;
        }

        public bool IsLoaded()
        {
            return fileStream != null || loopedFileStream != null;
        }

        /// <summary>
        /// Halts the device and rewinds the reader chosen by IsLooped to 0. Any exception from
        /// stopping or rewinding is discarded, so Load and Dispose can call Stop in whatever state
        /// the player is in.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (playbackDevice != null)
                {
                    playbackDevice.Stop();
                    _isPlaying = false;

                    if (IsLooped)
                    {
                        loopedFileStream.Position = 0;
                    }
                    else
                    {
                        fileStream.Position = 0;
                    }
                }
            }
            catch (Exception)
            {
                // just eat it
            }
        }

        /// <summary>
        /// Sets the byte position of the reader chosen by IsLooped, without the exception handling
        /// that Stop has.
        /// </summary>
        public void Seek(int position)
        {
            if (IsLooped)
            {
                loopedFileStream.Position = position;
            }
            else
            {
                fileStream.Position = position;
            }
        }

        /// <summary>
        /// Byte position of the reader chosen by IsLooped, or 0 when that reader is not loaded.
        /// </summary>
        public long Position
        {
            get
            {
                long position;

                if (IsLooped)
                {
                    if (loopedFileStream != null)
                        position = loopedFileStream.Position;
                    else
                        position = 0;
                }
                else
                {
                    if (fileStream != null)
                        position = fileStream.Position;
                    else
                        position = 0;
                }
                return position;
            }
        }

        /// <summary>
        /// Returns 1 rather than 0 when nothing is loaded, so a Position / Size ratio then
        /// evaluates to 0 / 1 = 0.
        /// </summary>
        public long Size
        {
            get
            {
                long size;

                if (IsLooped)
                {
                    if (loopedFileStream != null)
                        size = loopedFileStream.Length;
                    else
                        size = 1;
                }
                else
                {
                    if (fileStream != null)
                        size = fileStream.Length;
                    else
                        size = 1;
                }
                return size;
            }
        }

        /// <summary>
        /// When IsLooped is set but no looping reader exists, falls through to fileStream; with
        /// neither loaded the result is zero.
        /// </summary>
        public TimeSpan TotalTime
        {
            get
            {
                if (IsLooped && loopedFileStream != null)
                    return loopedFileStream.TotalTime;
                if (fileStream == null)
                    return new TimeSpan(0);
                return fileStream.TotalTime;
            }
        }

        /// <summary>
        /// Raises AudioStopped synchronously through the dispatcher of the thread running this
        /// handler, at Background priority, passing on the original sender and arguments; with no
        /// subscribers nothing happens.
        /// </summary>
        public void OnPlaybackStopped(object sender, EventArgs e)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background,
            new Action(() =>
            {
                if (AudioStopped != null)
                    AudioStopped(sender, e);

            }));
        }
    }
}
