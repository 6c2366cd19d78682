/*
 * One order's OM report: header fields as text, the item lines before the change in lstolditems
 * and those after it in lstnewitems; one item can fill several lines, as Tea does.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class ordermodify
    {
        public string orderno { get; set; }
        public string orderdate { get; set; }
        public string olduid { get; set; }
        public string ordertime { get; set; }
        public string pos { get; set; }
        public string newuid { get; set; }
        public string modtime { get; set; }
        public string reason { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstolditems { get; set; }
        public List<orderitem> lstnewitems { get; set; }
    }
}
