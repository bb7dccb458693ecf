/*
 * Maps a product row into mostly string fields, upper-casing the name and the license, and joins
 * those fields into one string.
 */
using System.Data;

namespace Licencas.Cliente.Api.Models
{
    public class GrPro
    {
        public int gr_pro_id { get; set; }
        public string gr_pro_pixeonid { get; set; }
        public string gr_pro_nome { get; set; }
        /// <summary>
        /// Both set and get upper-case the value, so reading it throws while gr_pro_nome is null.
        /// </summary>
        public string Gr_pro_nome
        {
            get
            {
                return gr_pro_nome.ToUpper();
            }
            set
            {
                gr_pro_nome = value.ToUpper();
            }
        }
        public string gr_pro_licenca { get; set; }
        public string Gr_pro_licenca
        {
            get
            {
                return gr_pro_licenca.ToUpper();
            }
            set
            {
                gr_pro_licenca = value.ToUpper();
            }
        }
        public string gr_pro_cod { get; set; }
        public string gr_pro_vm { get; set; }
        public string gr_pro_pct { get; set; }
        public string gr_pro_cmt { get; set; }
        public string gr_pro_bm { get; set; }
        public string gr_pro_lem { get; set; }
        public string gr_pro_pm { get; set; }
        public string gr_pro_duc { get; set; }
        public string gr_pro_dus { get; set; }
        public string gr_pro_st { get; set; }
        public string gr_pro_timer_minutos_alerta { get; set; }
        public string gr_pro_key { get; set; }
        public string gr_pro_last { get; set; }
        public GrPro() { }

        public GrPro(DataRow dr)
        {
            // int.Parse throws on DBNull or non-numeric text. Every other column is kept as text,
            // and DBNull becomes an empty string.
            gr_pro_id = int.Parse(dr["gr_pro_id"].ToString());
            gr_pro_pixeonid = dr["gr_pro_pixeonid"].ToString();
            Gr_pro_nome = dr["gr_pro_nome"].ToString();
            gr_pro_cod = dr["gr_pro_cod"].ToString();
            gr_pro_vm = dr["gr_pro_vm"].ToString();
            gr_pro_pct = dr["gr_pro_pct"].ToString();
            gr_pro_cmt = dr["gr_pro_cmt"].ToString();
            gr_pro_bm = dr["gr_pro_bm"].ToString();
            gr_pro_lem = dr["gr_pro_lem"].ToString();
            gr_pro_pm = dr["gr_pro_pm"].ToString();
            gr_pro_duc = dr["gr_pro_duc"].ToString();
            gr_pro_dus = dr["gr_pro_dus"].ToString();
            gr_pro_st = dr["gr_pro_st"].ToString();
            gr_pro_timer_minutos_alerta = dr["gr_pro_timer_minutos_alerta"].ToString();
            gr_pro_key = dr["gr_pro_key"].ToString();
            gr_pro_last = dr["gr_pro_last"].ToString();
            // The license is assigned last, through its upper-casing setter. A DBNull value
            // becomes an empty string rather than null.
            Gr_pro_licenca = dr["gr_pro_licenca"].ToString();
        }

        /// <summary>
        /// Joins seventeen values with no separators. gr_pro_key is not included, and the timer
        /// value comes before gr_pro_st, so the order differs from the declaration order and must
        /// stay as written for results to match. The license comes from the raw field, which is
        /// upper-case only when it was set through Gr_pro_licenca.
        /// </summary>
        public string Concatenar()
        {
            return gr_pro_pixeonid.ToString() + gr_pro_id.ToString() + gr_pro_pixeonid.ToString() + Gr_pro_nome + gr_pro_cod + gr_pro_vm + gr_pro_pct + gr_pro_cmt + gr_pro_bm + gr_pro_lem + gr_pro_pm + gr_pro_duc + gr_pro_dus + gr_pro_timer_minutos_alerta + gr_pro_st + gr_pro_last + gr_pro_licenca;
        }
    }
}
