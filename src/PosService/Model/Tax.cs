/*
 * One tax line of the SS summary, with its amounts kept as text.
 */
namespace PosService.Model
{
    public class Tax
    {
        public string taxname { get; set; }
        public string taxonamt { get; set; }
        public string tax { get; set; }
    }
}
