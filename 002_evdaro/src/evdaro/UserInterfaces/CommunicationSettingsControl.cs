using System;
using System.Windows.Forms;
using evdaro.Communication.Serial;
using evdaro.Communication.Tcp;
using enumLayer = evdaro.Communication.CommunicationSettings.enumLayer;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Edits one CommunicationSettings in place: the layer, Enabled and the address of that layer
    /// (serial port and baud rate, or host and port). Every edit is written at once and reported
    /// through PropertyChanged.
    /// </summary>
    public class CommunicationSettingsControl : UserControl
    {
        /// <summary>
        /// A parameterless delegate of its own, not the ComponentModel one, so listeners learn only
        /// that something changed, not what.
        /// </summary>
        public delegate void PropertyChangedEventHandler();

        public event PropertyChangedEventHandler PropertyChanged;

        private Communication.CommunicationSettings _settings;
        /// <summary>
        /// Set while fields are filled from code. Those assignments raise SelectedIndexChanged and
        /// TextChanged, and without the flag the handlers would save half-loaded fields back into
        /// the settings.
        /// </summary>
        private bool _loading;
        private ComboBox comboBoxLayer;
        private CheckBox checkBoxEnabled;
        private Label labelAddress;
        private ComboBox comboBoxAddress;
        private Label labelNumber;
        private ComboBox comboBoxNumber;

        public CommunicationSettingsControl()
        {
            InitializeComponent();
            // The items are boxed enumLayer values. SelectedItem at 231 matches them by value, and
            // the cast at 337 relies on every item being an enumLayer.
            comboBoxLayer.Items.AddRange(new object[] { enumLayer.Serial, enumLayer.TcpClient, enumLayer.TcpServer, enumLayer.UdpSender, enumLayer.UdpReceiver });
        }

        /// <summary>
        /// Shows the given settings; null empties and disables the control.
        /// </summary>
        public void SetCommunicationSettings(Communication.CommunicationSettings settings)
        {
            // Assigned before LoadAddress, which reads _settings.
            _settings = settings;
            Enabled = settings != null;
            _loading = true;
            // Null settings leave no layer selected.
            comboBoxLayer.SelectedItem = settings?.Layer;
            checkBoxEnabled.Checked = settings != null && settings.Enabled;
            LoadAddress();
            _loading = false;
        }

        /// <summary>
        /// Writes what the control shows into the settings; a number that does not parse keeps the
        /// old value.
        /// </summary>
        public void SaveCommunicationSettings()
        {
            if (_settings == null)
            {
                return;
            }

            _settings.Enabled = checkBoxEnabled.Checked;
            int number;
            // The text is trimmed and a failed parse only skips the number fields. For example
            // "abc" keeps the stored baud rate or port.
            bool isNumber = int.TryParse(comboBoxNumber.Text.Trim(), out number);
            // Computed once for every layer, but stored only for TcpClient and UdpSender.
            string host = TcpClientSettings.GetHostFromFuzzyHost(comboBoxAddress.Text);
            switch (_settings.Layer)
            {
                case enumLayer.Serial:
                    // A serial port name is stored as trimmed text and is not passed through the
                    // host parsing.
                    _settings.SerialSettings.Port = comboBoxAddress.Text.Trim();
                    if (isNumber) _settings.SerialSettings.Baudrate = number;
                    break;
                case enumLayer.TcpClient:
                    _settings.TcpClientSettings.RemoteHost = host;
                    if (isNumber) _settings.TcpClientSettings.RemotePort = number;
                    break;
                // Listening layers have no host. The address box is hidden for them at 285, so
                // only the port is written.
                case enumLayer.TcpServer:
                    if (isNumber) _settings.TcpServerSettings.ListeningPort = number;
                    break;
                case enumLayer.UdpSender:
                    _settings.UdpSendSettings.RemoteHost = host;
                    if (isNumber) _settings.UdpSendSettings.RemotePort = number;
                    break;
                case enumLayer.UdpReceiver:
                    if (isNumber) _settings.UdpReceiveSettings.ListeningPort = number;
                    break;
            }
        }

        /// <summary>
        /// Fills the address fields from the settings of the current layer.
        /// </summary>
        private void LoadAddress()
        {
            // With no settings the fields are laid out as for Serial.
            var layer = _settings?.Layer ?? enumLayer.Serial;
            bool serial = layer == enumLayer.Serial;
            bool hasHost = serial || layer == enumLayer.TcpClient || layer == enumLayer.UdpSender;
            labelAddress.Text = serial ? "Port" : "Host";
            labelNumber.Text = serial ? "Baudrate" : "Port";
            // The number field stays visible for every layer; only the address pair is hidden for
            // layers without a host.
            labelAddress.Visible = comboBoxAddress.Visible = hasHost;

            // Cleared on every load, so port names from Serial do not remain as choices after
            // switching to a network layer.
            comboBoxAddress.Items.Clear();
            comboBoxNumber.Items.Clear();
            if (serial)
            {
                comboBoxAddress.Items.AddRange(SerialPort.AvailablePorts);
                foreach (var baudrate in SerialPort.ValidBaudrates)
                {
                    // Added as text, so picking an item puts a string into Text that int.TryParse
                    // at 250 reads back.
                    comboBoxNumber.Items.Add(baudrate.ToString());
                }
            }

            if (_settings == null)
            {
                // Empty text so no values from earlier settings remain on the disabled control.
                comboBoxAddress.Text = comboBoxNumber.Text = "";
                return;
            }

            switch (layer)
            {
                case enumLayer.Serial:
                    comboBoxAddress.Text = _settings.SerialSettings.Port;
                    comboBoxNumber.Text = _settings.SerialSettings.Baudrate.ToString();
                    break;
                case enumLayer.TcpClient:
                    comboBoxAddress.Text = _settings.TcpClientSettings.RemoteHost;
                    comboBoxNumber.Text = _settings.TcpClientSettings.RemotePort.ToString();
                    break;
                case enumLayer.TcpServer:
                    comboBoxNumber.Text = _settings.TcpServerSettings.ListeningPort.ToString();
                    break;
                case enumLayer.UdpSender:
                    comboBoxAddress.Text = _settings.UdpSendSettings.RemoteHost;
                    comboBoxNumber.Text = _settings.UdpSendSettings.RemotePort.ToString();
                    break;
                case enumLayer.UdpReceiver:
                    comboBoxNumber.Text = _settings.UdpReceiveSettings.ListeningPort.ToString();
                    break;
            }
        }

        /// <summary>
        /// A new layer keeps the address stored for that layer, so only the layer is written.
        /// </summary>
        private void comboBoxLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null while nothing is selected, and there is no layer to write then.
            if (_loading || _settings == null || comboBoxLayer.SelectedItem == null)
            {
                return;
            }

            _settings.Layer = (enumLayer)comboBoxLayer.SelectedItem;
            // Without the flag, the TextChanged of the address box would save before the number
            // box is refilled. The previous layer's number would then be written into the new
            // layer.
            _loading = true;
            LoadAddress();
            _loading = false;
            // Raised after the fields show the new layer, so listeners read a consistent control.
            PropertyChanged?.Invoke();
        }

        private void value_Changed(object sender, EventArgs e)
        {
            if (_loading || _settings == null)
            {
                return;
            }

            // Every keystroke saves all fields. Typing "9600" stores 9, 96 and 960 along the way.
            SaveCommunicationSettings();
            PropertyChanged?.Invoke();
        }

        private void InitializeComponent()
        {
            this.comboBoxLayer = new System.Windows.Forms.ComboBox();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.labelAddress = new System.Windows.Forms.Label();
            this.comboBoxAddress = new System.Windows.Forms.ComboBox();
            this.labelNumber = new System.Windows.Forms.Label();
            this.comboBoxNumber = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxLayer
            // 
            this.comboBoxLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLayer.Location = new System.Drawing.Point(0, 0);
            this.comboBoxLayer.Name = "comboBoxLayer";
            this.comboBoxLayer.Size = new System.Drawing.Size(160, 21);
            this.comboBoxLayer.TabIndex = 0;
            this.comboBoxLayer.SelectedIndexChanged += new System.EventHandler(this.comboBoxLayer_SelectedIndexChanged);
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.Location = new System.Drawing.Point(168, 0);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(80, 21);
            this.checkBoxEnabled.TabIndex = 1;
            this.checkBoxEnabled.Text = "Enabled";
            this.checkBoxEnabled.CheckedChanged += new System.EventHandler(this.value_Changed);
            // 
            // labelAddress
            // 
            this.labelAddress.Location = new System.Drawing.Point(0, 32);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(72, 21);
            this.labelAddress.Text = "Port";
            // 
            // comboBoxAddress
            // 
            this.comboBoxAddress.Location = new System.Drawing.Point(80, 32);
            this.comboBoxAddress.Name = "comboBoxAddress";
            this.comboBoxAddress.Size = new System.Drawing.Size(160, 21);
            this.comboBoxAddress.TabIndex = 2;
            this.comboBoxAddress.TextChanged += new System.EventHandler(this.value_Changed);
            // 
            // labelNumber
            // 
            this.labelNumber.Location = new System.Drawing.Point(0, 64);
            this.labelNumber.Name = "labelNumber";
            this.labelNumber.Size = new System.Drawing.Size(72, 21);
            this.labelNumber.Text = "Baudrate";
            // 
            // comboBoxNumber
            // 
            this.comboBoxNumber.Location = new System.Drawing.Point(80, 64);
            this.comboBoxNumber.Name = "comboBoxNumber";
            this.comboBoxNumber.Size = new System.Drawing.Size(160, 21);
            this.comboBoxNumber.TabIndex = 3;
            this.comboBoxNumber.TextChanged += new System.EventHandler(this.value_Changed);
            // 
            // CommunicationSettingsControl
            // 
            this.Controls.Add(this.comboBoxLayer);
            this.Controls.Add(this.checkBoxEnabled);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.comboBoxAddress);
            this.Controls.Add(this.labelNumber);
            this.Controls.Add(this.comboBoxNumber);
            this.Name = "CommunicationSettingsControl";
            this.Size = new System.Drawing.Size(248, 136);
            this.ResumeLayout(false);
        }
    }
}
