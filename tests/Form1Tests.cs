/*
 * Drives the main window through its named controls as a user would, answers each modal dialog
 * from a timer in its message loop, and plays the supply on a pseudo-terminal. xUnit builds a
 * fresh instance for each test, so every test starts from the constructor's settings with an
 * unconnected window. Tests that talk to the supply connect first and then pump the message loop
 * until the status line shows the reply.
 */
using System;
using System.Windows.Forms;
using SmartPowerSupply;
using Xunit;
using static Helpers;

public class Form1Tests : IDisposable
{
    readonly Form1 form = new Form1();
    readonly Pty pty = new Pty();

    public Form1Tests()
    {
        // Fields not set here stay 0, such as low_current1_enabled and output3_enabled, which is
        // what AssertOutputs1And3Unchanged expects.
        form.v1_target = 5; form.iout1_max = 1; form.output1_enabled = 1;
        form.v2_target = 3.3f; form.iout2_max = 0.5f; form.output2_enabled = 1; form.low_current2_enabled = 0; form.cutoff2_override = 1;
        form.v3_target = 12; form.iout3_max = 2; form.cutoff3_override = 1;
        form.vin_cutoff = 11.5f;
        // Showing the form creates the window handle that its BeginInvoke calls need before any
        // reply can reach it.
        form.Show();
    }

    public void Dispose()
    {
        form.Close();
        pty.Dispose();
    }

    string Status()
    {
        return Find<Label>(form, "status_label").Text;
    }

    void Connect()
    {
        Find<ComboBox>(form, "port_combo").Text = pty.Path;
        Click(form, "connect_button");
        // The only bytes sent must be the bare 7-byte read request with descriptor 0x68 at address
        // 0.
        Assert.Equal(Pty.Packet(0x68, 0), pty.Read(7));
    }

    void AssertOutputs1And3Unchanged()
    {
        Assert.Equal(new object[] { 5f, 1f, 1, 0, 0 }, new object[] { form.v1_target, form.iout1_max, form.output1_enabled, form.low_current1_enabled, form.cutoff1_override });
        Assert.Equal(new object[] { 12f, 2f, 0, 0, 1 }, new object[] { form.v3_target, form.iout3_max, form.output3_enabled, form.low_current3_enabled, form.cutoff3_override });
        Assert.Equal(11.5f, form.vin_cutoff);
    }

    [Fact]
    public void Output2DialogShowsOutput2AndCancelKeepsIt()
    {
        string shown = null;
        // The handler is registered before the click because ShowDialog blocks until the dialog
        // closes; the timer then fires inside the dialog's modal loop.
        OnDialog(d =>
        {
            shown = d.Text + "|" + Find<TextBox>(d, "voltage_text").Text + "|" + Find<TextBox>(d, "max_current_text").Text + "|"
                + Find<CheckBox>(d, "enable_output_checkbox").Checked + Find<CheckBox>(d, "enable_lowc_mode_checkbox").Checked + Find<CheckBox>(d, "cutoff_override_checkbox").Checked;
            Find<TextBox>(d, "voltage_text").Text = "9.00";
            Click(d, "Cancel_button");
        });
        Click(form, "output2_button");

        // Values are formatted with F2 in the current culture, as the dialog prints them, and the
        // checkboxes read enabled, low current off and override on, which are output 2's
        // constructor values.
        Assert.Equal("Output 2 Settings|" + 3.3f.ToString("F2") + "|" + 0.5f.ToString("F2") + "|TrueFalseTrue", shown);
        Assert.Equal(3.3f, form.v2_target);
        AssertOutputs1And3Unchanged();
    }

    [Fact]
    public void Output2OkChangesOnlyOutput2()
    {
        OnDialog(d =>
        {
            Find<TextBox>(d, "voltage_text").Text = 9.25f.ToString("F2");
            Find<TextBox>(d, "max_current_text").Text = 0.75f.ToString("F2");
            Find<CheckBox>(d, "enable_output_checkbox").Checked = false;
            Find<CheckBox>(d, "enable_lowc_mode_checkbox").Checked = true;
            Click(d, "OK_button");
        });
        Click(form, "output2_button");

        // The override box was left alone, so cutoff2_override keeps the constructor's 1.
        Assert.Equal(new object[] { 9.25f, 0.75f, 0, 1, 1 }, new object[] { form.v2_target, form.iout2_max, form.output2_enabled, form.low_current2_enabled, form.cutoff2_override });
        AssertOutputs1And3Unchanged();
    }

    [Fact]
    public void TextThatDoesNotParseChangesNothingAndIsNamed()
    {
        OnDialog(d =>
        {
            Find<TextBox>(d, "voltage_text").Text = 9.25f.ToString("F2");
            Find<TextBox>(d, "max_current_text").Text = "abc";
            Find<CheckBox>(d, "enable_output_checkbox").Checked = false;
            Click(d, "OK_button");
        });
        Click(form, "output2_button");

        // The voltage parsed but the current did not, so not even the unchecked output box is
        // stored.
        Assert.Equal(new object[] { 3.3f, 0.5f, 1 }, new object[] { form.v2_target, form.iout2_max, form.output2_enabled });
        Assert.Contains("Current Limit", Status());

        OnDialog(d =>
        {
            // An empty cutoff fails to parse, so the checked override for output 1 must not land
            // either.
            Find<TextBox>(d, "cutoff_text").Text = "";
            Find<CheckBox>(d, "override1_checkbox").Checked = true;
            Click(d, "OK_button");
        });
        Click(form, "vin_button");

        AssertOutputs1And3Unchanged();
        Assert.Contains("Input Voltage Cutoff", Status());
    }

    [Fact]
    public void CutoffOkSetsCutoffAndOverrides()
    {
        string shown = null;
        OnDialog(d =>
        {
            var cutoff = Find<TextBox>(d, "cutoff_text");
            shown = cutoff.Text;
            cutoff.Text = 10.75f.ToString("F2");
            Find<CheckBox>(d, "override1_checkbox").Checked = true;
            Find<CheckBox>(d, "override3_checkbox").Checked = false;
            Click(d, "OK_button");
        });
        Click(form, "vin_button");

        Assert.Equal(11.5f.ToString("F2"), shown);
        // override2 was untouched and keeps 1, while outputs 1 and 3 take the new box states.
        Assert.Equal(new object[] { 10.75f, 1, 1, 0 }, new object[] { form.vin_cutoff, form.cutoff1_override, form.cutoff2_override, form.cutoff3_override });
    }

    [Fact]
    public void ConnectReadsTheSupplysSettings()
    {
        Connect();
        // The supply's answer: descriptor 0xE8 carries data as a ten-register batch from address
        // 0.
        pty.Write(Pty.Packet(0xE8, 0, Pty.Registers(10.5f, (0, 1, 1, 1.8f, 0.1f), (1, 0, 0, 24f, 3f), (1, 1, 0, 9f, 0.25f))));

        // Replies reach the form only through queued calls, so the loop is pumped until the status
        // changes; the status text serves as the failure message.
        Assert.True(PumpUntil(() => Status() == "Settings read from the supply"), Status());
        Assert.Equal(new object[] { 10.5f, 0, 1, 1, 1.8f, 0.1f, 1, 0, 0, 24f, 3f, 1, 1, 0, 9f, 0.25f },
            new object[] { form.vin_cutoff, form.output1_enabled, form.low_current1_enabled, form.cutoff1_override, form.v1_target, form.iout1_max,
                form.output2_enabled, form.low_current2_enabled, form.cutoff2_override, form.v2_target, form.iout2_max,
                form.output3_enabled, form.low_current3_enabled, form.cutoff3_override, form.v3_target, form.iout3_max });
    }

    [Fact]
    public void AppliedDialogWritesEverySetting()
    {
        Connect();
        OnDialog(d =>
        {
            Find<TextBox>(d, "voltage_text").Text = 7.5f.ToString("F2");
            Find<CheckBox>(d, "enable_output_checkbox").Checked = true;
            Click(d, "OK_button");
        });
        Click(form, "output3_button");

        // All ten registers go out in one 47-byte frame: output 3 takes the dialog's 7.5 V and its
        // enabled flag but keeps its 2 A limit, and the cutoff and the other outputs are resent
        // unchanged.
        Assert.Equal(Pty.Packet(0xE8, 0, Pty.Registers(11.5f, (1, 0, 0, 5f, 1f), (1, 0, 1, 3.3f, 0.5f), (1, 0, 1, 7.5f, 2f))), pty.Read(47));
        // An empty frame with descriptor 0 is the acknowledgement that show_reply reports as
        // written.
        pty.Write(Pty.Packet(0x00, 0));
        Assert.True(PumpUntil(() => Status() == "Settings written to the supply"), Status());
    }

    [Fact]
    public void RefusalsAndLinkErrorsReachTheStatusLine()
    {
        Find<ComboBox>(form, "port_combo").Text = "/nonexistent/port";
        Click(form, "connect_button");
        Assert.StartsWith("Could not open /nonexistent/port: ", Status());

        Connect();
        // Descriptor 0x01 sets only the failed bit, and the refusal names address 9.
        pty.Write(Pty.Packet(0x01, 9));
        Assert.True(PumpUntil(() => Status().Contains("refused")), Status());

        byte[] bad = Pty.Packet(0x00, 0);
        // Index 6 is the checksum's low byte in a 7-byte frame, so flipping its bit 0 breaks the
        // sum.
        bad[6] ^= 1;
        pty.Write(bad);
        Assert.True(PumpUntil(() => Status() == "Received packet with bad checksum.  Packet discarded."), Status());
    }
}
