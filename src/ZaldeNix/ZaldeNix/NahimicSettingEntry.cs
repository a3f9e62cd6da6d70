/*
 * Wraps one ENahimicSetting value in an entry that is read-only from outside, and gives a named
 * list type to hold several entries.
 */
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class NahimicSettingEntry
    {
        public NahimicSettingEntry(ENahimicSetting setting)
        {
            Setting = setting;
        }

        public ENahimicSetting Setting { get; private set; }
    }

    public class NahimicSettingEntryList : List<NahimicSettingEntry>
    {
    }
}
