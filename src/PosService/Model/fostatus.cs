/*
 * Front office room counts and totals of the FO report, all kept as text, such as 3 rooms of which
 * 1 is blocked.
 */
namespace PosService.Model
{
    public class fostatus
    {
        public string totalrooms { get; set; }
        public string blockedrooms { get; set; }
        public string vacantrooms { get; set; }
        public string occrooms { get; set; }
        public string expectedarrivals { get; set; }
        public string totalcheckin { get; set; }
        public string totalcheckout { get; set; }
        public string totalbillvalue { get; set; }
        public string totalcollection { get; set; }
    }
}
