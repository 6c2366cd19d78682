/*
 * One item line, shared by the order and modification reports; every field is text.
 */
namespace PosService.Model
{
    public class orderitem
    {
        public string OrderNo { get; set; }
        public string itemcode { get; set; }
        public string itemname { get; set; }
        public string itemqty { get; set; }
        public string itemrate { get; set; }
        public string disc { get; set; }
    }
}
