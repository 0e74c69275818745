/*
 * WinForms diagnostic window for one Timing. It shows the connection state as a coloured label and
 * icon. Three list boxes show raw reads, received lines and interpreted timing events, each with
 * the newest entry on top. Handlers are attached in Load and detached in FormClosing, one for one,
 * so the closed form no longer receives events. The image list is keyed 0 Connected, 1 Connecting
 * and 2 Disconnected; each list's activity icon switches to image 0 when something arrives.
 */
using System;
using System.Windows.Forms;

namespace evdaro.Communication.Timing
{
    public class TimingTest : Form
    {
        /// <summary>
        /// Owns the image list and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label lbl;
        private GroupBox gb1;
        private PictureBox pb;
        private ImageList il;
        private Button btReconnect;
        private GroupBox gb2;
        /// <summary>
        /// Raw byte reads, decoded as ASCII.
        /// </summary>
        private ListBox lb1;
        private GroupBox gb3;
        /// <summary>
        /// Received text lines; the copy button reads from here.
        /// </summary>
        private ListBox lb2;
        private GroupBox gb4;
        /// <summary>
        /// Interpreted events: channel, finish, total time and staged.
        /// </summary>
        private ListBox lb3;
        private PictureBox pb1;
        private PictureBox pb2;
        private PictureBox pb3;
        private Button button1;
        /// <summary>
        /// Set by the constructor and needed before Load, which subscribes to it.
        /// </summary>
        private Timing timing = null;

        public TimingTest(Timing timing)
        {
            InitializeComponent();

            this.timing = timing;
        }

        private void TimingTest_Load(object sender, EventArgs e)
        {
            // The activity icons start at the Disconnected image until data arrives.
            pb1.Image = il.Images[2];
            pb2.Image = il.Images[2];
            pb3.Image = il.Images[2];

            timing.PortConnectionStateChanged += Timing_PortConnectionStateChanged;
            timing.ClientConnectionStateChanged += Timing_ClientConnectionStateChanged;
            timing.BytesReceived += Timing_BytesReceived;
            timing.LineReceived += Timing_LineReceived;
            timing.TimingEvents.BibStaged += Timing_BibStaged;
            timing.TimingEvents.BibTimeFinished += Timing_BibTimeFinished;
            timing.TimingEvents.Channel += Timing_Channel;
            timing.TimingEvents.BibTotaltimeFinished += Timing_BibTotaltimeFinished;

            // Shows the current state at once, because the change events only report later
            // transitions.
            UpdateConnectionState();
        }

        /// <summary>
        /// Must remove exactly the handlers that Load added, or the Timing keeps calling into the
        /// closed form.
        /// </summary>
        private void TimingTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            timing.PortConnectionStateChanged -= Timing_PortConnectionStateChanged;
            timing.ClientConnectionStateChanged -= Timing_ClientConnectionStateChanged;
            timing.BytesReceived -= Timing_BytesReceived;
            timing.LineReceived -= Timing_LineReceived;
            timing.TimingEvents.BibStaged -= Timing_BibStaged;
            timing.TimingEvents.BibTimeFinished -= Timing_BibTimeFinished;
            timing.TimingEvents.Channel -= Timing_Channel;
            timing.TimingEvents.BibTotaltimeFinished -= Timing_BibTotaltimeFinished;
        }

        private void Timing_Channel(object sender, ChannelEventArgs e)
        {
            // Inserting at index 0 keeps the newest entry on top.
            lb3.Items.Insert(0, "Inputevent Bib: " + e.Bib + "  Channel: " + e.Channel + "  Time: " + e.Time.ToString() + "  Type: " + e.ChannelType.ToString());
            pb3.Image = il.Images[0];
        }

        private void Timing_BibTimeFinished(object sender, int bib, Competition.Time time)
        {
            lb3.Items.Insert(0, "Finished Bib: " + bib.ToString() + "  Time: " + time.ToString());
            pb3.Image = il.Images[0];
        }

        private void Timing_BibTotaltimeFinished(object sender, int bib, Competition.Time time)
        {
            lb3.Items.Insert(0, "TotalMS Finished Bib: " + bib.ToString() + "  Time: " + time.ToString());
            pb3.Image = il.Images[0];
        }

        private void Timing_BibStaged(object sender, int bib, StageTypes stageType)
        {
            lb3.Items.Insert(0, "Staged Bib: " + bib.ToString());
            pb3.Image = il.Images[0];
        }

        private void Timing_LineReceived(object sender, LineReceivedEventArgs e)
        {
            lb2.Items.Insert(0, e.Line);
            pb2.Image = il.Images[0];
        }

        private void Timing_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
            lb1.Items.Insert(0, System.Text.Encoding.ASCII.GetString(e.Bytes));
            pb1.Image = il.Images[0];
        }

        /// <summary>
        /// Any state not listed leaves the icon and colour unchanged. Only a TCP server layer adds
        /// the client count to the label.
        /// </summary>
        private void UpdateConnectionState()
        {
            switch (timing.ConnectionState)
            {
                default:
                    break;

                case enumConnectionState.Connected:

                    pb.Image = il.Images[0];
                    lbl.BackColor = System.Drawing.Color.LightGreen;
                    break;

                case enumConnectionState.Disconnected:

                    pb.Image = il.Images[2];
                    lbl.BackColor = System.Drawing.Color.Salmon;
                    break;

                case enumConnectionState.Connecting:

                    pb.Image = il.Images[1];
                    lbl.BackColor = System.Drawing.Color.Yellow;
                    break;
            }

            if (timing.Settings.Layer == CommunicationSettings.enumLayer.TcpServer)

                lbl.Text = timing.ToString() + " (" + timing.ConnectedClientsCount.ToString() + " clients)";
            else
                lbl.Text = timing.ToString();
        }

        private void Timing_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            UpdateConnectionState();
        }

        private void Timing_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            UpdateConnectionState();
        }

        private void btReconnect_Click(object sender, EventArgs e)
        {
            timing.Reconnect();
        }

        /// <summary>
        /// Copies the lines in list order, newest first, each followed by a newline; a null item
        /// adds an empty line.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            var stb = "";

            foreach (var o in lb2.Items)
                stb += (o?.ToString() + Environment.NewLine);

            Assorted.Environment.CopyToClipboard(stb);
        }

        private void pb2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposing components also disposes the image list, which was created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes, positions and texts come from the form's resource file. The image keys set here
        /// match the indices 0–2 used in the code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimingTest));
            this.lbl = new Label();
            this.gb1 = new GroupBox();
            this.btReconnect = new Button();
            this.pb = new PictureBox();
            this.il = new ImageList(this.components);
            this.gb2 = new GroupBox();
            this.pb1 = new PictureBox();
            this.lb1 = new ListBox();
            this.gb3 = new GroupBox();
            this.pb2 = new PictureBox();
            this.lb2 = new ListBox();
            this.gb4 = new GroupBox();
            this.pb3 = new PictureBox();
            this.lb3 = new ListBox();
            this.button1 = new Button();
            this.gb1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb)).BeginInit();
            this.gb2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb1)).BeginInit();
            this.gb3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb2)).BeginInit();
            this.gb4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb3)).BeginInit();
            this.SuspendLayout();

            resources.ApplyResources(this.lbl, "lbl");
            this.lbl.Name = "lbl";

            this.gb1.Controls.Add(this.btReconnect);
            this.gb1.Controls.Add(this.pb);
            this.gb1.Controls.Add(this.lbl);
            resources.ApplyResources(this.gb1, "gb1");
            this.gb1.Name = "gb1";
            this.gb1.TabStop = false;

            this.btReconnect.Image = Properties.Resources.Refresh;
            resources.ApplyResources(this.btReconnect, "btReconnect");
            this.btReconnect.Name = "btReconnect";
            this.btReconnect.UseVisualStyleBackColor = true;
            this.btReconnect.Click += new EventHandler(this.btReconnect_Click);

            resources.ApplyResources(this.pb, "pb");
            this.pb.Name = "pb";
            this.pb.TabStop = false;

            this.il.ImageStream = ((ImageListStreamer)(resources.GetObject("il.ImageStream")));
            this.il.TransparentColor = System.Drawing.Color.Transparent;
            this.il.Images.SetKeyName(0, "Connected");
            this.il.Images.SetKeyName(1, "Connecting");
            this.il.Images.SetKeyName(2, "Disconnected");

            this.gb2.Controls.Add(this.pb1);
            this.gb2.Controls.Add(this.lb1);
            resources.ApplyResources(this.gb2, "gb2");
            this.gb2.Name = "gb2";
            this.gb2.TabStop = false;

            resources.ApplyResources(this.pb1, "pb1");
            this.pb1.BackColor = System.Drawing.Color.White;
            this.pb1.Name = "pb1";
            this.pb1.TabStop = false;

            resources.ApplyResources(this.lb1, "lb1");
            this.lb1.FormattingEnabled = true;
            this.lb1.Name = "lb1";

            this.gb3.Controls.Add(this.pb2);
            this.gb3.Controls.Add(this.lb2);
            resources.ApplyResources(this.gb3, "gb3");
            this.gb3.Name = "gb3";
            this.gb3.TabStop = false;

            this.pb2.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pb2, "pb2");
            this.pb2.Name = "pb2";
            this.pb2.TabStop = false;
            this.pb2.Click += new EventHandler(this.pb2_Click);

            resources.ApplyResources(this.lb2, "lb2");
            this.lb2.FormattingEnabled = true;
            this.lb2.Name = "lb2";

            this.gb4.Controls.Add(this.pb3);
            this.gb4.Controls.Add(this.lb3);
            resources.ApplyResources(this.gb4, "gb4");
            this.gb4.Name = "gb4";
            this.gb4.TabStop = false;

            resources.ApplyResources(this.pb3, "pb3");
            this.pb3.BackColor = System.Drawing.Color.White;
            this.pb3.Name = "pb3";
            this.pb3.TabStop = false;

            resources.ApplyResources(this.lb3, "lb3");
            this.lb3.FormattingEnabled = true;
            this.lb3.Name = "lb3";

            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.gb4);
            this.Controls.Add(this.gb3);
            this.Controls.Add(this.gb2);
            this.Controls.Add(this.gb1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimingTest";
            this.FormClosing += new FormClosingEventHandler(this.TimingTest_FormClosing);
            this.Load += new EventHandler(this.TimingTest_Load);
            this.gb1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb)).EndInit();
            this.gb2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb1)).EndInit();
            this.gb3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb2)).EndInit();
            this.gb4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb3)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
