/*
 * Carries two identifier strings, velvibexId and productId, with no behavior.
 */
namespace Licencas.Cliente.Api.Models
{
    public class Keygen
    {
        public string velvibexId { get; set; }
        public string productId { get; set; }
    }
}
