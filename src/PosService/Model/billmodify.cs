/*
 * One bill's BM report, with its header fields as text, the item lines before the change in
 * lstolditems and the lines after it in lstnewitems.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class billmodify
    {
        public string billno { get; set; }
        public string billdate { get; set; }
        public string olduid { get; set; }
        public string billtime { get; set; }
        public string oldamount { get; set; }
        public string pos { get; set; }
        public string newuid { get; set; }
        /// <summary>
        /// Unlike the other dates in this class, this one holds a time as well, such as 01/11/2026
        /// 13:00:00 in the BM test.
        /// </summary>
        public string modtime { get; set; }
        public string reason { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public string newamount { get; set; }
        public List<orderitem> lstolditems { get; set; }
        public List<orderitem> lstnewitems { get; set; }
    }
}
