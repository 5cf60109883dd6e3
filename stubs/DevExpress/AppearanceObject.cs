// Stand-in for the DevExpress AppearanceObject: the colours a grid row is painted in.
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color ForeColor { get; set; }
    }
}
