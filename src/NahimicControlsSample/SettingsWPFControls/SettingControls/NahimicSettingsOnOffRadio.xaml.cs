/*
 * Keeps a radio button in step with a boolean setting held by SettingsHandler. Init does its work
 * only after both OnApplyTemplate and the Loaded handler have run, in either order: it reads the
 * setting, checks the radio (inverted for an off button), sets State, and only then attaches the
 * Checked and Unchecked handlers. Those handlers write the radio's meaning back to the settings in
 * NSSettingList through UpdateNSSetting, and Notify brings outside changes in through
 * UpdateRadioBox. Init and UpdateRadioBox raise IsMuted around their programmatic changes, so
 * UpdateNSSetting returns without writing while it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using NahimicSettingsControlLib;


namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSRadio", Type = typeof(System.Windows.Controls.RadioButton))]

    /// <summary>
    /// Interaction logic for NahimicSettingsOnOffRadio.xaml
    /// </summary>
    public partial class NahimicSettingsOnOffRadio : SettingsUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after UpdateNSSetting has run, passing on the radio's own sender and event args.
        /// </summary>
        public event EventHandler Checked;
        public event EventHandler Unchecked;

        /// <summary>
        /// Raised from the State setter with PART_NSRadio as sender, on every assignment, even when
        /// the value does not change.
        /// </summary>
        public event EventHandler OnStateChanged;


        public event PropertyChangedEventHandler PropertyChanged;


         /// <summary>
         /// State holds the setting's boolean, not the radio's checked state: for an off button
         /// that is checked, State is false.
         /// </summary>
         public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register
            ("State", typeof(bool), typeof(NahimicSettingsOnOffRadio));

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register
            ("GroupName", typeof(string), typeof(NahimicSettingsOnOffRadio));
       
        /// <summary>
        /// Inverts the mapping between checked and setting value: an off button that is checked
        /// stands for false, and an unchecked one stands for true.
        /// </summary>
        public static readonly DependencyProperty IsOffButtonProperty =
            DependencyProperty.Register
            ("IsOffButton", typeof(bool), typeof(NahimicSettingsOnOffRadio));

        /// <summary>
        /// _initialized stops Init from attaching the handlers twice, _settingisready records that
        /// Loaded has run, and _iscontrolinitialized records that the template has been applied.
        /// </summary>
        private bool _initialized;
        private bool _settingisready = false;
        private bool _iscontrolinitialized = false;

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            // Events fire only through this wrapper; a binding that sets StateProperty directly
            // skips OnStateChanged and PropertyChanged.
            set
            {
                SetValue(StateProperty, value);
               
                if (OnStateChanged != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs();
                    OnStateChanged(PART_NSRadio, args);
                }
                NotifyPropertyChanged("State");
            }
        }

        public bool IsOffButton
        {
            get { return (bool)GetValue(IsOffButtonProperty); }
            set { SetValue(IsOffButtonProperty, value); }
        }
        
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public NahimicSettingsOnOffRadio()
        {
            InitializeComponent();
        }
        public NahimicSettingsOnOffRadio(bool bExpertMode) : base(bExpertMode)
        {
            InitializeComponent();
        }

        void Init()
        {
            if (!IsSettingValid) return;

            // Both readiness flags must be set, so whichever of Loaded or OnApplyTemplate comes
            // second is the call that does the work.
            if (_iscontrolinitialized && _settingisready && !_initialized)
            {
                SettingsHandler.IsMuted = true;

                bool Predicate;
                SettingsHandler.NSSetting.GetBoolSetting(out Predicate);

                bool isChecked;
                if (IsOffButton)
                    isChecked = !Predicate;
                else
                    isChecked = Predicate;


                // GroupName is set before IsChecked, so checking this radio clears the other
                // radios in the same group.
                PART_NSRadio.GroupName = GroupName;

                PART_NSRadio.IsChecked = isChecked;
                State = Predicate;

                // The handlers are attached after the initial IsChecked assignment, so that
                // assignment never reaches UpdateNSSetting.
                PART_NSRadio.Checked += NSRadioButton_Checked;
                PART_NSRadio.Unchecked += NSRadioButton_Unchecked;

                SettingsHandler.IsMuted = false;

                _initialized = true;
            }
        }

        void Uninit()
        {
            if (!_initialized) return;

            if (!IsSettingValid) return;

            // Detaching here and resetting _initialized lets a later Init attach again, for
            // example after the control is reloaded or retemplated.
            PART_NSRadio.Checked -= NSRadioButton_Checked;
            PART_NSRadio.Unchecked -= NSRadioButton_Unchecked;

            _initialized = false;
        }


        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _settingisready = true;
            Init();
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit();
        }

        /// <summary>
        /// In an On and Off pair, one click fires Checked on one radio and Unchecked on the other.
        /// Both compute the same target value, so the second call finds nothing to change.
        /// </summary>
        void NSRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsSettingValid) return;

            UpdateNSSetting();

            if (Checked != null)
                Checked(sender, e);
        }

        void NSRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsSettingValid) return;

            UpdateNSSetting();

            if (Unchecked != null)
                Unchecked(sender, e);
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid) return;
            UpdateRadioBox();
        }


        /// <summary>
        /// True only when NSSetting exists and reports the bool type. Every handler returns early
        /// otherwise, so a control bound to a non-boolean setting stays inert.
        /// </summary>
        bool IsSettingValid
        {
            get
            {
                if (this.SettingsHandler.NSSetting == null) return false;
                ENahimicSettingType type = default(ENahimicSettingType);
                this.SettingsHandler.NSSetting.GetType(ref type);
                if (type != ENahimicSettingType.NahimicSettingTypeBool) return false;
                return true;
            }
        }

        void UpdateNSSetting()
        {
            if (this.SettingsHandler.IsMuted) return;

            // Only the settings whose value differs are written. State is updated for each write,
            // so OnStateChanged may fire once per setting changed.
            foreach (INSSetting setting in this.SettingsHandler.NSSettingList)
            {
                bool predicate;
                setting.GetBoolSetting(out predicate);
                bool isChecked;
                if (IsOffButton)
                    isChecked = !PART_NSRadio.IsChecked.Value;
                else
                    isChecked = PART_NSRadio.IsChecked.Value;

                if (predicate != isChecked)
                {
                    setting.SetBoolSetting(isChecked);
                    State = isChecked;
                }
            }
        }

        void UpdateRadioBox()
        {
            // This is XOR of IsChecked and IsOffButton: an off button that is unchecked means
            // true, and a plain button that is checked means true.
            bool currentValue = (PART_NSRadio.IsChecked.Value && !IsOffButton) ||
                (!PART_NSRadio.IsChecked.Value && IsOffButton);
            bool stateValue;
            this.SettingsHandler.NSSetting.GetBoolSetting(out stateValue);

            // The radio and State are changed only when the radio disagrees with the setting. The
            // Checked or Unchecked event that follows sees IsMuted and does not write back.
            if (currentValue != stateValue)
            {
                this.SettingsHandler.IsMuted = true;

                if (IsOffButton)
                    PART_NSRadio.IsChecked = !stateValue;
                else
                    PART_NSRadio.IsChecked = stateValue;
                State = stateValue;

                this.SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            // Detaching first matters when the template is reapplied: the handlers leave the old
            // part before Init attaches them to the new one.
            Uninit();

            base.OnApplyTemplate();
            // If the template has no RadioButton with this name, the field keeps the element
            // created by InitializeComponent.
            System.Windows.Controls.RadioButton lPART_NSRadio = this.GetTemplateChild("PART_NSRadio") as System.Windows.Controls.RadioButton;
            if (lPART_NSRadio != null)
            {
                PART_NSRadio = lPART_NSRadio;
            }

            _iscontrolinitialized = true;
            this.Init();
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
