/*
 * Channel masks and speaker identifiers for the 2.0, 4.0, 5.1 and 7.1 layouts.
 */
using NAudio.CoreAudioApi;

namespace ZaldeNix
{
    #region About Speaker Pairs And Masks
    /// <summary>
    /// Each mask sets one bit per channel: 0x3 has two bits set, 0x33 four, 0x3F six and 0x63F
    /// eight.
    /// </summary>
    public enum EAudioMask
    {
        k_STEREO = 0x00000003,
        k_QUADRI = 0x00000033,
        k_5POINT1 = 0x0000003F,
        k_7POINT1 = 0x0000063F
    }

    /// <summary>
    /// Twenty members numbered 0 to 19 in declaration order and grouped by layout, so inserting one
    /// shifts every later value.
    /// </summary>
    public enum ESpeakerId
    {
        k_FrontLeft20,
        k_FrontRight20,

        k_FrontLeft40,
        k_FrontRight40,
        k_RearLeft40,
        k_RearRight40,

        k_FrontLeft51,
        k_FrontRight51,
        k_Center51,
        k_SubWoofer51,
        k_RearLeft51,
        k_RearRight51,

        k_FrontLeft71,
        k_FrontRight71,
        k_Center71,
        k_SubWoofer71,
        k_RearLeft71,
        k_RearRight71,
        k_SideLeft71,
        k_SideRight71
    }
    #endregion
}
