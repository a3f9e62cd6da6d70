/*
 * A label that shows the name of the current equalizer preset and shows "Custom" when the backend
 * returns no name. The setting list holds all ten band-gain settings. The text is read on load and
 * again in Notify, with the handler's IsBlind flag raised around the refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    public partial class NahimicSettingsEQPresetLabel : SettingsUserControl
    {
        public NahimicSettingsEQPresetLabel()
        {
            InitializeComponent();
            // All ten band gains, GAIN1 through GAIN10, form this control's setting list instead
            // of a single NSetting.
            NSettingList = new NahimicSettingEntryList {
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN2),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN3),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN4),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN5),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN6),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN7),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN8),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN9),
                new NahimicSettingEntry(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN10)
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label label = GetTemplateChild("PART_Label") as Label;
            if (label != null)
                PART_Label = label;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLabel();
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }


        private void UpdateLabel()
        {
            string presetName;
            this.SettingsHandler.NSProfile.GetCurrentEqPreset(out presetName);
            // A null preset name is shown as "Custom".
            if (presetName == null)
                presetName = "Custom";
            PART_Label.Content = presetName;
        }
        public override void Notify(ENahimicSetting eSetting)
        {
            // IsBlind is true only while the label refreshes; it is not reset if UpdateLabel
            // throws.
            this.SettingsHandler.IsBlind = true;
            UpdateLabel();
            this.SettingsHandler.IsBlind = false;
        }
    }
}
