/*
 * Checks the M-Bus response parser on frames built by Frame, which wraps a fixed long-frame header
 * around the records under test. The tests assert the header fields copied onto each record, value
 * decoding for binary, BCD, date, extended and special records, storage and tariff taken from the
 * DIF extension, and the exceptions for unusable input. Settings.Default.language is shared, so
 * tests that change it set it back to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace JALLETEC.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// RSP_UD from address 5: ID 12345678, manufacturer ABC, version 1, water, access number
        /// 9, status 0, signature 0000, then the given data records.
        /// </summary>
        private static byte[] Frame(params byte[] records)
        {
            // ID bytes 78 56 34 12 are read least significant first, giving 12345678. Manufacturer
            // word 0443 splits into three 5-bit groups 1, 2, 3, which give A, B, C.
            List<byte> body = new List<byte> { 0x08, 0x05, 0x72, 0x78, 0x56, 0x34, 0x12, 0x43, 0x04, 0x01, 0x07, 0x09, 0x00, 0x00, 0x00 };
            body.AddRange(records);
            // The length byte is written twice and counts only the body, from the control byte to
            // the last record byte.
            List<byte> frame = new List<byte> { 0x68, (byte)body.Count, (byte)body.Count, 0x68 };
            frame.AddRange(body);
            // The sum is cast to a byte, so only its low eight bits become the checksum.
            frame.Add((byte)body.Sum(b => b));
            frame.Add(0x16);
            return frame.ToArray();
        }

        [Fact]
        public void ParseResponseGivesHeaderAndScaledRecords()
        {
            Settings.Default.language = 1;
            // Record one: DIF 04 is a 32-bit integer, VIF 13 is volume in 10^-3 m^3, value 0x3039
            // = 12345. Record two: DIF 02 is 16-bit, VIF 5A is flow temperature in 10^-1 °C, value
            // 0x00D7 = 215.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0x04, 0x13, 0x39, 0x30, 0x00, 0x00, 0x02, 0x5A, 0xD7, 0x00));

            Assert.Equal(2, records.Count);
            MBusDataRecord volume = records[0];
            Assert.Equal(1, volume.RecordNo);
            Assert.Equal(5, volume.Addr);
            Assert.Equal("12345678", volume.IdNo);
            Assert.Equal("ABC", volume.Man);
            Assert.Equal("1", volume.Version);
            Assert.Equal("Water Meter", volume.Medium);
            Assert.Equal("9", volume.AccessNo);
            Assert.Equal("No Error", volume.Status);
            Assert.Equal("0000", volume.Signature);
            Assert.Equal((12345 * Math.Pow(10, -3)).ToString(), volume.ValueString);
            Assert.Equal("m^3", volume.Unit);
            Assert.Equal("Volume", volume.Type);
            Assert.Equal("Instantaneous value", volume.Function);
            Assert.Equal((215 * Math.Pow(10, -1)).ToString(), records[1].ValueString);
            Assert.Equal("Flow Temperature", records[1].Type);
        }

        [Fact]
        public void BinaryValuesKeepTheSignOfTwoFourAndEightBytesOnly()
        {
            // All-FF values of 1, 2, 3, 4, 6 and 8 bytes. Only the 2, 4 and 8-byte ones read as
            // -1; the others stay unsigned: 255, 2^24 - 1 and 2^48 - 1.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(
                0x01, 0x03, 0xFF,
                0x02, 0x03, 0xFF, 0xFF,
                0x03, 0x03, 0xFF, 0xFF, 0xFF,
                0x04, 0x03, 0xFF, 0xFF, 0xFF, 0xFF,
                0x06, 0x03, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0x07, 0x03, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF));

            Assert.Equal(new[] { "255", "-1", "16777215", "-1", "281474976710655", "-1" }, records.Select(r => r.ValueString));
        }

        [Fact]
        public void BcdValuesAreScaledAndABadNibbleGivesError()
        {
            // DIF 0C is 8-digit BCD, read low byte first as 12345678. DIF 0A is 4-digit BCD, and
            // its nibble A is no decimal digit, so the value is error.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0x0C, 0x16, 0x78, 0x56, 0x34, 0x12, 0x0A, 0x16, 0x1A, 0x00));

            Assert.Equal("12345678", records[0].ValueString);
            Assert.Equal("error", records[1].ValueString);
        }

        [Fact]
        public void DateAndDateTimeRecordsAreDecoded()
        {
            // Date 0x3B91: the low five bits of 91 give day 17, and the low four bits of 3B give
            // month 11. The year joins the top three bits of 91 (4) with the top four of 3B (3) as
            // 3*8 + 4 = 28, so 2028. The date-time record puts minute 1E = 30 and hour 0C = 12
            // before the same date.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0x02, 0x6C, 0x91, 0x3B, 0x04, 0x6D, 0x1E, 0x0C, 0x91, 0x3B));

            Assert.Equal("17.11.2028", records[0].ValueString);
            Assert.Equal("&", records[0].Unit);
            Assert.Equal("12:30 - 17.11.2028", records[1].ValueString);
            Assert.Equal("#", records[1].Unit);
        }

        [Fact]
        public void DifeBitsGiveStorageTariffAndDeviceAndTheDifGivesTheFunction()
        {
            // DIF D4 sets the extension bit, storage bit 1, function 01 (maximum) and a 32-bit
            // value. DIFE 52 gives device 1, tariff 1 and storage bits 0010 = 2, so storage is 1 +
            // 2*2 = 5.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0xD4, 0x52, 0x13, 0x01, 0x00, 0x00, 0x00, 0x01, 0x13, 0x07));

            Assert.Equal(5, records[0].StorageNo);
            Assert.Equal(1, records[0].Tariff);
            Assert.Equal(1, records[0].Device);
            Assert.Equal("Maximum value", records[0].Function);
            Assert.Equal(0, records[1].StorageNo);
            Assert.Equal((7 * Math.Pow(10, -3)).ToString(), records[1].ValueString);
        }

        [Fact]
        public void ExtendedVifAndSpecialFunctionRecords()
        {
            // VIF FD switches to the extension table, where 0C is model / version with the 8-bit
            // value 5. DIF 0F marks manufacturer data: the remaining bytes AA BB, shown last byte
            // first.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0x01, 0xFD, 0x0C, 0x05, 0x0F, 0xAA, 0xBB));

            Assert.Equal(2, records.Count);
            Assert.Equal("Model / Version", records[0].Type);
            Assert.Equal("5", records[0].ValueString);
            Assert.Equal("Special Supplier Information / Manufacturer Specific", records[1].Type);
            Assert.Equal("BBAA", records[1].ValueString);
        }

        [Fact]
        public void RealAndVariableLengthDataAreSkippedToTheNextRecord()
        {
            // The 32-bit real and the variable-length field, whose length byte 03 covers ABC, are
            // each skipped by their length. The third record therefore lands on 01 5B 15: 21 °C.
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(
                0x05, 0x13, 0x00, 0x00, 0x80, 0x3F,
                0x0D, 0x13, 0x03, 0x41, 0x42, 0x43,
                0x01, 0x5B, 0x15));

            Assert.Equal(3, records.Count);
            Assert.Equal("21", records[2].ValueString);
            Assert.Equal("Flow Temperature", records[2].Type);
        }

        [Fact]
        public void ARecordEndingAtTheLastDataByteIsRead()
        {
            List<MBusDataRecord> records = MBusParserFixed.ParseResponse(Frame(0x04, 0x13, 0x01, 0x00, 0x00, 0x00, 0x01, 0x5B, 0x15));

            Assert.Equal(2, records.Count);
            Assert.Equal("21", records[1].ValueString);
            // Noise before the frame moves the whole frame, the end of its data included.
            records = MBusParserFixed.ParseResponse(new byte[] { 0xFF, 0xFF }.Concat(Frame(0x04, 0x13, 0x01, 0x00, 0x00, 0x00, 0x01, 0x5B, 0x15)).ToArray());
            Assert.Equal("21", records[1].ValueString);
        }

        [Fact]
        public void ShortInputAndAMissingStartSignatureThrowInTheCurrentLanguage()
        {
            Settings.Default.language = 1;
            // 18 bytes is too short; 30 zero bytes pass the length check but contain no 68; null
            // fails the length check.
            Assert.Equal("Invalid or incomplete data length.", Assert.Throws<ArgumentException>(() => MBusParserFixed.ParseResponse(new byte[18])).Message);
            Assert.Equal("M-Bus start signature (0x68) not found.", Assert.Throws<ArgumentException>(() => MBusParserFixed.ParseResponse(new byte[30])).Message);
            Settings.Default.language = 0;
            Assert.Equal("Geçersiz veya eksik veri uzunluğu.", Assert.Throws<ArgumentException>(() => MBusParserFixed.ParseResponse(null)).Message);
            // Set back to 1 because the other tests share this setting.
            Settings.Default.language = 1;
        }

        [Fact]
        public void ValueTypeAndVifLookups()
        {
            // 0x44 has low nibble 4 and reads as UINT.
            Assert.Equal("UINT", MBusValueType.GetType(0x44));
            Assert.Equal("FLOAT", MBusValueType.GetType(0x05));
            Assert.Equal("UINT", MBusValueType.GetType(0x06));
            Assert.Equal("UINT", MBusValueType.GetType(0x07));
            Assert.Equal("BCD", MBusValueType.GetType(0x0C));
            Assert.Equal("ASCII", MBusValueType.GetType(0x0D));
            Assert.Equal("HEX", MBusValueType.GetType(0x0F));
            Assert.Equal("Energy", MBusVifDictionary.Standard[0x07].Type);
            Assert.Equal("kWh", MBusVifDictionary.Standard[0x06].Unit);
            // Although 0x13 is absent from Standard, ParseResponse still names it Volume.
            Assert.False(MBusVifDictionary.Standard.ContainsKey(0x13));
        }
    }
}
