using System;
using System.Windows.Forms;
using FirmwareGenerator;

namespace HDFAT
{
    /// <summary>
    /// Picks the block whose header a new block copies, when MainForm.ReferenceBlockGet finds none.
    /// </summary>
    public class SelectBlock : OkCancelDialog
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        public SelectBlock()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lists each block's FileName in Blocks order, the first one chosen.
        /// </summary>
        public void LoadBlocks(ref NSR_Support.FirmwareDetails firmware)
        {
            this.BlockList.Items.Clear();
            foreach (NSR block in firmware.Blocks)
            {
                this.BlockList.Items.Add(block.FileName);
            }
            if (this.BlockList.Items.Count > 0)
                this.BlockList.SelectedIndex = 0;
        }

        /// <summary>
        /// The index into Blocks of the chosen block.
        /// </summary>
        public int GetBlockIndex()
        {
            return this.BlockList.SelectedIndex;
        }

        private System.Windows.Forms.ListBox BlockList;

        /// <summary>
        /// Initializes members of the SelectBlock class.
        /// </summary>
        private void InitializeComponent()
        {
            this.BlockList = new System.Windows.Forms.ListBox();
            this.Body.SuspendLayout();
            this.SuspendLayout();
            // 
            // BlockList
            // 
            this.BlockList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BlockList.Name = "BlockList";
            this.BlockList.TabIndex = 0;
            // 
            // SelectBlock
            // 
            this.Body.Controls.Add(this.BlockList);
            this.Name = "SelectBlock";
            this.Text = "Select Reference Block";
            this.Body.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
