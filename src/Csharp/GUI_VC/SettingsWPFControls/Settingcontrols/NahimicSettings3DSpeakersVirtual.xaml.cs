/*
 * Shows each speaker as a button placed on a circle around the centre of a canvas, and keeps each
 * button's angle in step with the matching speaker-position setting in
 * SettingsHandler.NSSettingList. On load, the buttons are linked to speakers. Each angle is read
 * in degrees, stored in radians in NSRadAngle and drawn by UpdateSpeakerAngle, which also writes
 * the angle back unless SettingsHandler.IsMuted is set. Dragging a button turns the mouse
 * direction into a clamped angle and, in Symmetry mode, mirrors it onto the opposite speaker.
 * Notify redraws a speaker when its setting changes. IsMuted is raised around redraws that only
 * show stored values, so those values are not written back.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using NahimicSettingsControlLib;
using System.Windows.Media;
using System.Threading;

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
    public partial class NahimicSettings3DSpeakersVirtual : SettingsUserControl
    {
        /// <summary>
        /// Speakers to show; if unset when the control loads, the Loaded handler builds a default
        /// list of seven.
        /// </summary>
        public static readonly DependencyProperty NSSpeakersProperty = 
            DependencyProperty.Register("NSSpeakers", typeof(NSSpeakerList), typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// Radius of the speaker circle in pixels; the Loaded handler also sizes the canvas from
        /// it.
        /// </summary>
        public static readonly DependencyProperty NSSpeakersRadiusProperty =
            DependencyProperty.Register("NSSpeakersRadius", typeof(double), typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// When false, a press never starts a drag, but a quick click still plays the speaker.
        /// </summary>
        public static readonly DependencyProperty NSSpeakersDraggableProperty =
                    DependencyProperty.Register("NSSpeakersDraggable", typeof(bool), typeof(NahimicSettings3DSpeakersVirtual));

        /// <summary>
        /// Changing the device id pushes it into every speaker already in NSSpeakers; before the
        /// list exists the value is only stored, and the Loaded handler copies it to each speaker.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
                    DependencyProperty.Register("MMDeviceID", typeof(string), typeof(NahimicSettings3DSpeakersVirtual), new PropertyMetadata(OnMMDeviceIDChanged));

        private static void OnMMDeviceIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NahimicSettings3DSpeakersVirtual)d).UpdateSpeakersMMdevice();
        }

        public bool NSSpeakersDraggable
        {
            set
            {
                SetValue(NSSpeakersDraggableProperty, value);
            }
            get
            {
                return (bool)GetValue(NSSpeakersDraggableProperty);
            }
        }

        public NSSpeakerList NSSpeakers
        {
            set
            {
                SetValue(NSSpeakersProperty, value);
            }
            get
            {
                return (NSSpeakerList)GetValue(NSSpeakersProperty);
            }
        }

        public double NSSpeakersRadius
        {
            set
            {
                SetValue(NSSpeakersRadiusProperty, value);
            }
            get
            {
                return (double)GetValue(NSSpeakersRadiusProperty);
            }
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

        /// <summary>
        /// When true, dragging one speaker also moves its mirror speaker; it is read only in
        /// NSSpeaker_MouseMove.
        /// </summary>
        public bool Symmetry;

        /// <summary>
        /// Centre of PART_NS3DCanvas in canvas coordinates, set in the Loaded handler; button
        /// placement and the mouse angle are both measured from it.
        /// </summary>
        private Point canvasCenter;
        /// <summary>
        /// Set by OnApplyTemplate so the Loaded handler applies the template only when it has not
        /// run yet.
        /// </summary>
        private bool IsTemplateApplied;
        /// <summary>
        /// Environment.TickCount of the latest press on a speaker button. It is static, so it is
        /// shared by every instance of this control; NSSpeaker_Click compares against it to tell a
        /// quick click from a long press.
        /// </summary>
        private static int tickCount = 0;

        public NahimicSettings3DSpeakersVirtual()
             : base()
        {
            InitializeComponent();
            IsTemplateApplied = false;
            // Registers the eight speaker-position settings this control follows, including the
            // subwoofer one that has no default speaker here.
            NSettingList = new NahimicSettingEntryList {   new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSFL),
														   new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSFR),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSL),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSR),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSC),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSSW),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSRL),
                                                           new NahimicSettingEntry(ENahimicSetting.NS_SETTING_SPEAKERPOSRR) 
                                                        };
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsTemplateApplied)
                {
                    this.ApplyTemplate();
                }

                // The canvas is a square with side 2 × radius plus a 10 px margin; for
                // NSSpeakersRadius 100 it is 210 × 210 with its centre at (105, 105), where the
                // speaker circle is centred.
                PART_NS3DCanvas.Height = NSSpeakersRadius * 2 + 10;
                PART_NS3DCanvas.Width = NSSpeakersRadius * 2 + 10;
                canvasCenter = new Point(PART_NS3DCanvas.Width / 2, PART_NS3DCanvas.Height / 2);

                // Create the list of speakers
                if (NSSpeakers == null)
                {
                    // Without a bound list, seven speakers are built, one per button; no subwoofer
                    // entry is added.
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

                // Setup the speakers buttons
                SettingsHandler.IsMuted = true;
                // IsMuted, set just above, makes the UpdateSpeakerAngle calls in this loop only
                // redraw and not write back the angle they have just read. It is cleared after the
                // loop and also in the COMException handler.
                foreach (NSSpeaker speaker in this.NSSpeakers)
                {
                    // Get the speaker control attached to the speaker
                    NahimicSettingsSpeakerButton speakerButton = getButtonFromSpeaker(speaker);
                    // The link is stored both ways: getSpeakerFromButton searches by
                    // NSSpeakerButton, and MouseMove uses speakerButton.Speaker.
                    // getButtonFromSpeaker throws for a speaker id it does not map.
                    speaker.NSSpeakerButton = speakerButton;
                    speakerButton.Speaker = speaker;

                    // Set the mouse events
                    speakerButton.Click += new RoutedEventHandler(NSSpeaker_Click);
                    speakerButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(NSSpeaker_MouseDown);
                    speakerButton.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(NSSpeaker_MouseUp);
                    speakerButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(NSSpeaker_MouseMove);
                    speakerButton.ToolTip = speaker.NSSpkTooltip;

                    // Update the angle of the speaker position
                    speaker.MMDeviceId = this.MMDeviceID;
                    // Stays 0 degrees when no setting matches the speaker's channel; if several
                    // match, the last one read wins.
                    float angleInDegree = 0;
                    ENahimicSetting eSetting = new ENahimicSetting();
                    foreach (INSSetting setting in SettingsHandler.NSSettingList)
                    {
                        setting.GetSetting(ref eSetting);
                        if (eSetting == speaker.NSAudioChannelSetting)
                            setting.GetFloatSetting(out angleInDegree);
                    }
                   
                    // Settings hold degrees and NSRadAngle holds radians; for example, 30 becomes
                    // about 0.5236.
                    double radianAngle = angleInDegree * Math.PI / 180;
                    speaker.NSRadAngle = radianAngle;
                    UpdateSpeakerAngle(speaker);

                    // Display the speaker
                    speakerButton.Visibility = Visibility.Visible;

                }

                SettingsHandler.IsMuted = false;
            }
            catch (System.Runtime.InteropServices.COMException) { SettingsHandler.IsMuted = false; }
        }

        private void UpdateSpeakersMMdevice()
        {
            // Reached from the MMDeviceID change callback, which can fire before the Loaded
            // handler has built the list.
            if (this.NSSpeakers == null)
                return;
            foreach (NSSpeaker speaker in this.NSSpeakers)
            {
                speaker.MMDeviceId = MMDeviceID;
            }
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates with the same target
        /// and method compare equal. NSSpeakers must be non-null here, as it is once Loaded has
        /// run.
        /// </summary>
        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remove the mouse events
            foreach (NSSpeaker speaker in this.NSSpeakers)
            {
                // Get the speaker control attached to the speaker
                NahimicSettingsSpeakerButton speakerButton = getButtonFromSpeaker(speaker);

                speakerButton.Click -= new RoutedEventHandler(NSSpeaker_Click);
                speakerButton.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(NSSpeaker_MouseDown);
                speakerButton.PreviewMouseUp -= new System.Windows.Input.MouseButtonEventHandler(NSSpeaker_MouseUp);
                speakerButton.PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(NSSpeaker_MouseMove);
            }
        }

        /// <summary>
        /// Finds the first speaker whose channel setting is eSetting, rereads that setting's angle
        /// and redraws the speaker. It returns early when the angle already equals NSRadAngle, so a
        /// value that is already shown is not drawn again.
        /// </summary>
        public override void Notify(ENahimicSetting eSetting)
        {
            //Check if notification was emitted for a speaker
            foreach (NSSpeaker speaker in this.NSSpeakers)
            {
                if (eSetting == speaker.NSAudioChannelSetting)
                {
                    float angleInDegree = 0;
                    ENahimicSetting eAudioSetting = new ENahimicSetting();
                    foreach (INSSetting setting in SettingsHandler.NSSettingList)
                    {
                        setting.GetSetting(ref eAudioSetting);
                        if (eAudioSetting == eSetting)
                            setting.GetFloatSetting(out angleInDegree);
                    }

                    double radianAngle = angleInDegree * Math.PI / 180;

                    if (speaker.NSRadAngle == radianAngle)
                        return; // Value has already been updated

                    speaker.NSRadAngle = radianAngle;

                    // Update the UI
                    SettingsHandler.IsMuted = true;
                    // IsMuted keeps UpdateSpeakerAngle from writing the received value back to the
                    // setting it came from.
                    UpdateSpeakerAngle(speaker);
                    SettingsHandler.IsMuted = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Starts a possible drag when NSSpeakersDraggable is set. A background thread waits 120 ms
        /// and then, on the UI thread, makes the button movable, hides the cursor and starts
        /// looping audio. This happens only if MouseUp or Click has not cleared IsDragging by then.
        /// The press time is recorded for NSSpeaker_Click whether or not dragging is allowed.
        /// </summary>
        private void NSSpeaker_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (NSSpeakersDraggable)
            {
                NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
                NSSpeaker speaker = getSpeakerFromButton(speakerButton);

                speakerButton.IsDragging = true;
                Thread mouseDownThread = new Thread(delegate()
                {
                    if (this != null)
                    {
                        Thread.Sleep(120);
                        // Invoke moves the work onto the UI thread, since the button and the
                        // cursor may only be touched there.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                        {
                            if (speakerButton.IsDragging)
                            {
                                speakerButton.IsMovable = true;
                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.None;
                                speaker.StartLoopAudio();
                            }
                        }));
                    }
                });
                mouseDownThread.Start();
            }
            tickCount = Environment.TickCount;
        }

        /// <summary>
        /// Ends any drag: clears both flags, restores the cursor and stops looping audio, whether
        /// or not a drag had actually started.
        /// </summary>
        private void NSSpeaker_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            System.Windows.Input.Mouse.OverrideCursor = null;
            speaker.StopLoopAudio();
        }

        /// <summary>
        /// Marks the event handled, then ignores the click when more than 400 ms have passed since
        /// the last press on a speaker button. A click released, for example, 150 ms after the
        /// press resets the drag state and plays the speaker once.
        /// </summary>
        private void NSSpeaker_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if ((Environment.TickCount - tickCount) > 400)
                return;

            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            NSSpeaker speaker = getSpeakerFromButton(speakerButton);

            speakerButton.IsDragging = false;
            speakerButton.IsMovable = false;
            System.Windows.Input.Mouse.OverrideCursor = null;
            speaker.Play();
        }

        /// <summary>
        /// Writes the speaker's angle in degrees to its setting unless IsMuted is set, then places
        /// and rotates its button on the circle. A COMException from the write is swallowed, so the
        /// button still moves.
        /// </summary>
        private void UpdateSpeakerAngle(NSSpeaker speaker)
        {
            double radAngle = speaker.NSRadAngle;

            // Update the Nahimic Settings
            foreach (INSSetting setting in SettingsHandler.NSSettingList)
            {
                ENahimicSetting eAudioSetting = new ENahimicSetting();
                setting.GetSetting(ref eAudioSetting);
                if (eAudioSetting == speaker.NSAudioChannelSetting)
                {
                    double angleInDegree = radAngle * 180 / Math.PI;
                    try
                    {
                        if (!SettingsHandler.IsMuted)
                            setting.SetFloatSetting((float)angleInDegree);
                    }
                    catch (System.Runtime.InteropServices.COMException) 
                    { 
                    }
                }
            }

            // Update the UI
            NahimicSettingsSpeakerButton speakerButton = speaker.NSSpeakerButton;
            // The screen angle is the negated setting angle minus 90°, so 0 lands straight above
            // the centre and positive angles go counter-clockwise. For example, 0 gives −90°, the
            // point (cx, cy − R); 30° gives −120°, up and to the left; 90° gives −180°, straight
            // left.
            radAngle = -radAngle;
            radAngle -= Math.PI / 2;
            // The button's rotation is the screen angle plus 180°: 90° for the top speaker and 60°
            // for a 30° speaker.
            double degAngle = radAngle * 180 / Math.PI + 180;
            double rad = ((degAngle) * Math.PI / 180);
            // stretch = |cos| + |sin| of the rotation enlarges the box used for centring: 1 at 90°
            // and about 1.366 at 60°. Width × stretch, halved, is subtracted so the rotated button
            // is centred on its point on the circle.
            double stretch = Math.Abs(Math.Cos(rad)) + Math.Abs(Math.Sin(rad));
            double halfWidth = speakerButton.Width * stretch;
            double halfHeight = speakerButton.Height * stretch;

            speakerButton.LayoutTransform = new RotateTransform(degAngle, 0, 0);

            Point newPoint = new Point(canvasCenter.X + NSSpeakersRadius * Math.Cos(radAngle), canvasCenter.Y + NSSpeakersRadius * Math.Sin(radAngle));
            Canvas.SetLeft(speakerButton, newPoint.X - halfWidth / 2);
            Canvas.SetTop(speakerButton, newPoint.Y - halfHeight / 2);

            // Canvas gives Left and Top priority over Right and Bottom, so the position comes from
            // the two calls above.
            Canvas.SetRight(speakerButton, 0);
            Canvas.SetBottom(speakerButton, 0);

            // The label shows the setting angle rounded to whole degrees, e.g. 0.5236 rad shows
            // 30.
            speakerButton.Content = (int)Math.Round(speaker.NSRadAngle * 180 / Math.PI);
        }

        /// <summary>
        /// Plays every speaker bound to the given channel setting.
        /// </summary>
        private void PlaySpeakerDemoSound(ENahimicSetting eAudioChannelSetting)
        {
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                if (speaker.NSAudioChannelSetting == eAudioChannelSetting)
                {
                    speaker.Play();
                }
            }
        }

        /// <summary>
        /// Maps a speaker id to its template button; the subwoofer shares the centre button, and
        /// any other unlisted id throws.
        /// </summary>
        private NahimicSettingsSpeakerButton getButtonFromSpeaker(NSSpeaker speaker)
        {
            NahimicSettingsSpeakerButton speakerButton = null;
            switch (speaker.SpeakerId)
            {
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
                default: throw new Exception("Unknowed Speaker");
            }
            return speakerButton;
        }

        /// <summary>
        /// Linear search by the NSSpeakerButton link set in the Loaded handler; returns null for a
        /// button not linked to any speaker.
        /// </summary>
        private NSSpeaker getSpeakerFromButton(NahimicSettingsSpeakerButton speakerButton)
        {
            foreach (NSSpeaker speaker in NSSpeakers)
            {
                if (speaker.NSSpeakerButton == speakerButton)
                    return speaker;
            }
            return null;
        }

        /// <summary>
        /// While a drag is active, turns the mouse direction into the speaker's angle, clamps it to
        /// the setting's float traits and redraws, which also writes the setting. Without a
        /// matching setting the range is −180° to 180°.
        /// </summary>
        private void NSSpeaker_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            NahimicSettingsSpeakerButton speakerButton = (NahimicSettingsSpeakerButton)sender;
            if (speakerButton.IsMovable) // Check if speaker is drag & move
            {
                float MaxValueTrait;
                float MinValueTrait;
                float DefaultValueTrait;

                ENahimicSetting eAudioSetting = new ENahimicSetting();
                MaxValueTrait = 180;
                MinValueTrait = -180;
                DefaultValueTrait = 0;

                foreach (INSSetting setting in SettingsHandler.NSSettingList)
                {
                    setting.GetSetting(ref eAudioSetting);
                    if (eAudioSetting == speakerButton.Speaker.NSAudioChannelSetting)
                    {
                        setting.GetFloatTraits(out DefaultValueTrait, out MinValueTrait, out MaxValueTrait);
                    }
                }

                double radAngle = ComputeMouseAngle();
                // Traits are in degrees and the angle is in radians; with a maximum of 110 and the
                // mouse at 150°, the angle is held at 110°, about 1.92 rad.
                radAngle = Math.Min(radAngle, MaxValueTrait * Math.PI / 180);
                radAngle = Math.Max(radAngle, MinValueTrait * Math.PI / 180);
               
                speakerButton.Speaker.NSRadAngle = radAngle;
                UpdateSpeakerAngle(speakerButton.Speaker);

                // Symmetry mode: update the opposite speaker
                if (Symmetry)
                {
                    // Mirrors by button name: each left/right pair gets the negated angle, and the
                    // centre button gets its own angle again. A name not listed throws.
                    switch (speakerButton.Name)
                    {
                        case "PART_NSSpeakerFL71":
                            PART_NSSpeakerFR71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFR71.Speaker);
                            break;
                        case "PART_NSSpeakerFR71":
                            PART_NSSpeakerFL71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFL71.Speaker);
                            break;
                        case "PART_NSSpeakerFC71":
                            PART_NSSpeakerFC71.Speaker.NSRadAngle = radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerFC71.Speaker);
                            break;
                        case "PART_NSSpeakerRL71":
                            PART_NSSpeakerRR71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRR71.Speaker);
                            break;
                        case "PART_NSSpeakerRR71":
                            PART_NSSpeakerRL71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerRL71.Speaker);
                            break;
                        case "PART_NSSpeakerSL71":
                            PART_NSSpeakerSR71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSR71.Speaker);
                            break;
                        case "PART_NSSpeakerSR71":
                            PART_NSSpeakerSL71.Speaker.NSRadAngle = -radAngle;
                            UpdateSpeakerAngle(PART_NSSpeakerSL71.Speaker);
                            break;
                        default: throw new Exception("Unknowed Speaker");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the mouse direction from canvasCenter in radians, with 0 straight up and
        /// positive to the left, matching UpdateSpeakerAngle. Atan2 takes X first, so the angle is
        /// measured from the downward axis. With the mouse straight above, this gives π, and adding
        /// π gives 2π, which wraps to 0; with the mouse straight left, −π/2 + π gives π/2, i.e.
        /// 90°.
        /// </summary>
        private double ComputeMouseAngle()
        {
            // Get the angle
            Point pt = System.Windows.Input.Mouse.GetPosition(PART_NS3DCanvas);
            double radAngle = Math.Atan2((pt.X - canvasCenter.X), (pt.Y - canvasCenter.Y));

            // Compute the angle between the 2 vectors
            radAngle += Math.PI;
            if (radAngle > Math.PI) radAngle -= 2 * Math.PI;
            if (radAngle < -Math.PI) radAngle += 2 * Math.PI;
            return radAngle;
        }

        /// <summary>
        /// Looks up the canvas and the seven speaker buttons in the template and replaces a field
        /// only when its part is found, otherwise keeping the existing reference; also sets
        /// IsTemplateApplied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            IsTemplateApplied = true;

            Canvas canvas = this.GetTemplateChild("PART_NS3DCanvas") as Canvas;
            if (canvas != null)
                PART_NS3DCanvas = canvas;

            NahimicSettingsSpeakerButton button = this.GetTemplateChild("PART_NSSpeakerFL71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerFL71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerFR71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerFR71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerFC71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerFC71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerRL71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerRL71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerRR71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerRR71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerSL71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerSL71 = button;

            button = this.GetTemplateChild("PART_NSSpeakerSR71") as NahimicSettingsSpeakerButton;
            if (button != null)
                PART_NSSpeakerSR71 = button;
        }
    }
}
