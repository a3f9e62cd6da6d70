// Stand-in for the Nahimic service's type library NahimicSettingsControlLib: the service object with its
// platform store, profiles, applications and notification clients, kept in memory.
// GetVUMeterEnergy stands for the audio device itself, which is not rebuilt here: it reports silence.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlLib
{
    public class NSControl : INSControl
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        private readonly List<INSNotificationClient> m_Clients = new List<INSNotificationClient>();
        private readonly List<Profile> m_Profiles = new List<Profile>();
        private readonly List<Application> m_Applications = new List<Application>();
        private readonly Store m_Store;
        private readonly Profile m_DefaultProfile;
        private Profile m_GlobalProfile;

        public NSControl()
        {
            m_Store = new Store(setting => Notify(client => client.GlobalSettingChanged(setting)), EqPresets.Capture);
            // The default profile answers to the id that the controls use for "the default profile".
            m_DefaultProfile = new Profile(this, "Music", true, new Guid("53987014-b2b2-423e-9f46-bf34de17f183"));
            m_Profiles.Add(m_DefaultProfile);
            foreach (string name in new[] { "Movie", "Gaming", "Communication" })
            {
                m_Profiles.Add(new Profile(this, name, true, Guid.NewGuid()));
            }
            m_GlobalProfile = m_DefaultProfile;
            m_Applications.Add(new Application(this, "Default", m_DefaultProfile));
        }

        public void OpenStore(out INSStore store) { store = m_Store; }
        public void OpenDefaultProfile(out INSProfile profile) { profile = m_DefaultProfile; }

        public int OpenProfile(Guid id, out INSProfile profile)
        {
            profile = m_Profiles.Find(p => p.Id == id);
            return profile == null ? S_FALSE : S_OK;
        }

        public int GetProfileCount(ref int count)
        {
            count = m_Profiles.Count;
            return S_OK;
        }

        public int GetProfile(int index, ref INSProfile profile)
        {
            if (index < 0 || index >= m_Profiles.Count)
                throw new COMException("No profile at index " + index, Store.E_INVALIDARG);
            profile = m_Profiles[index];
            return S_OK;
        }

        public void AddProfile(string name, ref INSProfile profile)
        {
            profile = Add(new Profile(this, name, false, Guid.NewGuid()));
        }

        public void DuplicateProfile(Guid id, ref INSProfile profile)
        {
            Profile source = m_Profiles.Find(p => p.Id == id);
            if (source == null)
                throw new COMException("Unknown profile " + id, Store.E_INVALIDARG);
            var copy = new Profile(this, source.Name + " copy", false, Guid.NewGuid());
            copy.Store.CopyFrom(source.Store);
            profile = Add(copy);
        }

        public int RemoveProfile(INSProfile profile)
        {
            var removed = (Profile)profile;
            if (removed.IsFactory || !m_Profiles.Remove(removed))
                return S_FALSE;
            foreach (Application application in m_Applications)
            {
                if (application.Profile == removed)
                    application.SetProfile(m_DefaultProfile);
            }
            if (m_GlobalProfile == removed)
                SetGlobalProfile(m_DefaultProfile);
            Notify(client => client.ProfileRemoved(removed.Id));
            return S_OK;
        }

        public void GetGlobalProfile(out INSProfile profile) { profile = m_GlobalProfile; }

        public void SetGlobalProfile(INSProfile profile)
        {
            if (m_GlobalProfile == profile)
                return;
            m_GlobalProfile = (Profile)profile;
            Notify(client => (client as INSNotificationClient2)?.GlobalProfileSelectionChanged(m_GlobalProfile.Id));
        }

        public int OpenDefaultApplication(out INSApplication application)
        {
            application = m_Applications[0];
            return S_OK;
        }

        public void OpenApplication(string exeName, ref INSApplication application)
        {
            Application found = m_Applications.Find(a => a.ExeName == exeName);
            if (found == null)
            {
                found = new Application(this, exeName, m_DefaultProfile);
                m_Applications.Add(found);
            }
            application = found;
        }

        public int RegisterNotificationClient(ref INSNotificationClient client)
        {
            if (!m_Clients.Contains(client))
                m_Clients.Add(client);
            return S_OK;
        }

        public int UnregisterNotificationClient(ref INSNotificationClient client)
        {
            return m_Clients.Remove(client) ? S_OK : S_FALSE;
        }

        public void GetCaptureEqPresetCount(ref int count) { count = EqPresets.Capture.Names.Length; }
        public void GetCaptureEqPresetName(int index, out string name) { name = EqPresets.Capture.Name(index); }
        public void GetCurrentCaptureEqPreset(out string name) { name = m_Store.CurrentEqPreset(); }
        public void SetCurrentCaptureEqPreset(string name) { m_Store.SetCurrentEqPreset(name); }

        public void GetVUMeterEnergy(ENahimicSetting setting, ENahimicSettingDevice device, ref float energy)
        {
            energy = 0f;
        }

        internal void Notify(Action<INSNotificationClient> call)
        {
            foreach (INSNotificationClient client in m_Clients.ToArray())
            {
                call(client);
            }
        }

        private Profile Add(Profile profile)
        {
            m_Profiles.Add(profile);
            Notify(client => client.ProfileAdded(profile.Id));
            return profile;
        }
    }

    internal class Profile : INSProfile
    {
        public readonly Guid Id;
        public readonly string Name;
        public readonly bool IsFactory;
        public readonly Store Store;
        private readonly NSControl m_Control;

        public Profile(NSControl control, string name, bool isFactory, Guid id)
        {
            m_Control = control;
            Id = id;
            Name = name;
            IsFactory = isFactory;
            Store = new Store(setting => control.Notify(client => client.ProfileSettingChanged(Id, setting)), EqPresets.Render);
        }

        public void GetId(ref Guid id) { id = Id; }
        public void GetName(out string name) { name = Name; }
        public void CanBeDeleted(out bool canBeDeleted) { canBeDeleted = !IsFactory; }
        public void CanBeReset(ref bool canBeReset) { canBeReset = true; }
        public void OpenStore(ref INSStore store) { store = Store; }

        public int Reset()
        {
            Store.ResetAll();
            m_Control.Notify(client => client.ProfileChanged(Id));
            return 0;
        }

        public void GetEqPresetCount(ref int count) { count = EqPresets.Render.Names.Length; }
        public void GetEqPresetName(int index, out string name) { name = EqPresets.Render.Name(index); }
        public void GetCurrentEqPreset(out string name) { name = Store.CurrentEqPreset(); }
        public void SetCurrentEqPreset(string name) { Store.SetCurrentEqPreset(name); }
    }

    internal class Application : INSApplication
    {
        public readonly Guid Id = Guid.NewGuid();
        public readonly string ExeName;
        public Profile Profile;
        private readonly Store m_Store;
        private readonly NSControl m_Control;

        public Application(NSControl control, string exeName, Profile profile)
        {
            m_Control = control;
            ExeName = exeName;
            Profile = profile;
            m_Store = new Store(setting => control.Notify(client => client.ApplicationSettingChanged(Id, setting)), null);
        }

        public void GetExeName(ref string exeName) { exeName = ExeName; }
        public void GetProfile(out INSProfile profile) { profile = Profile; }
        public void OpenStore(ref INSStore store) { store = m_Store; }

        public void SetProfile(INSProfile profile)
        {
            if (Profile == profile)
                return;
            Profile = (Profile)profile;
            m_Control.Notify(client => client.ApplicationChanged(Id));
        }
    }
}
