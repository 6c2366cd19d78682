/*
 * One day's value in an OA row, both as integers, such as 2=4.
 */
namespace PosService.Model
{
    public class roomstatus
    {
        public int dt { get; set; }
        public int val { get; set; }
    }
}
