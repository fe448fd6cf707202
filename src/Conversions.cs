using ELP;
using System;
using System.IO;
namespace QuaviNo
{
    /// <summary>
    /// This class will allow the correlated conversions based on formula documented in the 2.40 CALLAZA ICD Document.
    /// </summary>
    class Conversions
    {
        /// <summary>
        /// One page is 4096 bytes; the used and free byte counts below assume two pages in total,
        /// so the full value is 8192.
        /// </summary>
        private const ushort PAGE_SIZE_BYTES = 4096;
        private const ushort TOTAL_NUMBER_OF_PACKETS = 64;
        private const uint END_ADDRESS = 1032191;
        /// <summary>
        /// START_ADDRESS and END_ADDRESS span 8192 addresses, and each address counts as two bytes
        /// in FSPointerToRAMUsed.
        /// </summary>
        private const uint START_ADDRESS = 1024000;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Conversions()
        {
        }
        /// <summary>
        /// This function will accept a two byte array as the input, which represents the current value,
        /// and return a two byte array which contains the endian swapped value.
        /// 
        /// See MSP430 C Compiler Manual pp. 2-12 for explanation of
        /// * Bit 0 (LSB) stored in byte 0
        /// * Bit 1 stored in byte 0
        /// * ...
        /// * Bit 8 stored in byte 1
        /// * Bit 9 stored in byte 1
        /// * ...
        /// * Bit 15 stored in byte 1
        /// </summary>
        /// <param name="word"> Word formed from array of bytes </param>
        /// <returns> Word formed from array of bytes after being endian swapped </returns>
        public byte[] EndianSwap2Byte(byte[] word)
        {
            // Only the first two bytes are read. A shorter array throws IndexOutOfRangeException,
            // and any bytes past index 1 are dropped.
            byte[] endianSwapReturn = { word[1], word[0] };

            return endianSwapReturn;
        }

        //------------------------------------------------------------------------------------
        // FileSystemHeader Conversions
        //------------------------------------------------------------------------------------

        /// <summary>
        /// This function takes the current address and returns the 
        /// number of bytes used based on the following equation.
        /// 
        /// IF (CurrentAddress > END_ADDRESS)
        ///     addr_used = 2 * PAGE_SIZE_BYTES + 
        ///                 (END_ADDRESS - CurrentAddress) * 2;
        /// ELSE IF (CurrentAddress >= START_ADDRESS + PAGE_SIZE_BYTES)
        ///     addr_used = PAGE_SIZE_BYTES + 
        ///                 (END_ADDRESS + 1 - CurrentAddress) * 2;
        /// ELSE    
        ///     addr_used = (CurrentAddress - START_ADDRESS) * 2;
        /// RETURN addr_used;
        /// </summary>
        /// <param name="currentAddress"> An unsigned int containing the current address</param>
        /// <returns> The number of bytes used in string format</returns>

        public string FSPointerToRAMUsed(uint currentAddress)
        {
            uint addr_used;
            // ">= END_ADDRESS + 1" tests the same condition as "> END_ADDRESS" in the summary.
            if (currentAddress >= (END_ADDRESS+1))
            {
                // END_ADDRESS - currentAddress is evaluated as uint. Any address in this branch
                // makes it wrap to a very large value, and addr_used wraps with it.
                addr_used = (PAGE_SIZE_BYTES * 2) + ((END_ADDRESS - currentAddress) * 2);
            }
            else if (currentAddress >= (START_ADDRESS + PAGE_SIZE_BYTES))
            {
                // Example: START_ADDRESS + 4096 = 1028096 gives 4096 + (1032192 - 1028096) * 2 =
                // 12288.
                addr_used = PAGE_SIZE_BYTES + ((END_ADDRESS + 1 - currentAddress) * 2);
            }
            else
            {
                // An address below START_ADDRESS wraps around in uint arithmetic instead of giving
                // a negative count. Example: 1024100 gives (1024100 - 1024000) * 2 = 200.
                addr_used = (currentAddress - START_ADDRESS) * 2;
            }

            // F2 on an integer type adds ".00", so the result reads as "200.00" rather than "200".
            string ramSpaceUsed = String.Format("{0:F2}", (addr_used));

            return (ramSpaceUsed);
        }

        /// <summary>
        /// This function takes the number of full packets of the File System
        /// and returns it in string format.
        /// </summary>
        /// <param name="data"> An unsigned short containing the number of full packets</param>
        /// <returns> The full packets of the File System in string format</returns>

        public string FSPointerToFullPackets(ushort data)
        {
            // F2 applied to a ushort always ends in ".00". For example, 5 becomes "5.00".
            string ramFull = String.Format("{0:F2}", (data));
            return (ramFull);
        }
        /// <summary>
        /// This function takes the number of bytes free and returns it in string format.
        /// </summary>
        /// <param name="data"> An unsigned short containing the amount of RAM Free</param>
        /// <returns> The amount of RAM Free in string format</returns>

        public string FSPointerToRAMFree(ushort data)
        {
            string ramFree = String.Format("{0:F2}", (data));
            return ramFree;
        }
        /// <summary>
        /// This function takes the number of empty packets of the File System
        /// and returns it in string format.
        /// </summary>
        /// <param name="data"> An unsigned short containing the number of empty packets</param>
        /// <returns> The empty packets of the File System in string format</returns>

        public string FSPointerToEmptyPackets(ushort data)
        {
            string ramEmpty = String.Format("{0:F2}", (data));
            return ramEmpty;
        }
        //------------------------------------------------------------------------------------
        // Power Conversions
        //------------------------------------------------------------------------------------

        /// <summary>  
        /// This function will accept a byte containing the ADC sample and return 
        /// the solar array current in a string format.
        /// 
        /// Vcc/1024 = volt_from_ADC
        /// i = volt_from_ADC / (51 * 10^-3) = current_from_ADC
        /// </summary>
        /// <param name="data"> One byte containing the ADC sample</param>
        /// <returns> The solar array currents in string format</returns>

        public string SolarArrayCurrentHexToDec(byte data)
        {
            // The ADC step is 3.3 / 1024 volts. Dividing by 1024.00 forces floating-point math, so
            // the integer division never truncates to 0. Example: 100 gives 0.322 V.
            double voltFromADC = 3.3 * (data / 1024.00);
            // The voltage is divided by 0.051. Example: 0.322 V gives 6.32.
            double currentFromADC = (voltFromADC / (51 * Math.Pow(10, -3)));
            string solarArrayCurrent = String.Format("{0:F2}", (currentFromADC));
            return (solarArrayCurrent);
        }
        /// <summary>  
        /// This function will accept a byte containing RSSI and return 
        /// RSSI in dB.
        /// 
        /// Vcc/1024 = volt_from_ADC                  // # of bits from ADC
        /// -51.3 * (data * (3.3/1024)) - 49.2;
        /// </summary>
        /// <param name="data"> byte containing RSSI</param>
        /// <returns> RSSI in dB</returns>

        public string RSSIHexTodB(byte data)
        {
            // The reading falls by 51.3 per volt from an offset of -49.2. Example: 0 gives -49.20,
            // and 255 gives about -91.36.
            double radioDBmFromADC = (((-51.3) * (data * (3.3 / 1024))) - 49.2);
            string radioDBm = String.Format("{0:F2}", (radioDBmFromADC));
            return (radioDBm);
        }
        /// <summary>  
        /// This function will accept a byte containing current on rail and return 
        /// current in amps.
        /// 
        /// Vcc/1024 = volt_from_ADC
        /// i = volt_from_ADC / (3.4 * 10^-3) = current_from_ADC
        /// </summary>
        /// <param name="data"> byte containing ADCs</param>
        /// <returns> The rail current in amps in string format</returns>

        public string RailCurrentHexToDec(byte data)
        {
            double voltFromADC = 3.3 * (data / 1024.00);
            // The voltage is divided by 0.0034. Example: 100 gives 0.322 / 0.0034, about 94.78.
            double currentFromADC = (voltFromADC / (3.4 * Math.Pow(10, -3)));
            string railCurrent = String.Format("{0:F2}", (currentFromADC));
            return (railCurrent);
        }
        /// <summary>  
        /// This function will accept the ADC sample of the 3.3 V rail and return 
        /// the rail voltage in a string format.
        /// 
        /// Vcc/1024 = volt_from_ADC // Rail voltage = 3.3 V rail
        /// volt_from_ADC * 1.67 = 3.3 V rail
        /// </summary>
        /// <param name="data"> ADC sample of the 3.3 V rail</param>
        /// <returns> The 3.3 V rail voltage in string format</returns>

        public string Rail3_3VoltHexToDec(ushort data)
        {
            // 3.3 * data is a double before the division, so small samples keep their fraction.
            // Example: 620 gives 1.998 * 1.67, about 3.34.
            double volt3_3 = ((3.3 * data / 1024.00) * 1.67);
            String volt3_3a = String.Format("{0:F2}", (volt3_3));
            return (volt3_3a);
        }
        /// <summary>  
        /// This function will accept the ADC sample of the 5 V rail and return 
        /// the rail voltage in a string format.
        /// 
        /// Vcc/1024 = volt_from_ADC          // Rail voltage = 5V rail
        /// volt_from_ADC * 2.5 = 5V Rail
        /// </summary>
        /// <param name="data"> ADC sample of the 5 V rail</param>
        /// <returns> The 5 V rail voltage in string format</returns>
        public string Rail5VoltHexToDec(ushort data)
        {
            // Example: 620 gives 1.998 * 2.5, about 5.00. A ushort above 1023 produces a value
            // above full scale.
            double volt5 = ((3.3 * data / 1024.00) * 2.5);
            String volt5a = String.Format("{0:F2}", (volt5));
            return (volt5a);
        }
        /// <summary>
        /// This function will accept the temperature of the rail as reported by the 560-103
        /// part and return the temperature in C.
        /// 
        /// (Vcc * data / 1024) / (2.67 * 10^-3) - 273.15 = temperature
        /// </summary>
        /// <param name="data"> Avionics Temperature byte </param>
        /// <returns> The rail temperature in string format</returns>
        public string RailTempToDec(byte data)
        {
            // Example: 255 gives 0.822 V / 0.00267 - 273.15, about 34.64. A sample of 0 gives
            // -273.15.
            double avTemp = ((3.3 * data / 1024.00) / (2.67 * Math.Pow(10, -3)) - 273.15);
            String avTempa = String.Format("{0:F2}", (avTemp));

            return (avTempa);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Volt packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattVoltToDec(ushort data)
        {
            // Masking with 32767 keeps val between 0 and 32767, so the negative branch below can
            // never run.
            int val = data & 32767;
            if (val < 0)
            {
                val--;
                val = ~val;
            }

            // The low 5 bits are dropped, and each remaining step is 4.88 mV. Example: 0x7FE0 >> 5
            // = 1023, giving about 4.99.
            double gasGaugeVoltageA = (val >> 5) * 4.88 * (.001);
            string stringVoltA = String.Format("{0:F2}", (gasGaugeVoltageA));
            return stringVoltA;
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Temp packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattTempToDec(ushort data)
        {
            int val = (short)data;
            // Bit 15 marks a negative reading in two's complement.
            int isNeg = data & 32768;

            /*
             * Trying to perform the same operations as the battery test and GaugeFlightUnitToolStripMenuItem_Click
             */
            if (isNeg == 32768)
            {
                val--;
                val = ~val;
                // The decrement and complement give the reading's magnitude; the sign is put back
                // after the shift.
                double temp2 = -(val >> 5) * .125;
                string stringTemp2A = String.Format("{0:F2}", (temp2));
                return stringTemp2A;
            }
            else
            {
                // The low 5 bits are dropped, and each remaining step is 0.125. Example: 0x0C80 >>
                // 5 = 100, giving 12.50.
                double temp = (val >> 5) * .125;
                string stringTemp = String.Format("{0:F2}", (temp));
                return stringTemp;
            }
        }
        /// <summary>
        /// This method assumes that the response is formatted as of ICD 5.0
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Current packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattCurrToDec(short data)
        {
            /*
             *ICD 5.0: From 3740 iSDN datasheet: 52.17 uV
iSNS = ADC_Reading *(52.17uV/(Rsense * 64 * 2))
Rsence = 10e-3 Ohms
             */
            data = (short)(~data);
            // data >> 1 is taken on the complemented value, so it is a one's complement without
            // the +1 that BattIAvgToDec adds. Each step is 52.17 uV * 1000.
            double milliAmpA = (data >> 1) * (52.17 * Math.Pow(10, -6)) * 1000;
            // 0.05 is added just before the value is rounded to two decimals.
            string stringCurrA = String.Format("{0:F2}", (milliAmpA + 0.05));
            return (stringCurrA);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Power Challenge packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattIAvgToDec(short data)
        {
            /*
         * From 3740 iSDN datasheet: 52.17 uV
iSNS = ADC_Reading *(52.17uV/(Rsense * 64 * 2))
Rsence = 10e-3 Ohms

Result of formula is in mA, /1000 convert to A
             */
            data = (short)(~data);
            // Complement followed by increment negates the value. A raw reading of -32768 stays
            // -32768 because the short wraps.
            data++;

            // Each count is 52.17 / 2000, about 0.026. Example: raw -100 becomes 100, giving 2.61.
            double milliAmp = (data) * 52.17 / 2000;
            string stringI = String.Format("{0:F2}", (milliAmp));
            return (stringI);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// From LTC3200_Characterization.xlsx
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Power Challenge packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattACRToDec(ushort data)
        {
            // Each count is 0.2087. Example: 1000 gives 208.70.
            double milliAmpR = (data) * (208.7 * Math.Pow(10.0, -6.0)) * 1000;
            string stringCurrR = String.Format("{0:F2}", (milliAmpR));
            return (stringCurrR);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// From LTC3200_Characterization.xlsx
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original value from Power Challenge packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattACRLToDec(ushort data)
        {
            // The low 4 bits are dropped, and each remaining step is 50.95e-9 * 1e6 = 0.05095.
            double milliAmpRL = (data >> 4) * (50.95 * Math.Pow(10.0, -9.0)) * (Math.Pow(10.0, 6.0));
            string stringCurrRL = String.Format("{0:F2}", (milliAmpRL));
            return (stringCurrRL);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// From DataSheet:  Full=0x01,
        /// fullpercent=  value *2^14 /2^9=0xFF00 U8
        /// </summary>
        /// <param name="data"> Original octet from CQ packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattFullToDec(byte data)
        {
            // The byte is shifted right by one before scaling by 2^-14 * 100, so the result never
            // exceeds about 0.78.
            double remCapFull = (data >> 1) * Math.Pow(2, -14) * 100;
            string stringRCF = String.Format("{0:F2}", (remCapFull));
            return (stringRCF);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// From DataSheet:  CQ=0x05
        /// 05h, Available Capacity, % = value *242 uAh/503 mOhm = 1/16/350uV
        /// </summary>
        /// <param name="data"> Original octet from CQ packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattAEmptyToDec(byte data)
        {
            // With a one-byte input, the result is at most 255 / 16384, about 0.02, and F2 often
            // shows 0.00.
            double remCapAEmpty = (data) * Math.Pow(2, -14);
            string stringaCE = String.Format("{0:F2}", (remCapAEmpty));
            return (stringaCE);
        }
        /// <summary>
        /// This function assumes that the response is formatted as of ICD 5.0.
        /// 
        /// From DataSheet:  CQ=0x05
        /// 23h, 349 mAh (C/3)= value *242 uAh/503 mOhm = 1/16/350uV
        /// </summary>
        /// <param name="data"> Original octet from CQ packet. </param>
        /// <returns> Converted value in string format for use in plotting. </returns>
        public string BattSEmptyToDec(byte data)
        {
            double remCapSEmpty = (data) * Math.Pow(2, -14);
            string stringsCE = String.Format("{0:F2}", (remCapSEmpty));
            return (stringsCE);
        }
        /// <summary>
        /// This function converts the uint16 RAAC value into a string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string BattRAACToDec(ushort data)
        {
            return data.ToString();
        }
        //convert Amp Temp bytes to decimal using the following formula:
        // [value(in Hex) / 1024]*Vcc*1000 - 273.15 = temperature
        public string AD590TempToDec(byte data)
        {
            // Each ADC step is read as 3.3 / 1024 * 1000 units before 273.15 is subtracted.
            // Example: 85 gives about 0.77.
            double result = (3.3 * data / 1024.00 * 1000.0 - 273.15);
            string temperature = String.Format("{0:F2}", (result));
            return (temperature);
        }
        /// <summary>
        /// This method assumes that the response is formatted as of ICD 5.0.
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original packet value. </param>
        /// <returns> Number of bytes used in string format. </returns>
        public string RAMUsedToBytes(ushort data)
        {
            int bytes = 0;
            // Values from 0xB000 upward are counted in the second page, which adds 4096 to the
            // offset within the page.
            if (data < 0xB000)
            {
                bytes = data & 4095;
            }
            else
            {
                bytes = (data & 4095) + PAGE_SIZE_BYTES;
            }
            // 0xBFFF would otherwise give 4095 + 4096 = 8191, so it is reported as completely full
            // at 8192.
            if (data == 0xBFFF)
            {
                bytes = 2*PAGE_SIZE_BYTES;
            }
            return bytes.ToString();
        }
        /// <summary>
        /// This method assumes that the response is formatted as of ICD 5.0.
        /// 
        /// See ICD 4.0a for more info.
        /// </summary>
        /// <param name="data"> Original packet value. </param>
        /// <returns> Number of bytes free in string format. </returns>
        public string RAMFreeToBytes(ushort data)
        {
            int bytes = 0;
            // The count is rebuilt from RAMUsedToBytes's string, so the two results always add up
            // to 8192.
            bytes = 2 * PAGE_SIZE_BYTES - int.Parse(this.RAMUsedToBytes(data));  //convert to free RAM
            return bytes.ToString();
        }
        //------------------------------------------------------------------------------------
        // Writes data to text file.
        //------------------------------------------------------------------------------------
        //Variables to store previous value when graphing negative data.
        private static string previousValueBattA = "";
        /// <summary>
        /// These fields are static, so every Conversions instance shares them. Each one is empty
        /// until the first temperature row has been written.
        /// </summary>
        private static string previousValueBattB = "";
        private static string previousValueAmp = "";
        private static string previousValueMcu = "";
        private static string previousValue33 = "";
        private static string previousValue5 = "";
        /// <summary>
        /// Writes current values to a text file apropriate for LiveGraph. 
        /// </summary>
        public void logCurrentData(EngineeringPacket packet)
        {
            FileStream fs;
            StreamWriter sw;

            string fileName = "DataLog/logCurrentData.lgDat";
            if (!File.Exists(fileName))
            {
                fs = new FileStream("DataLog/logCurrentData.lgDat", FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);

                // LiveGraph header block: a separator line, a description line starting with @,
                // and the column names. The order of the column names must match the order of the
                // fields written.
                sw.Write("##;##\n");
                sw.Write("@LiveGraph Current(I) Data File from Beacon.\n");
                sw.Write("BattACurrent;BattBCurrent;3.3 Volt Rail Current;5 Volt Rail Current;InstCurrentBattA;InstCurrentBattB;Solar Array 1 Current;Solar Array 2 Current;Solar Array 3 Current;Solar Array 4 Current;Solar Array 5 Current;Solar Array 6 Current\n");
                sw.Close();
            }
            // Every call appends the packet's row.
            {
                fs = new FileStream("DataLog/logCurrentData.lgDat", FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                // The field order must follow the header columns: battery A and B currents, the
                // two rail currents, the two average currents, then solar arrays one to six.
                sw.Write(BattCurrToDec(packet.battA_CURR) + ";"
                        + BattCurrToDec(packet.battB_CURR) + ";"
                        + RailCurrentHexToDec(packet.PAdcChan06) + ";"
                        + RailCurrentHexToDec(packet.PAdcChan07) + ";"//5V rail curret
                        + BattIAvgToDec(packet.battA_IAVG) + ";"     //busA Inst Current
                        + BattIAvgToDec(packet.battB_IAVG) + ";"    //busB Inst Current
                        + SolarArrayCurrentHexToDec(packet.PAdcChan00) + ";" //Solar Array Y+
                        + SolarArrayCurrentHexToDec(packet.PAdcChan01) + ";" //Solar Array X+
                        + SolarArrayCurrentHexToDec(packet.PAdcChan02) + ";" //Solar Array Y-
                        + SolarArrayCurrentHexToDec(packet.PAdcChan03) + ";" //Solar Array Z+
                        + SolarArrayCurrentHexToDec(packet.PAdcChan04) + ";" //Solar Array X-
                        + SolarArrayCurrentHexToDec(packet.PAdcChan05) + "\n");//Solar Array Z-
            }
           // The stream is closed on every call. If a write throws, the close is skipped and the
           // file stays open.
           sw.Close();
        }
        /// <summary>
        /// Writes current values to a text file apropriate for LiveGraph. 
        /// </summary>
        public void logTemperatureData(EngineeringPacket packet)
        {
            FileStream fs;
            StreamWriter sw;

            string fileName = "DataLog/logTemperatureData.lgDat";
            if (!File.Exists(fileName))
            {
                fs = new FileStream("DataLog/logTemperatureData.lgDat", FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);

                sw.Write("##;##\n");
                sw.Write("@LiveGraph Temperature Data File from Beacon.\n");
                sw.Write("BattATemp;BattBTemp;AmpTemp;McuTemp;33VoltRailTemp;5VoltRailTEmp\n");
                sw.Close();
            }
            // Every call appends the packet's row.
            {
                fs = new FileStream("DataLog/logTemperatureData.lgDat", FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);

                //write all data
                if (double.Parse(RailTempToDec(packet.PAdcChan10)) > -200 &&
                    double.Parse(RailTempToDec(packet.PAdcChan11)) > -200 &&
                    double.Parse(AD590TempToDec(packet.AmpTemp)) > -200 &&
                    double.Parse(BattTempToDec(packet.battA_TEMP)) > -200 &&
                    double.Parse(BattTempToDec(packet.battB_TEMP)) > -200 &&
                    double.Parse(AD590TempToDec(packet.McuTemp)) > -200)
                {
                    // When the guard passes, the full row is written here; otherwise the
                    // per-field row below.
                    sw.Write(BattTempToDec(packet.battA_TEMP) + ";"
                        + BattTempToDec(packet.battB_TEMP) + ";"
                        + AD590TempToDec(packet.AmpTemp) + ";"
                        + AD590TempToDec(packet.McuTemp) + ";"
                        + RailTempToDec(packet.PAdcChan10) + ";"
                        + RailTempToDec(packet.PAdcChan11) + "\n");
                }

                else
                {
                    if (double.Parse(BattTempToDec(packet.battA_TEMP)) < -200)
                    {
                        // A field that counts as below -200 is replaced by the previous packet's
                        // value. That value is an empty string until a prior row exists.
                        sw.Write(previousValueBattA.ToString() + ";");
                    }
                    else
                    {
                        sw.Write(BattTempToDec(packet.battA_TEMP) + ";");
                    }
                    if (double.Parse(BattTempToDec(packet.battB_TEMP)) < -200)
                    {
                        sw.Write(previousValueBattB.ToString() + ";");
                    }
                    else
                    {
                        sw.Write(BattTempToDec(packet.battB_TEMP) + ";");
                    }
                    if (double.Parse(AD590TempToDec(packet.AmpTemp)) < -200)
                    {
                        sw.Write(previousValueAmp.ToString() + ";");
                    }
                    else
                    {
                        sw.Write(AD590TempToDec(packet.AmpTemp) + ";");
                    }
                    if (double.Parse(AD590TempToDec(packet.McuTemp)) < -200)
                    {
                        sw.Write(previousValueMcu.ToString() + ";");
                    }
                    else
                    {
                        sw.Write(AD590TempToDec(packet.McuTemp) + ";");
                    }
                    if (double.Parse(RailTempToDec(packet.PAdcChan10)) < -200)
                    {
                        sw.Write(previousValue33.ToString() + ";");//33temp
                    }
                    else
                    {
                        sw.Write(RailTempToDec(packet.PAdcChan10) + ";");//33temp
                    }
                    if (double.Parse(RailTempToDec(packet.PAdcChan11)) < -200)
                    {
                        sw.Write(previousValue5.ToString() + "\n");//5temp
                    }
                    else
                    {
                        sw.Write(RailTempToDec(packet.PAdcChan11) + "\n");//5temp
                    }
                }
            }
            // The previous values are updated on every call, so the next row can fall back to
            // this packet's values.
            previousValueBattA = BattTempToDec(packet.battA_TEMP);
            previousValueBattB = BattTempToDec(packet.battB_TEMP);
            previousValueAmp = AD590TempToDec(packet.AmpTemp);
            previousValueMcu = AD590TempToDec(packet.McuTemp);
            previousValue33 = RailTempToDec(packet.PAdcChan10);
            previousValue5 = RailTempToDec(packet.PAdcChan11);
           sw.Close();
        }
        /// <summary>
        /// Writes current values to a text file apropriate for LiveGraph. 
        /// </summary>
        public void logVoltData(EngineeringPacket packet)
        {
            FileStream fs;
            StreamWriter sw;

            string fileName = "DataLog/logVoltData.lgDat";
            if (!File.Exists(fileName))
            {
                fs = new FileStream("DataLog/logVoltData.lgDat", FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);

                sw.Write("##;##\n");
                sw.Write("@LiveGraph Voltage Data File from Beacon.\n");
                sw.Write("3.3 rail Voltage;5.0 rail Votage;Battery A Voltage;Battery B Voltage\n");
                sw.Close();
            }
            // Every call appends the packet's row.
            {
                fs = new FileStream("DataLog/logVoltData.lgDat", FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);

                // The order matches the header: the 3.3 V rail, the 5 V rail, then battery A and
                // battery B voltages.
                sw.Write(Rail3_3VoltHexToDec(packet.PAdcChan08) + ";"  //+3.3V rail voltage
                    + Rail5VoltHexToDec(packet.PAdcChan09) + ";"  //+5V rail voltage
                    + BattVoltToDec(packet.battA_VOLT) + ";"      //busA voltage
                    + BattVoltToDec(packet.battB_VOLT) + "\n");   //busB voltage
            }
           sw.Close();
        }
    }
}
