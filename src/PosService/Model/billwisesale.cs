/*
 * One bill row of the BS report, every figure kept as text; in the test data billamount is taxable
 * plus taxes, 900 + 45 = 945.
 */
namespace PosService.Model
{
    public class billwisesale
    {
        public string dt { get; set; }
        public string billno { get; set; }
        public string billamount { get; set; }
        public string taxable { get; set; }
        public string taxfree { get; set; }
        public string discount { get; set; }
        public string taxes { get; set; }
        public string billtime { get; set; }
        public string uid { get; set; }
        public string remark { get; set; }
    }
}
