// Stand-in for the Nahimic service's type library NahimicSettingsControlLib: the catalogue of settings,
// the EQ preset tables and the in-memory stores that hold every setting of the catalogue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlLib
{
    internal class SettingInfo
    {
        public static readonly List<SettingInfo> All = Build();

        public readonly ENahimicSetting Id;
        public readonly ENahimicSettingType Type;
        public readonly object Default;
        public readonly double Min;
        public readonly double Max;
        public readonly ENahimicSettingDevice Device;

        private SettingInfo(ENahimicSetting id, ENahimicSettingType type, object defaultValue, double min, double max, ENahimicSettingDevice device)
        {
            Id = id;
            Type = type;
            Default = defaultValue;
            Min = min;
            Max = max;
            Device = device;
        }

        private static List<SettingInfo> Build()
        {
            var all = new List<SettingInfo>();
            float[] angles = { 30, -30, 0, 0, 150, -150, 90, -90 };
            for (int i = 0; i < angles.Length; i++)
            {
                all.Add(new SettingInfo(ENahimicSetting.NS_SETTING_SPEAKERPOSFL + i, ENahimicSettingType.NahimicSettingTypeFloat, angles[i], -180, 180, ENahimicSettingDevice.NahimicDeviceSpeakers));
            }
            for (int i = 0; i < 10; i++)
            {
                all.Add(new SettingInfo(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1 + i, ENahimicSettingType.NahimicSettingTypeFloat, 0f, -12, 12, ENahimicSettingDevice.NahimicDeviceAll));
            }
            for (ENahimicSetting flag = ENahimicSetting.NS_SETTING_EQ_PRESET_DIALOGUE; flag <= ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_ROCK; flag++)
            {
                all.Add(new SettingInfo(flag, ENahimicSettingType.NahimicSettingTypeBool, false, 0, 0, ENahimicSettingDevice.NahimicDeviceAll));
            }
            all.Add(new SettingInfo(ENahimicSetting.EAudioTheater_CurrentReverbZoneId, ENahimicSettingType.NahimicSettingTypeLong, 0, 0, 5, ENahimicSettingDevice.NahimicDeviceHeadset));
            all.Add(new SettingInfo(ENahimicSetting.NSETTINGID_GLOBAL_MANUAL_OVERRIDE, ENahimicSettingType.NahimicSettingTypeBool, false, 0, 0, ENahimicSettingDevice.NahimicDeviceAll));
            all.Add(new SettingInfo(ENahimicSetting.NSETTINGID_GLOBAL_DEVID, ENahimicSettingType.NahimicSettingTypeString, Guid.Empty.ToString(), 0, 0, ENahimicSettingDevice.NahimicDeviceAll));
            all.Add(new SettingInfo(ENahimicSetting.NahimicSettingSpeakerTreeEnvelopeSwitch, ENahimicSettingType.NahimicSettingTypeBool, false, 0, 0, ENahimicSettingDevice.NahimicDeviceSpeakers));
            all.Add(new SettingInfo(ENahimicSetting.NahimicSettingSpeakerVumeterSwitch, ENahimicSettingType.NahimicSettingTypeBool, false, 0, 0, ENahimicSettingDevice.NahimicDeviceSpeakers));
            all.Add(new SettingInfo(ENahimicSetting.NahimicSettingCustomFilterCoefficients, ENahimicSettingType.NahimicSettingTypeFloatArray, new FltArray { afArray = new float[0] }, 0, 0, ENahimicSettingDevice.NahimicDeviceAll));
            return all;
        }
    }

    internal class EqPresets
    {
        public static readonly EqPresets Render = new EqPresets(ENahimicSetting.NS_SETTING_EQ_PRESET_DIALOGUE,
            new[] { "Dialogue", "Phone", "MP3", "Collection", "Rock", "RPG", "FPS", "Movie", "Chat", "Cream" },
            new[]
            {
                new float[] { -2, -1, 0, 2, 4, 4, 3, 1, 0, -1 },
                new float[] { -6, -4, 0, 3, 5, 5, 3, 0, -4, -6 },
                new float[] { 2, 1, 0, 0, 0, 0, 0, 1, 2, 3 },
                new float[] { 3, 2, 1, 0, -1, -1, 0, 1, 2, 3 },
                new float[] { 4, 3, 1, 0, -1, 0, 1, 3, 4, 4 },
                new float[] { 3, 2, 0, 0, 1, 1, 2, 2, 1, 0 },
                new float[] { -2, -1, 0, 1, 2, 4, 5, 4, 2, 0 },
                new float[] { 5, 4, 2, 0, 0, 1, 2, 2, 1, 0 },
                new float[] { -4, -2, 0, 2, 4, 4, 2, 0, -2, -4 },
                new float[] { 1, 1, 1, 0, 0, 0, 0, 1, 1, 1 }
            });

        public static readonly EqPresets Capture = new EqPresets(ENahimicSetting.NS_SETTING_CAPTURE_EQ_PRESET_GAMING,
            new[] { "Gaming", "Chatting", "Music", "Assembly", "Dialogue", "Movie", "Phone", "RPG", "Collection", "Rock" },
            new[]
            {
                new float[] { -3, -1, 0, 2, 3, 3, 2, 0, -1, -3 },
                new float[] { -4, -2, 0, 2, 4, 4, 2, 0, -2, -4 },
                new float[] { 2, 2, 1, 0, 0, 0, 1, 2, 2, 2 },
                new float[] { -5, -3, 0, 3, 4, 4, 3, 0, -3, -5 },
                new float[] { -2, -1, 0, 2, 4, 4, 3, 1, 0, -1 },
                new float[] { 4, 3, 1, 0, 0, 1, 2, 2, 1, 0 },
                new float[] { -6, -4, 0, 3, 5, 5, 3, 0, -4, -6 },
                new float[] { 2, 2, 0, 0, 1, 1, 2, 2, 1, 0 },
                new float[] { 3, 2, 1, 0, -1, -1, 0, 1, 2, 2 },
                new float[] { 4, 3, 1, 0, -1, 0, 1, 3, 4, 3 }
            });

        public readonly ENahimicSetting FirstFlag;
        public readonly string[] Names;
        public readonly float[][] Gains;

        private EqPresets(ENahimicSetting firstFlag, string[] names, float[][] gains)
        {
            FirstFlag = firstFlag;
            Names = names;
            Gains = gains;
        }

        public string Name(int index)
        {
            if (index < 0 || index >= Names.Length)
                throw new COMException("No EQ preset at index " + index, Store.E_INVALIDARG);
            return Names[index];
        }
    }

    internal class Store : NahimicSettingsControlExpertLib.INSStore
    {
        public const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly List<Setting> m_Settings = new List<Setting>();
        private readonly Action<ENahimicSetting> m_Changed;
        private readonly EqPresets m_Presets;

        public Store(Action<ENahimicSetting> changed, EqPresets presets)
        {
            m_Changed = changed;
            m_Presets = presets;
            foreach (SettingInfo info in SettingInfo.All)
            {
                m_Settings.Add(new Setting(this, info));
            }
        }

        public void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting)
        {
            nsSetting = Find(setting);
        }

        public void GetSettingCount(out int count)
        {
            count = m_Settings.Count;
        }

        public void GetSetting(int index, ref INSSetting nsSetting)
        {
            if (index < 0 || index >= m_Settings.Count)
                throw new COMException("No setting at index " + index, E_INVALIDARG);
            nsSetting = m_Settings[index];
        }

        public void CopyFrom(Store source)
        {
            for (int i = 0; i < m_Settings.Count; i++)
            {
                m_Settings[i].Value = source.m_Settings[i].Value;
            }
        }

        public void ResetAll()
        {
            foreach (Setting setting in m_Settings)
            {
                setting.Reset();
            }
        }

        public void OnChanged(ENahimicSetting setting)
        {
            m_Changed(setting);
            if (m_Presets != null && setting >= ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1 && setting <= ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN10)
            {
                string current = CurrentEqPreset();
                for (int i = 0; i < m_Presets.Names.Length; i++)
                {
                    Find(m_Presets.FirstFlag + i).Set(m_Presets.Names[i] == current);
                }
            }
        }

        public string CurrentEqPreset()
        {
            var current = new float[10];
            for (int band = 0; band < 10; band++)
            {
                current[band] = (float)Find(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1 + band).Value;
            }
            int index = Array.FindIndex(m_Presets.Gains, gains => gains.SequenceEqual(current));
            return index < 0 ? null : m_Presets.Names[index];
        }

        public void SetCurrentEqPreset(string name)
        {
            int index = Array.IndexOf(m_Presets.Names, name);
            if (index < 0)
                throw new COMException("Unknown EQ preset " + name, E_INVALIDARG);
            for (int band = 0; band < 10; band++)
            {
                Find(ENahimicSetting.NSETTINGID_KAE_BANDEQ_GAIN1 + band).Set(m_Presets.Gains[index][band]);
            }
        }

        private Setting Find(ENahimicSetting setting)
        {
            Setting found = m_Settings.Find(s => s.Info.Id == setting);
            if (found == null)
                throw new COMException("Unknown setting " + setting, E_INVALIDARG);
            return found;
        }
    }
}
