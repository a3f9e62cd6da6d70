/*
 * Wraps a device interface and exposes its hardware ID, form factor and GUID as properties. Each
 * getter calls the wrapped interface again on every read, so nothing is cached, and the GUID
 * drives both the text form and equality.
 */
using NahimicSettingsControlExpertLib;
using System;

namespace ZaldeNix
{
    public class NSDevice
    {
        public NSDevice(INSDevice insDevice)
        {
            INSDevice = insDevice;
        }

        public INSDevice INSDevice
        {
            get; private set;
        }

        public string HWID
        {
            get
            {
                string s;
                INSDevice.GetHWID(out s);
                return s;
            }
        }

        public ENahimicFormFactorOverride ENSFormFactor
        {
            get
            {
                ENahimicFormFactorOverride formFactor;
                INSDevice.GetFormFactor(out formFactor);
                return formFactor;
            }
        }

        public Guid ID
        {
            get
            {
                Guid id;
                INSDevice.GetId(out id);
                return id;
            }
        }

        public override string ToString()
        {
            return ID.ToString();
        }

        /// <summary>
        /// Two wrappers are equal when their IDs match, whatever interface instance each holds; a
        /// null argument gives false.
        /// </summary>
        public bool Equals(NSDevice device)
        {
            if (device == null)
            {
                return false;
            }

            return this.ID == device.ID;
        }
    }
}
