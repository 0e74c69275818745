/*
 * Shows a fixed-size dialog for editing one Communication.CommunicationSettings object through an
 * embedded CommunicationSettingsControl, with an Advanced link that hands the same object to
 * EditSettings. The constructor passes the settings to the control right after the designer code
 * has created it. The OK button, the link and a double Escape all close the form without setting a
 * DialogResult.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using evdaro.UserInterface;

namespace evdaro.UserInterfaces
{
    public class CommunicationSettings : Form
    {
        private Communication.CommunicationSettings _settings;
        private IContainer components;
        private Button buttonCancel;

        #region Constructors
        public CommunicationSettings(Communication.CommunicationSettings settings)
        {
            InitializeComponent();
            _settings = settings;
            communicationSettingsControl.SetCommunicationSettings(settings);
        }
        #endregion
      
        #region Events
        private void CommunicationSettings_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Opens EditSettings modally on the same settings object, then closes this dialog once
        /// EditSettings returns, whatever was done there.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var editor = new EditSettings(_settings);
            editor.ShowDialog();
            Close();
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private System.DateTime _escapeTime = System.DateTime.MinValue;
        /// <summary>
        /// KeyPreview lets the form see Escape even when a child control has focus. Only a second
        /// Escape within one second closes the dialog; _escapeTime starts at MinValue, so the first
        /// press only records the time.
        /// </summary>
        private void CommunicationSettings_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Escape)
            {
                if(System.DateTime.Now.Subtract(_escapeTime).TotalSeconds < 1)
                {
                    Close();
                }
                _escapeTime = System.DateTime.Now;
            }
        }
        #endregion

        #region Methods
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

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.communicationSettingsControl = new evdaro.UserInterfaces.CommunicationSettingsControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::evdaro.Communication.Properties.Resources.communications_16;
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.TabIndex = 30;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(8, 144);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(100, 23);
            this.linkLabel1.TabIndex = 34;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Advanced...";
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(232, 144);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 36;
            this.buttonCancel.Text = "OK";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // communicationSettingsControl
            // 
            this.communicationSettingsControl.Location = new System.Drawing.Point(64, 8);
            this.communicationSettingsControl.Name = "communicationSettingsControl";
            this.communicationSettingsControl.Size = new System.Drawing.Size(248, 136);
            this.communicationSettingsControl.TabIndex = 35;
            // 
            // CommunicationSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(323, 191);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.communicationSettingsControl);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommunicationSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Communication Settings";
            this.Load += new System.EventHandler(this.CommunicationSettings_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.CommunicationSettings_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private PictureBox pictureBox1;
        private LinkLabel linkLabel1;
        private evdaro.UserInterfaces.CommunicationSettingsControl communicationSettingsControl;


        #endregion
    }



}
