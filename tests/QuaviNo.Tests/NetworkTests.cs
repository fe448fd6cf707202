/*
 * Checks the program's TCP side through an ini file that names the ports. With only a Network Log
 * port, a packet read from the TNC pty reaches a log client byte for byte and is still reported in
 * the message window. With a Network Access port as well, a client's packet goes to the log and
 * back to that client, and also to the TNC once its port is open. After the first client closes, a
 * second client is still served.
 */
using System.Net.Sockets;
using Xunit;

namespace QuaviNo.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void TncPacketsReachTheNetworkLogClients()
        {
            // FreePort probes with a brief listen, so the port is known before Harness writes it
            // into TNCInterface.ini.
            int logPort = Harness.FreePort();
            using (Harness h = new Harness("[Network Log]\r\nport=" + logPort + "\r\n"))
            {
                Pty tnc = h.OpenTnc();
                TcpClient log = Harness.Connect(logPort);
                byte[] packet = Harness.PacketBytes(1, CommandPacket.ADDR_GSE, 0, new byte[] { 1, 2, 3 });
                tnc.Write(packet);
                Assert.Equal(packet, Harness.Read(log, packet.Length));
                h.WaitForMessage("RECV Other Packet");
            }
        }

        [Fact]
        public void AccessClientPacketsGoToTheTncTheLogAndBackAndTheNextClientIsServed()
        {
            int logPort = Harness.FreePort();
            int accessPort = Harness.FreePort();
            using (Harness h = new Harness("[Network Access]\r\nport=" + accessPort + "\r\n[Network Log]\r\nport=" + logPort + "\r\n"))
            {
                // The log client connects before any packet is sent, because the server only sends
                // to clients it has already accepted.
                TcpClient log = Harness.Connect(logPort);
                TcpClient first = Harness.Connect(accessPort);
                // before the TNC port is open, a packet for it still goes to the log and back
                byte[] early = Harness.PacketBytes(CommandPacket.ADDR_BEACON, 1, 0, new byte[] { 0x55 });
                first.GetStream().Write(early, 0, early.Length);
                Assert.Equal(early, Harness.Read(log, early.Length));
                Assert.Equal(early, Harness.Read(first, early.Length));

                Pty tnc = h.OpenTnc();
                byte[] packet = Harness.PacketBytes(CommandPacket.ADDR_BEACON, 1, 0, new byte[] { 0xAA });
                first.GetStream().Write(packet, 0, packet.Length);
                Assert.Equal(packet, Harness.Read(log, packet.Length));
                Assert.Equal(packet, Harness.Read(first, packet.Length));
                Assert.Equal(packet, tnc.Read(packet.Length));
                // Closing the first client sets up the check that a new access client is taken
                // afterwards.
                first.Close();

                TcpClient second = Harness.Connect(accessPort);
                byte[] next = Harness.PacketBytes(CommandPacket.ADDR_BEACON, 1, 0, new byte[] { 0xBB });
                second.GetStream().Write(next, 0, next.Length);
                Assert.Equal(next, Harness.Read(second, next.Length));
            }
        }
    }
}
