using System;
using System.Windows.Forms;
using FirmwareGenerator;

namespace HDFAT
{
    /// <summary>
    /// Select Target Model: one radio button per model name, the first one chosen when it opens.
    /// </summary>
    public class ModelSelectorDialog : OkCancelDialog
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        public ModelSelectorDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The model names to choose from, one radio button each, in list order.
        /// </summary>
        public StringList Options
        {
            set
            {
                this.ModelList.Controls.Clear();
                foreach (string model in value)
                {
                    RadioButton option = new RadioButton();
                    option.AutoSize = true;
                    option.Text = model;
                    this.ModelList.Controls.Add(option);
                }
                if (this.ModelList.Controls.Count > 0)
                    ((RadioButton)this.ModelList.Controls[0]).Checked = true;
            }
        }

        /// <summary>
        /// The name of the chosen model, or null when there is none to choose.
        /// </summary>
        public string SelectedModel
        {
            get
            {
                foreach (RadioButton option in this.ModelList.Controls)
                {
                    if (option.Checked)
                        return option.Text;
                }
                return null;
            }
        }

        private System.Windows.Forms.FlowLayoutPanel ModelList;

        /// <summary>
        /// Initializes members of the ModelSelectorDialog class.
        /// </summary>
        private void InitializeComponent()
        {
            this.ModelList = new System.Windows.Forms.FlowLayoutPanel();
            this.Body.SuspendLayout();
            this.SuspendLayout();
            // 
            // ModelList
            // 
            this.ModelList.AutoScroll = true;
            this.ModelList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModelList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.ModelList.Name = "ModelList";
            this.ModelList.TabIndex = 0;
            this.ModelList.WrapContents = false;
            // 
            // ModelSelectorDialog
            // 
            this.Body.Controls.Add(this.ModelList);
            this.ClientSize = new System.Drawing.Size(320, 480);
            this.Name = "ModelSelectorDialog";
            this.Text = "Select Target Model";
            this.Body.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
