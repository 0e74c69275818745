/*
 * Provides the settings panel for one camera object. SetOpti binds the control to it, fills the
 * selection lists from enums, fixed number ranges and licensed features, loads the stored values
 * and subscribes to timing, WTN, license and settings events. User edits flow back through
 * handlers that call the camera's setters or its WebSocket commands. The guarded handlers ignore
 * changes while RefreshSettings pushes stored values into the controls, using the shared
 * refreshingSettings flag. Lines sent and received on the timing link drive the sync status text
 * and the sync-to-next-impulse button, and channel edits are sent back over that link.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Daldemex.WTN.Rs485;
using PelraVik.OptiC3.Localization;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Competition.Timing;
using evdaro.Localization;

#endregion

namespace PelraVik.OptiC3
{
    /// <summary>
    /// 
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        #region Members

        /// <summary>
        /// Camera object the panel works on; it stays null until SetOpti runs, so handlers that can
        /// fire earlier use opti?. to skip the call.
        /// </summary>
        private OptiC3 opti;
        /// <summary>
        /// Software variant passed to SetOpti; AddOutputFormats reads it to decide which output
        /// formats to list.
        /// </summary>
        private SoftwareTypes type;
        /// <summary>
        /// True only while RefreshSettings copies stored values into the controls, so the guarded
        /// handlers do not send those same values back to the camera.
        /// </summary>
        private bool refreshingSettings;
        private Time lastSyncTime;
        private DateTime lastChangeTime = DateTime.MinValue;

        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void SettingsControl_OnInitialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="opti"> </param>
        public void SetOpti( OptiC3 opti, SoftwareTypes type )
        {
            // Both fields must be set before AddOutputFormats and AddLinescanRates run, because
            // those methods read type and opti.
            this.opti = opti;
            this.type = type;
            DataContext = opti;
            switch ( type )
            {
                // IDCam hides the linescan, line offset, arrival and motion detection controls,
                // then jumps to the shared setup used by the other two types.
                case SoftwareTypes.IDCam:
                    LinerateDoublingTextBlock.Visibility = Visibility.Collapsed;
                    LinerateDoublingCheckBox.Visibility = Visibility.Collapsed;
                    BinningTextBlock.Visibility = Visibility.Collapsed;
                    BinningCheckBox.Visibility = Visibility.Collapsed;
                    LinescanRateTextBlock.Visibility = Visibility.Collapsed;
                    LinescanRateComboBox.Visibility = Visibility.Collapsed;
                    LineOffsetTextBlock.Visibility = Visibility.Collapsed;
                    LineOffsetSlider.Visibility = Visibility.Collapsed;
                    ArrivalTextBlock.Visibility = Visibility.Collapsed;
                    ArrivalComboBox.Visibility = Visibility.Collapsed;
                    MotionDetectionTextBlock.Visibility = Visibility.Collapsed;
                    MotionDetectionPanel.Visibility = Visibility.Collapsed;
                    goto case SoftwareTypes.Opti;
                default:
                    // Any type other than IDCam, Opti and TimedVideoSystem throws, so the panel is
                    // never left half set up.
                    throw new ArgumentOutOfRangeException( "type", type, null );
                case SoftwareTypes.Opti:
                case SoftwareTypes.TimedVideoSystem:
                    // Call SetOpti once per control: a second call would attach these handlers
                    // again and append every enum entry to the combo boxes a second time.
                    opti.Timing.LineSent += Timing_LineSent;
                    opti.Timing.LineReceived += Timing_LineReceived;
                    opti.Timing.TimingEvents.Channel += Timing_Channel;
                    opti.CameraLicensesChanged += Opti_CameraLicensesChanged;

                    // Output formats and linescan rates depend on licenses, so they are built by
                    // methods that Opti_CameraLicensesChanged can run again later.
                    AddOutputFormats();

                    foreach ( Arrivals temp in Enum.GetValues( typeof(Arrivals) ) )
                    {
                        ArrivalComboBox.Items.Add( temp );
                    }

                    foreach ( Rotations temp in Enum.GetValues( typeof(Rotations) ) )
                    {
                        RotationCombobox.Items.Add( temp );
                    }

                    // Range(50, 46) yields the qualities 50 through 95; the values are boxed to
                    // object so that SelectedItem can later be matched against the stored int.
                    JpegQualityCombobox.ItemsSource = Enumerable.Range( 50, 46 ).Cast<object>().ToList();
                    // Range(0, 49) yields the gain steps 0 through 48.
                    DigitalGainComboBox.ItemsSource = Enumerable.Range( 0, 49 ).Cast<object>().ToList();
                    AddLinescanRates();
                    // Sharpening offers 0 through 15, and Range(-10, 21) below offers brightness
                    // -10 through 10.
                    ImageSharpeningComboBox.ItemsSource = Enumerable.Range( 0, 16 ).ToList();
                    BrightnessComboBox.ItemsSource = Enumerable.Range( -10, 21 ).ToList();

                    foreach ( Team temp in Enum.GetValues( typeof(Team) ) )
                    {
                        WtnTeamCombox.Items.Add( temp );
                    }

                    foreach ( RFPower temp in Enum.GetValues( typeof(RFPower) ) )
                    {
                        WtnPowercombobox.Items.Add( temp );
                    }

                    ChannelSettingsItemsControl.ItemsSource = opti.Settings.ChannelSettings;
                    // The values are loaded only after every ItemsSource is filled, because a
                    // SelectedItem that matches no item cannot be selected.
                    RefreshSettings();
                    // The settings-changed subscription is added after the first refresh, so that
                    // refresh does not raise it through this control.
                    opti.SettingsChanged += Opti_SettingsChanged;
                    // Runs after RefreshSettings because it reads the auto exposure, gain and iris
                    // check boxes that the refresh has just set.
                    AutoExposureControl_Changed();

                    opti.Timing.Wtn.SendingCommandChanged += Wtn_SendingCommandChanged;
                    // Calls the handler directly with the current IsSending value, so the sending
                    // panel starts in the right state before any change event arrives.
                    Wtn_SendingCommandChanged( null, new WtnSendingCommandEventArgs {IsSending = opti.Timing.Wtn.IsSending} );

                    AutomaticGeahreadPanel.IsEnabled = opti.Settings.HasAutomaticGearhead;

                    // Sets the initial sync text from the timing object's stored state.
                    UpdateSyncState();
                    break;
            }
        }

        /// <summary>
        /// Builds the output format list from every OutputFormats value, dropping those that the
        /// software type or licenses rule out. For example, Area_1024x768_Highspeed is dropped for
        /// Opti. For any type other than the enum's zero value it also needs the high-speed
        /// license. Any enum value that is not handled in the switch throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AddOutputFormats()
        {
            List<OutputFormats> formats = new List<OutputFormats>();

            foreach ( OutputFormats format in Enum.GetValues( typeof(OutputFormats) ) )
            {
                if ( Environment.MachineName != "Computer" )
                {
                    switch ( format )
                    {
                        case OutputFormats.Linescan_1920:
                            // Linescan_1920 is dropped only when type is the enum's zero value.
                            if ( type == default( SoftwareTypes ) )
                            {
                                // continue skips the formats.Add call at the bottom of the loop,
                                // so the format is left out of the list.
                                continue;
                            }

                            break;
                        case OutputFormats.Linescan_2016:
                        case OutputFormats.Linescan_4176:
                        case OutputFormats.Linescan_HiRes_3616:
                            if ( type == default( SoftwareTypes ) )
                            {
                                continue;
                            }

                            // The 2016 and the higher-resolution linescan formats additionally need the hi-res license.
                            if ( !opti.IsHiResLicensed )
                            {
                                continue;
                            }

                            break;
                        // The high-speed area formats are never listed for Opti; for other types,
                        // any type other than the zero value also needs the high-speed license.
                        case OutputFormats.Area_1024x768_Highspeed:
                        case OutputFormats.Area_2016x360_Highspeed:
                            if ( type == SoftwareTypes.Opti )
                            {
                                continue;
                            }

                            if ( type != default( SoftwareTypes ) )
                            {
                                if ( !opti.IsHighSpeedLicensed )
                                {
                                    continue;
                                }
                            }

                            break;
                        // The full HD area format is hidden for Opti and listed for every other
                        // type.
                        case OutputFormats.Area_1920x1080:
                            if ( type == SoftwareTypes.Opti )
                            {
                                continue;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                formats.Add( format );
            }

            // A new list replaces the old ItemsSource, so a call after a license change drops
            // formats that are no longer allowed.
            OutputFormatCombobox.ItemsSource = formats;
        }

        /// <summary>
        /// Builds 100 rates from 100 to 10000 in steps of 100, followed by 30 rates from 11000 to
        /// 40000 in steps of 1000. Without the LinescanRate8000 license only 100 to 3000 remain (30
        /// entries). With it but without LinescanRate15000, the list stops at 8000. The two filters
        /// stack, so lacking the 8000 license caps the list at 3000 whatever the 15000 license
        /// says.
        /// </summary>
        private void AddLinescanRates()
        {
            IEnumerable<int> rates = Enumerable.Range( 1, 100 ).Select( i => i * 100 );
            rates = rates.Concat( Enumerable.Range( 11, 30 ).Select( i => i * 1000 ) );

            if ( !opti.IsFeatureLicensed( CameraFeatures.LinescanRate8000 ) )
            {
                rates = rates.Where( i => i <= 3000 );
            }

            if ( !opti.IsFeatureLicensed( CameraFeatures.LinescanRate15000 ) )
            {
                rates = rates.Where( i => i <= 8000 );
            }

            // The query is lazy: the license checks above run now, but the Where filters run each
            // time the combo box enumerates the rates.
            LinescanRateComboBox.ItemsSource = rates;
        }

        /// <summary>
        /// Camera licenses can change after connecting, so both license-dependent lists are
        /// rebuilt.
        /// </summary>
        private void Opti_CameraLicensesChanged( object sender, EventArgs e )
        {
            AddLinescanRates();
            AddOutputFormats();
        }

        private void Wtn_SendingCommandChanged( object sender, WtnSendingCommandEventArgs e )
        {
            // Dispatcher.Invoke runs the visibility change on the control's thread and blocks the
            // caller until it is done.
            Dispatcher.Invoke( () => { WtnSendingPanel.Visibility = e.IsSending ? Visibility.Visible : Visibility.Collapsed; } );
        }

        private void Timing_Channel( object sender, ChannelEventArgs e )
        {
            Dispatcher.Invoke
            (
                () =>
                {
                    // Insert at index 0 keeps the newest impulse at the top of the list.
                    ImpulsesListBox.Items.Insert( 0, e.ToString() );
                }
            );
        }

        private void Timing_LineSent( object sender, LineSentEventArgs e )
        {
            // Lines starting with ">SYNC " carry the sync time from character 6 for 13 characters;
            // that time is shown as the current sync state and further sync-to-next-impulse
            // requests are blocked until an impulse line re-enables the button.
            if ( e.Line.StartsWith( ">SYNC" ) )
            {
                Time syncTo = new Time( e.Line.Substring( 6, 13 ), true );
                lastSyncTime = syncTo;
                SyncStateTextBlock.Text = "Synced to #" + syncTo.ToString(Precision.p1_1, removeZero: true);
                SyncToNextImpulseButton.IsEnabled = false;
            }
            else if ( e.Line.StartsWith( ">Time" ) )
            {
                Time.Parse( e.Line.Substring( 4, 13 ), true, Precision.p1_10000 );
            }
        }

        /// <summary>
        /// Handles each received timing line on the control's thread, adding it to the top of the
        /// log and updating the sync text. The "SYNC" test uses Contains and comes first, so it
        /// wins over the later prefix tests. An "ImpT#" line always re-enables the
        /// sync-to-next-impulse button, while a "SYNC" line disables it.
        /// </summary>
        private void Timing_LineReceived( object sender, LineReceivedEventArgs e )
        {
            Dispatcher.Invoke
            (
                () =>
                {
                    LinesListBox.Items.Insert( 0, e.Line );

                    if ( e.Line.Contains( "SYNC" ) )
                    {
                        // The confirmation shows the time stored in WaitingForSyncImpulseAt, which
                        // SyncToButton_Click and SyncNowButton_Click set before they send the
                        // command.
                        string syncedMessage = Strings.SyncedToTime.Localize( opti.Timing.WaitingForSyncImpulseAt.ToString( Precision.p1_1, removeZero: true ) );
                        LinesListBox.Items.Insert( 0, syncedMessage );
                        SyncStateTextBlock.Text = syncedMessage;
                        SyncToNextImpulseButton.IsEnabled = false;
                    }
                    else if ( e.Line.StartsWith( "ImpT#" ) )
                    {
                        string text = "";
                        // The impulse time is read as 13 characters starting at index 10 of the
                        // line.
                        Time impulseTime = new Time( e.Line.Substring( 10, 13 ), true );
                        // When SyncedTo is null the ?. yields null, so the comparison is false and
                        // the next branch is tried.
                        if ( impulseTime.Value == opti.Timing.SyncedTo?.Value )
                        {
                            text = Strings.AlreadySyncedToImpulseAt.Localize( impulseTime.ToString( Precision.p1_1, removeZero: true ) );
                        }
                        else if ( opti.Timing.WaitingForSyncImpulseAt != null )
                        {
                            text = "Impulse at " + impulseTime.ToString( Precision.p1_1, removeZero: true ) + ". " +
                                   " Waiting for impulse at " + opti.Timing.WaitingForSyncImpulseAt.ToString( Precision.p1_1, removeZero: true );
                        }

                        // If neither branch applies, text stays empty, so an empty entry is logged
                        // and the sync text is cleared.
                        LinesListBox.Items.Insert( 0, text );
                        SyncStateTextBlock.Text = text;
                        SyncToNextImpulseButton.IsEnabled = true;
                    }
                    else if ( e.Line.StartsWith( "#GNO" ) )
                    {
                        UpdateSyncState();
                    }
                }
            );
        }

        /// <summary>
        /// Shows the stored sync state only when no sync is pending. While WaitingForSyncImpulseAt
        /// is set, the line-received handler owns the text. States other than the four listed leave
        /// the current text unchanged.
        /// </summary>
        private void UpdateSyncState()
        {
            if ( opti.Timing.WaitingForSyncImpulseAt != null )
            {
                return; //Sync is handled in Timing.LineReceived
            }

            switch ( opti.Timing.SyncState )
            {
                //ReSharper disable once MissingCaseInSwitchStatement
                case SyncStates.Unknown:
                    SyncStateTextBlock.Text = Strings.NotSynced;
                    break;
                case SyncStates.Unsynced:
                    SyncStateTextBlock.Text = Strings.Unsynced;
                    break;
                case SyncStates.SyncedToManual:
                    // With a known SyncedTo time the message includes it, shown to whole-unit
                    // precision with zeros removed; otherwise a generic text is used.
                    SyncStateTextBlock.Text = opti.Timing.SyncedTo != null
                        ? Strings.SyncedTo.Localize( opti.Timing.SyncedTo.ToString(Precision.p1_1, removeZero: true) )
                        : Strings.SyncedManually;
                    break;
                case SyncStates.SyncedToImpulse:
                    SyncStateTextBlock.Text = opti.Timing.SyncedTo != null
                        ? Strings.SyncedToImpulse.Localize( opti.Timing.SyncedTo.ToString(Precision.p1_1, removeZero: true) )
                        : Strings.SyncedToAnImpulse;
                    break;
            }
        }

        private void Opti_SettingsChanged( object sender, EventArgs e )
        {
        }


        /// <summary>
        /// Copies every stored setting into its control, which raises those controls' change
        /// events. The flag makes the guarded handlers skip the camera calls. Dispatcher.Invoke is
        /// synchronous, so the flag is cleared only after every assignment has run.
        /// </summary>
        private void RefreshSettings()
        {
            refreshingSettings = true;

            Dispatcher.Invoke
            (
                () =>
                {
                    DigitalGainComboBox.SelectedItem = opti.Settings.Gain;
                    JpegQualityCombobox.SelectedItem = opti.Settings.ImageQuality;
                    OutputFormatCombobox.SelectedItem = opti.Settings.OutputFormat;
                    LinescanRateComboBox.SelectedItem = opti.Settings.LinescanRate;
                    // The slider handler is guarded by the same flag, so setting Value here does
                    // not send the offset back.
                    LineOffsetSlider.Value = opti.Settings.LineOffset;
                    ArrivalComboBox.SelectedItem = opti.Settings.Arrival;
                    BinningCheckBox.IsChecked = opti.Settings.Binning;
                    LinerateDoublingCheckBox.IsChecked = opti.Settings.LinerateDoubling;
                    RotationCombobox.SelectedItem = opti.Settings.Rotation;
                    NoiseReductiongCheckBox.IsChecked = opti.Settings.NoiseReduction;
                    FlickerReductionCheckBox.IsChecked = opti.Settings.FlickerReduction;
                    ImageSharpeningComboBox.SelectedItem = opti.Settings.ImageSharpening;
                    AutoExposureCheckBox.IsChecked = opti.Settings.AutoExposure;
                    BrightnessComboBox.SelectedItem = opti.Settings.Brightness;
                    AutoGainCheckBox.IsChecked = opti.Settings.AutoGain;
                    AutoIrisCheckBox.IsChecked = opti.Settings.AutoIris;
                    AutoShutterCheckBox.IsChecked = opti.Settings.AutoShutter;
                    WtnEnabledCheckBox.IsChecked = opti.Settings.WtnPoweredOn;
                    WtnTeamCombox.SelectedItem = opti.Settings.WtnTeam;
                    WtnPowercombobox.SelectedItem = opti.Settings.WtnPower;
                    MotionDetectionBottomSlider.Value = opti.Settings.MotionDetectionPixelBottom;
                    MotionDetectionTopSlider.Value = opti.Settings.MotionDetectionPixelTop;
                }
            );

            refreshingSettings = false;
        }

        private void OutputFormatCombobox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Programmatic selection during a refresh is ignored; a user change is passed as a
            // callback that opti runs while streaming is stopped.
            if ( !refreshingSettings )
            {
                opti.ApplyWhileStreamingIsStopped( OutputFormatComboBox_ValueChanged, true );
            }
        }

        private void OutputFormatComboBox_ValueChanged()
        {
            // Reads SelectedItem when the callback runs, not when the selection changed.
            opti.SetOutputFormat( (OutputFormats) ( OutputFormatCombobox.SelectedItem ) );
        }

        private void LinescanRateControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                // lastChangeTime is set by most guarded setting handlers here and in the methods
                // below.
                lastChangeTime = DateTime.Now;
                // The rate is read into a local before the lambda is queued, so the deferred call
                // uses the rate selected now even if the selection changes before it runs.
                int linescanRate = (int) ( LinescanRateComboBox.SelectedItem );
                opti.ApplyWhileStreamingIsStopped( () => { opti.SetLinescanRate( linescanRate ); }, true );
            }
        }

        private void JpegQualityControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                opti.SetImageQuality( (int) ( JpegQualityCombobox.SelectedItem ) );
            }
        }

        private void DigitalGainControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                // The gain call carries both the auto gain flag and the manual value, so this
                // handler and AutoGainControl_OnValueChanged send the same pair.
                opti.SetGain( AutoGainCheckBox.IsChecked == true, (int) ( DigitalGainComboBox.SelectedItem ) );
            }
        }

        private void ArrivalControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            // Unlike the other handlers, this one has no refresh guard and writes the arrival
            // straight into the settings object.
            opti.Settings.Arrival = (Arrivals) ( ArrivalComboBox.SelectedItem );
        }

        private void BinningControl_OnValueChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                opti.SetBinning( BinningCheckBox.IsChecked == true );
            }
        }

        private void LinerateDoublingControl_OnValueChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                opti.SetLinerateDoubling( LinerateDoublingCheckBox.IsChecked == true );
            }
        }

        private void ButtonFocusNear_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                // Each button below sends one direction of a lens or head movement over the
                // WebSocket; the bool picks the direction, for example true for far focus and
                // false for near.
                opti.WebSocket.SetFocus( false );
            }
        }

        private void ButtonFocusFar_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetFocus( true );
            }
        }

        private void ButtonIrisBright_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetIris( true );
            }
        }

        private void ButtonIrisDark_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetIris( false );
            }
        }

        private void ButtonZoomWide_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetZoom( false );
            }
        }

        private void ButtonZoomTelephoto_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetZoom( true );
            }
        }

        private void ButtonPanLeft_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetPan( true );
            }
        }

        private void ButtonPanRight_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetPan( false );
            }
        }

        private void ButtonTiltUp_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetTilt( true );
            }
        }

        private void ButtonTiltDown_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetTilt( false );
            }
        }

        private void ButtonRollLeft_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetRoll( true );
            }
        }

        private void ButtonRollRight_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetRoll( false );
            }
        }

        private void ImageSharpeningControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                opti.SetImageSharpening( (int) ( ImageSharpeningComboBox.SelectedItem ) );
            }
        }

        private void NoiseReductionControl_Changed( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetNoiseReduction( NoiseReductiongCheckBox.IsChecked == true );
            }
        }

        private void FlickerReductionControl_Changed( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetFlickerReduction( FlickerReductionCheckBox.IsChecked == true );
            }
        }

        private void WhiteBalanceButton_Click( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.OnePushWhiteBalance();
            }
        }

        private void RotationControl_Changed( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                // Rotation, like the output format, is applied through
                // ApplyWhileStreamingIsStopped with a callback that reads the selection when it
                // runs.
                opti.ApplyWhileStreamingIsStopped( RotationControl_ValueChanged, true );
            }
        }

        private void RotationControl_ValueChanged()
        {
            opti.SetRotation( (Rotations) ( RotationCombobox.SelectedItem ) );
        }

        private void SyncToNextImpulseButton_Click( object sender, RoutedEventArgs e )
        {
            // InputBox returns an empty string on cancel, so the IsNullOrEmpty check also covers a
            // cancelled dialog.
            string result = Microsoft.VisualBasic.Interaction.InputBox( Strings.EnterTimeOfImpulse );

            if ( !string.IsNullOrEmpty( result ) )
            {
                Time t = new Time( result, true );
                opti.Timing.SyncToNextImpulse( t );
            }
        }

        private void SyncToButton_Click( object sender, RoutedEventArgs e )
        {
            string result = Microsoft.VisualBasic.Interaction.InputBox( Strings.EnterTimeOfImpulse );

            if ( !string.IsNullOrEmpty( result ) )
            {
                Time t = new Time( result, true );
                // The pending time is stored before the command is sent, so the line-received
                // handler can show it when the camera answers with SYNC and UpdateSyncState leaves
                // the text alone meanwhile.
                opti.Timing.WaitingForSyncImpulseAt = t;
                // The command carries the time formatted to 1/10000 precision after the ">SYNC "
                // prefix, which is the same layout that Timing_LineSent parses.
                opti.Timing.SendEncapsulated( ">SYNC " + t.ToDaldemexTime( Precision.p1_10000 ) );
            }
        }

        /// <summary>
        /// Detaches the line-received and channel handlers from the timing object, checking opti
        /// and Timing for null because the control can unload before SetOpti has run.
        /// </summary>
        private void Control_OnUnloaded( object sender, RoutedEventArgs e )
        {
            if ( opti != null )
            {
                if ( opti.Timing != null )
                {
                    opti.Timing.LineReceived -= Timing_LineReceived;
                    opti.Timing.TimingEvents.Channel -= Timing_Channel;
                }
            }
        }

        private void SyncNowButton_Click( object sender, RoutedEventArgs e )
        {
            // Syncs to the local clock at the moment of the click, using the same
            // pending-time-then-send order as SyncToButton_Click.
            Time now = Time.FromDateTime( DateTime.Now );
            opti.Timing.WaitingForSyncImpulseAt = now;
            opti.Timing.SendEncapsulated( ">SYNC " + now.ToDaldemexTime( Precision.p1_10000 ) );
        }

        private void BrightnessControl_OnValueChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                lastChangeTime = DateTime.Now;
                opti.SetBrightness( (int) ( BrightnessComboBox.SelectedItem ) );
            }
        }

        /// <summary>
        /// Switching auto gain resends the gain pair and then updates which manual controls are
        /// enabled.
        /// </summary>
        private void AutoGainControl_OnValueChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetGain( AutoGainCheckBox.IsChecked == true, (int) ( DigitalGainComboBox.SelectedItem ) );
                AutoExposureControl_Changed();
            }
        }

        private void AutoIrisControl_OnValueChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetAutoIris( AutoIrisCheckBox.IsChecked == true );
                AutoExposureControl_Changed();
            }
        }

        private void AutoShutterControl_OnValueChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetAutoShutter( AutoShutterCheckBox.IsChecked == true );
            }
        }

        private void AutoExposureControl_Changed( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.SetAutoExposure( AutoExposureCheckBox.IsChecked == true );
                AutoExposureControl_Changed();
            }
        }

        /// <summary>
        /// Enables the manual control only when the matching auto mode is not in effect. The gain
        /// box is disabled only when both auto exposure and auto gain are checked; with exposure
        /// checked and gain unchecked it stays enabled. "!= true" counts an indeterminate (null)
        /// check box as unchecked.
        /// </summary>
        private void AutoExposureControl_Changed()
        {
            AutoExposurePanel.IsEnabled = AutoExposureCheckBox.IsChecked == true;
            DigitalGainComboBox.IsEnabled = AutoExposureCheckBox.IsChecked != true || AutoGainCheckBox.IsChecked != true;
            IrisBrightButton.IsEnabled = AutoExposureCheckBox.IsChecked != true || AutoIrisCheckBox.IsChecked != true;
            IrisDarkButton.IsEnabled = AutoExposureCheckBox.IsChecked != true || AutoIrisCheckBox.IsChecked != true;
        }

        private void ButtonDoAutoFocus_OnClick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetAutoFocusFull();
            }
        }

        private void AutoFocusFastButton_CLick( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.WebSocket.SetAutoFocusFast();
            }
        }

        /// <summary>
        /// The power state is stored in the settings first, because the WTN initialization that is
        /// then awaited runs without arguments.
        /// </summary>
        private async void WtnEnabledCheckBox_OnChanged( object sender, RoutedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                opti.Settings.WtnPoweredOn = WtnEnabledCheckBox.IsChecked == true;
                await opti.Timing.Wtn.Initialize();
            }
        }

        private async void WtnPowerCombobox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                // The new power level is stored before the commands, which are awaited one after
                // another, so each starts only after the previous one completes.
                opti.Settings.WtnPower = (RFPower) ( WtnPowercombobox.SelectedItem );

                await opti.Timing.Wtn.ReceiveFirmwareVersion();
                await opti.Timing.Wtn.SetPower();
                await opti.Timing.Wtn.ReceiveBattery();
                await opti.Timing.Wtn.ReceiveSignalQuaity();
            }
        }

        private async void WtnTeamCombobox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !refreshingSettings )
            {
                // SetTeam takes no argument, so the team must be in the settings before it is
                // awaited.
                opti.Settings.WtnTeam = (Team) ( WtnTeamCombox.SelectedItem );
                await opti.Timing.Wtn.SetTeam();
            }
        }

        /// <summary>
        /// Shared by the per-channel combo boxes: the row's ChannelSettings comes from the
        /// DataContext, and IsLoaded skips selection changes raised while the row is still being
        /// built.
        /// </summary>
        private void ComboBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            ComboBox comboBox = sender as ComboBox;
            ChannelSettings channelSettings = comboBox.DataContext as ChannelSettings;
            if ( comboBox.IsLoaded )
            {
                opti.Timing.SendChannelSettings( channelSettings );
            }
        }

        private void TextBox_OnLostFocus( object sender, RoutedEventArgs e )
        {
            TextBox textBox = sender as TextBox;
            ChannelSettings channelSettings = textBox.DataContext as ChannelSettings;
            if ( textBox.IsLoaded )
            {
                // The current text is pushed into the bound ChannelSettings before sending, so the
                // values sent include this edit.
                textBox.GetBindingExpression( TextBox.TextProperty ).UpdateSource();

                opti.Timing.SendChannelSettings( channelSettings );
            }
        }

        private void TextBox_OnKeyDown( object sender, System.Windows.Input.KeyEventArgs e )
        {
            // Return commits and sends the channel settings at once, without waiting for the text
            // box to lose focus.
            if ( e.Key == System.Windows.Input.Key.Return )
            {
                ( sender as TextBox ).GetBindingExpression( TextBox.TextProperty ).UpdateSource();
                ChannelSettings channelSettings = ( sender as FrameworkElement ).DataContext as ChannelSettings;
                opti.Timing.SendChannelSettings( channelSettings );
            }
        }

        private async void WtnRefreshButton_OnClick( object sender, RoutedEventArgs e )
        {
            await opti.Timing.Wtn.ReadStatus();
        }

        private void BlackReferenceButton_Click( object sender, RoutedEventArgs e )
        {
            // The black reference is set only in linescan mode and only after the user confirms
            // the warning with OK.
            if ( opti.Settings.IsLinescan )
            {
                if ( MessageBox.Show( Strings.SetBlackreferenceWhileLinescanIsActiveMessage, Strings.BlackReference,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning ) == MessageBoxResult.OK )
                {
                    opti.WebSocket.SetBlackReference();
                }
            }
            else
            {
                MessageBox.Show( "This function is only available in linescan mode", "Functionality not available", MessageBoxButton.OK, MessageBoxImage.Error );
            }
        }

        private void LinescanOffset_OnValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if ( !refreshingSettings )
            {
                // ?. is needed because opti is null if the slider raises ValueChanged before
                // SetOpti, and the refresh flag is still false at that time.
                opti?.SetLineOffset( (int) ( LineOffsetSlider.Value ) );
            }
        }

        private void MotionDetectionBottom_OnValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if ( !refreshingSettings )
            {
                opti?.SetMotionDetectionBottom( (int) MotionDetectionBottomSlider.Value );
            }
        }

        private void MotionDetectionTop_OnValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if ( !refreshingSettings )
            {
                opti?.SetMotionDetectionTop( (int) MotionDetectionTopSlider.Value );
            }
        }

        private void ButtonReconnect_OnClick( object sender, RoutedEventArgs e )
        {
            // Reconnect is a plain disconnect followed by connect; with no camera assigned, both
            // calls are skipped.
            opti?.Disconnect();
            opti?.Connect();
        }

        private void ButtonOpenWebSite_OnClick( object sender, RoutedEventArgs e )
        {
            try
            {
                // Opens the camera host in the default browser; any launch failure is caught and
                // ignored so the click has no further effect.
                Process.Start( "http://" + opti?.Settings.Host );
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Fills each per-channel type combo box with every ChannelTypes value when the box is
        /// created.
        /// </summary>
        private void ChannelDescriptionComboBox_OnInitialized( object sender, EventArgs e )
        {
            ComboBox comboBox = sender as ComboBox;

            foreach ( ChannelTypes type in Enum.GetValues( typeof(ChannelTypes) ) )
            {
                comboBox.Items.Add( type );
            }
        }

        private void ButtonCopyInfo_Click( object sender, RoutedEventArgs e )
        {
            // Collects host, MAC, serial number and license string; with no camera assigned, each
            // label is followed by an empty value, because concatenating null gives an empty
            // string.
            List<string> list = new List<string>
            {
                "IP: " + opti?.Settings.Host,
                "MAC: " + opti?.MacAddress,
                "S/N: " + opti?.SerialNumber,
                "Licenses: " + opti?.LicensedFeatures?.LicensesString
            };

            // The four lines are joined with the platform line break, copied to the clipboard and
            // also shown in a message box.
            string s = string.Join( Environment.NewLine, list );
            Clipboard.SetText( s );
            MessageBox.Show( s );
        }

        #endregion
    }
}
