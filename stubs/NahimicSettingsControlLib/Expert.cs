// Stand-in for the Nahimic service's type library NahimicSettingsControlExpertLib: two stand-in audio
// devices (headphones and speakers), each with its own in-memory store.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NahimicSettingsControlLib;

namespace NahimicSettingsControlExpertLib
{
    public enum ENahimicFormFactorOverride
    {
        eFormFactorOverride_Unknown,
        eFormFactorOverride_Headphones,
        eFormFactorOverride_Speakers
    }

    public interface INSStore : NahimicSettingsControlLib.INSStore
    {
    }

    public interface INSDevice
    {
        void GetId(out Guid id);
        void GetHWID(out string hwid);
        void GetFormFactor(out ENahimicFormFactorOverride formFactor);
        void OpenStore(out INSStore store);
    }

    public interface INSExpertNotificationClient
    {
        void DeviceSettingChanged(Guid deviceGuid, ENahimicSetting value);
    }

    public interface INSControlExpert
    {
        void GetDeviceCount(out int count);
        void GetDevice(int index, ref INSDevice device);
        void OpenDevice(Guid id, ref INSDevice device);
        void RegisterExpertNotificationClient(INSExpertNotificationClient client);
        void UnregisterExpertNotificationClient(INSExpertNotificationClient client);
    }

    public class NSControlExpert : INSControlExpert
    {
        private readonly List<INSExpertNotificationClient> m_Clients = new List<INSExpertNotificationClient>();
        private readonly List<Device> m_Devices = new List<Device>();

        public NSControlExpert()
        {
            m_Devices.Add(new Device(this, "SWD\\NAHIMIC\\HEADPHONES", ENahimicFormFactorOverride.eFormFactorOverride_Headphones));
            m_Devices.Add(new Device(this, "SWD\\NAHIMIC\\SPEAKERS", ENahimicFormFactorOverride.eFormFactorOverride_Speakers));
        }

        public void GetDeviceCount(out int count) { count = m_Devices.Count; }

        public void GetDevice(int index, ref INSDevice device)
        {
            if (index < 0 || index >= m_Devices.Count)
                throw new COMException("No device at index " + index, Store.E_INVALIDARG);
            device = m_Devices[index];
        }

        public void OpenDevice(Guid id, ref INSDevice device)
        {
            device = m_Devices.Find(d => d.Id == id);
        }

        public void RegisterExpertNotificationClient(INSExpertNotificationClient client)
        {
            if (!m_Clients.Contains(client))
                m_Clients.Add(client);
        }

        public void UnregisterExpertNotificationClient(INSExpertNotificationClient client)
        {
            m_Clients.Remove(client);
        }

        internal void Notify(Guid deviceId, ENahimicSetting setting)
        {
            foreach (INSExpertNotificationClient client in m_Clients.ToArray())
            {
                client.DeviceSettingChanged(deviceId, setting);
            }
        }
    }

    internal class Device : INSDevice
    {
        public readonly Guid Id = Guid.NewGuid();
        private readonly string m_HWID;
        private readonly ENahimicFormFactorOverride m_FormFactor;
        private readonly Store m_Store;

        public Device(NSControlExpert control, string hwid, ENahimicFormFactorOverride formFactor)
        {
            m_HWID = hwid;
            m_FormFactor = formFactor;
            m_Store = new Store(setting => control.Notify(Id, setting), null);
        }

        public void GetId(out Guid id) { id = Id; }
        public void GetHWID(out string hwid) { hwid = m_HWID; }
        public void GetFormFactor(out ENahimicFormFactorOverride formFactor) { formFactor = m_FormFactor; }
        public void OpenStore(out INSStore store) { store = m_Store; }
    }
}
