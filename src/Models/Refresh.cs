/*
 * Carries a correlation id, a client id, an identifier and a modules list, which the constructor
 * starts empty.
 */
using System.Collections.Generic;

namespace Licencas.Cliente.Api.Models
{
    public class Refresh
    {
        public Refresh()
        {
            modules = new List<Module>();
        }
        public string correlationId { get; set; }
        public string velvibexId { get; set; }
        public string identifier { get; set; }
        public List<Module> modules { get; set; }
    }
}
