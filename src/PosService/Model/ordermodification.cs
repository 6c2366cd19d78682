/*
 * One modified order in the MK and AU reports, with the amounts before and after as doubles.
 */
namespace PosService.Model
{
    public class ordermodification
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public string tbl { get; set; }
        public string userid { get; set; }
        public double newamount { get; set; }
        public double oldamount { get; set; }
        public string reason { get; set; }
    }
}
