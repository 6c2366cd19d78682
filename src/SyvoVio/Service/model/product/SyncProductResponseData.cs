/*
 * Three counters, added, updated and error, describing the outcome of a product sync.
 */
using System;

namespace SyvoVio.Service.model.product
{
    [Serializable]
    public class SyncProductResponseData
    {
        public int added { get; set; }

        public int updated { get; set; }

        public int error { get; set; }
    }
}
