/*
 * xUnit tests that drive the main window's settings through its controls and its private handlers,
 * using the Gateway helper. They check what the window exposes and what a newly constructed
 * MainForm reads back. The tests cover Apply's validation and saving, the allowed-callsign list
 * rules, the gateway type buttons, the COM port dialog, and the private checks on gateway
 * callsigns and server addresses.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DSTARAP.Tests
{
    /// <summary>
    /// The main window's settings: Apply, the allowed list, the gateway type and the COM port.
    /// </summary>
    public class MainFormTest
    {
        [Fact]
        public void ApplyChecksAndSavesTheSettingsThatANewWindowReadsBack()
        {
            using (Gateway gateway = new Gateway())
            {
                // This Apply shows exactly one message box and leaves the address field at the
                // value that rb_gw_jp fills in, so this gateway callsign is refused and nothing is
                // taken.
                gateway.Apply("127.0.0.1", "JQ1ZYC G");
                Assert.Single(gateway.Boxes);
                Assert.Equal("trust.d-star.info", gateway.Form.GetManagementServerAddress());

                // Enables the allowed list and adds one lower-case entry. It then applies with
                // type 2 and a lower-case gateway callsign, which Apply writes back upper-cased
                // into tb_gwcallsign.
                gateway.Control<RadioButton>("rb_allowedcallsign_enabled").Checked = true;
                gateway.Control<TextBox>("tb_allowedcallsign").Text = "ja1abc";
                gateway.Click("btn_add_Click");
                gateway.Apply("127.0.0.1", "jq1zyc a", 2);
                Assert.Equal("JQ1ZYC A", gateway.Control<TextBox>("tb_gwcallsign").Text);

                // A new window's getters return what Apply stored: the address, the gateway
                // callsign as ASCII bytes, type 2, the check flag and the single allowed entry in
                // upper case.
                using (MainForm reread = new MainForm())
                {
                    Assert.Equal("127.0.0.1", reread.GetManagementServerAddress());
                    Assert.Equal("JQ1ZYC A", System.Text.Encoding.ASCII.GetString(reread.GetMyCallSign()));
                    Assert.Equal(2, reread.GetGWType());
                    Assert.True(reread.GetCheckCallSign());
                    Assert.Equal(Gateway.Bytes("JA1ABC"), reread.GetAllowedCallSign(0));
                    Assert.Equal(1, reread.GetAllowedCallSignCount());
                }
            }
        }

        [Fact]
        public void AddFollowsTheAllowedListRulesAndDelRemoves()
        {
            using (Gateway gateway = new Gateway())
            {
                ListBox list = gateway.Control<ListBox>("lb_allowedcallsign");
                TextBox box = gateway.Control<TextBox>("tb_allowedcallsign");
                // Only the third input is kept, stored upper-cased. Blank text and the hyphenated
                // form are refused, and the repeat is refused as a duplicate. Two message boxes
                // appear in all.
                foreach (string input in new[] { "  ", "JA1-AB", "ja1abc", "JA1ABC" })
                {
                    box.Text = input;
                    gateway.Click("btn_add_Click");
                }
                Assert.Equal(new[] { "JA1ABC" }, list.Items.Cast<string>());
                Assert.Equal(2, gateway.Boxes.Count);

                // Adds JA1, JA2 and so on until the list holds 30. At 30 entries Add is disabled,
                // and calling the handler directly still leaves 30 entries.
                for (int i = 1; list.Items.Count < 30; i++)
                {
                    box.Text = "JA" + i;
                    gateway.Click("btn_add_Click");
                }
                Assert.False(gateway.Control<Button>("btn_add").Enabled);
                box.Text = "JA99";
                gateway.Click("btn_add_Click");
                Assert.Equal(30, list.Items.Count);

                // Del matches regardless of case, because lower-case text removes the upper-cased
                // entry. Falling below 30 enables Add again.
                box.Text = "ja1abc";
                gateway.Click("btn_del_Click");
                Assert.Equal(29, list.Items.Count);
                Assert.DoesNotContain("JA1ABC", list.Items.Cast<string>());
                Assert.True(gateway.Control<Button>("btn_add").Enabled);
            }
        }

        [Fact]
        public void GatewayTypeButtonsResetTheServerAddress()
        {
            using (Gateway gateway = new Gateway())
            {
                // Whatever was typed, rb_gw_global clears the address field and rb_gw_jp fills in
                // its fixed server name.
                TextBox address = gateway.Control<TextBox>("tb_managementserveraddress");
                address.Text = "127.0.0.1";
                gateway.Control<RadioButton>("rb_gw_global").Checked = true;
                Assert.Equal("", address.Text);
                gateway.Control<RadioButton>("rb_gw_jp").Checked = true;
                Assert.Equal("trust.d-star.info", address.Text);
            }
        }

        [Fact]
        public void ComPortDialogReturnsThePortAndTheWindowSavesIt()
        {
            using (Gateway gateway = new Gateway())
            {
                // ShowDialog blocks inside a nested message loop, and a Windows Forms timer still
                // ticks there. Every 50 ms the timer finds the open dialog, types a port name and
                // clicks OK.
                System.Windows.Forms.Timer chooser = new System.Windows.Forms.Timer { Interval = 50 };
                chooser.Tick += (s, e) =>
                {
                    foreach (SettingSerialPort dialog in Application.OpenForms.OfType<SettingSerialPort>().ToArray())
                    {
                        dialog.Controls.OfType<ComboBox>().Single().Text = "/dev/ttyUSB0";
                        dialog.Controls.OfType<Button>().Single(button => button.DialogResult == DialogResult.OK).PerformClick();
                    }
                };
                chooser.Start();
                // Returns only once the dialog has closed. The non-Windows port name passes, then
                // both the window and a new MainForm report it.
                gateway.Click("comPortPToolStripMenuItem_Click");
                chooser.Stop();
                Assert.Equal("/dev/ttyUSB0", gateway.Form.GetCOMPort());
                using (MainForm reread = new MainForm())
                {
                    Assert.Equal("/dev/ttyUSB0", reread.GetCOMPort());
                }
            }
        }

        [Fact]
        public void GatewayCallsignRulesOfBothTypes()
        {
            using (Gateway gateway = new Gateway())
            {
                // CheckRepeaterCallsign is called through Gateway.Call with an 8-character
                // callsign and the gateway type.
                Func<string, int, bool> check = (callsign, type) => (bool)Gateway.Call(gateway.Form, "CheckRepeaterCallsign", callsign, type);
                Assert.True(check("JQ1ZYC A", 1));
                Assert.True(check("7K1ABC B", 1));
                // Type 1 accepts both six-character forms but refuses the five-character one
                // padded with two spaces, which type 2 accepts.
                Assert.False(check("W1ABC  A", 1));
                Assert.True(check("W1ABC  A", 2));
                // Type 2 refuses a callsign that is too short, a suffix of G or S, a seventh
                // character that is not a space, and a lower-case suffix.
                Assert.False(check("JQ1ZYC", 2));
                Assert.False(check("JQ1ZYC G", 2));
                Assert.False(check("JQ1ZYC S", 2));
                Assert.False(check("JQ1ZYCAA", 2));
                Assert.False(check("JQ1ZYC a", 2));
                // These four are well-formed but still refused, so type 2 also refuses some
                // patterns of prefix and suffix letters.
                Assert.False(check("JP1YAB A", 2));
                Assert.False(check("JR1VA  A", 2));
                Assert.False(check("JR6YA  A", 2));
                Assert.False(check("JQ6YAB A", 2));
            }
        }

        [Fact]
        public void ServerAddressIsADottedQuadOrAResolvableName()
        {
            using (Gateway gateway = new Gateway())
            {
                // CheckManagementServerAddress accepts a literal IPv4 address or a name that
                // resolves. It refuses empty text and a malformed dotted form. It also refuses a
                // name under the reserved .invalid domain, which never resolves.
                Func<string, bool> check = address => (bool)Gateway.Call(gateway.Form, "CheckManagementServerAddress", address);
                Assert.True(check("192.0.2.1"));
                Assert.True(check("localhost"));
                Assert.False(check(""));
                Assert.False(check("1..2.3"));
                Assert.False(check("host.invalid"));
            }
        }
    }
}
