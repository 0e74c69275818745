/*
 * Edits a list of Communication.CommunicationSettings: a list box shows every entry, and the
 * selected entry is loaded into a CommunicationSettingsControl for editing. Switching the
 * selection first saves the control's edits into the entry being left, then loads the new one. Add
 * and Remove change a private copy of the list and rebuild the list box from it, and a change
 * reported by the control rebuilds it while keeping the selection. Callers read the result through
 * GetCommunicationSettings after the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
    public class CommunicationSettingsCollection : Form
    {
        private List<Communication.CommunicationSettings> _settings;
        private IContainer components;

        #region Constructors
        public CommunicationSettingsCollection(Communication.CommunicationSettings[] settings)
        {
            InitializeComponent();
            // A new list is built, so adding or removing entries leaves the caller's array
            // untouched, though the entries themselves are the same objects.
            _settings = new List<Communication.CommunicationSettings>(settings);
        }
        #endregion

        #region Events
        private void CommunicationSettingsCollection_Load(object sender, EventArgs e)
        {
            RefreshList(false);
        }

        private DateTime _escapeTime = DateTime.MinValue;
        private void CommunicationSettingsCollection_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Escape)
            {
                if(DateTime.Now.Subtract(_escapeTime).TotalSeconds < 1)
                {
                    Close();
                }
                _escapeTime = DateTime.Now;
            }
        }

        private void listBoxSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edits are saved only while the control is enabled; the designer code creates it
            // disabled, so the first selection saves nothing.
            if(_communicationSettingsControl.Enabled)
            {
                _communicationSettingsControl.SaveCommunicationSettings();
            }

            _communicationSettingsControl.SetCommunicationSettings(
                listBoxSettings.SelectedItem as Communication.CommunicationSettings);

            buttonRemove.Enabled = (listBoxSettings.SelectedItem != null);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            Remove();
        }

        private void Remove()
        {
            if(listBoxSettings.SelectedIndex < 0)
            {
                return;
            }

            _settings.Remove(listBoxSettings.SelectedItem as Communication.CommunicationSettings);
            RefreshList(false);
        }

        /// <summary>
        /// With reselect, the SelectedIndexChanged handler is detached while the items are
        /// replaced, so rebuilding the list and restoring the old index neither save nor reload the
        /// control. Example: with three entries and index 1 selected, the list is refilled and
        /// index 1 is selected again without raising the handler.
        /// </summary>
        private void RefreshList(bool reselect)
        {
            int selected = listBoxSettings.SelectedIndex;
            
            if(reselect)
            {
                listBoxSettings.SelectedIndexChanged -= listBoxSettings_SelectedIndexChanged;
            }

            listBoxSettings.Items.Clear();
            listBoxSettings.Items.AddRange(_settings.ToArray());

            if (reselect && selected >= 0 && selected < listBoxSettings.Items.Count)
            {
                listBoxSettings.SelectedIndex = selected;
                listBoxSettings.SelectedIndexChanged += listBoxSettings_SelectedIndexChanged;
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            Add();
        }

        private void Add()
        {
            var settings = new Communication.CommunicationSettings();
            _settings.Add(settings);
            RefreshList(false);
            // Selecting the new entry raises SelectedIndexChanged, which saves the previous entry
            // and loads this one into the control.
            listBoxSettings.SelectedItem = settings;
        }

        private void _communicationSettingsControl_PropertyChanged()
        {
            RefreshList(true);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Only this path sets OK; closing by Escape leaves another result, and
            // CommunicationSettingsCollectionEditor then keeps the original array.
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        #region Methods
        public Communication.CommunicationSettings[] GetCommunicationSettings()
        {
            return _settings.ToArray();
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
            this.listBoxSettings = new System.Windows.Forms.ListBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this._communicationSettingsControl = new evdaro.UserInterfaces.CommunicationSettingsControl();
            this.SuspendLayout();
            // 
            // listBoxSettings
            // 
            this.listBoxSettings.FormattingEnabled = true;
            this.listBoxSettings.Location = new System.Drawing.Point(8, 8);
            this.listBoxSettings.Name = "listBoxSettings";
            this.listBoxSettings.Size = new System.Drawing.Size(256, 134);
            this.listBoxSettings.TabIndex = 0;
            this.listBoxSettings.SelectedIndexChanged += new System.EventHandler(this.listBoxSettings_SelectedIndexChanged);
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(440, 144);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 3;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Image = global::evdaro.Communication.Properties.Resources.edit_cut_2;
            this.buttonRemove.Location = new System.Drawing.Point(40, 144);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(24, 24);
            this.buttonRemove.TabIndex = 5;
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = global::evdaro.Communication.Properties.Resources.list_add_5;
            this.buttonAdd.Location = new System.Drawing.Point(8, 144);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(24, 24);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // _communicationSettingsControl
            // 
            this._communicationSettingsControl.Enabled = false;
            this._communicationSettingsControl.Location = new System.Drawing.Point(272, 8);
            this._communicationSettingsControl.Name = "_communicationSettingsControl";
            this._communicationSettingsControl.Size = new System.Drawing.Size(246, 136);
            this._communicationSettingsControl.TabIndex = 1;
            this._communicationSettingsControl.PropertyChanged += new evdaro.UserInterfaces.CommunicationSettingsControl.PropertyChangedEventHandler(this._communicationSettingsControl_PropertyChanged);
            // 
            // CommunicationSettingsCollection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(527, 175);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this._communicationSettingsControl);
            this.Controls.Add(this.listBoxSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommunicationSettingsCollection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Communication Settings";
            this.Load += new System.EventHandler(this.CommunicationSettingsCollection_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.CommunicationSettingsCollection_KeyUp);
            this.ResumeLayout(false);

        }

        #endregion

        private ListBox listBoxSettings;
        private CommunicationSettingsControl _communicationSettingsControl;
        private Button buttonOk;
        private Button buttonAdd;
        private Button buttonRemove;
    }
}
