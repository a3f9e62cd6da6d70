/*
 * Lets the user pick a text file of comma-separated numbers and writes them as a float array
 * setting through SettingsHandler.NSSetting. The load button's Click handler is attached from
 * Initialize, which is called from both Loaded and OnApplyTemplate. The _isInitialized flag makes
 * sure the handler is attached only once. Numbers are parsed with the invariant culture. The first
 * value that fails to parse shows a message and leaves the setting unchanged.
 */
using Microsoft.Win32;
using NahimicSettingsControlLib;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    /// <summary>
    /// Logique d'interaction pour FloatArrayControl.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    [TemplatePart(Name = "PART_LoadButton", Type = typeof(Button))]
    public partial class FloatArrayControl : SettingsUserControl
    {
        /// <summary>
        /// Initialize runs from both Loaded and OnApplyTemplate. This flag keeps Click from being
        /// subscribed twice, which would write the setting twice per click.
        /// </summary>
        private bool _isInitialized = false;

        public FloatArrayControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Initialize()
        {
            if (!_isInitialized)
            {
                PART_LoadButton.Click += PART_LoadButton_Click;
            }
            _isInitialized = true;
        }

        private void PART_LoadButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new();
            var res = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Both null and false are treated as a cancelled
            // dialog.
            if (res ?? false)
            {
                // Example: the text "1.5, 2,,-3e-1" splits into "1.5", "2" and "-3e-1", because
                // empty entries are dropped and whitespace is trimmed. These give 1.5, 2 and −0.3,
                // with nCount 3. Since the comma is the separator, the invariant '.' must be used
                // for decimals.
                string[] CoefsStr = File.ReadAllText(openFileDialog.FileName).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var CoefsFloat = new float[CoefsStr.Count()];
                for (int i = 0; i < CoefsStr.Count(); ++i)
                {
                    // Parsing stops at the first bad entry, and the partly filled array is
                    // discarded.
                    if (!float.TryParse(CoefsStr[i], NumberStyles.Float, CultureInfo.InvariantCulture, out CoefsFloat[i]))
                    {
                        MessageBox.Show("Invalid Value (" + CoefsStr[i] + ") !");
                        return;
                    }
                }
                // nCount always equals the length of afArray.
                FltArray array = new()
                {
                    afArray = CoefsFloat.ToArray(),
                    nCount = CoefsFloat.Count()
                };
                SettingsHandler.NSSetting.SetFltArraySetting(array);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_Label") is Label label)
                PART_Label = label;

            if (GetTemplateChild("PART_LoadButton") is Button loadButton)
                PART_LoadButton = loadButton;

            Initialize();
        }
    }
}
