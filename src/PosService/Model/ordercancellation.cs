/*
 * One cancelled order in the VK and AU reports; the two reports give the same order different
 * amounts, 50 and 52.5.
 */
namespace PosService.Model
{
    public class ordercancellation
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public double amount { get; set; }
        public string tbl { get; set; }
        public string userid { get; set; }
        public string reason { get; set; }
    }
}
