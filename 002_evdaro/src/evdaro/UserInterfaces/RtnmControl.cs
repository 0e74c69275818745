/*
 * Dialog for driving an Rtnm display: a brightness slider, a text box whose lines are sent or
 * cleared, and numbered display lists selected by double-click. The constructor parses
 * "index=name" entries into rtnmLists, clamps the start brightness to 0-99, and enables the
 * brightness and list groups only when the port layer is UdpSender. The Load handler then fills
 * the list from those names, and each handler forwards straight to the Rtnm object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using evdaro.Display.Rtnm;

namespace evdaro.UserInterfaces
{
	public class RtnmControl : Form
	{
		#region Felder

		private Rtnm rtnm;
		private Dictionary<int, string> rtnmLists;

		private IContainer components;
		private GroupBox grpRtnm;
		private TrackBar trkHelligkeit;
		private Label lblBrightness;
		private GroupBox grpSendText;
		private Button btnClear;
		private Button btnSendText;
		private TextBox txtSend;
		private GroupBox grpSelectList;
		private ListBox lstList;
		private Label lblListtext;
		private Label label1;

		#endregion Felder

		#region Konstruktoren und Destruktoren

		public RtnmControl(Display.Rtnm.Rtnm rtnm, List<string> rtnmLists, int defaultBrightness)
		{
			InitializeComponent();
			this.rtnm = rtnm;
			this.rtnmLists = new Dictionary<int, string>();
			if (rtnmLists != null)
			{
				foreach (string s in rtnmLists)
				{
					// Example: "7=Finish" stores key 7 with "Finish"; entries without '=' or with
					// a non-numeric index are skipped, the first entry for an index wins, and text
					// after a second '=' is dropped.
					string[] a = s.Split(new string[] { "=" }, StringSplitOptions.None);
					if (a.Length >= 2)
					{
						int index = 0;
						if (int.TryParse(a[0], out index))
						{
							if (!this.rtnmLists.ContainsKey(index))
							{
								this.rtnmLists.Add(index, a[1]);
							}
						}
					}
				}
			}
			if (defaultBrightness > 99)
			{
				defaultBrightness = 99;
			}
			else if (defaultBrightness < 0)
			{
				defaultBrightness = 0;
			}
			trkHelligkeit.Value = defaultBrightness;
			grpRtnm.Enabled = rtnm.Port.Settings.Layer == Communication.CommunicationSettings.enumLayer.UdpSender;
			grpSelectList.Enabled = rtnm.Port.Settings.Layer == Communication.CommunicationSettings.enumLayer.UdpSender;
			// Scroll is wired here rather than with the other handlers, after the initial Value is
			// set.
			trkHelligkeit.Scroll += new EventHandler(trkHelligkeit_Scroll);
		}

		#endregion Konstruktoren und Destruktoren

		#region Felder

		public int Brightness;

		#endregion Felder

		#region Methoden

		private void btnClear_Click(object sender, EventArgs e)
		{
			rtnm.Clear();
		}

		private void btnSendText_Click(object sender, EventArgs e)
		{
			rtnm.SendLines(txtSend.Lines);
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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RtnmControl));
			this.grpRtnm = new System.Windows.Forms.GroupBox();
			this.lblBrightness = new System.Windows.Forms.Label();
			this.trkHelligkeit = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.grpSendText = new System.Windows.Forms.GroupBox();
			this.btnClear = new System.Windows.Forms.Button();
			this.btnSendText = new System.Windows.Forms.Button();
			this.txtSend = new System.Windows.Forms.TextBox();
			this.grpSelectList = new System.Windows.Forms.GroupBox();
			this.lblListtext = new System.Windows.Forms.Label();
			this.lstList = new System.Windows.Forms.ListBox();
			this.grpRtnm.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trkHelligkeit)).BeginInit();
			this.grpSendText.SuspendLayout();
			this.grpSelectList.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpRtnm
			// 
			this.grpRtnm.Controls.Add(this.lblBrightness);
			this.grpRtnm.Controls.Add(this.trkHelligkeit);
			this.grpRtnm.Controls.Add(this.label1);
			resources.ApplyResources(this.grpRtnm, "grpRtnm");
			this.grpRtnm.Name = "grpRtnm";
			this.grpRtnm.TabStop = false;
			// 
			// lblBrightness
			// 
			resources.ApplyResources(this.lblBrightness, "lblBrightness");
			this.lblBrightness.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblBrightness.Name = "lblBrightness";
			// 
			// trkHelligkeit
			// 
			resources.ApplyResources(this.trkHelligkeit, "trkHelligkeit");
			this.trkHelligkeit.LargeChange = 20;
			this.trkHelligkeit.Maximum = 100;
			this.trkHelligkeit.Name = "trkHelligkeit";
			this.trkHelligkeit.SmallChange = 5;
			this.trkHelligkeit.TickFrequency = 5;
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// grpSendText
			// 
			this.grpSendText.Controls.Add(this.btnClear);
			this.grpSendText.Controls.Add(this.btnSendText);
			this.grpSendText.Controls.Add(this.txtSend);
			resources.ApplyResources(this.grpSendText, "grpSendText");
			this.grpSendText.Name = "grpSendText";
			this.grpSendText.TabStop = false;
			// 
			// btnClear
			// 
			resources.ApplyResources(this.btnClear, "btnClear");
			this.btnClear.Name = "btnClear";
			this.btnClear.UseVisualStyleBackColor = true;
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// btnSendText
			// 
			resources.ApplyResources(this.btnSendText, "btnSendText");
			this.btnSendText.Name = "btnSendText";
			this.btnSendText.UseVisualStyleBackColor = true;
			this.btnSendText.Click += new System.EventHandler(this.btnSendText_Click);
			// 
			// txtSend
			// 
			resources.ApplyResources(this.txtSend, "txtSend");
			this.txtSend.Name = "txtSend";
			// 
			// grpSelectList
			// 
			this.grpSelectList.Controls.Add(this.lblListtext);
			this.grpSelectList.Controls.Add(this.lstList);
			resources.ApplyResources(this.grpSelectList, "grpSelectList");
			this.grpSelectList.Name = "grpSelectList";
			this.grpSelectList.TabStop = false;
			// 
			// lblListtext
			// 
			resources.ApplyResources(this.lblListtext, "lblListtext");
			this.lblListtext.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblListtext.Name = "lblListtext";
			// 
			// lstList
			// 
			resources.ApplyResources(this.lstList, "lstList");
			this.lstList.FormattingEnabled = true;
			this.lstList.Name = "lstList";
			this.lstList.DoubleClick += new System.EventHandler(this.lstList_DoubleClick);
			// 
			// RtnmControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.grpSelectList);
			this.Controls.Add(this.grpSendText);
			this.Controls.Add(this.grpRtnm);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RtnmControl";
			this.Load += new System.EventHandler(this.RtnmControl_Load);
			this.grpRtnm.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trkHelligkeit)).EndInit();
			this.grpSendText.ResumeLayout(false);
			this.grpSendText.PerformLayout();
			this.grpSelectList.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void lstList_DoubleClick(object sender, EventArgs e)
		{
			if (lstList.SelectedIndex < 0)
			{
				return;
			}
			// The list is 0-based while list numbers start at 1, so the first entry selects list
			// 1.
			rtnm.ChangeList(lstList.SelectedIndex + 1);
		}

		private void RtnmControl_Load(object sender, EventArgs e)
		{
			int i = 1;
			// Adds entries 1 to 19; names stored for index 20 or higher are never shown.
			while (i < 20)
			{
				string s = "Anzeigeliste_" + i.ToString();
				if (rtnmLists.ContainsKey(i))
				{
					s = s + " (" + rtnmLists[i] + ")";
				}
				lstList.Items.Add(s);
				i++;
			}
		}

		private void trkHelligkeit_Scroll(object sender, EventArgs e)
		{
			Brightness = trkHelligkeit.Value;
			rtnm.ChangeBrightness(Brightness);
		}

		#endregion Methoden
	}
}
