using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldeNix.Tests
{
    public class NotificationTests
    {
        private class Observer : INahimicSettingsObserver
        {
            public readonly List<(ENahimicSetting, Guid?, Guid?)> Changes = new List<(ENahimicSetting, Guid?, Guid?)>();

            public bool IsBlind { get; set; }

            public void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
            {
                Changes.Add((eSetting, appId, profileId));
            }

            public void StreamListChanged()
            {
            }

            public void ApplicationAdded(Guid appId)
            {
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

            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.AddProfile("relay", ref profile);
            Guid profileId = Guid.Empty;
            profile.GetId(ref profileId);
            INSStore store = null;
            profile.OpenStore(ref store);
            store.OpenSetting(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN3, out INSSetting setting);
            setting.SetFloatSetting(5f);
            handler.Unsubscribe(seeing);
            handler.Unsubscribe(blind);

            Assert.Contains((ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN3, (Guid?)null, (Guid?)profileId), seeing.Changes);
            Assert.Empty(blind.Changes);
        }
    }
}
