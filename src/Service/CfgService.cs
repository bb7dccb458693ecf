/*
 * Reads and updates the cfg table through ConexaoDBService. It can return the client code and id
 * from the first row, find the row whose id column equals a given value, or flag every row as
 * disabled.
 */
using System.Data;
using Licencas.Cliente.Api.Models;

namespace Licencas.Cliente.Api.Service
{
    public class CfgService
    {
        private readonly ConexaoDBService _conexaoDBService;

        public CfgService(ConexaoDBService conexaoDBService)
        {
            _conexaoDBService = conexaoDBService;
        }

        public Cfg ObterCfg()
        {
            DataRow dr = _conexaoDBService.execConsulta("select cfg_clt_cod_mw20, cfg_pixeonid from cfg");
            // An empty table gives null here, because execConsulta returns null when there are no
            // rows.
            return dr == null ? null : new Cfg(dr);
        }

        public Cfg ObterCfg(string velvibexId)
        {
            DataSet ds = _conexaoDBService.execConsultaDados("select cfg_clt_cod_mw20, cfg_pixeonid from cfg");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Exact, case-sensitive comparison. A DBNull id becomes an empty string through
                // ToString and so matches only an empty argument. If no row matches, the method
                // returns null.
                if (dr["cfg_pixeonid"].ToString().Equals(velvibexId))
                {
                    return new Cfg(dr);
                }
            }
            return null;
        }

        public void DesabilitarCfg()
        {
            // There is no where clause, so every row in cfg is flagged.
            _conexaoDBService.Execute("update cfg set cfg_desabilitado = 'S'");
        }
    }
}
