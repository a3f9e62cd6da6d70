/*
 * Wraps a Nahimic settings profile for display and sorting, or stands in as a fixed "Default"
 * entry or a "Custom" entry that hold their own names. Profiles built from an INSProfile read
 * their name, ID and deletability from it and learn at construction whether they are the current
 * default profile. The parameterless constructor makes the always-default entry with a fixed ID
 * and no INSProfile. Equality and hashing use ID, ordering puts non-deletable profiles first and
 * then sorts by name, and only IsDefault raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using NahimicSettingsControlLib;

namespace ZaldeNix.ProfileControls
{
    public class NSProfile : INotifyPropertyChanged, IComparable
    {
        public NSProfile(INSProfile insProfile)
        {
            this.INSProfile = insProfile;

            // The default profile is queried from the shared settings object once, here; later
            // changes only show through the IsDefault setter.
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out INSProfile defaultINSProfile);
            Guid defaultId = Guid.Empty;
            defaultINSProfile.GetId(ref defaultId);
            _isDefault = defaultId == ID;
        }

        public NSProfile()
        {
            _isAlwaysDefault = true;
        }

        public INSProfile INSProfile { get; private set; }

        private bool _isAlwaysDefault = false;
        private bool _isDefault = false;
        private bool _isCustom = false;

        public bool IsCustom
        {
            get
            {
                return _isCustom;
            }
            set
            {
                _isCustom = value;
            }
        }

        public string Name
        {
            get
            {
                // Custom takes precedence over always-default; only these two cases have a
                // settable name, and setting Name on a wrapped profile has no effect.
                if (_isCustom)
                {
                    return _customOptionString;
                }
                if (_isAlwaysDefault)
                {
                    return _isAlwaysDefaultString;
                }
                INSProfile.GetName(out string profileName);
                return profileName;
            }
            set
            {
                if (_isCustom)
                {
                    _customOptionString = value;
                }
                else if (_isAlwaysDefault)
                {
                    _isAlwaysDefaultString = value;
                }
            }
        }

        

        private Guid _alwaysDefaultGuid = new Guid("53987014-b2b2-423e-9f46-bf34de17f183");

        private string _isAlwaysDefaultString = "Default";
        private string _customOptionString = "Custom";
        public Guid ID
        {
            get
            {
                if (_isAlwaysDefault)
                {
                    return _alwaysDefaultGuid;
                }
                Guid profileId = Guid.Empty;
                INSProfile.GetId(ref profileId);
                return profileId;
            }
        }

        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
                NotifyPropertyChanged("IsDefault");
            }
        }

        public bool IsFactory
        {
            get
            {
                INSProfile.CanBeDeleted(out bool canBeDeleted);
                return !canBeDeleted;
            }
        }

        public bool IsAlwaysDefault
        {
            get
            {
                return _isAlwaysDefault;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object profile)
        {
            // Non-NSProfile arguments, null included, fall back to reference equality; two
            // NSProfile objects are equal when their IDs match, even if they wrap different COM
            // objects.
            if (profile == null || profile.GetType() != typeof(NSProfile))
            {
                return base.Equals(profile);
            }
            return profile != null && ID == ((NSProfile)profile).ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// Used for Observable interface
        public event PropertyChangedEventHandler PropertyChanged;

        /// Used to notify that property has changed
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            NSProfile otherProfile = obj as NSProfile;
            if (otherProfile == null)
                throw new ArgumentException("Object is not a NSProfile");

            if (Equals(otherProfile))
                return 0;

            // Non-deletable (factory) profiles come before deletable ones regardless of name, e.g.
            // a factory "Music" sorts before a user "Alpha"; within a group names are compared
            // with string.CompareTo, which is culture-sensitive.
            if (IsFactory != otherProfile.IsFactory)
                return IsFactory ? -1 : 1;
            return Name.CompareTo(otherProfile.Name);
        }
    }
}
