/*
 * Drives a combo box of equalizer presets for either the render or the capture path, chosen by
 * EqType. The private Get and Set preset helpers send each call to the SettingsHandler's render
 * profile or to the shared capture settings, so the rest of the class does not branch on the type.
 * Init fills eqPresetList from the engine and records where a "Custom" entry would go.
 * UpdateComboBox then selects the engine's current preset, adding "Custom" when no named preset is
 * current and removing it otherwise. User selections are written back through one 200 ms one-shot
 * timer, and engine notifications refresh the box through another. IsMuted and IsBlind keep these
 * two directions from feeding each other.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_EQPresetComboBox", Type = typeof(ComboBox))]
    public partial class EQPresetComboBox : SettingsUserControl
    {
        /// <summary>
        /// Picks the preset source; Render is the default value of EqType.
        /// </summary>
        public enum EEqType
        {
            Render,
            Capture
        }

        private EQPresetList eqPresetList;
        /// <summary>
        /// Index where the "Custom" entry sits when present, equal to the number of presets Init
        /// loaded.
        /// </summary>
        private int eqCustomIndex;
        /// <summary>
        /// One-shot timer that delays a refresh after engine notifications; it is created, reset
        /// and stopped under lock(this).
        /// </summary>
        private Timer _delayedNotifyTimer;
        private bool _isInitialized;
        /// <summary>
        /// One-shot timer that delays writing a user selection to the engine.
        /// </summary>
        private Timer _UpdateEqSettingsNotifyTimer;

        public string CurrentEQProfile
        {
            get { return (string)GetValue(CurrentEQProfileProperty); }
            set { SetValue(CurrentEQProfileProperty, value); }
        }
        public static readonly DependencyProperty CurrentEQProfileProperty =
            DependencyProperty.Register("CurrentEQProfile",
                                        typeof(string),
                                        typeof(EQPresetComboBox));

        public EEqType EqType
        {
            get { return (EEqType)GetValue(EqTypeProperty); }
            set { SetValue(EqTypeProperty, value); }
        }

        public static readonly DependencyProperty EqTypeProperty =
            DependencyProperty.Register("EqType", typeof(EEqType),
                                        typeof(EQPresetComboBox), new PropertyMetadata(EEqType.Render));

        public EQPresetComboBox()
        {
            InitializeComponent();
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs once per load cycle, and Unloaded clears the flag so a reload fills the
            // list again. If Init caught a COMException the flag stays false, and the next Loaded
            // tries again.
            if (!_isInitialized)
                Init();

            UpdateComboBox();
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
                Uninit();
        }

        private int GetEqPresetCount()
        {
            int counts = 0;

            // counts starts at 0, so it stays 0 if the call leaves it untouched, which gives an
            // empty list.
            if (EqType == EEqType.Render)
                SettingsHandler.NSProfile.GetEqPresetCount(ref counts);
            else
                NahimicSettingsControl.s_NahimicSettings.GetCaptureEqPresetCount(ref counts);

            return counts;
        }

        private string GetEqPresetName(int index)
        {
            string presetName;

            if (EqType == EEqType.Render)
                SettingsHandler.NSProfile.GetEqPresetName(index, out presetName);
            else
                NahimicSettingsControl.s_NahimicSettings.GetCaptureEqPresetName(index, out presetName);

            return presetName;
        }

        private string GetCurrentEqPreset()
        {
            string presetName;

            if (EqType == EEqType.Render)
                SettingsHandler.NSProfile.GetCurrentEqPreset(out presetName);
            else
                NahimicSettingsControl.s_NahimicSettings.GetCurrentCaptureEqPreset(out presetName);

            return presetName;
        }

        private void SetCurrentEqPreset(string name)
        {
            if (EqType == EEqType.Render)
                SettingsHandler.NSProfile.SetCurrentEqPreset(name);
            else
                NahimicSettingsControl.s_NahimicSettings.SetCurrentCaptureEqPreset(name);
        }

        private void Init()
        {
            try
            {
                eqPresetList = new EQPresetList();
                // NSettingList follows EqType as it is when Init runs. Changing EqType later does
                // not rebuild NSettingList or the presets until the next load, although the preset
                // helpers follow the new value at once.
                if (EqType == EEqType.Render)
                {
                    NSettingList = new NahimicSettingEntryList
                    {
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_DIALOGUE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_PHONE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_MP3),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_COLLECTION),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_ROCK),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_RPG),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_FPS),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_MOVIE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_CHAT),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_EQ_PRESET_CREAM),
                    };
                }
                else
                {
                    NSettingList = new NahimicSettingEntryList
                    {
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_GAMING),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_CHATTING),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_MUSIC),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_ASSEMBLY),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_DIALOGUE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_MOVIE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_PHONE),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_RPG),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_COLLECTION),
                        new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_ROCK),
                    };
                }
                // Because the combo box is bound to the observable collection, later Add and
                // RemoveAt calls show up in it.
                this.PART_EQPresetComboBox.ItemsSource = eqPresetList;
                this.PART_EQPresetComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_EQPresetComboBox_SelectionChanged);

                int counts = GetEqPresetCount();

                for (int i = 0; i < counts; i++)
                {
                    string presetName = GetEqPresetName(i);
                    eqPresetList.Add(presetName);
                }
                // Example: with ten presets loaded at indices 0 to 9, eqCustomIndex is 10, the
                // slot "Custom" takes when it is appended.
                eqCustomIndex = eqPresetList.Count();

                _isInitialized = true;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Only COM errors are caught here; they are written to the console and leave
                // _isInitialized false.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + e.Message);
            }
        }

        private void Uninit()
        {
            // This is the same lock Notify takes, so a notify timer cannot be created while this
            // one is being stopped.
            lock (this)
            {
                if (_delayedNotifyTimer != null)
                {
                    _delayedNotifyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _delayedNotifyTimer.Dispose();
                    _delayedNotifyTimer = null;
                }
            }

            if (_UpdateEqSettingsNotifyTimer != null)
            {
                _UpdateEqSettingsNotifyTimer.Dispose();
                _UpdateEqSettingsNotifyTimer = null;
                // Disposing the timer cancels a write that had not yet fired, so IsBlind is
                // cleared here in place of the callback.
                this.SettingsHandler.IsBlind = false;
            }

            this.PART_EQPresetComboBox.SelectionChanged -= PART_EQPresetComboBox_SelectionChanged;
            // Clearing the list keeps the next Init from appending presets onto the old ones.
            eqPresetList.Clear();
            _isInitialized = false;
        }

        private void PART_EQPresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UpdateComboBox sets IsMuted while it changes the selection itself, so those
            // programmatic changes are not written back.
            if (this.SettingsHandler.IsMuted)
                return;
            // IsBlind stays raised from the selection until the delayed write has run on the UI
            // thread.
            this.SettingsHandler.IsBlind = true;
            //Perform Update Settings
            if (_UpdateEqSettingsNotifyTimer == null)
            {
                // A period of Timeout.Infinite makes the timer fire once. A new selection within
                // 200 ms restarts the wait, so fast scrolling sends only the last choice.
                _UpdateEqSettingsNotifyTimer = new Timer(new TimerCallback(UpdateEqSettingsCallback), null, 200, Timeout.Infinite);
            }
            else
            {
                _UpdateEqSettingsNotifyTimer.Change(200, Timeout.Infinite);
            }
        }

        private void UpdateEqSettingsCallback(object obj)
        {
            // The timer fires on a thread-pool thread, so the combo box and engine are reached
            // through the Dispatcher.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                {
                    UpdateEqSettings();
                    this.SettingsHandler.IsBlind = false;
                }));
        }

        private void UpdateEqSettings()
        {
            string selectedElement = (string)PART_EQPresetComboBox.SelectedItem;
            if (selectedElement == null)
                return;

            // "Custom" is not a preset the engine knows, so choosing it sends nothing.
            if (selectedElement != "Custom")
                SetCurrentEqPreset(selectedElement);
        }

        private void UpdateComboBox()
        {

            // There is nothing to show before Init has created the list.
            if (eqPresetList == null)
                return;

            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    this.SettingsHandler.IsMuted = true;
                    string currentEqPreset = GetCurrentEqPreset();

                    // A null current preset means no named preset is in effect, so "Custom" is
                    // shown.
                    if (currentEqPreset == null)
                    {
                        // "Custom" is added only if nothing sits at eqCustomIndex yet. Example:
                        // ten presets give Count 10 and eqCustomIndex 10, so "Custom" is appended
                        // as the eleventh entry and selected.
                        if (eqPresetList.Count <= eqCustomIndex)
                        {
                            eqPresetList.Add("Custom");
                        }
                        PART_EQPresetComboBox.SelectedIndex = eqCustomIndex;
                        CurrentEQProfile = "Custom";
                    }
                    else
                    {
                        PART_EQPresetComboBox.SelectedItem = currentEqPreset;
                        // When a named preset is current, a leftover "Custom" entry at
                        // eqCustomIndex is removed, unless the selection itself landed on that
                        // index.
                        if ((eqPresetList.Count > eqCustomIndex) && (PART_EQPresetComboBox.SelectedIndex != eqCustomIndex))
                            eqPresetList.RemoveAt(eqCustomIndex);
                        CurrentEQProfile = currentEqPreset;
                    }
                    this.SettingsHandler.IsMuted = false;
                }));
        }

        public void DelayedNotify(object nullObject)
        {
            // Called on a timer thread; UpdateComboBox moves the work onto the UI thread.
            UpdateComboBox();
        }
        
        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            lock (this)
            {
                // Each engine notification restarts the 200 ms wait, so a burst of changes causes
                // one refresh after the last of them. The setting id is not used.
                if (_delayedNotifyTimer == null)
                {
                    _delayedNotifyTimer = new Timer(new TimerCallback(DelayedNotify), null, 200, Timeout.Infinite);
                }
                else
                {
                    _delayedNotifyTimer.Change(200, Timeout.Infinite);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ComboBox part_EQPresetComboBox = this.GetTemplateChild("PART_EQPresetComboBox") as ComboBox;

            if (part_EQPresetComboBox != null)
            {
                this.PART_EQPresetComboBox = part_EQPresetComboBox;
                // Points the template part at the current list, which stays null until Init has
                // run.
                this.PART_EQPresetComboBox.ItemsSource = eqPresetList;
                this.PART_EQPresetComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_EQPresetComboBox_SelectionChanged);
            }
        }
    }

    public class EQPresetList : ObservableCollection<string>
    {

    }
}
