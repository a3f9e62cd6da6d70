/*
 * Lets the user pick the current reverb zone, stored as a long setting holding a Reverb Id. The
 * ReverbList dependency property supplies the items. Loaded fills it with the predefined reverbs
 * when nothing is bound, selects the item whose Id matches the setting, and only then attaches the
 * selection handler. A user's choice is written back only when its Id differs from the stored one.
 * Notify moves the selection to match outside changes, and that move does not write again because
 * the Ids are then equal. Reverb turns an Id into a display name through a fixed table, and
 * ToString returns that name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using NahimicSettingsControlLib;


namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSReverbComboBox", Type = typeof(ComboBox))]

    /// <summary>
    /// Interaction logic for NahimicSettingsReverbComboBox.xaml
    /// </summary>
    public partial class NahimicSettingsReverbComboBox : SettingsUserControl
    {
        //
        // ### Callbacks
        static void OnReverbListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          
        ((NahimicSettingsReverbComboBox)d).UpdateItemSource();            
        }

        //
        // dependency properties
        //
        public static readonly DependencyProperty ReverbListProperty =
               DependencyProperty.Register("ReverbList", typeof(ReverbList), typeof(NahimicSettingsReverbComboBox),
              new FrameworkPropertyMetadata(null, OnReverbListChanged));
              

        //
        // reverb list
        //
        public ReverbList ReverbList
        {
            get { return (ReverbList)GetValue(ReverbListProperty); }
            set
            {
                // Assigning a different list raises OnReverbListChanged, which rebinds the items
                // and reselects from the setting.
                SetValue(ReverbListProperty, value);
            }
        }


        //
        // ### Constructors
        //
        public NahimicSettingsReverbComboBox()
            : base()
        {
            InitializeComponent();
            // Chooses the setting this control follows; NSSetting on the handler is then read as a
            // long reverb Id.
            this.NSetting = ENahimicSetting.EAudioTheater_CurrentReverbZoneId;
            // Bindings inside the combo box resolve against this control's own properties, such as
            // ReverbList.
            PART_NSReverbComboBox.DataContext = this;
        }

        //
        // ### Methods
        //
        private void UpdateItemSource()
        {
            PART_NSReverbComboBox.ItemsSource = this.ReverbList;
            // A null list leaves the combo box empty with no selection, and the setting is not
            // read.
            if (this.ReverbList == null)
            {
                PART_NSReverbComboBox.SelectedItem = null;
                return;
            }

            int nReverbId = 0;
            this.SettingsHandler.NSSetting.GetLongSetting(out nReverbId);
            // The selection is set to the matching item; if several items share an Id, the last
            // one wins. If none matches, SelectedItem is not touched here.
            foreach (Reverb lRev in this.ReverbList)
            {
                if (lRev.Id == nReverbId)
                {
                    PART_NSReverbComboBox.SelectedItem = lRev;
                }
            }
        }
        private void NSReverbComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mark the selection change as handled so it does not bubble further.
            e.Handled = true;

            Reverb lSelectedReverb = (Reverb)PART_NSReverbComboBox.SelectedItem;
            if (lSelectedReverb != null)
            {
                int nReverbId = 0;
                this.SettingsHandler.NSSetting.GetLongSetting(out nReverbId);
                int nNewReverbId = lSelectedReverb.Id;

                // Comparing first stops a selection made by Notify or UpdateItemSource from being
                // written back as a redundant change.
                if ( nReverbId != nNewReverbId )
                {
                    this.SettingsHandler.NSSetting.SetLongSetting(nNewReverbId);
                }
            }
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Use a default reverb list if a binding has not been specified
                if (this.ReverbList == null)
                {
                    // Assigning the new list raises OnReverbListChanged, which runs
                    // UpdateItemSource on an empty list; the Add calls then fill it.
                    // UpdateItemSource runs again below to select from the filled list.
                    this.ReverbList = new ReverbList();
                    foreach (Reverb lReverb in Reverb.sPredefinedReverbs)
                    {
                        this.ReverbList.Add(lReverb);
                    }
                }

                // This selection happens before the handler is attached, so it does not write the
                // setting.
                UpdateItemSource();

                PART_NSReverbComboBox.SelectionChanged += NSReverbComboBox_SelectionChanged;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Some settings may not be implemented.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
                // Returning here skips attaching SelectionChanged, so the combo box will not write
                // to a setting that failed to read.
                return;
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Loaded attaches the handler each time it runs, so detaching here keeps it to one
            // subscription across reloads.
            PART_NSReverbComboBox.SelectionChanged -= NSReverbComboBox_SelectionChanged;
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            // Until a list exists, whether bound or created on Loaded, outside changes are
            // ignored.
            if ( ReverbList == null )
            {
                return;
            }

            int nReverbId = 0;
            this.SettingsHandler.NSSetting.GetLongSetting(out nReverbId);

            Reverb lSelectedReverb = (Reverb)PART_NSReverbComboBox.SelectedItem;
            // The list is searched again only when the current selection is missing or stale.
            if (lSelectedReverb == null || lSelectedReverb.Id != nReverbId)
            {
                foreach (Reverb lRev in ReverbList)
                {
                    if (lRev.Id == nReverbId)
                    {
                        PART_NSReverbComboBox.SelectedItem = lRev;
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ComboBox lPART_NSReverbComboBox = this.GetTemplateChild("PART_NSReverbComboBox") as ComboBox;
            if (lPART_NSReverbComboBox != null)
            {
                // If the template has no ComboBox with this name, the field keeps the element from
                // InitializeComponent.
                PART_NSReverbComboBox = lPART_NSReverbComboBox;
            }

        }
    }

    /// <summary>
    /// A simple collection class to store a list of reverbs.
    /// </summary>
    /// <remarks>
    /// This class is intentionally empty, it exists simply so that ReverbList can be a specific type, to be a unique 
    /// data-binding target in XAML. This saves consumers of NahimicSettingsReverbComboBox from having to specify the 
    /// exact object type that will be shown when using a XAML resource map.
    /// </remarks>
    public class ReverbList : System.Collections.ObjectModel.ObservableCollection<Reverb>
{
    }


    public class Reverb
    {
        //
        // ### Members variables
        //
        static readonly Reverb[] _sPredefinedReverbs =
        {
            new Reverb(0),
            new Reverb(1),
            new Reverb(2),
            new Reverb(3),
		    new Reverb(4),
            new Reverb(5)
		};
        public static Reverb[] sPredefinedReverbs
        {
            // Returns the shared static array itself, so changes made through it affect every
            // later use.
            get { return _sPredefinedReverbs; }
        }

        static readonly string[] _ReverbNames =
        {
            "Studio",
            "Theater",
            "Live",
            "Cave",
            "Church",
            "Stadium"
        };

        int _Id;
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        string _Name;
        public string Name
        {
            get
            {
                // A range check comes first, so an Id outside 0 to 5 gives "Unknown" even when a
                // custom name was set. For example, Id 7 gives "Unknown", and Id 1 with no custom
                // name gives "Theater".
                if (_Id < 0 || _Id >= _ReverbNames.Length)
                {
                    return "Unknown";
                }
                if (_Name == null)
                {
                    return _ReverbNames[_Id];
                }
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        //
        // ### Constructors
        //
        public Reverb()
        {
            _Id = 0;
        }

        public Reverb(int id)
        {
            _Id = id;
        }

       
        //
        // ### Methods
        //
        public override string ToString()
        {
            // Lets the combo box show the name when its items use no template.
            return this.Name;
        }

    }
}
