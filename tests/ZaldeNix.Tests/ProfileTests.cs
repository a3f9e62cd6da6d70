/*
 * Tests NSProfile, which wraps a service profile, and ObservableSortedSet, which keeps profiles
 * ordered and re-sorts when one changes. Profile adds a new profile to the service, while
 * DefaultProfile opens the default one; every call to either returns a new wrapper. The set tests
 * count CollectionChanged and PropertyChanged raises to pin down which changes the set reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;
using Xunit;

namespace ZaldeNix.Tests
{
    public class ProfileTests
    {
        private static NSProfile Profile(string name)
        {
            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.AddProfile(name, ref profile);
            return new NSProfile(profile);
        }

        private static NSProfile DefaultProfile()
        {
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out INSProfile profile);
            return new NSProfile(profile);
        }

        [Fact]
        public void NSProfileReadsTheServiceProfile()
        {
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out INSProfile defaultINSProfile);
            defaultINSProfile.GetName(out string defaultName);
            Guid defaultId = Guid.Empty;
            defaultINSProfile.GetId(ref defaultId);
            NSProfile user = Profile("user");

            NSProfile defaultProfile = DefaultProfile();
            Assert.Equal(defaultName, defaultProfile.Name);
            Assert.Equal(defaultId, defaultProfile.ID);
            Assert.True(defaultProfile.IsDefault);
            // The default profile counts as both default and factory; a profile added by name is
            // neither.
            Assert.True(defaultProfile.IsFactory);
            Assert.Equal("user", user.Name);
            Assert.NotEqual(defaultId, user.ID);
            Assert.False(user.IsDefault);
            Assert.False(user.IsFactory);
        }

        [Fact]
        public void SortedSetPutsFactoryProfilesFirstThenNamesAndKeepsOneOfEach()
        {
            NSProfile bravo = Profile("bravo");
            NSProfile alpha = Profile("alpha");
            NSProfile factory = DefaultProfile();
            var set = new ObservableSortedSet<NSProfile>();
            int resets = 0;
            // Counts every CollectionChanged raise, whatever its action.
            set.CollectionChanged += (sender, e) => resets++;

            set.Add(bravo);
            set.Add(factory);
            set.Add(alpha);
            // A second wrapper of the default profile is not added, so only three of the four adds
            // raise an event.
            set.Add(DefaultProfile());

            // The factory profile sorts first even though it was added second, then the names run
            // alphabetically.
            Assert.Equal(new[] { factory, alpha, bravo }, set.ToArray());
            Assert.Equal(3, resets);
        }

        [Fact]
        public void SortedSetResortsWhenAnItemChanges()
        {
            NSProfile alpha = Profile("alpha");
            NSProfile bravo = Profile("bravo");
            var set = new ObservableSortedSet<NSProfile> { alpha, bravo };
            var events = new List<string>();
            set.CollectionChanged += (sender, e) => events.Add(e.Action.ToString());
            set.PropertyChanged += (sender, e) => events.Add(e.PropertyName);

            // IsCustom raises nothing; the rename to zulu moves alpha after bravo with one Reset;
            // IsDefault is passed on only as a PropertyChanged with that name.
            alpha.IsCustom = true;
            alpha.Name = "zulu";
            alpha.IsDefault = true;

            Assert.Equal(new[] { bravo, alpha }, set.ToArray());
            Assert.Equal(new[] { nameof(NotifyCollectionChangedAction.Reset), nameof(NSProfile.IsDefault) }, events);

            set.Clear();
            events.Clear();
            // After Clear the set no longer reports changes of the profiles it held.
            bravo.IsDefault = true;
            Assert.Empty(events);
        }
    }
}
