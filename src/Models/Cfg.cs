/*
 * Maps one configuration row from a DataRow into a client code and an identifier string.
 */
using System.Data;

namespace Licencas.Cliente.Api.Models
{
    public class Cfg
    {
        public int cfg_clt_cod_mw20 { get; set; }
        public string cfg_pixeonid { get; set; }
        public Cfg(DataRow dr)
        {
            // int.Parse throws when the column holds DBNull, since that becomes an empty string,
            // or any non-numeric text.
            cfg_clt_cod_mw20 = int.Parse(dr["cfg_clt_cod_mw20"].ToString());
            cfg_pixeonid = dr["cfg_pixeonid"].ToString();
        }
    }
}
