/*
 * One name–value property of a product, carried in StoreProductDTO.productProperties.
 */
namespace SyvoVio.Schema
{
    public class ProductPropertyDTO
    {
        public ProductPropertyDTO(string propertyName, string propertyValue)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// Lets serializers build an empty instance and set both properties afterwards.
        /// </summary>
        public ProductPropertyDTO()
        {
        }

        public string propertyName { get; set; }
        public string propertyValue { get; set; }
    }
}
