/*
 * A button that is enabled only when the profile named by ProfileId opens through
 * s_NahimicSettings and reports it can be deleted. It refreshes IsEnabled when it loads and again
 * whenever ProfileId changes. On a click it checks the profile again, so a profile that became
 * undeletable since the last refresh is ignored. If anything is subscribed to DeleteRequested, the
 * click only raises that event and leaves removal to the subscriber. Otherwise it calls
 * DeleteProfile, which checks a third time before calling RemoveProfile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class ProfileDeleteButton : Button
    {
        /// <summary>
        /// Defaults to Guid.Empty. OnProfileIdChanged recomputes IsEnabled on every change of the
        /// value.
        /// </summary>
        public static readonly DependencyProperty ProfileIdProperty 
            = DependencyProperty.Register
            (
            nameof(ProfileId), 
            typeof(Guid), 
            typeof(ProfileDeleteButton),
            new (Guid.Empty, OnProfileIdChanged)
            );

        public class DeleteRequestEventArgs : EventArgs
        {
            public Guid ProfileId { get; set; }

            public DeleteRequestEventArgs(Guid profileId)
            {
                ProfileId = profileId;
            }
        }

        public event EventHandler<DeleteRequestEventArgs>? DeleteRequested;

        public ProfileDeleteButton()
        {
            Content = "Delete";
            Click += ProfileDeleteButton_Click;
            // Loaded is needed because the change callback never fires while ProfileId stays at
            // its default. Without it, a button whose ProfileId was never set would keep Button's
            // default enabled state.
            Loaded += ProfileDeleteButton_Loaded;
        }

        private void ProfileDeleteButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        private static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileDeleteButton control = (ProfileDeleteButton)d;
            control.InternalUpdate();
        }

        private void ProfileDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            INSProfile? profile = null;
            _ = NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            if(profile is not null)
            {
                bool canDelete = false;
                profile.CanBeDeleted(out canDelete);
                if (canDelete)
                {
                    // A subscriber takes over deletion completely, and it receives the id rather
                    // than the profile. With no subscriber, the button deletes the profile at
                    // once.
                    if(DeleteRequested is not null)
                        DeleteRequested(this, new(ProfileId));
                    else
                        DeleteProfile();
                }
            }
        }

        public void DeleteProfile()
        {
            INSProfile? profile = null;
            _ = NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            if (profile is not null)
            {
                bool canDelete = false;
                profile.CanBeDeleted(out canDelete);
                if (canDelete)
                {
                    NahimicSettingsControl.s_NahimicSettings.RemoveProfile(profile);
                }
            }
        }

        public Guid ProfileId
        {
            get => (Guid)GetValue(ProfileIdProperty);
            set => SetValue(ProfileIdProperty, value);
        }

        private void InternalUpdate()
        {
            INSProfile? profile = null;
            _ = NahimicSettingsControl.s_NahimicSettings.OpenProfile(ProfileId, out profile);
            bool canBeDeleted = false;
            // When OpenProfile yields no profile, canBeDeleted stays false and the button is
            // disabled.
            profile?.CanBeDeleted(out canBeDeleted);
            IsEnabled = canBeDeleted;
        }
    }
}
