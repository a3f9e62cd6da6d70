/*
 * Offers three speaker-layout presets in a combo box and keeps the selection in step with the
 * speaker-position settings. Picking a preset writes its angles through NS3DSpkPos.SetSettings,
 * unless SettingsHandler.IsMuted is set, and then raises SelectionChanged. Setting notifications
 * restart a one-shot 200 ms timer, so a burst of changes leads to one UpdateComboBox. That call,
 * on the UI thread, selects the preset that matches the current settings or clears the selection.
 * The timer is created, restarted and disposed under lock (this).
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

using System.Windows.Controls;
using System.Collections.ObjectModel;
using NahimicSettingsControlLib;
using System.Threading;
using System.Windows.Threading;


namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NahimicSettings3DSpkPosComboBox", Type = typeof(ComboBox))]
    public partial class NahimicSettings3DSpkPosComboBox : SettingsUserControl
    {
        public NahimicSettings3DSpkPosComboBox()
             : base()
        {
            InitializeComponent();

            ns3DSpkPosList = new NS3DSpkPosList();
            // Each preset is a display name followed by eight angle values that NS3DSpkPos applies
            // and compares.
            ns3DSpkPosList.Add(new NS3DSpkPos("Balanced", 30, -30, 0, 0, 150, -150, 90, -90));
            ns3DSpkPosList.Add(new NS3DSpkPos("Front-Panned", 30, -30, 0, 0, 110, -110, 60, -60));
            ns3DSpkPosList.Add(new NS3DSpkPos("Rear-Panned", 30, -30, 0, 0, 160, -160, 110, -110));
            
            NSettingList = new NahimicSettingEntryList { new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSFL),
														 new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSFR),
                                                         new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSL),
                                                         new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSR),
                                                         new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSC), 
                                                         new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSW), 										                                                      
														 new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSRL),
                                                         new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSRR)
														}; 
        }

        NS3DSpkPosList ns3DSpkPosList;

        /// <summary>
        /// One-shot debounce timer for Notify; it is null until the first notification and again
        /// after Unloaded, and it is accessed only under lock (this).
        /// </summary>
        private Timer _delayedNotifyTimer;

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PART_NahimicSettings3DSpkPosComboBox.ItemsSource = ns3DSpkPosList;
                // The handler is attached before UpdateComboBox runs, so the selection that method
                // makes also raises SelectionChanged; IsMuted stops that selection from writing
                // the preset back.
                PART_NahimicSettings3DSpkPosComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(PART_NahimicSettings3DSpkPosComboBox_SelectionChanged);
                UpdateComboBox();
            }
            catch (System.Runtime.InteropServices.COMException comErr)
            {
                System.Console.Out.WriteLine("Error ! Not supported settings: " + comErr.Message);
            }
        }

        public event EventHandler SelectionChanged;

        void PART_NahimicSettings3DSpkPosComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateNS3DSpkPos();
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_NahimicSettings3DSpkPosComboBox.SelectionChanged -= PART_NahimicSettings3DSpkPosComboBox_SelectionChanged;
            lock (this)
            {
            if (_delayedNotifyTimer != null)
            {
                // Stopped and dropped under the same lock Notify uses, so a later Notify creates a
                // fresh timer.
                _delayedNotifyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _delayedNotifyTimer.Dispose();
                _delayedNotifyTimer = null;
            }
            }
        }

        /// <summary>
        /// Applies the selected preset to the settings; does nothing while IsMuted is set or when
        /// nothing is selected.
        /// </summary>
        private void UpdateNS3DSpkPos()
        {
            if( SettingsHandler.IsMuted)
            {
                return;
            }
            NS3DSpkPos selItem = (NS3DSpkPos)PART_NahimicSettings3DSpkPosComboBox.SelectedItem;
            if (selItem == null)
            {
                return;
            }
            selItem.SetSettings(SettingsHandler);
        }

        private void UpdateComboBox()
        {
            if (ns3DSpkPosList == null)
            {
                return;
            }
            // BeginInvoke moves the work onto the UI thread, because this method is also reached
            // from the timer callback on a thread-pool thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                    SettingsHandler.IsMuted = true;
                    // Stays true only when no preset matches, and then the selection is cleared;
                    // if several match, the last one in the list stays selected.
                    bool allMatch = true;
                    foreach (NS3DSpkPos ns3DSpkPos in ns3DSpkPosList)
                    {
                        if( ns3DSpkPos.IsNS3DSpkPosSelected(SettingsHandler))
                        {
                            PART_NahimicSettings3DSpkPosComboBox.SelectedItem = ns3DSpkPos;
                            allMatch = false;
                        }
                    }
                    if( allMatch)
                    {
                        PART_NahimicSettings3DSpkPosComboBox.SelectedItem = null;
                    }
                    SettingsHandler.IsMuted = false;
                }));
        }

        public void DelayedNotify(Object nullObject)
        {
            UpdateComboBox();
        }

        /// <summary>
        /// The first notification creates a 200 ms one-shot timer and each later one restarts it,
        /// so three notifications 50 ms apart lead to a single DelayedNotify about 200 ms after the
        /// last.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            lock (this)
            {
                if (_delayedNotifyTimer == null)
                {
                    _delayedNotifyTimer = new System.Threading.Timer(new System.Threading.TimerCallback(DelayedNotify), null, 200, Timeout.Infinite);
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

            ComboBox comboBox = this.GetTemplateChild("PART_NahimicSettings3DSpkPosComboBox") as ComboBox;
            if (comboBox != null)
                PART_NahimicSettings3DSpkPosComboBox = comboBox;
        }
    }

    /// <summary>
    /// Observable list of presets, used as the combo box's ItemsSource.
    /// </summary>
    public class NS3DSpkPosList : ObservableCollection<NS3DSpkPos>
    {
        public NS3DSpkPosList()
            : base()
        {
        }
    }
}
