/*
 * Callbacks an observer receives when a setting, the stream list or the set of applications
 * changes, plus an IsBlind flag.
 */
using NahimicSettingsControlLib;
using System;

namespace ZaldeNix
{
    // all settings use this interface
    public interface INahimicSettingsObserver
    {
        void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId);

        void StreamListChanged();

        void ApplicationAdded(Guid appId);

        bool IsBlind { get; set; }
    }
}
