/*
 * Lists every profile from s_NahimicSettings in a ListBox and keeps the selection matched to the
 * profile active on the default application. On load it opens that application, registers itself
 * as a notification client, fills _profiles and selects the application's current profile; on
 * unload it unregisters. Picking a different item pushes that profile to the application with
 * SetProfile. The ProfileAdded, ProfileRemoved and ApplicationChanged notifications queue the
 * rebuild with Dispatcher.BeginInvoke, so the bound collection is changed on the control's own
 * thread. The Add, Delete and Reset handlers duplicate, remove or reset the current profile.
 */
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;


namespace ZaldeNix;

/// <summary>
/// Logique d'interaction pour ProfileListBox.xaml
/// </summary>
[TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
public partial class ProfileListBox : UserControl, INSNotificationClient
{
    public static readonly DependencyProperty ApplicationProperty
        = DependencyProperty.Register
        (
            nameof(Application),
            typeof(INSApplication),
            typeof(ProfileListBox),
            new(OnApplicationChanged)
        );

    // Using a DependencyProperty as the backing store for ProfileName.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ProfileNameProperty =
        DependencyProperty.Register("ProfileName", typeof(string), typeof(ProfileListBox), new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(OnProfileNameChanged)));

    // Using a DependencyProperty as the backing store for CurrentProfileId.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty CurrentProfileIdProperty =
        DependencyProperty.Register("CurrentProfileId", typeof(System.Guid), typeof(ProfileListBox));

    /// <summary>
    /// This is the ListBox's ItemsSource. LoadProfiles clears and refills this one instance rather
    /// than replacing it, so the binding stays attached.
    /// </summary>
    private ObservableCollection<NSProfile> _profiles = new();
    /// <summary>
    /// Holds the profile that is selected and active, or null when there is none. ProfileId
    /// dereferences it, so ProfileId may only be read while a profile is selected.
    /// </summary>
    private NSProfile? _profile;

    public INSApplication Application
    {
        get => (INSApplication)GetValue(ApplicationProperty);
        set => SetValue(ApplicationProperty, value);
    }


    public System.Guid CurrentProfileId
    {
        get => (System.Guid)GetValue(CurrentProfileIdProperty);
        set => SetValue(CurrentProfileIdProperty, value);
    }
    public string ProfileName
    {
        get => (string?)GetValue(ProfileNameProperty);
        set => SetValue(ProfileNameProperty, value);
    }

    public Guid ProfileId => _profile!.ID;

    public ProfileListBox()
    {
        InitializeComponent();
        PART_ListBox!.ItemsSource = _profiles;
    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Application must be assigned before LoadProfiles and UpdateSelectedProfile run, because
        // both return early while it is null.
        _ = NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out INSApplication? application);
        Application = application;
        INSNotificationClient client = this;
        _ = NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);

        LoadProfiles();
        UpdateSelectedProfile();
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        INSNotificationClient client = this;
        _ = NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
    }

    private void LoadProfiles()
    {
        if (Application is not null)
        {
            // The list is cleared only when an application is set. With no application, the
            // earlier contents stay as they were.
            _profiles.Clear();

            int count = 0;
            _ = NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);

            // Profiles are read by index from 0 to count−1, in the order the settings object gives
            // them. Each one is wrapped in a new NSProfile.
            for (int i = 0; i < count; i++)
            {
                INSProfile? insProfile = null;
                _ = NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref insProfile);
                _profiles.Add(new NSProfile(insProfile!));
            }
        }
    }

    private void UpdateSelectedProfile()
    {
        if (Application is null)
            return;

        Application.GetProfile(out INSProfile? profile);
        // The wrapper built here is a fresh instance, so IndexOf finds the entry through
        // NSProfile's Equals. If the application has no profile, or no entry matches, index is −1
        // and the selection is cleared.
        int index = profile is null ? -1 : _profiles.IndexOf(new NSProfile(profile));
        _profile = index < 0 ? null : _profiles[index];
        // Setting SelectedItem raises SelectionChanged with the same instance that was just stored
        // in _profile. The handler therefore finds no change and does not send SetProfile back.
        PART_ListBox.SelectedItem = _profile;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // If the control's template supplies its own PART_ListBox, that ListBox replaces the field
        // set from XAML.
        if (GetTemplateChild("PART_ListBox") is ListBox listBox)
            PART_ListBox = listBox;
    }


    private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private void PART_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Every added item that differs from _profile becomes current and is pushed to the
        // application. If several items are added at once, the last one ends up active.
        IList profileCollection = e.AddedItems;

        for (int i = 0; i < profileCollection.Count; i++)
        {
            NSProfile newProfile = (NSProfile)profileCollection[i];
            if (_profile != newProfile)
            {
                _profile = newProfile;
                SetProfileOnApplication();
            }
        }
    }

    private void SetProfileOnApplication()
    {
        if (_profile is not null && Application is not null)
        {
            Application.SetProfile(_profile.INSProfile);
        }
    }

    public void ApplicationChanged(Guid appId)
    {
        Console.WriteLine("ProfileSelector ApplicationChanged");
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () => {
            LoadProfiles();
            UpdateSelectedProfile();
        });

    }

    /// <summary>
    /// The id is matched by scanning every profile on the calling thread. Only the update to the
    /// list and the selection is queued to the dispatcher.
    /// </summary>
    public void ProfileAdded(Guid profileId)
    {
        int count = 0;
        _ = NahimicSettingsControl.s_NahimicSettings!.GetProfileCount(ref count);
        Guid idProfile = new();
        for (int i = 0; i < count; i++)
        {
            INSProfile profile = null;
            _ = NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);
            // GetId overwrites idProfile on every pass of the loop, so a single Guid is reused for
            // the comparison.
            profile.GetId(ref idProfile);
            if (profileId == idProfile)
            {
                _profile = new NSProfile(profile);

                Console.WriteLine("ProfileSelector ApplicationChanged");
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () => {
                    LoadProfiles();
                    PART_ListBox.SelectedItem = _profile;
                });
            }
        }
    }

    public void ProfileRemoved(Guid profileId)
    {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () => {
            LoadProfiles();
            UpdateSelectedProfile();
        });
    }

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
    }

    private void PART_ListBox_AddClick(object sender, RoutedEventArgs e)
    {
        // With no current profile nothing is duplicated, but the list is still reloaded and
        // reselected.
        if (_profile is not null)
        {
            INSProfile? refProfile = null;
            NahimicSettingsControl.s_NahimicSettings!.DuplicateProfile(_profile.ID, ref refProfile);
        }

        LoadProfiles();
        UpdateSelectedProfile();
    }

    private void PART_ListBox_DelClick(object sender, RoutedEventArgs e)
    {
        if (_profile is not null)
        {
            _ = NahimicSettingsControl.s_NahimicSettings!.RemoveProfile(_profile.INSProfile);
            // _profile is cleared before reloading so that UpdateSelectedProfile picks whatever
            // profile the application now reports. SetProfileOnApplication then pushes that
            // profile back to the application. It does nothing if no matching profile was found.
            _profile = null;

            LoadProfiles();
            UpdateSelectedProfile();
            SetProfileOnApplication();
        }
    }

    private void PART_ListBox_ResetClick(object sender, RoutedEventArgs e)
    {
        if (_profile is not null)
        {
            bool canBeReset = false;
            // The profile is reset only when CanBeReset allows it. The list is not reloaded here.
            _profile.INSProfile.CanBeReset(ref canBeReset);
            if (canBeReset)
            {
                _ = _profile.INSProfile.Reset();
            }
        }
    }
}
