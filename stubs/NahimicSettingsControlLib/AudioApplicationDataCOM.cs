// Stand-in for the audio driver's type library AudioApplicationDataCOMLib. It stands for the audio device
// itself, which is not rebuilt here: forcing the application type of a playback changes nothing.
namespace AudioApplicationDataCOMLib
{
    public enum EAudioApplicationType
    {
        APPLICATION_DEFAULT,
        APPLICATION_COMMUNICATION,
        APPLICATION_SOUND_EFFECTS
    }

    public class AudioApplicationDataCOM
    {
        public void SetForcedApplicationType(EAudioApplicationType type)
        {
        }

        public void SetNoForcedApplicationType()
        {
        }
    }
}
