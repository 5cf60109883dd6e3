namespace JALLETEC
{
    /// <summary>
    /// One decoded data record of a long frame. The fixed header fields (IdNo to Signature) are
    /// copied into every record of the same frame.
    /// </summary>
    public class MBusDataRecord
    {
        public int RecordNo { get; set; }
        public int Addr { get; set; }
        public string IdNo { get; set; }
        public string Man { get; set; }
        public string Version { get; set; }
        public string Medium { get; set; }
        public string AccessNo { get; set; }
        public string Status { get; set; }
        public string Signature { get; set; }
        public string Unit { get; set; }
        public string Type { get; set; }
        public string Function { get; set; }
        public int Device { get; set; }
        public int StorageNo { get; set; }
        public int Tariff { get; set; }
        public string ValueString { get; set; }
    }
}
