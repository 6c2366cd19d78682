/*
 * The totals line of the SS report as text; in the tests apc is netsale divided by totalcovers, or
 * netsale itself when there are no covers.
 */
namespace PosService.Model
{
    public class sale
    {
        public string totalbills { get; set; }
        public string totalsales { get; set; }
        public string netsale { get; set; }
        public string totaldiscount { get; set; }
        public string totaltax { get; set; }
        public string totalcovers { get; set; }
        public string apc { get; set; }
        public string compsale { get; set; }
    }
}
