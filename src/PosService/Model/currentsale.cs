/*
 * The RS report for the current day as a single object: counts and amounts as text, MTD as a
 * double, and the amount per payment mode in paymentdetail.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class currentsale
    {
        public string billamount { get; set; }
        public string bills { get; set; }
        public string pendingtables { get; set; }
        public string pendingamount { get; set; }
        public string totaldiscount { get; set; }
        public string complimentary { get; set; }
        public string voidbills { get; set; }
        public string voidorders { get; set; }
        public string settled { get; set; }
        public string pending { get; set; }
        public string cover { get; set; }
        public string apc { get; set; }
        public string modbills { get; set; }
        /// <summary>
        /// This is the only numeric field, so the test expects it written as 900, without decimals.
        /// </summary>
        public double MTD { get; set; }
        public string newcard { get; set; }
        public string reccard { get; set; }
        public string refcard { get; set; }
        public List<paymentdetails> paymentdetail { get; set; }
    }
}
