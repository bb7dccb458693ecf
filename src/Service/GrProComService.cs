/*
 * Loads the gr_pro_com row for a product name and environment type and wraps it in a GrProCom
 * model. It returns null when no row is found.
 */
using System;
using Licencas.Cliente.Api.Models;
using System.Data;

namespace Licencas.Cliente.Api.Service
{
    public class GrProComService
    {
        private readonly ConexaoDBService _conexaoDBService;

        public GrProComService(ConexaoDBService conexaoDBService)
        {
            _conexaoDBService = conexaoDBService;
        }

        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Both filter values are quote-escaped into the SQL. Callers such as HealthService.Exec
        /// use the result without a null check, so a missing row shows up there as a
        /// NullReferenceException.
        /// </summary>
        public GrProCom ObterConfiguracaoPorProduto(string produto, string ambiente)
        {
            string sql = "select gr_pro_com_id, gr_pro_com_nome, gr_pro_com_tipo," +
                "\tgr_pro_com_client_id, gr_pro_com_sub_key, gr_pro_com_scope," +
                "\tgr_pro_com_secret, gr_pro_com_url, gr_pro_com_url_auth," +
                "\tgr_pro_com_url_sync, gr_pro_com_url_release, gr_pro_com_url_status, gr_pro_timer_minutos_alerta, gr_pro_com_url_callback, gr_pro_com_url_search from gr_pro_com where gr_pro_com_nome='" + EscaparSql(produto) + "' and gr_pro_com_tipo = '" + EscaparSql(ambiente) + "'";
            DataRow dr0 = _conexaoDBService.execConsulta(sql);
            if (dr0 == null)
            {
                return null;
            }
            GrProCom grProCom = new GrProCom(dr0);
            return grProCom;
        }
    }
}
