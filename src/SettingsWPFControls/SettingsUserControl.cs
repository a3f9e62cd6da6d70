/*
 * Ties a WPF control to a SettingsHandler. The NSetting, NSProfileId and NSDeviceId dependency
 * properties and the NSettingList setter each reopen the handler with the current list and ids, so
 * setting them in any order ends with the latest combination. The handler's change callback is
 * queued onto the control's Dispatcher before Notify runs. Subscription and the shutdown hook last
 * only from Loaded to Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    // Base of the setting controls: names the settings and the store they come from, and hands their changes to Notify.
    public class SettingsUserControl : UserControl
    {
        /// <summary>
        /// Changing this replaces the whole list with a one-entry list for the new setting. The
        /// default value fires no callback, so nothing is opened until a different value is set.
        /// </summary>
        public static readonly DependencyProperty NSettingProperty =
            DependencyProperty.Register("NSetting", typeof(ENahimicSetting), typeof(SettingsUserControl),
            new PropertyMetadata(default(ENahimicSetting), OnNSettingChanged));

        public static readonly DependencyProperty NSProfileIdProperty =
            DependencyProperty.Register("NSProfileId", typeof(Guid), typeof(SettingsUserControl),
            new PropertyMetadata(Guid.Empty, OnStoreIdChanged));

        public static readonly DependencyProperty NSDeviceIdProperty =
            DependencyProperty.Register("NSDeviceId", typeof(Guid), typeof(SettingsUserControl),
            new PropertyMetadata(Guid.Empty, OnStoreIdChanged));

        private NahimicSettingEntryList _nSettingList = new NahimicSettingEntryList();

        public SettingsUserControl()
            : this(false)
        {
        }

        public SettingsUserControl(bool bExpertMode)
        {
            // BeginInvoke queues Notify on the control's Dispatcher without waiting, so a callback
            // raised off the UI thread still runs Notify on the control's thread.
            SettingsHandler = new SettingsHandler(bExpertMode, eSetting => Dispatcher.BeginInvoke(new Action(() => Notify(eSetting))));
            Loaded += SettingsUserControl_Loaded;
            Unloaded += SettingsUserControl_Unloaded;
        }

        public static Guid DefaultProfileId
        {
            // In this static context the name resolves to the SettingsHandler type, so this reads
            // its static DefaultProfileId, not the instance property of the same name.
            get { return SettingsHandler.DefaultProfileId; }
        }

        public SettingsHandler SettingsHandler { get; private set; }

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }

        public NahimicSettingEntryList NSettingList
        {
            get { return _nSettingList; }
            set
            {
                _nSettingList = value;
                // Opens with whatever ids are set at this moment; a later id change reopens the
                // handler through OnStoreIdChanged.
                SettingsHandler.Open(value, NSProfileId, NSDeviceId);
            }
        }

        /// <summary>
        /// Override to react to a changed setting; the handler's callback calls it on the control's
        /// Dispatcher thread.
        /// </summary>
        public virtual void Notify(ENahimicSetting eSetting)
        {
        }

        protected virtual void OnShutdown()
        {
        }

        private static void OnNSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SettingsUserControl)d).NSettingList = new NahimicSettingEntryList { new NahimicSettingEntry((ENahimicSetting)e.NewValue) };
        }

        private static void OnStoreIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingsUserControl control = (SettingsUserControl)d;
            control.SettingsHandler.Open(control.NSettingList, control.NSProfileId, control.NSDeviceId);
        }

        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsHandler.Subscribe();
            // Hooked only while loaded, so OnShutdown runs only for controls still loaded when
            // this Dispatcher starts shutting down.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void SettingsUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SettingsHandler.Unsubscribe();
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            OnShutdown();
        }
    }
}
