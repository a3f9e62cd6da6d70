/*
 * Shows the name of the current reverb zone in a label. On Loaded and on each Notify it reads the
 * long setting as an Id and displays the name Reverb gives that Id, or "Unknown" outside the
 * table. Notify sets the handler's IsBlind flag while it refreshes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NahimicSettingsControlLib;


namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]

    /// <summary>
    /// Interaction logic for NahimicSettingsReverbLabel.xaml
    /// </summary>
    public partial class NahimicSettingsReverbLabel : SettingsUserControl
    {
        public NahimicSettingsReverbLabel()
        {
            InitializeComponent();
            this.NSetting = ENahimicSetting.EAudioTheater_CurrentReverbZoneId;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label lPART_Label = this.GetTemplateChild("PART_Label") as Label;
            if (lPART_Label != null)
            {
                PART_Label = lPART_Label;
            }
        }


        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLabel();
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        void UpdateLabel()
        {
            int nReverbId = 0;
            this.SettingsHandler.NSSetting.GetLongSetting(out nReverbId);
            // A temporary Reverb is built only for its Id-to-name lookup; for example, Id 4 shows
            // "Church".
            PART_Label.Content = new Reverb(nReverbId).Name;
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            this.SettingsHandler.IsBlind = true;
            UpdateLabel();

            this.SettingsHandler.IsBlind = false;
        }
    }
}
