using ELP;
namespace QuaviNo
{
    /// <summary>
    /// G2 proper command packet to be sent to DbgPckMgr.c
    /// </summary>
    public class CommandPacket : Packet
    {
        //Source/Dest Program Addresses
        public const int ADDR_GROUNDSTATION = 1;  // TNC will create contacts from here

        //CALLAZA only
        public const int ADDR_GSE = 0x2001;
        /// <summary>
        /// Sending a packet to this address makes the receiving side reset itself.
        /// </summary>
        public const int ADDR_ERRORHANDLER = 0x2002;  //sending to this addr will cause a self-reset
        public const int ADDR_BLACKBOARD = 0x2003;
        public const int ADDR_IICSWITCH = 0x2004;
        public const int ADDR_MONITOR = 0x2005;
        public const int ADDR_FILESYSTEM = 0x2006;
        public const int ADDR_CMDSCHED = 0x2007;
        public const int ADDR_COMSEND = 0x2008;
        public const int ADDR_BEACON = 0x2009;
        public const int ADDR_CC1000 = 0x200B;
        public const int ADDR_PC = 0x200C;
        public const int ADDR_SYSMESG = 0x200D; // System Messaging Manager Task

        /*Power Challenge packet commands are here*/
        public const int PC_READ_X_PACKETS = 0x0001;
        /// <summary>
        /// Command codes are distinct only within each target address. The same number means
        /// different commands for different managers.
        /// </summary>
        public const int PC_DUMP_BEACON_FIFO = 0x0002;
        public const int PC_DIAGNOSTIC = 0x0003;
        public const int PC_CHANGE_THRESHOLD = 0x0004;
        public const int PC_SEND_COUNT = 0x0005;
        public const int PC_RUN_TEST_PROCEDURE = 0x0006;
        public const int PC_BUFFER_FILL_TEST = 0x000A;
        public const int PC_MEMORY_FILL = 0x000B;
        public const int PC_MEMORY_DUMP_GSE = 0x000C;
        public const int PC_MEMORY_DUMP_COM = 0x000D;

        // Beacon.c packet manager
        public const int BEACON_OFF = 0x0001;
        public const int BEACON_ON = 0x0002;
        public const int BEACON_TOGGLE = 0x0003;

        // Monitor.c packet manager
        public const int MON_TASK_INFO = 0x0001;
        public const int MON_MEM_INFO = 0x0002;
        public const int MON_SYSTEM_TIME = 0x0003;
        public const int MON_INTERNAL_RESET = 0x0004;
        public const int MON_EXTERNAL_RESET = 0x0005;
        /// <summary>
        /// MON_PING_GSE has the same value as MON_INTERNAL_RESET (0x0004), so the two cannot be
        /// told apart by code.
        /// </summary>
        public const int MON_PING_GSE = 0x0004;
        public const int MON_PING_COM = 0x0008;
        /// <summary>
        /// 0x000C is the OR of the GSE (0x4) and COM (0x8) ping codes.
        /// </summary>
        public const int MON_PING = 0x000C;

        // CommProc.c packet switch
        public const int WATCHDOG_TEST = 0x0006;
        public const int TURN_RADIO_OFF = 0x0007;

        // Blackboard.c packet switch
        public const int I2C_EEPROM_READ = 0x000C;

        // Power.c packetswitch
        public const int PL_ON = 0x000F;
        public const int PL_OFF = 0x0010;
        public const int PL_VOLTAGE_RAMP = 0x0011;
        public const int PL_VOLTAGE_SET = 0x0012;	     // for testing
        public const int PL_GET_VOLTAGE = 0x0014;
        public const int BEACON_UPDATE = 0x0015;

        public const int I2C_RTC_WRITE = 0x0007;

        // CC1000.c packetswitch -- Port commands
        public const int CC1000_PORT_SET_MODE = 0x0000;
        public const int CC1000_PORT_GET_MODE = 0x0001;
        public const int CC1000_PORT_ANT_FIRE_ENABLE = 0x0002;
        public const int CC1000_PORT_ANT_FIRE = 0x0003;

        // Ampifier on/off
        public const int CC1000_AMP_ON = 0x0005;
        public const int CC1000_AMP_OFF = 0x0004;

        // CC1000.c packetswitch -- CC1000 commands
        public const int CC1000_MODE_RX = 0x0001;
        public const int CC1000_MODE_TX = 0x0002;
        public const int CC1000_POWEREDDOWN = 0x0003;
        public const int CC1000_MODE_SET = 0x0004;
        public const int CC1000_MODE_CAL_WAVE = 0x0005;

        // RTC.c packetswitch
        public const int RTC_SET = 0x0006;

        // Flash.c packetswitch
        public const int SAFG_WRITE = 0x0007;

        // Power.c acks
        public const int PAYLOAD_ON = 0x0008;
        public const int PAYLOAD_OFF = 0x0009;
        public const int VOLTAGE_RAMP_COMPLETE = 0x000A;
        public const int PAYLOAD_OFF_ERROR = 0x000B;

        // Mgr_PC.c acks
        public const int PC_INT_CHANGED = 0x000C;
        public const int PC_THRES_CHANGED = 0x000D;
        public const int PC_TEST_COMPLETE = 0x000E;
        public const int PC_RAM_TEST_PASS = 0x000F;
        public const int PC_RAM_TEST_FAIL = 0x0010;
        /// <summary>
        /// Initializes a CommandPacket object.
        /// </summary>
        public CommandPacket()
        {
        }
    }
}
