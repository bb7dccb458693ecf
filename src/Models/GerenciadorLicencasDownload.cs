/*
 * Holds an identifier, a client code, a name and a version, all kept as strings.
 */
namespace Licencas.Cliente.Api.Models
{
    public class GerenciadorLicencasDownload
    {
        public string pixeonid { get; set; }
        public string clt_cod { get; set; }
        public string nome { get; set; }
        public string versao { get; set; }
    }
}
