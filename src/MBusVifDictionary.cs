/*
 * Holds a fixed table of type names and units for some one-byte VIF codes, each entry a VifInfo
 * pair. Keys are whole byte values, so a VIF with bit 7 set, such as 0x86, matches no entry unless
 * it is masked first.
 */
using System.Collections.Generic;

namespace JALLETEC
{
    public class VifInfo
    {
        public string Type { get; set; }
        public string Unit { get; set; }
        public VifInfo(string type, string unit)
        {
            Type = type;
            Unit = unit;
        }
    }

    public static class MBusVifDictionary
    {
        /// <summary>
        /// Codes that are not listed are absent, so the indexer throws KeyNotFoundException for
        /// them and TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<int, VifInfo> Standard = new Dictionary<int, VifInfo>
        {
            { 0x06, new VifInfo("Energy", "kWh") },
            { 0x07, new VifInfo("Energy", "kWh") },
            { 0x14, new VifInfo("Volume", "m³") },
            { 0x2B, new VifInfo("Power", "W") },
            { 0x3B, new VifInfo("Volume Flow", "m³/h") },
            { 0x59, new VifInfo("Flow Temperature", "°C") },
            { 0x5D, new VifInfo("Return Temperature", "°C") },
            { 0x26, new VifInfo("Operating Time", "h") },
            { 0x6C, new VifInfo("Date", "") },
            { 0x6D, new VifInfo("DateTime", "") },
            { 0x78, new VifInfo("Fabrication Number", "") },
            { 0xFD, new VifInfo("Extended VIF", "") },
            { 0xFB, new VifInfo("Alternate Extended VIF", "") }
        };
    }
}
