/*
 * Tests speaker-position presets, the default values given for each speaker, and speaker equality.
 * A preset writes its angles through a SettingsHandler opened on the eight angle settings of a new
 * profile, and then recognises them as selected. The default-value lookups map a speaker id to an
 * angle, a setting and an audio mask, and throw for an id they do not know.
 */
using System;
using NahimicSettingsControlLib;
using Xunit;

namespace ZaldeNix.Tests
{
    public class SpeakerTests
    {
        // The eight speaker angles, as NahimicSettings3DSpkPosComboBox lists them.
        private static readonly ENahimicSetting[] Angles =
        {
            ENahimicSetting.NS_SETTING_SPEAKERPOSFL, ENahimicSetting.NS_SETTING_SPEAKERPOSFR,
            ENahimicSetting.NS_SETTING_SPEAKERPOSSL, ENahimicSetting.NS_SETTING_SPEAKERPOSSR,
            ENahimicSetting.NS_SETTING_SPEAKERPOSC, ENahimicSetting.NS_SETTING_SPEAKERPOSSW,
            ENahimicSetting.NS_SETTING_SPEAKERPOSRL, ENahimicSetting.NS_SETTING_SPEAKERPOSRR
        };

        /// <summary>
        /// Each preset takes a name and eight angles; for FrontPanned the last value, -60, is what
        /// the test reads back as the side right angle.
        /// </summary>
        private static readonly NS3DSpkPos Balanced = new NS3DSpkPos("Balanced", 30, -30, 0, 0, 150, -150, 90, -90);
        private static readonly NS3DSpkPos FrontPanned = new NS3DSpkPos("Front-Panned", 30, -30, 0, 0, 110, -110, 60, -60);

        [Fact]
        public void PresetIsStoredAndRecognised()
        {
            INSStore store = Helpers.AddProfile("speakers", out Guid profileId);
            SettingsHandler handler = Helpers.Handler(false, profileId, Guid.Empty, null, Angles);

            // The angles go through the handler into the profile's own store, where the test then
            // reads side right directly.
            FrontPanned.SetSettings(handler);

            store.OpenSetting(ENahimicSetting.NS_SETTING_SPEAKERPOSSR, out INSSetting sideRight);
            sideRight.GetFloatSetting(out float angle);
            Assert.Equal(-60f, angle);
            Assert.True(FrontPanned.IsNS3DSpkPosSelected(handler));
            // Balanced shares the front and centre values but differs in the other four, so it is
            // not reported as selected.
            Assert.False(Balanced.IsNS3DSpkPosSelected(handler));
        }

        [Fact]
        public void PresetRefusesASettingOutsideTheEightAngles()
        {
            Helpers.AddProfile("not speakers", out Guid profileId);
            // A handler holding only an equaliser gain setting, none of the eight angles, makes
            // SetSettings throw a plain Exception.
            SettingsHandler handler = Helpers.Handler(false, profileId, Guid.Empty, null, ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1);

            Assert.Throws<Exception>(() => Balanced.SetSettings(handler));
        }

        [Fact]
        public void DefaultsGiveEachSpeakerItsAngleSettingAndMask()
        {
            // Side right defaults to minus a quarter turn, -π/2 radians, compared to 12 decimal
            // places.
            Assert.Equal(-Math.PI / 2, ESpeakersDefaultValues.GetDefaultRadAngle(ESpeakerId.k_SideRight71), 12);
            Assert.Equal(ENahimicSetting.NS_SETTING_SPEAKERPOSSR, ESpeakersDefaultValues.GetENahimicSetting(ESpeakerId.k_SideRight71));
            Assert.Equal(EAudioMask.k_7POINT1, ESpeakersDefaultValues.GetEAudioMask(ESpeakerId.k_SideRight71));
            Assert.Equal(ENahimicSetting.NS_SETTING_SPEAKERPOSRL, ESpeakersDefaultValues.GetENahimicSetting(ESpeakerId.k_RearLeft40));
            Assert.Equal(EAudioMask.k_QUADRI, ESpeakersDefaultValues.GetEAudioMask(ESpeakerId.k_RearLeft40));

            // 99 is not a speaker id the lookups know, and each of the three throws a plain
            // Exception for it.
            Assert.Throws<Exception>(() => ESpeakersDefaultValues.GetDefaultRadAngle((ESpeakerId)99));
            Assert.Throws<Exception>(() => ESpeakersDefaultValues.GetENahimicSetting((ESpeakerId)99));
            Assert.Throws<Exception>(() => ESpeakersDefaultValues.GetEAudioMask((ESpeakerId)99));
        }

        [Fact]
        public void SpeakerEqualsOnlyASpeakerOnTheSameChannel()
        {
            var sideRight = new NSSpeaker { SpeakerId = ESpeakerId.k_SideRight71 };

            // Equality goes by the speaker id alone: null, another channel or a bare ESpeakerId of
            // the same value are all unequal.
            Assert.True(sideRight.Equals(new NSSpeaker { SpeakerId = ESpeakerId.k_SideRight71 }));
            Assert.False(sideRight.Equals(new NSSpeaker { SpeakerId = ESpeakerId.k_SideLeft71 }));
            Assert.False(sideRight.Equals(null));
            Assert.False(sideRight.Equals(ESpeakerId.k_SideRight71));
        }
    }
}
