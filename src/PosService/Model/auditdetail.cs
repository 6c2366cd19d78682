/*
 * The AU report for a period, with one list per kind of change: order and bill modifications,
 * cancellations, nckot rows, discounted bills and reprinted bills.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class auditdetail
    {
        public List<ordermodification> lstordermodification { get; set; }
        public List<ordercancellation> lstordercancellation { get; set; }
        public List<nckot> lstnckot { get; set; }
        public List<billmodification> lstbillmodification { get; set; }
        public List<cancelledbill> lstcancelledbill { get; set; }
        public List<discountedbill> lstdiscountedbill { get; set; }
        public List<reprintedbill> lstreprintedbill { get; set; }
    }
}
