/*
 * Checks for a hardware licence dongle and for licences announced by other machines on the LAN,
 * and reacts when neither covers the required product bits. NativeMethods picks the 32-bit or
 * 64-bit exports of the native dongle library once, based on process pointer size. The nested
 * LicenseChecker builds on it to read, decrypt and interpret dongle memory. Every LicenseValidator
 * constructor opens a UDP listener and broadcast sender on port 3354, may add a licence menu item,
 * starts a 30-second timer and runs a first CheckLicense. Each check updates hasLicense and the
 * menu item, raises LicenseText on state changes, and after more than maxRetries consecutive
 * failures can end the process.
 */
using evdaro.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using evdaro.Dongle.Properties;
using Menu = System.Windows.Controls.Menu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace evdaro.Dongle
{
    /// <summary>
    /// Each wrapper method forwards its arguments unchanged to the 32-bit or the 64-bit import of
    /// the same entry point. Because DllImport resolves a library on first call, only the library
    /// matching the process bitness has to load.
    /// </summary>
    internal class NativeMethods {
        /// <summary>
        /// Set once in the static constructor and only read afterwards, so every wrapper takes the
        /// same branch for the life of the process.
        /// </summary>
        private static bool is64Bit;

        [DllImport("MATRIX32.DLL", EntryPoint = "Init_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Init_MatrixAPI();
        
        [DllImport("MATRIX64.DLL", EntryPoint = "Init_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Init_MatrixAPI();

        [DllImport("MATRIX32.DLL", EntryPoint = "Release_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Release_MatrixAPI();

        [DllImport("MATRIX64.DLL", EntryPoint = "Release_MatrixAPI", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Release_MatrixAPI();

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_Version", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int32 Dongle_Version(Int16 Dummy, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_Version", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int32 x64Dongle_Version(Int16 Dummy, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_MemSize", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_MemSize(Int16 Dummy, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_MemSize", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_MemSize(Int16 Dummy, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_Count", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_Count(Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_Count", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_Count(Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadSerNr", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int32 Dongle_ReadSerNr(Int32 p0, Int16 p1, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadSerNr", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int32 x64Dongle_ReadSerNr(Int32 p0, Int16 p1, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_ReadData( Int32 p0,  ref Int32 p1, Int16 Count, Int16 p3, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_ReadData( Int32 p0,  ref Int32 p1, Int16 Count, Int16 p3 , Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_WriteData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_WriteData(Int32 p0,  ref Int32 p1, Int16 Count, Int16 p3, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_WriteData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_WriteData(Int32 p0,  ref Int32 p1, Int16 Count, Int16 p3, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_DecryptData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_DecryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_DecryptData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_DecryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port);

        [DllImport("MATRIX32.DLL", EntryPoint = "Dongle_EncryptData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 Dongle_EncryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port);

        [DllImport("MATRIX64.DLL", EntryPoint = "Dongle_EncryptData", CallingConvention = CallingConvention.StdCall)]
        extern internal static Int16 x64Dongle_EncryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port);

        static NativeMethods() {
            // An 8-byte IntPtr means a 64-bit process; a 32-bit process cannot load MATRIX64.DLL,
            // so the choice must follow the process rather than the OS.
            is64Bit = IntPtr.Size == 8;
        }

        internal static Int16 InitMatrixAPI() {
            if (is64Bit) {
                return x64Init_MatrixAPI();
            }
            return Init_MatrixAPI();
        }

        internal static Int16 ReleaseMatrixAPI() {
            if (is64Bit) {
                return x64Release_MatrixAPI();
            }
            return Release_MatrixAPI();
        }

        internal static Int32 DongleVersion(Int16 Dummy, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_Version(Dummy, Port);
            }
            return Dongle_Version(Dummy, Port);
        }

        internal static Int16 DongleMemSize(Int16 Dummy, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_MemSize(Dummy, Port);
            }
            return Dongle_MemSize(Dummy, Port);
        }

        internal static Int16 DongleCount(Int16 Port) {
            if (is64Bit) {
                return x64Dongle_Count(Port);
            }
            return Dongle_Count(Port);
        }

        internal static Int32 DongleReadSerNr(Int32 p0, Int16 p1, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_ReadSerNr(p0, p1, Port);
            }
            return Dongle_ReadSerNr(p0, p1, Port);
        }

        /// <summary>
        /// p1 is passed by ref so the native side can write Count consecutive Int32 values starting
        /// at that element; LicenseChecker passes element 0 of an array sized to hold them.
        /// </summary>
        internal static Int16 DongleReadData(Int32 p0, ref Int32 p1, Int16 Count, Int16 p3, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_ReadData(p0, ref p1, Count, p3, Port);
            }
            return Dongle_ReadData(p0, ref p1, Count, p3, Port);
        }

        internal static Int16 DongleWriteData(Int32 p0, ref Int32 p1, Int16 Count, Int16 p3, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_WriteData(p0, ref p1, Count, p3, Port);
            }
            return Dongle_WriteData(p0, ref p1, Count, p3, Port);
        }

        internal static Int16 DongleDecryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_DecryptData(p0, ref p1, p2, Port);
            }
            return Dongle_DecryptData(p0, ref p1, p2, Port);
        }

        internal static Int16 DongleEncryptData(Int32 p0, ref Int32 p1, Int16 p2, Int16 Port) {
            if (is64Bit) {
                return x64Dongle_EncryptData(p0, ref p1, p2, Port);
            }
            return Dongle_EncryptData(p0, ref p1, p2, Port);
        }
    }

    /// <summary>
    /// Keeps the licence state for one application: the required bitmask, a count of consecutive
    /// failed checks, recent LAN announcements and the menu item that shows the result.
    /// </summary>
    internal class LicenseValidator
    {
        bool quitOnFail;
        /// <summary>
        /// A check fails the application only once retry exceeds this value, so 0 already tolerates
        /// a single failed check.
        /// </summary>
        int maxRetries;
        /// <summary>
        /// Bitmask last read from the local dongles; it is also embedded in the code broadcast
        /// after a successful local check.
        /// </summary>
        int licenseChecked;
        /// <summary>
        /// Bitmask of product bits that must all be present; 0 is satisfied by any readable result.
        /// </summary>
        int neededLicense;
        public bool hasLicense;
        /// <summary>
        /// Exit also needs the constructor's quitOnFail, so either flag set to false prevents
        /// shutdown.
        /// </summary>
        bool quitOnFailEnabled=true;

        LicenseChecker licenser = new LicenseChecker();

        Timer timer;
        /// <summary>
        /// Consecutive failed checks; reset to 0 by any successful local or LAN check.
        /// </summary>
        int retry;
        /// <summary>
        /// Each entry pairs an announced licence bitmask with the local time it was received;
        /// CheckOnLanLicense prunes entries older than one minute.
        /// </summary>
        List<Tuple<int, DateTime>> licensesOnLan = new List<Tuple<int, DateTime>>();
        /// <summary>
        /// Last state reported through OnLicenseText; it starts false, so the first successful
        /// check always raises the event.
        /// </summary>
        bool lastState;

        public event LicenseTextHandler LicenseText;

        public bool QuitOnFail
        {
            get { return quitOnFailEnabled; }
            set { quitOnFailEnabled = value; }
        }
        /// <summary>
        /// Construct a LicenseValidator
        /// </summary>
        /// <param name="retries">Amount of attempts internally, until it is internally accepted to be sure that the license is removed</param>
        /// <param name="needLicense">Amount of products for which it cen be checked that they are available</param>
        /// <param name="gui">whether to quit the application if no license is present</param>
        public LicenseValidator(int retries, int needLicense, bool gui)
        {
            // Detection must exist before CheckLicense, because a successful local check sends on
            // comOnLanReceive. This constructor adds no menu item and has no WPF application, so
            // the exit path falls back to the Windows Forms Application.Exit.
            SetupLicenseDetection();
            CreateTimer();
            maxRetries = retries;
            neededLicense = needLicense;
            quitOnFail = gui;
            CheckLicense();
        }

        /// <summary>
        /// Exposes an object of this type for further use
        /// This must be called in the Form_Load of your application
        /// </summary>
        /// <param name="Form">Windows Form where this object is used</param>
        /// <param name="Menu">Menu of the Form to which the aboutitem can be added</param>
        /// <param name="retries">Amount of attempts internally, until it is internally accepted to be sure that the license is removed</param>
        /// <param name="needLicense">Amount of products for which it cen be checked that they are available</param>
        public LicenseValidator(Form Form, MenuStrip Menu, int retries, int needLicense) : this(Form, Menu, retries, needLicense, true) { 
          
        }

        /// <param name="quitOnFail">whether to quite the application if no license is present</param>
        public LicenseValidator(Form Form, MenuStrip Menu, int retries, int needLicense, bool quitOnFail)
        {
            SetupLicenseDetection();
            CreateTimer();
            // AddMenuItem ignores a null MenuStrip, and CheckLicense then skips the menu updates
            // because productItem stays null.
            AddMenuItem(Menu);
            maxRetries = retries;
            neededLicense = needLicense;
            this.quitOnFail = quitOnFail;
            CheckLicense();
        }

        /// <summary>
        /// Construct a LicenseValidator
        /// </summary>
        /// <param name="Menu">Menu of the Form to which the aboutitem can be added</param>
        /// <param name="retries">Amount of attempts internally, until it is internally accepted to be sure that the license is removed</param>
        /// <param name="needLicense">Amount of products for which it cen be checked that they are available</param>
        /// <param name="app">When used, the application wich runs this code</param>
        public LicenseValidator(Menu Menu, int retries, int needLicense, bool quitOnFail, System.Windows.Application app)
        {
            SetupLicenseDetection();
            CreateTimer();
            // The WPF AddMenuItem does not check for null itself, so the check is made here.
            if (Menu != null)
            {
                AddMenuItem(Menu);
            }
            maxRetries = retries;
            neededLicense = needLicense;
            this.quitOnFail = quitOnFail;
            // Stored only to choose between WPF Shutdown and Windows Forms Exit on the failure
            // path.
            this.app = app;
            CheckLicense();
        }

        public LicenseValidator(Menu Menu, int retries, int needLicense, System.Windows.Application app) :
            this(Menu, retries, needLicense, true, app)
            {}

        void SetupLicenseDetection()
        {
            // comOnLanSend listens on UDP port 3354 and feeds every received line to
            // CommunicationOnLanSend_LineReceived.
            comOnLanSend = new Communication.Communication(Communication.CommunicationSettings.CreateUdpReceiver(3354, false, false));
            comOnLanSend.LineReceived += CommunicationOnLanSend_LineReceived;
            comOnLanSend.Connect();
            // comOnLanReceive sends to the IPv4 broadcast address on the same port, so other
            // instances on the subnet, and this one, may receive the announcement.
            comOnLanReceive = new Communication.Communication(Communication.CommunicationSettings.CreateUdpSender("255.255.255.255", 3354, true, false));
            comOnLanReceive.Connect();
        }

        internal void OnLicenseText(bool state)
        {
            // Sets the public flag as well as raising the event, so subscribers and readers of
            // hasLicense see the same value.
            hasLicense = state;
            LicenseText?.Invoke(state);
        }

        ToolStripMenuItem productItem;
        private string produceUniqueMessageCode = "";

        private System.Windows.Application app;
        private Communication.Communication comOnLanSend;
        private Communication.Communication comOnLanReceive;

        private void AddMenuItem(MenuStrip MenuItem)
        {
            if (MenuItem == null)
            {
                return;
            }
            // The item's text, image and background are replaced on every CheckLicense, so the
            // initial caption lasts only until the first check.
            productItem = new ToolStripMenuItem(Strings.Licenses);
            productItem.Click += new EventHandler(ShowProductWindow);
            productItem.Alignment = ToolStripItemAlignment.Right;
            MenuItem.Items.Add(productItem);
        }

        private void ShowProductWindow(object sender, EventArgs e)
        {
            LicenseWindow licenseWindow = new LicenseWindow(neededLicense);
            licenseWindow.ShowDialog();
        }

        private MenuItem menuItem;

        private void AddMenuItem(Menu Menu)
        {
            menuItem = new MenuItem();
            menuItem.Header = Strings.Licenses;
            menuItem.Click += new System.Windows.RoutedEventHandler(OpenProductWindow);
            menuItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Menu.Items.Add(menuItem);
        }

        /// <summary>
        /// Bekommt die Anzahl der Lizenzen welche grade am angeschlossenen Rechner hängen
        /// </summary>
        /// <returns>Anzahl der Lizenzen</returns>
        public static int GetLicenses()
        {
            // Uses a fresh LicenseChecker and needs no validator instance; it returns the OR of
            // all readable dongles' licence bitmasks, or 0 when none is counted.
            LicenseChecker lc = new LicenseChecker();
            return lc.GetLicenses();
        }

        private void OpenProductWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            LicenseWindow licenseWindow = new LicenseWindow(neededLicense);
            licenseWindow.ShowDialog();
        }

        private void CreateTimer()
        {
            timer = new Timer();
            // 30000 ms means a check every 30 seconds. With maxRetries 3 and no licence from the
            // start, the constructor's check sets retry to 1, and ticks at 30, 60 and 90 s raise
            // it to 4, which exceeds 3 and starts the failure path.
            timer.Interval = 30000;
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckLicense();
        }

        /// <summary>
        /// Determine whether local or remote licenseCheck was successful
        /// if succesful, access the application
        /// else stop the application
        /// </summary>
        private void CheckLicense()
        {
            // Both the local and the LAN check run every time, each able to set hasLicense back to
            // true. When both succeed, the LAN branch runs last, so the menu shows the in-use
            // state.
            hasLicense = false;

            //always check on the local machine
            if (CheckLocalLicense())
            {
                hasLicense = true;
                retry = 0;
                if (productItem != null)
                {
                    productItem.Image = Dongle.Properties.Resources.dongle_corona;
                    productItem.Text = Strings.LicenseMenuHasLicense;
                    productItem.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
                }
                else if (menuItem != null)
                {
                    menuItem.Header = Strings.LicenseMenuHasLicense;
                    menuItem.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                }
                // The event fires only on a change from false to true, not on every successful
                // tick.
                if (!lastState)
                {
                    OnLicenseText(true);
                }
                lastState = true;
                // The random suffix makes each announcement distinct, and keeping it in
                // produceUniqueMessageCode lets the receive handler ignore a line equal to it.
                produceUniqueMessageCode = "LocalCheck_" + licenseChecked.ToString() + "_" + new Random().Next(0, Int32.MaxValue).ToString();
                comOnLanReceive.SendEncapsulated(produceUniqueMessageCode);
            }

            //else check if the local licenseChecker is hasLicenseed by another remote on one of the ports
            if (CheckOnLanLicense())
            {
                hasLicense = true;
                retry = 0;
                if (productItem != null)
                {
                    productItem.Image = Dongle.Properties.Resources.dongle_jp;
                    productItem.Text = Strings.LicenseMenuInUse;
                    productItem.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
                }
                else if (menuItem != null)
                {
                    menuItem.Header = Strings.LicenseMenuInUse;
                    menuItem.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                }
                if (!lastState)
                {
                    OnLicenseText(true);
                }
                lastState = true;
            }
            if (!hasLicense)
            {
                // Failures are counted here, but the state is not reported as lost until the count
                // passes maxRetries below.
                retry++;
                if (productItem != null)
                {
                    productItem.Image = Dongle.Properties.Resources.dongle_x;
                    productItem.Text = Strings.LicenseMenuNoLicense;
                    productItem.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Salmon);
                }
                else if (menuItem != null)
                {
                    menuItem.Header = Strings.LicenseMenuNoLicense;
                    menuItem.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Salmon);
                }
            }
            // Runs even when a check just succeeded, but retry was then reset to 0, so this is
            // reached only after more than maxRetries failures in a row.
            if (retry > maxRetries)
            {
                hasLicense = false;
                if (lastState)
                {
                    OnLicenseText(false);
                }
                lastState = false;
                // Both the QuitOnFail property and the constructor flag must be true.
                if (QuitOnFail && quitOnFail)
                {
                    Environment.Exit(1);
                    if (app != null)
                    {
                        app.Shutdown();
                    }
                    else
                    {
                        System.Windows.Forms.Application.Exit();
                    }                   
                }
            }            
        }

        /// <summary>
        /// Checks on local machine whether a dongle is connected, a license available and memory of the dongle intact
        /// </summary>
        /// <returns>true when license is present and readable, otherwise false</returns>
        private bool CheckLocalLicense()
        {
            // On ARM, the native dongle library is not called and the local check always fails;
            // only LAN announcements can then supply a licence.
            if (Assorted.Environment.IsOSArm)
            {
                return false;
            }
            try
            {
                // Any exception from the native layer, for example a missing DLL, is caught and
                // counts as no local licence.
                licenseChecked = licenser.GetLicenses();
            }
            catch (Exception)
            {
                return false;
            }
            
            // Every needed bit must be set. For example, needed 5 (binary 101) with dongle bits 7
            // gives 7 & 5 = 5, a pass, while dongle bits 4 gives 4, a fail.
            return (licenseChecked & neededLicense) == neededLicense;
        }

        // Event Handler OnLan Send License
        private void CommunicationOnLanSend_LineReceived(object sender, LineReceivedEventArgs e) {
            // Skips a line identical to the code this instance last broadcast, so its own
            // announcement is not counted as a remote one.
            if (e.Line != produceUniqueMessageCode) {
                // Only lines whose first '#'-separated field is LocalCheck and whose second field
                // parses as an integer are recorded; everything else is dropped silently.
                string[] ReceivedLines = e.Line.Split(new string[] { "#" }, StringSplitOptions.None);
                if (ReceivedLines.Length >= 2) {
                    if (ReceivedLines[0] == "LocalCheck") {
                        int product;
                        if (Int32.TryParse(ReceivedLines[1], out product)) {
                            licensesOnLan.Add(new Tuple<int, DateTime>(product, DateTime.Now));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the CheckLocalLicense is hasLicenseed by another Computer.
        /// </summary>
        /// <returns></returns>
        private bool CheckOnLanLicense()
        {
            // Builds a new list of entries at most one minute old and then swaps it in, so
            // announcements stop counting about a minute after they are received.
            var licensesOnLan = new List<Tuple<int, DateTime>>();
            foreach (var l in this.licensesOnLan.ToList())
            {
                if (DateTime.Now.Subtract(l.Item2).TotalMinutes <= 1)
                {
                    licensesOnLan.Add(l);
                }
            }
            this.licensesOnLan = new List<Tuple<int, DateTime>>(licensesOnLan);


            // Uses the same all-bits rule as CheckLocalLicense, and one announcement that covers
            // every needed bit is enough.
            return this.licensesOnLan.Any(l => (l.Item1 & neededLicense) == neededLicense);
        }

        /// <summary>
        /// Returns ConfigMemorySize
        /// </summary>
        /// <returns></returns>
        public int GetConfigMemorySize()
        {
            try
            {
                // Any exception, including a negative native result, turns into 0, the same value
                // returned when no dongle is counted.
                return licenser.GetConfigMemSize(0);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public string GetSerNumber()
        {
            try
            {
                int license; string serNr; DateTime expDate;
                // The returned value is discarded; only an exception from this call would change
                // the result. Only SmartCardNotFoundException is caught, so other exceptions from
                // either call reach the caller.
                licenser.GetConfigMemSize(0);
                licenser.GetLicenseInformation(out license, out serNr, out expDate);
                return serNr;
            }
            catch (SmartCardNotFoundException)
            {
                return "";
            }
        }
        /// <summary>
        /// Every public operation here starts the native API and counts the attached dongles before
        /// using them; ports 1 to count are used for licence and serial reads.
        /// </summary>
        private class LicenseChecker {
            private static short Dummy = 85;
            private static int HASP_IDCAM = 3897886;
            static internal int HASP_SN_SIZE = 24;

            /// <summary>
            /// Returns the dongle's whole memory as Int32 words, decrypted in place. Word 0 is the
            /// licence bitmask, words 1 and 2 form the expiry value, and words 9 to 14 hold the
            /// serial number.
            /// </summary>
            private int[] GetLicenseInformation(short pPort) {
                short memSize = NativeMethods.DongleMemSize(pPort, Dummy);
                if (memSize == 0) {
                    throw new Exception("Could not retrieve Dongle memory size for device " + pPort.ToString() + "!");
                }

                // The memory size is in bytes, so dividing by 4 gives the number of Int32 words to
                // read; for example, 64 bytes gives 16 words.
                short iSize = (short)(memSize / 4);
                int[] _ReadMem = new int[iSize];
                if (NativeMethods.DongleReadData(HASP_IDCAM, ref _ReadMem[0], iSize, pPort, Dummy) < 0) {
                    throw new Exception("Could not read Dongle data for device " + pPort.ToString() + "!");
                }

                // Decryption runs on the buffer just read, so it must follow the read, and any
                // negative native result aborts with an exception.
                if (NativeMethods.DongleDecryptData(HASP_IDCAM, ref _ReadMem[0], pPort, Dummy) < 0) {
                    throw new Exception("Could not decrypt Dongle data for device " + pPort.ToString() + "!");
                }

                return _ReadMem;
            }

            internal void GetLicenseInformation(out int license, out string serNr, out DateTime expDate) {
                // No counted dongle raises SmartCardNotFoundException, which GetSerNumber maps to
                // an empty string.
                if (NativeMethods.DongleCount(Dummy) == 0) {
                    throw new SmartCardNotFoundException();
                }

                license = GetLicenses();
                serNr = GetSerialNumber();
                // Unlike the licence and serial reads, which loop over ports from 1, the expiry is
                // always read from port 0.
                expDate = GetExpirationDate(0);
            }

            // Get the number of available licenses of a Dongle
            internal int GetLicenses() {
                NativeMethods.InitMatrixAPI();

                short numDevices = NativeMethods.DongleCount(Dummy);
                if (numDevices == 0) {
                    return 0;
                }

                int licenses = 0;
                // A device that fails to read or decrypt is skipped, so the result covers only the
                // readable dongles.
                for (int i = 0; i < numDevices; i++) {
                    try {
                        int[] lic_info = GetLicenseInformation((short)(i + 1));
                        // Bitmasks from all devices are combined with OR; for example, dongles
                        // with word 0 equal to 1 and 4 give 5.
                        licenses = licenses | lic_info[0];
                    }
                    catch { }
                }

                NativeMethods.ReleaseMatrixAPI();

                return licenses;
            }

            internal int GetConfigMemSize(short pPort) {
                NativeMethods.InitMatrixAPI();

                if (NativeMethods.DongleCount(Dummy) == 0) {
                    return 0;
                }

                // The result of DongleReadSerNr is what this method returns as its memory size,
                // and a negative value becomes an exception after the API is released.
                int memsize = NativeMethods.DongleReadSerNr(HASP_IDCAM, pPort, Dummy);

                NativeMethods.ReleaseMatrixAPI();

                if (memsize < 0) {
                    throw new Exception("Could not read Dongle data for device " + pPort.ToString() + "!");
                }

                return memsize;
            }

            internal string GetSerialNumber() {
                NativeMethods.InitMatrixAPI();

                short numDevices = NativeMethods.DongleCount(Dummy);
                if (numDevices == 0) {
                    return "";
                }

                string retVal = "";
                for (int i = 0; i < numDevices; i++) {
                    string serNr = GetSerialNumber((short)(i + 1));

                    // Joins serial numbers with ", " and adds no separator around empty ones. For
                    // example, "A", "" and "B" build "A", then "A", then "A, B".
                    if (retVal != "" && serNr != "") {
                        retVal += ", ";
                    }
                    retVal += serNr;
                }

                NativeMethods.ReleaseMatrixAPI();

                return retVal;
            }

            private string GetSerialNumber(short pPort) {
                int[] _ReadMem = GetLicenseInformation(pPort);

                // 24 bytes make 6 words, and 15 - 6 = 9 gives the first word, so words 9 to 14 are
                // read; the decrypted memory must hold at least 15 words.
                int iSize = HASP_SN_SIZE / 4;
                int iData = 15 - iSize;
                char[] blankChars = new char[HASP_SN_SIZE];

                int j = 0;
                for (int i = 0; i < iSize; i++) {
                    // Each word is split into 4 bytes in the machine's byte order by BitConverter,
                    // and each byte becomes one char, with no text encoding applied.
                    byte[] blankBytes = BitConverter.GetBytes(_ReadMem[iData + i]);
                    for (int k = 0; k < blankBytes.Length; k++) {
                        blankChars[j] = (char)blankBytes[k];
                        j++;
                    }
                }
                String s = new String(blankChars);
                return s.Trim();
            }

            private DateTime GetExpirationDate(short pPort) {
                int[] _ReadMem = GetLicenseInformation(pPort);

                long expDate;
                expDate = _ReadMem[1];
                // Word 1 is shifted left by 4 bits and word 2 is added. For example, 1 and 2 give
                // 16 + 2 = 18, which is used as a tick count.
                expDate = _ReadMem[1]  << 4;
                expDate += _ReadMem[2];
                // The DateTime tick constructor rejects negative values, so a negative result is
                // clamped to 0 first.
                if (expDate < 0)
                {
                    expDate = 0;
                } 

                DateTime date = new DateTime( expDate );
                // A result of 0 ticks equals DateTime.MinValue and is returned as
                // DateTime.MaxValue instead.
                if (date == DateTime.MinValue)
                {
                    date = DateTime.MaxValue;
                }
                return date;
            }
        }
    }

    /// <summary>
    /// Thrown by LicenseChecker.GetLicenseInformation when no dongle is counted; GetSerNumber
    /// catches only this type.
    /// </summary>
    internal class SmartCardNotFoundException : Exception
    {
        public SmartCardNotFoundException() : base()
        {
        }
    }

    internal class SmartCardInDebugException : Exception
    {
        public SmartCardInDebugException() : base()
        {
        }
    }
}
