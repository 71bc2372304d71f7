/*
 * Builds the frame the other dialogs fill: a padded Body panel above a button row whose
 * right-to-left flow puts Cancel at the right edge and OK to its left. Enter presses OK and Escape
 * presses Cancel through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;

namespace HDFAT
{
    /// <summary>
    /// Base of the HDFAT dialogs: a Body panel for the choices, above OK and Cancel buttons that
    /// close the dialog with DialogResult.OK and DialogResult.Cancel.
    /// </summary>
    public class OkCancelDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        public OkCancelDialog()
        {
            this.InitializeComponent();
        }

        protected System.Windows.Forms.Panel Body;
        /// <summary>
        /// A subclass may set its DialogResult to None so that only its own Click handler closes
        /// the dialog, as LicenseDialog does.
        /// </summary>
        protected System.Windows.Forms.Button OK;
        protected System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.FlowLayoutPanel ButtonPanel;

        /// <summary>
        /// Initializes members of the OkCancelDialog class.
        /// </summary>
        private void InitializeComponent()
        {
            this.Body = new System.Windows.Forms.Panel();
            this.ButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.ButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Body
            // 
            this.Body.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Body.Name = "Body";
            this.Body.Padding = new System.Windows.Forms.Padding(8);
            this.Body.TabIndex = 0;
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.Cancel);
            this.ButtonPanel.Controls.Add(this.OK);
            this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Padding = new System.Windows.Forms.Padding(4);
            this.ButtonPanel.Size = new System.Drawing.Size(320, 44);
            this.ButtonPanel.TabIndex = 1;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(90, 30);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(90, 30);
            this.Cancel.TabIndex = 1;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            // 
            // OkCancelDialog
            // 
            this.AcceptButton = this.OK;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.Controls.Add(this.Body);
            this.Controls.Add(this.ButtonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OkCancelDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
