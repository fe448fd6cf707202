/*
 * Holds one decoded beacon as plain public fields: reset and error counters, the readings of
 * batteries A and B, ADC channels and temperatures, radio counters, a real-time clock and science
 * words.
 */
using System;

namespace QuaviNo
{
    /// <summary>
    /// The decoded beacon, filled by CommunicationManager.getBeaconData.
    /// </summary>
    public class EngineeringPacket
    {
        /// <summary>
        /// The receive tests put this value big-endian in the first four data bytes and expect it
        /// shown in decimal, so 0x01020304 appears as 16909060.
        /// </summary>
        public UInt32 systemTime;
        public UInt16 PORFcount;
        public UInt16 LVRFcount;
        public UInt16 ILAFcount;
        public UInt16 EXTRcount;
        public UInt16 COPcount;
        public UInt16 errorCount;
        public UInt16 heapFreeBytes;

        public UInt16 battA_RAAC;
        public Int16 battA_IAVG;
        public UInt16 battA_TEMP;
        public UInt16 battA_VOLT;
        /// <summary>
        /// This is signed, so a discharging battery reads negative: the bytes FF 9C give -100, as
        /// the receive test expects.
        /// </summary>
        public Int16 battA_CURR;
        public UInt16 battB_RAAC;
        public Int16 battB_IAVG;
        public UInt16 battB_TEMP;
        public UInt16 battB_VOLT;
        public Int16 battB_CURR;

        public byte PAdcChan00;
        public byte PAdcChan01;
        public byte PAdcChan02;
        public byte PAdcChan03;
        public byte PAdcChan04;
        public byte PAdcChan05;
        public byte PAdcChan06;
        public byte PAdcChan07;
        public UInt16 PAdcChan08;
        public UInt16 PAdcChan09;
        public byte PAdcChan10;
        public byte PAdcChan11;
        public byte McuTemp;
        public byte AmpTemp;
        public byte Rssi;
        public UInt16 FsPtr;
        public UInt16 FailedPacketCount;
        public UInt32 CommRxCount;
        public byte SubsystemStat;
        public UInt16 HVPSVoltage;

        public byte RealTimeYear;
        public byte RealTimeMonth;
        public byte RealTimeDay;
        public byte RealTimeHour;
        public byte RealTimeMin;
        public byte RealTimeSec;

        /// <summary>
        /// The array is created with each packet and always holds 30 entries, so any writer into it
        /// is limited to indices 0 to 29.
        /// </summary>
        public UInt16[] ScienceData = new UInt16[30];
    }
}
