/*
 * Builds a modal settings dialog for one of three supply outputs, preloaded from the owning
 * Form1's fields for that output. The caller constructs it with an output number, shows it, and on
 * OK reads the edited values back through the get_ methods. The dialog keeps no state of its own
 * beyond its controls. The voltage and current come back as raw text, so parsing and range checks
 * fall to the caller.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartPowerSupply
{
	/// <summary>
	/// Closes only through OK or Cancel, or Enter or Esc via AcceptButton and CancelButton, because
	/// ControlBox is off. Each button sets DialogResult, so a ShowDialog caller can tell whether to
	/// apply the values.
	/// </summary>
	public class VoutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox enable_output_checkbox;
		/// <summary>
		/// Typed input is capped at 6 characters by MaxLength, e.g. "12.345", but values set from
		/// code are not limited by it.
		/// </summary>
		private System.Windows.Forms.TextBox voltage_text;
		private System.Windows.Forms.TextBox max_current_text;
		private System.Windows.Forms.CheckBox enable_lowc_mode_checkbox;
		/// <summary>
		/// Hidden along with its help link, yet still filled in by the constructor and read by
		/// get_cutoff_override, so the stored flag comes back unchanged.
		/// </summary>
		private System.Windows.Forms.CheckBox cutoff_override_checkbox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.LinkLabel output_enable_help_label;
		private System.Windows.Forms.LinkLabel low_current_help_label;
		private System.Windows.Forms.LinkLabel voltage_cutoff_help_label;
		private System.Windows.Forms.LinkLabel voltage_help_label;
		private System.Windows.Forms.LinkLabel current_help_label;
		private System.Windows.Forms.Button OK_button;
		private System.Windows.Forms.Button Cancel_button;

		//Required by the Windows Form Designer
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Form must really be a Form1, or the first cast throws InvalidCastException. Outputs 1 to
		/// 3 pick which set of Form1 fields to load; any other number leaves the designer defaults,
		/// including the title "Output Settings".
		/// </summary>
		public VoutForm(System.Windows.Forms.Form Form, int output)
		{
			InitializeComponent();

			// Change the field values based on the passed-in parameters
			switch (output)
			{
				case 1:
					Text = "Output 1 Settings";
					// F2 uses the current culture and rounds to two decimals, e.g. 12.5 becomes
					// "12.50" and 3.456 becomes "3.46".
					voltage_text.Text = ((Form1)Form).v1_target.ToString("F2");
					max_current_text.Text = ((Form1) Form).iout1_max.ToString("F2");

					// Any nonzero flag counts as enabled, so both 1 and -1 check the box.
					if (((Form1) Form).output1_enabled != 0)
						enable_output_checkbox.Checked = true;
					else
						enable_output_checkbox.Checked = false;

					if (((Form1) Form).low_current1_enabled != 0)
						enable_lowc_mode_checkbox.Checked = true;
					else
						enable_lowc_mode_checkbox.Checked = false;

					if (((Form1) Form).cutoff1_override != 0)
						cutoff_override_checkbox.Checked = true;
					else
						cutoff_override_checkbox.Checked = false;
					break;
				case 2:
					Text = "Output 2 Settings";
					voltage_text.Text = ((Form1) Form).v2_target.ToString("F2");
					max_current_text.Text = ((Form1) Form).iout2_max.ToString("F2");

					if (((Form1) Form).output2_enabled != 0)
						enable_output_checkbox.Checked = true;
					else
						enable_output_checkbox.Checked = false;

					if (((Form1) Form).low_current2_enabled != 0)
						enable_lowc_mode_checkbox.Checked = true;
					else
						enable_lowc_mode_checkbox.Checked = false;

					if (((Form1) Form).cutoff2_override != 0)
						cutoff_override_checkbox.Checked = true;
					else
						cutoff_override_checkbox.Checked = false;
					break;
				case 3:
					Text = "Output 3 Settings";
					voltage_text.Text = ((Form1) Form).v3_target.ToString("F2");
					max_current_text.Text = ((Form1) Form).iout3_max.ToString("F2");

					if (((Form1) Form).output3_enabled != 0)
						enable_output_checkbox.Checked = true;
					else
						enable_output_checkbox.Checked = false;

					if (((Form1) Form).low_current3_enabled != 0)
						enable_lowc_mode_checkbox.Checked = true;
					else
						enable_lowc_mode_checkbox.Checked = false;

					if (((Form1) Form).cutoff3_override != 0)
						cutoff_override_checkbox.Checked = true;
					else
						cutoff_override_checkbox.Checked = false;
					break;
			}
		}

		/// <summary>
		/// Leaves every field at its designer default; the controls are still created, so the
		/// getters work.
		/// </summary>
		public VoutForm()
		{
			InitializeComponent();
		}




		//Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose; on the finalizer path
			// only the base class runs.
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
 		}

		/// <summary>
		/// Returns the text as typed, unparsed and possibly empty or non-numeric.
		/// </summary>
		public string get_voltage_text()
		{
			return voltage_text.Text;
		}

		public string get_max_current_text()
		{
			// Same as the voltage text: the caller must parse it with the culture used to format
			// it.
			return max_current_text.Text;
		}

		/// <summary>
		/// Returns the state of the hidden checkbox, so the user cannot change what the constructor
		/// loaded.
		/// </summary>
		public bool get_cutoff_override()
		{
			return cutoff_override_checkbox.Checked;
		}

		public bool get_lowc_enabled()
		{
			return enable_lowc_mode_checkbox.Checked;
		}

		public bool get_output_enabled()
		{
			// The three checkbox getters read Checked directly, so their values after Cancel are
			// whatever the user left.
			return enable_output_checkbox.Checked;
		}


		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.

		private void InitializeComponent()
#region "Windows Form Designer generated code "
		{
			enable_output_checkbox = new System.Windows.Forms.CheckBox();
			voltage_text = new System.Windows.Forms.TextBox();
			max_current_text = new System.Windows.Forms.TextBox();
			enable_lowc_mode_checkbox = new System.Windows.Forms.CheckBox();
			cutoff_override_checkbox = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			output_enable_help_label = new System.Windows.Forms.LinkLabel();
			low_current_help_label = new System.Windows.Forms.LinkLabel();
			voltage_cutoff_help_label = new System.Windows.Forms.LinkLabel();
			voltage_help_label = new System.Windows.Forms.LinkLabel();
			current_help_label = new System.Windows.Forms.LinkLabel();
			OK_button = new System.Windows.Forms.Button();
			Cancel_button = new System.Windows.Forms.Button();
			SuspendLayout();
			// 
			// enable_output_checkbox
			// 
			enable_output_checkbox.AutoSize = true;
			enable_output_checkbox.Location = new System.Drawing.Point(83, 61);
			enable_output_checkbox.Name = "enable_output_checkbox";
			enable_output_checkbox.Size = new System.Drawing.Size(94, 17);
			enable_output_checkbox.TabIndex = 3;
			enable_output_checkbox.Text = "Enable Output";
			enable_output_checkbox.UseVisualStyleBackColor = true;
			// 
			// voltage_text
			// 
			voltage_text.Location = new System.Drawing.Point(83, 9);
			voltage_text.MaxLength = 6;
			voltage_text.Name = "voltage_text";
			voltage_text.Size = new System.Drawing.Size(52, 20);
			voltage_text.TabIndex = 1;
			// 
			// max_current_text
			// 
			max_current_text.Location = new System.Drawing.Point(83, 35);
			max_current_text.MaxLength = 6;
			max_current_text.Name = "max_current_text";
			max_current_text.Size = new System.Drawing.Size(52, 20);
			max_current_text.TabIndex = 2;
			// 
			// enable_lowc_mode_checkbox
			// 
			enable_lowc_mode_checkbox.AutoSize = true;
			enable_lowc_mode_checkbox.Location = new System.Drawing.Point(83, 84);
			enable_lowc_mode_checkbox.Name = "enable_lowc_mode_checkbox";
			enable_lowc_mode_checkbox.Size = new System.Drawing.Size(149, 17);
			enable_lowc_mode_checkbox.TabIndex = 4;
			enable_lowc_mode_checkbox.Text = "Enable Low Current Mode";
			enable_lowc_mode_checkbox.UseVisualStyleBackColor = true;
			// 
			// cutoff_override_checkbox
			// 
			cutoff_override_checkbox.AutoSize = true;
			cutoff_override_checkbox.Location = new System.Drawing.Point(83, 107);
			cutoff_override_checkbox.Name = "cutoff_override_checkbox";
			cutoff_override_checkbox.Size = new System.Drawing.Size(172, 17);
			cutoff_override_checkbox.TabIndex = 5;
			cutoff_override_checkbox.Text = "Enable Voltage Cutoff Override";
			cutoff_override_checkbox.UseVisualStyleBackColor = true;
			cutoff_override_checkbox.Visible = false;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(34, 12);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(43, 13);
			label1.TabIndex = 5;
			label1.Text = "Voltage";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(12, 38);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(65, 13);
			label2.TabIndex = 6;
			label2.Text = "Current Limit";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(138, 12);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(14, 13);
			label3.TabIndex = 7;
			label3.Text = "V";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(138, 38);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(14, 13);
			label4.TabIndex = 8;
			label4.Text = "A";
			// 
			// output_enable_help_label
			// 
			output_enable_help_label.AutoSize = true;
			output_enable_help_label.Location = new System.Drawing.Point(177, 61);
			output_enable_help_label.Name = "output_enable_help_label";
			output_enable_help_label.Size = new System.Drawing.Size(13, 13);
			output_enable_help_label.TabIndex = 9;
			output_enable_help_label.TabStop = true;
			output_enable_help_label.Text = "?";
			output_enable_help_label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(output_enable_help_label_LinkClicked);
			// 
			// low_current_help_label
			// 
			low_current_help_label.AutoSize = true;
			low_current_help_label.Location = new System.Drawing.Point(230, 85);
			low_current_help_label.Name = "low_current_help_label";
			low_current_help_label.Size = new System.Drawing.Size(13, 13);
			low_current_help_label.TabIndex = 10;
			low_current_help_label.TabStop = true;
			low_current_help_label.Text = "?";
			low_current_help_label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(low_current_help_label_LinkClicked);
			// 
			// voltage_cutoff_help_label
			// 
			voltage_cutoff_help_label.AutoSize = true;
			voltage_cutoff_help_label.Location = new System.Drawing.Point(255, 108);
			voltage_cutoff_help_label.Name = "voltage_cutoff_help_label";
			voltage_cutoff_help_label.Size = new System.Drawing.Size(13, 13);
			voltage_cutoff_help_label.TabIndex = 11;
			voltage_cutoff_help_label.TabStop = true;
			voltage_cutoff_help_label.Text = "?";
			voltage_cutoff_help_label.Visible = false;
			voltage_cutoff_help_label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(voltage_cutoff_help_label_LinkClicked);
			// 
			// voltage_help_label
			// 
			voltage_help_label.AutoSize = true;
			voltage_help_label.Location = new System.Drawing.Point(156, 12);
			voltage_help_label.Name = "voltage_help_label";
			voltage_help_label.Size = new System.Drawing.Size(13, 13);
			voltage_help_label.TabIndex = 12;
			voltage_help_label.TabStop = true;
			voltage_help_label.Text = "?";
			voltage_help_label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(voltage_help_label_LinkClicked);
			// 
			// current_help_label
			// 
			current_help_label.AutoSize = true;
			current_help_label.Location = new System.Drawing.Point(156, 38);
			current_help_label.Name = "current_help_label";
			current_help_label.Size = new System.Drawing.Size(13, 13);
			current_help_label.TabIndex = 13;
			current_help_label.TabStop = true;
			current_help_label.Text = "?";
			current_help_label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(current_help_label_LinkClicked);
			// 
			// OK_button
			// 
			OK_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			OK_button.Location = new System.Drawing.Point(12, 130);
			OK_button.Name = "OK_button";
			OK_button.Size = new System.Drawing.Size(75, 23);
			OK_button.TabIndex = 6;
			OK_button.Text = "OK";
			OK_button.UseVisualStyleBackColor = true;
			// 
			// Cancel_button
			// 
			Cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Cancel_button.Location = new System.Drawing.Point(102, 130);
			Cancel_button.Name = "Cancel_button";
			Cancel_button.Size = new System.Drawing.Size(75, 23);
			Cancel_button.TabIndex = 7;
			Cancel_button.Text = "Cancel";
			Cancel_button.UseVisualStyleBackColor = true;
			// 
			// VoutForm
			// 
			AcceptButton = OK_button;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = Cancel_button;
			ClientSize = new System.Drawing.Size(335, 164);
			ControlBox = false;
			Controls.Add(Cancel_button);
			Controls.Add(OK_button);
			Controls.Add(current_help_label);
			Controls.Add(voltage_help_label);
			Controls.Add(voltage_cutoff_help_label);
			Controls.Add(low_current_help_label);
			Controls.Add(output_enable_help_label);
			Controls.Add(label4);
			Controls.Add(label3);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(cutoff_override_checkbox);
			Controls.Add(enable_lowc_mode_checkbox);
			Controls.Add(max_current_text);
			Controls.Add(voltage_text);
			Controls.Add(enable_output_checkbox);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "VoutForm";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Output Settings";
			TopMost = true;
			ResumeLayout(false);
			PerformLayout();
		}
#endregion 

		/// <summary>
		/// Each help link only shows a fixed information box and changes no setting.
		/// </summary>
		private void voltage_help_label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MessageBox.Show("The target voltage setting controls the output voltage of the power supply.  The actual output voltage can be slightly different from the target voltage depending on the load connected to the output.", "Voltage Setting", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void current_help_label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MessageBox.Show("The maximum current sets a software limit on the output current for the supply.  If the output current goes over this setting, the Hydra will automatically adjust the output voltage to reduce the output current.\r\n\r\nNOTE: This is a slow-responding current control loop, so it should not be used to prevent damage to electronics (it does accel at controlling the input current while charging batteries, for example).", "Max Current Setting", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void output_enable_help_label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MessageBox.Show("This setting turns the supply output on or off.", "Output Enable Setting", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void low_current_help_label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MessageBox.Show("Low-current mode allows the Hydra to perform more efficiently when the output current is very low.  The efficiency is improved at the expense of limiting the total available output current.", "Low Current Mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void voltage_cutoff_help_label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Reachable only if the hidden cutoff help link is made visible.
			MessageBox.Show("The input voltage cutoff feature disables the Hydra outputs if the input voltage drops too low.  This helps protect batteries from being over-discharged.\r\n\r\nThe cutoff override setting allows the output to remain enabled even if the input voltage drops below the threshold.", "Input Voltage Cutoff Override", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
} 
