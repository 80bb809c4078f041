/*
 * Modal settings dialog for an input voltage cutoff and three per-output cutoff overrides. The
 * parent-taking constructor copies the current values from a Form1 into the text box and check
 * boxes, and the get_ methods expose the edited values for the caller after the dialog closes. OK
 * and Cancel close the dialog through their DialogResult values, and as AcceptButton and
 * CancelButton they also answer Enter and Escape.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartPowerSupply
{
    public class VinForm : Form
    {
        private System.ComponentModel.Container components;
        private Button OK_button;

        private Button Cancel_button;

        private TextBox cutoff_text;

        private Label label1;

        private LinkLabel help_link_label;

        private Label label2;

        private CheckBox override1_checkbox;

        private CheckBox override2_checkbox;

        private CheckBox override3_checkbox;

        /// <summary>
        /// parent must be a Form1, or the cast throws. Any exception here disposes the form before
        /// it propagates, because created is set only after the last control is filled.
        /// </summary>
        public VinForm(Form parent)
        {
            float curr_cutoff;
            int c1, c2, c3;
            bool created = false;

            try
            {
                InitializeComponent();

                curr_cutoff = ((Form1)parent).vin_cutoff;
                c3 = ((Form1)parent).cutoff3_override;
                c2 = ((Form1)parent).cutoff2_override;
                c1 = ((Form1)parent).cutoff1_override;

                // "F2" shows two decimals, so a cutoff of 11.5 appears as "11.50" using the
                // current culture's separator.
                this.cutoff_text.Text = curr_cutoff.ToString("F2");

                // Any nonzero override value counts as enabled, e.g. 2 checks the box just like 1.
                if (c1 != 0)
                    this.override1_checkbox.Checked = true;
                else
                    this.override1_checkbox.Checked = false;

                if (c2 != 0)
                    this.override2_checkbox.Checked = true;
                else
                    this.override2_checkbox.Checked = false;

                if (c3 != 0)
                {
                    this.override3_checkbox.Checked = true;
                    created = true;
                }
                else
                {
                    this.override3_checkbox.Checked = false;
                    created = true;
                }
            }
            finally
            {
                if (!created)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Leaves the text box empty and all three boxes unchecked.
        /// </summary>
        public VinForm()
        {
            bool created = false;

            try
            {
                InitializeComponent();
                created = true;
            }
            finally
            {
                if (!created)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns the raw text without parsing, so the caller must convert and validate it.
        /// </summary>
        public String get_cutoff_text()
        {
            return this.cutoff_text.Text;
        }

        public bool get_override1_checked()
        {
            return this.override1_checkbox.Checked;
        }

        public bool get_override2_checked()
        {
            return this.override2_checkbox.Checked;
        }

        public bool get_override3_checked()
        {
            return this.override3_checkbox.Checked;
        }

        /// <summary>
        /// components is never created by InitializeComponent, so the null check is what keeps this
        /// from throwing.
        /// </summary>
        private void dispose_components()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        /// <summary>
        /// Layout is suspended while controls are configured and resumed at the end, so the form
        /// lays out once. MaxLength limits typed input to five characters, enough for a value such
        /// as 12.50.
        /// </summary>
        private void InitializeComponent()
        {
            OK_button = new System.Windows.Forms.Button();
            Cancel_button = new System.Windows.Forms.Button();
            cutoff_text = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            help_link_label = new System.Windows.Forms.LinkLabel();
            label2 = new System.Windows.Forms.Label();
            override1_checkbox = new System.Windows.Forms.CheckBox();
            override2_checkbox = new System.Windows.Forms.CheckBox();
            override3_checkbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();

            this.OK_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK_button.Location = new System.Drawing.Point(69, 143);
            this.OK_button.Name = "OK_button";
            this.OK_button.Size = new System.Drawing.Size(75, 23);
            this.OK_button.TabIndex = 0;
            this.OK_button.Text = "OK";
            this.OK_button.UseVisualStyleBackColor = true;
            this.OK_button.MouseClick += new MouseEventHandler(OK_button_MouseClick);

            this.Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_button.Location = new System.Drawing.Point(150, 143);
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.Size = new System.Drawing.Size(75, 23);
            this.Cancel_button.TabIndex = 1;
            this.Cancel_button.Text = "Cancel";
            this.Cancel_button.UseVisualStyleBackColor = true;

            this.cutoff_text.AcceptsTab = true;
            this.cutoff_text.Location = new System.Drawing.Point(141, 20);
            this.cutoff_text.MaxLength = 5;
            this.cutoff_text.Name = "cutoff_text";
            this.cutoff_text.Size = new System.Drawing.Size(51, 20);
            this.cutoff_text.TabIndex = 0;
            this.cutoff_text.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.cutoff_text.WordWrap = false;

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Input Voltage Cutoff:";

            this.help_link_label.AutoSize = true;
            this.help_link_label.Location = new System.Drawing.Point(218, 23);
            this.help_link_label.Name = "help_link_label";
            this.help_link_label.Size = new System.Drawing.Size(13, 13);
            this.help_link_label.TabIndex = 4;
            this.help_link_label.TabStop = true;
            this.help_link_label.Text = "?";
            this.help_link_label.LinkClicked += new LinkLabelLinkClickedEventHandler(this.help_link_label_LinkClicked);

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(195, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(14, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "V";

            this.override1_checkbox.AutoSize = true;
            this.override1_checkbox.Location = new System.Drawing.Point(15, 56);
            this.override1_checkbox.Name = "override1_checkbox";
            this.override1_checkbox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.override1_checkbox.Size = new System.Drawing.Size(141, 17);
            this.override1_checkbox.TabIndex = 6;
            this.override1_checkbox.Text = "Output 1 Cutoff Override";
            this.override1_checkbox.UseVisualStyleBackColor = true;

            this.override2_checkbox.AutoSize = true;
            this.override2_checkbox.Location = new System.Drawing.Point(15, 79);
            this.override2_checkbox.Name = "override2_checkbox";
            this.override2_checkbox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.override2_checkbox.Size = new System.Drawing.Size(141, 17);
            this.override2_checkbox.TabIndex = 7;
            this.override2_checkbox.Text = "Output 2 Cutoff Override";
            this.override2_checkbox.UseVisualStyleBackColor = true;

            this.override3_checkbox.AutoSize = true;
            this.override3_checkbox.Location = new System.Drawing.Point(15, 102);
            this.override3_checkbox.Name = "override3_checkbox";
            this.override3_checkbox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.override3_checkbox.Size = new System.Drawing.Size(141, 17);
            this.override3_checkbox.TabIndex = 8;
            this.override3_checkbox.Text = "Output 3 Cutoff Override";
            this.override3_checkbox.UseVisualStyleBackColor = true;
            AcceptButton = this.OK_button;
            AutoScaleDimensions = new SizeF(6F, 13F);

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_button;
            this.ClientSize = new System.Drawing.Size(249, 178);
            this.ControlBox = false;
            this.Controls.Add(override3_checkbox);
            this.Controls.Add(override2_checkbox);
            this.Controls.Add(override1_checkbox);
            this.Controls.Add(label2);
            this.Controls.Add(help_link_label);
            this.Controls.Add(label1);
            this.Controls.Add(cutoff_text);
            this.Controls.Add(Cancel_button);
            this.Controls.Add(OK_button);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VinForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Input Voltage Cutoff Settings";
            this.TopMost = true;
            base.ResumeLayout(false);
            base.PerformLayout();

        }

        /// <summary>
        /// Shows the explanation in a modal box; it does not change any setting.
        /// </summary>
        private void help_link_label_LinkClicked(Object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show("The input voltage cutoff setting is used to help prevent the Hydra from over-discharging batteries.\r\n\r\nIf the input voltage drops below the cutoff threshold (even if only for a moment) all outputs all disabled except those with the cutoff override enabled.\r\n\r\nThe outputs will not be re-enabled until the voltage is above the threshold and the Hydra has been restarted.\r\n\r\nThe cutoff override allows only some outputs to be disabled on a low voltage condition, so that (for example) low current controls can continue running while higher current outputs are disabled.", "Input voltage cutoff", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void OK_button_Click(Object sender, EventArgs e)
        {
        }

        private void OK_button_MouseClick(Object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// On disposing, the finally block makes sure the base form is disposed even if freeing
        /// components throws; the finalizer path only calls the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    dispose_components();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

    }
}
