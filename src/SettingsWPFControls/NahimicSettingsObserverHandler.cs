/*
 * Fans native settings-change notifications out to a list of observers. The handler registers
 * itself as a notification client with the shared NahimicSettingsControl.s_NahimicSettings object
 * on the first Subscribe. It unregisters when the last observer leaves or on Dispose, with
 * m_bRegistered tracking that registration under lock(this). Incoming global, application and
 * profile callbacks are reduced to three messages: a setting change with optional app and profile
 * ids, a stream list change, and an added application. The remaining callbacks do nothing. Each
 * delivery copies the observers not marked IsBlind while holding the list lock, then calls them
 * after releasing it.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class NahimicSettingsObserverHandler : INSNotificationClient, IDisposable
    {
        /// <summary>
        /// Membership changes happen under this list's own lock. Dispose sets the field to null,
        /// after which every notification returns early.
        /// </summary>
        private List<INahimicSettingsObserver> m_Observers;
        /// <summary>
        /// True while this object is registered as a client; it is changed only under lock(this).
        /// </summary>
        private bool m_bRegistered;

        public NahimicSettingsObserverHandler()
        {
            m_Observers = new List<INahimicSettingsObserver>();
        }

        ~NahimicSettingsObserverHandler()
        {
            // The finalizer passes false, so that path skips unregistering and clearing the list.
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
                // This is the same lock that Subscribe and Unsubscribe take, so registration
                // cannot change while disposing.
                lock (this)
                {
                    if (m_bRegistered)
                    {
                        // The registration calls take the client by ref, so this is copied into a
                        // local first.
                        INSNotificationClient client = this;
                        NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
                        m_bRegistered = false;
                    }
                    m_Observers = null;
                }
            }

            GC.SuppressFinalize(this);
        }

        public void Subscribe(INahimicSettingsObserver observer)
        {
            lock (this)
            {
                // Registration is lazy, so no native callbacks arrive before there is an observer.
                // Subscribing the same observer twice keeps both entries, and it is then notified
                // twice.
                if (!m_bRegistered)
                {
                    INSNotificationClient client = this;
                    NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
                    m_bRegistered = true;
                }
                lock (m_Observers)
                {
                    m_Observers.Add(observer);
                }
            }
        }

        public void Unsubscribe(INahimicSettingsObserver observer)
        {
            lock (this)
            {
                lock (m_Observers)
                {
                    m_Observers.Remove(observer);
                }

                // The handler unregisters only when the count reaches zero. Removing an observer
                // that was never added still reaches this check.
                if (m_bRegistered && m_Observers.Count == 0)
                {
                    INSNotificationClient client = this;
                    NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
                    m_bRegistered = false;
                }
            }
        }

        public void Notify(ENahimicSetting value, Guid? appId, Guid? profileId)
        {
            // The field is read once, so a concurrent Dispose setting it to null cannot affect
            // this call after the check.
            List<INahimicSettingsObserver> observers = m_Observers;
            if (observers == null)
                return;

            // The snapshot lets observer callbacks run outside the lock, where they may subscribe
            // or unsubscribe without altering the list being enumerated.
            var notifyList = new List<INahimicSettingsObserver>();

            lock (observers)
            {
                foreach (INahimicSettingsObserver observer in observers)
                {
                    // A blind observer is skipped for this notification only and stays subscribed.
                    if (!observer.IsBlind)
                        notifyList.Add(observer);
                }
            }

            foreach (INahimicSettingsObserver observer in notifyList)
            {
                observer.SettingChanged(value, appId, profileId);
            }
        }

        public void NotifyStreamListChange()
        {
            List<INahimicSettingsObserver> observers = m_Observers;
            if (observers == null)
                return;

            var notifyList = new List<INahimicSettingsObserver>();

            lock (observers)
            {
                foreach (INahimicSettingsObserver observer in observers)
                {
                    if (!observer.IsBlind)
                        notifyList.Add(observer);
                }
            }

            foreach (INahimicSettingsObserver observer in notifyList)
            {
                observer.StreamListChanged();
            }
        }

        public void NotifyApplicationAdded(Guid appId)
        {
            List<INahimicSettingsObserver> observers = m_Observers;
            if (observers == null)
                return;

            var notifyList = new List<INahimicSettingsObserver>();

            lock (observers)
            {
                foreach (INahimicSettingsObserver observer in observers)
                {
                    if (!observer.IsBlind)
                        notifyList.Add(observer);
                }
            }

            foreach (INahimicSettingsObserver observer in notifyList)
            {
                observer.ApplicationAdded(appId);
            }
        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {
            Notify(value, null, null);
        }

        public void GlobalStreamListChanged()
        {
            NotifyStreamListChange();
        }

        public void ApplicationAdded(Guid appId)
        {
            NotifyApplicationAdded(appId);
        }

        public void ApplicationRemoved(Guid appId)
        {
        }

        public void ApplicationChanged(Guid appId)
        {
        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value)
        {
            Notify(value, appId, null);
        }

        /// <summary>
        /// The app id is dropped, so observers get the same stream list message as for a global
        /// change.
        /// </summary>
        public void ApplicationStreamListChanged(Guid appId)
        {
            NotifyStreamListChange();
        }

        public void ProfileAdded(Guid profileID)
        {
        }

        public void ProfileRemoved(Guid profileID)
        {
        }

        public void ProfileChanged(Guid profileID)
        {
        }

        public void ProfileSettingChanged(Guid profileID, ENahimicSetting value)
        {
            // Profile changes reach observers with appId null and the profile id set.
            Notify(value, null, profileID);
        }
    }
}
