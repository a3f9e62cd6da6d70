/*
 * Builds a panel that lists the settings of one settings store as rows of editor controls.
 * NSettingSource picks the store: the platform store, or the store of the profile, application or
 * device opened from NSProfileId, NSApplicationName or NSDeviceId. A change to any of those
 * properties reopens the matching object and calls UpdateInternalSettings. That method clears
 * PART_StoreSettingsPanel and adds one two-column Grid per matching setting, with the setting name
 * on the left and an editor chosen by the setting's type on the right. The private copy
 * _ENSettingSource is written only by UpdateInternalSettings, and the coercion callbacks, GetStore
 * and SetSettingToUserControl all read that copy, so it must be refreshed before the id and name
 * properties are re-coerced.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using NahimicSettingsControlLib;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for StoreSettingsPanel.xaml
    /// </summary>
    [TemplatePart(Name = "PART_StoreSettingsPanel", Type = typeof(StackPanel))]
    public partial class StoreSettingsPanel : UserControl
    {
        #region DependencyProperties
        /// <summary>
        /// Cached copy of NSettingSource, written only at the start of UpdateInternalSettings, so
        /// the coercion callbacks below see the source as of the last rebuild, not the raw property
        /// value.
        /// </summary>
        private ENahimicSettingSource _ENSettingSource = ENahimicSettingSource.NahimicSettingSourceNone;
        /// <summary>
        /// The default None leaves the panel empty; IsValidNSettingSource rejects values outside
        /// the five listed members, and each change runs OnNSettingSourceChanged.
        /// </summary>
        public static readonly DependencyProperty NSettingSourceProperty =
            DependencyProperty.Register("NSettingSource", typeof(ENahimicSettingSource), typeof(StoreSettingsPanel), new PropertyMetadata(ENahimicSettingSource.NahimicSettingSourceNone, OnNSettingSourceChanged, CoerceSettingSource), IsValidNSettingSource);

        /// <summary>
        /// Order matters: UpdateInternalSettings first copies the new source into _ENSettingSource,
        /// and only then are the id and name properties re-coerced against it. Example: switching
        /// to Device coerces NSProfileId to Guid.Empty and NSApplicationName to "Default" while
        /// NSDeviceId keeps its value. A coerced change fires that property's changed callback,
        /// which reopens its object and rebuilds the panel again.
        /// </summary>
        private static void OnNSettingSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            storeSettingsPanel.UpdateInternalSettings();
            storeSettingsPanel.CoerceValue(NSProfileIdProperty);
            storeSettingsPanel.CoerceValue(NSApplicationNameProperty);
            storeSettingsPanel.CoerceValue(NSDeviceIdProperty);
        }

        /// <summary>
        /// Passes every value through unchanged; range checking is left to IsValidNSettingSource.
        /// </summary>
        private static object CoerceSettingSource(DependencyObject d, Object value)
        {
            return value;
        }

        /// <summary>
        /// null is accepted; any other value must be one of the five source members, otherwise WPF
        /// refuses the assignment with an exception.
        /// </summary>
        private static bool IsValidNSettingSource(object value)
        {
            if (value == null)
                return true;

            switch ((ENahimicSettingSource)value)
            {
                case ENahimicSettingSource.NahimicSettingSourceDevice:
                case ENahimicSettingSource.NahimicSettingSourceProfileApplication:
                case ENahimicSettingSource.NahimicSettingSourcePlatform:
                case ENahimicSettingSource.NahimicSettingSourceProfile:
                case ENahimicSettingSource.NahimicSettingSourceNone:
                    return true;

                default:
                    return false;
            }
        }

        public ENahimicSettingSource NSettingSource
        {
            get { return (ENahimicSettingSource)GetValue(NSettingSourceProperty); }
            set { SetValue(NSettingSourceProperty, value); }
        }

        private Guid _NSProfileGUID = Guid.Empty;
        /// <summary>
        /// Defaults to SettingsUserControl.DefaultProfileId; CoerceNSProfileId forces the effective
        /// value to Guid.Empty unless the cached source is Profile or None.
        /// </summary>
        public static readonly DependencyProperty NSProfileIdProperty =
            DependencyProperty.Register("NSProfileId", typeof(Guid), typeof(StoreSettingsPanel), new FrameworkPropertyMetadata(SettingsUserControl.DefaultProfileId, OnNSProfileIdChanged, CoerceNSProfileId));

        private static void OnNSProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            storeSettingsPanel.UpdateProfileData((Guid)e.NewValue);
        }

        /// <summary>
        /// Only the Profile and None sources keep the requested id; any other source yields
        /// Guid.Empty. Because it reads _ENSettingSource, the result follows the source of the last
        /// rebuild.
        /// </summary>
        private static object CoerceNSProfileId(DependencyObject d, Object value)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            if (storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceProfile && storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceNone)
            {
                return (Guid.Empty);
            }

            return (value);
        }

        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }

        /// <summary>
        /// Device filter for the rows: NahimicDeviceNone shows every headset, speaker and
        /// all-device setting, and any other value shows only settings whose device equals it. Each
        /// change rebuilds the panel.
        /// </summary>
        public static readonly DependencyProperty NSTargetProperty =
            DependencyProperty.Register("NSTarget", typeof(ENahimicSettingDevice), typeof(StoreSettingsPanel), new PropertyMetadata(ENahimicSettingDevice.NahimicDeviceNone, OnNSTargetChanged));

     
        private static void OnNSTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            storeSettingsPanel.UpdateInternalSettings();
        }

        public ENahimicSettingDevice NSTarget
        {
            get { return (ENahimicSettingDevice)GetValue(NSTargetProperty); }
            set { SetValue(NSTargetProperty, value); }
        }

        /// <summary>
        /// Name of the application actually opened; it falls back to "Default" when the open leaves
        /// no application.
        /// </summary>
        private string _NSApplicationName = "Default";
        public static readonly DependencyProperty NSApplicationNameProperty =
         DependencyProperty.Register("NSApplicationName", typeof(string), typeof(StoreSettingsPanel), new FrameworkPropertyMetadata("Default", OnNSApplicationNameChanged, CoerceNSApplicationName));

        private static void OnNSApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            storeSettingsPanel.OnApplicationChanged((string)e.NewValue);
        }

        /// <summary>
        /// Only the ProfileApplication and None sources keep the requested name; other sources
        /// yield "Default".
        /// </summary>
        private static object CoerceNSApplicationName(DependencyObject d, object value)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            if (storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceProfileApplication && storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceNone)
            {
                return ("Default");
            }

            return value;
        }

        public string NSApplicationName
        {
            get { return (string)GetValue(NSApplicationNameProperty); }
            set { SetValue(NSApplicationNameProperty, value); }
        }

        private Guid _NSDeviceGUID = Guid.Empty;
        public static readonly DependencyProperty NSDeviceIdProperty =
            DependencyProperty.Register("NSDeviceId", typeof(Guid), typeof(StoreSettingsPanel), new FrameworkPropertyMetadata(Guid.Empty, OnNSDeviceIdChanged, CoerceNSDeviceId));

        private static void OnNSDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            storeSettingsPanel.UpdateDeviceData((Guid)e.NewValue);
        }

        /// <summary>
        /// Only the Device and None sources keep the requested id; other sources yield Guid.Empty.
        /// </summary>
        private static object CoerceNSDeviceId(DependencyObject d, object value)
        {
            StoreSettingsPanel storeSettingsPanel = ((StoreSettingsPanel)d);

            if (storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceDevice && storeSettingsPanel._ENSettingSource != ENahimicSettingSource.NahimicSettingSourceNone)
            {
                return (Guid.Empty);
            }

            return (value);
        }

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }

        /// <summary>
        /// Objects opened from the id and name properties; GetStore opens the per-source store from
        /// them, and any of them left null makes that source show no rows.
        /// </summary>
        private INSApplication _NSApplication;
        private INSProfile _NSProfile;
        private NahimicSettingsControlExpertLib.INSDevice _NSDevice;
        #endregion

        public StoreSettingsPanel()
        {
            this.InitializeComponent();
        }

        #region Events
        /// <summary>
        /// Opens the device, profile and application from the current property values, each of
        /// which rebuilds the panel, then rebuilds once more, so a load runs four rebuilds.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceData(NSDeviceId);
            UpdateProfileData(NSProfileId);
            OnApplicationChanged(NSApplicationName);
            UpdateInternalSettings();
        }
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The field is cleared before the call so a failed open leaves it null, and the cached id
        /// is then reset to Guid.Empty so child controls are not handed an id whose profile did not
        /// open. The rebuild at the end runs whatever the source is.
        /// </summary>
        private void UpdateProfileData(Guid profileId)
        {
            _NSProfileGUID = profileId;
            _NSProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out _NSProfile);

            if (_NSProfile == null)
            {
                _NSProfileGUID = Guid.Empty;
            }

            UpdateInternalSettings();
        }
        /// <summary>
        /// Same pattern as UpdateProfileData: on a failed open the cached name falls back to
        /// "Default".
        /// </summary>
        private void OnApplicationChanged(string applicationName)
        {
            _NSApplicationName = applicationName;
            _NSApplication = null;
            NahimicSettingsControl.s_NahimicSettings.OpenApplication(applicationName, ref _NSApplication);

            if (_NSApplication == null)
            {
                _NSApplicationName = "Default";
            }

            UpdateInternalSettings();
        }

        /// <summary>
        /// Same pattern, but the device is opened through the expert library's settings object, and
        /// a failed open resets the cached id to Guid.Empty.
        /// </summary>
        private void UpdateDeviceData(Guid deviceId)
        {
            _NSDeviceGUID = deviceId;
            _NSDevice = null;
            NahimicSettingsControlExpert.s_NahimicSettings.OpenDevice(deviceId, ref _NSDevice);

            if (_NSDevice == null)
            {
                _NSDeviceGUID = Guid.Empty;
            }

            UpdateInternalSettings();
        }

        /// <summary>
        /// Rebuilds every row from scratch. A setting gets a row only if its state flag is true,
        /// its class is None, its device is headset, speakers or all, it passes the NSTarget
        /// filter, and its type is one of the five handled types.
        /// </summary>
        private void UpdateInternalSettings()
        {
            INSStore store = null;
            INSSetting setting = null;
            ENahimicSetting eSetting = default(ENahimicSetting);
            ENahimicSettingType settingType = default(ENahimicSettingType);
            ENahimicSettingClass settingclass = default(ENahimicSettingClass);
            ENahimicSettingDevice device = default(ENahimicSettingDevice);

            // Must come first, because GetStore and SetSettingToUserControl below read the cached
            // copy.
            _ENSettingSource = NSettingSource;
            // Old rows are dropped even when the source is None, so None leaves an empty panel.
            PART_StoreSettingsPanel.Children.Clear();
            if (_ENSettingSource == ENahimicSettingSource.NahimicSettingSourceNone)
                return;

            try
            {
                // GetStore returns null when the object for the source was not opened, and then
                // nothing is added.
                store = GetStore();

                if (store != null)
                {
                    int numberofsettings;
                    store.GetSettingCount(out numberofsettings);

                    if (numberofsettings > 0)
                    {
                        for (int i = 0; i < numberofsettings; i++)
                        {
                            // Reset for each setting so one setting's state is not carried over to
                            // the next.
                            Boolean b = false;
                            store.GetSetting(i, ref setting);
                            setting.GetSetting(ref eSetting);
                            setting.GetType(ref settingType);
                            setting.GetState(ref b);
                            setting.GetClass(ref settingclass);
                            setting.GetDevice(ref device);

                            if (b && settingclass == ENahimicSettingClass.NahimicSettingClass_None)
                            {
                                if ((device == ENahimicSettingDevice.NahimicDeviceHeadset) || (device == ENahimicSettingDevice.NahimicDeviceAll) || (device == ENahimicSettingDevice.NahimicDeviceSpeakers))
                                {
                                    // Example: with NSTarget set to Headset, a setting for all
                                    // devices is skipped, because only an exact match passes.
                                    if (NSTarget == ENahimicSettingDevice.NahimicDeviceNone || device == NSTarget)
                                    {
                                        // Only these five types get a row; a setting of any other
                                        // type is skipped.
                                        switch (settingType)
                                        {
                                            case ENahimicSettingType.NahimicSettingTypeBool:
                                            case ENahimicSettingType.NahimicSettingTypeString:
                                            case ENahimicSettingType.NahimicSettingTypeBinary:
                                            case ENahimicSettingType.NahimicSettingTypeFloat:
                                            case ENahimicSettingType.NahimicSettingTypeFloatArray:

                                                TextBlock containerTitle = new TextBlock();
                                                containerTitle.Text = eSetting.ToString();
                                                // NaN width lets WPF size the title to its content.
                                                containerTitle.Width = Double.NaN;
                                                containerTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                                                // Both columns use the default star width, so the
                                                // name and the editor each take half the row.
                                                Grid container = new Grid();
                                                ColumnDefinition column1 = new ColumnDefinition();
                                                ColumnDefinition column2 = new ColumnDefinition();

                                                container.ColumnDefinitions.Add(column1);
                                                container.ColumnDefinitions.Add(column2);

                                                container.Children.Add(containerTitle);
                                                Grid.SetColumn(containerTitle, 0);

                                                switch (settingType)
                                                {
                                                    case (ENahimicSettingType.NahimicSettingTypeBool):
                                                        Boolean boolValue = false;
                                                        setting.GetBoolSetting(out boolValue);

                                                        NahimicSettingsOnOff nsonoff = new NahimicSettingsOnOff(true);
                                                        SetSettingToUserControl(nsonoff, eSetting);
                                                        nsonoff.Width = Double.NaN;
                                                        nsonoff.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                        container.Children.Add(nsonoff);
                                                        Grid.SetColumn(nsonoff, 1);
                                                        break;

                                                    case (ENahimicSettingType.NahimicSettingTypeString):
                                                        NahimicSettingsTextBox nsstring = new NahimicSettingsTextBox(true);
                                                        SetSettingToUserControl(nsstring, eSetting);
                                                        nsstring.Width = Double.NaN;
                                                        nsstring.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                        container.Children.Add(nsstring);
                                                        Grid.SetColumn(nsstring, 1);

                                                        break;

                                                    case (ENahimicSettingType.NahimicSettingTypeFloat):
                                                        // Float and binary settings are edited in the same
                                                        // text box control as strings.
                                                        NahimicSettingsTextBox nsfloat = new NahimicSettingsTextBox(true);
                                                        SetSettingToUserControl(nsfloat, eSetting);
                                                        nsfloat.Width = Double.NaN;
                                                        nsfloat.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                        container.Children.Add(nsfloat);                                                      
                                                        Grid.SetColumn(nsfloat, 1);
                                                        break;

                                                    case (ENahimicSettingType.NahimicSettingTypeBinary):
                                                        NahimicSettingsTextBox nsbinary = new NahimicSettingsTextBox(true);
                                                        SetSettingToUserControl(nsbinary, eSetting);
                                                        nsbinary.Width = Double.NaN;
                                                        nsbinary.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                        container.Children.Add(nsbinary);
                                                        Grid.SetColumn(nsbinary, 1);

                                                        break;
                                                    case (ENahimicSettingType.NahimicSettingTypeFloatArray):
                                                        // Unlike the other editors, its width is left at the
                                                        // control's own setting.
                                                        FloatArrayControl floatArrayControl = new FloatArrayControl();
                                                        SetSettingToUserControl(floatArrayControl, eSetting);
                                                        floatArrayControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                        container.Children.Add(floatArrayControl);
                                                        Grid.SetColumn(floatArrayControl, 1);
                                                        break;
                                                }
                                                // The row is added only after its editor is placed,
                                                // once per matching setting.
                                                PART_StoreSettingsPanel.Children.Add(container);
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // A COM failure part way through keeps the rows already added and is only logged
                // to the console.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + exception.Message);
            }
        }

        /// <summary>
        /// Returns null for None, and for a profile, application or device source whose object is
        /// not open.
        /// </summary>
        private INSStore GetStore()
        {
            INSStore store = null;

            switch (_ENSettingSource)
            {
                case (ENahimicSettingSource.NahimicSettingSourcePlatform):
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                    break;

                case (ENahimicSettingSource.NahimicSettingSourceProfileApplication):
                    if (_NSApplication != null)
                    {
                        _NSApplication.OpenStore(ref store);
                    }
                    break;

                case (ENahimicSettingSource.NahimicSettingSourceProfile):
                    if (_NSProfile != null)
                    {
                        _NSProfile.OpenStore(ref store);
                    }
                    break;

                // The device store comes from the expert library's interface and is returned
                // through the same store variable as the other sources.
                case (ENahimicSettingSource.NahimicSettingSourceDevice):
                    NahimicSettingsControlExpertLib.INSStore storeexpert = null;
                    if (_NSDevice != null)
                    {
                        _NSDevice.OpenStore(out storeexpert);
                    }
                    store = storeexpert;
                    break;
            }

            return store;
        }

        /// <summary>
        /// Platform and application rows get only the setting; profile rows also get the cached
        /// profile id, and device rows get the cached device id.
        /// </summary>
        private void SetSettingToUserControl(SettingsUserControl nsUserControl, ENahimicSetting eSetting)
        {
            switch (_ENSettingSource)
            {
                case (ENahimicSettingSource.NahimicSettingSourcePlatform):
                    nsUserControl.NSetting = eSetting;
                    break;

                case (ENahimicSettingSource.NahimicSettingSourceProfileApplication):
                    nsUserControl.NSetting = eSetting;
                    break;

                case (ENahimicSettingSource.NahimicSettingSourceProfile):
                    nsUserControl.NSetting = eSetting;
                    nsUserControl.NSProfileId = this._NSProfileGUID;
                    break;

                case (ENahimicSettingSource.NahimicSettingSourceDevice):
                    nsUserControl.NSetting = eSetting;
                    nsUserControl.NSDeviceId = this._NSDeviceGUID;
                    break;

            }
        }
        #endregion

        /// <summary>
        /// Replaces the PART_StoreSettingsPanel field only when the template holds a StackPanel of
        /// that name; otherwise the element set by InitializeComponent is kept.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            StackPanel stackPanel = GetTemplateChild("PART_StoreSettingsPanel") as StackPanel;
            if (stackPanel != null)
            {
                PART_StoreSettingsPanel = stackPanel;
            }
        }
    }
}
