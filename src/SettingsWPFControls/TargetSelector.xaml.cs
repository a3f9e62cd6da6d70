/*
 * Lets the user pick one value of the settings-device enumeration from a combo box and mirrors it
 * in the NSTarget dependency property, which defaults to NahimicDeviceNone. The combo box is
 * filled on load from a static list of all enum values, and its SelectionChanged is passed on to
 * outside listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSTargetComboBox", Type = typeof(ComboBox))]
    public partial class TargetSelector : UserControl
    {
        public TargetSelector()
        {
            InitializeComponent();
        }

        private static List<ENahimicSettingDevice> _NSTargetList = Enum.GetValues(typeof(ENahimicSettingDevice)).Cast<ENahimicSettingDevice>().ToList();

        public static readonly DependencyProperty NSTargetProperty = DependencyProperty.Register("NSTarget", typeof(ENahimicSettingDevice), typeof(TargetSelector), new PropertyMetadata(ENahimicSettingDevice.NahimicDeviceNone));
        public ENahimicSettingDevice NSTarget
        {
            get
            {
                return (ENahimicSettingDevice)GetValue(NSTargetProperty);
            }
            set
            {
                SetValue(NSTargetProperty, value);
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_NSTargetComboBox.ItemsSource = _NSTargetList;
            // The selection is set before the handler is attached, so this initial assignment
            // neither changes NSTarget nor raises SelectionChanged.
            PART_NSTargetComboBox.SelectedItem = NSTarget;
            PART_NSTargetComboBox.SelectionChanged += PART_NSTargetComboBox_SelectionChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource is cleared before the handler is detached, so clearing it can run the
            // handler once with no selected item.
            PART_NSTargetComboBox.ItemsSource = null;
            PART_NSTargetComboBox.SelectionChanged -= PART_NSTargetComboBox_SelectionChanged;
        }

        private void PART_NSTargetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves NSTarget at its last value, while SelectionChanged is still
            // raised.
            if (PART_NSTargetComboBox.SelectedItem != null)
                NSTarget = (ENahimicSettingDevice)PART_NSTargetComboBox.SelectedItem;
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var comboBox = GetTemplateChild("PART_NSTargetComboBox") as ComboBox;
            if (comboBox != null)
                PART_NSTargetComboBox = comboBox;
        }
    }
}
