/*
 * Plain style values: a numeric size paired with an integer unit code, and a font's size, weight
 * and color.
 */
using DortaLix.FormModel;

namespace DortaLix.FormModel.Style
{
    public class UnitSize
    {
        public double Size { get; set; }
        public int SizeUnit { get; set; }
    }

    public class FontStyle
    {
        public UnitSize Size { get; set; }
        public int Weight { get; set; }
        public string Color { get; set; }
    }
}
