using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program works in its working folder and keeps static counters: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaviNo.Tests
{
    /// <summary>
    /// A socat pty pair standing in for a serial line: the program opens ProgramEnd, the test
    /// reads and writes the other end through Station.
    /// </summary>
    class Pty : IDisposable
    {
        public string ProgramEnd;
        public SerialPort Station;
        private Process socat;

        public Pty(string name)
        {
            ProgramEnd = Path.Combine(Directory.GetCurrentDirectory(), name);
            string stationEnd = ProgramEnd + "GS";
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + ProgramEnd + " pty,raw,echo=0,link=" + stationEnd);
            Harness.WaitFor(() => File.Exists(ProgramEnd) && File.Exists(stationEnd));
            Station = new SerialPort(stationEnd);
            Station.ReadTimeout = 5000;
            Station.Open();
        }

        public void Write(byte[] bytes)
        {
            Station.Write(bytes, 0, bytes.Length);
        }

        public byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
                read += Station.Read(buffer, read, count - read);
            return buffer;
        }

        public void Dispose()
        {
            Station.Close();
            socat.Kill();
        }
    }

    /// <summary>
    /// The program's own form and manager, started as Program starts them (TNC mode), in a new
    /// working folder that holds the DataLog folder and, when given, TNCInterface.ini.
    /// </summary>
    class Harness : IDisposable
    {
        public MainForm Form;
        private List<Pty> ptys = new List<Pty>();

        public Harness(string ini = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "QuaviNo" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            if (ini != null)
                File.WriteAllText("TNCInterface.ini", ini);
            Directory.CreateDirectory("DataLog");
            Form = new MainForm(true);
            Form.Show();
        }

        public CommunicationManager Manager
        {
            get { return Form.manager; }
        }

        /// <summary>
        /// Opens the TNC port (or the OUT port) on a new pty from the form, as a user does.
        /// </summary>
        public Pty OpenTnc()
        {
            return Open("ttyTNC", Form.portName, Form.openButton, Manager.ComPortObject);
        }

        public Pty OpenOut()
        {
            return Open("ttyOUT", Form.portNameOUT, Form.openOUTButton, Manager.ComPortOUTObject);
        }

        private Pty Open(string name, ComboBox portName, Button open, SerialPort port)
        {
            Pty pty = NewPty(name);
            portName.Text = pty.ProgramEnd;
            open.PerformClick();
            Assert.True(port.IsOpen);
            return pty;
        }

        public Pty NewPty(string name)
        {
            Pty pty = new Pty(name);
            ptys.Add(pty);
            return pty;
        }

        public void WaitForMessage(string text)
        {
            WaitFor(() => Form.messages.Text.Contains(text));
        }

        /// <summary>
        /// Waits up to ten seconds, pumping the form's messages so that Invoke from the link's
        /// thread completes.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static byte[] PacketBytes(ushort destination, ushort source, byte sourcePort, byte[] data)
        {
            ELP.Packet packet = new ELP.Packet();
            packet.DestinationAddress = destination;
            packet.SourceAddress = source;
            packet.SourcePort = sourcePort;
            packet.DataLength = (ushort)data.Length;
            packet.Data = data;
            return packet.toByteArray();
        }

        /// <summary>
        /// A free loopback port.
        /// </summary>
        public static int FreePort()
        {
            Random random = new Random();
            while (true)
            {
                int port = random.Next(20000, 32000);
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        public static TcpClient Connect(int port)
        {
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            client.GetStream().ReadTimeout = 5000;
            // let the program's accepting thread take the client
            Thread.Sleep(300);
            return client;
        }

        public static byte[] Read(TcpClient client, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = client.GetStream().Read(buffer, read, count - read);
                Assert.True(n > 0, "connection closed");
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            Manager.ClosePort();
            Manager.ClosePortOUT();
            foreach (Pty pty in ptys)
                pty.Dispose();
            Form.Dispose();
        }
    }
}
