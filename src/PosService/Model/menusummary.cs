/*
 * One item of the MS report, with its rate, the quantity sold and the quantity counted under
 * ncqty.
 */
namespace PosService.Model
{
    public class menusummary
    {
        public int itemid { get; set; }
        public string itemname { get; set; }
        public string catname { get; set; }
        public string groupname { get; set; }
        public double itemrate { get; set; }
        public double soldqty { get; set; }
        public double ncqty { get; set; }
    }
}
