/*
 * One cancelled bill in the VB and AU reports, with its amount as a double.
 */
namespace PosService.Model
{
    public class cancelledbill
    {
        public string date { get; set; }
        public string billno { get; set; }
        public string posname { get; set; }
        public double amount { get; set; }
        public string userid { get; set; }
        public string reason { get; set; }
    }
}
