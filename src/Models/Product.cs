/*
 * Holds a product id and a version. The id is upper-cased through ProductId, and reading ProductId
 * throws while productId is null.
 */
namespace Licencas.Cliente.Api.Models
{
    public class Product
    {
        public Product() { }
        public Product(string productId, string versionId)
        {
            ProductId = productId;
            this.versionId = versionId;
        }
        public string productId { get; set; }

        public string ProductId
        {
            get => productId.ToUpper();
            set => productId = value.ToUpper();
        }
        public string versionId { get; set; }
    }
}
