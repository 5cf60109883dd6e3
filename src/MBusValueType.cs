/*
 * Names the data coding of a DIF from its low four bits. Integer lengths give "UINT", code 0x05
 * gives "FLOAT", the BCD lengths give "BCD" and 0x0D gives "ASCII". The codes with no listed type,
 * 0x00, 0x08 and 0x0F, fall through to "HEX".
 */
namespace JALLETEC
{
    public static class MBusValueType
    {
        public static string GetType(byte dif)
        {
            switch (dif & 0x0F)
            {
                case 0x01: return "UINT";
                case 0x02: return "UINT";
                case 0x03: return "UINT";
                case 0x04: return "UINT";
                case 0x05: return "FLOAT";
                case 0x06: return "UINT";
                case 0x07: return "UINT";
                case 0x09: return "BCD";
                case 0x0A: return "BCD";
                case 0x0B: return "BCD";
                case 0x0C: return "BCD";
                case 0x0D: return "ASCII";
                case 0x0E: return "BCD";
                default: return "HEX";
            }
        }
    }
}
