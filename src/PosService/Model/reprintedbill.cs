/*
 * One reprint of a bill in the AU report, with the user and the address it came from.
 */
namespace PosService.Model
{
    public class reprintedbill
    {
        public string date { get; set; }
        public string time { get; set; }
        public string userid { get; set; }
        public string ipadd { get; set; }
        public string billno { get; set; }
    }
}
