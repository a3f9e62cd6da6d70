/*
 * Holds one shared NSControl and one NSControlExpert instance in static fields, created once when
 * each class is first used, plus a linear range-mapping helper.
 */
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public static class NahimicSettingsControl
    {
        public static readonly INSControl s_NahimicSettings = new NSControl();
    }

    public static class NahimicSettingsControlExpert
    {
        public static readonly INSControlExpert s_NahimicSettings = new NSControlExpert();
    }

    public static class NahimicSettingsUtils
    {
        /// <summary>
        /// Maps linearly from one range to another, for example Scale(5, 0, 10, 0, 100) gives 0 + 5
        /// * 100 / 10 = 50.
        /// </summary>
        public static double Scale(double value, double fromMin, double fromMax, double toMin, double toMax)
        {
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }
    }
}
