/*
 * Holds one named speaker layout: eight float positions for the 7.1 channels, set once in the
 * constructor and exposed read-only. SetSettings writes these positions into the settings of a
 * SettingsHandler, matching each entry of its NSSettingList by its ENahimicSetting id.
 * IsNS3DSpkPosSelected reads the same settings back to tell whether the values now in effect equal
 * this layout. Both methods walk the same list and expect it to hold only the eight speaker
 * position settings. ToString returns the name, so the layout appears by name wherever it is shown
 * as a list item.
 */
using System;

namespace ZaldeNix
{
    /// <summary>
    /// Instances do not change after construction, because nothing outside the constructor writes
    /// the fields.
    /// </summary>
    public class NS3DSpkPos
    {
        public string Name
        {
            get { return name; }
        }

        public float ChannelPositionFrontLeft71
        {
            get { return channelPositionFrontLeft71; }
        }

        public float ChannelPositionFrontRight71
        {
            get { return channelPositionFrontRight71; }
        }

        public float ChannelPositionCenter71
        {
            get { return channelPositionCenter71; }
        }

        public float ChannelPositionSubWoofer71
        {
            get { return channelPositionSubWoofer71; }
        }

        public float ChannelPositionRearLeft71
        {
            get { return channelPositionRearLeft71; }
        }

        public float ChannelPositionRearRight71
        {
            get { return channelPositionRearRight71; }
        }

        public float ChannelPositionSideLeft71
        {
            get { return channelPositionSideLeft71; }
        }

        public float ChannelPositionSideRight71
        {
            get { return channelPositionSideRight71; }
        }

        public NS3DSpkPos(string name,
                          float channelPositionFrontLeft71,
                          float channelPositionFrontRight71,
                          float channelPositionCenter71,
                          float channelPositionSubWoofer71,
                          float channelPositionRearLeft71,
                          float channelPositionRearRight71,
                          float channelPositionSideLeft71,
                          float channelPositionSideRight71)
        {
            this.name = name;
            this.channelPositionFrontLeft71 = channelPositionFrontLeft71;
            this.channelPositionFrontRight71 = channelPositionFrontRight71;
            this.channelPositionCenter71 = channelPositionCenter71;
            this.channelPositionSubWoofer71 = channelPositionSubWoofer71;
            this.channelPositionRearLeft71 = channelPositionRearLeft71;
            this.channelPositionRearRight71 = channelPositionRearRight71;
            this.channelPositionSideLeft71 = channelPositionSideLeft71;
            this.channelPositionSideRight71 = channelPositionSideRight71;
        }

        /// <summary>
        /// Lets a list control show the layout by its name without a display member path.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        public void SetSettings(SettingsHandler sHandler)
        {
            // One variable holds each setting's id in turn, and GetSetting overwrites it on every
            // pass.
            NahimicSettingsControlLib.ENahimicSetting setting = default(NahimicSettingsControlLib.ENahimicSetting);
            foreach (NahimicSettingsControlLib.INSSetting settingControl in sHandler.NSSettingList)
            {
                settingControl.GetSetting(ref setting);
                // Each case sends one stored position to the setting with the matching id. List
                // order therefore does not matter, and a setting listed twice is written twice.
                switch (setting)
                {
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSFL:
                        settingControl.SetFloatSetting(channelPositionFrontLeft71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSFR:
                        settingControl.SetFloatSetting(channelPositionFrontRight71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSC:
                        settingControl.SetFloatSetting(channelPositionCenter71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSW:
                        settingControl.SetFloatSetting(channelPositionSubWoofer71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSRL:
                        settingControl.SetFloatSetting(channelPositionRearLeft71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSRR:
                        settingControl.SetFloatSetting(channelPositionRearRight71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSL:
                        settingControl.SetFloatSetting(channelPositionSideLeft71);
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSR:
                        settingControl.SetFloatSetting(channelPositionSideRight71);
                        break;
                    default:
                        // Any id other than the eight positions ends the loop with an exception,
                        // after the earlier settings in the list have already been written.
                        throw new Exception("Unkwoned Setting");
                }
            }
        }

        public bool IsNS3DSpkPosSelected(SettingsHandler sHandler)
        {
            // Starts true, so an empty settings list counts as selected.
            bool match = true;
            NahimicSettingsControlLib.ENahimicSetting setting = default(NahimicSettingsControlLib.ENahimicSetting);
            float currentSettingValue;
            foreach (NahimicSettingsControlLib.INSSetting settingControl in sHandler.NSSettingList)
            {
                // After the first mismatch the remaining settings are skipped without being read,
                // so an unknown id later in the list no longer throws.
                if (!match)
                    continue;

                settingControl.GetSetting(ref setting);
                // The value is read before the id is checked, so it is fetched even for an id that
                // then throws.
                settingControl.GetFloatSetting(out currentSettingValue);
                switch (setting)
                {
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSFL:
                        // The comparison uses exact float equality, so a stored 30.0 against a
                        // current 30.0001 is a mismatch.
                        if (channelPositionFrontLeft71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSFR:
                        if (channelPositionFrontRight71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSC:
                        if (channelPositionCenter71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSW:
                        if (channelPositionSubWoofer71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSRL:
                        if (channelPositionRearLeft71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSRR:
                        if (channelPositionRearRight71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSL:
                        if (channelPositionSideLeft71 != currentSettingValue)
                            match = false;
                        break;
                    case NahimicSettingsControlLib.ENahimicSetting.NS_SETTING_SPEAKERPOSSR:
                        if (channelPositionSideRight71 != currentSettingValue)
                            match = false;
                        break;
                    default:
                        throw new Exception("Unkwoned Setting");
                }
            }
            return (match);
        }

        /// <summary>
        /// Only the constructor sets these nine fields, which back the read-only properties above.
        /// </summary>
        private string name;
        private float channelPositionFrontLeft71;
        private float channelPositionFrontRight71;
        private float channelPositionCenter71;
        private float channelPositionSubWoofer71;
        private float channelPositionRearLeft71;
        private float channelPositionRearRight71;
        private float channelPositionSideLeft71;
        private float channelPositionSideRight71;
    }
}
