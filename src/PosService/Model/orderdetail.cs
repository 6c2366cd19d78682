/*
 * The open orders of one table as the TO report returns them, together with their item lines.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class orderdetail
    {
        public string cashier { get; set; }
        public string pos { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstitems { get; set; }
    }
}
