/*
 * Shows one stored setting, which can be a bool, long, float or string, in an editable text box
 * with its minimum, maximum and default. It lets the user apply the typed value or reset to the
 * default. OnApplyTemplate and the Loaded handler wire the template parts, and Loaded fills the
 * text and the limit labels from SettingsHandler.NSSetting. Edits reach the store through
 * SetValueToNS, from the Set button or from TextBox_ValidationNotifier's Validated event, which
 * fires on Return or on focus loss. After each change SetTextBlockColor compares the text with the
 * stored value to set ValueState, and StateToColorConverter turns that state into a brush. Notify
 * pulls the stored value back into the text box, and SettingsHandler.IsMuted is raised around
 * programmatic text updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSTextBox", Type = typeof(TextBox))]
    public partial class NahimicSettingsTextBox
    {
        /// <summary>
        /// Raised at the end of SetValueToNS and ResetValueToNS after the store has been handled.
        /// It is not raised when SetValueToNS rejects unparsable input. The Unloaded handler sets
        /// it to null, so subscribers must attach again after a reload.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Gets or sets the double value assigned to the NahimicSettingsTextBox.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TextBoxValueState value assigned to the NahimicSettingsTextBox.
        /// </summary>
        public TextBoxValueState ValueState
        {
            // Written by SetTextBlockColor: Default when the text shows the stored value and that
            // value equals the default, Valid when it shows a non-default stored value, Invalid
            // when the text differs from the store.
            get { return (TextBoxValueState)GetValue(ValueStateProperty); }
            set { SetValue(ValueStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the NahimicSettingsTextBox's SettingMinimum value.
        /// </summary>
        public float? SettingMinimum
        {
            // Null means no limit has been given yet. Init then takes the lower bound from the
            // setting's traits, and SetValueToNS clamps typed numbers against it.
            get { return (float?) GetValue(SettingMinProperty); }
            set { SetValue(SettingMinProperty,value);}
        }

        /// <summary>
        /// Gets or sets the NahimicSettingsTextBox's SettingMaximum value.
        /// </summary>
        public float? SettingMaximum
        {
            get { return (float?)GetValue(SettingMaxProperty); }
            set { SetValue(SettingMaxProperty, value); }
        }

        /// <summary>
        /// Gets or sets the NahimicSettingsTextBox's Unit value.
        /// </summary>
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the property starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(double), typeof(NahimicSettingsTextBox));

        public static readonly DependencyProperty ValueStateProperty =
            DependencyProperty.Register("ValueState", typeof(TextBoxValueState), typeof(NahimicSettingsTextBox));

        /// <summary>
        /// A null default lets Init tell a caller-supplied limit from an absent one. Only an absent
        /// limit is replaced by the trait value.
        /// </summary>
        public static readonly DependencyProperty SettingMinProperty =
            DependencyProperty.Register("SettingMinimum", typeof(float?), typeof(NahimicSettingsTextBox), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SettingMaxProperty =
            DependencyProperty.Register("SettingMaximum", typeof(float?), typeof(NahimicSettingsTextBox), new UIPropertyMetadata(null));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(NahimicSettingsTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Kept so that the Loaded handler creates a notifier only when OnApplyTemplate has not
        /// already done so.
        /// </summary>
        private TextBox_ValidationNotifier _validationNotifier;

        public NahimicSettingsTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the expert-mode flag to the base control before the XAML content is built.
        /// </summary>
        public NahimicSettingsTextBox(bool bExpertMode) : base(bExpertMode)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the limit and unit properties that were not set by the caller, using the traits of
        /// the current setting type. For example, with long traits 0..100 and a SettingMaximum of
        /// 50 set in markup, SettingMinimum becomes 0 and SettingMaximum stays 50. Bool and string
        /// settings have no numeric limits, so their cases leave everything untouched.
        /// </summary>
        void Init()
        {
            ENahimicSettingType eType = default(ENahimicSettingType);
            SettingsHandler.NSSetting.GetType(ref eType);

            switch (eType)
            {
                case ENahimicSettingType.NahimicSettingTypeBool:
                    break;

                case ENahimicSettingType.NahimicSettingTypeLong:
                    {
                        int lDefaultValue;
                        int lMinValue;
                        int lMaxValue;

                        // Only the min and max out-values are used here. The default is read again
                        // wherever it is displayed or compared.
                        SettingsHandler.NSSetting.GetLongTraits(out lDefaultValue, out lMinValue, out lMaxValue);

                        if (!SettingMinimum.HasValue)
                        {
                            SettingMinimum = lMinValue;
                        }

                        if (!SettingMaximum.HasValue)
                        {
                            SettingMaximum = lMaxValue;
                        }

                        // Replaces a null Unit with an empty string so that the "Min: "/"Max: "
                        // concatenations in the Loaded handler append nothing.
                        if (string.IsNullOrEmpty(Unit))
                        {
                            Unit = "";
                        }
                    }
                    break;

                case ENahimicSettingType.NahimicSettingTypeFloat:
                    {
                        float fDefaultValue;
                        float fMinValue;
                        float fMaxValue;

                        SettingsHandler.NSSetting.GetFloatTraits(out fDefaultValue, out fMinValue, out fMaxValue);


                        if (!SettingMinimum.HasValue)
                        {
                            SettingMinimum = fMinValue;
                        }

                        if (!SettingMaximum.HasValue)
                        {
                            SettingMaximum = fMaxValue;
                        }
                        
                        if (string.IsNullOrEmpty(Unit))
                        {
                            Unit = "";
                        }
                    }
                    break;

                case ENahimicSettingType.NahimicSettingTypeString:
                    break;
            }
        }

        /// <summary>
        /// Runs each time the control enters the visual tree. When the setting is absent or of an
        /// unknown type it returns at once, leaving the labels and the text box as they were.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid) return;

            // Removing each handler before adding it keeps exactly one subscription, even when
            // Loaded runs more than once or OnApplyTemplate already subscribed.
            PART_SetButton.Click -= PART_SetButton_Click;
            PART_SetButton.Click += PART_SetButton_Click;
            PART_ResetButton.Click -= PART_ResetButton_Click;
            PART_ResetButton.Click += PART_ResetButton_Click;
            PART_NSTextBox.TextChanged -= NSTextBox_TextChanged;
            PART_NSTextBox.TextChanged += NSTextBox_TextChanged;

            if (_validationNotifier == null)
                _validationNotifier = new TextBox_ValidationNotifier(PART_NSTextBox);

            // Must precede the label code below, which reads SettingMinimum and SettingMaximum and
            // casts them to int for long settings.
            Init();

            // While IsMuted is true, SetValueToNS and ResetValueToNS return without touching the
            // store. Filling the text box here therefore cannot be written back as a user edit.
            SettingsHandler.IsMuted = true;

            try
            {
                ENahimicSettingType type = default(ENahimicSettingType);
                SettingsHandler.NSSetting.GetType(ref type);

                switch (type)
                {
                    // bool
                    case ENahimicSettingType.NahimicSettingTypeBool:
                        {
                            bool bool_val;
                            SettingsHandler.NSSetting.GetBoolSetting(out bool_val);
                            PART_NSTextBox.Text = bool_val.ToString();

                            bool bDefValue;
                            SettingsHandler.NSSetting.GetBoolTraits(out bDefValue);

                            PART_MinTextBlock.Text = "";
                            PART_MaxTextBlock.Text = "";
                            PART_DefTextBlock.Text = "Def: " + bDefValue;
                        }
                        break;

                    // float
                    case ENahimicSettingType.NahimicSettingTypeFloat:
                        {
                            float fVal;
                            SettingsHandler.NSSetting.GetFloatSetting(out fVal);
                            // Invariant formatting matches the invariant parse in SetValueToNS and
                            // the invariant comparison in SetTextBlockColor. Without it, a
                            // comma-decimal culture would show "1,5" and the control would see a
                            // stored 1.5 as differing text.
                            PART_NSTextBox.Text = fVal.ToString(CultureInfo.InvariantCulture);

                            float fDef;
                            float fMin;
                            float fMax;
                            SettingsHandler.NSSetting.GetFloatTraits(out fDef, out fMin, out fMax);

                            // Convert.ToString on the boxed nullable gives an empty string when no
                            // limit is set, so the label then reads just "Min: " followed by the
                            // unit.
                            string strNSMin = Convert.ToString(SettingMinimum, CultureInfo.InvariantCulture);
                            PART_MinTextBlock.Text = "Min: " + strNSMin + Unit;
                            string strNSMax = Convert.ToString(SettingMaximum, CultureInfo.InvariantCulture);
                            PART_MaxTextBlock.Text = "Max: " + strNSMax + Unit;
                            PART_DefTextBlock.Text = "Def: " + fDef + Unit;
                        }
                        break;

                    // int
                    case ENahimicSettingType.NahimicSettingTypeLong:
                        {
                            int lVal;
                            SettingsHandler.NSSetting.GetLongSetting(out lVal);
                            PART_NSTextBox.Text = lVal.ToString();

                            int lMin;
                            int lMax;
                            int lDef;
                            SettingsHandler.NSSetting.GetLongTraits(out lDef, out lMin, out lMax);
                            
                            // The limits are held as float? even for long settings, so they are
                            // cast back to int for display. A trait of 10 shows as "Min: 10"
                            // rather than a float form.
                            PART_MinTextBlock.Text = "Min: " + ((int)SettingMinimum).ToString() + Unit;
                            PART_MaxTextBlock.Text = "Max: " + ((int)SettingMaximum).ToString() + Unit;
                            PART_DefTextBlock.Text = "Def: " + lDef + Unit;
                        }
                        break;

                    // string
                    case ENahimicSettingType.NahimicSettingTypeString:
                        {
                            string str;
                            SettingsHandler.NSSetting.GetStringSetting(out str);
                            PART_NSTextBox.Text = str;
                            PART_MinTextBlock.Text = "no Min";
                            PART_MaxTextBlock.Text = "no Max";
                            PART_DefTextBlock.Text = "no Def";
                            // String settings have no limits or default through this interface, so
                            // the three labels are hidden and the text box is widened to 200 to
                            // fit free text.
                            PART_MinTextBlock.Visibility = Visibility.Collapsed;
                            PART_MaxTextBlock.Visibility = Visibility.Collapsed;
                            PART_DefTextBlock.Visibility = Visibility.Collapsed;
                            PART_NSTextBox.Width = 200;
                        }
                        break;

                    // error
                    default:
                        throw new Exception("Type of Settings not supported");
                }

                // Sets the initial ValueState. Right after loading, the text equals the stored
                // value, so the state is Default or Valid.
                SetTextBlockColor();
            }
            catch (System.Runtime.InteropServices.COMException error)
            {
                // A COM failure from the setting object is logged to the console and the control
                // stays partly filled. Execution then continues to clear IsMuted.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + error.Message);
            }

            SettingsHandler.IsMuted = false;

        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dropping every subscriber releases whatever objects held handlers on this control
            // once it leaves the tree.
            ValueChanged = null;
        }

        /// <summary>
        /// Recomputes the state on every keystroke, so the colour turns to the Invalid brush as
        /// soon as the text stops matching the stored value.
        /// </summary>
        private void NSTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetTextBlockColor();
        }

        private void PART_SetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The exceptions that SetValueToNS rethrows, meaning anything other than a format
                // or overflow error, are shown to the user here instead of escaping the click
                // handler.
                SetValueToNS(e);
                SetTextBlockColor();
            }
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error.Message);
            }
        }

        private void PART_ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetValueToNS(e);
                SetTextBlockColor();
            }
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error.Message);
            }
        }

        /// <summary>
        /// Handles Return and focus loss from the notifier. The value is applied, then the stored
        /// value is read back into the text box. This way clamped input such as "150" against a
        /// maximum of 100 ends up displayed as "100".
        /// </summary>
        private void ValidationNotifier_Validated(object sender, EventArgs e)
        {
            try
            {
                    SetValueToNS(e);
                    SetTextBlockColor();

                    // Re-reading after the write also restores the stored form of the text when
                    // the typed form differed, such as "1.50" against a stored 1.5.
                    GetValueFromNS();

            }
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error.Message);
            }
        }

        /// <summary>
        /// The eSetting argument is not examined. Any notification refreshes the text from the
        /// store and then recomputes the state.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            if (!IsSettingValid) return;

            GetValueFromNS();
            SetTextBlockColor();
        }

        /// <summary>
        /// True only when a setting object is attached and its type is one of the four handled by
        /// the switches in this class. Every other type returns false.
        /// </summary>
        private bool IsSettingValid
        {
            get
            {
                ENahimicSettingType type = default(ENahimicSettingType);
                // Checked before GetType so that a control with no setting bound does not call
                // through a null reference.
                if (SettingsHandler.NSSetting == null) return false;

                SettingsHandler.NSSetting.GetType(ref type);

                switch (type)
                {
                    case ENahimicSettingType.NahimicSettingTypeBool:
                    case ENahimicSettingType.NahimicSettingTypeFloat:
                    case ENahimicSettingType.NahimicSettingTypeLong:
                    case ENahimicSettingType.NahimicSettingTypeString:
                        break;

                    default:
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Copies the stored value into the text box using the same formatting as the Loaded
        /// handler. When the text box is not yet assigned, the GUI update is skipped.
        /// </summary>
        private void GetValueFromNS()
        {
            ENahimicSettingType type = default(ENahimicSettingType);
            if (!IsSettingValid) return;

            SettingsHandler.NSSetting.GetType(ref type);

            switch (type)
            {
                // bool
                case ENahimicSettingType.NahimicSettingTypeBool:
                    {
                        bool bool_val;
                        SettingsHandler.NSSetting.GetBoolSetting(out bool_val);

                        // update gui
                        if (PART_NSTextBox != null)
                        {
                            // IsMuted is raised only for the assignment, so that a write path
                            // reached during the text change returns early instead of storing the
                            // value back.
                            SettingsHandler.IsMuted = true;
                            PART_NSTextBox.Text = bool_val.ToString();
                            SettingsHandler.IsMuted = false;
                        }
                    }
                    break;

                // float
                case ENahimicSettingType.NahimicSettingTypeFloat:
                    {
                        float float_val = 0.0f;
                        SettingsHandler.NSSetting.GetFloatSetting(out float_val);

                        // update gui
                        if (PART_NSTextBox != null)
                        {
                            SettingsHandler.IsMuted = true;
                            PART_NSTextBox.Text = float_val.ToString(CultureInfo.InvariantCulture);
                            SettingsHandler.IsMuted = false;
                        }
                    }
                    break;

                // int
                case ENahimicSettingType.NahimicSettingTypeLong:
                    {
                        int int_val;
                        SettingsHandler.NSSetting.GetLongSetting(out int_val);

                        // update gui
                        if (PART_NSTextBox != null)
                        {
                            SettingsHandler.IsMuted = true;
                            PART_NSTextBox.Text = int_val.ToString();
                            SettingsHandler.IsMuted = false;
                        }
                    }
                    break;

                // string
                case ENahimicSettingType.NahimicSettingTypeString:
                    {
                        string string_val;
                        SettingsHandler.NSSetting.GetStringSetting(out string_val);

                        // update gui
                        if (PART_NSTextBox != null)
                        {
                            SettingsHandler.IsMuted = true;
                            PART_NSTextBox.Text = string_val;
                            SettingsHandler.IsMuted = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses the text for the setting's type, clamps numbers to
        /// SettingMinimum..SettingMaximum, and writes only when the result differs from the stored
        /// value. Format and overflow errors restore the stored text, show a message and return
        /// without raising ValueChanged. Any other exception also restores the text and is then
        /// rethrown to the caller.
        /// </summary>
        private void SetValueToNS(EventArgs e)
        {
            // While another update holds IsMuted, typed text is neither parsed nor stored and
            // ValueChanged is not raised.
            if (SettingsHandler.IsMuted) return;

            ENahimicSettingType type = default(ENahimicSettingType);
            SettingsHandler.NSSetting.GetType(ref type);

            switch (type)
            {
                // bool
                case ENahimicSettingType.NahimicSettingTypeBool:
                    {
                        bool boolVal;
                        // The stored value is read before parsing so the catch block can put it
                        // back into the text box.
                        SettingsHandler.NSSetting.GetBoolSetting(out boolVal);
                        
                        try
                        {
                            // bool.Parse accepts only "True" or "False", ignoring case and
                            // surrounding whitespace. Text such as "1" or "yes" raises a
                            // FormatException and is handled below.
                            bool boolTypedValue = bool.Parse(PART_NSTextBox.Text);

                            if (boolVal != boolTypedValue)
                            {
                                SettingsHandler.NSSetting.SetBoolSetting(boolTypedValue);
                            }
                        }
                        catch (Exception error)
                        {
                            PART_NSTextBox.Text = boolVal.ToString();
                            if (error is FormatException || error is OverflowException)
                            {
                                MessageBox.Show("Invalid Value (" + error.Message + ") !");
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        }                        
                    }
                    break;

                // float
                case ENahimicSettingType.NahimicSettingTypeFloat:
                    {
                        float fVal;
                        SettingsHandler.NSSetting.GetFloatSetting(out fVal);

                        try
                        {
                            // Invariant culture means the decimal separator is always a dot,
                            // matching how the value is written into the text box.
                            float fTypedValue = float.Parse(PART_NSTextBox.Text, CultureInfo.InvariantCulture);

                            // Clamp to the limits set by Init or by the caller. For example, with
                            // limits 0..10, an input of 12.5 becomes Min(12.5, 10) = 10 and then
                            // Max(10, 0) = 10, so 10 is stored.
                            fTypedValue = (float)Math.Min(fTypedValue, SettingMaximum.Value);
                            fTypedValue = (float)Math.Max(fTypedValue, SettingMinimum.Value);

                            // Skipping an unchanged value avoids a store write when the user only
                            // confirms the current text.
                            if (fVal != fTypedValue)
                            {
                                SettingsHandler.NSSetting.SetFloatSetting(fTypedValue);
                            }
                        }
                        catch (Exception error)
                        {
                            PART_NSTextBox.Text = fVal.ToString(CultureInfo.InvariantCulture);
                            if (error is FormatException || error is OverflowException)
                            {
                                MessageBox.Show("Invalid Value (" + error.Message + ") !");
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    break;

                // int
                case ENahimicSettingType.NahimicSettingTypeLong:
                    {
                        int lVal;
                        SettingsHandler.NSSetting.GetLongSetting(out lVal);

                        try
                        {
                            // Parsed with the current culture. Text outside the int range, such as
                            // "3000000000", raises an OverflowException and is reported as an
                            // invalid value.
                            int lTypedValue = int.Parse(PART_NSTextBox.Text);

                            // The float limits are truncated toward zero by the int cast before
                            // clamping. With limits 0..100, an input of -5 is raised to 0.
                            lTypedValue = Math.Min(lTypedValue, (int)SettingMaximum.Value);
                            lTypedValue = Math.Max(lTypedValue, (int)SettingMinimum.Value);

                            if (lVal != lTypedValue)
                            {
                                SettingsHandler.NSSetting.SetLongSetting(lTypedValue);
                            }
                        }
                        catch (Exception error)
                        {
                            PART_NSTextBox.Text = lVal.ToString();
                            if (error is FormatException || error is OverflowException)
                            {
                                MessageBox.Show("Invalid Value (" + error.Message + ") !");
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    break;

                // string
                case ENahimicSettingType.NahimicSettingTypeString:
                    {
                        string strVal;
                        SettingsHandler.NSSetting.GetStringSetting(out strVal);

                        try
                        {
                            // Any text is accepted for a string setting. Only exceptions from the
                            // store can reach the catch block here.
                            string strTypedValue = PART_NSTextBox.Text;

                            if (strVal != strTypedValue)
                            {
                                SettingsHandler.NSSetting.SetStringSetting(strTypedValue);
                            }
                        }
                        catch (Exception error)
                        {
                            PART_NSTextBox.Text = strVal;
                            if (error is FormatException || error is OverflowException)
                            {
                                MessageBox.Show("Invalid Value (" + error.Message + ") !");
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    break;
            }

            // Reached after a write, after an unchanged value, and for bool, long, float and
            // string settings alike.
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Writes the default from the setting's traits when the stored value differs from it, then
        /// raises ValueChanged. Unlike SetValueToNS, it neither touches the text box nor catches
        /// errors, so the click handler reports any failure.
        /// </summary>
        private void ResetValueToNS(RoutedEventArgs e)
        {
            if (SettingsHandler.IsMuted) return;

            ENahimicSettingType type = default(ENahimicSettingType);
            SettingsHandler.NSSetting.GetType(ref type);

            switch (type)
            {
                // bool
                case ENahimicSettingType.NahimicSettingTypeBool:
                    {
                        bool boolVal;
                        SettingsHandler.NSSetting.GetBoolSetting(out boolVal);

                        bool boolDefault;
                        SettingsHandler.NSSetting.GetBoolTraits(out boolDefault);

                        if (boolVal != boolDefault)
                        {
                            SettingsHandler.NSSetting.SetBoolSetting(boolDefault);
                        }
                    }
                    break;

                // float
                case ENahimicSettingType.NahimicSettingTypeFloat:
                    {
                        float fVal;
                        SettingsHandler.NSSetting.GetFloatSetting(out fVal);

                        float fDefault;
                        float fMin;
                        float fMax;
                        SettingsHandler.NSSetting.GetFloatTraits(out fDefault, out fMin, out fMax);

                        if (fVal != fDefault)
                        {
                            SettingsHandler.NSSetting.SetFloatSetting(fDefault);
                        }
                    }
                    break;

                // int
                case ENahimicSettingType.NahimicSettingTypeLong:
                    {
                        int lVal;
                        SettingsHandler.NSSetting.GetLongSetting(out lVal);

                        int lDefault;
                        int lMin;
                        int lMax;
                        SettingsHandler.NSSetting.GetLongTraits(out lDefault, out lMin, out lMax);

                        if (lVal != lDefault)
                        {
                            SettingsHandler.NSSetting.SetLongSetting(lDefault);
                        }
                    }
                    break;

                // string
                case ENahimicSettingType.NahimicSettingTypeString:
                    {
                        var strDefault = ""; // not supported by the interface
                        string strVal;
                        SettingsHandler.NSSetting.GetStringSetting(out strVal);
                        
                        // The string reset therefore clears the stored text whenever it is
                        // non-empty.
                        if (strVal != strDefault)
                        {
                            SettingsHandler.NSSetting.SetStringSetting(strDefault);
                        }
                    }
                    break;
            }

            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Chooses ValueState by comparing the text box with the stored value formatted the same
        /// way it is displayed. For example, stored 4 and default 3 with text "4" gives Valid, and
        /// text "5" still waiting to be applied gives Invalid. Once the default is stored and
        /// shown, the state is Default.
        /// </summary>
        private void SetTextBlockColor()
        {
            ENahimicSettingType type = default(ENahimicSettingType);
            SettingsHandler.NSSetting.GetType(ref type);

            switch (type)
            {

                case ENahimicSettingType.NahimicSettingTypeBool:
                    {
                        bool boolVal;
                        SettingsHandler.NSSetting.GetBoolSetting(out boolVal);

                        bool boolDefault;
                        SettingsHandler.NSSetting.GetBoolTraits(out boolDefault);
                        // Compared with bool.ToString, which yields "True" or "False". Text with
                        // any other casing counts as not matching the store.
                        if (PART_NSTextBox.Text == boolVal.ToString())
                        {
                            if (boolVal == boolDefault)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }
                    }
                    break;

                // float
                case ENahimicSettingType.NahimicSettingTypeFloat:
                    {
                        float fVal;
                        SettingsHandler.NSSetting.GetFloatSetting(out fVal);

                        float fDefault;
                        float fMin;
                        float fMax;
                        SettingsHandler.NSSetting.GetFloatTraits(out fDefault, out fMin, out fMax);
                        
                        // The stored float is formatted with invariant culture before the string
                        // comparison, the same way GetValueFromNS writes it.
                        if (PART_NSTextBox.Text == fVal.ToString(CultureInfo.InvariantCulture))
                        {
                            if (fVal == fDefault)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }
                    }
                    break;

                // int
                case ENahimicSettingType.NahimicSettingTypeLong:
                    {
                        int intVal;
                        SettingsHandler.NSSetting.GetLongSetting(out intVal);

                        int intDefault;
                        int intMin;
                        int intMax;
                        SettingsHandler.NSSetting.GetLongTraits(out intDefault, out intMin, out intMax);

                        if (PART_NSTextBox.Text == intVal.ToString())
                        {
                            if (intVal == intDefault)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }
                    }
                    break;

                // string
                case ENahimicSettingType.NahimicSettingTypeString:
                    {
                        // An empty string is treated as the string default, in line with
                        // ResetValueToNS.
                        string strDefault = "";
                        string strVal;
                        SettingsHandler.NSSetting.GetStringSetting(out strVal);
                        
                        if (PART_NSTextBox.Text == strVal)
                        {
                            if (strVal == strDefault)
                            {
                                ValueState = TextBoxValueState.ValueState_Default;
                            }
                            else
                            {
                                ValueState = TextBoxValueState.ValueState_Valid;
                            }
                        }
                        else
                        {
                            ValueState = TextBoxValueState.ValueState_Invalid;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks up each named template part and assigns it only when present, so a template
        /// lacking a part leaves that field as it was. It then subscribes the button and text
        /// handlers and creates the notifier whose Validated event applies edits.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBox textBox = GetTemplateChild("PART_NSTextBox") as TextBox;
            if (textBox != null)
            {
                PART_NSTextBox = textBox;
            }

            Button buttonSet = GetTemplateChild("PART_SetButton") as Button;
            if (buttonSet != null)
            {
                PART_SetButton = buttonSet;
            }

            Button buttonReset = GetTemplateChild("PART_ResetButton") as Button;
            if (buttonReset != null)
            {
                PART_ResetButton = buttonReset;
            }

            TextBlock textBlockMin = GetTemplateChild("PART_MinTextBlock") as TextBlock;
            if (textBlockMin != null)
            {
                PART_MinTextBlock = textBlockMin;
            }

            TextBlock textBlockMax = GetTemplateChild("PART_MaxTextBlock") as TextBlock;
            if (textBlockMax != null)
            {
                PART_MaxTextBlock = textBlockMax;
            }

            TextBlock textBlockDef = GetTemplateChild("PART_DefTextBlock") as TextBlock;
            if (textBlockDef != null)
            {
                PART_DefTextBlock = textBlockDef;
            }


            // These subscriptions are plain additions. The Loaded handler later removes and
            // re-adds each one so that only one remains.
            PART_SetButton.Click += PART_SetButton_Click;
            PART_ResetButton.Click += PART_ResetButton_Click;
            PART_NSTextBox.TextChanged += NSTextBox_TextChanged;

            // A new notifier attaches its own focus and key handlers to the text box, and only
            // this one gets the Validated subscription that applies edits.
            _validationNotifier = new TextBox_ValidationNotifier(PART_NSTextBox);
            _validationNotifier.Validated += ValidationNotifier_Validated;
        }
    }

    /// <summary>
    /// One-way converter from TextBoxValueState to a brush: Default gives LimeGreen, Valid gives
    /// Green, and any other state gives Red.
    /// </summary>
    public class StateToColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or a value of another type, as a binding may pass during setup, raises an
            // exception instead of falling through to Red.
            if (!(value is TextBoxValueState))
                    throw new InvalidOperationException("The target must be a TextBoxValueState");
 
            TextBoxValueState state = (TextBoxValueState)value;
 
            if (state == TextBoxValueState.ValueState_Default)
                return Brushes.LimeGreen;
 
            if (state == TextBoxValueState.ValueState_Valid)
                return Brushes.Green;

            return Brushes.Red;
        }

        /// <summary>
        /// The brush cannot be mapped back to a state, so only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// This textbox validation notifier allows sending a "validated" event when the textbox loses keyboard focus
    /// or when Return is pressed, and clears the keyboard focus on Return or on a mouse click in the window
    /// By default TextBox does not have these features
    /// </summary>
    public class TextBox_ValidationNotifier
    {
        /// <summary>
        /// Raised with the text box as sender, on Return and on every keyboard focus loss that is
        /// not caused by the Return handler.
        /// </summary>
        public event EventHandler Validated;

        private System.Windows.Controls.TextBox _textBox;

        /// <summary>
        /// Subscribes to the given text box's focus and key events at construction. Nothing in this
        /// class unsubscribes them, so the notifier lives as long as the text box's events
        /// reference it.
        /// </summary>
        public TextBox_ValidationNotifier(TextBox textBox)
        {
            _textBox = textBox;
            _textBox.GotKeyboardFocus += TextBox_GotKeyboardFocus;
            _textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            _textBox.KeyUp += TextBox_KeyUp;
        }

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return raises Validated once and then clears focus without a second notification.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SendValidatedEvent();
                // The focus-loss handler is detached while focus is cleared, because clearing
                // focus raises LostKeyboardFocus and would send Validated a second time.
                _textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                System.Windows.Input.Keyboard.ClearFocus();
                _textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                // The focus-loss handler that normally removes the window mouse handler was
                // detached, so the removal is done here instead.
                UnregisterWindowMouseEvent();
            }
        }

        /// <summary>
        /// While the text box has focus, a mouse press anywhere in its window clears the focus,
        /// which in turn raises Validated through the focus-loss handler.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            RegisterWindowMouseEvent();
        }

        /// <summary>
        /// Covers tabbing away, clicking elsewhere, and the window mouse handler clearing focus.
        /// Each path unhooks the window handler and then raises Validated.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            UnregisterWindowMouseEvent();

            SendValidatedEvent();
        }

        /// <summary>
        /// Finds the window that contains the text box at the time focus arrives, so the control
        /// must already be inside a window.
        /// </summary>
        private void RegisterWindowMouseEvent()
        {
            Window window = System.Windows.Window.GetWindow(_textBox);
            window.MouseDown += Window_MouseDown;
        }

        private void UnregisterWindowMouseEvent()
        {
            // Looks up the window again instead of storing it. Removing a handler that was never
            // added has no effect.
            Window window = System.Windows.Window.GetWindow(_textBox);
            window.MouseDown -= Window_MouseDown;
        }

        private void SendValidatedEvent()
        {
            if (Validated != null)
            {
                // A fresh empty EventArgs is passed, and SetValueToNS forwards it to ValueChanged
                // subscribers.
                Validated(_textBox, new EventArgs());
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing focus makes the text box raise LostKeyboardFocus, which leads to the
            // Validated event.
            System.Windows.Input.Keyboard.ClearFocus();
        }
    }

}
