/*
 * Connects a slider to a float setting, on a linear or a log10 scale. Init does its work once,
 * after the template part and the setting are both usable: it fills any missing bounds from the
 * setting's float traits, sets up PART_Slider, positions it, and then attaches the ValueChanged
 * and mouse-wheel handlers. User moves pass through NSSlider_ValueChanged into the Value property
 * and UpdateNSSetting, which converts the slider position back to a setting value. Outside changes
 * arrive through Notify, and UpdateSlider either sets the slider directly or animates Value, whose
 * change callback pushes each step into PART_Slider. The _mute flag blocks write-backs during
 * these programmatic moves, for an animation until it completes. FormatedSlider reformats the
 * slider's drag tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Slider", Type = typeof(FormatedSlider))]


    /// <summary>
    /// Interaction logic for NahimicSettingsSlider.xaml
    /// </summary>
    public partial class NahimicSettingsSlider : SettingsUserControl
    {
        //
        // ### Identifiers
        //
        public event EventHandler ValueChanged;

        //
        // ### Dependency properties
        //
        public static readonly DependencyProperty MinProperty =
              DependencyProperty.Register("Minimum", typeof(double), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(0.0));

        /// <summary>
        /// Minimum and Maximum both default to 0, and Init treats that pair as a request to use the
        /// setting's own range.
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(0.0));

        /// <summary>
        /// Value is in slider units, which are log10 units when IsLogarithmic is set. Its change
        /// callback copies each new value into PART_Slider with SetCurrentValue, which is what
        /// makes an animation of Value move the slider.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(new PropertyChangedCallback(OnValueChanged)));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(NahimicSettingsSlider));

        /// <summary>
        /// A positive step turns on snapping and makes the step both the tick spacing and the
        /// SmallChange used by the mouse wheel.
        /// </summary>
        public static readonly DependencyProperty ValueStepProperty =
            DependencyProperty.Register("ValueStep", typeof(double), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(0.0));
        /// <summary>
        /// The zero default makes UpdateSlider jump to a new position without animating.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
           DependencyProperty.Register("AnimationDuration", typeof(Duration), typeof(NahimicSettingsSlider),
             new UIPropertyMetadata(new Duration(TimeSpan.FromSeconds(0))));

        /// <summary>
        /// When SettingMinimum or SettingMaximum is null, Init fills it from GetFloatTraits. An
        /// explicit value replaces the setting's reported bound in both directions of conversion.
        /// </summary>
        public static readonly DependencyProperty SettingMinProperty =
          DependencyProperty.Register("SettingMinimum", typeof(double?), typeof(NahimicSettingsSlider),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty SettingMaxProperty =
            DependencyProperty.Register("SettingMaximum", typeof(double?), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(null));

        /// <summary>
        /// When set, the slider works on log10 values: bounds of 1 to 1000 become a slider range of
        /// 0 to 3.
        /// </summary>
        public static readonly DependencyProperty IsLogarithmicProperty =
            DependencyProperty.Register("IsLogarithmic", typeof(bool), typeof(NahimicSettingsSlider),
              new UIPropertyMetadata(false));

         

        //
        // ### Members
        //
        private bool _mute;
		/// <summary>
		/// Created in Init and reused for every animated update from UpdateSlider; it animates this
		/// control's Value property.
		/// </summary>
		private DoubleAnimation _animation;
        private bool _initialized;

        //
        // ### Constructors
        //
        public NahimicSettingsSlider()
        {
            InitializeComponent();
            // IsBlind stays set from construction until Init completes.
            this.SettingsHandler.IsBlind = true;
        }

        
        //
        // ### Properties
        //
        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinProperty); }
            set
            {
                SetValue(MinProperty, value);
            }
        }


        public double Maximum
        {
            get { return (double)GetValue(MaxProperty); }
            set
            {
                SetValue(MaxProperty, value);
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public double? SettingMinimum
        {
            get { return (double?)GetValue(SettingMinProperty); }
            set { SetValue(SettingMinProperty, value); }
        }

        public double? SettingMaximum
        {
            get { return (double?)GetValue(SettingMaxProperty); }
            set { SetValue(SettingMaxProperty, value); }
        }

        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double ValueStep
        {
            get { return (double)GetValue(ValueStepProperty); }
            set { SetValue(ValueStepProperty, value); }
        }

        /// <summary>
        /// True only when NSSetting exists and reports the float type, so Init, Notify and user
        /// moves do nothing for other setting types.
        /// </summary>
        bool IsSettingValid
        {
            get
            {
                if (this.SettingsHandler.NSSetting == null) return false;
                ENahimicSettingType type = default(ENahimicSettingType);
                this.SettingsHandler.NSSetting.GetType(ref type);
                if (type != ENahimicSettingType.NahimicSettingTypeFloat) return false;
                return true;
            }
        }


        //
        // Members
        //
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        ((NahimicSettingsSlider)d).PART_Slider.SetCurrentValue(RangeBase.ValueProperty, e.NewValue);            
        }

        
        //
        // Control methods
        //
        void Init()
        {
            if (_initialized)
                return;

            if (!this.IsSettingValid)
                return;

            if (this.ValueStep > 0)
            {
                PART_Slider.IsSnapToTickEnabled = true;
                PART_Slider.TickFrequency = ValueStep;
                PART_Slider.SmallChange = ValueStep;
            }

            float fTrait, fMin, fMax;
            // The traits give the setting's own minimum and maximum, used only where
            // SettingMinimum or SettingMaximum was left null.
            this.SettingsHandler.NSSetting.GetFloatTraits(out fTrait, out fMin, out fMax);
            if (SettingMinimum == null)
                SettingMinimum = fMin;
            if (SettingMaximum == null)
                SettingMaximum = fMax;

            // For example, if the traits report -10 to 10 and no slider bounds were set, the
            // slider also runs from -10 to 10.
            if (Minimum == Maximum && Minimum == 0)
            {
                Minimum = SettingMinimum.Value;
                Maximum = SettingMaximum.Value;
            }

            // Under IsLogarithmic the slider bounds become log10 of Minimum and Maximum, so 1 and
            // 100 give 0 and 2.
            PART_Slider.Minimum = IsLogarithmic ? Math.Log10(Minimum) : Minimum;

            PART_Slider.Maximum = IsLogarithmic ? Math.Log10(Maximum) : Maximum;
            PART_Slider.Orientation = Orientation;

            this.MouseWheel += NahimicSettingsSlider_MouseWheel;

            if (this.ValueStep > 0)
            {
                PART_Slider.IsSnapToTickEnabled = true;
                PART_Slider.TickFrequency = ValueStep;
                PART_Slider.SmallChange = ValueStep;
            }

            _animation = new DoubleAnimation();
            _animation.Duration = AnimationDuration;
            _animation.Completed += animation_Completed;

            // Muting covers the initial positioning; NSSlider_ValueChanged is not attached yet
            // either, so this update cannot write the setting.
            this.SettingsHandler.IsMuted = true;
            UpdateSlider();
            this.SettingsHandler.IsMuted = false;

            PART_Slider.ValueChanged += NSSlider_ValueChanged;

            // Clearing IsBlind here ends the state set in the constructor.
            this.SettingsHandler.IsBlind = false;
            // Later calls to Init return at once until Uninit resets this flag, so OnApplyTemplate
            // and Loaded can both call Init safely.
            _initialized = true;
        }


        void Uninit()
        {
            if (!_initialized)
                return;

            PART_Slider.ValueChanged -= NSSlider_ValueChanged;
            this.MouseWheel -= NahimicSettingsSlider_MouseWheel;

            _initialized = false;
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();
        }

        void NahimicSettingsSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch moves the slider by SmallChange, which is ValueStep when one is set
            // and otherwise the slider's own default. The move raises ValueChanged, so it writes
            // the setting.
            if (e.Delta > 0)
            {
                PART_Slider.Value += PART_Slider.SmallChange;
                return;
            }
            if (e.Delta < 0)
                PART_Slider.Value -= PART_Slider.SmallChange;
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Uninit();
        }

        void NSSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While _mute is set, slider changes are ignored; this covers each step of an
            // animation started by UpdateSlider.
            if (!this.IsSettingValid || _mute)
                return;

            // Removing any running animation on Value lets the user's position stick; otherwise
            // the animation would keep driving Value and the slider.
            this.BeginAnimation(ValueProperty, null);

            // With _mute set around the Value assignment, the callback's copy into PART_Slider
            // cannot re-enter this handler and write twice.
            _mute = true;
            this.Value = e.NewValue;
            _mute = false;

            this.UpdateNSSetting();

            if (ValueChanged != null)
                ValueChanged(this, e);
        }


        public override void Notify(ENahimicSetting eSetting)
        {
            if (!this.IsSettingValid)
                return;

            
            // IsBlind is set while the slider is moved to match an outside change.
            this.SettingsHandler.IsBlind = true;
            this.UpdateSlider();
            this.SettingsHandler.IsBlind = false;
        }

        public override void OnApplyTemplate()
        {
            // _mute stays set through detaching, retemplating and Init, so no slider change raised
            // during the swap is written back.
            _mute = true;
            this.Uninit();

            base.OnApplyTemplate();
            FormatedSlider lPART_Slider = this.GetTemplateChild("PART_Slider") as FormatedSlider;
            if (lPART_Slider != null)
            {
                // If the template has no FormatedSlider with this name, the field keeps the
                // element from InitializeComponent.
                PART_Slider = lPART_Slider;
            }

            this.Init();
            _mute = false;
        }


        //
        // Members
        //
        void UpdateSlider()
        {
            float fCurrentValue;
            this.SettingsHandler.NSSetting.GetFloatSetting(out fCurrentValue);

            var settingValue = (double)fCurrentValue;
            var settingMin = SettingMinimum.Value;
            var settingMax = SettingMaximum.Value;
            // For a non-zero value, the value and the setting bounds move into log10 space before
            // scaling; for example, a value of 100 becomes 2. A zero value skips this step, since
            // log10(0) is negative infinity.
            if (IsLogarithmic && settingValue != 0)
            {
                settingValue = Math.Log10(settingValue);
                settingMin = Math.Log10(settingMin);
                settingMax = Math.Log10(settingMax);
            }
            // Scale is given the setting value with the setting bounds, followed by the slider
            // bounds, and its result is the slider position to show.
            var fNewValue = NahimicSettingsUtils.Scale(
                settingValue,
                settingMin,
                settingMax,
                PART_Slider.Minimum,
                PART_Slider.Maximum);

            var fDiffValue = fNewValue - PART_Slider.Value;
            var dThreshHold = 0.0001;

            // Differences below 0.0001 slider units are ignored, so a value that is already shown
            // does not restart an animation.
            if (Math.Abs(fDiffValue) < dThreshHold)
                return;

           if (_animation != null)
           {
               if (AnimationDuration.TimeSpan > TimeSpan.FromSeconds(0))
               {
                   // The animation runs from the slider's current position to the new one.
                   // Completed is removed and then added, so it stays subscribed exactly once.
                   _animation.From = PART_Slider.Value;
                   _animation.To = fNewValue;
                   _animation.Completed -= animation_Completed;
                   _animation.Completed += animation_Completed;

                   // _mute is not cleared here; animation_Completed clears it once the animation
                   // ends, so none of the intermediate positions is written to the setting.
                   _mute = true;
                   this.BeginAnimation(ValueProperty, _animation);
               }
               else
               {
                   _mute = true;
                   // Without animation the slider jumps, and _mute stops that jump from being
                   // written back.
                   PART_Slider.Value = fNewValue;
                   _mute = false;
               }
           }
           else
           {
               _mute = true;
               PART_Slider.Value = fNewValue;
               _mute = false;
           }
        }

        void animation_Completed(object sender, EventArgs e)
        {
            // Ends the suppression begun when UpdateSlider started the animation.
            _mute = false;
        }

        void UpdateNSSetting()
        {
            // Returns when the handler is muted or a programmatic move is in progress, so only
            // user-driven changes reach the setting.
            if (this.SettingsHandler.IsMuted || _mute)
                return;

            double fcurrentNormalizedValue = PART_Slider.Value;
            double fmin = PART_Slider.Minimum;
            double fmax = PART_Slider.Maximum;

            if (IsLogarithmic)
            {
                // This undoes the log step of UpdateSlider, so a slider position of 2 becomes 100
                // and bounds of 0 and 3 become 1 and 1000.
                fcurrentNormalizedValue = Math.Pow(10, fcurrentNormalizedValue);
                fmin = Math.Pow(10, fmin);
                fmax = Math.Pow(10, fmax);
            }

            // Scale is given the slider position with the slider bounds, followed by
            // SettingMinimum and SettingMaximum. Its result is narrowed to float because the
            // setting stores a float.
            var tmpValue = (float)NahimicSettingsUtils.Scale(
                fcurrentNormalizedValue,
                fmin,
                fmax,
                SettingMinimum.Value,
                SettingMaximum.Value);

            this.SettingsHandler.NSSetting.SetFloatSetting(tmpValue);
        }
    }

    //
    // Formated Slider
    //
    public class FormatedSlider : Slider
    {
        //
        // Constructors
        //
        public FormatedSlider()
        {
        }


        //
        // Dependency properties
        //
        public static readonly DependencyProperty AutoToolTipFormatProperty =
            DependencyProperty.Register("AutoToolTipFormat", typeof(string), typeof(FormatedSlider),
              new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// A composite format string whose {0} receives the tooltip value. The empty default leaves
        /// the slider's own tooltip text unchanged.
        /// </summary>
        public string AutoToolTipFormat
        {
            get { return (string)GetValue(AutoToolTipFormatProperty); }
            set { SetValue(AutoToolTipFormatProperty, value); }
        }

        //
        // Events
        //
        protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The base call runs first, so the tooltip already holds the text for the new position
            // before it is reformatted.
            base.OnThumbDragStarted(e);

            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);

            FormatAutoToolTipContent();
        }

        private void FormatAutoToolTipContent()
        {
            if (string.IsNullOrEmpty(AutoToolTipFormat) == false && AutoToolTip != null)
            {
                double d = 0;
                // Numeric text is parsed first, so numeric specifiers apply: "3.14159" with
                // "{0:F1} dB" becomes "3.1 dB". Text that does not parse is passed to the format
                // unchanged.
                if (Double.TryParse((string)AutoToolTip.Content, out d))
                    AutoToolTip.Content = string.Format(AutoToolTipFormat, d);
               else
                    AutoToolTip.Content = string.Format(AutoToolTipFormat, AutoToolTip.Content);
            }
        }

        // Slider does not expose its auto tooltip, so it is read through reflection to apply our own format.
        System.Windows.Controls.ToolTip _autoToolTip;
        System.Windows.Controls.ToolTip AutoToolTip
        {
            get
            {
                // The field is cached only once it is non-null, so the lookup repeats until Slider
                // has created its tooltip.
                if (_autoToolTip == null)
                {
                    System.Reflection.FieldInfo pInfo = typeof(Slider).
                        GetField("_autoToolTip", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    _autoToolTip = pInfo.GetValue(this) as System.Windows.Controls.ToolTip;
                }

                return _autoToolTip;
            }
        }

    }
}
