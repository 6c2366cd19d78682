/*
 * One tax line of a bill, with taxable and tax as text.
 */
namespace PosService.Model
{
    public class taxtrn
    {
        public string taxname { get; set; }
        public string taxable { get; set; }
        public string tax { get; set; }
    }
}
