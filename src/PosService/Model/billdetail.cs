/*
 * One bill as the TD, DI, SB and CB reports return it, with its tax lines and item lines; every
 * amount is text except discamt, which is a double.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class billdetail
    {
        public string billno { get; set; }
        public string time { get; set; }
        public string billamount { get; set; }
        public string cashier { get; set; }
        public string steward { get; set; }
        public string billdate { get; set; }
        public string billremark { get; set; }
        public string cvr { get; set; }
        public double discamt { get; set; }
        public string table { get; set; }
        public string billheader { get; set; }
        public string billfooter { get; set; }
        public List<taxtrn> taxlist { get; set; }
        /// <summary>
        /// The TD test expects lines of one item merged here, such as Tea with quantity 3.
        /// </summary>
        public List<itemtrn> itmlist { get; set; }
    }
}
