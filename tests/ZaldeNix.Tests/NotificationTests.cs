/*
 * Tests how setting changes made through the static service reach observers subscribed to
 * NahimicSettingsObserverHandler and its expert variant. Observer records each change it receives
 * as a tuple, and a blind observer should record nothing. Probe counts the calls the handler
 * itself still gets from the service, which shows when the handler has let go of the service. Each
 * test unsubscribes its observers before asserting.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using Xunit;

namespace ZaldeNix.Tests
{
    public class NotificationTests
    {
        private const ENahimicSetting Switch = ENahimicSetting.NSETTINGID_GLOBAL_MANUAL_OVERRIDE;

        private class Observer : INahimicSettingsObserver, INahimicSettingsObserverExpert
        {
            /// <summary>
            /// Each entry is setting, application id, then profile id or, for an expert change,
            /// device id.
            /// </summary>
            public readonly List<(ENahimicSetting, Guid?, Guid?)> Changes = new List<(ENahimicSetting, Guid?, Guid?)>();

            public bool IsBlind { get; set; }

            public void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
            {
                Changes.Add((eSetting, appId, profileId));
            }

            public void SettingChanged(ENahimicSetting eSetting, Guid? deviceId)
            {
                // A device change has no application id, so null takes that slot and the device id
                // takes the last.
                Changes.Add((eSetting, null, deviceId));
            }

            public void StreamListChanged()
            {
            }

            public void ApplicationAdded(Guid appId)
            {
            }
        }

        // Counts what the service still sends to the handler.
        private class Probe : NahimicSettingsObserverHandler, INSNotificationClient
        {
            public int Calls;

            /// <summary>
            /// Counts every profile change the service delivers through INSNotificationClient,
            /// whether or not any observer is still subscribed.
            /// </summary>
            void INSNotificationClient.ProfileSettingChanged(Guid profileID, ENahimicSetting value)
            {
                Calls++;
            }
        }

        [Fact]
        public void SettingChangedThroughServiceReachesSeeingObserverOnly()
        {
            var handler = new NahimicSettingsObserverHandler();
            var seeing = new Observer();
            var blind = new Observer { IsBlind = true };
            handler.Subscribe(seeing);
            handler.Subscribe(blind);

            INSStore store = Helpers.AddProfile("relay", out Guid profileId);
            Helpers.Toggle(store, Switch);
            handler.Unsubscribe(seeing);
            handler.Unsubscribe(blind);

            // The toggle went through a profile store, so only the profile id is set and the
            // application id is null.
            Assert.Equal(new[] { (Switch, (Guid?)null, (Guid?)profileId) }, seeing.Changes);
            Assert.Empty(blind.Changes);
        }

        [Fact]
        public void HandlerLeavesTheServiceWhenItsLastObserverLeaves()
        {
            var probe = new Probe();
            var first = new Observer();
            var second = new Observer();
            INSStore store = Helpers.AddProfile("probe", out _);

            probe.Subscribe(first);
            probe.Subscribe(second);
            probe.Unsubscribe(first);
            // One observer is still subscribed here, so this toggle should reach the handler and
            // count once.
            Helpers.Toggle(store, Switch);
            probe.Unsubscribe(second);
            // With the last observer gone the handler should no longer be called, so Calls stays
            // at 1 rather than 2.
            Helpers.Toggle(store, Switch);

            Assert.Equal(1, probe.Calls);
        }

        [Fact]
        public void ExpertHandlerHandsOnADeviceChangeWithTheDeviceId()
        {
            var handler = new NahimicSettingsObserverHandlerExpert();
            var observer = new Observer();
            handler.Subscribe(observer);

            NahimicSettingsControlExpertLib.INSDevice device = null;
            // Index 0 picks the first device the expert service lists; its store is then toggled
            // directly.
            NahimicSettingsControlExpert.s_NahimicSettings.GetDevice(0, ref device);
            device.GetId(out Guid deviceId);
            device.OpenStore(out NahimicSettingsControlExpertLib.INSStore store);
            Helpers.Toggle(store, Switch);
            handler.Unsubscribe(observer);

            Assert.Equal(new[] { (Switch, (Guid?)null, (Guid?)deviceId) }, observer.Changes);
        }
    }
}
