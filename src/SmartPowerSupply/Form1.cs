using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartPowerSupply
{
	/// <summary>
	/// Main window. It holds the supply's settings, which VoutForm and VinForm read when they open;
	/// an OK in either dialog is applied back here. Flags are ints, nonzero meaning on.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		public float vin_cutoff;
		public float v1_target, v2_target, v3_target;
		public float iout1_max, iout2_max, iout3_max;
		public int output1_enabled, output2_enabled, output3_enabled;
		public int low_current1_enabled, low_current2_enabled, low_current3_enabled;
		public int cutoff1_override, cutoff2_override, cutoff3_override;

		private System.Windows.Forms.Button output1_button;
		private System.Windows.Forms.Button output2_button;
		private System.Windows.Forms.Button output3_button;
		private System.Windows.Forms.Button vin_button;
		private System.Windows.Forms.Label status_label;

		public Form1()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			output1_button = new System.Windows.Forms.Button();
			output2_button = new System.Windows.Forms.Button();
			output3_button = new System.Windows.Forms.Button();
			vin_button = new System.Windows.Forms.Button();
			status_label = new System.Windows.Forms.Label();
			SuspendLayout();

			output1_button.Location = new System.Drawing.Point(12, 45);
			output1_button.Name = "output1_button";
			output1_button.Size = new System.Drawing.Size(100, 23);
			output1_button.Text = "Output 1";
			output1_button.Click += new System.EventHandler(output1_button_Click);

			output2_button.Location = new System.Drawing.Point(118, 45);
			output2_button.Name = "output2_button";
			output2_button.Size = new System.Drawing.Size(100, 23);
			output2_button.Text = "Output 2";
			output2_button.Click += new System.EventHandler(output2_button_Click);

			output3_button.Location = new System.Drawing.Point(224, 45);
			output3_button.Name = "output3_button";
			output3_button.Size = new System.Drawing.Size(100, 23);
			output3_button.Text = "Output 3";
			output3_button.Click += new System.EventHandler(output3_button_Click);

			vin_button.Location = new System.Drawing.Point(12, 74);
			vin_button.Name = "vin_button";
			vin_button.Size = new System.Drawing.Size(100, 23);
			vin_button.Text = "Input Cutoff";
			vin_button.Click += new System.EventHandler(vin_button_Click);

			status_label.Location = new System.Drawing.Point(12, 106);
			status_label.Name = "status_label";
			status_label.Size = new System.Drawing.Size(312, 40);

			ClientSize = new System.Drawing.Size(336, 152);
			Controls.Add(status_label);
			Controls.Add(vin_button);
			Controls.Add(output3_button);
			Controls.Add(output2_button);
			Controls.Add(output1_button);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Name = "Form1";
			Text = "Smart Power Supply";
			ResumeLayout(false);
		}

		private void output1_button_Click(object sender, System.EventArgs e)
		{
			show_vout_form(1);
		}

		private void output2_button_Click(object sender, System.EventArgs e)
		{
			show_vout_form(2);
		}

		private void output3_button_Click(object sender, System.EventArgs e)
		{
			show_vout_form(3);
		}

		private void show_vout_form(int output)
		{
			using (VoutForm form = new VoutForm(this, output))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
					apply_vout_form(form, output);
			}
		}

		private void vin_button_Click(object sender, System.EventArgs e)
		{
			using (VinForm form = new VinForm(this))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
					apply_vin_form(form);
			}
		}

		/// <summary>
		/// Parses a dialog's box in the current culture, the one the dialogs print in. Text that
		/// does not parse is named on the status line.
		/// </summary>
		private bool parse_box(string text, string box, out float value)
		{
			if (float.TryParse(text, out value))
				return true;
			status_label.Text = box + ": \"" + text + "\" is not a number; nothing was changed.";
			return false;
		}

		/// <summary>
		/// Copies an OK'd output dialog into output n's fields; both boxes must parse or no field
		/// changes.
		/// </summary>
		private bool apply_vout_form(VoutForm form, int output)
		{
			float voltage, current;

			if (!parse_box(form.get_voltage_text(), "Voltage", out voltage) ||
				!parse_box(form.get_max_current_text(), "Current Limit", out current))
				return false;

			int enabled = form.get_output_enabled() ? 1 : 0;
			int low_current = form.get_lowc_enabled() ? 1 : 0;
			int cutoff_override = form.get_cutoff_override() ? 1 : 0;
			switch (output)
			{
				case 1:
					v1_target = voltage;
					iout1_max = current;
					output1_enabled = enabled;
					low_current1_enabled = low_current;
					cutoff1_override = cutoff_override;
					break;
				case 2:
					v2_target = voltage;
					iout2_max = current;
					output2_enabled = enabled;
					low_current2_enabled = low_current;
					cutoff2_override = cutoff_override;
					break;
				case 3:
					v3_target = voltage;
					iout3_max = current;
					output3_enabled = enabled;
					low_current3_enabled = low_current;
					cutoff3_override = cutoff_override;
					break;
			}
			return true;
		}

		private bool apply_vin_form(VinForm form)
		{
			float cutoff;

			if (!parse_box(form.get_cutoff_text(), "Input Voltage Cutoff", out cutoff))
				return false;

			vin_cutoff = cutoff;
			cutoff1_override = form.get_override1_checked() ? 1 : 0;
			cutoff2_override = form.get_override2_checked() ? 1 : 0;
			cutoff3_override = form.get_override3_checked() ? 1 : 0;
			return true;
		}
	}
}
