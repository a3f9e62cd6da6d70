// Stand-in for the Nahimic service's type library NahimicSettingsControlLib: its enums and structs.
namespace NahimicSettingsControlLib
{
    public enum ENahimicSetting
    {
        NS_SETTING_SPEAKERPOSFL = 1,
        NS_SETTING_SPEAKERPOSFR,
        NS_SETTING_SPEAKERPOSC,
        NS_SETTING_SPEAKERPOSSW,
        NS_SETTING_SPEAKERPOSRL,
        NS_SETTING_SPEAKERPOSRR,
        NS_SETTING_SPEAKERPOSSL,
        NS_SETTING_SPEAKERPOSSR,
        NSETTINGID_KAE_BANDEQ_GAIN1,
        NSETTINGID_KAE_BANDEQ_GAIN2,
        NSETTINGID_KAE_BANDEQ_GAIN3,
        NSETTINGID_KAE_BANDEQ_GAIN4,
        NSETTINGID_KAE_BANDEQ_GAIN5,
        NSETTINGID_KAE_BANDEQ_GAIN6,
        NSETTINGID_KAE_BANDEQ_GAIN7,
        NSETTINGID_KAE_BANDEQ_GAIN8,
        NSETTINGID_KAE_BANDEQ_GAIN9,
        NSETTINGID_KAE_BANDEQ_GAIN10,
        NS_SETTING_EQ_PRESET_DIALOGUE,
        NS_SETTING_EQ_PRESET_PHONE,
        NS_SETTING_EQ_PRESET_MP3,
        NS_SETTING_EQ_PRESET_COLLECTION,
        NS_SETTING_EQ_PRESET_ROCK,
        NS_SETTING_EQ_PRESET_RPG,
        NS_SETTING_EQ_PRESET_FPS,
        NS_SETTING_EQ_PRESET_MOVIE,
        NS_SETTING_EQ_PRESET_CHAT,
        NS_SETTING_EQ_PRESET_CREAM,
        NS_SETTING_CAPTURE_EQ_PRESET_GAMING,
        NS_SETTING_CAPTURE_EQ_PRESET_CHATTING,
        NS_SETTING_CAPTURE_EQ_PRESET_MUSIC,
        NS_SETTING_CAPTURE_EQ_PRESET_ASSEMBLY,
        NS_SETTING_CAPTURE_EQ_PRESET_DIALOGUE,
        NS_SETTING_CAPTURE_EQ_PRESET_MOVIE,
        NS_SETTING_CAPTURE_EQ_PRESET_PHONE,
        NS_SETTING_CAPTURE_EQ_PRESET_RPG,
        NS_SETTING_CAPTURE_EQ_PRESET_COLLECTION,
        NS_SETTING_CAPTURE_EQ_PRESET_ROCK,
        EAudioTheater_CurrentReverbZoneId,
        NSETTINGID_GLOBAL_MANUAL_OVERRIDE,
        NSETTINGID_GLOBAL_DEVID,
        NahimicSettingSpeakerTreeEnvelopeSwitch,
        NahimicSettingSpeakerVumeterSwitch,
        NahimicSettingCustomFilterCoefficients
    }

    public enum ENahimicSettingType
    {
        NahimicSettingTypeBool,
        NahimicSettingTypeLong,
        NahimicSettingTypeFloat,
        NahimicSettingTypeString,
        NahimicSettingTypeBinary,
        NahimicSettingTypeFloatArray
    }

    public enum ENahimicSettingSource
    {
        NahimicSettingSourceNone,
        NahimicSettingSourcePlatform,
        NahimicSettingSourceProfile,
        NahimicSettingSourceProfileApplication,
        NahimicSettingSourceDevice
    }

    public enum ENahimicSettingClass
    {
        NahimicSettingClass_None
    }

    public enum ENahimicSettingDevice
    {
        NahimicDeviceNone,
        NahimicDeviceHeadset,
        NahimicDeviceSpeakers,
        NahimicDeviceAll
    }

    public struct FltArray
    {
        public float[] afArray;
        public int nCount;
    }
}
