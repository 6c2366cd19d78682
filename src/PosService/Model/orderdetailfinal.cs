/*
 * One order as the CO and CC reports return it: header fields as text, with the date in dd/MM/yyyy
 * form, and its item lines, where one item may appear on several lines.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class orderdetailfinal
    {
        public string orderno { get; set; }
        public string orderdate { get; set; }
        public string ordertime { get; set; }
        public string cashier { get; set; }
        public string pos { get; set; }
        public string narration { get; set; }
        public string remark { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstitems { get; set; }
    }
}
