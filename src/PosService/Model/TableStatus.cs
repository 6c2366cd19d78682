/*
 * One table in the TS report; tablestatus is a Color, and steward may hold amount text.
 */
using System.Drawing;

namespace PosService.Model
{
    public class TableStatus
    {
        public string outletname { get; set; }
        public string section { get; set; }
        public string tableno { get; set; }
        public Color tablestatus { get; set; }
        public string steward { get; set; }
    }
}
