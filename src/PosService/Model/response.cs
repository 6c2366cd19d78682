/*
 * A type and its data; the uploads the tests read have this shape.
 */
namespace PosService.Model
{
    public class response
    {
        public string type { get; set; }
        public string data { get; set; }
    }
}
