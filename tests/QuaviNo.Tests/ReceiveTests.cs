using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace QuaviNo.Tests
{
    public class ReceiveTests
    {
        private static byte[] Beacon(uint systemTime)
        {
            byte[] data = new byte[132];
            data[0] = (byte)(systemTime >> 24);
            data[1] = (byte)(systemTime >> 16);
            data[2] = (byte)(systemTime >> 8);
            data[3] = (byte)systemTime;
            data[24] = 0x7F; data[25] = 0xE0;   // battA_VOLT
            data[54] = 0x40;                    // Rssi
            data[58] = 2;                       // FailedPacketCount
            data[62] = 10;                      // CommRxCount
            return data;
        }

        [Fact]
        public void BeaconsUpdateTheTelemetryTheDataLogAndTheTncLog()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                tnc.Write(Harness.PacketBytes(1, 0x2009, 0, Beacon(0x01020304)));
                h.WaitForMessage("RECV Beacon Packet 16909060");
                Assert.Equal("64", h.Form.RssiTextBox.Text);
                Assert.Equal("32736", h.Form.BatteryVoltageAText.Text);
                Assert.Equal("8", h.Form.totalGood.Text);
                Assert.Equal("2", h.Form.totalBad.Text);

                // a discharging battery A (-100) and the Rssi byte 0xFF sent escaped as D7 DF
                List<byte> escaped = new List<byte>(Beacon(0x01020305));
                escaped[26] = 0xFF; escaped[27] = 0x9C;
                escaped[54] = 0xD7;
                escaped.Insert(55, 0xDF);
                byte[] packet = Harness.PacketBytes(1, 0x2009, 0, escaped.ToArray());
                tnc.Write(packet);
                h.WaitForMessage("RECV Beacon Packet 16909061");
                Assert.Equal("-100", h.Form.BatteryCurrentText.Text);
                Assert.Equal("255", h.Form.RssiTextBox.Text);

                // a header on the first beacon, a row after it
                string[] current = File.ReadAllLines("DataLog/logCurrentData.lgDat");
                Assert.Equal(4, current.Length);
                Assert.StartsWith("2.61;", current[3]);
                Assert.Equal(4, File.ReadAllLines("DataLog/logVoltData.lgDat").Length);
                Assert.True(File.ReadAllLines("DataLog/logTemperatureData.lgDat").Length > 3);

                string log = File.ReadAllText(Directory.GetFiles(".", "*_TNC_data.log").Single());
                Assert.Contains(h.Manager.ByteToHex(packet), log);
            }
        }

        [Fact]
        public void PcTestPacketFillsTheRamDumpThatIsSaved()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                byte[] data = Enumerable.Range(0, 128).Select(k => (byte)(k * 7 + 3)).ToArray();
                int start = CommunicationManager.i;
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_PC, 12, data));
                h.WaitForMessage("RECV PC Test Packet");
                Assert.Equal(data, h.Manager.RAME1pPattern.Skip(start).Take(128));

                h.Form.saveRamDumpButton.PerformClick();
                Assert.Equal(h.Manager.RAME1pPattern, File.ReadAllBytes(Directory.GetFiles(".", "*_RAM_dump.bin").Single()));
            }
        }

        [Fact]
        public void ShortBeaconOtherPortAndOtherSourceAreShown()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                tnc.Write(Harness.PacketBytes(1, 0x2009, 0, new byte[10]));
                h.WaitForMessage("RECV Short Beacon Packet");
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_PC, 3, new byte[128]));
                h.WaitForMessage("RECV Other Port");
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_GSE, 0, new byte[] { 1 }));
                h.WaitForMessage("RECV Other Packet");
            }
        }
    }
}
