/*
 * A combo box for choosing the global device id from the fixed entries of
 * NahimicSettingsManualDeviceIdsList; the setting stores the id as a GUID string. On load it reads
 * the global manual-override flag from the store. If the flag is set, it selects the entry
 * matching the stored GUID and only then hooks SelectionChanged, which writes the chosen entry's
 * id back. If the flag is clear, the combo box is disabled. IsMuted is held true while the
 * selection is set from code, and the selection handler checks it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSManualDeviceIdSelector", Type = typeof(ComboBox))]
    public partial class NahimicSettingsManualDeviceIdSelector : SettingsUserControl
    {
        private NahimicSettingsManualDeviceIdsList _ManualDeviceIdsList = new NahimicSettingsManualDeviceIdsList();

        public NahimicSettingsManualDeviceIdSelector()
        {
            // Binds the control to the global device id setting, which the handler reads and
            // writes as a string.
            this.NSetting = ENahimicSetting.NSETTINGID_GLOBAL_DEVID;
            InitializeComponent();
        }
        ~NahimicSettingsManualDeviceIdSelector() 
        { 
        }

        private void NSManualDeviceIdSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made from code while muted during load are not written back.
            if (this.SettingsHandler.IsMuted)
                return;

            try
            {
                ManualDeviceId item = (ManualDeviceId)PART_NSComboBox.SelectedItem;
                if (item != null)
                {
                    // Guid.ToString writes the hyphenated 36-character form.
                    this.SettingsHandler.NSSetting.SetStringSetting(item.Id.ToString());
                }
            }
            catch (COMException ex)
            {
                // COM failures are only logged; the selection stays as the user chose it.
                Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
            }
        }

        private void NahimicSettingsManualDeviceIdSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                INSStore store;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                INSSetting setting;
                store.OpenSetting(ENahimicSetting.NSETTINGID_GLOBAL_MANUAL_OVERRIDE, out setting);
                bool isManualOverride;
                setting.GetBoolSetting(out isManualOverride);

                // enable the dev id selector only if manual override is true
                if (isManualOverride)
                {
                    this.SettingsHandler.IsMuted = true;

                    string sId;
                    this.SettingsHandler.NSSetting.GetStringSetting(out sId);
                    Guid guid = new Guid(sId);

                    PART_NSComboBox.ItemsSource = _ManualDeviceIdsList;
                    // If no entry matches the stored GUID, nothing is selected. The list ids are
                    // distinct, so at most one entry matches.
                    foreach (ManualDeviceId item in _ManualDeviceIdsList)
                    {
                        if (item.Id == guid)
                        {
                            PART_NSComboBox.SelectedItem = item;
                        }
                    }
                    // Hooked after the initial selection, so that selection never reaches the
                    // handler.
                    PART_NSComboBox.SelectionChanged += NSManualDeviceIdSelector_SelectionChanged;
                    this.SettingsHandler.IsMuted = false;

                }
                else
                    PART_NSComboBox.IsEnabled = false;
            }
            catch (COMException ex)
            {
                // Clears the mute in case the exception came after it was set, so later selections
                // are not ignored.
                this.SettingsHandler.IsMuted = false;
                Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
            }
        }
        private void NahimicSettingsManualDeviceIdSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_NSComboBox.SelectionChanged -= NSManualDeviceIdSelector_SelectionChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ComboBox comboBox = GetTemplateChild("PART_NSComboBox") as ComboBox;
            if (comboBox != null)
                PART_NSComboBox = comboBox;
        }
        /// <summary>
        /// Runs without setting IsMuted. If the selection changes while the handler is hooked, the
        /// handler writes the same id back to the setting.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            string strGuid;
            this.SettingsHandler.NSSetting.GetStringSetting(out strGuid);
            Guid guid = new Guid(strGuid);
            PART_NSComboBox.ItemsSource = _ManualDeviceIdsList;     // For redrawing order
            foreach (ManualDeviceId item in _ManualDeviceIdsList)
            {
                if (item.Id == guid)
                {
                    PART_NSComboBox.SelectedItem = item;
                }
            }
        }
    }
}
