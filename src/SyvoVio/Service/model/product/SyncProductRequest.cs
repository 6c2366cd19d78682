/*
 * Request that carries a product list to a POS; the constructor fixes its command to SYNC_PRODUCT.
 */
using System.Collections.Generic;
using SyvoVio.Schema;
using SyvoVio.Service.model.request;

namespace SyvoVio.Service.model.product
{
    public class SyncProductRequest : Request
    {
        public SyncProductRequest()
        {
            command = Command.SYNC_PRODUCT;
        }

        public List<StoreProductDTO> products { get; set; }
    }
}
