/*
 * Holds one packet's fields: a timestamp, size, CRC, packet number and 59 Int16 science values.
 * The setters only store values and do not raise PropertyChanged, so callers must call
 * NotifyProperyChanged themselves to tell listeners.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace QuaviNo
{
    public class PCPacket : INotifyPropertyChanged
    {
        private UInt32 timeStamp;
        private Int16 dataSize;
        private Int16 Crc;
        private Int16 packetNumber;
        /// <summary>
        /// The array is created with 59 elements, but the PCScienceData setter can replace it with
        /// an array of any length.
        /// </summary>
        private Int16[] PCscienceData = new Int16[59];

        #region Properties
        public UInt32 TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }
        public Int16 DataSize
        {
            get { return dataSize; }
            set { dataSize = value; }
        }
        public Int16 CRC
        {
            get { return Crc; }
            set { Crc = value; }
        }
        public Int16 PacketNumber
        {
            get { return packetNumber; }
            set { packetNumber = value; }
        }
        /// <summary>
        /// The getter hands back the backing array itself, so writing to its elements changes this
        /// packet.
        /// </summary>
        public Int16[] PCScienceData
        {
            get { return PCscienceData; }
            set { PCscienceData = value; }
        }

        #endregion Properties
        #region INotifyPropertyChanged impl
        public event PropertyChangedEventHandler PropertyChanged;
        public PCPacket() { }
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached.
        /// </summary>
        public void NotifyProperyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

}
