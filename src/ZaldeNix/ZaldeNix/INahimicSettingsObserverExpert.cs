/*
 * Callbacks for expert settings keyed by device, plus a delegate type for profile setting changes
 * that carries the profile ID and the setting.
 */
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;
using System;

namespace ZaldeNix
{
    public delegate void ProfileSettingChangedEvent(object sender, Guid profileId, NahimicSettingsControlLib.ENahimicSetting value);

    // all settings use this interface
    public interface INahimicSettingsObserverExpert
    {
        void SettingChanged(ENahimicSetting eSetting, Guid? deviceId);

        bool IsBlind { get; set; }
    }
}
