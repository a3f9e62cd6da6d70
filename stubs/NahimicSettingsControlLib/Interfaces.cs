// Stand-in for the Nahimic service's type library NahimicSettingsControlLib: the interfaces that the controls call.
using System;

namespace NahimicSettingsControlLib
{
    public interface INSControl
    {
        void OpenStore(out INSStore store);
        void OpenDefaultProfile(out INSProfile profile);
        int OpenProfile(Guid id, out INSProfile profile);
        int GetProfileCount(ref int count);
        int GetProfile(int index, ref INSProfile profile);
        void AddProfile(string name, ref INSProfile profile);
        void DuplicateProfile(Guid id, ref INSProfile profile);
        int RemoveProfile(INSProfile profile);
        void GetGlobalProfile(out INSProfile profile);
        void SetGlobalProfile(INSProfile profile);
        int OpenDefaultApplication(out INSApplication application);
        void OpenApplication(string exeName, ref INSApplication application);
        int RegisterNotificationClient(ref INSNotificationClient client);
        int UnregisterNotificationClient(ref INSNotificationClient client);
        void GetCaptureEqPresetCount(ref int count);
        void GetCaptureEqPresetName(int index, out string name);
        void GetCurrentCaptureEqPreset(out string name);
        void SetCurrentCaptureEqPreset(string name);
        void GetVUMeterEnergy(ENahimicSetting setting, ENahimicSettingDevice device, ref float energy);
    }

    public interface INSProfile
    {
        void GetId(ref Guid id);
        void GetName(out string name);
        void CanBeDeleted(out bool canBeDeleted);
        void CanBeReset(ref bool canBeReset);
        int Reset();
        void OpenStore(ref INSStore store);
        void GetEqPresetCount(ref int count);
        void GetEqPresetName(int index, out string name);
        void GetCurrentEqPreset(out string name);
        void SetCurrentEqPreset(string name);
    }

    public interface INSApplication
    {
        void GetExeName(ref string exeName);
        void GetProfile(out INSProfile profile);
        void SetProfile(INSProfile profile);
        void OpenStore(ref INSStore store);
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting);
        void GetSettingCount(out int count);
        void GetSetting(int index, ref INSSetting nsSetting);
    }

    public interface INSSetting
    {
        void GetSetting(ref ENahimicSetting setting);
        void GetType(ref ENahimicSettingType type);
        void GetState(ref bool state);
        void GetClass(ref ENahimicSettingClass settingClass);
        void GetDevice(ref ENahimicSettingDevice device);
        void GetBoolSetting(out bool value);
        void SetBoolSetting(bool value);
        void GetLongSetting(out int value);
        void SetLongSetting(int value);
        void GetFloatSetting(out float value);
        void SetFloatSetting(float value);
        void GetStringSetting(out string value);
        void SetStringSetting(string value);
        void SetFltArraySetting(FltArray value);
        void GetBoolTraits(out bool defaultValue);
        void GetLongTraits(out int defaultValue, out int minValue, out int maxValue);
        void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue);
        void CanBeReset(ref bool canBeReset);
        void Reset();
    }

    public interface INSNotificationClient
    {
        void GlobalSettingChanged(ENahimicSetting value);
        void ApplicationChanged(Guid appId);
        void ApplicationSettingChanged(Guid appId, ENahimicSetting value);
        void ProfileAdded(Guid profileId);
        void ProfileRemoved(Guid profileId);
        void ProfileChanged(Guid profileId);
        void ProfileSettingChanged(Guid profileId, ENahimicSetting value);
    }

    public interface INSNotificationClient2 : INSNotificationClient
    {
        void GlobalProfileSelectionChanged(Guid profileId);
    }
}
