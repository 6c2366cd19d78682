/*
 * One settlement mode and its total in the SS summary.
 */
namespace PosService.Model
{
    public class collection
    {
        public string settname { get; set; }
        public string settamount { get; set; }
    }
}
