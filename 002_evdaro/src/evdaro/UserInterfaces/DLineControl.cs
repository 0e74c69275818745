/*
 * A fixed dialog with one brightness track bar for the display line device passed to its
 * constructor. On load the bar shows the public Brightness field, which callers set before showing
 * the form. Each scroll stores the new value and immediately sends the brightness command that
 * GazDLine builds through that same device.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Management;
using System.Drawing;
using evdaro.Display;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Summary description for DLineControl.
    /// </summary>
    public class DLineControl : System.Windows.Forms.Form
    {
        #region Members
        /// <summary>
        /// Device that brightness commands are sent through; set once in the constructor.
        /// </summary>
        GazDLine m_DLine;   
        /// <summary>
        /// Read on load and overwritten on each scroll, so it holds the last chosen value after the
        /// dialog closes.
        /// </summary>
        public int Brightness;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxBrightness;
        private System.Windows.Forms.TrackBar trackBarBrightness;
        private System.Windows.Forms.Label labelHigh;
        private System.Windows.Forms.Label labelLow;
        #endregion
      
        #region Constructor and Destructor
        public DLineControl(GazDLine dline)
        {
            InitializeComponent();
            m_DLine = dline;   
        }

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
        #endregion

        #region Event Handlers
        private void DLineControlLoad(object sender, System.EventArgs e)
        {
            // Brightness must lie within the bar's 0 to 99 range, or setting Value throws.
            trackBarBrightness.Value = Brightness;
        }

        private void ScrollBrightness(object sender, System.EventArgs e)
        {
            Brightness = trackBarBrightness.Value;
            // A command goes out on every scroll event, so dragging the bar sends one per step
            // rather than one at the end.
            m_DLine.SendEncapsulated(GazDLine.GetDLineBrightnessString(Brightness));
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DLineControl));
            this.groupBoxBrightness = new System.Windows.Forms.GroupBox();
            this.labelLow = new System.Windows.Forms.Label();
            this.trackBarBrightness = new System.Windows.Forms.TrackBar();
            this.labelHigh = new System.Windows.Forms.Label();
            this.groupBoxBrightness.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxBrightness
            // 
            resources.ApplyResources(this.groupBoxBrightness, "groupBoxBrightness");
            this.groupBoxBrightness.Controls.Add(this.labelLow);
            this.groupBoxBrightness.Controls.Add(this.trackBarBrightness);
            this.groupBoxBrightness.Controls.Add(this.labelHigh);
            this.groupBoxBrightness.Name = "groupBoxBrightness";
            this.groupBoxBrightness.TabStop = false;
            // 
            // labelLow
            // 
            resources.ApplyResources(this.labelLow, "labelLow");
            this.labelLow.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLow.Name = "labelLow";
            // 
            // trackBarBrightness
            // 
            resources.ApplyResources(this.trackBarBrightness, "trackBarBrightness");
            this.trackBarBrightness.LargeChange = 20;
            this.trackBarBrightness.Maximum = 99;
            this.trackBarBrightness.Name = "trackBarBrightness";
            this.trackBarBrightness.SmallChange = 5;
            this.trackBarBrightness.TickFrequency = 5;
            this.trackBarBrightness.Scroll += new System.EventHandler(this.ScrollBrightness);
            // 
            // labelHigh
            // 
            this.labelHigh.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.labelHigh, "labelHigh");
            this.labelHigh.Name = "labelHigh";
            // 
            // DLineControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBoxBrightness);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DLineControl";
            this.Load += new System.EventHandler(this.DLineControlLoad);
            this.groupBoxBrightness.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
