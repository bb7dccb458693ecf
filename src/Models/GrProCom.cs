/*
 * Maps one row of communication settings: a name, a type, client id, sub key, scope and secret
 * values, and a set of URLs for auth, sync, release, status, callback and search, plus an alert
 * timer in minutes.
 */
using System.Data;

namespace Licencas.Cliente.Api.Models
{
    public class GrProCom
    {
        public int gr_pro_com_id { get; set; }
        public string gr_pro_com_nome { get; set; }
        /// <summary>
        /// Upper-cases on set and get, so the stored name is always upper-case once assigned.
        /// </summary>
        public string Gr_pro_com_nome
        {
            get
            {
                return gr_pro_com_nome.ToUpper();
            }
            set
            {
                gr_pro_com_nome = value.ToUpper();
            }
        }
        public string gr_pro_com_tipo { get; set; }
        public string gr_pro_com_client_id { get; set; }
        public string gr_pro_com_sub_key { get; set; }
        public string gr_pro_com_scope { get; set; }
        public string gr_pro_com_secret { get; set; }
        public string gr_pro_com_url { get; set; }
        public string gr_pro_com_url_auth { get; set; }
        public string gr_pro_com_url_sync { get; set; }
        public string gr_pro_com_url_release { get; set; }
        public string gr_pro_com_url_status { get; set; }
        /// <summary>
        /// Unlike GrPro, where the same timer column is kept as a string, here it is parsed to int,
        /// so an empty or DBNull value throws.
        /// </summary>
        public int gr_pro_timer_minutos_alerta { get; set; }
        public string gr_pro_com_url_callback { get; set; }
        public string gr_pro_com_url_search { get; set; }
        /// <summary>
        /// The DataRow indexer throws for a missing column, so the row must contain all fifteen
        /// columns read here.
        /// </summary>
        public GrProCom(DataRow dr)
        {
            gr_pro_com_id = int.Parse(dr["gr_pro_com_id"].ToString());
            Gr_pro_com_nome = dr["gr_pro_com_nome"].ToString();
            gr_pro_com_tipo = dr["gr_pro_com_tipo"].ToString();
            gr_pro_com_client_id = dr["gr_pro_com_client_id"].ToString();
            gr_pro_com_sub_key = dr["gr_pro_com_sub_key"].ToString();
            gr_pro_com_scope = dr["gr_pro_com_scope"].ToString();
            gr_pro_com_secret = dr["gr_pro_com_secret"].ToString();
            gr_pro_com_url = dr["gr_pro_com_url"].ToString();
            gr_pro_com_url_auth = dr["gr_pro_com_url_auth"].ToString();
            gr_pro_com_url_sync = dr["gr_pro_com_url_sync"].ToString();
            gr_pro_com_url_release = dr["gr_pro_com_url_release"].ToString();
            gr_pro_com_url_status = dr["gr_pro_com_url_status"].ToString();
            gr_pro_timer_minutos_alerta = int.Parse(dr["gr_pro_timer_minutos_alerta"].ToString());
            gr_pro_com_url_callback = dr["gr_pro_com_url_callback"].ToString();
            gr_pro_com_url_search = dr["gr_pro_com_url_search"].ToString();                       
        }
    }
}
