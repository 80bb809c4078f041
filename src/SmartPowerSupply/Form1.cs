/*
 * Holds a copy of the supply's ten 4-byte registers in public fields and keeps it in step with the
 * supply over a SerialConnector. Connecting sends a batch read of the ten registers. Each reply
 * comes back through the connector's events, or on Mono through the timer poll, is queued onto the
 * window thread by BeginInvoke, and is decoded by show_reply into the fields and the status line.
 * An output or cutoff button opens a dialog that reads the fields; an OK whose boxes parse is
 * copied back by apply_vout_form or apply_vin_form, and write_settings then sends all ten
 * registers at once. A write without an open port is reported by the connector's error event,
 * which lands on the status line.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace SmartPowerSupply
{
	/// <summary>
	/// Main window. It holds the supply's settings, which VoutForm and VinForm read when they open;
	/// an OK in either dialog is applied back here and written to the supply. Flags are ints,
	/// nonzero meaning on.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Register layout shared by show_reply and write_settings: the cutoff is register 0, and
		/// output n's flags, voltage target and current limit are registers 3n-2, 3n-1 and 3n, so
		/// output 2 uses registers 4, 5 and 6.
		/// </summary>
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
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox port_combo;
		private System.Windows.Forms.Button connect_button;
		private System.Windows.Forms.Timer serial_timer;

		private SerialConnector connector;

		public Form1()
		{
			InitializeComponent();

			// 8 data bits, no parity and one stop bit are the port's defaults.
			connector = new SerialConnector();
			connector.BaudRate = 115200;
			connector.OnSerialPacketReceived += new SerialPacketReceivedEventHandler(connector_OnSerialPacketReceived);
			connector.OnSerialPacketError += new SerialPacketErrorEventHandler(connector_OnSerialPacketError);
			// The list is filled once here, so a port that appears later has to be typed into the
			// box.
			port_combo.Items.AddRange(SerialPort.GetPortNames());
			// Mono never raises DataReceived, so there the timer reads what has arrived.
			serial_timer.Enabled = Type.GetType("Mono.Runtime") != null;
		}

		private void InitializeComponent()
		{
			output1_button = new System.Windows.Forms.Button();
			output2_button = new System.Windows.Forms.Button();
			output3_button = new System.Windows.Forms.Button();
			vin_button = new System.Windows.Forms.Button();
			status_label = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			port_combo = new System.Windows.Forms.ComboBox();
			connect_button = new System.Windows.Forms.Button();
			serial_timer = new System.Windows.Forms.Timer();
			SuspendLayout();

			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(12, 15);
			label1.Name = "label1";
			label1.Text = "Port";

			// Typing is allowed, since under Mono a port can be any path.
			port_combo.Location = new System.Drawing.Point(50, 12);
			port_combo.Name = "port_combo";
			port_combo.Size = new System.Drawing.Size(168, 21);

			connect_button.Location = new System.Drawing.Point(224, 11);
			connect_button.Name = "connect_button";
			connect_button.Size = new System.Drawing.Size(100, 23);
			connect_button.Text = "Connect";
			connect_button.Click += new System.EventHandler(connect_button_Click);

			serial_timer.Interval = 50;
			serial_timer.Tick += new System.EventHandler(serial_timer_Tick);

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
			Controls.Add(connect_button);
			Controls.Add(port_combo);
			Controls.Add(label1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Name = "Form1";
			Text = "Smart Power Supply";
			FormClosed += new System.Windows.Forms.FormClosedEventHandler(Form1_FormClosed);
			ResumeLayout(false);
		}

		private void Form1_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// The timer stops before the connector closes so that no later tick polls it.
			serial_timer.Stop();
			connector.Close();
		}

		/// <summary>
		/// (Re)opens the connector on the port box's port and asks the supply for its settings.
		/// </summary>
		private void connect_button_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Closing first lets a later click switch to another port, and PortName is then
				// set on a closed connector.
				connector.Close();
				connector.PortName = port_combo.Text;
				connector.Open();
			}
			catch (Exception ex)
			{
				// On failure nothing is sent, and the exception text goes to the status line.
				status_label.Text = "Could not open " + port_combo.Text + ": " + ex.Message;
				return;
			}
			status_label.Text = "Connected to " + port_combo.Text;

			// Read request: the batch flag 0x40 plus length 10 in bits 2 to 5 (10 << 2 = 0x28)
			// gives descriptor 0x68 at address 0 with no data, a 7-byte frame; the supply answers
			// with all ten registers.
			SerialPacket packet = new SerialPacket();
			packet.IsBatch = true;
			packet.BatchLength = 10;
			connector.TransmitPacket(packet);
		}

		private void serial_timer_Tick(object sender, System.EventArgs e)
		{
			// Polls only when bytes are waiting, and calls the connector's receive handler
			// directly with null event args.
			if (connector.IsOpen && connector.BytesToRead > 0)
				connector.SerialDataReceived(connector, null);
		}

		// The connector's events fire on a worker thread on .NET, so they hand over to the window.
		private void connector_OnSerialPacketReceived(SerialPacket packet)
		{
			// BeginInvoke queues show_reply on the window thread and returns at once; it needs the
			// window handle, so replies reach the form only after it has been created.
			BeginInvoke(new SerialPacketReceivedEventHandler(show_reply), new object[] { packet });
		}

		private void connector_OnSerialPacketError(String message)
		{
			BeginInvoke(new SerialPacketErrorEventHandler(show_status), new object[] { message });
		}

		private void show_status(String message)
		{
			status_label.Text = message;
		}

		private void show_reply(SerialPacket packet)
		{
			// Checks run in this order: a refusal is reported even when the packet carries data, a
			// packet with no data is read as the acknowledgement of a write, and only a full
			// ten-register batch from address 0 is decoded; any other reply leaves fields and
			// status as they were.
			if (packet.CommandFailed != 0)
				status_label.Text = "The supply refused the command at register " + packet.Address;
			else if (!packet.HasData)
				status_label.Text = "Settings written to the supply";
			else if (packet.IsBatch && packet.BatchLength == 10 && packet.Address == 0)
			{
				// get_float takes register numbers but GetDataByte takes byte offsets: flags sit
				// at 4r, 4r+1 and 4r+2 for registers 1, 4 and 7, so output 2's flags are bytes 16
				// to 18, and each flag register's fourth byte is not read.
				vin_cutoff = get_float(packet, 0);
				output1_enabled = packet.GetDataByte(4);
				low_current1_enabled = packet.GetDataByte(5);
				cutoff1_override = packet.GetDataByte(6);
				v1_target = get_float(packet, 2);
				iout1_max = get_float(packet, 3);
				output2_enabled = packet.GetDataByte(16);
				low_current2_enabled = packet.GetDataByte(17);
				cutoff2_override = packet.GetDataByte(18);
				v2_target = get_float(packet, 5);
				iout2_max = get_float(packet, 6);
				output3_enabled = packet.GetDataByte(28);
				low_current3_enabled = packet.GetDataByte(29);
				cutoff3_override = packet.GetDataByte(30);
				v3_target = get_float(packet, 8);
				iout3_max = get_float(packet, 9);
				status_label.Text = "Settings read from the supply";
			}
		}

		/// <summary>
		/// Sends every setting as the ten registers from address 0, each 4 bytes, high byte first.
		/// </summary>
		private void write_settings()
		{
			// The descriptor is 0x80 | 0x40 | (10 << 2) = 0xE8, and the frame is 47 bytes: three
			// tag bytes, descriptor, address, 40 data bytes and a 2-byte checksum.
			SerialPacket packet = new SerialPacket();
			packet.HasData = true;
			packet.IsBatch = true;
			packet.BatchLength = 10;
			set_float(packet, 0, vin_cutoff);
			set_flags(packet, 1, output1_enabled, low_current1_enabled, cutoff1_override);
			set_float(packet, 2, v1_target);
			set_float(packet, 3, iout1_max);
			set_flags(packet, 4, output2_enabled, low_current2_enabled, cutoff2_override);
			set_float(packet, 5, v2_target);
			set_float(packet, 6, iout2_max);
			set_flags(packet, 7, output3_enabled, low_current3_enabled, cutoff3_override);
			set_float(packet, 8, v3_target);
			set_float(packet, 9, iout3_max);
			connector.TransmitPacket(packet);
		}

		private static void set_float(SerialPacket packet, int register, float value)
		{
			// BitConverter gives host order, so on a little-endian host the bytes are reversed to
			// put the high byte first: 5.0f is 0x40A00000 and goes out as 40 A0 00 00 at bytes 8
			// to 11 for register 2.
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			for (int i = 0; i < 4; i++)
				packet.SetDataByte(register * 4 + i, bytes[i]);
		}

		private static float get_float(SerialPacket packet, int register)
		{
			byte[] bytes = new byte[4];
			for (int i = 0; i < 4; i++)
				bytes[i] = packet.GetDataByte(register * 4 + i);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return BitConverter.ToSingle(bytes, 0);
		}

		private static void set_flags(SerialPacket packet, int register, int enabled, int low_current, int cutoff_override)
		{
			// Any nonzero flag is sent as 1, so a field holding 7 goes out as 1; the fourth byte
			// is always 0.
			packet.SetDataByte(register * 4, (byte)(enabled != 0 ? 1 : 0));
			packet.SetDataByte(register * 4 + 1, (byte)(low_current != 0 ? 1 : 0));
			packet.SetDataByte(register * 4 + 2, (byte)(cutoff_override != 0 ? 1 : 0));
			packet.SetDataByte(register * 4 + 3, 0);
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
			// The dialog reads this form's fields while it is built, and the using block disposes
			// it after its modal loop ends; settings are sent only on OK with boxes that parse.
			using (VoutForm form = new VoutForm(this, output))
			{
				if (form.ShowDialog(this) == DialogResult.OK && apply_vout_form(form, output))
					write_settings();
			}
		}

		private void vin_button_Click(object sender, System.EventArgs e)
		{
			using (VinForm form = new VinForm(this))
			{
				if (form.ShowDialog(this) == DialogResult.OK && apply_vin_form(form))
					write_settings();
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

			// || stops at the first box that fails, so a bad voltage is the one named and the
			// current box is not parsed; either failure returns before any field is touched.
			if (!parse_box(form.get_voltage_text(), "Voltage", out voltage) ||
				!parse_box(form.get_max_current_text(), "Current Limit", out current))
				return false;

			int enabled = form.get_output_enabled() ? 1 : 0;
			int low_current = form.get_lowc_enabled() ? 1 : 0;
			int cutoff_override = form.get_cutoff_override() ? 1 : 0;
			// An output number outside 1 to 3 matches no case and changes no field.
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

			// The three override flags are also set by the output dialogs, so whichever dialog is
			// OK'd last decides them.
			vin_cutoff = cutoff;
			cutoff1_override = form.get_override1_checked() ? 1 : 0;
			cutoff2_override = form.get_override2_checked() ? 1 : 0;
			cutoff3_override = form.get_override3_checked() ? 1 : 0;
			return true;
		}
	}
}
