/*
 * One reservation of the FR report: guest, company, room type and count, stay dates as text, pax,
 * and tariff and advance as numbers.
 */
namespace PosService.Model
{
    public class reservation
    {
        public string resno { get; set; }
        public string guestname { get; set; }
        public string companyname { get; set; }
        public string roomtype { get; set; }
        public int rooms { get; set; }
        public string arrival_date { get; set; }
        public string departure_date { get; set; }
        public int pax { get; set; }
        public double tariff { get; set; }
        public double advance { get; set; }
    }
}
