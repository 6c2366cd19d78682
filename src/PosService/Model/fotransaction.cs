/*
 * One front office transaction of the FT report: its date and reference, the amount and tax parts
 * as doubles, and the user and room it belongs to.
 */
namespace PosService.Model
{
    public class fotransaction
    {
        public string dt { get; set; }
        public string refno { get; set; }
        public double amount { get; set; }
        public double cgst { get; set; }
        public double sgst { get; set; }
        public double igst { get; set; }
        public double cess { get; set; }
        public string uid { get; set; }
        public string roomno { get; set; }
        public string name { get; set; }
        public string remark { get; set; }
    }
}
