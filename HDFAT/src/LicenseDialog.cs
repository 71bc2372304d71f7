using System;
using System.Windows.Forms;

namespace HDFAT
{
    /// <summary>
    /// Takes a license key for the License Key button. OK hands the key to the license manager;
    /// the dialog closes with DialogResult.OK only when the key is accepted.
    /// </summary>
    public class LicenseDialog : OkCancelDialog
    {
        private LicenseManager m_licenseMgr;

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="licenseMgr">The license manager that MainForm asks.</param>
        public LicenseDialog(ref LicenseManager licenseMgr)
        {
            this.InitializeComponent();
            this.m_licenseMgr = licenseMgr;
        }

        /// <summary>
        /// Event handler for the OK button. A refused key keeps the dialog open.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            if (this.m_licenseMgr.LicenseKeySet(this.KeyText.Text))
                this.DialogResult = DialogResult.OK;
            else
                MessageBox.Show("The license key is not valid.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private System.Windows.Forms.Label KeyLabel;
        private System.Windows.Forms.TextBox KeyText;

        /// <summary>
        /// Initializes members of the LicenseDialog class.
        /// </summary>
        private void InitializeComponent()
        {
            this.KeyLabel = new System.Windows.Forms.Label();
            this.KeyText = new System.Windows.Forms.TextBox();
            this.Body.SuspendLayout();
            this.SuspendLayout();
            // 
            // KeyLabel
            // 
            this.KeyLabel.AutoSize = true;
            this.KeyLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.KeyLabel.Name = "KeyLabel";
            this.KeyLabel.TabIndex = 1;
            this.KeyLabel.Text = "License Key:";
            // 
            // KeyText
            // 
            this.KeyText.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.KeyText.Name = "KeyText";
            this.KeyText.TabIndex = 0;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.None;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // LicenseDialog
            // 
            this.Body.Controls.Add(this.KeyText);
            this.Body.Controls.Add(this.KeyLabel);
            this.ClientSize = new System.Drawing.Size(400, 120);
            this.Name = "LicenseDialog";
            this.Text = "License Key";
            this.Body.ResumeLayout(false);
            this.Body.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
