/*
 * Draws speaker buttons around a circle on a canvas and plays a test sound for the speaker the
 * user clicks. On Loaded the control resolves its template parts and sizes the canvas from
 * NSSpeakersRadius. It then builds a default seven-speaker list if none is bound, pairs each
 * NSSpeaker with its button through getButtonFromSpeaker, and shows only the speakers whose
 * NSAudioMask equals the control's. UpdateSpeakerAngle rotates each visible button and places it
 * on the circle using the speaker's DefaultRadAngle. Later changes to NSAudioMask and MMDeviceID
 * reach the speakers through property-changed callbacks, and the mouse handlers time each press so
 * that only a short press plays a sound.
 */
using NahimicSettingsControlLib;
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NS3DCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_NSSpeakerFL", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFR", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerFC", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerRL", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerRR", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSL", Type = typeof(NahimicSettingsSpeakerButton))]
    [TemplatePart(Name = "PART_NSSpeakerSR", Type = typeof(NahimicSettingsSpeakerButton))]
    public partial class NahimicSettings3DSpeakersReal : SettingsUserControl
    {


        /// <summary>
        /// Selects which speaker layout is shown. Every change calls UpdateSpeakersMask with the
        /// new value.
        /// </summary>
        public static readonly DependencyProperty NSAudioMaskProperty =
          DependencyProperty.Register("NSAudioMask", typeof(EAudioMask), typeof(NahimicSettings3DSpeakersReal), new PropertyMetadata(OnNSAudioMaskChanged));

        public EAudioMask NSAudioMask
        {
            get { return (EAudioMask)GetValue(NSAudioMaskProperty); }
            set { SetValue(NSAudioMaskProperty, value); }
        }

        private static void OnNSAudioMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NahimicSettings3DSpeakersReal)d).UpdateSpeakersMask((EAudioMask)e.NewValue);
        }

        /// <summary>
        /// Shows a speaker's button only when the speaker's NSAudioMask equals value exactly, and
        /// hides every other button. Speakers with no button yet are skipped. Buttons are linked in
        /// the Loaded handler, so a mask set before loading has no effect here; that handler
        /// applies the current mask itself.
        /// </summary>
        private void UpdateSpeakersMask(EAudioMask value)
        {
            if (NSSpeakers == null)
                return;
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                NahimicSettingsSpeakerButton speakerButton = speaker.NSSpeakerButton;
                if (speakerButton != null)
                {
                    if (value == speaker.NSAudioMask)
                    {
                        speakerButton.Visibility = Visibility.Visible;
                        // Only speakers that become visible get the current device id and a new
                        // position. Hidden speakers are not repositioned.
                        speaker.MMDeviceId = MMDeviceID;
                        UpdateSpeakerAngle(speaker);
                    }
                    else
                    {
                        speakerButton.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// The speakers this control draws, and the list every handler below iterates. If it is
        /// still null at load, Loaded fills it with a default 7.1 set.
        /// </summary>
        public static readonly DependencyProperty NSSpeakersProperty =
           DependencyProperty.Register("NSSpeakers", typeof(NSSpeakerList), typeof(NahimicSettings3DSpeakersReal));

        public NSSpeakerList NSSpeakers
        {
            get { return (NSSpeakerList)GetValue(NSSpeakersProperty); }
            set { SetValue(NSSpeakersProperty, value); }
        }

        /// <summary>
        /// Distance from the canvas centre to each button's centre point. It also sets the canvas
        /// size in Loaded, so it must be set before loading to take effect there.
        /// </summary>
        public static readonly DependencyProperty NSSpeakersRadiusProperty =
          DependencyProperty.Register("NSSpeakersRadius", typeof(double), typeof(NahimicSettings3DSpeakersReal));

        public double NSSpeakersRadius
        {
            get { return (double)GetValue(NSSpeakersRadiusProperty); }
            set { SetValue(NSSpeakersRadiusProperty, value); }
        }
        /// <summary>
        /// Device id passed to the speakers. A change pushes it to every speaker in NSSpeakers
        /// through UpdateSpeakersMMdevice.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(NahimicSettings3DSpeakersReal), new PropertyMetadata(OnMMDeviceIDChanged));

        private static void OnMMDeviceIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NahimicSettings3DSpeakersReal)d).UpdateSpeakersMMdevice();
        }

        public string MMDeviceID
        {
            get
            {
                return (string)GetValue(MMDeviceIDProperty);
            }

            set
            {
                SetValue(MMDeviceIDProperty, value);
            }
        }

        public bool Symmetry;
        /// <summary>
        /// Set by OnApplyTemplate. Loaded checks it so that ApplyTemplate runs before the PART
        /// fields are read, and only when the template has not been applied yet.
        /// </summary>
        private bool IsTemplateApplied;
        public NahimicSettings3DSpeakersReal()
        {
            InitializeComponent();
            IsTemplateApplied = false;
        }

        /// <summary>
        /// Centre of the circle in canvas coordinates. It is written in Loaded and read by
        /// UpdateSpeakerAngle, and stays at (0, 0) until Loaded has run.
        /// </summary>
        Point canvasCenter;

        /// <summary>
        /// Prepares the canvas, links speakers to buttons, subscribes the mouse handlers and
        /// applies the current mask and device id. It runs on every Loaded, and Unloaded removes
        /// the same subscriptions.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only COMException is caught. If one is thrown partway through the loop, the
            // remaining speakers stay unlinked and keep their template state, while any other
            // exception, such as the one from getButtonFromSpeaker, propagates.
            try
            {

                if (!IsTemplateApplied)
                {
                    this.ApplyTemplate();
                }



                // The canvas is a square wide enough for the circle of button centres plus 5 units
                // on each side. With a radius of 100 it is 210 by 210, and canvasCenter is (105,
                // 105).
                PART_NS3DCanvas.Height = NSSpeakersRadius * 2 + 10;
                PART_NS3DCanvas.Width = NSSpeakersRadius * 2 + 10;

                canvasCenter = new Point(PART_NS3DCanvas.Width / 2, PART_NS3DCanvas.Height / 2);

                // The fallback list holds the seven 7.1 speakers. Only SpeakerId is set on each.
                if (NSSpeakers == null)
                {
                    NSSpeakers = new NSSpeakerList();
                    NSSpeaker speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_FrontLeft71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_FrontRight71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_Center71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_RearLeft71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_RearRight71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_SideLeft71;
                    NSSpeakers.Add(speaker);

                    speaker = new NSSpeaker();
                    speaker.SpeakerId = ESpeakerId.k_SideRight71;
                    NSSpeakers.Add(speaker);
                }

                // Each speaker and its button are linked both ways. getSpeakerFromButton searches
                // through speaker.NSSpeakerButton, and Unloaded finds the same buttons again
                // through getButtonFromSpeaker.
                foreach (NSSpeaker speaker in NSSpeakers)
                {

                    NahimicSettingsSpeakerButton speakerButton = getButtonFromSpeaker(speaker);
                    speaker.NSSpeakerButton = speakerButton;
                    speakerButton.Speaker = speaker;
                    speakerButton.Click += NSSpeaker_Click;
                    speakerButton.PreviewMouseDown += NSSpeaker_MouseDown;
                    speakerButton.PreviewMouseUp += NSSpeaker_MouseUp;
                    speakerButton.ToolTip = speaker.NSSpkTooltip;
                    // Uses the same exact-equality rule as UpdateSpeakersMask, so the initial
                    // state matches what a later mask change would produce.
                    if (NSAudioMask == speaker.NSAudioMask)
                    {
                        speaker.MMDeviceId = MMDeviceID;
                        UpdateSpeakerAngle(speaker);
                        speakerButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        speakerButton.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Pushes the device id to every speaker, hidden ones included. The mask path assigns it
        /// only to speakers that become visible.
        /// </summary>
        private void UpdateSpeakersMMdevice()
        {
            if (NSSpeakers == null)
                return;
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                speaker.MMDeviceId = MMDeviceID;
            }
        }

        /// <summary>
        /// Resolves each button through the same mapping Loaded used and detaches the three
        /// handlers, so a later Loaded does not subscribe them a second time.
        /// </summary>
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                NahimicSettingsSpeakerButton speakerButton = getButtonFromSpeaker(speaker);
                speakerButton.Click -= NSSpeaker_Click;
                speakerButton.PreviewMouseDown -= NSSpeaker_MouseDown;
                speakerButton.PreviewMouseUp -= NSSpeaker_MouseUp;
            }
        }
        /// <summary>
        /// Millisecond tick count of the most recent press on any speaker button. It is static, so
        /// all instances of this control share it.
        /// </summary>
        static int tickCount = 0;
        private void NSSpeaker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tickCount = Environment.TickCount;
        }
        /// <summary>
        /// Runs on every release: it ends any drag state on the button, clears the cursor override
        /// and stops the looped audio of the button's speaker.
        /// </summary>
        void NSSpeaker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            Mouse.OverrideCursor = null;
            speaker.StopLoopAudio();
        }

        /// <summary>
        /// Marks the click handled and plays the speaker only if the click came within 400 ms of
        /// the press recorded by NSSpeaker_MouseDown. For a press at tick 1000, a click at 1300
        /// (300 ms) plays, while a click at 1500 (500 ms) returns without playing.
        /// </summary>
        void NSSpeaker_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (((Environment.TickCount - tickCount) > 400))
            {
                return;
            }
            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            Mouse.OverrideCursor = null;
            speaker.Play();
        }

        /// <summary>
        /// Rotates the speaker's button and centres it on the circle at the speaker's
        /// DefaultRadAngle. For an angle of 0, speakerAngle becomes -π/2 and lAngle becomes 90
        /// degrees, placing the button at (center.X, center.Y - radius), the top middle of the
        /// canvas. For π/2, speakerAngle is -π and lAngle is 0, placing it at the left middle.
        /// Positive angles therefore move counterclockwise from the top.
        /// </summary>
        private void UpdateSpeakerAngle(NSSpeaker speaker)
        {
            double speakerAngle = speaker.DefaultRadAngle;
            NahimicSettingsSpeakerButton speakerButton = speaker.NSSpeakerButton;
            // Negating the angle and subtracting π/2 turns the speaker angle into screen
            // coordinates, where y grows downward and angle 0 points up.
            speakerAngle = -speakerAngle;
            speakerAngle -= Math.PI / 2;
            double lAngle = speakerAngle * (180 / Math.PI) + 180;
            double lArcAngle = lAngle * Math.PI / 180;

            // (|cos| + |sin|) is the factor by which the rotation enlarges the bounding box of a
            // square. It is 1 at 0 or 90 degrees and about 1.414 at 45 degrees, so a 40-wide
            // button at 45 degrees gives lXReal of about 56.6.
            double lMax = Math.Abs(Math.Cos(lArcAngle)) + Math.Abs(Math.Sin(lArcAngle));
            double lXReal = speakerButton.Width * lMax;
            double lYReal = speakerButton.Height * lMax;

            // A LayoutTransform changes the size the button takes in layout. That is why the
            // position below subtracts half of the enlarged lXReal and lYReal instead of half of
            // Width and Height.
            speakerButton.LayoutTransform = new RotateTransform(lAngle, 0, 0);

            // The point on the circle of radius NSSpeakersRadius at speakerAngle, measured from
            // canvasCenter.
            Point lSpeakerPos = new Point(canvasCenter.X + NSSpeakersRadius * Math.Cos(speakerAngle), canvasCenter.Y + NSSpeakersRadius * Math.Sin(speakerAngle));

            Canvas.SetLeft(speakerButton, lSpeakerPos.X - lXReal / 2);
            Canvas.SetTop(speakerButton, lSpeakerPos.Y - lYReal / 2);
            Canvas.SetRight(speakerButton, 0);
            Canvas.SetBottom(speakerButton, 0);

            // Shows the default angle in whole degrees as the button's content. For example, π/2
            // shows 90.
            speakerButton.Content = (int)Math.Round(speaker.DefaultRadAngle * 180 / Math.PI);

            // Writes layout values to the console for the k_FrontLeft20 speaker only.
            if (speaker.SpeakerId == ESpeakerId.k_FrontLeft20)
            {
                Console.WriteLine("Front left 2.0");
                Console.WriteLine("actual width = " + speakerButton.ActualWidth);
                Console.WriteLine("actual height = " + speakerButton.ActualHeight);
                Console.WriteLine("width = " + speakerButton.Width);
                Console.WriteLine("height = " + speakerButton.Height);
                Console.WriteLine("left = " + (lSpeakerPos.X - lXReal / 2));
                Console.WriteLine("top = " + (lSpeakerPos.Y - lYReal / 2));
                Console.WriteLine("angle = " + lAngle);
                Console.WriteLine("canvas center = " + canvasCenter.X + ", " + canvasCenter.Y);
                Console.WriteLine("speaker radius =" + NSSpeakersRadius);
            }
        }

        /// <summary>
        /// Plays every speaker whose NSAudioChannelSetting matches the argument, so several
        /// speakers can play from one call.
        /// </summary>
        private void PlaySpeakerDemoSound(ENahimicSetting eAudioChannelSetting)
        {
            foreach (NSSpeaker lSpeaker in NSSpeakers)
            {
                if (lSpeaker.NSAudioChannelSetting == eAudioChannelSetting)
                {
                    lSpeaker.Play();
                }
            }
        }

        /// <summary>
        /// Maps a speaker id to its template button. Any id not listed throws. The centre and
        /// subwoofer ids of 5.1 share PART_NSSpeakerFC51, and those of 7.1 share
        /// PART_NSSpeakerFC71. If both appear in the list, that button's Speaker ends up as
        /// whichever one Loaded visits last.
        /// </summary>
        private NahimicSettingsSpeakerButton getButtonFromSpeaker(NSSpeaker speaker)
        {
            NahimicSettingsSpeakerButton speakerButton = null;
            switch (speaker.SpeakerId)
            {
                case ESpeakerId.k_FrontLeft20:
                    speakerButton = PART_NSSpeakerFL20;
                    break;
                case ESpeakerId.k_FrontRight20:
                    speakerButton = PART_NSSpeakerFR20;
                    break;

                case ESpeakerId.k_FrontLeft40:
                    speakerButton = PART_NSSpeakerFL40;
                    break;
                case ESpeakerId.k_FrontRight40:
                    speakerButton = PART_NSSpeakerFR40;
                    break;
                case ESpeakerId.k_RearLeft40:
                    speakerButton = PART_NSSpeakerRL40;
                    break;
                case ESpeakerId.k_RearRight40:
                    speakerButton = PART_NSSpeakerRR40;
                    break;
                case ESpeakerId.k_FrontLeft51:
                    speakerButton = PART_NSSpeakerFL51;
                    break;
                case ESpeakerId.k_FrontRight51:
                    speakerButton = PART_NSSpeakerFR51;
                    break;
                case ESpeakerId.k_Center51:
                    speakerButton = PART_NSSpeakerFC51;
                    break;
                case ESpeakerId.k_SubWoofer51:
                    speakerButton = PART_NSSpeakerFC51;
                    break;
                case ESpeakerId.k_RearLeft51:
                    speakerButton = PART_NSSpeakerRL51;
                    break;
                case ESpeakerId.k_RearRight51:
                    speakerButton = PART_NSSpeakerRR51;
                    break;
                case ESpeakerId.k_FrontLeft71:
                    speakerButton = PART_NSSpeakerFL71;
                    break;
                case ESpeakerId.k_FrontRight71:
                    speakerButton = PART_NSSpeakerFR71;
                    break;
                case ESpeakerId.k_Center71:
                    speakerButton = PART_NSSpeakerFC71;
                    break;
                case ESpeakerId.k_SubWoofer71:
                    speakerButton = PART_NSSpeakerFC71;
                    break;
                case ESpeakerId.k_RearLeft71:
                    speakerButton = PART_NSSpeakerRL71;
                    break;
                case ESpeakerId.k_RearRight71:
                    speakerButton = PART_NSSpeakerRR71;
                    break;
                case ESpeakerId.k_SideLeft71:
                    speakerButton = PART_NSSpeakerSL71;
                    break;
                case ESpeakerId.k_SideRight71:
                    speakerButton = PART_NSSpeakerSR71;
                    break;
                default:
                    throw new Exception("Unknowed Speaker");
            }
            return speakerButton;
        }

        /// <summary>
        /// Returns the first speaker, in list order, whose linked button is this exact instance, or
        /// null if none matches. With a shared centre button, the speaker that comes first in the
        /// list wins.
        /// </summary>
        private NSSpeaker getSpeakerFromButton(NahimicSettingsSpeakerButton speakerButton)
        {
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                if (speaker.NSSpeakerButton == speakerButton)
                {
                    return speaker;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the canvas and the eighteen speaker buttons by name. A part that is missing
        /// from the template leaves its field as it was instead of setting it to null.
        /// IsTemplateApplied is set before the lookups so that Loaded skips another ApplyTemplate
        /// call.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            IsTemplateApplied = true;
            Canvas canvas = this.GetTemplateChild("PART_NS3DCanvas") as Canvas;
            if (canvas != null)
            {
                PART_NS3DCanvas = canvas;
            }

            NahimicSettingsSpeakerButton speakerButton = this.GetTemplateChild("PART_NSSpeakerFL71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFR71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFC71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFC71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRL71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRR71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerSL71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerSL71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerSR71") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerSR71 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFL51") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL51 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFR51") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR51 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFC51") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFC51 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRL51") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL51 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRR51") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR51 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFL40") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL40 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFR40") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR40 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRL40") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRL40 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerRR40") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerRR40 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFL20") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFL20 = speakerButton;
            }

            speakerButton = this.GetTemplateChild("PART_NSSpeakerFR20") as NahimicSettingsSpeakerButton;
            if (speakerButton != null)
            {
                PART_NSSpeakerFR20 = speakerButton;
            }
        }
    }
}
