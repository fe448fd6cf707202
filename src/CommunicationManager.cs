/*
 * Connects one or two serial ports, an optional TCP log server and an optional single TCP client
 * to a WinForms main form, and turns incoming link packets into logs, on-screen text and gauge
 * values. In TNC mode, packets from the serial link go through TNCLink_RawPacketEvent, which logs
 * each packet and forwards it to the server link, then parsePacket. parsePacket unescapes the data
 * and routes it by source address, either to the beacon decoder and main-form refresh or to the PC
 * test decoder and the shared RAM pattern buffer. Packets from the network client are relayed by
 * RawPacketEventHandler. The two constructors read TNCInterface.ini before they create links or
 * start the background listener.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Text;

namespace QuaviNo
{
    /// <summary>
    /// Form handlers run on the UI thread, while serial events and the listener worker run on other
    /// threads, so every screen update goes through Invoke on the target control.
    /// </summary>
    class CommunicationManager
    {
        /// <summary>
        /// The numeric order of these values is used as an index into MessageColor, so Incoming is
        /// blue, Outgoing green, Normal black, Warning orange and Error red; adding or reordering
        /// values must keep both lists aligned.
        /// </summary>
        public enum MessageType
        {
            Incoming,
            Outgoing,
            Normal,
            Warning,
            Error
        }
        /// <summary>
        /// RamPatternIndex is the next write position in RamCallazaPattern. Each PC test packet
        /// advances it by 128 (10 header bytes plus 59 two-byte words), so it reaches 8192 after 64
        /// packets and is reset to 0 there.
        /// </summary>
        public static int RamPatternIndex = 0;
        public static uint sysTimeSec = 0;
        /// <summary>
        /// These counters are static, so every instance adds to the same totals. TxBytes counts
        /// framed bytes written by sendData(byte[]), and RxBytes sums packet lengths after
        /// parsePacket has removed escape pairs.
        /// </summary>
        public static int TxBytes = 0;
        public static int RxBytes = 0;
        /// <summary>
        /// parsePacket sets LstPktRcvCnt back to 0 on every received packet, and refreshMainForm
        /// shows its current value.
        /// </summary>
        public static int LstPktRcvCnt = 0;

        /// <summary>
        /// The buffer is static and shared by all instances. refreshRAMTest fills it as a ring of
        /// 128-byte records, and RAME1pPattern exposes the same array.
        /// </summary>
        public static byte[] RamCallazaPattern = new byte[8192];


        /// <summary>
        /// The array is indexed by (int)MessageType, so its length and order must match that enum.
        /// </summary>
        private Color[] MessageColor = { Color.Blue, Color.Green, Color.Black, Color.Orange, Color.Red };
        private Color OK_COLOR = Color.LimeGreen;
        private Color WARNING_COLOR = Color.Orange;
        private Color BAD_COLOR = Color.Red;

        /// <summary>
        /// comPort is the input port. In TNC mode TNCLink reads from it; otherwise
        /// comPort_DataReceived dumps its raw bytes. sendData(string) and sendData(Packet) also
        /// write to it.
        /// </summary>
        public SerialPort comPort = new SerialPort();
        private string _baudRate = string.Empty;
        private string _parity = string.Empty;
        private string _stopBits = string.Empty;
        private string _dataBits = string.Empty;
        private string _portName = string.Empty;

        public SerialPort ComPortObject
        {
            get
            {
                return comPort;
            }
        }

        /// <summary>
        /// comPortOUT is configured by the OUT properties, opened by OpenPortOUT, and written only
        /// by sendData(byte[]).
        /// </summary>
        public SerialPort comPortOUT = new SerialPort();
        private string _baudRateOUT = string.Empty;
        private string _parityOUT = string.Empty;
        private string _stopBitsOUT = string.Empty;
        private string _dataBitsOUT = string.Empty;
        private string _portNameOUT = string.Empty;

        public SerialPort ComPortOUTObject
        {
            get
            {
                return comPortOUT;
            }
        }

        public string BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        public string BaudRateOUT
        {
            get { return _baudRateOUT; }
            set { _baudRateOUT = value; }
        }


        public string Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public string ParityOUT
        {
            get { return _parityOUT; }
            set { _parityOUT = value; }
        }

        public string StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }
        public string StopBitsOUT
        {
            get { return _stopBitsOUT; }
            set { _stopBitsOUT = value; }
        }
        public string DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }
        public string DataBitsOUT
        {
            get { return _dataBitsOUT; }
            set { _dataBitsOUT = value; }
        }
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }
        public string PortNameOUT
        {
            get { return _portNameOUT; }
            set { _portNameOUT = value; }
        }

        public RichTextBox DisplayWindow
        {
            get { return _displayWindow; }
            set { _displayWindow = value; }
        }
        private RichTextBox _displayWindow;

        /// <summary>
        /// TNCLink wraps comPort in TNC mode, serverLink is the TCP server named in the ini file,
        /// and accessibleLink is the most recently accepted network client; each can be null.
        /// </summary>
        private ELP.Link TNCLink;
        private ELP.Link serverLink;
        private ELP.Link accessibleLink;
        /// <summary>
        /// The worker runs bw_accessKeepAlive for the lifetime of the object once a constructor has
        /// started it.
        /// </summary>
        private BackgroundWorker accessKeepAlive = new BackgroundWorker();
        /// <summary>
        /// The value comes from the [Network Access] port key. Any value below 1024, including 0
        /// for an empty key, makes the listener worker return immediately.
        /// </summary>
        private ushort accessPortNum;

        private TNCKissFormater Kiss = new TNCKissFormater();
        private Conversions Conv = new Conversions();

        private ArrayList clientLinkList = new ArrayList();

        private FileStream logFile;
        private string logFilename = "TNC_DATA.log";
        private int packetCnt;

        /// <summary>
        /// getBeaconData reads Data[0] through Data[131], so parsePacket refuses beacon packets
        /// shorter than 132 bytes before decoding.
        /// </summary>
        private const int BeaconDataLength = 132;
        /// <summary>
        /// getPCTestData reads Data[0] through Data[127], so PC test packets need at least 128
        /// bytes.
        /// </summary>
        private const int PCTestDataLength = 128;

        //--- for the main form
        MainForm mf;

        /// <summary>
        /// Builds the manager with explicit input-port settings and a display box; the OUT settings
        /// stay empty until they are set through their properties.
        /// </summary>
        public CommunicationManager(MainForm frm, string baud, string par, string sBits, string dBits, string name, RichTextBox rtb, bool tnc)
        {
            mf = frm;
            _baudRate = baud;
            _parity = par;
            _stopBits = sBits;
            _dataBits = dBits;
            _portName = name;
            _displayWindow = rtb;

            // LoadSettings must run before the worker starts, because it sets accessPortNum and
            // may create serverLink, which LogData and RawPacketEventHandler use.
            LoadSettings();

            // With tnc set, incoming bytes are framed into packets by ELP.Link. Without it,
            // comPort_DataReceived shows raw bytes, and TNCLink stays null, so
            // RawPacketEventHandler never sends to the serial side.
            if (tnc)
            {
                TNCLink = new ELP.Link(comPort);
                TNCLink.RawPacketEvent += new ELP.RawPacketHandler(TNCLink_RawPacketEvent);
            }
            else
            {
                comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
            }

            accessKeepAlive.DoWork += new DoWorkEventHandler(bw_accessKeepAlive);
            // The listener starts here on a pool thread whatever the port settings;
            // bw_accessKeepAlive itself decides whether to listen.
            accessKeepAlive.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the manager with fixed default port names and empty line settings, so OpenPort
        /// and OpenPortOUT fail until BaudRate, DataBits, StopBits and Parity (and their OUT forms)
        /// are set. DisplayWindow is null here and has to be assigned before anything calls
        /// DisplayData.
        /// </summary>
        public CommunicationManager(MainForm frm, bool tnc)
        {
            mf = frm;
            _baudRate = string.Empty;
            _parity = string.Empty;
            _stopBits = string.Empty;
            _dataBits = string.Empty;
            _portName = "COM13";
            _displayWindow = null;

            _baudRateOUT = string.Empty;
            _parityOUT = string.Empty;
            _stopBitsOUT = string.Empty;
            _dataBitsOUT = string.Empty;
            _portNameOUT = "COM1";

            LoadSettings();

            if (tnc)
            {
                TNCLink = new ELP.Link(comPort);
                TNCLink.RawPacketEvent += new ELP.RawPacketHandler(TNCLink_RawPacketEvent);
            }
            else
            {
                comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
            }

            accessKeepAlive.DoWork += new DoWorkEventHandler(bw_accessKeepAlive);
            accessKeepAlive.RunWorkerAsync();
        }

        /// <summary>
        /// Reads TNCInterface.ini from the current working directory, not the executable's folder,
        /// so a different start directory gives different settings.
        /// </summary>
        private void LoadSettings()
        {
            string workDir = Directory.GetCurrentDirectory();
            string iniFile = workDir + "\\TNCInterface.ini";

            // When the file is missing, a template with empty keys is written first, so the reads
            // below find empty strings and both network features stay off.
            if (File.Exists(iniFile) == false)
            {
                FileStream fs = new FileStream(iniFile, FileMode.Create);
                StreamWriter s = new StreamWriter(fs, Encoding.ASCII);
                s.Write("[Network Access]\r\nport=\r\n");
                s.Write("[Network Log]\r\nport=\r\n");
                s.Write("[Serial]\r\nport=\r\nbaudrate=\r\nhandshake=false");
                s.Close();
            }

            Ini.IniFile config = new Ini.IniFile(iniFile);
            string na = config.IniReadValue("Network Access", "port");
            // An empty string disables the access listener by leaving the port at 0.
            if (na.CompareTo("") != 0)
                accessPortNum = Convert.ToUInt16(na);
            else
                accessPortNum = 0;

            string nl = config.IniReadValue("Network Log", "port");
            if (nl.CompareTo("") != 0)
            {
                // Convert.ToUInt16 is outside the try block, so text that is not a number in the
                // range 0 to 65535 throws out of the constructor. Only failures while creating the
                // TCP server are caught.
                UInt16 port = Convert.ToUInt16(nl);
                try
                {
                    serverLink = new ELP.Link(new ELP.TCPServer(port));
                }
                catch (Exception e)
                {
                    // If server creation fails, the message is shown and serverLink keeps its
                    // default null, so logging goes on without network forwarding.
                    MessageBox.Show(e.Message);
                }
            }
            else
                serverLink = null;
        }

        /// <summary>
        /// Serves one TCP client at a time on accessPortNum. Each accepted socket becomes
        /// accessibleLink, and its packets reach RawPacketEventHandler until the socket reports
        /// that it is disconnected. The loop then goes back to accepting.
        /// </summary>
        protected void bw_accessKeepAlive(object s, DoWorkEventArgs e)
        {
            // Ports below 1024, including the 0 set for an empty ini key, end the worker at once.
            if (accessPortNum < 1024) return;
            System.Net.Sockets.TcpListener SocketForServer = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, accessPortNum);

            while (true)
            {
                SocketForServer.Start();
                // AcceptSocket blocks the worker thread until a client connects.
                Socket s1 = SocketForServer.AcceptSocket();

                accessibleLink = new ELP.Link(s1);
                accessibleLink.RawPacketEvent += new ELP.RawPacketHandler(RawPacketEventHandler);
                // The worker polls the socket's Connected flag every 100 ms instead of reading
                // from it; ELP.Link does the reading.
                while (true)
                {
                    if (!s1.Connected)
                        break;
                    System.Threading.Thread.Sleep(100);
                }
                // A new delegate with the same target and method compares equal to the one added,
                // so this removes the earlier subscription. accessibleLink keeps pointing at the
                // closed link until the next client connects.
                accessibleLink.RawPacketEvent -= new ELP.RawPacketHandler(RawPacketEventHandler);
                s1.Close();
            }
        }

        //------------------------------------------------------------------//
        private void parsePacket(ELP.Packet packet)
        {
            // Reverses the byte escaping in the packet payload, replaces the packet's data and
            // length with the decoded form, updates the receive counters, and then routes the
            // packet by source address.
            UInt16 dataLength = packet.DataLength;
            byte[] data;
            UInt16 pack_length = 0;
            UInt16 f = 0;
            UInt16 i = 0;
            byte d = 0;
            // temp has the undecoded length, so after removing n escape pairs its last n bytes
            // stay zero. DataLength is lowered to say how many bytes are valid.
            byte[] temp = new byte[dataLength];
            UInt16 sourceAddr = 0;

            data = packet.Data;
            pack_length = dataLength;

            // Both bounds are checked because the declared DataLength and the actual array length
            // may differ; whichever is smaller stops the loop.
            while (i < dataLength && i < data.Length)
            {
                d = data[i];
                // At the last byte there is no following byte, so next is taken as 0. A lone 0xD7
                // at the end is then copied unchanged by the else branch.
                byte next = (i + 1 < dataLength && i + 1 < data.Length) ? data[i + 1] : (byte)0;
                // Each pair that starts with 0xD7 becomes one byte. For example, the data 01 D7 DF
                // 02 with length 4 decodes to 01 FF 02, followed by a zero byte in temp, and
                // pack_length becomes 3.
                if ((d == 0xD7) && (next == 0xDF))
                {
                    temp[f] = 0xFF;
                    f++;
                    // This extra step together with the i++ at the bottom skips both bytes of the
                    // pair, while f moves forward by one.
                    i++;
                    pack_length--;
                }
                else if ((d == 0xD7) && (next == 0xD8))
                {
                    temp[f] = 0xF8;
                    f++;
                    i++;
                    pack_length--;
                }
                else if ((d == 0xD7) && (next == 0xD9))
                {
                    temp[f] = 0xF9;
                    f++;
                    i++;
                    pack_length--;
                }
                else if ((d == 0xD7) && (next == 0xDA))
                {
                    temp[f] = 0xFA;
                    f++;
                    i++;
                    pack_length--;
                }
                else if ((d == 0xD7) && (next == 0xDE))
                {
                    temp[f] = 0xFB;
                    f++;
                    i++;
                    pack_length--;
                }
                else if ((d == 0xD7) && (next == 0xD6))
                {
                    temp[f] = 0xD7;
                    f++;
                    i++;
                    pack_length--;
                }
                else
                {
                    // Any other byte is copied as it is, including 0xD7 followed by a code that
                    // none of the branches above handle; the following byte is then read again on
                    // the next pass.
                    temp[f] = d;
                    f++;
                }
                i++;
            }

            sourceAddr = packet.SourceAddress;
            // After this point the packet holds decoded data, so the length checks and decoders
            // below work on unescaped offsets.
            packet.DataLength = pack_length;
            packet.Data = temp;

            // The decoded length is added to the static total, and the last-packet counter is
            // reset because a packet has just arrived.
            RxBytes = RxBytes + pack_length;
            LstPktRcvCnt = 0;
            pack_length = 0;
            EngineeringPacket ep;
            PCPacket ep_pc;

            // Only the beacon address and PC address with source port 12 are decoded. Every other
            // combination except the system message address with port 1 is shown as hex, and that
            // one is silently ignored.
            switch (sourceAddr)
            {
                case CommandPacket.ADDR_BEACON:
                    // Short beacons are shown as hex and not decoded, which keeps getBeaconData
                    // from indexing past the data.
                    if (packet.DataLength < BeaconDataLength || packet.Data.Length < BeaconDataLength)
                    {
                        DisplayData(MessageType.Incoming, (" RECV Short Beacon Packet " + ByteToHex(packet.toByteArray()) + "\n"));
                        break;
                    }
                    ep = getBeaconData(packet);
                    DisplayData(MessageType.Incoming, (" RECV Beacon Packet " + ep.systemTime + " \r" + ByteToHex(packet.toByteArray()) + "\n"));
                    refreshMainForm(ep);
                    // Each full beacon updates the display, refreshes the form, and is handed to
                    // the current, temperature and voltage loggers of a new Conversions object.
                    Conversions conv = new Conversions();
                    conv.logCurrentData(ep);
                    conv.logTemperatureData(ep);
                    conv.logVoltData(ep);
                    break;
                case CommandPacket.ADDR_PC:
                    byte s_port = packet.SourcePort;
                    // Only source port 12 carries the PC test layout decoded by getPCTestData.
                    if (s_port == 12)
                    {
                        if (packet.DataLength < PCTestDataLength || packet.Data.Length < PCTestDataLength)
                        {
                            DisplayData(MessageType.Incoming, (" RECV Short PC Test Packet " + ByteToHex(packet.toByteArray()) + "\n"));
                            break;
                        }
                        ep_pc = getPCTestData(packet);
                        DisplayData(MessageType.Incoming, (" RECV PC Test Packet " + ByteToHex(packet.toByteArray()) + "\n"));
                        refreshRAMTest(ep_pc);
                    }
                    else
                        DisplayData(MessageType.Incoming, (" RECV Other Port" + ByteToHex(packet.toByteArray()) + "\n"));
                    break;
                case CommandPacket.ADDR_SYSMESG:
                    s_port = packet.SourcePort;
                    if (s_port == 1)
                    {
                    }
                    else
                        DisplayData(MessageType.Incoming, (" RECV PC Test Packet, Unknown Port" + ByteToHex(packet.toByteArray()) + "\n"));
                    break;
                default:
                    DisplayData(MessageType.Incoming, (" RECV Other Packet" + ByteToHex(packet.toByteArray()) + "\n"));
                    break;
            }


        }

        /// <summary>
        /// Decodes the PC test layout from big-endian fields: a 4-byte timestamp, then 2-byte size,
        /// CRC and packet number, then 59 two-byte words starting at offset 10.
        /// </summary>
        private PCPacket getPCTestData(ELP.Packet p)
        {
            PCPacket ep_pc = new PCPacket();
            // The high byte comes first. For example, bytes 00 00 01 02 give 258.
            ep_pc.TimeStamp = (uint)(p.Data[0] << 24 | p.Data[1] << 16 | p.Data[2] << 8 | p.Data[3]);
            ep_pc.DataSize = (short)(p.Data[4] << 8 | p.Data[5]);
            ep_pc.CRC = (short)(p.Data[6] << 8 | p.Data[7]);
            ep_pc.PacketNumber = (short)(p.Data[8] << 8 | p.Data[9]);
            int i = 0;
            // Word i comes from Data[10 + 2i] and Data[11 + 2i]. The last word, i = 58, uses
            // offsets 126 and 127, which is why 128 bytes are required.
            while (i < 59)
            {
                ep_pc.PCScienceData[i] = (short)(p.Data[(i * 2) + 10] << 8 | p.Data[(i * 2) + 11]);
                i++;
            }

            return ep_pc;
        }

        /// <summary>
        /// Writes the packet back out in the same big-endian byte order it was decoded from, as one
        /// 128-byte record at RamPatternIndex. The record can be 128 bytes only because 8192 is an
        /// exact multiple of 128, so a record never crosses the end of the buffer.
        /// </summary>
        public void refreshRAMTest(PCPacket ep_pc)
        {
            int j = 0;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.TimeStamp >> 24); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.TimeStamp >> 16); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.TimeStamp >> 8); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.TimeStamp); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.DataSize >> 8); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.DataSize); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.CRC >> 8); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.CRC); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.PacketNumber >> 8); RamPatternIndex++;
            RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.PacketNumber); RamPatternIndex++;

            j = 0;
            while (j < 59)
            {
                RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.PCScienceData[j] >> 8); RamPatternIndex++;
                RamCallazaPattern[RamPatternIndex] = (byte)(ep_pc.PCScienceData[j]); RamPatternIndex++;
                j++;
            }

            // Because the index starts at 0 and only moves in steps of 128, it always reaches
            // exactly 8192 after the 64th record and wraps to 0, so the next record overwrites the
            // first.
            if (RamPatternIndex == 8192)
                RamPatternIndex = 0;
        }



        /// <summary>
        /// Decodes the 132-byte beacon payload at fixed offsets. Multi-byte fields are big-endian,
        /// and the offsets run without gaps from 0 to 131.
        /// </summary>
        private EngineeringPacket getBeaconData(ELP.Packet p)
        {
            EngineeringPacket ep = new EngineeringPacket();
            ep.systemTime = (uint)(p.Data[0] << 24 | p.Data[1] << 16 | p.Data[2] << 8 | p.Data[3]);
            ep.PORFcount = (UInt16)(p.Data[4] << 8 | p.Data[5]);
            ep.LVRFcount = (UInt16)(p.Data[6] << 8 | p.Data[7]);
            ep.ILAFcount = (UInt16)(p.Data[8] << 8 | p.Data[9]);
            ep.EXTRcount = (UInt16)(p.Data[10] << 8 | p.Data[11]);
            ep.COPcount = (UInt16)(p.Data[12] << 8 | p.Data[13]);
            ep.errorCount = (UInt16)(p.Data[14] << 8 | p.Data[15]);
            ep.heapFreeBytes = (UInt16)(p.Data[16] << 8 | p.Data[17]);

            ep.battA_RAAC = (UInt16)(p.Data[18] << 8 | p.Data[19]);
            // Casting to Int16 keeps the low 16 bits as signed, so the bytes FF FE become -2; the
            // current fields can therefore be negative.
            ep.battA_IAVG = (Int16)(p.Data[20] << 8 | p.Data[21]);
            ep.battA_TEMP = (UInt16)(p.Data[22] << 8 | p.Data[23]);
            ep.battA_VOLT = (UInt16)(p.Data[24] << 8 | p.Data[25]);
            ep.battA_CURR = (Int16)(p.Data[26] << 8 | p.Data[27]);
            ep.battB_RAAC = (UInt16)(p.Data[28] << 8 | p.Data[29]);
            ep.battB_IAVG = (Int16)(p.Data[30] << 8 | p.Data[31]);
            ep.battB_TEMP = (UInt16)(p.Data[32] << 8 | p.Data[33]);
            ep.battB_VOLT = (UInt16)(p.Data[34] << 8 | p.Data[35]);
            ep.battB_CURR = (Int16)(p.Data[36] << 8 | p.Data[37]);

            // Most ADC channels are single bytes, while channels 08 and 09 take two bytes each,
            // which shifts the later offsets.
            ep.PAdcChan00 = p.Data[38];
            ep.PAdcChan01 = p.Data[39];
            ep.PAdcChan02 = p.Data[40];
            ep.PAdcChan03 = p.Data[41];
            ep.PAdcChan04 = p.Data[42];
            ep.PAdcChan05 = p.Data[43];
            ep.PAdcChan06 = p.Data[44];
            ep.PAdcChan07 = p.Data[45];
            ep.PAdcChan08 = (UInt16)(p.Data[46] << 8 | p.Data[47]);
            ep.PAdcChan09 = (UInt16)(p.Data[48] << 8 | p.Data[49]);
            ep.PAdcChan10 = p.Data[50];
            ep.PAdcChan11 = p.Data[51];
            ep.McuTemp = p.Data[52];
            ep.AmpTemp = p.Data[53];
            ep.Rssi = p.Data[54];
            ep.FsPtr = (UInt16)(p.Data[55] << 8 | p.Data[56]);
            ep.FailedPacketCount = (UInt16)(p.Data[57] << 8 | p.Data[58]);
            ep.CommRxCount = (UInt32)(p.Data[59] << 24 | p.Data[60] << 16 | p.Data[61] << 8 | p.Data[62]);
            ep.SubsystemStat = p.Data[63];
            ep.HVPSVoltage = (UInt16)(p.Data[64] << 8 | p.Data[65]);

            ep.RealTimeYear = p.Data[66];
            ep.RealTimeMonth = p.Data[67];
            ep.RealTimeDay = p.Data[68];
            ep.RealTimeHour = p.Data[69];
            ep.RealTimeMin = p.Data[70];
            ep.RealTimeSec = p.Data[71];

            int i = 0;
            int p2 = 0;
            // i steps 0, 2, ..., 58 and is halved for the index, so ScienceData[0..29] receive 30
            // words read from Data[72..131].
            while (i < 60)
            {
                ep.ScienceData[i / 2] = (UInt16)(p.Data[p2 + 72] << 8 | p.Data[p2 + 73]);
                i = i + 2;
                p2 = p2 + 2;
            }
            return ep;
        }

        /// <summary>
        /// Copies one decoded beacon into the main form's text boxes and gauges, and shows the
        /// static byte counters next to them.
        /// </summary>
        public void refreshMainForm(EngineeringPacket ep)
        {
            // Invoke runs the block on the form's UI thread and waits for it to finish, because
            // this method is called from the serial link's event thread.
            mf.Invoke(new EventHandler(delegate
            {
                mf.EventStateRichTextBox.Text = Convert.ToString(ep.systemTime) + "/" + Convert.ToString(ep.PORFcount);

                if (ep.Rssi <= 0)
                    mf.RssiTextBox.Text = "0";
                else
                    mf.RssiTextBox.Text = Convert.ToString(ep.Rssi);

                mf.SubsystemStateTextBox.Text = Convert.ToString(ep.SubsystemStat);
                mf.CDHStatePictureBox.BackColor = OK_COLOR;
                mf.BatteryTempALevelGraph.Value = progressBarCalc(Convert.ToString(ep.battA_TEMP));
                mf.BatteryTempALevelText.Text = Convert.ToString(ep.battA_TEMP);
                mf.BatteryTempBLevelGraph.Value = progressBarCalc(Convert.ToString(ep.battB_TEMP));
                mf.BatteryTempBLevelText.Text = Convert.ToString(ep.battB_TEMP);
                mf.CPUTemperatureGraph.Value = progressBarCalc(Convert.ToString(ep.McuTemp));
                mf.CPUTemperatureLevelText.Text = Convert.ToString(ep.McuTemp);
                mf.CPUTemperatureGraph.Value = progressBarCalc(Convert.ToString(ep.McuTemp));
                mf.CPUTemperatureLevelText.Text = Convert.ToString(ep.McuTemp);
                mf.EPSStatePictureBox.BackColor = OK_COLOR;
                mf.BatteryVoltageALevelGraph.Value = progressBarCalc(Convert.ToString(ep.battA_VOLT));
                mf.BatteryVoltageAText.Text = Convert.ToString(ep.battA_VOLT);
                mf.BatteryVoltageBLevelGraph.Value = progressBarCalc(Convert.ToString(ep.battB_VOLT));
                mf.BatteryVoltageBText.Text = Convert.ToString(ep.battB_VOLT);

                mf.InfraredTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan04));
                mf.InfraredTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan04);
                mf.InfraredTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan04));
                mf.InfraredTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan04);

                mf.SciencePacketStatePictureBox.BackColor = OK_COLOR;

                mf.m11DewsensTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan02));
                mf.m11DewsensTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan02);
                mf.m11DewsensTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan02));
                mf.m11DewsensTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan02);
                mf.m1DewsensTemperatureLevelGraph1.Value = progressBarCalc(Convert.ToString(ep.PAdcChan03));
                mf.m1DewsensTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan03);
                mf.m1DewsensTemperatureLevelGraph1.Value = progressBarCalc(Convert.ToString(ep.PAdcChan03));
                mf.m1DewsensTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan03);
                mf.UHHumidityLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan00));
                mf.UHHumidityLevelText.Text = Convert.ToString(ep.PAdcChan00);
                mf.UHHumidityLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan00));
                mf.UHHumidityLevelText.Text = Convert.ToString(ep.PAdcChan00);
                mf.LEDBrightnessLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan01));
                mf.LEDBrightnessLevelText.Text = Convert.ToString(ep.PAdcChan01);
                mf.LEDBrightnessLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan01));
                mf.LEDBrightnessLevelText.Text = Convert.ToString(ep.PAdcChan01);
                mf.DewMassSensorTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan06));
                mf.DewMassSensorTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan06);
                mf.DewMassSensorTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan06));
                mf.DewMassSensorTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan06);
                mf.TRHTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan08));
                mf.TRHTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan08);
                mf.TRHTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan08));
                mf.TRHTemperatureLevelText.Text = Convert.ToString(ep.PAdcChan08);
                mf.AmpTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.AmpTemp));
                mf.AmpTemperatureLevelText.Text = Convert.ToString(ep.AmpTemp);
                mf.AmpTemperatureLevelGraph.Value = progressBarCalc(Convert.ToString(ep.AmpTemp));
                mf.AmpTemperatureLevelText.Text = Convert.ToString(ep.AmpTemp);
                mf.SPARE1LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan09));
                mf.TRHTempMVLevelText.Text = Convert.ToString(ep.PAdcChan09);
                mf.SPARE1LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan09));
                mf.TRHTempMVLevelText.Text = Convert.ToString(ep.PAdcChan09);
                mf.SPARE2LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan10));
                mf.TRHHumidityMVText.Text = Convert.ToString(ep.PAdcChan10);
                mf.SPARE2LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan10));
                mf.TRHHumidityMVText.Text = Convert.ToString(ep.PAdcChan10);
                mf.SPARE3LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan11));
                mf.CallazaILMVLevelText.Text = Convert.ToString(ep.PAdcChan11);
                mf.SPARE3LevelGraph.Value = progressBarCalc(Convert.ToString(ep.PAdcChan11));
                mf.CallazaILMVLevelText.Text = Convert.ToString(ep.PAdcChan11);
                mf.PacketStatePictureBox.BackColor = OK_COLOR;
                mf.PacketsCountTextBox.Text = Convert.ToString(ep.CommRxCount);
                mf.totalReceived.Text = Convert.ToString(ep.CommRxCount);

                mf.DataBytesReceived.Text = Convert.ToString(RxBytes);

                mf.TransmittedBytes.Text = Convert.ToString(TxBytes);

                if (ep.FailedPacketCount == 0)
                {
                    mf.totalBad.Text = "0";
                    mf.TextStatusBad.Text = "0";
                    mf.TextStatusBad1.Text = "0";
                }
                else
                    mf.totalBad.Text = Convert.ToString(ep.FailedPacketCount);

                // The cast to long avoids unsigned wraparound. With CommRxCount 3 and
                // FailedPacketCount 5 the result is -2, so "0" is shown. The else branch runs only
                // when the difference is positive, so its uint subtraction cannot wrap.
                if (((long)ep.CommRxCount - ep.FailedPacketCount) <= 0)
                {
                    mf.totalGood.Text = "0";
                    mf.TextStatusGood.Text = "0";
                }
                else
                    mf.totalGood.Text = Convert.ToString(ep.CommRxCount - ep.FailedPacketCount);

                if (ep.FailedPacketCount == 0)
                {
                    mf.TextStatusBad.Text = "0";
                    mf.TextStatusBad1.Text = "0";
                }
                else
                {
                    mf.TextStatusBad.Text = Convert.ToString(ep.FailedPacketCount);
                    mf.TextStatusBad1.Text = Convert.ToString(ep.FailedPacketCount);
                }

                // The good-status box ends up showing the total received count, which replaces any
                // "0" set above.
                mf.TextStatusGood.Text = Convert.ToString(ep.CommRxCount);

                mf.LastPacketReceivedCount.Text = Convert.ToString(LstPktRcvCnt);

                mf.HVPSVoltageLevelText1.Text = Convert.ToString(ep.HVPSVoltage);
                mf.HVPSVoltageLevelGraph1.Value = progressBarCalc(Convert.ToString(ep.HVPSVoltage));
                mf.HVPSVoltageLevelText.Text = Convert.ToString(ep.HVPSVoltage);
                mf.HVPSVoltageLevelGraph.Value = progressBarCalc(Convert.ToString(ep.HVPSVoltage));

                mf.BatteryCurrentALevelGraph.Value = progressBarCalc(Convert.ToString(ep.battA_CURR));
                mf.BatteryCurrentText.Text = Convert.ToString(ep.battA_CURR);
                mf.BatteryCurrentBLevelGraph.Value = progressBarCalc(Convert.ToString(ep.battB_CURR));
                mf.BatteryCurrentALevelText.Text = Convert.ToString(ep.battB_CURR);

                mf.heapToandStack.Text = Convert.ToString(ep.heapFreeBytes);

            }));
        }

        /// <summary>
        /// Maps a reading onto a gauge value as ten times the base-10 logarithm of its absolute
        /// value. For example, 255 gives 10 × 2.4065, which rounds to 24, and -100 gives 20.
        /// </summary>
        private int progressBarCalc(string valCount)
        {
            double eCount = Convert.ToDouble(valCount);
            // Zero is raised to 1 so the logarithm is 0 and not negative infinity. Inputs between
            // -1 and 1 other than zero still give negative results.
            if (eCount == 0) eCount++;
            eCount = Math.Log10(Math.Abs(eCount));
            eCount = eCount * 10;

            // Convert.ToInt32 rounds halves to the nearest even number, so 24.5 becomes 24.
            return Convert.ToInt32(eCount);
        }


        /// <summary>
        /// Relays every packet received from the network client to the log server, echoes it back
        /// to the client link, and passes it to the TNC serial link when that port is open and the
        /// destination address is above 255.
        /// </summary>
        private void RawPacketEventHandler(object sender, ELP.RawPacketArgs e)
        {
            ELP.Packet packet;
            UInt16 dAddr;

            packet = e.packet;
            dAddr = packet.DestinationAddress;

            if (serverLink != null)
                serverLink.Send(packet);

            if (accessibleLink != null)

                accessibleLink.Send(packet);

            // The TNC send needs both a TNC-mode instance and an open input port; addresses of 255
            // and below stay on the network side.
            if (TNCLink != null && comPort.IsOpen)
                if (dAddr > 255)
                    TNCLink.Send(packet);
        }

        /// <summary>
        /// Handles each packet framed from the input serial port. The original bytes are logged
        /// before parsePacket replaces the packet's data with its unescaped form.
        /// </summary>
        private void TNCLink_RawPacketEvent(Object sender, ELP.RawPacketArgs e)
        {
            ELP.Packet p;

            p = e.packet;

            packetCnt++;

            LogData(p);

            parsePacket(p);
        }

        //------------------------------------------------------------------//


        private void LogData(ELP.Packet packet)
        {
            // Any failure while forwarding or writing the log is shown in a message box, which
            // blocks the calling thread until the user dismisses it.
            try
            {
                // Packets are forwarded to the log server before they are written to file, so
                // network clients receive them even if the file write fails.
                WriteToNetworkClients(packet);
                string time = SOLDENEXTime.GetCurrentSOLDENEXReadableTimeInUCT();
                byte[] bTime = System.Text.Encoding.UTF8.GetBytes(time + "\r\n" + ByteToHex(packet.toByteArray()));
                WriteToLogFile(bTime);
                byte[] newLine = System.Text.Encoding.ASCII.GetBytes("\r\n");
                WriteToLogFile(newLine);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        //------------------------------------------------------------------//

        private void WriteToNetworkClients(ELP.Packet packet)
        {
            // Send failures on the server link are swallowed, so one bad client connection does
            // not stop file logging.
            if (serverLink != null)
            {
                try
                {
                    serverLink.Send(packet);
                }
                catch
                { /* do nothing with exception */
                }
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so writes from the serial event thread and from
        /// sendData do not overlap within a single call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void WriteToLogFile(byte[] buff)
        {

            try
            {
                // The first write that finds no TNC_DATA.log in the working directory switches to
                // a name based on the current time. Later calls find that file and keep appending
                // to it.
                if (File.Exists(logFilename) == false)
                {
                    logFilename = SOLDENEXTime.GetCurrentSOLDENEXTimeInUCT();
                    logFilename += "_TNC_data.log";
                }

                // The file is opened and closed for every buffer. FileShare.Read lets other
                // programs read the log while it is being written.
                using (logFile = File.Open(logFilename, FileMode.Append, FileAccess.Write, FileShare.Read))
                    logFile.Write(buff, 0, buff.Length);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        //------------------------------------------------------------------//
        //------------------------------------------------------------------//

        #region Methods

        public void DisplayData(MessageType type, string msg)
        {
            // Marshals the text to the display box's UI thread and prefixes it with the current
            // time from SOLDENEXTime. Invoke throws if the box's handle has not been created yet.
            _displayWindow.Invoke(new EventHandler(delegate
            {
                _displayWindow.SelectionFont = new Font(_displayWindow.SelectionFont, FontStyle.Regular);
                // The colour comes from MessageColor using the enum's numeric value.
                _displayWindow.SelectionColor = MessageColor[(int)type];
                _displayWindow.AppendText(SOLDENEXTime.GetCurrentSOLDENEXReadableTimeInUCT() + msg);

                _displayWindow.ScrollToCaret();
            }));

        }

        /// <summary>
        /// Frames the bytes with the Kiss formatter and writes them to the output port. Only a
        /// FormatException is caught here; other write errors propagate to the caller.
        /// </summary>
        public void sendData(byte[] msg)
        {
            if (comPortOUT.IsOpen)
            {
                try
                {
                    byte[] kissed = Kiss.Format(msg);
                    comPortOUT.Write(kissed, 0, kissed.Length);
                    // The framed length is counted, so framing overhead is included in TxBytes.
                    TxBytes = TxBytes + kissed.Length;
                    DisplayData(MessageType.Outgoing, "Sent Command: " + ByteToHex(kissed) + "\n");
                }
                catch (FormatException err)
                {
                    DisplayData(MessageType.Error, err.Message);
                }
                finally
                {
                    // This runs on the calling thread, not through Invoke, unlike DisplayData.
                    _displayWindow.SelectAll();
                }
            }
            else
            {
                MessageBox.Show("Comm port is not open.", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Parses hex text and writes the raw bytes to the input port, without Kiss framing and
        /// without updating TxBytes.
        /// </summary>
        public void sendData(string msg)
        {
            if (comPort.IsOpen)
            {
                try
                {
                    // HexToByte throws FormatException for an odd digit count or a character that
                    // is not a hex digit; the catch below shows that as an Error message.
                    byte[] tx = HexToByte(msg);
                    comPort.Write(tx, 0, tx.Length);
                    DisplayData(MessageType.Outgoing, ByteToHex(tx) + "\n");
                }
                catch (FormatException err)
                {
                    DisplayData(MessageType.Error, err.Message);
                }
                finally
                {
                    _displayWindow.SelectAll();
                }
            }
            else
            {
                MessageBox.Show("Comm port is not open.", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }


        /// <summary>
        /// Kiss-frames the packet and writes it to the input port as a string built by
        /// Kiss.ByteArrayToString. The packet is logged and forwarded to the log server before it
        /// is written.
        /// </summary>
        public void sendData(ELP.Packet packet)
        {
            if (comPort.IsOpen)
            {
                byte[] kissed = Kiss.Format(packet.toByteArray());
                LogData(packet);

                // Write(string) encodes the text with the port's Encoding, so the bytes on the
                // wire depend on that setting and on how ByteArrayToString maps bytes to
                // characters.
                comPort.Write(Kiss.ByteArrayToString(kissed));

            }
            else
            {
                MessageBox.Show("Comm port is not open.", "Comm Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// The getter returns the same static array that refreshRAMTest fills, not a copy. The
        /// setter replaces that array for every instance, while RamPatternIndex keeps its current
        /// value.
        /// </summary>
        public byte[] RAME1pPattern
        {
            get { return RamCallazaPattern; }
            set { RamCallazaPattern = value; }
        }

        #endregion

        //------------------------------------------------------------------//
        //------------------------------------------------------------------//

        private byte[] HexToByte(string msg)
        {
            //remove any spaces from the string
            msg = msg.Replace(" ", "");
            // After spaces are removed, "0A 1F" becomes "0A1F", which has four digits and gives
            // the bytes 0x0A and 0x1F; "0A1" would be rejected here.
            if (msg.Length % 2 == 1)
                throw new FormatException("Hex string has an odd number of digits.");

            //create a byte array the length of the
            //divided by 2 (Hex is 2 characters in length)
            byte[] comBuffer = new byte[msg.Length / 2];

            //loop through the length of the provided string
            for (int i = 0; i < msg.Length; i += 2)
                //convert each set of 2 characters to a byte
                //and add to the array
                comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);

            //return the array
            return comBuffer;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits followed by a space, so {0x0A, 0xFF} gives
        /// "0A FF " with a trailing space.
        /// </summary>
        public string ByteToHex(byte[] comByte)
        {
            //create a new StringBuilder object
            StringBuilder builder = new StringBuilder(comByte.Length * 3);

            //loop through each byte in the array
            foreach (byte data in comByte)
                //convert the byte to a string and add to the stringbuilder
                builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));

            //return the converted value
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// Reopens the output port with the stored OUT settings. Any parse or open error is shown
        /// in the display box and the method returns false.
        /// </summary>
        public bool OpenPortOUT()
        {
            try
            {
                // SerialPort settings such as PortName cannot be changed while the port is open,
                // so an open port is closed before the new values are applied.
                if (comPortOUT.IsOpen) comPortOUT.Close();
                comPortOUT.BaudRate = int.Parse(_baudRateOUT);
                comPortOUT.DataBits = int.Parse(_dataBitsOUT);
                // Enum.Parse expects enum member names such as "One" or "None", which are the
                // strings SetStopBitValues and SetParityValues put into the combo boxes.
                comPortOUT.StopBits = (StopBits)Enum.Parse(typeof(StopBits), _stopBitsOUT);
                comPortOUT.Parity = (Parity)Enum.Parse(typeof(Parity), _parityOUT);
                comPortOUT.PortName = _portNameOUT;
                comPortOUT.Open();
                DisplayData(MessageType.Normal, "Port " + comPortOUT.PortName + "opened at " + DateTime.Now + "\n");
                return true;
            }
            catch (Exception ex)
            {
                DisplayData(MessageType.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same sequence as OpenPortOUT, applied to the input port. In TNC mode, TNCLink was built
        /// on this port object and reads from it once it is open.
        /// </summary>
        public bool OpenPort()
        {
            try
            {
                if (comPort.IsOpen) comPort.Close();
                comPort.BaudRate = int.Parse(_baudRate);
                comPort.DataBits = int.Parse(_dataBits);
                comPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), _stopBits);
                comPort.Parity = (Parity)Enum.Parse(typeof(Parity), _parity);
                comPort.PortName = _portName;
                comPort.Open();
                DisplayData(MessageType.Normal, "Port " + comPort.PortName + "opened at " + DateTime.Now + "\n");
                return true;
            }
            catch (Exception ex)
            {
                DisplayData(MessageType.Error, ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Also reports success when the port was already closed, because the close is skipped and
        /// the message is still shown.
        /// </summary>
        public bool ClosePort()
        {
            try
            {
                if (comPort.IsOpen) comPort.Close();
                DisplayData(MessageType.Normal, "Port " + comPort.PortName + "closed at " + DateTime.Now + "\n");
                return true;
            }
            catch (Exception ex)
            {
                DisplayData(MessageType.Error, ex.Message);
                return false;
            }
        }

        public bool ClosePortOUT()
        {
            try
            {
                if (comPortOUT.IsOpen) comPortOUT.Close();
                DisplayData(MessageType.Normal, "Port " + comPortOUT.PortName + "closed at " + DateTime.Now + "\n");
                return true;
            }
            catch (Exception ex)
            {
                DisplayData(MessageType.Error, ex.Message);
                return false;
            }
        }

        //------------------------------------------------------------------//
        //------------------------------------------------------------------//

        public void SetParityValues(Object obj)
        {
            // The combo box receives the enum member names, so the selected text can be parsed
            // directly by OpenPort and OpenPortOUT.
            foreach (string str in Enum.GetNames(typeof(Parity)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }

        public void SetStopBitValues(Object obj)
        {
            foreach (string str in Enum.GetNames(typeof(StopBits)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }

        public void SetPortNameValues(Object obj)
        {
            // Only ports present when the method is called are listed; a port added later needs
            // another call.
            foreach (string str in SerialPort.GetPortNames())
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }


        /// <summary>
        /// Used only when the instance was built with tnc false. It runs on the SerialPort's event
        /// thread and reads whatever bytes are buffered at that moment.
        /// </summary>
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int bytes = comPort.BytesToRead;

            byte[] buffer = new byte[bytes];

            // Read can return fewer bytes than requested; any unread tail of the buffer stays zero
            // and is still displayed.
            comPort.Read(buffer, 0, bytes);

            // No newline is appended, so successive chunks run together on one line in the display
            // box.
            DisplayData(MessageType.Incoming, ByteToHex(buffer));

        }
    }
}
