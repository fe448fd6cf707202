/*
 * Checks that building the form through the Harness gives it a manager, fills the port, parity and
 * stop-bit lists from the system and the enums, and selects COM13 by default.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

namespace QuaviNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void FormStartsItsManagerAndFillsThePortLists()
        {
            using (Harness h = new Harness())
            {
                Assert.NotNull(h.Manager);
                // The port list holds exactly as many entries as the system reports.
                Assert.Equal(SerialPort.GetPortNames().Length, h.Form.portName.Items.Count);
                Assert.Equal(Enum.GetNames(typeof(Parity)), h.Form.parityOUT.Items.Cast<string>());
                Assert.Contains("One", h.Form.stopBits.Items.Cast<string>());
                Assert.Equal("COM13", h.Form.portName.Text);
                // with no TNCInterface.ini, LoadSettings writes one with empty values
                Assert.Contains("[Network Log]\r\nport=\r\n", File.ReadAllText("TNCInterface.ini"));
            }
        }
    }
}
