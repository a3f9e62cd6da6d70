/*
 * A checkbox bound to a boolean setting and mirrored in the State dependency property. On load it
 * hooks the checkbox events once and copies the setting into the checkbox while IsMuted is set.
 * When the user toggles the checkbox, the new state is written to every setting in the handler's
 * list and Checked or Unchecked is raised. Notify pulls the backend value back into the checkbox.
 * Each of these paths first checks IsSettingValid, which requires a non-null setting of bool type.
 * _eventHandlersInitialized stops the hooks from being added twice by Loaded and OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using System.Resources;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_CheckBox", Type = typeof(CheckBox))]
    public partial class NahimicSettingsOnOff : SettingsUserControl
    {
        /// <summary>
        /// Defaults to true. A change is copied into the checkbox, which raises the checkbox's own
        /// events.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOff), new PropertyMetadata(true, new PropertyChangedCallback(OnStateChanged)));

        private bool _eventHandlersInitialized;

        public event EventHandler Checked;
        public event EventHandler Unchecked;

        #region Properties
        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        #endregion

        public NahimicSettingsOnOff()
        {
            InitializeComponent();
        }
        public NahimicSettingsOnOff(bool bExpertMode)
            : base(bExpertMode)
        {
            InitializeComponent();
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NahimicSettingsOnOff control = (NahimicSettingsOnOff)d;
            // Setting IsChecked raises Checked or Unchecked on the checkbox. When the handlers are
            // hooked and not muted, an outside State change therefore reaches the backend.
            control.PART_CheckBox.IsChecked = (bool)e.NewValue;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitEventHandlers();
            InitCheckBoxState();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UninitEventHandlers();
        }

        private void InitEventHandlers()
        {
            // Both Loaded and OnApplyTemplate call this, so the flag keeps the handlers from being
            // added twice.
            if (_eventHandlersInitialized) return;

            PART_CheckBox.Checked += PART_CheckBox_Checked;
            PART_CheckBox.Unchecked += PART_CheckBox_Unchecked;

            _eventHandlersInitialized = true;
        }
        private void UninitEventHandlers()
        {
            if (!_eventHandlersInitialized) return;

            PART_CheckBox.Checked -= PART_CheckBox_Checked;
            PART_CheckBox.Unchecked -= PART_CheckBox_Unchecked;

            _eventHandlersInitialized = false;
        }
        private void InitCheckBoxState()
        {
            if (!IsSettingValid)
                return;

            // Muted so that the IsChecked assignment below, which raises the checkbox events, does
            // not write the value straight back.
            this.SettingsHandler.IsMuted = true;
            bool bSetting;
            this.SettingsHandler.NSSetting.GetBoolSetting(out bSetting);
            PART_CheckBox.IsChecked = bSetting;
            // SetCurrentValue updates State without replacing a binding or local value on it.
            this.SetCurrentValue(StateProperty, bSetting);
            this.SettingsHandler.IsMuted = false;
        }

        private void PART_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid) 
                return;
            // UpdateNSSetting skips the write while muted, but State is still updated and the
            // event still raised.
            UpdateNSSetting();
            this.SetCurrentValue(StateProperty, true);
            if (Checked != null)
                Checked(sender, e);
        }
        private void PART_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;
            UpdateNSSetting();
            this.SetCurrentValue(StateProperty, false);
            if (Unchecked != null)
                Unchecked(sender, e);
        }

        /// <summary>
        /// update CheckBox when setting is changed
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
                return;
            UpdateCheckBox();
        }

        private bool IsSettingValid
        {
            get
            {
                // If the backend isn't ready yet, no setting
                if(this.SettingsHandler.NSSetting == null)
                    return false;
                // If it isn't a on/off setting, discard it
                ENahimicSettingType settingType = default(ENahimicSettingType);
                this.SettingsHandler.NSSetting.GetType(ref settingType);
                if (settingType != ENahimicSettingType.NahimicSettingTypeBool)
                    return false;
                return true;
            }
        }

        private void UpdateNSSetting()
        {
            if (this.SettingsHandler.IsMuted)
                return;

            // Writes to every setting in the list, not only NSSetting, and skips settings that
            // already hold the checkbox state.
            foreach (INSSetting setting in this.SettingsHandler.NSSettingList)
            {
                bool bSetting;
                setting.GetBoolSetting(out bSetting);
                // The bool? is cast to bool, so this requires a checked or unchecked state, not
                // indeterminate.
                bool bState = (bool)PART_CheckBox.IsChecked;
                if (bSetting != bState)
                    setting.SetBoolSetting(bState);
            }
        }
        private void UpdateCheckBox()
        {
            bool bState = (bool)PART_CheckBox.IsChecked;
            bool bSetting;
            this.SettingsHandler.NSSetting.GetBoolSetting(out bSetting);
            // The checkbox is touched only when it differs from the backend, and it is muted so
            // the events this raises do not write back.
            if (bState != bSetting)
            {
                this.SettingsHandler.IsMuted = true;
                PART_CheckBox.IsChecked = bSetting;
                this.SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            // Unhooks the current checkbox before the template may replace it, then hooks
            // whichever checkbox is current after the template is applied.
            UninitEventHandlers();

            base.OnApplyTemplate();

            CheckBox checkbox = GetTemplateChild("PART_CheckBox") as CheckBox;
            if (checkbox != null)
                PART_CheckBox = checkbox;

            InitEventHandlers();
        }
    }
}
