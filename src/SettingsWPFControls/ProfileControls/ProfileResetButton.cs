/*
 * Resets the library profile identified by ProfileId, and is enabled only while that profile
 * reports it can be reset. The enabled state is recomputed on load and whenever ProfileId changes.
 * A click reopens the profile by ID and resets it if it still can be reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public class ProfileResetButton : Button
    {
        public static readonly DependencyProperty ProfileIdProperty =
            DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileResetButton), new PropertyMetadata(Guid.Empty, OnProfileIdChanged));

        private static void OnProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileResetButton profileResetButton = (ProfileResetButton)d;
            profileResetButton.InternalUpdate();
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        public ProfileResetButton()
        {
            this.Click += this.ProfileResetButton_Click;
            this.Loaded += ProfileResetButton_Loaded;
        }

        private void ProfileResetButton_Loaded(object sender, RoutedEventArgs e)
        {
            InternalUpdate();
        }

        private void ProfileResetButton_Click(object sender, EventArgs e)
        {
            INSProfile nSProfile;

            NahimicSettingsControl.s_NahimicSettings.OpenProfile(this.ProfileId, out nSProfile);
            // Checked again at click time because the enabled state is only refreshed on load and
            // when ProfileId changes.
            if (nSProfile != null)
            {
                bool canbeReset = false;

                nSProfile.CanBeReset(ref canbeReset);
                if (canbeReset)
                {
                    nSProfile.Reset();
                }
            }
        }

        /// <summary>
        /// If no profile opens for the ID, b stays false and the button is disabled; otherwise
        /// CanBeReset decides.
        /// </summary>
        private void InternalUpdate()
        {
            INSProfile nSProfile = null;

            NahimicSettingsControl.s_NahimicSettings.OpenProfile(this.ProfileId, out nSProfile);
            bool b = false;
            if (nSProfile != null)
            {
                nSProfile.CanBeReset(ref b);
            }
            IsEnabled = b;
      }
   }
}
