/*
 * Plain data carrier holding an id and a status string, with no behavior.
 */
namespace Licencas.Cliente.Api.Models
{
    public class CallBackResponse
    {
        public string id { get; set; }
        public string status { get; set; }
    }
}
