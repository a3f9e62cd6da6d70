/*
 * Plays a sound file as a test from a toggle button. On load it creates one AudioPlayer, resolves
 * File against the executable's folder when it is relative, and enables the button only if the
 * file exists. Each click starts playback through Play or stops it through Stop, depending on
 * _bIsAudioTestPlaying. The player's AudioStopped event unchecks the button when playback ends.
 * The flags _bStopCalling and _bAllowStop work together so that, after a Stop, one AudioStopped
 * event following the next Play is ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AudioDeviceManager;
using System.IO;

namespace ZaldeNix
{
    public class PlayToggleButton : ToggleButton
    {
        public static readonly DependencyProperty FileProperty = DependencyProperty.Register("File", typeof(string),
                typeof(PlayToggleButton));

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }

        private AudioPlayer _audioPlayer;
        private bool _bIsAudioTestPlaying;
        private bool _bStopCalling;
        private bool _bAllowStop = true;

        static PlayToggleButton()
        {
            // The control takes the ToggleButton theme style instead of looking for a style keyed
            // on this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlayToggleButton), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }

        public PlayToggleButton()
        {
            this.Loaded += new RoutedEventHandler(PlayToggleButton_Loaded);
            this.Click += new RoutedEventHandler(PlayToggleButton_Click);
            this.IsEnabled = true;
        }

        public void Play()
        {
            try
            {
                _audioPlayer.Load(File);
                _audioPlayer.Play();
                _bIsAudioTestPlaying = true;
                this.IsChecked = true;
                // After an earlier Stop, the next AudioStopped event is consumed instead of
                // unchecking this newly started playback.
                if (_bStopCalling == true)
                    _bAllowStop = false;
            }
            catch
            {
                // Any exception from Load or Play leaves the button unchecked and marked as not
                // playing.
                _bIsAudioTestPlaying = false;
                this.IsChecked = false;
            }
        }

        public void Stop()
        {
            // Stop leaves IsChecked alone. When Stop is reached through a click, ToggleButton has
            // already flipped IsChecked before raising Click.
            if (_bIsAudioTestPlaying == true)
            {
                _audioPlayer.Stop();
                _audioPlayer.CloseFile();
                _bIsAudioTestPlaying = false;
                _bStopCalling = true;
            }
        }

        private void PlayToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (_audioPlayer == null)
            {
                _audioPlayer = new AudioPlayer();
                _audioPlayer.AudioStopped += new EventHandler(AudioPlayer_AudioStopped);
                _bIsAudioTestPlaying = false;
            }

            // Loaded can fire more than once, but a rooted File is not prefixed a second time.
            // Example: "test.wav" beside an executable in a folder such as C:\App becomes
            // "C:\App\test.wav".
            if (!Path.IsPathRooted(this.File))
            {
                string path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                this.File = path + "\\" + this.File;
            }

            this.IsEnabled = System.IO.File.Exists(File);

        }

        private void AudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            // When stopping is allowed, the button unchecks and the stop flag is cleared.
            // Otherwise this one event is swallowed and _bAllowStop is set again for the next
            // event.
            if (_bAllowStop == true)
            {
                _bIsAudioTestPlaying = false;
                this.IsChecked = false;
                _bStopCalling = false;
            }
            else
                _bAllowStop = true;
        }

        private void PlayToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (_bIsAudioTestPlaying == true)
                Stop();
            else
                Play();
        }
    }
}
