/*
 * A WPF user control that shows one named sound profile as a radio button and keeps it in step
 * with the profile the default application is using. Setting ProfileName looks the profile up by
 * name among the global settings object's profiles and enables the button only on a match.
 * UpdateRadioButton then checks the button when the application's current profile equals that
 * profile. On load the control opens the default application, hooks the button's Checked event and
 * registers itself as a notification client. From then on, checking the button pushes the profile
 * to the application, and backend notifications re-sync the button on the UI thread through the
 * Dispatcher. Unloading unhooks the event and unregisters the client.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using INSApplication = NahimicSettingsControlLib.INSApplication;
using INSProfile = NahimicSettingsControlLib.INSProfile;
using ENahimicSetting = NahimicSettingsControlLib.ENahimicSetting;
using ZaldeNix.ProfileControls;
using INSControl = NahimicSettingsControlLib.INSControl;
using INSNotificationClient = NahimicSettingsControlLib.INSNotificationClient;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for ProfileRadioButton.xaml
    /// </summary>
    [TemplatePart(Name = "PART_RadioButton", Type = typeof(RadioButton))]
    public partial class ProfileRadioButton : UserControl, INSNotificationClient
    {
        /// <summary>
        /// Assigning Application re-syncs the checked state against that application's current
        /// profile.
        /// </summary>
        public static readonly DependencyProperty ApplicationProperty = 
                DependencyProperty.Register("Application", typeof(INSApplication), typeof(ProfileRadioButton),
                new PropertyMetadata(new PropertyChangedCallback(OnApplicationChanged)));

        /// <summary>
        /// A new name first re-resolves _profile and then re-syncs the button.
        /// </summary>
        public static readonly DependencyProperty ProfileNameProperty = 
                DependencyProperty.Register("ProfileName", typeof(string), typeof(ProfileRadioButton),
                new PropertyMetadata(new PropertyChangedCallback(OnProfileNameChanged)));

        /// <summary>
        /// Defaults to SettingsUserControl.DefaultProfileId. UpdateRadioButton overwrites it with
        /// the id of the profile the application is using, which need not be this button's profile.
        /// </summary>
        public static readonly DependencyProperty CurrentProfileIdProperty =
                DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(ProfileRadioButton), 
                new PropertyMetadata(SettingsUserControl.DefaultProfileId));


        /// <summary>
        /// Raised after the profile has been applied, with this control as sender.
        /// </summary>
        public event EventHandler Checked;
        public event EventHandler Unchecked;

        /// <summary>
        /// Wrapper of the profile whose name equals ProfileName. It is null when there was no match
        /// or the lookup threw, and null keeps the button disabled.
        /// </summary>
        private ProfileControls.NSProfile _profile = null;

        public ProfileRadioButton()
        {
            InitializeComponent();
        }

        private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileRadioButton profileSelector = (ProfileRadioButton)d;
            profileSelector.UpdateRadioButton();
        }
        private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileRadioButton profileSelector = (ProfileRadioButton)d;
            // SetProfile must run before UpdateRadioButton so the comparison uses the newly
            // resolved profile.
            profileSelector.SetProfile((string)e.NewValue);
            profileSelector.UpdateRadioButton();
        }

        #region Properties
        public INSApplication Application
        {
            get
            {
                return (INSApplication)GetValue(ApplicationProperty);
            }
            set
            {
                SetValue(ApplicationProperty, value);
            }
        }
        public Guid CurrentProfileId
        {
            get 
            { 
                return (Guid)GetValue(CurrentProfileIdProperty); 
            }
            set 
            { 
                SetValue(CurrentProfileIdProperty, value); 
            }
        }
        public string ProfileName
        {
            get
            {
                return (string)GetValue(ProfileNameProperty);
            }
            set
            {
                SetValue(ProfileNameProperty, value);
            }
        }

        /// <summary>
        /// Reports Guid.Empty while no profile is resolved.
        /// </summary>
        public Guid ProfileId
        {
            get
            {
                if (_profile == null)
                    return Guid.Empty;
                return _profile.ID;
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Open default application
            INSApplication application = null;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
            // This assignment fires OnApplicationChanged, which already re-syncs the button when
            // _profile is set.
            Application = application;

            // Initialize state of radio button
            if (_profile == null)
            {
                // Prevent use of uninitialized RadioButton
                PART_RadioButton.IsChecked = false;
                PART_RadioButton.IsEnabled = false;
            }
            else
            {
                UpdateRadioButton();                
            }

            // Getting update when settings are changed
            PART_RadioButton.Checked += PART_RadioButton_Checked;
            // The registration call takes the interface by ref, so this is first copied into a
            // local of the interface type; unregistering does the same.
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stop listening to updates
            PART_RadioButton.Checked -= PART_RadioButton_Checked;
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        /// <summary>
        /// Radio button behavior
        /// </summary>
        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The profile is applied before listeners hear of it, so Checked handlers see the
            // application already switched.
            SetProfileOnApplication();
            if (Checked != null)
                Checked(this, e);
        }
        private void PART_RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Unchecked != null)
                Unchecked(this, e);
        }

        /// <summary>
        /// The field set by InitializeComponent is replaced only when the template supplies a
        /// RadioButton named PART_RadioButton.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RadioButton radioButton = GetTemplateChild("PART_RadioButton") as RadioButton;
            if (radioButton != null)
                PART_RadioButton = radioButton;
        }

        /// <summary>
        /// Finds a Profile object to match the supplied name. 
        /// </summary>
        /// <param name="profileName">String representing the name of the profile to match.</param>
        private void SetProfile(string profileName)
        {
            // Walks profiles by index from 0 to count-1 and stops at the first exact,
            // case-sensitive name match. A count of 0 falls straight through to the not-found
            // path, and so does any exception.
            try
            {
                int count = 0;
                NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);
                for (int i = 0; i < count; i++)
                {
                    INSProfile profile = null;
                    NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);

                    string currentProfileName;
                    profile.GetName(out currentProfileName);
                    if (currentProfileName == profileName)
                    {
                        _profile = new ProfileControls.NSProfile(profile);
                        PART_RadioButton.IsEnabled = true;
                        return;
                    }
                }
            }
            catch
            {
                // Profile not found
            }

            // Reached when nothing matched or the lookup threw. The button is disabled, but its
            // IsChecked value is left as it was.
            _profile = null;
            PART_RadioButton.IsEnabled = false;
        }
        /// <summary>
        ///  Toggles the RadioButton to match the current profile of the parent application
        /// </summary>
        private void UpdateRadioButton()
        {
            // Does nothing until both the profile and the application are set, so ProfileName and
            // Application may be assigned in either order.
            if (_profile != null && Application != null)
            {
                INSProfile profile;
                Application.GetProfile(out profile);
                ProfileControls.NSProfile profileInUse = new ProfileControls.NSProfile(profile);
                CurrentProfileId = profileInUse.ID;
                // Equality is decided by NSProfile.Equals between a fresh wrapper of the
                // application's profile and this button's wrapper.
                if (profileInUse.Equals(_profile))
                    PART_RadioButton.IsChecked = true;
                else
                    PART_RadioButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Send this RadioButton's Profile to be used by the application
        /// </summary>
        private void SetProfileOnApplication()
        {
            if (_profile != null && Application != null)
            {
                Application.SetProfile(_profile.INSProfile);
            }
        }

        /// <summary>
        /// appId is ignored, so any application change re-syncs. The work is queued with
        /// BeginInvoke so it runs on the thread that owns the control, and this method returns
        /// without waiting.
        /// </summary>
        public void ApplicationChanged(Guid appId) 
        {
            Console.WriteLine("ProfileSelector ApplicationChanged");

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                UpdateRadioButton();
            }));
        }
        public void ProfileAdded(Guid profileId) { }
        /// <summary>
        /// Re-resolves the profile by name, so a button whose profile was removed ends up disabled.
        /// </summary>
        public void ProfileRemoved(Guid profileId) 
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                SetProfile(ProfileName);
            }));
        }
        /// <summary>
        /// This control ignores the remaining notification callbacks.
        /// </summary>
        public void GlobalSettingChanged(ENahimicSetting value) { }
        public void GlobalStreamListChanged() { }
        public void ApplicationAdded(Guid appId) { }
        public void ApplicationRemoved(Guid appId) { }
        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value) { }
        public void ApplicationStreamListChanged(Guid profileId) { }
        public void ProfileChanged(Guid profileId) { }
        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value) { }
    }
}
