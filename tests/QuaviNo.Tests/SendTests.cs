/*
 * Drives the form through a Harness: a test sets form fields, clicks a button, then checks the
 * bytes read back from a Pty whose ProgramEnd was given to the form as a port name. It also checks
 * the status messages the form reports, the static transmit counter and the TNC log file. The TNC
 * port and the out port are opened separately (OpenTnc, OpenOut), and each test uses only the one
 * it sends on.
 */
using System;
using System.Text;
using Xunit;

namespace QuaviNo.Tests
{
    public class SendTests
    {
        [Fact]
        public void PortOpensAndClosesAndABadSettingIsReported()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.NewPty("ttyTNC");
                h.Form.portName.Text = tnc.ProgramEnd;
                // An empty baud rate makes int.Parse throw. The expected text is taken from the
                // runtime's own FormatException, so the test matches whatever wording the runtime
                // uses, and the port must stay closed.
                h.Form.baudRate.Text = "";
                h.Form.openButton.PerformClick();
                string expected = "";
                try { int.Parse(""); } catch (FormatException e) { expected = e.Message; }
                h.WaitForMessage(expected);
                Assert.False(h.Manager.ComPortObject.IsOpen);

                h.Form.baudRate.Text = "9600";
                h.Form.openButton.PerformClick();
                h.WaitForMessage("Port " + tnc.ProgramEnd + "opened at");
                h.Form.closeButton.PerformClick();
                h.WaitForMessage("Port " + tnc.ProgramEnd + "closed at");
                Assert.False(h.Manager.ComPortObject.IsOpen);
            }
        }

        [Fact]
        public void HexIsSentOnTheTncPortAndBadHexIsReported()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                // Spaces and lower case are accepted on input; the bytes go out raw, and the echo
                // is upper case with spaces.
                h.Form.hexText.Text = "01 c0 FF";
                h.Form.sendButton.PerformClick();
                Assert.Equal(new byte[] { 0x01, 0xC0, 0xFF }, tnc.Read(3));
                h.WaitForMessage("01 C0 FF");

                // A non-hex digit fails inside Convert.ToByte, and that exception's message is
                // what the form reports.
                h.Form.hexText.Text = "0G";
                h.Form.sendButton.PerformClick();
                string expected = "";
                try { Convert.ToByte("0G", 16); } catch (FormatException e) { expected = e.Message; }
                h.WaitForMessage(expected);

                // Unlike StringToByteArray, which pads "ABC", this send path rejects an odd digit
                // count.
                h.Form.hexText.Text = "ABC";
                h.Form.sendButton.PerformClick();
                h.WaitForMessage("Hex string has an odd number of digits.");
            }
        }

        [Fact]
        public void KissFrameIsSentOnTheOutPort()
        {
            using (Harness h = new Harness())
            {
                Pty outPort = h.OpenOut();
                // TxBytes is static and shared across tests, so the baseline is read first and
                // only the nine frame bytes, delimiters included, are expected on top.
                int txBytes = CommunicationManager.TxBytes;
                h.Form.hexText.Text = "01C0DB02";
                h.Form.sendKissButton.PerformClick();
                Assert.Equal(new byte[] { 0xC0, 0x00, 0x01, 0xDB, 0xDC, 0xDB, 0xDD, 0x02, 0xC0 }, outPort.Read(9));
                h.WaitForMessage("Sent Command: C0 00 01 DB DC DB DD 02 C0");
                Assert.Equal(txBytes + 9, CommunicationManager.TxBytes);
            }
        }

        [Fact]
        public void CommandPacketIsSentAsKissHexOnTheTncPortAndLogged()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                // This path writes the KISS frame as ASCII hex text, not raw bytes, so 13 frame
                // bytes arrive as 26 characters.
                h.Form.address.SelectedItem = "ADDR_BEACON";
                h.Form.command.SelectedItem = "BEACON_ON";
                h.Form.commandData.Text = "C0";
                h.Form.sendCommandButton.PerformClick();
                // 2009 0001 02 00 0001 C0 framed and escaped
                Assert.Equal("C0002009000102000001DBDCC0", Encoding.ASCII.GetString(tnc.Read(26)));
                // The log is found by name pattern in the working directory, and the first match
                // is read; it holds the unframed packet bytes.
                string log = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(".", "*_TNC_data.log")[0]);
                Assert.Contains("20 09 00 01 02 00 00 01 C0", log);
            }
        }
    }
}
