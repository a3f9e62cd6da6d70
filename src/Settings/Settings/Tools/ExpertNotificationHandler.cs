using System;
using System.Collections.Generic;
using ObnenexSettingsControlExpertLib;

namespace ZaldeNix
{
    public class ObnenexSettingsObserverHandlerExpert : INSExpertNotificationClient, IDisposable
    {
        public ObnenexSettingsObserverHandlerExpert()
        {
            m_Observers = new List<IObnenexSettingsObserverExpert>();
        }

		~ObnenexSettingsObserverHandlerExpert()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                m_Observers = null;
            }
            GC.SuppressFinalize(this);
        }
    
        public void Subscribe(IObnenexSettingsObserverExpert observer)
        {
            lock(this)
            {
                if (!m_bRegistered)
                {
                    ObnenexSettingsControlExpert.s_ObnenexSettings.RegisterExpertNotificationClient(this as INSExpertNotificationClient);
                    m_bRegistered = true;
                }
            }
            this.m_Observers.Add(observer);
        }
        
        public void Unsubscribe(IObnenexSettingsObserverExpert observer)
        {
            lock(this)
            {
                m_Observers.Remove(observer);

                if (m_bRegistered && (m_Observers.Count == 0))
                {
                    ObnenexSettingsControlExpert.s_ObnenexSettings.UnregisterExpertNotificationClient(this as INSExpertNotificationClient);
                    m_bRegistered = false;
                }
            }
        }

        public void Notify(EObnenexSetting value, Guid? deviceId)
        {
            if (m_Observers == null)   return;
            List<IObnenexSettingsObserverExpert> tmpObservers = new List<IObnenexSettingsObserverExpert>();

            foreach (IObnenexSettingsObserverExpert observer in m_Observers)
            {
                if (!observer.IsBlind)
                {
                    tmpObservers.Add(observer);
                }    
            }

            foreach (IObnenexSettingsObserverExpert observer in tmpObservers)
            {	
				observer.SettingChanged(value, deviceId);
            }
        }

        public void GlobalSettingChanged(EObnenexSetting value)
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

        public void DeviceSettingChanged(Guid DeviceGuid, EObnenexSetting value)
        {
            Notify(value, DeviceGuid);
        }

        private List<IObnenexSettingsObserverExpert> m_Observers;
        private bool m_bRegistered;
    }
}
