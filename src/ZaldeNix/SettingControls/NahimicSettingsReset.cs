/*
 * Puts a reset button over the settings in the SettingsHandler's NSSettingList. On load it asks
 * each setting whether it can be reset and keeps the combined answer. A click then either calls
 * Reset on each setting or, if any setting said no, writes each setting's default value taken from
 * its traits. The Activated event is raised after every setting has been handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public partial class NahimicSettingsReset : SettingsUserControl
    {
        /// <summary>
        /// True only if every setting reported it could be reset when the control loaded, and an
        /// empty list gives true. The value is not refreshed before a click.
        /// </summary>
        private bool _canBeReset;

        public event EventHandler Activated;

        public NahimicSettingsReset()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Unloaded add and remove this handler as a pair, so a reloaded control is
            // not subscribed twice.
            PART_Button.Click += new RoutedEventHandler(PART_Button_Click);
            _canBeReset = CanBeReset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added on load.
            PART_Button.Click -= new RoutedEventHandler(PART_Button_Click);
        }

        private bool CanBeReset()
        {
            bool canBeReset = true;
            bool settingCanBeReset = false;
            foreach (INSSetting setting in this.SettingsHandler.NSSettingList)
            {
                setting.CanBeReset(ref settingCanBeReset);
                // A single setting that cannot be reset makes every setting take the traits
                // default instead of Reset.
                canBeReset &= settingCanBeReset;
            }
            return (canBeReset);
        }

        private void PART_Button_Click(object sender, RoutedEventArgs e)
        {
            ENahimicSettingType type = default(ENahimicSettingType);

            foreach (INSSetting setting in this.SettingsHandler.NSSettingList)
            {
                // Settings whose type is not bool, float or long fall through the switch
                // unchanged.
                setting.GetType(ref type);
                switch (type)
                {
                    case ENahimicSettingType.NahimicSettingTypeBool:
                        if (_canBeReset)
                            setting.Reset();
                        else
                        {
                            bool defaultBool;
                            setting.GetBoolTraits(out defaultBool);
                            setting.SetBoolSetting(defaultBool);
                        }
                        break;
                    case ENahimicSettingType.NahimicSettingTypeFloat:
                        if (_canBeReset)
                            setting.Reset();
                        else
                        {
                            float defaultFloat, minFloat, maxFloat;
                            // Only the default is used; the minimum and maximum are read but not
                            // applied.
                            setting.GetFloatTraits(out defaultFloat,
                                                   out minFloat,
                                                   out maxFloat);
                            setting.SetFloatSetting(defaultFloat);
                        }
                        break;
                    case ENahimicSettingType.NahimicSettingTypeLong:
                        if (_canBeReset)
                            setting.Reset();
                        else
                        {
                            int defaultLong, minLong, maxLong;
                            setting.GetLongTraits(out defaultLong,
                                                  out minLong,
                                                  out maxLong);
                            setting.SetLongSetting(defaultLong);
                        }
                        break;
                }
            }
            // Raised with the button's sender and click arguments, after all settings have been
            // written.
            if (Activated != null)
                Activated.Invoke(sender, e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button part_Button = this.GetTemplateChild("PART_Button") as Button;

            if (part_Button != null)
            {
                this.PART_Button = part_Button;
            }
        }
    }
}
