/*
 * Maps a module row, stores its name upper-cased, and builds one concatenated string from its
 * fields, version included.
 */
using System.Data;

namespace Licencas.Cliente.Api.Models
{
    public class GrMod
    {
        /// <summary>
        /// Not filled from the row. If left null, Concatenar treats it as empty.
        /// </summary>
        public string VelvibexId { get; set; }
        public int gr_mod_id { get; set; }
        public int gr_mod_gr_pro_id { get; set; }
        public string gr_mod_nome { get; set; }
        /// <summary>
        /// Upper-cases on set and get, and throws on get while the backing field is null.
        /// </summary>
        public string Gr_mod_nome
        {
            get
            {
                return gr_mod_nome.ToUpper();
            }
            set
            {
                gr_mod_nome = value.ToUpper();
            }
        }
        public string gr_mod_ver { get; set; }
        public string gr_mod_key { get; set; }
        public string gr_mod_last { get; set; }
        public GrMod() { }
        public GrMod(DataRow dr)
        {
            gr_mod_id = int.Parse(dr["gr_mod_id"].ToString());
            gr_mod_gr_pro_id = int.Parse(dr["gr_mod_gr_pro_id"].ToString());
            Gr_mod_nome = dr["gr_mod_nome"].ToString();
            gr_mod_ver = dr["gr_mod_ver"].ToString();
            gr_mod_key = dr["gr_mod_key"].ToString();
            gr_mod_last = dr["gr_mod_last"].ToString();
        }

        /// <summary>
        /// No separators are used. For id 3, product 7, name "Lab", version "1.0" and last "x", the
        /// result is VelvibexId followed by "37LAB1.0x". gr_mod_key is not included.
        /// </summary>
        public string Concatenar()
        {
            return VelvibexId + gr_mod_id.ToString() + gr_mod_gr_pro_id.ToString() + Gr_mod_nome + gr_mod_ver + gr_mod_last;
        }
    }
}
