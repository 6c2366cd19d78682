/*
 * The SS report: the sale totals, the tax lines and the collection per settlement mode.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class salesummary
    {
        public List<sale> lstsale { get; set; }
        public List<Tax> lsttax { get; set; }
        public List<collection> lstcollection { get; set; }
    }
}
