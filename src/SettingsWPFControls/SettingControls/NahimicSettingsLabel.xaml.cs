/*
 * A read-only label that shows the handler's current setting value, formatted by the setting's
 * type. A float value is mapped with NahimicSettingsUtils.Scale from the setting range
 * (SettingMinimum to SettingMaximum) onto a display range (Minimum to Maximum). Long and bool
 * values are shown unchanged. On load, any range the caller left unset is filled from the
 * setting's traits, and Notify refreshes the text with IsBlind raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using System.Windows.Threading;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    public partial class NahimicSettingsLabel : SettingsUserControl
    {
        /// <summary>
        /// Display range. Both ends default to 0, and the Loaded handler treats 0 and 0 as unset.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NahimicSettingsLabel), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NahimicSettingsLabel), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Nullable so that null means the value is taken from the setting's traits on load.
        /// </summary>
        public static readonly DependencyProperty SettingMinProperty = DependencyProperty.Register("SettingMinimum", typeof(double?), typeof(NahimicSettingsLabel), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SettingMaxProperty = DependencyProperty.Register("SettingMaximum", typeof(double?), typeof(NahimicSettingsLabel), new UIPropertyMetadata(null));

        public double Minimum
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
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

        public NahimicSettingsLabel()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ENahimicSettingType type = default(ENahimicSettingType);
            this.SettingsHandler.NSSetting.GetType(ref type);
            switch (type)
            {
                case ENahimicSettingType.NahimicSettingTypeFloat:
                {
                    float fMin, fMax, fStep;
                    // Traits come back as step, min and max; the step is not used here.
                    this.SettingsHandler.NSSetting.GetFloatTraits(out fStep, out fMin, out fMax);
                    if (SettingMinimum == null) SettingMinimum = fMin;
                    if (SettingMaximum == null) SettingMaximum = fMax;
                    // The setting range is adopted as the display range only while both ends are
                    // still 0. For example, a float setting with traits -12 to 12 and no Minimum
                    // or Maximum given ends with a display range of -12 to 12.
                    if (Minimum == Maximum && Minimum == 0)
                    {
                        Minimum = SettingMinimum.Value;
                        Maximum = SettingMaximum.Value;
                    }
                    break;
                }
                case ENahimicSettingType.NahimicSettingTypeLong:
                {
                    int lMin, lMax, lStep;
                    this.SettingsHandler.NSSetting.GetLongTraits(out lStep, out lMin, out lMax);
                    // Integer trait values convert implicitly to double?.
                    if (SettingMinimum == null) SettingMinimum = lMin;
                    if (SettingMaximum == null) SettingMaximum = lMax;
                    if (Minimum == Maximum && Minimum == 0)
                    {
                        Minimum = SettingMinimum.Value;
                        Maximum = SettingMaximum.Value;
                    }
                    break;
                }
                // Bool settings have no range, so SettingMinimum and SettingMaximum stay null.
                case ENahimicSettingType.NahimicSettingTypeBool:
                {
                    break;
                }
            }

            UpdateLabel();
        }

        private void UpdateLabel()
        {
            ENahimicSettingType type = default(ENahimicSettingType);
            this.SettingsHandler.NSSetting.GetType(ref type);
            switch (type)
            {
                case ENahimicSettingType.NahimicSettingTypeFloat:
                {
                    // The float path reads SettingMinimum.Value and SettingMaximum.Value, so both
                    // must be non-null: set by the caller or filled by the Loaded handler.
                    float fSetting = 0;
                    this.SettingsHandler.NSSetting.GetFloatSetting(out fSetting);
                    // Scale the setting to the control
                    double value = NahimicSettingsUtils.Scale(fSetting, SettingMinimum.Value, SettingMaximum.Value, Minimum, Maximum);
                    // The scaled double is shown with its default string formatting.
                    PART_Label.Content = value;
                    break;
                }
                case ENahimicSettingType.NahimicSettingTypeLong:
                {
                    int lSetting = 0;
                    this.SettingsHandler.NSSetting.GetLongSetting(out lSetting);
                    // Long values are shown raw; the range properties play no part.
                    PART_Label.Content = lSetting;
                    break;
                }
                case ENahimicSettingType.NahimicSettingTypeBool:
                {
                    bool bSetting = false;
                    this.SettingsHandler.NSSetting.GetBoolSetting(out bSetting);
                    PART_Label.Content = bSetting;
                    break;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label label = GetTemplateChild("PART_Label") as Label;
            if (label != null)
                PART_Label = label;
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            this.SettingsHandler.IsBlind = true;
            UpdateLabel();
            this.SettingsHandler.IsBlind = false;
        }
    }
}
