/*
 * Shows a boolean setting as an On/Off combo box and keeps the two in step in both directions. A
 * choice made by the user is written to every setting in the handler's NSSettingList, while Notify
 * callbacks read the handler's NSSetting and move the selection to match. The handler's IsMuted
 * flag breaks the loop: it is set while the code itself changes the selection, so the
 * SelectionChanged that follows does not write back. Loading, selection handling and Notify all do
 * nothing unless NSSetting exists and has bool type.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_ComboBoxItem_On", Type = typeof(ComboBoxItem))]
    [TemplatePart(Name = "PART_ComboBoxItem_Off", Type = typeof(ComboBoxItem))]
    public partial class NahimicSettingsOnOffComboBox : SettingsUserControl
    {
        public NahimicSettingsOnOffComboBox()
        {
            InitializeComponent();
        }

        public NahimicSettingsOnOffComboBox(bool bExpertMode)
            : base(bExpertMode)
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOffComboBox));
        public bool State
        {
            get
            {
                return (bool)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        public event EventHandler SelectionChanged;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)   return;
            // The initial selection is set while muted, and the SelectionChanged handler is
            // attached only afterwards, so the initial selection causes neither a write nor the
            // public event.
            this.SettingsHandler.IsMuted = true;

            bool enable;
            this.SettingsHandler.NSSetting.GetBoolSetting(out enable);
            if (enable == true)
            {
                this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_On;
            }
            else
            {
                this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_Off;
            }
            this.State = enable;

            UpdateNSSetting();

            PART_ComboBox.SelectionChanged += PART_ComboBox_SelectionChanged;

            this.SettingsHandler.IsMuted = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)   return;
            PART_ComboBox.SelectionChanged -= PART_ComboBox_SelectionChanged;
        }

        private void PART_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the new choice first, then updates State, then passes the combo box's own
            // event on to outside listeners. When the change comes from UpdateComboBox, IsMuted is
            // set, so the write is skipped but State and the event still follow.
            if (!IsSettingValid)   return;
            UpdateNSSetting();
            
            State = (this.PART_ComboBox.SelectedItem == PART_ComboBoxItem_On);

            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)   return;
            UpdateComboBox();
        }

        /// <summary>
        /// A null NSSetting, or a setting type other than bool, makes this false.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                if (this.SettingsHandler.NSSetting == null)  return false;
                ENahimicSettingType type = default(ENahimicSettingType);
                this.SettingsHandler.NSSetting.GetType(ref type);
                if (type != ENahimicSettingType.NahimicSettingTypeBool) return false;
                return true;
            }
        }

        /// <summary>
        /// Each setting in the list is read first and set only when it differs, so settings that
        /// already match get no SetBoolSetting call. Example: list values [true, false] with On
        /// selected write only to the second setting.
        /// </summary>
        private void UpdateNSSetting()
        {
            if (this.SettingsHandler.IsMuted)   return;
            bool newValue = (this.PART_ComboBox.SelectedItem == PART_ComboBoxItem_On);
            foreach(INSSetting oNSSetting in this.SettingsHandler.NSSettingList)
            {
                bool bEnable;
                oNSSetting.GetBoolSetting(out bEnable);
                if (bEnable != newValue)
                {
                    oNSSetting.SetBoolSetting(newValue);
                }
            }
        }

        private void UpdateComboBox()
        {
            // Compares the selection with NSSetting only, not with the whole list; when the two
            // already agree nothing changes and no event fires.
            bool newValue = (this.PART_ComboBox.SelectedItem == PART_ComboBoxItem_On);
            bool bEnable;
            this.SettingsHandler.NSSetting.GetBoolSetting(out bEnable);
            if (newValue != bEnable)
            {
                // Muting around the assignment lets the attached selection handler update State
                // and raise SelectionChanged without writing the value back to the settings.
                this.SettingsHandler.IsMuted = true;
                if (bEnable == true)
                {
                    this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_On;
                }
                else
                {
                    this.PART_ComboBox.SelectedItem = this.PART_ComboBoxItem_Off;
                }
                this.SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var comboBox = GetTemplateChild("PART_ComboBox") as ComboBox;
            if (comboBox != null)
                PART_ComboBox = comboBox;

            var comboBoxItem_On = GetTemplateChild("PART_ComboBoxItem_On") as ComboBoxItem;
            if (comboBoxItem_On != null)
                PART_ComboBoxItem_On = comboBoxItem_On;

            var comboBoxItem_Off = GetTemplateChild("PART_ComboBoxItem_Off") as ComboBoxItem;
            if (comboBoxItem_Off != null)
                PART_ComboBoxItem_Off = comboBoxItem_Off;
        }
    }
}
