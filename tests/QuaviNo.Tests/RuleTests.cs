/*
 * Exercises the helpers that need no open port: KISS framing and receive-buffer reassembly in
 * TNCKissFormater, 16-digit time strings in SOLDENEXTime, and the telemetry-to-text conversions in
 * Conversions. Each test compares against hand-built values, so the worked numbers in the expected
 * results show the rules each helper keeps.
 */
using System;
using System.Linq;
using Xunit;

namespace QuaviNo.Tests
{
    public class KissTests
    {
        [Fact]
        public void FormatFramesAndEscapesAndATwoPartFrameUnformats()
        {
            TNCKissFormater kiss = new TNCKissFormater();
            byte[] data = { 0x01, 0xC0, 0xDB, 0x02 };
            byte[] frame = kiss.Format(data);
            // The frame opens with C0 00 and closes with C0, while a data 0xC0 becomes DB DC and a
            // data 0xDB becomes DB DD, so nine bytes come out for four in.
            Assert.Equal(new byte[] { 0xC0, 0x00, 0x01, 0xDB, 0xDC, 0xDB, 0xDD, 0x02, 0xC0 }, frame);

            // Splitting after four bytes (C0 00 01 DB) cuts through an escape pair, and the buffer
            // must not report ready until the closing C0 arrives.
            kiss.concatToIArray(frame.Take(4).ToArray());
            Assert.False(kiss.IsReadyToUnformat(kiss.getIArray()));
            kiss.concatToIArray(frame.Skip(4).ToArray());
            Assert.True(kiss.IsReadyToUnformat(kiss.getIArray()));
            Assert.Equal(data, kiss.Unformat(kiss.getIArray()));
            // a frame that was never appended to the receive buffer
            Assert.Equal(data, new TNCKissFormater().Unformat(frame));
        }

        [Fact]
        public void FrameNotStartingWithC0IsNotUnformatted()
        {
            TNCKissFormater kiss = new TNCKissFormater();
            // The buffer ends in C0 but begins with 0x01, which is not enough: a ready frame must
            // also start with C0, and Unformat then gives null.
            kiss.concatToIArray(new byte[] { 0x01, 0x00, 0x02, 0xC0 });
            Assert.False(kiss.IsReadyToUnformat(kiss.getIArray()));
            Assert.Null(kiss.Unformat(kiss.getIArray()));
        }

        [Fact]
        public void HexStringsAndByteArraysConvert()
        {
            TNCKissFormater kiss = new TNCKissFormater();
            // An odd digit count is padded on the left, so "ABC" reads as "0ABC".
            Assert.Equal(new byte[] { 0x0A, 0xBC }, kiss.StringToByteArray("ABC"));
            Assert.Equal("0ABC", kiss.ByteArrayToString(new byte[] { 0x0A, 0xBC }));
            // Null and empty inputs return marker text instead of throwing.
            Assert.Equal("Null Array", kiss.ByteArrayToString(null));
            Assert.Equal("Empty Array", kiss.ByteArrayToString(new byte[0]));
        }
    }

    public class SOLDENEXTimeTests
    {
        [Fact]
        public void TimeRoundTripsThroughSixteenDigits()
        {
            DateTime time = new DateTime(2015, 2, 14, 13, 5, 9, 42);
            // The layout is year, day of year, hour, minute, second, millisecond: 14 February 2015
            // is day 045, giving 2015 045 13 05 09 042.
            Assert.Equal("2015045130509042", SOLDENEXTime.GetSOLDENEXTimeFromDateTime(time));
            Assert.Equal(time, SOLDENEXTime.GetDateTimeFromSOLDENEXTime("2015045130509042"));
        }

        [Fact]
        public void DayOfYearCountsTheLeapDay()
        {
            // Day 060 is 31 + 29 in leap 2016, landing on 29 February, but 31 + 28 + 1 in 2015,
            // landing on 1 March.
            Assert.Equal(new DateTime(2016, 2, 29), SOLDENEXTime.GetDateTimeFromSOLDENEXTime("2016060000000000"));
            Assert.Equal(new DateTime(2015, 3, 1), SOLDENEXTime.GetDateTimeFromSOLDENEXTime("2015060000000000"));
        }

        [Fact]
        public void ShortStringLeavesTheMissingFieldsZero()
        {
            // Only nine digits give year, day and hour 13, and the missing minute, second and
            // millisecond stay zero.
            Assert.Equal(new DateTime(2015, 2, 14, 13, 0, 0), SOLDENEXTime.GetDateTimeFromSOLDENEXTime("201504513"));
        }

        [Fact]
        public void ReadableFormPadsOnlyTheTime()
        {
            // Day 034 is 3 February; the day is not padded, but hour 07 is.
            Assert.Equal("3-Feb-2015 07:05:09.042", SOLDENEXTime.GetSOLDENEXReadableTimeFromSOLDENEXTime("2015034070509042"));
        }
    }

    public class ConversionsTests
    {
        private Conversions conv = new Conversions();

        [Fact]
        public void FileSystemPointerGivesRamUsedInEachBranch()
        {
            // Each pointer value takes a different branch of FSPointerToRAMUsed, and every result
            // carries two decimals.
            Assert.Equal("8190.00", conv.FSPointerToRAMUsed(1032192));
            Assert.Equal("12288.00", conv.FSPointerToRAMUsed(1028096));
            Assert.Equal("200.00", conv.FSPointerToRAMUsed(1024100));
        }

        [Fact]
        public void RamUsedAndFreeCountTheSecondPageAndTheFullMark()
        {
            // The low 12 bits give 0x123 = 291 on the 0xA page, and the 0xB page adds 4096 (4387);
            // 0xBFFF is reported as the full 8192, not 8191, and free is 8192 minus used (7901,
            // 3805, 0).
            Assert.Equal("291", conv.RAMUsedToBytes(0xA123));
            Assert.Equal("4387", conv.RAMUsedToBytes(0xB123));
            Assert.Equal("8192", conv.RAMUsedToBytes(0xBFFF));
            Assert.Equal("7901", conv.RAMFreeToBytes(0xA123));
            Assert.Equal("3805", conv.RAMFreeToBytes(0xB123));
            Assert.Equal("0", conv.RAMFreeToBytes(0xBFFF));
        }

        [Fact]
        public void BatteryTemperatureKeepsItsSign()
        {
            // 0x0C80 is 3200, and 3200 / 256 = 12.50; 0xF380 read as signed 16-bit is -3200.
            Assert.Equal("12.50", conv.BattTempToDec(0x0C80));
            Assert.Equal("-12.50", conv.BattTempToDec(0xF380));   // two's complement
        }

        [Fact]
        public void BatteryCurrentsReadDischargeAsPositive()
        {
            // The sign is inverted and each count is worth about 0.0261, so -100 gives 2.61 and
            // -200 averaged gives 5.22.
            Assert.Equal("2.61", conv.BattCurrToDec(-100));
            Assert.Equal("-2.61", conv.BattCurrToDec(100));
            Assert.Equal("5.22", conv.BattIAvgToDec(-200));
            Assert.Equal("-5.22", conv.BattIAvgToDec(200));
        }

        [Fact]
        public void AdcSamplesConvertToRailSolarAndRssi()
        {
            Assert.Equal("94.78", conv.RailCurrentHexToDec(100));
            Assert.Equal("6.32", conv.SolarArrayCurrentHexToDec(100));
            Assert.Equal("-91.36", conv.RSSIHexTodB(255));
        }
    }
}
