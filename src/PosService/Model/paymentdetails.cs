/*
 * One payment mode and its amount in the RS report.
 */
namespace PosService.Model
{
    public class paymentdetails
    {
        public string paymode { get; set; }
        public string amount { get; set; }
    }
}
