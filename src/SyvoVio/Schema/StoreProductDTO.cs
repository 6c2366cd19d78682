/*
 * Flat record for one store product sent to a POS inside SyncProductRequest; every scalar, prices
 * and counts included, is held as a string, and extra attributes go in productProperties.
 */
using System.Collections.Generic;

namespace SyvoVio.Schema
{
    public class StoreProductDTO
    {
        public string code { get; set; }
        public string shelvesStatus { get; set; }
        public string barCode { get; set; }
        public string name { get; set; }
        public string categoryName { get; set; }
        public string storeCode { get; set; }
        public string sellPrice { get; set; }
        public string originalPrice { get; set; }
        public string saleUnit { get; set; }
        public string weight { get; set; }
        public string balance { get; set; }
        public string description { get; set; }
        public string imageUrl { get; set; }
        public string soldCount { get; set; }
        public string style { get; set; }
        public string itemCode { get; set; }
        public string traceCode { get; set; }
        /// <summary>
        /// Starts as an empty list, so a product with no extra properties carries an empty
        /// collection rather than null unless a caller replaces it.
        /// </summary>
        public List<ProductPropertyDTO> productProperties { get; set; } = new List<ProductPropertyDTO>();
    }
}
