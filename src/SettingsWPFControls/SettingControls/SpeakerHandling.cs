/*
 * Describes the speakers of the stereo, quad, 5.1 and 7.1 layouts and plays test sounds on them.
 * For each ESpeakerId, ESpeakersDefaultValues gives a default angle in degrees (or radians), the
 * position setting that speaker edits, and its layout mask. NSSpeaker's SpeakerId setter caches
 * all three values. Each NSSpeaker replaces its AudioPlayer on every playback. Start and stop
 * events set IsPlaying on the linked NahimicSettingsSpeakerButton and adjust a count of playing
 * sounds shared by all speakers under one static lock.
 */
using AudioDeviceManager;
using NahimicSettingsControlLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaldeNix;

/// <summary>
/// Left speakers have positive angles, right speakers the mirrored negative ones, and the center
/// and subwoofer sit at 0. The fields are public and mutable, so changing one changes what
/// GetDefaultAngle returns afterwards.
/// </summary>
public static class ESpeakersDefaultValues
{
    public static double FrontLeft20Angle = 30.0;
    public static double FrontRight20Angle = -30.0;

    public static double FrontLeft40Angle = 30.0;
    public static double FrontRight40Angle = -30.0;
    public static double RearLeft40Angle = 120.0;
    public static double RearRight40Angle = -120.0;

    public static double FrontLeft51Angle = 30.0;
    public static double FrontRight51Angle = -30.0;
    public static double Center51Angle = 0.0;
    public static double SubWoofer51Angle = 0.0;
    public static double RearLeft51Angle = 120.0;
    public static double RearRight51Angle = -120.0;

    public static double FrontLeft71Angle = 30.0;
    public static double FrontRight71Angle = -30.0;
    public static double Center71Angle = 0.0;
    public static double SubWoofer71Angle = 0.0;
    public static double RearLeft71Angle = 150.0;
    public static double RearRight71Angle = -150.0;
    public static double SideLeft71Angle = 90.0;
    public static double SideRight71Angle = -90.0;

    /// <summary>
    /// Returns the default angle in degrees. An id outside the twenty listed cases throws.
    /// </summary>
    public static double GetDefaultAngle(ESpeakerId speakerId)
    {
        switch(speakerId)
        {
            case ESpeakerId.k_FrontLeft20: return FrontLeft20Angle;
            case ESpeakerId.k_FrontRight20: return FrontRight20Angle;

            case ESpeakerId.k_FrontLeft40: return FrontLeft40Angle;
            case ESpeakerId.k_FrontRight40: return FrontRight40Angle;
            case ESpeakerId.k_RearLeft40: return RearLeft40Angle;
            case ESpeakerId.k_RearRight40: return RearRight40Angle;

            case ESpeakerId.k_FrontLeft51: return FrontLeft51Angle;
            case ESpeakerId.k_FrontRight51: return FrontRight51Angle;
            case ESpeakerId.k_Center51: return Center51Angle;
            case ESpeakerId.k_SubWoofer51: return SubWoofer51Angle;
            case ESpeakerId.k_RearLeft51: return RearLeft51Angle;
            case ESpeakerId.k_RearRight51: return RearRight51Angle;

            case ESpeakerId.k_FrontLeft71: return FrontLeft71Angle;
            case ESpeakerId.k_FrontRight71: return FrontRight71Angle;
            case ESpeakerId.k_Center71: return Center71Angle;
            case ESpeakerId.k_SubWoofer71: return SubWoofer71Angle;
            case ESpeakerId.k_RearLeft71: return RearLeft71Angle;
            case ESpeakerId.k_RearRight71: return RearRight71Angle;
            case ESpeakerId.k_SideLeft71: return SideLeft71Angle;
            case ESpeakerId.k_SideRight71: return SideRight71Angle;

            default: throw new Exception("Unknowed SpeakerId");
        }
    }

    public static double GetDefaultRadAngle(ESpeakerId speakerId)
    {
        // Example: k_RearLeft71 is 150°, and 150 × π/180 ≈ 2.618 radians.
        return GetDefaultAngle(speakerId) * (Math.PI / 180.0);
    }

    /// <summary>
    /// The same physical position maps to the same setting in every layout. For example,
    /// k_FrontLeft20, k_FrontLeft40, k_FrontLeft51 and k_FrontLeft71 all give
    /// NS_SETTING_SPEAKERPOSFL.
    /// </summary>
    public static ENahimicSetting GetENahimicSetting(ESpeakerId speakerId)
    {
        switch (speakerId)
        {
            case ESpeakerId.k_FrontLeft20: return ENahimicSetting.NS_SETTING_SPEAKERPOSFL;
            case ESpeakerId.k_FrontRight20: return ENahimicSetting.NS_SETTING_SPEAKERPOSFR;

            case ESpeakerId.k_FrontLeft40: return ENahimicSetting.NS_SETTING_SPEAKERPOSFL;
            case ESpeakerId.k_FrontRight40: return ENahimicSetting.NS_SETTING_SPEAKERPOSFR;
            case ESpeakerId.k_RearLeft40: return ENahimicSetting.NS_SETTING_SPEAKERPOSRL;
            case ESpeakerId.k_RearRight40: return ENahimicSetting.NS_SETTING_SPEAKERPOSRR;

            case ESpeakerId.k_FrontLeft51: return ENahimicSetting.NS_SETTING_SPEAKERPOSFL;
            case ESpeakerId.k_FrontRight51: return ENahimicSetting.NS_SETTING_SPEAKERPOSFR;
            case ESpeakerId.k_Center51: return ENahimicSetting.NS_SETTING_SPEAKERPOSC;
            case ESpeakerId.k_SubWoofer51: return ENahimicSetting.NS_SETTING_SPEAKERPOSSW;
            case ESpeakerId.k_RearLeft51: return ENahimicSetting.NS_SETTING_SPEAKERPOSRL;
            case ESpeakerId.k_RearRight51: return ENahimicSetting.NS_SETTING_SPEAKERPOSRR;

            case ESpeakerId.k_FrontLeft71: return ENahimicSetting.NS_SETTING_SPEAKERPOSFL;
            case ESpeakerId.k_FrontRight71: return ENahimicSetting.NS_SETTING_SPEAKERPOSFR;
            case ESpeakerId.k_Center71: return ENahimicSetting.NS_SETTING_SPEAKERPOSC;
            case ESpeakerId.k_SubWoofer71: return ENahimicSetting.NS_SETTING_SPEAKERPOSSW;
            case ESpeakerId.k_RearLeft71: return ENahimicSetting.NS_SETTING_SPEAKERPOSRL;
            case ESpeakerId.k_RearRight71: return ENahimicSetting.NS_SETTING_SPEAKERPOSRR;
            case ESpeakerId.k_SideLeft71: return ENahimicSetting.NS_SETTING_SPEAKERPOSSL;
            case ESpeakerId.k_SideRight71: return ENahimicSetting.NS_SETTING_SPEAKERPOSSR;

            default: throw new Exception("Unknowed SpeakerId");
        }
    }
    /// <summary>
    /// The mask depends only on which layout the id belongs to, not on the speaker's position
    /// within it.
    /// </summary>
    public static EAudioMask GetEAudioMask(ESpeakerId speakerId)
    {
        switch(speakerId)
        {
            case ESpeakerId.k_FrontLeft20: return EAudioMask.k_STEREO;
            case ESpeakerId.k_FrontRight20: return EAudioMask.k_STEREO;

            case ESpeakerId.k_FrontLeft40: return EAudioMask.k_QUADRI;
            case ESpeakerId.k_FrontRight40: return EAudioMask.k_QUADRI;
            case ESpeakerId.k_RearLeft40: return EAudioMask.k_QUADRI;
            case ESpeakerId.k_RearRight40: return EAudioMask.k_QUADRI;

            case ESpeakerId.k_FrontLeft51: return EAudioMask.k_5POINT1;
            case ESpeakerId.k_FrontRight51: return EAudioMask.k_5POINT1;
            case ESpeakerId.k_Center51: return EAudioMask.k_5POINT1;
            case ESpeakerId.k_SubWoofer51: return EAudioMask.k_5POINT1;
            case ESpeakerId.k_RearLeft51: return EAudioMask.k_5POINT1;
            case ESpeakerId.k_RearRight51: return EAudioMask.k_5POINT1;

            case ESpeakerId.k_FrontLeft71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_FrontRight71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_Center71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_SubWoofer71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_RearLeft71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_RearRight71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_SideLeft71: return EAudioMask.k_7POINT1;
            case ESpeakerId.k_SideRight71: return EAudioMask.k_7POINT1;

            default: throw new Exception("Unknowed SpeakerId");
        }
    }
}

/// <summary>
/// Lookups such as Contains and Remove go through NSSpeaker.Equals. They therefore match any
/// speaker that has the same position setting.
/// </summary>
public class NSSpeakerList: List<NSSpeaker>
{
    public NSSpeakerList()
    {

    }
}

public class NSSpeaker
{
    public static readonly System.Windows.DependencyProperty NSSpkTooltipProperty = System.Windows.DependencyProperty.Register("NSSpkTooltip", typeof(object), typeof(NSSpeaker));

    /// <summary>
    /// Until SpeakerId is assigned, these hold front-left stereo values: the FL setting, 30° in
    /// radians and the STEREO mask. speakerId keeps the enum's default meanwhile.
    /// </summary>
    private ENahimicSetting nsAudioChannelSetting = ENahimicSetting.NS_SETTING_SPEAKERPOSFL;
    private double defRadAngle = 30.0 * (Math.PI / 180.0);
    private EAudioMask audioMask = EAudioMask.k_STEREO;
    private ESpeakerId speakerId;


    /// <summary>
    /// Both fields are static. The count covers every speaker's playback, and one speaker swapping
    /// its player blocks the others while it holds the lock.
    /// </summary>
    private static int numAudioPlay = 0;
    private static readonly object audioLock = new object();
    private AudioPlayer audioPlayer;

    public ESpeakerId SpeakerId
    {
        get => speakerId;
        set
        {
            // The three lookup methods cover the same ids, so an unknown id throws from the first
            // lookup and leaves every field unchanged.
            nsAudioChannelSetting = ESpeakersDefaultValues.GetENahimicSetting(value);
            defRadAngle = ESpeakersDefaultValues.GetDefaultRadAngle(value);
            audioMask = ESpeakersDefaultValues.GetEAudioMask(value);
            speakerId = value;
        }
    }

    public ENahimicSetting NSAudioChannelSetting => nsAudioChannelSetting;

    public EAudioMask NSAudioMask => audioMask;

    public string? NSAudioFile { get; set; }

    public string? NSLoopedAudioFile { get; set; }

    public double DefaultRadAngle => defRadAngle;

    /// <summary>
    /// This is kept apart from DefaultRadAngle, and setting SpeakerId does not touch it.
    /// </summary>
    public double NSRadAngle { get; set; }

    public string? MMDeviceId { get; set; }

    public NahimicSettingsSpeakerButton? NSSpeakerButton { get; set; }

    public object? NSSpkTooltip { get; set; }

    public NSSpeaker()
    {
        audioPlayer = new AudioPlayer();

    }

    /// <summary>
    /// Two speakers are equal when they edit the same position setting, even if their layouts
    /// differ. GetHashCode uses the same key, which keeps hashing consistent with Equals.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is NSSpeaker speaker && speaker.NSAudioChannelSetting.Equals(this.NSAudioChannelSetting);
    }

    public override int GetHashCode()
    {
        return NSAudioChannelSetting.GetHashCode();
    }

    public void Play()
    {
        try
        {
            // The old player is stopped outside the lock, then disposed and replaced inside it.
            // The stop handler is attached before Play, so the end of the sound is reported. Any
            // exception ends the attempt without a trace. If Play returns false, the count is not
            // incremented.
            audioPlayer.Stop();
            lock (audioLock)
            {
                audioPlayer.Dispose();
                audioPlayer = new AudioPlayer();
                audioPlayer.IsLooped = false;
                audioPlayer.SetMMDevice(MMDeviceId);
                audioPlayer.Load(NSAudioFile);
                audioPlayer.AudioStopped += AudioPlayer_AudioStopped;
                if (audioPlayer.Play())
                {
                    audioStarted();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void StartLoopAudio()
    {
        try
        {
            // With no looped file set, the method returns and the current sound keeps playing.
            if (NSLoopedAudioFile is null)
                return;

            audioPlayer.Stop();
            lock (audioLock)
            {
                audioPlayer.Dispose();
                audioPlayer = new AudioPlayer();
                audioPlayer.IsLooped = true;
                audioPlayer.SetMMDevice(MMDeviceId);
                audioPlayer.Load(NSLoopedAudioFile);
                audioPlayer.AudioStopped += AudioPlayer_AudioStopped;
                if (audioPlayer.Play())
                {
                    audioStarted();
                }
            }
        }
        catch (Exception)
        {
        }
    }


    public void StopLoopAudio()
    {
        try
        {
            lock (audioLock)
            {
                // This stops whichever player is current, looped or not. The button's IsPlaying is
                // updated through AudioStopped.
                audioPlayer.Stop();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Raised by the player when playback ends. The lock serialises updates to the shared count.
    /// </summary>
    private void AudioPlayer_AudioStopped(object? sender, EventArgs e)
    {
        lock (audioLock)
        {
            audioStopped();
        }
    }

    private void audioStarted()
    {
        // NSSpeakerButton must be assigned before any playback starts, because this line
        // dereferences it.
        numAudioPlay++;
        NSSpeakerButton!.IsPlaying = true;
    }

    private void audioStopped()
    {
        NSSpeakerButton!.IsPlaying = false;
        // The count never drops below zero, even when stop events outnumber starts.
        if (numAudioPlay > 0)
            numAudioPlay--;
    }
}


public class NahimicSettingsSpeakerButton : Button
{
    /// <summary>
    /// Registered in the static constructor with a default of false. The instance constructor also
    /// sets it explicitly.
    /// </summary>
    public static readonly DependencyProperty IsPlayingProperty;
    public NSSpeaker? Speaker { get; set; }

    public bool IsPlaying
    {
        get => (bool)GetValue(IsPlayingProperty);
        set => SetValue(IsPlayingProperty, value);
    }

    static NahimicSettingsSpeakerButton()
    {
        IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(NahimicSettingsSpeakerButton));
    }

    public NahimicSettingsSpeakerButton()
    {
        IsPlaying = false;
        MouseDown += SpeakerMouseDown;
        MouseUp += SpeakerMouseUp;
        // Passing true registers for left-button presses even after Button has marked them
        // handled. The plain MouseDown and MouseUp subscriptions do not receive those handled
        // events.
        AddHandler(MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(SpeakerMouseDown), true);
        AddHandler(MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(SpeakerMouseUp), true);
    }

    private void SpeakerMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    private void SpeakerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    public bool IsDragging { get; set; }

    public bool IsMovable { get; set; }

}
