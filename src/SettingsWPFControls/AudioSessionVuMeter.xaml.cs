/*
 * Shows the loudest current peak from a list of audio meters in a progress bar that runs from 0 to
 * 1, refreshed every 50 ms. All instances share one static dispatcher timer: each loaded control
 * adds its UpdateVumeter to Tick, the first one starts the timer, and the last one unloaded stops
 * it. With no Channel the bar shows the maximum over every channel and master peak of every meter.
 * With a Channel it shows only that channel, using a separate index mapping for four-channel
 * meters. IsLimited turns on when the shown value is exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using NAudio.CoreAudioApi;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Vumeter", Type = typeof(ProgressBar))]
    public partial class AudioSessionVuMeter : UserControl
    {
        public AudioSessionVuMeter()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AudioSessionVuMeter));
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public static readonly DependencyProperty AudioMeterInformationsProperty = DependencyProperty.Register("AudioMeterInformations", typeof(List<AudioMeterInformation>), typeof(AudioSessionVuMeter));
        public List<AudioMeterInformation> AudioMeterInformations
        {
            get
            {
                return (List<AudioMeterInformation>)GetValue(AudioMeterInformationsProperty);
            }
            set
            {
                SetValue(AudioMeterInformationsProperty, value);
            }
        }

        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register("Channel", typeof(int?), typeof(AudioSessionVuMeter));
        public int? Channel
        {
            get
            {
                return (int?)GetValue(ChannelProperty);
            }
            set
            {
                SetValue(ChannelProperty, value);
            }
        }

        /// <summary>
        /// A read-only dependency property: the key stays private so only the protected setter can
        /// write the value, while IsLimitedProperty exposes it for binding. That field must stay
        /// declared after the key, because static fields initialize in text order and it reads the
        /// key.
        /// </summary>
        private static readonly DependencyPropertyKey IsLimitedPropertyKey = DependencyProperty.RegisterReadOnly("IsLimited", typeof(bool), typeof(AudioSessionVuMeter), new FrameworkPropertyMetadata(false));
        public bool IsLimited
        {
            get
            {
                return (bool)GetValue(IsLimitedProperty);
            }
            protected set
            {
                SetValue(IsLimitedPropertyKey, value);
            }
        }
        public static readonly DependencyProperty IsLimitedProperty = IsLimitedPropertyKey.DependencyProperty;

        #region Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Orientation is copied to the bar only here, at load; the 0 to 1 range is the scale
            // that IsLimited tests against.
            PART_Vumeter.Orientation = Orientation;
            PART_Vumeter.Minimum = 0;
            PART_Vumeter.Maximum = 1;

            // Add the UpdateVumeter to the timer, and start the timer if instanceCounter == 0.
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            // The counter, not the Tick invocation list, decides when to start and stop, so Loaded
            // and Unloaded must come in pairs for the count to get back to zero and stop the
            // timer.
            lock (vumeterTimer)
            {
                vumeterTimer.Tick += UpdateVumeter;
                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();
                }
                instanceCounter++;   
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remove itself from the timer tick and stop the timer if no other instance is using it.
            lock (vumeterTimer)
            {
                vumeterTimer.Tick -= UpdateVumeter;
                instanceCounter--;
                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Keeps a running maximum that starts at 0. Each meter sits in its own try block, so a
        /// meter that throws is skipped and the others still count. Example with no Channel: peaks
        /// [0.2, 0.7] with master 0.6, and [0.9] with master 0.9, give 0.9.
        /// </summary>
        public void UpdateVumeter(object sender, EventArgs e)
        {
            if (AudioMeterInformations != null)
            {
                float maxValue = 0;
                {
                    if (Channel == null)
                    {
                        foreach (var audioMeterInformation in AudioMeterInformations)
                        {
                            try
                            {
                                var audioMeterInformationChannels = audioMeterInformation.PeakValues;
                                for (int i = 0; i < audioMeterInformationChannels.Count; ++i)
                                {
                                    try
                                    {
                                        maxValue = Math.Max(maxValue, audioMeterInformationChannels[i]);
                                    }
                                    catch (IndexOutOfRangeException) { }
                                }
                                // The master peak joins the maximum as well, so a meter with no
                                // channel entries still adds to it.
                                maxValue = Math.Max(maxValue, audioMeterInformation.MasterPeakValue);
                            }
                            catch (Exception) { }
                        }
                    }
                    else
                    {
                        foreach (var audioMeterInformation in AudioMeterInformations)
                        {
                            try
                            {
                                var audioMeterInformationChannels = audioMeterInformation.PeakValues;

                                // Exception for some devices that have 4 channels but only use 2, and the mapping is different.
                                // https://social.msdn.microsoft.com/Forums/en-US/ca7ef072-f35d-4725-823b-217474ebd508/nview-incorrect-peak-meter-how-to-get-peak-meter-values-of-a-specific-channel-from-iaudiometerinformation?forum=windowspro-audiodevelopment
                                if (audioMeterInformationChannels.Count == 4)
                                {
                                    // Traced mapping for four entries: Channel 0 or 1 reads entry
                                    // 0 or 1, Channel 4 reads entry 2, Channel 5 reads entry 3,
                                    // and Channel 2 or 3 adds nothing. Example: [0.1, 0.2, 0.8,
                                    // 0.3] with Channel 4 gives 0.8.
                                    if (Channel.Value == 0 || Channel.Value == 1)
                                    {
                                        maxValue = Math.Max(maxValue, audioMeterInformationChannels[Channel.Value]);
                                    }
                                    else if (Channel.Value == 4)
                                    {
                                        maxValue = Math.Max(maxValue, audioMeterInformationChannels[2]);
                                    }
                                    else if (Channel.Value == 5)
                                    {
                                        maxValue = Math.Max(maxValue, audioMeterInformationChannels[3]);
                                    }
                                }
                                else if (audioMeterInformationChannels.Count > Channel.Value)
                                {
                                    // For any other count, Channel is used as a direct index when
                                    // it is below Count; a failed read leaves peak at 0, which
                                    // cannot raise the maximum.
                                    float peak = 0;
                                    try
                                    {
                                        peak = audioMeterInformationChannels[Channel.Value];
                                    }
                                    catch (Exception) { }
                                    maxValue = Math.Max(maxValue, peak);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                // IsLimited needs a full-scale peak of exactly 1. When AudioMeterInformations is
                // null the bar drops to 0, but IsLimited keeps its last value.
                IsLimited = (maxValue == 1);
                PART_Vumeter.Value = maxValue;
            }
            else
            {
                PART_Vumeter.Value = 0;
            }
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var vumeter = GetTemplateChild("PART_Vumeter") as ProgressBar;
            if (vumeter != null)
                PART_Vumeter = vumeter;
        }

        /// <summary>
        /// Shared by all instances: the number of loaded controls and the single timer whose Tick
        /// carries each loaded control's handler.
        /// </summary>
        private static int instanceCounter = 0;
        private static DispatcherTimer vumeterTimer = new DispatcherTimer();
    }
}
