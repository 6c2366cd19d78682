/*
 * One item line of a bill, with quantity and rate as text.
 */
namespace PosService.Model
{
    public class itemtrn
    {
        public string itemname { get; set; }
        public string itemqty { get; set; }
        public string itemrate { get; set; }
    }
}
