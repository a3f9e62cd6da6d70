/*
 * Lists the expert settings library's devices in a combo box and tracks the one chosen.
 * UpdateDeviceList queries every device and keeps those whose form factor matches FormFactor, or
 * all of them when FormFactor is Unknown. It binds the list and restores the previous choice,
 * falling back to the first item; it runs on load and whenever FormFactor changes. The combo box's
 * selection handler stores the chosen device, publishes its ID in NSDeviceId and re-raises
 * SelectionChanged to this control's subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ZaldeNix;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NSDeviceComboBox", Type = typeof(ComboBox))]
    public partial class DeviceSelector : UserControl
    {
        /// <summary>
        /// A new list is built on every UpdateDeviceList, so the combo box always receives a fresh
        /// ItemsSource.
        /// </summary>
        private List<NSDevice> _devices = null;
        /// <summary>
        /// Last device whose selection reached the handler, or null before that. UpdateDeviceList
        /// uses it to restore the selection after a rebuild.
        /// </summary>
        private NSDevice _currentNSDevice = null;

        public static readonly DependencyProperty FormFactorProperty =
            DependencyProperty.Register("FormFactor", typeof(NahimicSettingsControlExpertLib.ENahimicFormFactorOverride), typeof(DeviceSelector), new PropertyMetadata(NahimicSettingsControlExpertLib.ENahimicFormFactorOverride.eFormFactorOverride_Unknown, DeviceSelector.OnFormFactorChanged));

        private static void OnFormFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeviceSelector deviceSelector = (DeviceSelector)d;

            deviceSelector.UpdateDeviceList();
        }

        public NahimicSettingsControlExpertLib.ENahimicFormFactorOverride FormFactor
        {
            get { return (NahimicSettingsControlExpertLib.ENahimicFormFactorOverride)GetValue(FormFactorProperty); }
            set { SetValue(FormFactorProperty, value); }
        }

        /// <summary>
        /// Written from the selected device. The setter is protected, so outside code can only read
        /// or bind the value.
        /// </summary>
        public static readonly DependencyProperty NSDeviceIdProperty =
            DependencyProperty.Register("NSDeviceId", typeof(Guid), typeof(DeviceSelector), new PropertyMetadata(Guid.Empty));
        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            protected set { SetValue(NSDeviceIdProperty, value); }
        }

        /// <summary>
        /// Re-raised with the combo box as sender and with its original arguments.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        public DeviceSelector()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Precondition: a device must already have been selected, since _currentNSDevice starts as
        /// null.
        /// </summary>
        public Guid DeviceId
        {
            get
            {
                return _currentNSDevice.ID;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceList();
            // The handler is attached after the first rebuild, so the selection made during that
            // rebuild does not pass through it.
            PART_NSDeviceComboBox.SelectionChanged += PART_NSDeviceComboBox_SelectionChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_NSDeviceComboBox.SelectionChanged -= PART_NSDeviceComboBox_SelectionChanged;
        }

        private void PART_NSDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NSDevice currentNSDevice = (NSDevice)PART_NSDeviceComboBox.SelectedItem;
            if (currentNSDevice == null)
                return;
            if (!currentNSDevice.Equals(_currentNSDevice))
            {
                _currentNSDevice = currentNSDevice;
            }
            // Refreshed on every non-null selection, even when the device is unchanged.
            NSDeviceId = _currentNSDevice.ID;
            if (SelectionChanged != null)
            {
                SelectionChanged.Invoke(sender, e);
            }
        }

        public override void OnApplyTemplate()
        {
            ComboBox comboBox;
            
            base.OnApplyTemplate();
            // When the template contains this part, it replaces the PART_NSDeviceComboBox field.
            comboBox = this.GetTemplateChild("PART_NSDeviceComboBox") as ComboBox;
            if (comboBox != null)
            {
                this.PART_NSDeviceComboBox = comboBox;
            }
        }

        /// <summary>
        /// Example: three devices with form factors A, B and A, with FormFactor set to A, give two
        /// entries; with Unknown, all three are listed. A device's own form factor is read only
        /// when a filter is set.
        /// </summary>
        private void UpdateDeviceList()
        {
            int nCount;
            int nIndex;
            NahimicSettingsControlExpertLib.INSDevice nSDevice = null;
            NahimicSettingsControlExpertLib.ENahimicFormFactorOverride formFactor = default(NahimicSettingsControlExpertLib.ENahimicFormFactorOverride);
            if (_devices != null)
            {
                _devices.Clear();
            }
            _devices = new List<NSDevice>();
            NahimicSettingsControlExpert.s_NahimicSettings.GetDeviceCount(out nCount);
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                // nSDevice is reused on every iteration, and each NSDevice wrapper is built from
                // the interface returned for that index.
                NahimicSettingsControlExpert.s_NahimicSettings.GetDevice(nIndex, ref nSDevice);
                if (this.FormFactor == NahimicSettingsControlExpertLib.ENahimicFormFactorOverride.eFormFactorOverride_Unknown)
                {
                    this._devices.Add(new NSDevice(nSDevice));
                }
                else
                {
                    nSDevice.GetFormFactor(out formFactor);
                    if (formFactor == this.FormFactor)
                    {
                        this._devices.Add(new NSDevice(nSDevice));
                    }
                }
            }
            PART_NSDeviceComboBox.ItemsSource = this._devices;
            foreach (NSDevice device in this._devices)
            {
                // Matches with Equals, because the rebuilt list holds new wrapper instances.
                if (device.Equals(this._currentNSDevice))
                {
                    PART_NSDeviceComboBox.SelectedItem = device;
                }
            }
            // If nothing matched (first load, or the previous device was filtered out), the first
            // entry is selected.
            if (PART_NSDeviceComboBox.SelectedItem == null)
            {
                PART_NSDeviceComboBox.SelectedIndex = 0;
            }
            // Stays Guid.Empty until a selection has reached the handler.
            if (this._currentNSDevice != null)
            {
                this.NSDeviceId = this._currentNSDevice.ID;
            }
        }
    }
}
