/*
 * Shows a combo box of the settings library's profiles and lets the user choose which one an
 * application uses. On load the control registers for library notifications and opens the
 * application (the default one unless ApplicationName already opened another). It then builds the
 * list and selects the application's current profile. When the user picks an entry, it is written
 * back to the application; selections made by UpdateSelectedProfile are flagged with _bUpdateUI so
 * they are not written back. Deletable profiles are hidden, except the one named after the
 * application's exe, which is listed under CustomOptionString. Library notifications are queued to
 * the dispatcher, which then rebuilds the list, reselects or re-raises SettingChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;


using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;


namespace ZaldeNix
{
    public class ProfileComboBox : ComboBox, INSNotificationClient
    {
        /// <summary>
        /// Application whose profile is shown and changed. ApplicationName opens it, or on load the
        /// default application if it is still null. It must be set before LoadProfiles runs,
        /// because LoadProfiles reads its exe name.
        /// </summary>
        private INSApplication _application;
        /// <summary>
        /// Profile last picked by the user or read from the application; UpdateSelectedProfile
        /// replaces it with a new wrapper each time it runs.
        /// </summary>
        private NSProfile _profile;
        /// <summary>
        /// True only while UpdateSelectedProfile assigns SelectedItem. The SelectionChanged handler
        /// checks it to tell code-driven changes from user changes.
        /// </summary>
        private bool _bUpdateUI;

        /// <summary>
        /// Raised on the dispatcher thread when the library reports a profile setting change; it
        /// passes along the profile id and the setting.
        /// </summary>
        public event ProfileSettingChangedEvent SettingChanged;

        /// <summary>
        /// Holds the ID of the selected item. The selection handler writes it, and nothing in this
        /// class reads it back.
        /// </summary>
        public static readonly DependencyProperty ProfileIdProperty = 
            DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileComboBox), new PropertyMetadata(SettingsUserControl.DefaultProfileId));
        /// <summary>
        /// Only a change runs the callback that opens an application, so the "Default" value alone
        /// opens nothing; the load path then opens the default application instead.
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty = 
            DependencyProperty.Register("ApplicationName", typeof(string), typeof(ProfileComboBox), new PropertyMetadata("Default", OnApplicationNameChanged));
        /// <summary>
        /// Passed on to the profile set to order the listed entries; a null value is passed on as
        /// well.
        /// </summary>
        public static readonly DependencyProperty ProfileComparerProperty = 
            DependencyProperty.Register("ProfileComparer", typeof(IComparer<NSProfile>), typeof(ProfileComboBox), new PropertyMetadata(null, OnProfileComparerChanged));
        public static readonly DependencyProperty CustomOptionStringProperty = DependencyProperty.Register("CustomOptionString", typeof(string), typeof(ProfileComboBox), new PropertyMetadata("Custom", OnCustomOptionStringChanged));

        private static void OnProfileComparerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox profileControl = (ProfileComboBox)d;

            profileControl.UpdateProfileComparer((IComparer<NSProfile>)e.NewValue);
        }

        public IComparer<NSProfile> ProfileComparer
        {
            get { return (IComparer<NSProfile>)GetValue(ProfileComparerProperty); }
            set { SetValue(ProfileComparerProperty, value); }
        }

        private static void OnApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox profileControl = (ProfileComboBox)d;

            string appName = (string)e.NewValue;
            if (appName != null)
            {
                try
                {
                    // If the call throws, the control is collapsed instead of the exception
                    // propagating. The selection is refreshed afterwards either way.
                    NahimicSettingsControl.s_NahimicSettings.OpenApplication(appName, ref profileControl._application);
                }
                catch
                {
                    profileControl.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With no application, the UpdateSelectedProfile call below returns without
                // touching the selection.
                profileControl._application = null;
            }

            profileControl.UpdateSelectedProfile();
        }

        private static void OnCustomOptionStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox profileControl = (ProfileComboBox)d;

            // The new label only matters while the custom entry is part of the list.
            if (profileControl._bShowCustomOption)
            {
                string customOption = (string)e.NewValue;

                if (customOption != null)
                {
                    if (profileControl._profiles.Count >= 1)
                    {
                        // Renames, in place, the entry that comes last in the set's order.
                        profileControl._profiles.Last().Name = customOption;
                    }
                }

                // Reselects so that a selected custom entry also picks up the new label.
                profileControl.UpdateSelectedProfile();
            }
        }

        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        public string CustomOptionString
        {
            get { return (string)GetValue(CustomOptionStringProperty); }
            set { SetValue(CustomOptionStringProperty, value); }
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        public ObservableSortedSet<NSProfile> Profiles
        {
            get { return _profiles; }
        }

        /// <summary>
        /// Backing collection bound as ItemsSource. Every LoadProfiles call clears and refills it.
        /// </summary>
        private ObservableSortedSet<NSProfile> _profiles = new ObservableSortedSet<NSProfile>();
        /// <summary>
        /// Turns on the custom-entry handling in LoadProfiles, UpdateSelectedProfile and
        /// OnCustomOptionStringChanged. It starts true and nothing in this class assigns it again.
        /// </summary>
        private bool _bShowCustomOption = true;

        public ProfileComboBox()
        {
            this.Loaded += ProfileComboBox_Loaded;
            this.Unloaded += ProfileComboBox_Unloaded;
            this.SelectionChanged += ProfileComboBox_SelectionChanged;
        }

        private void ProfileComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
            // Order matters here: LoadApplication must run before LoadProfiles, which calls
            // GetExeName on _application.
            LoadApplication();
            LoadProfiles();
        }

        private void ProfileComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            // Undoes the registration made in the Loaded handler.
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        private void ProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection was cleared, for example by SelectedItem =
            // null in UpdateSelectedProfile. In that case the event is only marked handled.
            if (e.AddedItems.Count > 0)
            {
                this._profile = (NSProfile)e.AddedItems[0];
                this.ProfileId = this._profile.ID;

                // Skipped while _bUpdateUI is set. The new item then came from the application's
                // own profile, so writing it back would repeat the same assignment.
                if (!_bUpdateUI)
                {
                    INSProfile nSProfile = null;

                    // The profile is reopened by ID, and the application receives that library
                    // interface rather than the item's wrapper.
                    NahimicSettingsControl.s_NahimicSettings.OpenProfile(this._profile.ID, out nSProfile);
                    this._application.SetProfile(nSProfile);
                }
            }
            // Marking the event handled stops the bubbling SelectionChanged routed event from
            // reaching parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the list from every library profile. With the custom option on, deletable
        /// profiles are left out. The first deletable profile named like the exe becomes the custom
        /// entry, and AddProfile creates one if none exists. Example: exe name "a.exe" with
        /// profiles Music (not deletable), "a.exe" (deletable) and "b.exe" (deletable) gives Music
        /// plus one entry labelled CustomOptionString, and "b.exe" is hidden. With the option off,
        /// all three profiles are listed.
        /// </summary>
        private void LoadProfiles()
        {
            Profiles.Clear();
            NSProfile defaultProfile = null;
            string customProfileName = null;

            this._application.GetExeName(ref customProfileName);
            int nCount = 0;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref nCount);
            bool customExists = false;
            for (int i = 0; i < nCount; ++i)
            {
                INSProfile nSProfile = null;

                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref nSProfile);
                string profileName = null;
                nSProfile.GetName(out profileName);
                bool canbeDeleted = false;
                nSProfile.CanBeDeleted(out canbeDeleted);
                NSProfile profile = new NSProfile(nSProfile);

                // & evaluates both bools. Once the custom option is on, a deletable profile never
                // reaches the else branch, whether or not it matched.
                if (_bShowCustomOption & canbeDeleted)
                {
                    if (!customExists && customProfileName == profileName)
                    {
                        defaultProfile = profile;
                        customExists = true;
                    }
                }
                else
                {
                    Profiles.Add(profile);
                }
            }
            if (_bShowCustomOption)
            {
                if (!customExists)
                {
                    INSProfile nSProfile = null;

                    // Creates a profile named after the exe when the library has none, so the
                    // custom entry always exists.
                    NahimicSettingsControl.s_NahimicSettings.AddProfile(customProfileName, ref nSProfile);
                    defaultProfile = new NSProfile(nSProfile);
                }
                defaultProfile.IsCustom = true;
                defaultProfile.Name = CustomOptionString;
                Profiles.Add(defaultProfile);
            }
            // ItemsSource is reassigned to the refilled set, and the application's profile is then
            // selected in it.
            this.ItemsSource = Profiles;
            UpdateSelectedProfile();
        }

        /// <summary>
        /// Reads the application's current profile and selects it without writing it back. A fresh
        /// NSProfile wrapper is built each time. If the profile is deletable and named after the
        /// exe, the wrapper gets the custom flag and label, matching the entry LoadProfiles added.
        /// A null profile clears the selection, and a null application leaves everything unchanged.
        /// </summary>
        private void UpdateSelectedProfile()
        {
            INSProfile iNSProfile = null;

            if (_application == null)
            {
                return;
            }
            // Must stay set until SelectedItem is assigned, because the SelectionChanged handler
            // runs inside that assignment.
            _bUpdateUI = true;
            _application.GetProfile(out iNSProfile);
            if (iNSProfile != null)
            {
                _profile = new NSProfile(iNSProfile);
                if (_bShowCustomOption)
                {
                    bool b = false;
                    string customProfileName = null;
                    string name = null;
                    _application.GetExeName(ref customProfileName);
                    iNSProfile.GetName(out name);
                    iNSProfile.CanBeDeleted(out b);
                    if (b && customProfileName == name)
                    {
                        _profile.IsCustom = true;
                        _profile.Name = CustomOptionString;
                    }
                }
                this.SelectedItem = this._profile;
            }
            else
            {
                _profile = null;
                this.SelectedItem = null;
            }
            _bUpdateUI = false;
        }

        /// <summary>
        /// Opens the default application only when ApplicationName has not already provided one,
        /// then registers this control as a notification client.
        /// </summary>
        private void LoadApplication()
        {
            if (this._application == null)
            {
                INSApplication nSApplication;

                NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out nSApplication);
                _application = nSApplication;
            }
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        /// <summary>
        /// Does nothing unless both a profile and an application are present.
        /// </summary>
        private void SetProfileOnApplication()
        {
            if (_profile != null && _application != null)
            {
                _application.SetProfile(_profile.INSProfile);
            }
        }

        private void UpdateProfileComparer(IComparer<NSProfile> comparer)
        {
            // Applies to the set that is bound as ItemsSource.
            _profiles.Comparer = comparer;
        }

        #region INSNotificationClient Members

        /// <summary>
        /// BeginInvoke queues the work on this control's dispatcher, where the selection must be
        /// changed; the callback returns before the work runs.
        /// </summary>
        public void ApplicationChanged(Guid appId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.UpdateSelectedProfile();
            }));
        }

        /// <summary>
        /// A profile being added or removed rebuilds the whole list and then reselects the
        /// application's profile.
        /// </summary>
        public void ProfileAdded(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.LoadProfiles();
                this.UpdateSelectedProfile();
            }));
        }

        public void ProfileRemoved(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.LoadProfiles();
                this.UpdateSelectedProfile();
            }));
        }

        /// <summary>
        /// The remaining notifications are not acted on by this control.
        /// </summary>
        public void GlobalSettingChanged(ENahimicSetting value)
        {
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

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value)
        {
        }

        public void ApplicationStreamListChanged(Guid profileId)
        {
        }

        public void ProfileChanged(Guid profileId)
        {
        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value)
        {
            // The null check runs later, on the dispatcher, so handlers detached before then are
            // not called.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (this.SettingChanged != null)
                {
                    this.SettingChanged(this, profileId, value);
                }
            }));
        }

        #endregion

    }
}
