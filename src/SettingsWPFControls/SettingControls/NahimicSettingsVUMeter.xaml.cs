/*
 * Shows a level meter as a ProgressBar fed by audio energy polled from the shared settings object.
 * All meters share one static 50 ms DispatcherTimer: each loaded meter adds its UpdateVumeter
 * handler to Tick, and a static counter tracks how many are loaded. The first meter to load starts
 * the timer and turns on two metering switches in the platform store; when the last one unloads,
 * the timer stops and the switches are turned off. Load and unload must pair up, or the counter
 * never returns to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for NahimicSettingsVUMeter.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NSVumeter", Type = typeof(ProgressBar))]
    public partial class NahimicSettingsVUMeter : SettingsUserControl
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(NahimicSettingsVUMeter));

        public static readonly DependencyProperty NSTargetProperty =
            DependencyProperty.Register("NSTarget", typeof(ENahimicSettingDevice), typeof(NahimicSettingsVUMeter));

        /// <summary>
        /// Shared by every instance, and also used as the lock object guarding instanceCounter and
        /// the Tick subscriptions.
        /// </summary>
        private static DispatcherTimer vumeterTimer = new DispatcherTimer();
        /// <summary>
        /// Number of loaded meters; the timer runs and the switches are on while it is above zero.
        /// </summary>
        private static int instanceCounter = 0;

        /// <summary>
        /// Updated only through the CLR setter; UpdateVumeter reads NSTarget instead.
        /// </summary>
        private ENahimicSettingDevice _NSTarget;
        public ENahimicSettingDevice NSTarget
        {
            get { return (ENahimicSettingDevice)GetValue(NSTargetProperty); }
            set
            {
                SetValue(NSTargetProperty, value);
                _NSTarget = value;
            }
        }

        private double SettingsValue = 3.0;
        private double SettingsMinimum;
        private double SettingsMaximum;
        private double SettingsDefault;


        public NahimicSettingsVUMeter()
        {
            InitializeComponent();
            

        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Timer tick handler: reads the energy for this meter's setting and target and writes it
        /// straight to the bar, whose range was set on load.
        /// </summary>
        public void UpdateVumeter(object sender, EventArgs e)
        {
            float energy = 0.0f;
            NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(NSetting, this.NSTarget, ref energy);

            SettingsValue = energy;
            this.PART_NSVumeter.Value = energy;

        }

        #region Events
        /// <summary>
        /// The bar's range comes from the setting's float traits when a setting is attached,
        /// otherwise 0 to 100.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            float defaultValue = 0.0f;
            float minValue = 0.0f;
            float maxValue = 100.0f;

            if (SettingsHandler.NSSetting != null)
                SettingsHandler.NSSetting.GetFloatTraits(out defaultValue, out minValue, out maxValue);
            SettingsDefault = defaultValue;
            SettingsMinimum = minValue;
            SettingsMaximum = maxValue;

            PART_NSVumeter.Minimum = minValue;
            PART_NSVumeter.Maximum = maxValue;
            PART_NSVumeter.Orientation = Orientation;


            // Set on every load; because the timer is shared, it applies to all meters.
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);


            lock (vumeterTimer)
            {
                vumeterTimer.Tick += UpdateVumeter;

                // Only the first meter turns the switches on, so later meters just add their
                // handlers.
                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();


                    INSStore store;
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);


                    INSSetting spkTreeVumeterSetting;
                    store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerTreeEnvelopeSwitch, out spkTreeVumeterSetting);
                    spkTreeVumeterSetting.SetBoolSetting(true);

                    INSSetting spkVumeterSetting;
                    store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerVumeterSwitch, out spkVumeterSetting);
                    spkVumeterSetting.SetBoolSetting(true);
                }

                instanceCounter++;
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (vumeterTimer)
            {
                // Each unload removes its own handler before the count drops; the last one stops
                // the timer and turns both switches off.
                vumeterTimer.Tick -= UpdateVumeter;

                instanceCounter--;
                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();
                    INSStore store;
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);


                    INSSetting spkTreeVumeterSetting;
                    store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerTreeEnvelopeSwitch, out spkTreeVumeterSetting);
                    spkTreeVumeterSetting.SetBoolSetting(false);

                    INSSetting spkVumeterSetting;
                    store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerVumeterSwitch, out spkVumeterSetting);
                    spkVumeterSetting.SetBoolSetting(false);
                }
            }
        }

        /// <summary>
        /// Turns both switches off regardless of instanceCounter; the timer and the counter are
        /// left unchanged.
        /// </summary>
        protected override void OnShutdown()
        {
            INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);


            INSSetting spkTreeVumeterSetting;
            store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerTreeEnvelopeSwitch, out spkTreeVumeterSetting);
            spkTreeVumeterSetting.SetBoolSetting(false);

            INSSetting spkVumeterSetting;
            store.OpenSetting(ENahimicSetting.NahimicSettingSpeakerVumeterSwitch, out spkVumeterSetting);
            spkVumeterSetting.SetBoolSetting(false);
        }
        #endregion

        /// <summary>
        /// Replaces the PART_NSVumeter field only when the template holds a ProgressBar of that
        /// name.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ProgressBar progressBar = GetTemplateChild("PART_NSVumeter") as ProgressBar;
            if (progressBar != null)
            {
                PART_NSVumeter = progressBar;
            }
        }
    }
}
