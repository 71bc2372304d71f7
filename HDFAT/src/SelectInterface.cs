using System;
using System.Windows.Forms;
using FirmwareGenerator;

namespace HDFAT
{
    /// <summary>
    /// Attach Config File: picks the interface that the attached configuration sets active.
    /// </summary>
    public class SelectInterface : OkCancelDialog
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        public SelectInterface()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lists the four-character interface codes, the first one chosen. A pass-through file
        /// offers only the codes that the command line's /i accepts.
        /// </summary>
        public void DialogInitialize(StringList interfaces, bool isPassThroughUseCase)
        {
            this.InterfaceBox.Items.Clear();
            foreach (string interfaceId in interfaces)
            {
                if (!isPassThroughUseCase || CmdLineParams.IsRecognizedInterface(interfaceId))
                    this.InterfaceBox.Items.Add(interfaceId);
            }
            if (this.InterfaceBox.Items.Count > 0)
                this.InterfaceBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The chosen interface code, or null when none was offered.
        /// </summary>
        public string SelectedInterface()
        {
            return (string)this.InterfaceBox.SelectedItem;
        }

        private System.Windows.Forms.ListBox InterfaceBox;

        /// <summary>
        /// Initializes members of the SelectInterface class.
        /// </summary>
        private void InitializeComponent()
        {
            this.InterfaceBox = new System.Windows.Forms.ListBox();
            this.Body.SuspendLayout();
            this.SuspendLayout();
            // 
            // InterfaceBox
            // 
            this.InterfaceBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InterfaceBox.Name = "InterfaceBox";
            this.InterfaceBox.TabIndex = 0;
            // 
            // SelectInterface
            // 
            this.Body.Controls.Add(this.InterfaceBox);
            this.Name = "SelectInterface";
            this.Text = "Select Interface";
            this.Body.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
