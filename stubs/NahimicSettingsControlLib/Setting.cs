// Stand-in for the Nahimic service's type library NahimicSettingsControlLib: one setting of a store.
using System;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlLib
{
    internal class Setting : INSSetting
    {
        public readonly SettingInfo Info;
        public object Value;
        private readonly Store m_Store;

        public Setting(Store store, SettingInfo info)
        {
            m_Store = store;
            Info = info;
            Value = info.Default;
        }

        public void GetSetting(ref ENahimicSetting setting) { setting = Info.Id; }
        public void GetType(ref ENahimicSettingType type) { type = Info.Type; }
        public void GetState(ref bool state) { state = true; }
        public void GetClass(ref ENahimicSettingClass settingClass) { settingClass = ENahimicSettingClass.NahimicSettingClass_None; }
        public void GetDevice(ref ENahimicSettingDevice device) { device = Info.Device; }

        public void GetBoolSetting(out bool value) { value = (bool)Get(ENahimicSettingType.NahimicSettingTypeBool); }
        public void SetBoolSetting(bool value) { Set(ENahimicSettingType.NahimicSettingTypeBool, value); }
        public void GetLongSetting(out int value) { value = (int)Get(ENahimicSettingType.NahimicSettingTypeLong); }
        public void SetLongSetting(int value) { Set(ENahimicSettingType.NahimicSettingTypeLong, value); }
        public void GetFloatSetting(out float value) { value = (float)Get(ENahimicSettingType.NahimicSettingTypeFloat); }
        public void SetFloatSetting(float value) { Set(ENahimicSettingType.NahimicSettingTypeFloat, value); }
        public void GetStringSetting(out string value) { value = (string)Get(ENahimicSettingType.NahimicSettingTypeString); }
        public void SetStringSetting(string value) { Set(ENahimicSettingType.NahimicSettingTypeString, value); }
        public void SetFltArraySetting(FltArray value) { Set(ENahimicSettingType.NahimicSettingTypeFloatArray, value); }

        public void GetBoolTraits(out bool defaultValue)
        {
            Check(ENahimicSettingType.NahimicSettingTypeBool);
            defaultValue = (bool)Info.Default;
        }

        public void GetLongTraits(out int defaultValue, out int minValue, out int maxValue)
        {
            Check(ENahimicSettingType.NahimicSettingTypeLong);
            defaultValue = (int)Info.Default;
            minValue = (int)Info.Min;
            maxValue = (int)Info.Max;
        }

        public void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue)
        {
            Check(ENahimicSettingType.NahimicSettingTypeFloat);
            defaultValue = (float)Info.Default;
            minValue = (float)Info.Min;
            maxValue = (float)Info.Max;
        }

        public void CanBeReset(ref bool canBeReset) { canBeReset = true; }
        public void Reset() { Set(Info.Default); }

        public void Set(object value)
        {
            if (Info.Type == ENahimicSettingType.NahimicSettingTypeLong || Info.Type == ENahimicSettingType.NahimicSettingTypeFloat)
            {
                double number = Convert.ToDouble(value);
                if (number < Info.Min || number > Info.Max)
                    throw new COMException(Info.Id + ": " + value + " is outside " + Info.Min + ".." + Info.Max, Store.E_INVALIDARG);
            }
            if (Equals(Value, value))
                return;
            Value = value;
            m_Store.OnChanged(Info.Id);
        }

        private void Check(ENahimicSettingType type)
        {
            if (Info.Type != type)
                throw new COMException(Info.Id + " is not of type " + type, Store.E_INVALIDARG);
        }

        private object Get(ENahimicSettingType type)
        {
            Check(type);
            return Value;
        }

        private void Set(ENahimicSettingType type, object value)
        {
            Check(type);
            Set(value);
        }
    }
}
