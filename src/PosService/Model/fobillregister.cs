/*
 * One front office bill of the FB report, with the guest's stay, the tax amounts as doubles and
 * the amount paid. Its dates are text in dd/MM/yyyy form, as the test expects.
 */
namespace PosService.Model
{
    public class fobillregister
    {
        public string dt { get; set; }
        public string billno { get; set; }
        public string guestname { get; set; }
        public string companyname { get; set; }
        public string gstin { get; set; }
        public string roomno { get; set; }
        public string arrival_date { get; set; }
        public string departure_date { get; set; }
        public int period { get; set; }
        public int pax { get; set; }
        public double cgstamount { get; set; }
        public double sgstamount { get; set; }
        public double igstamount { get; set; }
        public double othamount { get; set; }
        public double Total { get; set; }
        public double Paid { get; set; }
    }
}
