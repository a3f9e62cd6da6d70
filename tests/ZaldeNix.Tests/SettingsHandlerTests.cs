/*
 * Tests which store a SettingsHandler opens its entries from and which changes it passes on. The
 * reverb zone id serves as a marker: a profile, the default profile, a device and the platform
 * store each get a different value, and a fresh handler reads it back for each combination of
 * expert mode, profile id and device id. The second test subscribes a handler and toggles settings
 * in several stores to see which changes reach its callback.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;
using Xunit;

namespace ZaldeNix.Tests
{
    public class SettingsHandlerTests
    {
        private const ENahimicSetting Reverb = ENahimicSetting.EAudioTheater_CurrentReverbZoneId;

        private static void SetReverb(NahimicSettingsControlLib.INSStore store, int value)
        {
            store.OpenSetting(Reverb, out INSSetting setting);
            setting.SetLongSetting(value);
        }

        private static int ReverbOf(bool bExpertMode, Guid profileId, Guid deviceId)
        {
            // A handler with no callback and the single reverb entry, whose setting is then read
            // directly.
            Helpers.Handler(bExpertMode, profileId, deviceId, null, Reverb).NSSetting.GetLongSetting(out int value);
            return value;
        }

        [Fact]
        public void OpensItsEntriesFromTheStoreThatItsIdsName()
        {
            INSControl service = NahimicSettingsControl.s_NahimicSettings;
            SetReverb(Helpers.AddProfile("handler", out Guid profileId), 1);
            service.OpenDefaultProfile(out INSProfile defaultProfile);
            NahimicSettingsControlLib.INSStore defaultStore = null;
            defaultProfile.OpenStore(ref defaultStore);
            SetReverb(defaultStore, 2);
            INSDevice device = null;
            NahimicSettingsControlExpert.s_NahimicSettings.GetDevice(1, ref device);
            device.GetId(out Guid deviceId);
            device.OpenStore(out NahimicSettingsControlExpertLib.INSStore deviceStore);
            SetReverb(deviceStore, 3);
            service.OpenStore(out NahimicSettingsControlLib.INSStore platformStore);
            SetReverb(platformStore, 4);

            // Non-expert with a profile id reads that profile (1); expert with DefaultProfileId
            // and non-expert with both ids empty read the default profile (2); expert with a
            // device id reads the device even though a profile id is given (3); expert with both
            // ids empty reads the platform store (4).
            Assert.Equal(1, ReverbOf(false, profileId, Guid.Empty));
            Assert.Equal(2, ReverbOf(true, SettingsHandler.DefaultProfileId, Guid.Empty));
            Assert.Equal(2, ReverbOf(false, Guid.Empty, Guid.Empty));
            Assert.Equal(3, ReverbOf(true, profileId, deviceId));
            Assert.Equal(4, ReverbOf(true, Guid.Empty, Guid.Empty));
            // The default profile is shared by all tests, so its marker is put back to 0.
            SetReverb(defaultStore, 0);
        }

        [Fact]
        public void HandsOnAChangeOfItsOwnSettingInItsOwnStoreOrThePlatformStoreOnly()
        {
            const ENahimicSetting own = ENahimicSetting.NSETTINGID_GLOBAL_MANUAL_OVERRIDE;
            NahimicSettingsControlLib.INSStore store = Helpers.AddProfile("notified", out Guid profileId);
            NahimicSettingsControlLib.INSStore otherStore = Helpers.AddProfile("other", out _);
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out NahimicSettingsControlLib.INSStore platformStore);
            var changes = new List<ENahimicSetting>();
            SettingsHandler handler = Helpers.Handler(false, profileId, Guid.Empty, changes.Add, own);
            // Subscribe comes after Open in Helpers.Handler, so the handler already knows its
            // setting and store.
            handler.Subscribe();

            // Another setting in its own store and its own setting in another profile are both
            // ignored; its own store and the platform store each pass one change on; once blind,
            // nothing more arrives, which leaves two changes.
            Helpers.Toggle(store, ENahimicSetting.NahimicSettingSpeakerVumeterSwitch);
            Helpers.Toggle(otherStore, own);
            Helpers.Toggle(store, own);
            Helpers.Toggle(platformStore, own);
            handler.IsBlind = true;
            Helpers.Toggle(store, own);
            handler.Unsubscribe();

            Assert.Equal(new[] { own, own }, changes);
        }
    }
}
