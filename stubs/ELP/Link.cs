// Stand-in for the ELP packet link library, which cannot be had: carries packets (the bytes of
// Packet.toByteArray()) over a serial port, a socket, or to the clients of a TCPServer, and
// raises RawPacketEvent on its own thread for each packet read.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace ELP
{
    public delegate void RawPacketHandler(object sender, RawPacketArgs e);

    public class RawPacketArgs : EventArgs
    {
        public Packet packet;

        public RawPacketArgs(Packet p)
        {
            packet = p;
        }
    }

    public class Link
    {
        public event RawPacketHandler RawPacketEvent;

        private SerialPort port;
        private Socket socket;
        private TCPServer server;

        public Link(SerialPort serialPort)
        {
            port = serialPort;
            // Mono never raises DataReceived: the link reads the port itself once it is open,
            // waking every half second to see whether it was closed.
            port.ReadTimeout = 500;
            StartReading(ReadSerial);
        }

        public Link(Socket s)
        {
            socket = s;
            StartReading(ReadSocket);
        }

        public Link(TCPServer tcpServer)
        {
            server = tcpServer;
        }

        public void Send(Packet packet)
        {
            byte[] bytes = packet.toByteArray();
            if (server != null)
                server.Send(bytes);
            else if (socket != null)
                socket.Send(bytes);
            else
                port.Write(bytes, 0, bytes.Length);
        }

        private void StartReading(ThreadStart read)
        {
            Thread reader = new Thread(read);
            reader.IsBackground = true;
            reader.Start();
        }

        private void ReadSerial()
        {
            while (true)
            {
                Packet packet = null;
                try
                {
                    if (port.IsOpen)
                        packet = ReadPacket(port.BaseStream);
                    else
                        Thread.Sleep(100);
                }
                catch (Exception)
                {
                    // the port was closed while it was read
                }
                if (packet != null)
                    RaiseRawPacketEvent(packet);
            }
        }

        private void ReadSocket()
        {
            NetworkStream stream = new NetworkStream(socket);
            while (true)
            {
                Packet packet = null;
                try
                {
                    packet = ReadPacket(stream);
                }
                catch (IOException)
                {
                }
                if (packet == null)
                    break;
                RaiseRawPacketEvent(packet);
            }
            // the peer has left
            socket.Close();
        }

        private void RaiseRawPacketEvent(Packet packet)
        {
            RawPacketHandler handler = RawPacketEvent;
            if (handler != null)
                handler(this, new RawPacketArgs(packet));
        }

        private Packet ReadPacket(Stream stream)
        {
            byte[] header = new byte[8];
            if (!ReadFully(stream, header))
                return null;
            Packet packet = new Packet();
            packet.DestinationAddress = (UInt16)(header[0] << 8 | header[1]);
            packet.SourceAddress = (UInt16)(header[2] << 8 | header[3]);
            packet.DestinationPort = header[4];
            packet.SourcePort = header[5];
            packet.DataLength = (UInt16)(header[6] << 8 | header[7]);
            packet.Data = new byte[packet.DataLength];
            if (!ReadFully(stream, packet.Data))
                return null;
            return packet;
        }

        private bool ReadFully(Stream stream, byte[] buffer)
        {
            int count = 0;
            while (count < buffer.Length)
            {
                int read;
                try
                {
                    read = stream.Read(buffer, count, buffer.Length - count);
                }
                catch (TimeoutException)
                {
                    if (port.IsOpen)
                        continue;
                    throw;
                }
                if (read <= 0)
                    return false;
                count += read;
            }
            return true;
        }
    }
}
