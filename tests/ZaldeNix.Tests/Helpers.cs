/*
 * Shared helpers that drive the static settings service for the tests. AddProfile creates a named
 * profile, reports its id and opens its store, Toggle flips one boolean setting in a store, and
 * Handler builds a SettingsHandler over the given settings and opens it on a profile and device
 * id.
 */
using System;
using NahimicSettingsControlLib;
using Xunit;

// The service is one static instance: tests that change it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldeNix.Tests
{
    internal static class Helpers
    {
        public static INSStore AddProfile(string name, out Guid profileId)
        {
            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.AddProfile(name, ref profile);
            // The id goes in by ref, so it is given a value before GetId fills it.
            profileId = Guid.Empty;
            profile.GetId(ref profileId);
            INSStore store = null;
            profile.OpenStore(ref store);
            return store;
        }

        public static void Toggle(INSStore store, ENahimicSetting setting)
        {
            store.OpenSetting(setting, out INSSetting nsSetting);
            nsSetting.GetBoolSetting(out bool value);
            // Writing the inverse of the value just read means each call really changes the
            // setting.
            nsSetting.SetBoolSetting(!value);
        }

        public static SettingsHandler Handler(bool bExpertMode, Guid profileId, Guid deviceId, Action<ENahimicSetting> notify, params ENahimicSetting[] settings)
        {
            var entries = new NahimicSettingEntryList();
            foreach (ENahimicSetting setting in settings)
            {
                entries.Add(new NahimicSettingEntry(setting));
            }
            var handler = new SettingsHandler(bExpertMode, notify);
            // Open comes after the entries are built, so the handler reads them from the store the
            // two ids select.
            handler.Open(entries, profileId, deviceId);
            return handler;
        }
    }
}
