/*
 * Builds the ground-station window in code. Reflection turns every public field into a labelled
 * telemetry control, a top panel holds the port settings, the send boxes and the command pickers,
 * and the message box is docked below. The CommunicationManager is created only when the form
 * loads. From then on, the button handlers copy the combo box texts into its properties before a
 * port is opened, and hand it hex text, KISS bytes or a CommandPacket to send.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace QuaviNo
{
    /// <summary>
    /// The main window: the TNC and OUT ports, hex, KISS and command sending, the telemetry
    /// controls that CommunicationManager fills from each beacon, and the message window.
    /// </summary>
    public class MainForm : Form
    {
        // Telemetry, written by CommunicationManager.refreshMainForm; made and labelled by name
        // in the constructor.
        public ProgressBar BatteryTempALevelGraph, BatteryTempBLevelGraph, CPUTemperatureGraph,
            BatteryVoltageALevelGraph, BatteryVoltageBLevelGraph, InfraredTemperatureLevelGraph,
            m11DewsensTemperatureLevelGraph, m1DewsensTemperatureLevelGraph1, UHHumidityLevelGraph,
            LEDBrightnessLevelGraph, DewMassSensorTemperatureLevelGraph, TRHTemperatureLevelGraph,
            AmpTemperatureLevelGraph, SPARE1LevelGraph, SPARE2LevelGraph, SPARE3LevelGraph,
            HVPSVoltageLevelGraph, HVPSVoltageLevelGraph1, BatteryCurrentALevelGraph,
            BatteryCurrentBLevelGraph;
        /// <summary>
        /// The constructor gives these a fixed border, so an empty picture box still shows where it
        /// is.
        /// </summary>
        public PictureBox CDHStatePictureBox, EPSStatePictureBox, SciencePacketStatePictureBox,
            PacketStatePictureBox;
        public RichTextBox EventStateRichTextBox;
        public TextBox RssiTextBox, SubsystemStateTextBox, BatteryTempALevelText, BatteryTempBLevelText,
            CPUTemperatureLevelText, BatteryVoltageAText, BatteryVoltageBText, InfraredTemperatureLevelText,
            m11DewsensTemperatureLevelText, m1DewsensTemperatureLevelText, UHHumidityLevelText,
            LEDBrightnessLevelText, DewMassSensorTemperatureLevelText, TRHTemperatureLevelText,
            AmpTemperatureLevelText, TRHTempMVLevelText, TRHHumidityMVText, CallazaILMVLevelText,
            PacketsCountTextBox, totalReceived, DataBytesReceived, TransmittedBytes, totalBad, totalGood,
            TextStatusBad, TextStatusBad1, TextStatusGood, LastPacketReceivedCount, HVPSVoltageLevelText,
            HVPSVoltageLevelText1, BatteryCurrentText, BatteryCurrentALevelText, heapToandStack;

        /// <summary>
        /// This is null until MainForm_Load runs. The button delegates read this field when they
        /// are clicked, not when they are made, so they use the manager created there.
        /// </summary>
        internal CommunicationManager manager;
        /// <summary>
        /// It is made at its declaration and is internal, so it is not among the public fields the
        /// constructor turns into telemetry controls, and it already exists when the constructor
        /// docks it.
        /// </summary>
        internal RichTextBox messages = new RichTextBox();
        internal ComboBox portName, baudRate, dataBits, parity, stopBits;
        internal ComboBox portNameOUT, baudRateOUT, dataBitsOUT, parityOUT, stopBitsOUT;
        internal Button openButton, closeButton, openOUTButton, closeOUTButton;
        internal TextBox hexText;
        internal Button sendButton, sendKissButton;
        internal ComboBox address, command;
        internal TextBox commandData;
        internal Button sendCommandButton, saveRamDumpButton;

        /// <summary>
        /// The TNC and OUT baud rate lists share this array, and MainForm_Load selects 9600 in
        /// both.
        /// </summary>
        private static string[] baudRates = { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
        /// <summary>
        /// This is true unless Program received -raw, and it is only passed on to the
        /// CommunicationManager.
        /// </summary>
        private bool tnc;
        /// <summary>
        /// One formatter parses the hex of both the Send KISS box and the command data box.
        /// </summary>
        private TNCKissFormater Kiss = new TNCKissFormater();

        public MainForm() : this(true)
        {
        }

        public MainForm(bool tnc)
        {
            this.tnc = tnc;
            Text = "QuaviNo";
            Size = new Size(1200, 850);

            FlowLayoutPanel telemetry = new FlowLayoutPanel();
            telemetry.Dock = DockStyle.Fill;
            telemetry.AutoScroll = true;
            // GetFields() with no flags returns only the public fields, so exactly the telemetry
            // fields are built. Each field type needs a parameterless constructor and must be a
            // Control, or the cast throws, and its label shows the field name unchanged, such as
            // totalGood.
            foreach (FieldInfo field in typeof(MainForm).GetFields())
            {
                Control control = (Control)Activator.CreateInstance(field.FieldType);
                field.SetValue(this, control);
                if (control is PictureBox)
                    ((PictureBox)control).BorderStyle = BorderStyle.FixedSingle;
                AddLabelled(telemetry, field.Name, control);
            }

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Top;
            panel.AutoSize = true;

            // The port name, parity and stop bit lists start empty, and the manager fills them in
            // MainForm_Load.
            portName = AddComboBox(panel, "TNC port");
            baudRate = AddComboBox(panel, "Baud rate", baudRates);
            dataBits = AddComboBox(panel, "Data bits", "7", "8");
            parity = AddComboBox(panel, "Parity");
            stopBits = AddComboBox(panel, "Stop bits");
            openButton = AddButton(panel, "Open", OpenButton_Click);
            closeButton = AddButton(panel, "Close", delegate { manager.ClosePort(); });
            // A flow break after Close starts the OUT port settings on a new row.
            panel.SetFlowBreak(closeButton, true);

            portNameOUT = AddComboBox(panel, "OUT port");
            baudRateOUT = AddComboBox(panel, "Baud rate", baudRates);
            dataBitsOUT = AddComboBox(panel, "Data bits", "7", "8");
            parityOUT = AddComboBox(panel, "Parity");
            stopBitsOUT = AddComboBox(panel, "Stop bits");
            openOUTButton = AddButton(panel, "Open", OpenOUTButton_Click);
            closeOUTButton = AddButton(panel, "Close", delegate { manager.ClosePortOUT(); });
            panel.SetFlowBreak(closeOUTButton, true);

            hexText = new TextBox();
            hexText.Width = 400;
            AddLabelled(panel, "Hex", hexText);
            // The text goes as typed to the string overload of sendData, while Send KISS parses it
            // into bytes first.
            sendButton = AddButton(panel, "Send", delegate { manager.sendData(hexText.Text); });
            sendKissButton = AddButton(panel, "Send KISS", SendKissButton_Click);
            panel.SetFlowBreak(sendKissButton, true);

            address = AddComboBox(panel, "Destination");
            command = AddComboBox(panel, "Command");
            // Public static fields of CommandPacket are sorted by name: those starting with ADDR_
            // become destinations, and all others become commands.
            foreach (FieldInfo constant in typeof(CommandPacket).GetFields(BindingFlags.Public | BindingFlags.Static))
                (constant.Name.StartsWith("ADDR_") ? address : command).Items.Add(constant.Name);
            // DropDownList lets the user choose only the listed names, which are the only names
            // Constant can look up.
            address.DropDownStyle = command.DropDownStyle = ComboBoxStyle.DropDownList;
            address.Width = command.Width = 180;
            // Index 0 needs at least one constant in each list, or this throws
            // ArgumentOutOfRangeException.
            address.SelectedIndex = command.SelectedIndex = 0;
            commandData = new TextBox();
            AddLabelled(panel, "Data (hex)", commandData);
            sendCommandButton = AddButton(panel, "Send Command", SendCommandButton_Click);
            saveRamDumpButton = AddButton(panel, "Save RAM dump", SaveRamDumpButton_Click);

            messages.Dock = DockStyle.Bottom;
            messages.Height = 200;

            // The Fill panel is added first because WinForms docks from the last added control to
            // the first. The Top panel and the Bottom message box therefore take their space
            // before the telemetry fills the rest.
            Controls.Add(telemetry);
            Controls.Add(messages);
            Controls.Add(panel);
            Load += new EventHandler(MainForm_Load);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The manager receives this form, whose public controls it writes, together with the
            // tnc flag.
            manager = new CommunicationManager(this, tnc);
            manager.DisplayWindow = messages;
            manager.SetPortNameValues(portName);
            manager.SetPortNameValues(portNameOUT);
            manager.SetParityValues(parity);
            manager.SetParityValues(parityOUT);
            manager.SetStopBitValues(stopBits);
            manager.SetStopBitValues(stopBitsOUT);
            // The port names come from the manager's current values, while the line settings get
            // the fixed defaults 9600, 8, None and One.
            portName.Text = manager.PortName;
            portNameOUT.Text = manager.PortNameOUT;
            baudRate.Text = baudRateOUT.Text = "9600";
            dataBits.Text = dataBitsOUT.Text = "8";
            parity.Text = parityOUT.Text = "None";
            stopBits.Text = stopBitsOUT.Text = "One";
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            // Every setting is copied as text before OpenPort, so the port opens with whatever the
            // boxes show at the time of the click.
            manager.PortName = portName.Text;
            manager.BaudRate = baudRate.Text;
            manager.DataBits = dataBits.Text;
            manager.Parity = parity.Text;
            manager.StopBits = stopBits.Text;
            manager.OpenPort();
        }

        private void OpenOUTButton_Click(object sender, EventArgs e)
        {
            manager.PortNameOUT = portNameOUT.Text;
            manager.BaudRateOUT = baudRateOUT.Text;
            manager.DataBitsOUT = dataBitsOUT.Text;
            manager.ParityOUT = parityOUT.Text;
            manager.StopBitsOUT = stopBitsOUT.Text;
            manager.OpenPortOUT();
        }

        private void SendKissButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Spaces are removed first, so "C0 00 C0" is parsed as "C000C0". A FormatException
                // becomes an error line, and nothing is sent.
                manager.sendData(Kiss.StringToByteArray(hexText.Text.Replace(" ", "")));
            }
            catch (FormatException err)
            {
                manager.DisplayData(CommunicationManager.MessageType.Error, err.Message + "\n");
            }
        }

        private void SendCommandButton_Click(object sender, EventArgs e)
        {
            CommandPacket packet = new CommandPacket();
            packet.SourceAddress = CommandPacket.ADDR_GROUNDSTATION;
            // Constant returns an int, which is narrowed here to 16 bits for the address and 8
            // bits for the port.
            packet.DestinationAddress = (UInt16)Constant(address.Text);
            packet.DestinationPort = (byte)Constant(command.Text);
            try
            {
                packet.Data = Kiss.StringToByteArray(commandData.Text.Replace(" ", ""));
            }
            catch (FormatException err)
            {
                manager.DisplayData(CommunicationManager.MessageType.Error, err.Message + "\n");
                // On bad hex the method returns before a packet is sent.
                return;
            }
            // This is set only after Data is parsed, so it always equals the parsed byte count.
            packet.DataLength = (UInt16)packet.Data.Length;
            manager.sendData(packet);
        }

        private void SaveRamDumpButton_Click(object sender, EventArgs e)
        {
            // The name starts with the current time and the file lands in the working folder,
            // where the receive test finds it by the _RAM_dump.bin suffix. WriteAllBytes replaces
            // any file of the same name.
            string fileName = SOLDENEXTime.GetCurrentSOLDENEXTimeInUCT() + "_RAM_dump.bin";
            File.WriteAllBytes(fileName, manager.RAME1pPattern);
            manager.DisplayData(CommunicationManager.MessageType.Normal, " RAM dump saved to " + fileName + "\n");
        }

        private static int Constant(string name)
        {
            // The unboxing cast needs the constant to be declared as an int, or it throws
            // InvalidCastException. An unknown name makes GetField return null, and the call then
            // throws NullReferenceException.
            return (int)typeof(CommandPacket).GetField(name).GetValue(null);
        }

        private static void AddLabelled(FlowLayoutPanel panel, string name, Control control)
        {
            FlowLayoutPanel pair = new FlowLayoutPanel();
            pair.AutoSize = true;
            // The inner panel does not wrap, so a label always stays on the same row as its
            // control.
            pair.WrapContents = false;
            Label label = new Label();
            label.Text = name;
            label.AutoSize = true;
            pair.Controls.Add(label);
            pair.Controls.Add(control);
            panel.Controls.Add(pair);
        }

        private static ComboBox AddComboBox(FlowLayoutPanel panel, string name, params string[] items)
        {
            ComboBox comboBox = new ComboBox();
            // When no items are given, params yields an empty array and the list stays empty until
            // the manager fills it.
            comboBox.Items.AddRange(items);
            AddLabelled(panel, name, comboBox);
            return comboBox;
        }

        private static Button AddButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            panel.Controls.Add(button);
            // The button is returned so the caller can set a flow break after it.
            return button;
        }
    }
}
