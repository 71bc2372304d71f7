using System;
using System.Windows.Forms;

namespace HDFAT
{
    /// <summary>
    /// Make Handheld Pass Through: picks the handheld model that the download file is meant for.
    /// </summary>
    public class PassThrough : OkCancelDialog
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        public PassThrough()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The chosen handheld model, one of the names that MainForm.CreatePassThrough_Click knows.
        /// </summary>
        public string PassThroughModelString
        {
            get { return (string)this.ModelBox.SelectedItem; }
        }

        /// <summary>
        /// The save-dialog filter for the pass-through file, in the two formats that can be written.
        /// </summary>
        public string GetFilterString
        {
            get { return this.PassThroughModelString + " Pass Through Files|*.DAT;*.S37"; }
        }

        private System.Windows.Forms.Label ModelLabel;
        private System.Windows.Forms.ComboBox ModelBox;

        /// <summary>
        /// Initializes members of the PassThrough class.
        /// </summary>
        private void InitializeComponent()
        {
            this.ModelLabel = new System.Windows.Forms.Label();
            this.ModelBox = new System.Windows.Forms.ComboBox();
            this.Body.SuspendLayout();
            this.SuspendLayout();
            // 
            // ModelLabel
            // 
            this.ModelLabel.AutoSize = true;
            this.ModelLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ModelLabel.Name = "ModelLabel";
            this.ModelLabel.TabIndex = 1;
            this.ModelLabel.Text = "Handheld Model:";
            // 
            // ModelBox
            // 
            this.ModelBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ModelBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ModelBox.Items.AddRange(new object[] {
            "900i", "9800i", "9400i", "9300i", "3410i", "3450i", "3510i",
            "3550i", "3600i", "3700i", "9600i", "9900i", "9500i", "9550i"});
            this.ModelBox.Name = "ModelBox";
            this.ModelBox.SelectedIndex = 0;
            this.ModelBox.TabIndex = 0;
            // 
            // PassThrough
            // 
            this.Body.Controls.Add(this.ModelBox);
            this.Body.Controls.Add(this.ModelLabel);
            this.ClientSize = new System.Drawing.Size(320, 120);
            this.Name = "PassThrough";
            this.Text = "Make Handheld Pass Through";
            this.Body.ResumeLayout(false);
            this.Body.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
