using daldemex_wtn_library;
using NetMQ;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace WebSocketLibrary
{
    // Definition section for common used Constants.
    public class Def
    {
        /// <summary>
        /// Default TcpTimer Port
        /// </summary>
        public const int c_DefTcpTimerPort = 9999;

        /// <summary>
        /// Default Image Port
        /// </summary>
        public const int c_DefImagePort = 8080;

        /// <summary>
        /// ZeroMQ Default Port
        /// </summary>
        public const int c_DefZMQReadPort = 5001;

        /// <summary>
        /// Default Broadcast Port
        /// </summary>
        public const int c_DefBroadcastPort = 3956;


        /// <summary>
        /// Per-NIC Subnet-Broadcast Port
        /// </summary>
        public const int c_DefNICBroadcastPort = 61621;

        // - Kommandoteil

        /// <summary>
        /// Boolean value set command text
        /// </summary>
        public const string c_SetBool = "setBool";
        /// <summary>
        /// Boolean value get command text
        /// </summary>
        public const string c_GetBool = "getBool";

        /// <summary>
        /// Integer value set command text
        /// </summary>
        public const string c_SetInt = "setInt";
        /// <summary>
        /// Integer value get command text
        /// </summary>
        public const string c_GetInt = "getInt";

        /// <summary>
        /// Float value set command text
        /// </summary>
        public const string c_SetFloat = "setFloat";
        /// <summary>
        /// Float value get command text
        /// </summary>
        public const string c_GetFloat = "getFloat";

        /// <summary>
        /// Enum value set command text
        /// </summary>
        public const string c_SetEnum = "setEnum";
        /// <summary>
        /// Enum value get command text
        /// </summary>
        public const string c_GetEnum = "getEnum";

        /// <summary>
        /// String value set command text
        /// </summary>
        public const string c_SetString = "setString";
        /// <summary>
        /// String value get command text
        /// </summary>
        public const string c_GetString = "getString";


        /// <summary>
        /// Information that the execution was carried out
        /// and the system waits to send the next command
        /// </summary>
        public const string c_Cmd_ExecuteCommand = "executeCommand";

        // - Command executes subsection

        /// <summary>
        /// Command starts "RecordStream"
        /// </summary>
        public const string c_Val_RecordStreamStart = "RecordStreamStart";
        /// <summary>
        /// Command stops "RecordStream"
        /// </summary>
        public const string c_Val_RecordStreamStop = "RecordStreamStop";

        /// <summary>
        /// OnePushWhiteBalance Command and kind of a value
        /// </summary>
        public const string c_Val_OnePushWhiteBalance = "OnePushWhiteBalance";


        /// <summary>
        /// Kind of a value as text for the gain
        /// </summary>
        public const string c_Cmd_GainValue = "GainValue";

        /// <summary>
        ///  JPG Compression Quality 1..100
        /// </summary>
        public const string c_Cmd_JPGCompQuality = "JPGCompressionQuality";

        /// <summary>
        /// unit for Brightness or Helligkeit if german.
        /// Many other values with the communication sheet too. (SGRC:7.2)
        /// </summary>
        public const string c_Cmd_ShutterTimeValue = "ShutterTimeValue";

        /// <summary>
        /// if you allow the camera to regulate luminance on its own.
        /// </summary>
        public const string c_Cmd_AutoExposure = "AutoExposure";

        /// <summary>
        /// Enable automatic exposure function
        /// </summary>
        public const string c_Val_AutoExposureON = "ON";

        /// <summary>
        /// Disable automatic exposure function
        /// </summary>
        public const string c_Val_AutoExposureOFF = "OFF";

        /// <summary>
        /// Get the current temperature output of the sensor in Celsius degrees
        /// </summary>
        public const string c_Cmd_EP12Temperature = "DeviceEP12Temperature";

        /// <summary>
        /// Enable/disable gain control flag
        /// Normally True for normal LEVEL procedure
        /// </summary>
        public const string c_Cmd_AutoGain = "AutoGain";


        /// <summary>
        /// Enable/disable iris control flag
        /// </summary>
        public const string c_Cmd_AutoIris = "AutoIris";


        /// <summary>
        /// Enable/disable shutter time control flag
        /// Normally True for normal LEVEL procedure
        /// </summary>
        public const string c_Cmd_AutoShutterTime = "AutoShutterTime";


        /// <summary>
        /// Text 'True' for a SOAP value
        /// </summary>
        public const string c_Val_TrueAsString = "True";


        /// <summary>
        /// Text 'False' for a SOAP value
        /// </summary>
        public const string c_Val_FalseAsString = "False";


        /// <summary>
        /// SOAP command to select camera's input to be used for video output
        /// </summary>
        public const string c_Cmd_SourceSelector = "SourceSelector";


        /// <summary>
        /// SOAP value to select Source0
        /// </summary>
        public const string c_Val_Source0 = "Source0";


        /// <summary>
        /// SOAP command to select the mode for setting camera's trigger
        /// </summary>
        public const string c_Cmd_TriggerMode = "TriggerMode";


        /// <summary>
        /// SOAP value Software
        /// </summary>
        public const string c_Val_Software = "Software";


        /// <summary>
        /// SOAP value Untriggered
        /// </summary>
        public const string c_Val_Untriggered = "Untriggered";


        /// <summary>
        /// SOAP command to select the camera's acquisition mode
        /// </summary>
        public const string c_Cmd_AcquisitionMode = "AcquisitionMode";


        /// <summary>
        /// SOAP value Continuous
        /// </summary>
        public const string c_Val_Continuous = "Continuous";


        /// <summary>
        /// SOAP Command to select the pixel format
        /// </summary>
        public const string c_Cmd_OutputFormat = "OutputFormat";


        /// <summary>
        /// SOAP Value letter box format: 1920 x 1080
        /// </summary>
        public const string c_Val_P1080 = "P1080";

        /// <summary>
        /// SOAP Value
        /// </summary>
        public const string c_Val_LINESCAN_1920 = "LINESCAN_1920";

        /// <summary>
        /// SOAP Value
        /// </summary>
        public const string c_Val_LINESCAN_2016 = "LINESCAN_2016";

        /// <summary>
        /// SOAP Value XGA: 768x1024 rotated
        /// </summary>
        public const string c_Val_XGA_rotated = "XGA_rotated";

        /// <summary>
        /// SOAP Value Letter Box: 2016x360
        /// </summary>
        public const string c_Val_P2016_360 = "P2016_360";


        /// <summary>
        /// SOAP Command for the line scan rate (line frequency)
        /// </summary>
        public const string c_Cmd_LineScanRate = "DALDEMEXLineScanRate";

        /// <summary>
        /// SOAP command to set the level of additional image contour information
        /// </summary>
        public const string c_Cmd_FilterDetailLevel = "FilterDetailLevel";

        /// <summary>
        /// SOAP command to set the saturation value for color sync label
        /// </summary>
        public const string c_Cmd_ColorSaturationValue = "ColorSaturationValue";

        /// <summary>
        /// SOAP command to set kind of packet delay distribution
        /// </summary>
        public const string c_Cmd_GevScpd = "GevSCPD";


        /// <summary>
        /// Kind of a value as text for Brightness
        /// </summary>
        public const string c_Cmd_Brightness = "Brightness";

        /// <summary>
        /// Auto WhiteBalance Kind of a value as text for Einstellungsbeträge
        /// Especially when you want to use contrast enhancements! (SGRC:7.3)
        /// </summary>
        public const string c_Cmd_AutoWhiteBalance = "AutoWhiteBalance";


        /// <summary>
        /// Kind of a value for Einstellungsbeträge for
        /// operations the white is balanced
        /// </summary>
        public const int c_Val_TrueAsNumber = 1;

        /// <summary>
        /// Kind of a value for Einstellungsbeträge for
        /// operations, the white is no longer balanced
        /// </summary>
        public const int c_Val_FalseAsNumber = 0;


        /// <summary>
        /// SOAP command to configure the proprietary black balance behavior on trigger.
        /// This command enables the fast color sync camera to compensate the black level of the color difference signals
        /// Cr, Cb (i.e. the colorless signal part) by a proprietary black balance controller.
        /// </summary>
        public const string c_Cmd_DALDEMEXTriggerBlackBalance = "DALDEMEXTriggerBlackBalance";


        /// <summary>
        /// SOAP command to set camera's rotation and mirroring mode
        /// </summary>
        public const string c_Cmd_RotateMirror = "DALDEMEXRotateMirror";


        /// <summary>
        /// SOAP value Normal
        /// </summary>
        public const string c_Val_Normal = "Normal";


        /// <summary>
        /// SOAP value Rotate
        /// </summary>
        public const string c_Val_Rotate = "Rotate";


        /// <summary>
        /// SOAP value Mirror
        /// </summary>
        public const string c_Val_Mirror = "Mirror";


        /// <summary>
        /// SOAP value RotateMirror
        /// </summary>
        public const string c_Val_RotateMirror = "RotateMirror";


        /// <summary>
        /// SOAP command to select the enhancement gamma characteristics curve
        /// The gamma value of the camera is 2.2 by default.
        /// </summary>
        public const string c_Cmd_Gamma = "Gamma";


        /// <summary>
        /// SOAP value for gamma 2.2
        /// </summary>
        public const string c_Val_Gamma2_2 = "Gamma2_2";


        /// <summary>
        /// SOAP value for gamma 2.0
        /// </summary>
        public const string c_Val_Gamma2_0 = "Gamma2_0";


        /// <summary>
        /// SOAP value for gamma 1.8
        /// </summary>
        public const string c_Val_Gamma1_8 = "Gamma1_8";


        /// <summary>
        /// SOAP value for gamma 1.55
        /// </summary>
        public const string c_Val_Gamma1_55 = "Gamma1_55";


        /// <summary>
        /// SOAP value for enhancement gamma characteristics with higher contrast
        /// </summary>
        public const string c_Val_HighContrast = "HighContrast";


        /// <summary>
        /// SOAP value Off
        /// </summary>
        public const string c_Val_Off = "Off";


        /// <summary>
        /// SOAP command to configure camera lens zoom speed
        /// </summary>
        public const string c_Cmd_ZoomSpeed = "DALDEMEXZoomSpeed";


        /// <summary>
        /// SOAP command to configure camera lens focus speed
        /// </summary>
        public const string c_Cmd_FocusSpeed = "DALDEMEXFocusSpeed";


        /// <summary>
        /// SOAP command to configure camera lens iris speed
        /// </summary>
        public const string c_Cmd_IrisSpeed = "DALDEMEXIrisSpeed";


        /// <summary>
        /// SOAP command to configure camera mounting rolling speed
        /// </summary>
        public const string c_Cmd_RollSpeed = "DALDEMEXRollSpeed";


        /// <summary>
        /// SOAP command to configure camera mounting tilting speed
        /// </summary>
        public const string c_Cmd_TiltSpeed = "DALDEMEXTiltSpeed";


        /// <summary>
        /// SOAP command to configure camera mounting panning speed
        /// </summary>
        public const string c_Cmd_PanSpeed = "DALDEMEXPanSpeed";


        /// <summary>
        /// SOAP command to configure 2x2, 4x4 or 8x8 binning (enabling electrical windscreen de-icing)
        /// Camera resolution depends on selected video format (video format AREA_PAL, for example)
        /// and on selected "Ignore vertical noise" option.
        /// </summary>
        public const string c_Cmd_Binning = "DALDEMEXSpecialBinning";


        /// <summary>
        /// SOAP command to configure camera line rate doubling
        /// (e.g. for slow motion recording without flickering caused by fluorescent lamps or other external light sources)
        /// </summary>
        public const string c_Cmd_FlickerReduction = "DALDEMEXSpecialFlickerReduction";


        /// <summary>
        /// SOAP command to configure camera line rate doubling
        /// (e.g. 50 Hz PAL to 100 Hz PAL)
        /// </summary>
        public const string c_Cmd_LineRateDoubling = "DALDEMEXSpecialLineRateDoubling";


        /// <summary>
        /// SOAP command to switch on/off the camera's noise reduction system
        /// </summary>
        public const string c_Cmd_NoiseReduction = "DALDEMEXSpecialNoiseReduction";


        /// <summary>
        /// SOAP command to set camera's image interval time
        /// </summary>
        public const string c_Cmd_ImageInterval = "DALDEMEXImageInterval";


        /// <summary>
        /// SOAP command to enables stream time offset addition at the stream output
        /// </summary>
        public const string c_Cmd_StreamTimeOffset = "DALDEMEXStreamTimeOffset";


        /// <summary>
        /// SOAP command to start the Auto Focus procedure
        /// </summary>
        public const string c_Cmd_AutoFocusStartFast = "DALDEMEXAutoFocusStartFast";


        /// <summary>
        /// SOAP command to start the Auto Focus procedure
        /// </summary>
        public const string c_Cmd_AutoFocusStartFull = "DALDEMEXAutoFocusStartFull";


        /// <summary>
        ///  SOAP command to set the camera name
        /// </summary>
        public const string c_Cmd_DeviceUserDefinedName = "DeviceUserDefinedName";


        /// <summary>
        /// SOAP command to set current camera's FPGA firmware version
        /// </summary>
        public const string c_Cmd_DeviceFPGAVersion = "DeviceFPGAVersion";


        /// <summary>
        /// SOAP command to switch on/off the camera's automatic motion detection system
        /// </summary>
        public const string c_Cmd_MotionDetection = "DALDEMEXMotionDetection";


        /// <summary>
        /// SOAP command to set the motion detection start time
        /// </summary>
        public const string c_Cmd_MotionDetectionStartTime = "DALDEMEXMotionDetectionStartTime";


        /// <summary>
        /// SOAP command to set the motion detection stop time
        /// </summary>
        public const string c_Cmd_MotionDetectionStopTime = "DALDEMEXMotionDetectionStopTime";


        /// <summary>
        /// SOAP command to get the number of currently existing GVCP connections to the device
        /// </summary>
        public const string c_Cmd_DeviceCurrentGVCPConnections = "DeviceCurrentGVCPConnections";


        /// <summary>
        /// SOAP command to get current WiFi password
        /// </summary>
        public const string c_Cmd_WifiPassword = "WifiPassword";


        /// <summary>
        /// SOAP command for setting the VerschiebenderZeileileneVersatzes
        /// </summary>
        public const string c_Cmd_FinishLineOffset = "DALDEMEXLineOffset";


        /// <summary>
        /// Largest and most positive supported VerschiebenderZeileileneVersatzes
        /// </summary>
        public const int c_Val_LineOffset_Max = 540;


        /// <summary>
        /// Smallest and most negative supported VerschiebenderZeileileneVersatzes
        /// </summary>
        public const int c_Val_LineOffset_Min = -540;


        /// <summary>
        ///  VerschiebenderZeileileneVersatzes step size between two minimal increments
        /// </summary>
        public const int c_Val_LineOffset_Inc = 2;

        /// <summary>
        /// MaxMzGh in db
        /// </summary>
        public const int c_Val_MaxMzGhValue = 100;

        /// <summary>
        /// ZeroMzGh in db
        /// </summary>
        public const int c_Val_ZeroMzGhValue = 0;

        /// <summary>
        /// MinMzGh in db
        /// </summary>
        public const int c_Val_MinMzGhValue = (-100);


        /// <summary>
        /// Maximal letter count of a user cam
        /// </summary>
        public const int c_Val_UserCamName_Max = 15;



        /// <summary>
        /// Gev Current IP Configuration DHCP
        /// </summary>
        public const string c_Cmd_GevCurrentIPConfigurationDHCP = "GevCurrentIPConfigurationDHCP";

        /// <summary>
        /// Gev Current IP Configuration Persistent IP
        /// </summary>
        public const string c_Cmd_GevCurrentIPConfigurationPersistentIP = "GevCurrentIPConfigurationPersistentIP";

        /// <summary>
        /// Gev Current IP Address
        /// </summary>
        public const string c_Cmd_GevCurrentIPAddress = "GevCurrentIPAddress";

        /// <summary>
        /// Gev Persistent IP Address
        /// </summary>
        public const string c_Cmd_GevPersistentIPAddress = "GevPersistentIPAddress";

        /// <summary>
        /// Gev Persistent Subnet Mask
        /// </summary>
        public const string c_Cmd_GevPersistentSubnetMask = "GevPersistentSubnetMask";

        /// <summary>
        /// Gev Persistent Default Gateway
        /// </summary>
        public const string c_Cmd_GevPersistentDefaultGateway = "GevPersistentDefaultGateway";

        /// <summary>
        /// Gev Persistent DNS
        /// </summary>
        public const string c_Cmd_GevPersistentDNS = "GevPersistentDNS";

        /// <summary>
        /// TimerModuleConnectionStatus
        /// </summary>
        public const string c_Cmd_DALDEMEXTimermoduleConnectionStatus = "DALDEMEXTimermoduleConnectionStatus";


        /// <summary>
        /// Command to execute a reset
        /// </summary>
        public const string c_Cmd_Reset = "reset";

        /// <summary>
        /// Command not supported
        /// </summary>
        public const string c_Cmd_NotSupported = "NotSupported";

        /// <summary>
        /// Extension for JPEG files as three characters with the dot
        /// </summary>
        public const string c_ExtJpeg = ".jpg";

        /// <summary>
        /// Text for the web socket uri to the Gigecontroller
        /// </summary>
        public const string c_strUriWIPGige = "ws://{0}:9980/gige";


        /// <summary>
        /// Text for the web socket uri to the systemcontroller
        /// </summary>
        public const string c_strUriWIPSystem = "ws://{0}:9980/system";


        /// <summary>
        /// Start of image high byte index.
        /// </summary>
        public const int c_SOI_HB = (0);

        /// <summary>
        /// Start of image low byte index.
        /// </summary>
        public const int c_SOI_LB = (1);

        /// <summary>
        /// Start of image index into uchar offset in steps of 2 bytes.
        /// </summary>
        public const int c_SOI_OFFSET = (c_SOI_LB + 1);

        /// <summary>
        /// Start of APP0 Header index offset into uchar offset.
        /// </summary>
        public const int c_APP_OFFSET = (c_SOI_LB + 1);

        /// <summary>
        /// Start of image high byte index value.
        /// </summary>
        public const int c_SOI_HB_ID = (0xFF);

        /// <summary>
        /// Start of image low byte index value.
        /// </summary>
        public const int c_SOI_LB_ID = (0xD8);

        /// <summary>
        /// 0: 0 APP0 Header.
        /// </summary>
        public const int d3_APP0_HB = (0);

        /// <summary>
        /// 1 APP0 Header.
        /// </summary>
        public const int d3_APP0_LB = (1);

        /// <summary>
        /// High byte character length of the APP0 Header APP0 second 2 bytes.
        /// </summary>
        public const int d3_A0LEN_HB = (2);

        /// <summary>
        /// Low byte character length of the APP0 Header APP0 second 2 bytes.
        /// </summary>
        public const int d3_A0LEN_LB = (3);

        /// <summary>
        /// B3 JPEG image length as unsigned 32 bits byte by byte
        /// MsbByte byte order for jpeg source message
        /// index d3_A0LEN_LB+1
        /// </summary>
        public const int d3_JPEG_LEN_B3 = (4);

        /// <summary>
        /// B2 JPEG image length as unsigned 32 bits byte by byte
        /// </summary>
        public const int d3_JPEG_LEN_B2 = (5);

        /// <summary>
        /// B1 JPEG image length as unsigned 32 bits byte by byte
        /// </summary>
        public const int d3_JPEG_LEN_B1 = (6);

        /// <summary>
        /// B0 JPEG image length as unsigned 32 bits byte by byte
        /// LsByte byte order for jpeg destination message
        /// </summary>
        public const int d3_JPEG_LEN_B0 = (7);

        /// <summary>
        /// Header variation 0xFF
        /// </summary>
        public const byte c_0xFF = (0xFF);

        /// <summary>
        /// Header variation 0xE1
        /// </summary>
        public const byte c_0xE1 = (0xE1);

        /// <summary>
        ///  0 APP1 Header:  0xFF
        /// </summary>
        public const int d3_APP1_HB = (0);

        /// <summary>
        ///  1 APP1 Header:  0xE1
        /// </summary>
        public const int d3_APP1_LB = (1);

        /// <summary>
        /// High byte character length of the APP0 Header APP1 second 2 bytes.
        /// </summary>
        public const int d3_A1LEN_HB = (2);

        /// <summary>
        /// Low byte character length of the APP0 Header APP1 second 2 bytes.
        /// </summary>
        public const int d3_A1LEN_LB = (3);

        /// <summary>
        /// 8 byte 4 to 11 TimeStamp value. Dt32WtSec MSB counting first. in us.
        /// </summary>
        public const int d3_TimeStamp = (4);

        /// <summary>
        /// 1 byte 12 VersionNumber.
        /// </summary>
        public const int d3_VersionID = (12);

        /// <summary>
        /// 4 byte 13 to 16 current exposure time as 1/100.
        /// </summary>
        public const int d3_ExposureTime = (13);

        /// <summary>
        /// 1 byte 17 current  gain as 1/8.
        /// </summary>
        public const int d3_Gain = (17);

        /// <summary>
        /// 2 byte 18 to 19 current line rate.
        /// Lines per second.
        /// </summary>
        public const int d3_LineRate = (18);

        /// <summary>
        /// value of the current rotation.
        /// </summary>
        public const int d3_Rotation = (20);

        /// <summary>
        /// value of the current mirroring.
        /// </summary>
        public const int d3_Mirroring = (21);

        /// <summary>
        /// 2 byte 22 to 23 frame counter, from 0 to 65535
        /// </summary>
        public const int d3_FrameCount = (22);

        /// <summary>
        /// 0.0.0.0 IP address
        /// </summary>
        public const string c_ZeroAddress = "0.0.0.0";

        /// <summary>
        /// 192.168.0.0 lower range private network
        /// </summary>
        public const string c_PrivateNetworkLower = "192.168.0.0";

        /// <summary>
        /// 192.168.255.255 upper range private network
        /// </summary>
        public const string c_PrivateNetworkUpper = "192.168.255.255";

        /// <summary>
        /// 169.254.0.0 lower range link local address
        /// </summary>
        public const string c_LinkLocalAddressLower = "169.254.0.0";

        /// <summary>
        /// 169.254.255.255 upper range link local address
        /// </summary>
        public const string c_LinkLocalAddressUpper = "169.254.255.255";

        /// <summary>
        /// 10.12.0.0 lower range class a private address
        /// </summary>
        public const string c_ClassAPrivateAddressLower = "10.12.0.0";
        /// <summary>
        /// 10.12.255.255 upper range class a private address
        /// </summary>
        public const string c_ClassAPrivateAddressUpper = "10.12.255.255";

        /// <summary>
        /// 255.255.255.255 broadcast address
        /// </summary>
        public const string c_BroadcastAddress = "255.255.255.255";

        /// <summary>
        /// IP address of a wireless camera
        /// </summary>
        public const string c_WirelessCamAddress = "192.168.100.1";
    }

    /// <summary>
    /// Byte codes, lengths, indices and texts of the PC/timer serial protocol.
    /// </summary>
    public class Tm
    {
        // commands (MCU->PC):
        public const byte c_C0 = 0x30;       // new ip address has been set 
        /// <summary>
        /// MCU-to-PC status codes are the ASCII digits '0', '1', '2'.
        /// </summary>
        public const byte c_C1 = 0x31;       // I thought I was restarting but it never came
        public const byte c_C2 = 0x32;       // SPI starts up again


        // Values from C# to C++ 
        public const byte c_VC1 = (byte)'A';       // VC1 is on, other channels in VCA are switched off

        /// <summary>
        /// Laser type prefixes in timer messages.
        /// </summary>
        public const string c_V = "V";        // Message is about V laser (old wtn: V1..V4)
        public const string c_M = "M";        // Message is about M laser (old wtn: M1..M4)

        /// <summary>
        /// Channel states; 0 is not among them.
        /// </summary>
        public const int c_ChanEnabled = 1;   // channel got valid event
        public const int c_ChanOFF = 2;       // channel has not been triggered
        public const int c_ChanBlocked = 3;   // channel too big

        public const byte c_Zero = 0x00;       // byte code for zero (null-byte) (see serial commands)
        public const byte c_CR = 0x0D;       // byte code for carriage return (see serial commands (at proto, but this is an PC<->Timer-Protocol))
        public const byte c_Space = 0x20;       // byte code for space (see serial commands (at proto, but this is an PC<->Timer-Protocol))
        public const byte c_Slash = 0x2F;       // byte code for slash (see serial commands (at proto, but this is an PC<->Timer-Protocol))
        public const byte c_ws = 0x20;       // byte code for whitespace (see serial commands)
        public const byte c_qm = 0x3F;       // byte code for questionmark (see serial commands)
        public const byte c_b = 0x62;       // byte code for 'b' (see serial commands)
        public const byte c_c = 0x63;       // byte code for 'c' (see serial commands)
        public const byte c_t = 0x74;       // byte code for 't' (see serial commands)

        /// <summary>
        /// Same byte value as c_ws and c_Space; c_Deactivate matches c_Slash.
        /// </summary>
        public const byte c_Activate = 0x20;       // (aka c_ws) byte code for activating a channel (see serial commands SETTIMEREVENTNOTIFY)
        public const byte c_Deactivate = 0x2F;       // (aka c_Slash) byte code for deactivating a channel (see serial commands SETTIMEREVENTNOTIFY)

        public const int c_LenPhotocellMsg = 28;

        /// <summary>
        /// Fixed message lengths used to recognise timer messages by size.
        /// </summary>
        public const int c_Len09Msg = 9;         // len of PRAT2<SP>SET2<SP>TIMERS<SP>NOTIFY<SP><Slash><CR> or <CR>PRAT2 TED NEEDS INITIALISING<CR>
        public const int c_Len10Msg = 10;        // len of <Slash>s0<CR> or <CR>OFF!<CR>
        public const int c_Len11Msg = 11;        // len of any message with 11 characters
        public const int c_Len12Msg = 12;        // len of PRAT2<SP>SET2<SP>TIMERS<SP>NOTIFY<SP><Activate><SP><CR>
        public const int c_Len20Msg = 20;        // len of <CR>v1 0 1C2D68C6    20/07/12    20:18:50:65<CR>
        public const int c_Len21Msg = 21;        // len of <CR>v1 1 1C2D68C6    20/07/12    20:18:50:65<CR><Zero>

        /// <summary>
        /// In a 28-byte photocell message the last two bytes are &lt;CR&gt; at index 26 and
        /// &lt;Zero&gt; at 27.
        /// </summary>
        public const int c_IndexCR = 26;        // index of the last <CR> in string with 28 characters
        public const int c_IndexZero = 27;      // index of the last byte (<Zero>) in string with 28 characters

        public const int c_IdxZero = 0;      // index of the Zero in the buffer <Zero><CR>v0 0 5D5AC9B1 23/09/14 15:31:29.13<CR>
        /// <summary>
        /// In the shown sample frame &lt;Zero&gt;&lt;CR&gt;v0 0 ..., index 7 holds the channel
        /// digit and index 8 the slope digit.
        /// </summary>
        public const int c_IdxChanID = 7;     // index of the channelID inside the buffer
        public const int c_IdxChanSlope = 8;     // index of the channelSlope inside the buffer

        public const string c_SignatureNSF = "NSF";
        /// <summary>
        /// Must equal the length of c_SignatureNSF.
        /// </summary>
        public const int c_LengthSigNSF = 3;

        public const string c_SignatureKAMU = "KAMU";
        /// <summary>
        /// Must equal the length of c_SignatureKAMU.
        /// </summary>
        public const int c_LengthSigKAMU = 4;

        public const bool c_bAllowingTrailingZeros = false;
        public const bool c_bRemoveTrailingZeros = true;

        /// <summary>
        /// Rounding modes, numbered 0..3.
        /// </summary>
        public const int c_RR0_Cut = 0;
        public const int c_RR1_Up = 1;
        public const int c_RR2_Round = 2;
        public const int c_RR3_IAAF = 3;

        /// <summary>
        /// Precision as the power of ten of the divisor: 0 is 1/1, 4 is 1/10000.
        /// </summary>
        public const int c_P0_1_Over_1 = 0;
        public const int c_P1_1_Over_10 = 1;
        public const int c_P2_1_Over_100 = 2;
        public const int c_P3_1_Over_1000 = 3;
        public const int c_P4_1_Over_10000 = 4;

        /// <summary>
        /// One day in microseconds: 24 * 3600 * 1,000,000 = 86,400,000,000.
        /// </summary>
        public const long c_MaxTimeInMicroSec = 86400000000;
        public const double c_OneSecondInMicroSec = 1000000.0;

        // Sync states
        public const string c_SYNCSTATE = "SYNCSTATE:";
        /// <summary>
        /// Values for the number that follows c_SYNCSTATE in a sync state message.
        /// </summary>
        public const int c_NotSYNC = 0;
        public const int c_SYNA = 1;
        public const int c_SYNM = 2;

        #region Parameter for the evaluation board.

        public const string c_RS485MODE = "RS485MODE";
        public const string c_WTN_ON = "WTN1";  // enable WTN fifo protokol
        public const string c_WTN_OFF = "WTN0"; // disable WTN fifo protokol

        public const string c_PortAlreadyInUse = "Port already in use";
        public const string c_M_OPTIc3INIT = "OPTIc3INIT";

        public const string c_M_LogPrefix = "LOG:";
        /// <summary>
        /// Must equal the length of c_M_LogPrefix, "LOG:" is 4 characters.
        /// </summary>
        public const int c_LogPrefixLen = 4;

        public const int c_InvalidID = -1;

        public const byte c_WTN_C0 = 0x00;
        public const byte c_WTN_C1 = 0x01;
        public const byte c_WTN_C2 = 0x02;

        // receive wtn protocol
        public const int c_WTN_MIN_DELAY = 100;//micro seconds
        /// <summary>
        /// Frame delimiters for the WTN receive protocol; c_WTN_SOH has the same value as c_WTN_C1.
        /// </summary>
        public const byte c_WTN_SOH = 0x01;   // start of header
        public const byte c_WTN_EOH = 0x04;   // end of header

        #endregion

    }

    // Provides the conversion of the image data
    public class WsImageConverter
    {
        static string m_strLastException;
        /// <summary>
        /// Static, shared by every WsImageConverter instance.
        /// </summary>
        static IWsDebugMessages m_hIWsDebugMessages;

        /// <summary>
        /// Assigning a non-null text also logs it, through the registered debug sink if any,
        /// otherwise through HLib.DebugWriteLine; assigning null only clears it. Being static, the
        /// last error is shared by all instances and threads.
        /// </summary>
        public static string PropLastException
        {
            get
            {
                return m_strLastException;
            }

            set
            {
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    string strX = HLib.SaveFormat("WsImageConverter Exception = {0}", m_strLastException);
                    if (m_hIWsDebugMessages != null)
                        m_hIWsDebugMessages.IWsNewDebugMessages(strX);
                    else
                        HLib.DebugWriteLine(strX);
                }
            }
        }

        /// <summary>
        /// Formats through HLib.SaveFormat and routes to the registered sink, falling back to debug
        /// output.
        /// </summary>
        public static void WarningMessage(string format, params object[] args)
        {
            string str = HLib.SaveFormat(format, args);
            string strX = HLib.SaveFormat("WsImageConverter WarningMessage: {0}", str);
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strX);
            else
                HLib.DebugWriteLine(strX);
        }


        public static void InfoMessage(string format, params object[] args)
        {
            string str = HLib.SaveFormat(format, args);
            string strX = HLib.SaveFormat("WsImageConverter info: {0}", str);
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strX);
            else
                HLib.DebugWriteLine(strX);
        }


        public WsImageConverter()
        {
        }

        /// <summary>
        /// The sink is stored in a static field, so registering through any instance replaces it
        /// for all converters.
        /// </summary>
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }


        /// <summary>
        /// Decodes the first nLength bytes of byImage; returns null and records the exception text
        /// when the range is invalid or the bytes are not a decodable image.
        /// </summary>
        public Image FillInToMemoryStream(int nLength, byte[] byImage)
        {
            MemoryStream ms = null;
            Image img = null;
            try
            {
                ms = new MemoryStream(byImage, 0, nLength);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentNullException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (ms != null)
            {
                try
                {
                    img = Image.FromStream(ms);
                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                // there is no ms.Close();
            }
            return img;
        }

        /// <summary>
        /// Returns null for a null array or undecodable data; the stream is kept open for the same
        /// reason as in FillInToMemoryStream.
        /// </summary>
        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            MemoryStream ms = null;
            Image returnImage = null;
            if (byteArrayIn != null)
            {
                try
                {
                    ms = new MemoryStream(byteArrayIn);
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (ms != null)
                {
                    try
                    {
                        returnImage = Image.FromStream(ms);
                    }
                    catch (ArgumentException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
            return returnImage;
        }

        /// <summary>
        /// Copies the image into a new Bitmap; returns null for a null image or on failure, and the
        /// caller owns and must dispose the result.
        /// </summary>
        public static Bitmap ConvertImage2Bitmap(Image imageIn)
        {
            Bitmap bitmap = null;
            if (imageIn != null)
            {
                try
                {
                    bitmap = new Bitmap(imageIn);
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Fills hJpegHdr in place from the embedded APP1 block and returns the same instance; on a
        /// null header, a null array, nBytesReceived &lt;= 0, a wrong SOI marker or a second
        /// segment that is not 0xFF 0xE1, the header comes back unchanged. nBytesReceived is only
        /// checked for &gt; 0 and does not bound the reads.
        /// </summary>
        public static JPEG_HDR_C NewExtractTheTimeStamp(ref JPEG_HDR_C hJpegHdr,
                                                                int nBytesReceived, byte[] byJpegArray)
        {
            if ((hJpegHdr != null) && (byJpegArray != null) && (nBytesReceived > 0))
            {
                try
                {
                    byte bySOIHB = byJpegArray[Def.c_SOI_HB];
                    byte bySOILB = byJpegArray[Def.c_SOI_LB];
                    if ((bySOIHB == Def.c_SOI_HB_ID) && (bySOILB == Def.c_SOI_LB_ID))
                    {
                        // Start of image is ok.
                        short sA0LEN = GetInt16BE(byJpegArray, (Def.c_SOI_OFFSET + Def.d3_A0LEN_HB));
                        // Reads the four length bytes that follow the APP0 length field; the
                        // result is not used further in this method, so changing it has no effect
                        // on the returned header.
                        int nJpegLength = GetInt32BE(byJpegArray, (Def.c_SOI_OFFSET + Def.d3_JPEG_LEN_B3));
                        // This is the length of the first APP header 
                        int nAppOffset = (Def.c_SOI_OFFSET + Def.d3_A0LEN_HB + sA0LEN);

                        // These bytes are read but not used; the reads still throw and stop
                        // parsing if the offset is past the array end.
                        byte by0 = byJpegArray[nAppOffset + (0)];
                        byte by1 = byJpegArray[nAppOffset + (1)];
                        byte by2 = byJpegArray[nAppOffset + (2)];
                        byte by3 = byJpegArray[nAppOffset + (3)];

                        // Next appX handling.
                        // Load the length information of the appheader
                        short sA1LEN = GetInt16BE(byJpegArray, (nAppOffset + 2));
                        // Offset of the second APP segment marker. Example: with SOI at 0..1, APP0
                        // length at 4..5 and sA0LEN = 16, nAppOffset = 2 + 2 + 16 = 20; if the
                        // segment at 20 has length 30 at 22..23, nApp1Len = 20 + 2 + 30 = 52.
                        int nApp1Len = (nAppOffset + 2 + sA1LEN);

                        // Despite their names, these are the marker bytes of the second segment,
                        // compared against 0xFF 0xE1 below.
                        byte by3LenA1HB = byJpegArray[nApp1Len + (0)];
                        byte by4LenA1LB = byJpegArray[nApp1Len + (1)];
                        // Not used; the version byte that is actually parsed comes from offset 12
                        // inside the APP1 block.
                        byte by5VersionID = byJpegArray[nApp1Len + (2)];
                        byte by6 = byJpegArray[nApp1Len + (3)];


                        // Only an APP1 marker (0xFF 0xE1) at the computed offset is parsed; any
                        // other segment order leaves the header untouched.
                        if ((by3LenA1HB == Def.c_0xFF) && (by4LenA1LB == Def.c_0xE1))
                        {
                            // From here we will find the APP1 header and we try to extract the timestamp 
                            // and all other informations.
                            // Next value is TimeStamp.
                            Int64 n64TimeStamp = BitConverter.ToInt64(byJpegArray, (nApp1Len + 4));
                            byte byVersionID = byJpegArray[nApp1Len + (12)];
                            Int32 n32ExposureTime = BitConverter.ToInt32(byJpegArray, (nApp1Len + 13));
                            byte byCurrentGain = byJpegArray[nApp1Len + (17)];

                            Int16 n16LineRate = BitConverter.ToInt16(byJpegArray, (nApp1Len + 18));
                            byte byRotation = byJpegArray[nApp1Len + (20)];
                            byte byMirroring = byJpegArray[nApp1Len + (21)];
                            // The frame counter is two bytes at 22..23.
                            Int32 n32FrameCount = BitConverter.ToUInt16(byJpegArray, (nApp1Len + 22));

                            // Write to the result class.
                            hJpegHdr.n32FrameCount = n32FrameCount;
                            // The same integer timestamp is stored both as integer and as floating
                            // value; a double keeps the exact value only up to 2^53.
                            hJpegHdr.n64TimeStamp = n64TimeStamp;
                            hJpegHdr.db64TimeStamp = n64TimeStamp;
                            // A line rate with the top bit set is read as negative; it is clamped
                            // to zero and a warning is logged so callers never see a negative
                            // rate.
                            if (n16LineRate < 0)
                            {
                                // illegal value -> Limit to zero
                                WsImageConverter.WarningMessage("WsImageConverter::NewExtractTheTimeStamp n16LineRate={0} forced to zero", n16LineRate);
                                n16LineRate = 0;
                            }
                            hJpegHdr.n16LineRate = n16LineRate;


                        }   // End of if for the correct APP1 header.

                    }   // End of if for the correct SOI header.

                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }   // End of if for the header classes are not null.
            return hJpegHdr;
        }

        /// <summary>
        /// Extract from a big endian byte order the first value to a 16 bits value.
        /// Must reversed because a big endian has the high byte right and the low
        /// byte must placed left.
        /// The byte array must at least the source to nOffset + 2 count of bytes.
        /// </summary>
        /// <param name="byJpegArray">Byte order element 0 is the lsb.</param>
        /// <param name="nOffset">Index for the first byte.</param>
        /// <returns>16 bits integer value.</returns>
        public static Int16 GetInt16BE(byte[] byJpegArray, int nOffset)
        {
            Int16 s16Result = 0;
            // GetSubArray returns the bytes already reversed, so converting on a little-endian
            // machine gives the big-endian value. Example: bytes 0x00 0x10 at nOffset give 16.
            byte[] byValue2ParseLE16 = GetSubArray(byJpegArray, nOffset, 2);
            if (byValue2ParseLE16 != null)
            {
                try
                {
                    s16Result = BitConverter.ToInt16(byValue2ParseLE16, 0);
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }   // End of if value is not null.
            // Returns 0 when the array is null or the range is outside the buffer, and records the
            // exception text; callers cannot tell this apart from a real zero.
            return s16Result;
        }


        /// <summary>
        /// Extract from a big endian byte order the first value to a 32 bits value.
        /// Must reversed because a big endian has the high byte right and the low
        /// byte must placed left.
        /// The byte array must at least the source to nOffset + 4 count of bytes.
        /// </summary>
        /// <param name="byJpegArray">Byte order element 0 is the lsb.</param>
        /// <param name="nOffset">Index for the first byte.</param>
        /// <returns>32 bits integer value.</returns>
        public static Int32 GetInt32BE(byte[] byJpegArray, int nOffset)
        {
            Int32 n32Result = 0;
            byte[] byValue2Parse32 = GetSubArray(byJpegArray, nOffset, 4);
            if (byValue2Parse32 != null)
            {
                try
                {
                    n32Result = BitConverter.ToInt32(byValue2Parse32, 0);
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }   // End of if value is not null.
            // Returns 0 on a null array or an out-of-range offset, the same as a real zero value.
            return n32Result;
        }


        /// <summary>
        /// Extract a byte array from a buffer.
        /// But the byte order is reversed from big endian to little-endian.
        /// </summary>
        /// <param name="byJpegArray">Source buffer.</param>
        /// <param name="nOffset">Index for the first target.</param>
        /// <param name="nSize">Size of the target buffer.</param>
        /// <returns>Byte order reversed.</returns>
        public static byte[] GetSubArray(byte[] byJpegArray, int nOffset, int nSize)
        {
            byte[] byNewArray = null;
            if ((byJpegArray != null) && (nSize > 0))
            {
                try
                {
                    byNewArray = new byte[nSize];
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (byNewArray != null)
                {
                    // No exceptions till here.
                    try
                    {
                        Array.Copy(byJpegArray, nOffset, byNewArray, 0, nSize);
                        // Reversal turns big-endian wire order into the little-endian order
                        // BitConverter expects on .NET Framework x86/x64.
                        Array.Reverse(byNewArray);
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
            return byNewArray;
        }

    }


}
