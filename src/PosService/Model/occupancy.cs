/*
 * One room type and status row of the OA report, with one value for each day.
 */
using System.Collections.Generic;

namespace PosService.Model
{
    public class occupancy
    {
        public string roomtype { get; set; }
        public string status { get; set; }
        public List<roomstatus> dtval { get; set; }
    }
}
