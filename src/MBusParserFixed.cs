/*
 * Decodes one M-Bus long-frame response into a list of MBusDataRecord objects, one per data
 * record. ParseResponse finds the frame start, reads the address and, for CI 0x72, the fixed
 * header, then walks the user data record by record. For each record it decodes the DIF and its
 * extension bytes with Local_DIF_Find and Local_DIF_Function_Field, the VIF with
 * Local_VIF_Standart_Find_Umut, and then the value bytes according to their coding. The VIF lookup
 * does not return its result: it writes the static VIF_unit, VIF_description and VIF_carpan
 * fields, which ParseResponse reads right after the call. The date decoder likewise leaves its
 * results in static fields, and all these statics are shared by every call.
 */
using System;
using System.Collections.Generic;

namespace JALLETEC
{
    public class MBusParserFixed
    {
        /// <summary>
        /// Written by Local_VIF_Standart_Find_Umut for the current record and read back by
        /// ParseResponse. VIF_unit "&amp;" and "#" mark the two date codings, and VIF_carpan is the
        /// factor each numeric value is multiplied by.
        /// </summary>
        private static string VIF_unit = "";
        private static string VIF_description = "";
        private static double VIF_carpan = 1.0;
        /// <summary>
        /// Set by Local_Find_Date_and_Time and read by ParseResponse just after. They start at 99
        /// and keep the last decoded values between records and between calls.
        /// </summary>
        private static int dakika = 99, saat = 99, gun = 99, ay = 99, yil = 99;

        /// <summary>
        /// Returns the records in frame order, numbered from 1. Throws ArgumentException for a null
        /// buffer, for fewer than 19 bytes or when no start signature is found, with Turkish text
        /// when Settings.Default.language is 0 and English otherwise. A frame whose user data ends
        /// before the first record gives an empty list.
        /// </summary>
        public static List<MBusDataRecord> ParseResponse(byte[] rxBuffer)
        {
            List<MBusDataRecord> mBusDataRecords = new List<MBusDataRecord>();

            // A single 0xE5 acknowledgement or a 5-byte short frame, as returned by
            // SerialCommunication.SendAndReceiveData, fails this check.
            if (rxBuffer == null || rxBuffer.Length < 19)
            {
                if (Settings.Default.language == 0) throw new ArgumentException("Geçersiz veya eksik veri uzunluğu.");
                else throw new ArgumentException("Invalid or incomplete data length.");
            }

            int startSignatureIndex = -1;
            // Only the two 0x68 bytes are compared. The bound keeps i + 6, the CI byte, inside the
            // buffer.
            for (int i = 0; i < rxBuffer.Length - 6; i++)
            {
                if (rxBuffer[i] == 0x68 && rxBuffer[i + 3] == 0x68)
                {
                    startSignatureIndex = i;
                    break;
                }
            }

            if (startSignatureIndex == -1)
            {
                if (Settings.Default.language == 0) throw new ArgumentException("M-Bus başlangıç imzası (0x68) bulunamadı.");
                else throw new ArgumentException("M-Bus start signature (0x68) not found.");
            }

            // Offsets from the start byte: +1 and +2 hold L, +3 the second 0x68, +4 C, +5 A and +6
            // CI. C is not read.
            int Addr = rxBuffer[startSignatureIndex + 5];
            byte CiField = rxBuffer[startSignatureIndex + 6];
            string IdNo = "", Man = "", Version = "", Medium = "", AccessNo = "", Status = "", Signature = "";

            int offset = startSignatureIndex + 7;

            // Only CI 0x72 has its 12-byte fixed header decoded. For any other CI the header
            // strings stay empty on every record.
            if (CiField == 114) // 72
            {
                // The identification number is printed last byte first, two hex digits per byte:
                // bytes 78 56 34 12 give "12345678".
                IdNo = rxBuffer[offset + 3].ToString("X2") + rxBuffer[offset + 2].ToString("X2") + rxBuffer[offset + 1].ToString("X2") + rxBuffer[offset].ToString("X2");
                Man = Local_Manufacturer_HEX_to_STRING_byte_byte(rxBuffer[offset + 4], rxBuffer[offset + 5]);
                Version = rxBuffer[offset + 6].ToString();
                Medium = Local_Medium_Find(rxBuffer[offset + 7]);
                AccessNo = rxBuffer[offset + 8].ToString();
                Status = Local_Status_Find(rxBuffer[offset + 9]);
                // Unlike the ID, the signature keeps wire order, first byte first.
                Signature = rxBuffer[offset + 10].ToString("X2") + rxBuffer[offset + 11].ToString("X2");
            }

            // L counts C, A, CI and the user data, so those bytes run from start + 4 to start + 3
            // + L.
            int dataBytes = rxBuffer[startSignatureIndex + 1];
            // The first data record starts after 4 start bytes, C, A, CI and, with CI 0x72, the
            // 12-byte header: 4 + 3 + 12 = 19. Without that header it starts right after CI.
            int DataArea = startSignatureIndex + (CiField == 114 ? 19 : 7);
            int RecordNo = 1;

            // Each pass reads one record: DIF, DIFEs, VIF, VIFEs, then the data. A record may
            // start up to the last data byte, at start + 3 + L. The loop also ends when reading
            // reaches the end of the buffer.
            while (DataArea <= startSignatureIndex + dataBytes + 3)
            {
                if (DataArea >= rxBuffer.Length) break;

                // These are fresh for each record. The shift counters hold each field's next free
                // bit position as DIFEs are added.
                long StorageNo = 0;
                int baseStorageNoShift = 0;
                long Tariff = 0;
                int baseTariffShift = 0;
                long Device = 0;
                
                int baseDeviceShift = 0;

                int[,] DIF = Local_DIF_Find(rxBuffer[DataArea]);

                // DIF bit 6 is the lowest storage-number bit; each DIFE then adds four more bits
                // above it.
                StorageNo |= ((rxBuffer[DataArea] & 0x40) >> 6);
                baseStorageNoShift += 1;

                string Function = Local_DIF_Function_Field(rxBuffer[DataArea]);

                // DIF bit 7 set means DIFEs follow. The first byte within the next ten with bit 7
                // clear is the last DIFE, and its distance from the DIF is maxext.
                if (DIF[0, 2] == 1)
                {
                    int maxext = 0;
                    for (int i = 1; i < 11; i++)
                    {
                        if (DataArea + i >= rxBuffer.Length) break;
                        if ((rxBuffer[DataArea + i] & 0x80) != 0x80)
                        {
                            maxext = i;
                            break;
                        }
                    }

                    for (int i = 1; i <= maxext; i++)
                    {
                        if (DataArea + i >= rxBuffer.Length) break;
                        byte extByte = rxBuffer[DataArea + i];
                        
                        // Each DIFE adds bits 0-3 to the storage number, bits 4-5 to the tariff
                        // and bit 6 to the device. Example: DIF 0xC4 followed by DIFE 0x12 gives
                        // storage 1 | (2 << 1) = 5, tariff 1 and device 0.
                        StorageNo |= (long)(extByte & 0x0F) << baseStorageNoShift;
                        Tariff |= (long)((extByte & 0x30) >> 4) << baseTariffShift;
                        Device |= (long)((extByte & 0x40) >> 6) << baseDeviceShift;
                        
                        baseStorageNoShift += 4;
                        baseTariffShift += 2;
                        baseDeviceShift += 1;
                    }
                    // Skips the DIF and its DIFEs so that DataArea lands on the VIF.
                    DataArea += maxext + 1;
                }
                else
                {
                    DataArea += 1;
                }

                if (DataArea >= rxBuffer.Length) break;
                // DataArea still points at the VIF here. A special-function DIF has no VIF: its
                // data starts at DataArea.
                if (DIF[0, 1] != 5) Local_VIF_Standart_Find_Umut(rxBuffer[DataArea], rxBuffer, DataArea);

                // When VIF bit 7 is set, DataArea moves to the first following byte with bit 7
                // clear, the last VIFE. The data then starts at DataArea + 1.
                if (DIF[0, 1] != 5 && (rxBuffer[DataArea] & 0x80) == 0x80)
                {
                    for (int i = 1; i < 11; i++)
                    {
                        if (DataArea + i >= rxBuffer.Length) break;
                        if ((rxBuffer[DataArea + i] & 0x80) != 0x80)
                        {
                            DataArea += i;
                            break;
                        }
                    }
                }

                // Every record repeats the frame's address and header fields.
                MBusDataRecord mBusDataRecord = new MBusDataRecord();
                mBusDataRecord.RecordNo = RecordNo++;
                mBusDataRecord.Addr = Addr;
                mBusDataRecord.IdNo = IdNo;
                mBusDataRecord.Man = Man;
                mBusDataRecord.Version = Version;
                mBusDataRecord.Medium = Medium;
                mBusDataRecord.AccessNo = AccessNo;
                mBusDataRecord.Status = Status;
                mBusDataRecord.Signature = Signature;

                // These are the values the VIF lookup above just wrote for this record.
                mBusDataRecord.Unit = VIF_unit;
                mBusDataRecord.Type = VIF_description;

                mBusDataRecord.Function = Function;
                mBusDataRecord.Device = (int)Device;
                mBusDataRecord.StorageNo = (int)StorageNo;
                mBusDataRecord.Tariff = (int)Tariff;

                if (DIF[0, 1] == 1)
                {
                    int x = DIF[0, 0];
                    // Data bytes start right after the VIF or the last VIFE. A byte that lies past
                    // the end of the buffer stays 0.
                    byte[] dizi = new byte[x];
                    for (int i = 1; i <= x; i++)
                    {
                        if (DataArea + i < rxBuffer.Length)
                            dizi[i - 1] = rxBuffer[DataArea + i];
                    }

                    // All other units, including "default" for an unknown VIF, go through the
                    // integer decoder and the factor.
                    if (VIF_unit != "&" && VIF_unit != "#")
                    {
                        // The value is a little-endian integer times the VIF factor. DIF 0x04 with
                        // VIF 0x13 and bytes 39 30 00 00 gives 12345 × 0.001, about 12.345.
                        long value = Local_Convert_HEX_to_INT(false, dizi, x);
                        // ToString uses the current culture, so the decimal separator follows the
                        // culture set for the thread.
                        mBusDataRecord.ValueString = (value * VIF_carpan).ToString();
                    }
                    else
                    {
                        if (VIF_unit == "&")
                        {
                            // The date coding always reads two bytes and the date-and-time coding
                            // four, whatever the DIF length.
                            Local_Find_Date_and_Time(dizi, 2);
                            // ay is stored minus one, so one is added back here; yil is printed as
                            // an offset from 2000.
                            mBusDataRecord.ValueString = string.Format("{0}.{1}.{2}", gun, ay + 1, yil + 2000);
                        }
                        else if (VIF_unit == "#")
                        {
                            Local_Find_Date_and_Time(dizi, 4);
                            mBusDataRecord.ValueString = string.Format("{0}:{1} - {2}.{3}.{4}", saat, dakika, gun, ay + 1, yil + 2000);
                        }
                    }
                    // Moves past the x data bytes to the next DIF.
                    DataArea = DataArea + x + 1;
                }
                else if (DIF[0, 1] == 3)
                {
                    // BCD bytes are read last byte first into hex digits, and those digits are
                    // then parsed as a decimal number. Bytes 78 56 34 12 give "12345678", and the
                    // VIF factor is applied to that. A digit from A to F, or having no bytes
                    // inside the buffer, makes the parse throw, and the value becomes "error".
                    int x = DIF[0, 0];
                    string strTmp = "";
                    for (int i = 0; i < x; i++) 
                    {
                        if (DataArea + x - i < rxBuffer.Length)
                            strTmp += rxBuffer[DataArea + x - i].ToString("X2");
                    }
                    try
                    {
                        mBusDataRecord.ValueString = (Convert.ToInt64(strTmp) * VIF_carpan).ToString();
                    }
                    catch
                    {
                        mBusDataRecord.ValueString = "error";
                    }
                    DataArea = DataArea + x + 1;
                }
                else if (DIF[0, 1] == 5) // ÖZEL KODLAR / SPECIAL CODES 
                {
                    // The special-function record is added and decoding of the frame ends here. Its
                    // value is the rest of the user data, up to the last data byte at start + 3 +
                    // L, last byte first.
                    string strTmp = "";
                    // Walks from the last data byte down to DataArea, so the string lists the
                    // bytes last first. Bytes past the end of the buffer are left out.
                    for (int i = startSignatureIndex + dataBytes + 3; i >= DataArea; i--)
                    {
                        if (i < rxBuffer.Length)
                            strTmp += rxBuffer[i].ToString("X2");
                    }

                    mBusDataRecord.ValueString = strTmp;
                    mBusDataRecord.Unit = "";
                    mBusDataRecord.Type = "Special Supplier Information / Manufacturer Specific";
                    mBusDataRecords.Add(mBusDataRecord);
                    break;
                }
                else 
                {
                    // No value is decoded for the remaining codings, but the record is still
                    // added and its data bytes are skipped. Variable length data starts with its
                    // LVAR byte: below 0xC0 the number of characters, above it the low four bits
                    // give the number of bytes.
                    if (DIF[0, 1] == 4 && DataArea + 1 < rxBuffer.Length)
                        DataArea += 1 + (rxBuffer[DataArea + 1] < 0xC0 ? rxBuffer[DataArea + 1] : rxBuffer[DataArea + 1] & 0x0F);
                    // Adds the fixed length plus one, as the decoded branches do. Class 2 (DIF
                    // 0x05) thus skips four data bytes. The no-data DIFs 0x00 and 0x08, and
                    // variable-length data after its skip above, only move on by one.
                    DataArea += DIF[0, 0] + 1; 
                }

                // The record is added after DataArea has moved on, so the next pass starts at the
                // next DIF.
                mBusDataRecords.Add(mBusDataRecord);
            }

            return mBusDataRecords;
        }

        /// <summary>
        /// Returns a 1×3 array: [0,0] is the fixed data length in bytes, [0,1] the coding class
        /// that ParseResponse branches on, and [0,2] is 1 when DIF extension bytes follow. Class 1
        /// is a binary integer, 3 is BCD, 4 is variable length and 5 is a special function; classes
        /// 2, 6 and 0 get no decoded value.
        /// </summary>
        private static int[,] Local_DIF_Find(byte _dif)
        {
            int[,] dif_info = new int[1, 3];

            if ((_dif & 0x80) == 0x80) dif_info[0, 2] = 1; // tf ,, bool isThereDif2Byte; 1-0-0-0-x-x-x- DIF biden fazla DIFE var
            else dif_info[0, 2] = 0;

            switch (_dif & 0x0F)
            {
                case 0x00: dif_info[0, 0] = 0; dif_info[0, 1] = 0; break;
                case 0x01: dif_info[0, 0] = 1; dif_info[0, 1] = 1; break;
                case 0x02: dif_info[0, 0] = 2; dif_info[0, 1] = 1; break;
                case 0x03: dif_info[0, 0] = 3; dif_info[0, 1] = 1; break;
                case 0x04: dif_info[0, 0] = 4; dif_info[0, 1] = 1; break;
                // This is the 4-byte code that MBusValueType names FLOAT; ParseResponse only skips
                // its bytes.
                case 0x05: dif_info[0, 0] = 4; dif_info[0, 1] = 2; break;
                case 0x06: dif_info[0, 0] = 6; dif_info[0, 1] = 1; break;
                case 0x07: dif_info[0, 0] = 8; dif_info[0, 1] = 1; break;
                case 0x08: dif_info[0, 0] = 0; dif_info[0, 1] = 6; break;
                case 0x09: dif_info[0, 0] = 1; dif_info[0, 1] = 3; break;
                case 0x0A: dif_info[0, 0] = 2; dif_info[0, 1] = 3; break;
                case 0x0B: dif_info[0, 0] = 3; dif_info[0, 1] = 3; break;
                case 0x0C: dif_info[0, 0] = 4; dif_info[0, 1] = 3; break;
                // Length is 0 here because the real length comes from the LVAR byte that
                // ParseResponse reads.
                case 0x0D: dif_info[0, 0] = 0; dif_info[0, 1] = 4; break;
                case 0x0E: dif_info[0, 0] = 6; dif_info[0, 1] = 3; break;
                // Special function: ParseResponse reads no VIF after it and ends the frame with
                // this record.
                case 0x0F: dif_info[0, 0] = 0; dif_info[0, 1] = 5; break;
                default: dif_info[0, 0] = 0; dif_info[0, 1] = 0; break;
            }

            return dif_info;
        }

        /// <summary>
        /// Bits 4-5 of the DIF select the function. The mask can only yield these four values, so
        /// "Unknown" is never returned.
        /// </summary>
        private static string Local_DIF_Function_Field(byte _dif)
        {
            switch (_dif & 0x30)
            {
                case 0x00: return "Instantaneous value";
                case 0x10: return "Maximum value";
                case 0x20: return "Minimum value";
                case 0x30: return "Value during error state";
            }
            return "Unknown";
        }

        /// <summary>
        /// Sets the three static VIF fields instead of returning them. offset is the VIF's index,
        /// used to read the byte after 0xFD. Codes found in neither table give "default" for both
        /// unit and type, with factor 1.
        /// </summary>
        private static void Local_VIF_Standart_Find_Umut(byte _vif, byte[] buffer, int offset) 
        {
            if (_vif == 0xFD)
            {
                if (offset + 1 >= buffer.Length) return;

                byte _1_Byte_VIF_after_VIF = buffer[offset + 1];
                // After 0xFD, the next byte with bit 7 masked picks the meaning. Every listed
                // meaning is a plain number with factor 1 and no unit.
                switch (_1_Byte_VIF_after_VIF & 0x7F)
                {
                    case 0x08: VIF_carpan = 1; VIF_description = "Access Number (transmission count)"; VIF_unit = ""; break;
                    case 0x09: VIF_carpan = 1; VIF_description = "Medium( as in fixed header)"; VIF_unit = ""; break;
                    case 0x0A: VIF_carpan = 1; VIF_description = "Manufacturer( as in fixed header)"; VIF_unit = ""; break;
                    case 0x0B: VIF_carpan = 1; VIF_description = "Parameter set identification"; VIF_unit = ""; break;
                    case 0x0C: VIF_carpan = 1; VIF_description = "Model / Version"; VIF_unit = ""; break;
                    case 0x0D: VIF_carpan = 1; VIF_description = "Hardware version #"; VIF_unit = ""; break;
                    case 0x0E: VIF_carpan = 1; VIF_description = "Firmware version #"; VIF_unit = ""; break;
                    case 0x0F: VIF_carpan = 1; VIF_description = "Software version #"; VIF_unit = ""; break;
                    default: VIF_carpan = 1; VIF_description = "default"; VIF_unit = "default"; break;
                }
            }
            else
            {
                // Bit 7 only flags VIFEs, so it is masked off: 0x86 decodes like 0x06.
                switch (_vif & 0x7F)
                {
                    // Energy codes 0x00-0x07 use factor 10^(n-3) Wh, where n is the low three
                    // bits. For example, 0x06 gives 10^3 Wh, that is kWh.
                    case 0x00: VIF_carpan = Math.Pow(10, -3); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x01: VIF_carpan = Math.Pow(10, -2); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x02: VIF_carpan = Math.Pow(10, -1); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x03: VIF_carpan = Math.Pow(10, 0); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x04: VIF_carpan = Math.Pow(10, 1); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x05: VIF_carpan = Math.Pow(10, 2); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x06: VIF_carpan = Math.Pow(10, 3); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    case 0x07: VIF_carpan = Math.Pow(10, 4); VIF_description = "Energy"; VIF_unit = "Wh"; break;
                    // Volume codes 0x10-0x17 use factor 10^(n-6) m^3. For example, 0x13 gives
                    // 10^-3 m^3, which is one litre.
                    case 0x10: VIF_carpan = Math.Pow(10, -6); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x11: VIF_carpan = Math.Pow(10, -5); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x12: VIF_carpan = Math.Pow(10, -4); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x13: VIF_carpan = Math.Pow(10, -3); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x14: VIF_carpan = Math.Pow(10, -2); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x15: VIF_carpan = Math.Pow(10, -1); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x16: VIF_carpan = Math.Pow(10, 0); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    case 0x17: VIF_carpan = Math.Pow(10, 1); VIF_description = "Volume"; VIF_unit = "m^3"; break;
                    // Temperatures use factor 10^(n-3) °C, where n is the low two bits: flow codes
                    // are 0x58-0x5B and return codes 0x5C-0x5F.
                    case 0x58: VIF_carpan = Math.Pow(10, -3); VIF_description = "Flow Temperature"; VIF_unit = "°C"; break;
                    case 0x59: VIF_carpan = Math.Pow(10, -2); VIF_description = "Flow Temperature"; VIF_unit = "°C"; break;
                    case 0x5A: VIF_carpan = Math.Pow(10, -1); VIF_description = "Flow Temperature"; VIF_unit = "°C"; break;
                    case 0x5B: VIF_carpan = Math.Pow(10, 0); VIF_description = "Flow Temperature"; VIF_unit = "°C"; break;
                    case 0x5C: VIF_carpan = Math.Pow(10, -3); VIF_description = "Return Temperature"; VIF_unit = "°C"; break;
                    case 0x5D: VIF_carpan = Math.Pow(10, -2); VIF_description = "Return Temperature"; VIF_unit = "°C"; break;
                    case 0x5E: VIF_carpan = Math.Pow(10, -1); VIF_description = "Return Temperature"; VIF_unit = "°C"; break;
                    case 0x5F: VIF_carpan = Math.Pow(10, 0); VIF_description = "Return Temperature"; VIF_unit = "°C"; break;
                    // The units "&" and "#" are the markers ParseResponse tests to decode a date
                    // instead of a number. They are also copied into the record's Unit.
                    case 0x6C: VIF_carpan = 1; VIF_description = "Time point (date)"; VIF_unit = "&"; break;
                    case 0x6D: VIF_carpan = 1; VIF_description = "Time point (date & time)"; VIF_unit = "#"; break;
                    default: VIF_carpan = 1; VIF_description = "default"; VIF_unit = "default"; break;
                }
            }
        }

        /// <summary>
        /// Reads uzunluk bytes of dizi as an integer in the host byte order that BitConverter uses.
        /// When isBigEndian is true, the caller's array is first reversed in place.
        /// </summary>
        private static long Local_Convert_HEX_to_INT(bool isBigEndian, byte[] dizi, int uzunluk)
        {
            long returnValue = 0;
            if (isBigEndian) Array.Reverse(dizi);

            // A single byte is zero-extended, so 0xFF gives 255. Exactly 2 bytes are read as a
            // signed short, so FF FF gives -1.
            if (uzunluk <= 2)
            {
                if (uzunluk == 1)
                {
                    byte[] dizi2 = new byte[2];
                    dizi2[0] = dizi[0]; dizi2[1] = 0;
                    returnValue = BitConverter.ToInt16(dizi2, 0);
                }
                else returnValue = BitConverter.ToInt16(dizi, 0);
            }
            else if (uzunluk <= 4 && uzunluk > 2)
            {
                // Three bytes are zero-extended to four and so are never negative. Exactly four
                // bytes are read as a signed int.
                if (uzunluk == 3)
                {
                    byte[] dizi3 = new byte[4];
                    dizi3[0] = dizi[0]; dizi3[1] = dizi[1]; dizi3[2] = dizi[2]; dizi3[3] = 0;
                    returnValue = BitConverter.ToInt32(dizi3, 0);
                }
                else returnValue = BitConverter.ToInt32(dizi, 0);
            }
            else if (uzunluk <= 8 && uzunluk > 4)
            {
                // Five to eight bytes are zero-padded to eight and read as a signed long, so only
                // eight bytes can give a negative value. Any length above 8 returns 0.
                byte[] dizi8 = new byte[8];
                for (int i = 0; i < uzunluk; i++) dizi8[i] = dizi[i];
                for (int i = uzunluk; i < 8; i++) dizi8[i] = 0;
                returnValue = BitConverter.ToInt64(dizi8, 0);
            }
            return returnValue;
        }

        /// <summary>
        /// Decodes a 2-byte date or a 4-byte date and time into the static fields. Any other length
        /// changes nothing.
        /// </summary>
        private static void Local_Find_Date_and_Time(byte[] dizi, int _uzunluk)
        {
            if (_uzunluk == 4)
            {
                // With four bytes, bits 0-5 of byte 0 give dakika and bits 0-4 of byte 1 give
                // saat. Bytes 2 and 3 then hold the date in the same layout as the 2-byte form.
                dakika = dizi[0] & 0x3F;
                saat = dizi[1] & 0x1F;
                gun = dizi[2] & 0x1F;
                ay = (dizi[3] & 0x0F) - 1;
                // yil takes bits 5-7 of the day byte as its low three bits and bits 4-7 of the
                // month byte as bits 3-6. A day byte of 0xE0 and a month byte of 0x30 give 7 | 24
                // = 31.
                yil = ((dizi[2] & 0xE0) >> 5) | ((dizi[3] & 0xF0) >> 1);
            }
            else if (_uzunluk == 2)
            {
                // With two bytes, the day is in bits 0-4 of byte 0 and the month in bits 0-3 of
                // byte 1, stored minus one.
                gun = dizi[0] & 0x1F;
                ay = (dizi[1] & 0x0F) - 1;
                yil = ((dizi[0] & 0xE0) >> 5) | ((dizi[1] & 0xF0) >> 1);
            }
        }

        /// <summary>
        /// Joins the two bytes into a 16-bit number and turns each 5-bit group, highest first, into
        /// a letter by adding 64, so 1 becomes 'A'. Bytes 0x21 and 0x04 give 0x0421, whose groups
        /// are 1, 1 and 1, giving "AAA".
        /// </summary>
        private static string Local_Manufacturer_HEX_to_STRING_byte_byte(byte _lsb, byte _msb)
        {
            int number = _msb;
            number = (number << 8) + _lsb;
            string res = Convert.ToChar(((number >> 10) & 0x001F) + 64).ToString();
            res += Convert.ToChar(((number >> 5) & 0x001F) + 64).ToString();
            res += Convert.ToChar((number & 0x001F) + 64).ToString();
            return res;
        }

        /// <summary>
        /// Codes missing from the table, such as 0x10-0x14 or 0x1A and above, give "Reserved".
        /// </summary>
        private static string Local_Medium_Find(byte _medium)
        {
            switch (_medium)
            {
                case 0x00: return "Other";
                case 0x01: return "Oil";
                case 0x02: return "Electricity";
                case 0x03: return "Gas";
                case 0x04: return "Heat Meter";
                case 0x05: return "Steam";
                case 0x06: return "Warm Water Meter";
                case 0x07: return "Water Meter";
                case 0x08: return "Heat Cost Allocator.";
                case 0x09: return "Compessed Air";
                case 0x0A: return "Cooling Heat meter ( return temp. outlet )";
                case 0x0B: return "Cooling Heat meter ( flow temp. inlet )";
                case 0x0C: return "Heat Meter ( Volume measured at flow temp. inlet )";
                case 0x0D: return "Heat/Cooling";
                case 0x0E: return "Bus/System";
                case 0x0F: return "Unknown Medium";
                case 0x15: return "Hot Water";
                case 0x16: return "Cold Water";
                case 0x17: return "Dual register (hot/cold) water meter";
                case 0x18: return "Pressure";
                case 0x19: return "A/D Converter";
                default: return "Reserved";
            }
        }

        /// <summary>
        /// Bits 0 and 1 are one two-bit code, and each higher set flag adds its own text, joined by
        /// spaces. A byte with no flag set gives "No Error".
        /// </summary>
        private static string Local_Status_Find(byte _status)
        {
            string returnStatus = "";
            if ((_status & 0x03) == 0x01) returnStatus += " Application Busy";
            if ((_status & 0x03) == 0x02) returnStatus += " Any Application Error";
            if ((_status & 0x03) == 0x03) returnStatus += " Reserved";
            if ((_status & 0x04) == 0x04) returnStatus += " Power Low";
            if ((_status & 0x08) == 0x08) returnStatus += " Permanent Error";
            if ((_status & 0x10) == 0x10) returnStatus += " Temporary Error";
            return string.IsNullOrEmpty(returnStatus.Trim()) ? "No Error" : returnStatus.Trim();
        }
    }
}
