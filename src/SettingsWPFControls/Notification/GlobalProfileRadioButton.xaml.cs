/*
 * Shows whether one library profile, named by ProfileName, is the global profile, and makes it
 * global when checked. ProfileName is resolved to a profile by scanning the library's profiles,
 * which also enables or disables the button. UpdateRadioButton then compares that profile's ID
 * with the global profile's ID. Checking the button sets both the global profile and the
 * Application's profile, raises Checked and re-reads the global state. On load the control opens
 * the default application and registers for notifications; it resolves the name again when a
 * profile is removed and re-syncs when the global selection changes.
 */
using System;

using System.Windows;
using System.Windows.Controls;


using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;
namespace ZaldeNix
{
    [TemplatePart(Name = "PART_RadioButton", Type = typeof(RadioButton))]
    public partial class GlobalProfileRadioButton : UserControl, INSNotificationClient2, INSNotificationClient
    {
        /// <summary>
        /// Application that receives the profile when the button is checked; any change re-syncs
        /// the check state.
        /// </summary>
        public static readonly DependencyProperty ApplicationProperty =
            DependencyProperty.Register("Application", typeof(INSApplication), typeof(GlobalProfileRadioButton), new PropertyMetadata(OnApplicationChanged));
        /// <summary>
        /// Name of the profile this button stands for. Each change resolves it again against the
        /// library's profiles.
        /// </summary>
        public static readonly DependencyProperty ProfileNameProperty =
            DependencyProperty.Register("ProfileName", typeof(String), typeof(GlobalProfileRadioButton), new PropertyMetadata(OnProfileNameChanged));
        /// <summary>
        /// Global profile ID last read by UpdateRadioButton.
        /// </summary>
        public static readonly DependencyProperty CurrentProfileIdProperty =
            DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(GlobalProfileRadioButton), new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GlobalProfileRadioButton profileRadioButton = (GlobalProfileRadioButton)d;

            profileRadioButton.UpdateRadioButton();
        }

        private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GlobalProfileRadioButton globalProfileRadioButton = ((GlobalProfileRadioButton)d);
            globalProfileRadioButton.SetProfile(e.NewValue.ToString());

            globalProfileRadioButton.UpdateRadioButton();
        }

        public INSApplication Application
        {
            get { return (INSApplication)GetValue(ApplicationProperty); }
            set { SetValue(ApplicationProperty, value); }
        }
        public Guid CurrentProfileId
        {
            get { return (Guid)GetValue(CurrentProfileIdProperty); }
            set { SetValue(CurrentProfileIdProperty, value); }
        }
        public string ProfileName
        {
            get { return (string)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }
        /// <summary>
        /// Guid.Empty while no profile named ProfileName has been found.
        /// </summary>
        public Guid ProfileId
        {
            get
            {
                if (this._profile == null)
                {
                    return Guid.Empty;
                }
                return this._profile.ID;
            }
        }

        /// <summary>
        /// Profile resolved from ProfileName. While it is null, the button is disabled.
        /// </summary>
        private NSProfile _profile;

        public event EventHandler Checked;

        public event EventHandler Unchecked;

        public GlobalProfileRadioButton()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            INSApplication app = null;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out app);
            // Setting Application fires OnApplicationChanged, which already runs
            // UpdateRadioButton.
            this.Application = app;
            // With no resolved profile, the button is forced to unchecked and disabled, since
            // UpdateRadioButton alone would leave it as it is.
            if (_profile == null)
            {
                PART_RadioButton.IsChecked = false;
                PART_RadioButton.IsEnabled = false;
            }
            else
            {
                UpdateRadioButton();
            }

            // Checked is subscribed after the initial sync, so setting IsChecked above does not
            // write the global profile again.
            PART_RadioButton.Checked += PART_RadioButton_Checked;
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_RadioButton.Checked -= PART_RadioButton_Checked;
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The profile is applied before Checked is raised, so handlers see it in place.
            // UpdateRadioButton then re-reads the state the library reports.
            SetProfile();
            if (this.Checked != null)
            {
                this.Checked(this, e);
            }

            UpdateRadioButton();
        }

        private void PART_RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.Unchecked != null)
            {
                this.Unchecked(this, e);
            }
        }

        public override void OnApplyTemplate()
        {
            RadioButton radioButton;
            
            base.OnApplyTemplate();
            radioButton = this.GetTemplateChild("PART_RadioButton") as RadioButton;
            if (radioButton != null)
            {
                this.PART_RadioButton = radioButton;
            }
        }

        /// <summary>
        /// Looks for the first library profile whose name equals profileName, keeps it and enables
        /// the button. Example: with profiles "A", "B", "A" and the name "A", the profile at index
        /// 0 is kept. No match, or any exception while scanning, ends with _profile set to null and
        /// the button disabled.
        /// </summary>
        private void SetProfile(string profileName)
        {
            try
            {
                int nCount = 0;
                int nIndex;
                NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref nCount);
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    INSProfile nSProfile = null;
                    NahimicSettingsControl.s_NahimicSettings.GetProfile(nIndex, ref nSProfile);
                    string name = null;
                    nSProfile.GetName(out name);
                    if (name == profileName)
                    {
                        this._profile = new NSProfile(nSProfile);
                        PART_RadioButton.IsEnabled = true;
                        return;
                    }
                }
            }
            catch
            {
            }
            _profile = null;
            PART_RadioButton.IsEnabled = false;
        }

        private void UpdateRadioButton()
        {
            // Starts as Guid.Empty and is filled in by GetId.
            Guid eId = new Guid();
            // Without a resolved profile, the check state is left unchanged.
            if (this._profile != null)
            {
                INSProfile nSProfileCurrentProfile = null;
                NahimicSettingsControl.s_NahimicSettings.GetGlobalProfile(out nSProfileCurrentProfile);
                nSProfileCurrentProfile.GetId(ref eId);
                CurrentProfileId = eId;
                // The button is checked only when the global profile's ID equals this profile's
                // ID; otherwise it is unchecked.
                if (this._profile.ID == eId)
                {
                    PART_RadioButton.IsChecked = true;
                    return;
                }
                PART_RadioButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Applies the resolved profile globally and to Application, and does nothing while no
        /// profile is resolved. Application is set on load before the Checked handler is attached.
        /// </summary>
        private void SetProfile()
        {
            if (_profile != null)
            {
                NahimicSettingsControl.s_NahimicSettings.SetGlobalProfile(_profile.INSProfile);
                Application.SetProfile(_profile.INSProfile);
            }
        }

        #region INSNotificationClient2 Members

        public void ApplicationChanged(Guid appId)
        {
        }

        public void ProfileAdded(Guid profileId)
        {

        }

        public void ProfileRemoved(Guid profileId)
        {
            // The removed profile may be this one, so the name is resolved again on the
            // dispatcher; the button is disabled when the profile no longer exists.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.SetProfile(this.ProfileName);
                }));

        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {
        }

        /// <summary>
        /// Re-syncs the check state with the new global profile, on the dispatcher thread.
        /// </summary>
        public void GlobalProfileSelectionChanged(Guid newGlobalProfileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.UpdateRadioButton();
            }));
        }

        public void GlobalStreamListChanged()
        {
        }

        public void ApplicationAdded(Guid appId)
        {
        }

        public void ApplicationRemoved(Guid appId)
        {
        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting eSetting)
        {
        }

        public void ApplicationStreamListChanged(Guid appId)
        {
        }

        public void ProfileChanged(Guid profileId)
        {
        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting)
        {
        }

        #endregion
    }
}
