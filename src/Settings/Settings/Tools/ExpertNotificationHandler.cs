/*
 * Passes setting-change callbacks from the shared settings object on to a list of expert
 * observers. The first Subscribe registers this handler as a notification client, and the
 * Unsubscribe that empties the list unregisters it, so the handler is registered only while it has
 * observers. Global and per-device setting changes both go through Notify, which passes a null
 * device ID for global ones. After Dispose has unregistered the handler and dropped the list,
 * Notify returns without calling anyone.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class NahimicSettingsObserverHandlerExpert : INSExpertNotificationClient, IDisposable
    {
        public NahimicSettingsObserverHandlerExpert()
        {
            m_Observers = new List<INahimicSettingsObserverExpert>();
        }

		~NahimicSettingsObserverHandlerExpert()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path touches the shared settings object and the list; the
        /// finalizer path just suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                lock(this)
                {
                    if (m_bRegistered)
                    {
                        NahimicSettingsControlExpert.s_NahimicSettings.UnregisterExpertNotificationClient(this);
                        m_bRegistered = false;
                    }
                    m_Observers = null;
                }
            }
            GC.SuppressFinalize(this);
        }
    
        public void Subscribe(INahimicSettingsObserverExpert observer)
        {
            lock(this)
            {
                if (!m_bRegistered)
                {
                    NahimicSettingsControlExpert.s_NahimicSettings.RegisterExpertNotificationClient(this);
                    m_bRegistered = true;
                }
                this.m_Observers.Add(observer);
            }
        }
        
        public void Unsubscribe(INahimicSettingsObserverExpert observer)
        {
            lock(this)
            {
                m_Observers.Remove(observer);

                if (m_bRegistered && (m_Observers.Count == 0))
                {
                    NahimicSettingsControlExpert.s_NahimicSettings.UnregisterExpertNotificationClient(this);
                    m_bRegistered = false;
                }
            }
        }

        public void Notify(ENahimicSetting value, Guid? deviceId)
        {
            // Observers are copied under the lock and called outside it, so an observer can
            // subscribe or unsubscribe from inside SettingChanged without changing the list being
            // enumerated. Observers whose IsBlind is true at the moment of the copy are skipped.
            List<INahimicSettingsObserverExpert> tmpObservers = new List<INahimicSettingsObserverExpert>();

            lock(this)
            {
                if (m_Observers == null)   return;
                foreach (INahimicSettingsObserverExpert observer in m_Observers)
                {
                    if (!observer.IsBlind)
                    {
                        tmpObservers.Add(observer);
                    }    
                }
            }

            foreach (INahimicSettingsObserverExpert observer in tmpObservers)
            {	
				observer.SettingChanged(value, deviceId);
            }
        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {
			Notify(value, null);
        }

        public void DeviceAdded(Guid DeviceGuid)
        {
            // Do not implement this callback when expert. Implement DeviceChanged instead
        }

        public void DeviceRemoved(Guid DeviceGuid)
        {
            // Do not implement this callback when expert. Implement DeviceChanged instead
        }

        public void DeviceChanged(Guid deviceGuid)
        {
			// We don't recreate full views since we already notify every mixer changes.
        }

        public void DeviceSettingChanged(Guid DeviceGuid, ENahimicSetting value)
        {
            Notify(value, DeviceGuid);
        }

        private List<INahimicSettingsObserverExpert> m_Observers;
        /// <summary>
        /// True while this handler is registered with the shared settings object; it is kept under
        /// the same lock as the list so that registration follows whether the list is empty.
        /// </summary>
        private bool m_bRegistered;
    }
}
