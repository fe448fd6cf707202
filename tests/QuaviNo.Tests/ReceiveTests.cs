/*
 * Writes packets into the TNC pty and checks how the program handles each kind. Beacons from
 * ADDR_BEACON update the telemetry controls, the message window, the DataLog files and the TNC
 * log. A PC packet on port 12 fills the RAM pattern that the save button writes. A short beacon, a
 * PC packet on another port and a packet from another source each produce their own message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace QuaviNo.Tests
{
    public class ReceiveTests
    {
        /// <summary>
        /// Builds a 132-byte beacon with the system time big-endian in bytes 0 to 3 and a few
        /// fields at fixed offsets; every other byte stays zero.
        /// </summary>
        private static byte[] Beacon(uint systemTime)
        {
            byte[] data = new byte[132];
            data[0] = (byte)(systemTime >> 24);
            data[1] = (byte)(systemTime >> 16);
            data[2] = (byte)(systemTime >> 8);
            data[3] = (byte)systemTime;
            data[22] = 0x0C; data[23] = 0x80;   // battA_TEMP 12.50
            data[24] = 0x7F; data[25] = 0xE0;   // battA_VOLT
            data[32] = 0x0A;                    // battB_TEMP 10.00
            data[50] = 255; data[51] = 200;     // PAdcChan10, PAdcChan11
            data[52] = 85; data[53] = 90;       // McuTemp, AmpTemp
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
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_BEACON, 0, Beacon(0x01020304)));
                h.WaitForMessage("RECV Beacon Packet 16909060");
                Harness.WaitFor(() => h.Form.RssiTextBox.Text == "64");   // the form is refreshed after the message
                // The bytes 7F E0 read big-endian give 32736.
                Assert.Equal("32736", h.Form.BatteryVoltageAText.Text);
                // The beacon sets CommRxCount to 10 and FailedPacketCount to 2, and the form shows
                // 8 good packets and 2 bad ones.
                Assert.Equal("8", h.Form.totalGood.Text);
                Assert.Equal("2", h.Form.totalBad.Text);

                // a discharging battery A (-100), a warmer battery A and MCU, and the Rssi byte
                // 0xFF sent escaped as D7 DF
                List<byte> escaped = new List<byte>(Beacon(0x01020305));
                escaped[22] = 0x0D; escaped[23] = 0; escaped[52] = 90;
                escaped[26] = 0xFF; escaped[27] = 0x9C;
                escaped[54] = 0xD7;
                // The inserted DF makes the data 133 bytes long, and PacketBytes counts it in
                // DataLength, so the length covers the escaped form.
                escaped.Insert(55, 0xDF);
                byte[] packet = Harness.PacketBytes(1, CommandPacket.ADDR_BEACON, 0, escaped.ToArray());
                tnc.Write(packet);
                h.WaitForMessage("RECV Beacon Packet 16909061");
                // Rssi showing 255 means the D7 DF pair was read back as the single byte 0xFF.
                Harness.WaitFor(() => h.Form.RssiTextBox.Text == "255");
                Assert.Equal("-100", h.Form.BatteryCurrentText.Text);

                // an MCU reading below -200 is logged as the previous beacon's value
                byte[] cold = Beacon(0x01020306);
                // Battery A's temperature becomes 0E 00 and the MCU byte becomes 0.
                cold[22] = 0x0E; cold[23] = 0; cold[52] = 0;
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_BEACON, 0, cold));
                h.WaitForMessage("RECV Beacon Packet 16909062");

                // a header, then one row a beacon with that beacon's values (volts are logged last)
                Harness.WaitFor(() => File.ReadAllLines("DataLog/logVoltData.lgDat").Length == 6);
                string[] current = File.ReadAllLines("DataLog/logCurrentData.lgDat");
                Assert.Equal(6, current.Length);
                Assert.StartsWith("0.00;", current[3]);
                Assert.StartsWith("2.61;", current[4]);
                Assert.Equal("BattATemp;BattBTemp;AmpTemp;McuTemp;33VoltRailTemp;5VoltRailTEmp",
                             File.ReadAllLines("DataLog/logTemperatureData.lgDat")[2]);
                // Battery A's temperature has whole degrees in its high byte and 256ths in its low
                // byte: 0C 80 gives 12.50, 0D 00 gives 13.00 and 0E 00 gives 14.00. The MCU byte 0
                // repeats the previous 16.89.
                Assert.Equal(new[] { "12.50;10.00;16.89;0.78;34.63;-31.75",
                                     "13.00;10.00;16.89;16.89;34.63;-31.75",
                                     "14.00;10.00;16.89;16.89;34.63;-31.75" },
                             File.ReadAllLines("DataLog/logTemperatureData.lgDat").Skip(3));

                // The TNC log must hold the packet exactly as it was written, escape pair
                // included, in ByteToHex form.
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
                // Since 7 is odd, k*7+3 for k from 0 to 127 gives 128 different bytes, so data
                // copied to the wrong place would not match.
                byte[] data = Enumerable.Range(0, 128).Select(k => (byte)(k * 7 + 3)).ToArray();
                // The data is expected at the index read before the packet is sent.
                int start = CommunicationManager.RamPatternIndex;
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_PC, 12, data));
                h.WaitForMessage("RECV PC Test Packet");
                Assert.Equal(data, h.Manager.RAME1pPattern.Skip(start).Take(128));

                h.Form.saveRamDumpButton.PerformClick();
                // The saved file must equal the whole pattern, not only the 128 bytes just copied.
                Assert.Equal(h.Manager.RAME1pPattern, File.ReadAllBytes(Directory.GetFiles(".", "*_RAM_dump.bin").Single()));
            }
        }

        [Fact]
        public void ShortBeaconOtherPortAndOtherSourceAreShown()
        {
            using (Harness h = new Harness())
            {
                Pty tnc = h.OpenTnc();
                // Ten data bytes are fewer than a beacon's 132, which gives the short-beacon
                // message.
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_BEACON, 0, new byte[10]));
                h.WaitForMessage("RECV Short Beacon Packet");
                // ADDR_PC on port 3 instead of 12 gives the Other Port message.
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_PC, 3, new byte[128]));
                h.WaitForMessage("RECV Other Port");
                // A source other than ADDR_BEACON or ADDR_PC gives the Other Packet message.
                tnc.Write(Harness.PacketBytes(1, CommandPacket.ADDR_GSE, 0, new byte[] { 1 }));
                h.WaitForMessage("RECV Other Packet");
            }
        }
    }
}
