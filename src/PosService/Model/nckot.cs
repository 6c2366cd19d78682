/*
 * One row of the NC and AU reports; ncgeust holds short text such as GM.
 */
namespace PosService.Model
{
    public class nckot
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public string tbl { get; set; }
        public double amount { get; set; }
        public string userid { get; set; }
        public string ncgeust { get; set; }
    }
}
