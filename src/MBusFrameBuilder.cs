using System;

namespace JALLETEC
{
    /// <summary>
    /// Builds the request frames that the form sends: the 5-byte short frame and the 17-byte
    /// secondary address selection frame.
    /// </summary>
    public static class MBusFrameBuilder
    {
        /// <summary>
        /// 10 C A CS 16, where CS is the low byte of C + A. For example, REQ_UD2 to address 1 is
        /// 10 7B 01 7C 16.
        /// </summary>
        public static byte[] CreateShortFrame(byte control, byte address)
        {
            return new byte[] { 0x10, control, address, (byte)(control + address), 0x16 };
        }

        /// <summary>
        /// 68 0B 0B 68 73 FD 52, the serial number as four BCD bytes least significant first, FF FF
        /// FF FF for manufacturer, version and medium, the checksum of bytes 4 to 14, then 16. The
        /// serial number is left-padded to 8 digits, and an F digit is sent as a wildcard.
        /// </summary>
        public static byte[] CreateSelectionFrame(string serialNo)
        {
            string snStr = serialNo.PadLeft(8, '0');
            byte[] frame = new byte[17];
            frame[0] = 0x68;
            frame[1] = 0x0B;
            frame[2] = 0x0B;
            frame[3] = 0x68;
            frame[4] = 0x73;
            frame[5] = 0xFD;
            frame[6] = 0x52;
            for (int i = 0; i < 4; i++)
            {
                frame[7 + i] = Convert.ToByte(snStr.Substring(6 - 2 * i, 2), 16);
                frame[11 + i] = 0xFF;
            }

            byte checksum = 0;
            for (int i = 4; i <= 14; i++) checksum += frame[i];
            frame[15] = checksum;
            frame[16] = 0x16;
            return frame;
        }
    }
}
