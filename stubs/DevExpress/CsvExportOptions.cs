// Stand-in for the DevExpress CsvExportOptions: the separator and encoding of a CSV export.
using System.Text;

namespace DevExpress.XtraPrinting
{
    public class CsvExportOptions
    {
        public string Separator { get; set; } = ",";
        public Encoding Encoding { get; set; } = Encoding.UTF8;
    }
}
