/*
 * Open picks a single settings store from a device id, a profile id and the expert flag, then
 * opens one setting per entry from it into NSSettingList. It also records the entries, the device
 * id and the id of the profile actually opened. Subscribe registers the instance with two static
 * observer handlers that every instance shares, and Unsubscribe removes it from both. The two
 * SettingChanged overloads receive change reports and filter them against that recorded state.
 * Changed then passes on only settings among the opened entries to the notify callback, so Open
 * should come before changes are expected.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;

namespace ZaldeNix
{
    // Opens the settings of a control from the store that its ids name, and hands a change of one of them to the control.
    public class SettingsHandler : INahimicSettingsObserver, INahimicSettingsObserverExpert
    {
        /// <summary>
        /// Open routes a profile id equal to this value to OpenDefaultProfile rather than
        /// OpenProfile.
        /// </summary>
        public static readonly Guid DefaultProfileId = new NSProfile().ID;

        private static readonly NahimicSettingsObserverHandler s_ObserverHandler = new NahimicSettingsObserverHandler();
        private static readonly NahimicSettingsObserverHandlerExpert s_ObserverHandlerExpert = new NahimicSettingsObserverHandlerExpert();

        private readonly bool m_bExpertMode;
        private readonly Action<ENahimicSetting> m_Notify;
        private NahimicSettingEntryList m_Entries = new NahimicSettingEntryList();
        /// <summary>
        /// Holds the id read from the opened profile. It is null when the store came from a device,
        /// from the platform store, or when nothing was opened; the profile overload of
        /// SettingChanged compares against it.
        /// </summary>
        private Guid? m_StoreProfileId;
        /// <summary>
        /// Guid.Empty means profile or platform mode. Any other value means device mode, and only
        /// the device overload of SettingChanged then forwards profile-scoped changes.
        /// </summary>
        private Guid m_DeviceId;

        public SettingsHandler(bool bExpertMode, Action<ENahimicSetting> notify)
        {
            m_bExpertMode = bExpertMode;
            m_Notify = notify;
            NSSettingList = new List<INSSetting>();
        }

        public INSSetting NSSetting
        {
            // Null when Open found no store or was given no entries.
            get { return NSSettingList.Count > 0 ? NSSettingList[0] : null; }
        }

        public List<INSSetting> NSSettingList { get; private set; }

        public INSProfile NSProfile { get; private set; }

        public bool IsMuted { get; set; }

        public bool IsBlind { get; set; }

        /// <summary>
        /// When no store is found, NSSettingList becomes empty but m_Entries is still replaced.
        /// Changed therefore keeps forwarding changes for these entries even though no setting
        /// objects were opened.
        /// </summary>
        public void Open(NahimicSettingEntryList entries, Guid profileId, Guid deviceId)
        {
            INSStore store = OpenStore(profileId, deviceId);
            var settings = new List<INSSetting>();
            if (store != null)
            {
                foreach (NahimicSettingEntry entry in entries)
                {
                    store.OpenSetting(entry.Setting, out INSSetting setting);
                    // Added in entry order, so index i of NSSettingList matches entry i.
                    settings.Add(setting);
                }
            }
            m_Entries = entries;
            NSSettingList = settings;
        }

        /// <summary>
        /// With a non-empty device id, the profile id is ignored and the device's store is used.
        /// Otherwise the default profile is opened for DefaultProfileId, or for Guid.Empty outside
        /// expert mode; any other id opens that profile. Guid.Empty in expert mode opens the
        /// platform store, leaving NSProfile and m_StoreProfileId null.
        /// </summary>
        private INSStore OpenStore(Guid profileId, Guid deviceId)
        {
            INSStore store = null;
            INSProfile profile = null;
            // Stored before the device lookup, so device mode stays in force for the filters even
            // if OpenDevice finds nothing.
            m_DeviceId = deviceId;
            if (deviceId != Guid.Empty)
            {
                NahimicSettingsControlExpertLib.INSDevice device = null;
                NahimicSettingsControlExpert.s_NahimicSettings.OpenDevice(deviceId, ref device);
                if (device != null)
                {
                    device.OpenStore(out NahimicSettingsControlExpertLib.INSStore deviceStore);
                    store = deviceStore;
                }
            }
            else if (profileId == DefaultProfileId || (profileId == Guid.Empty && !m_bExpertMode))
            {
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out profile);
            }
            else if (profileId != Guid.Empty)
            {
                NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out profile);
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            }

            // Cleared on every call so an id from an earlier Open cannot match later reports.
            m_StoreProfileId = null;
            if (profile != null)
            {
                // The id is read from the opened profile, not taken from the argument. For
                // example, with Guid.Empty outside expert mode the default profile's real id is
                // recorded, so reports carrying that id still match.
                Guid id = Guid.Empty;
                profile.GetId(ref id);
                m_StoreProfileId = id;
                profile.OpenStore(ref store);
            }
            NSProfile = profile;
            return store;
        }

        public void Subscribe()
        {
            s_ObserverHandler.Subscribe(this);
            s_ObserverHandlerExpert.Subscribe(this);
        }

        public void Unsubscribe()
        {
            s_ObserverHandler.Unsubscribe(this);
            s_ObserverHandlerExpert.Unsubscribe(this);
        }

        public void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
        {
            // A report with an app id is never forwarded. With no profile id it is forwarded even
            // in device mode. With a profile id, it is forwarded only outside device mode and when
            // that id equals m_StoreProfileId; a null m_StoreProfileId never equals a present id.
            if (appId == null && (profileId == null || (m_DeviceId == Guid.Empty && profileId == m_StoreProfileId)))
                Changed(eSetting);
        }

        public void SettingChanged(ENahimicSetting eSetting, Guid? deviceId)
        {
            // A null device id never equals the non-empty m_DeviceId, so such reports are dropped.
            if (m_DeviceId != Guid.Empty && deviceId == m_DeviceId)
                Changed(eSetting);
        }

        public void StreamListChanged()
        {
        }

        public void ApplicationAdded(Guid appId)
        {
        }

        private void Changed(ENahimicSetting eSetting)
        {
            // Settings that are not among the opened entries are dropped here.
            if (m_Entries.Exists(entry => entry.Setting == eSetting))
                m_Notify(eSetting);
        }
    }
}
