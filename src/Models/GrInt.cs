/*
 * Maps an integration row, stores its name upper-cased, and builds one concatenated string from
 * its fields.
 */
using System.Data;

namespace Licencas.Cliente.Api.Models
{
    public class GrInt
    {
        /// <summary>
        /// Not filled from the row. If left null, Concatenar treats it as empty.
        /// </summary>
        public string VelvibexId { get; set; }
        public int gr_int_id { get; set; }
        public int gr_int_gr_pro_id { get; set; }
        public string gr_int_nome { get; set; }
        /// <summary>
        /// Upper-cases on both set and get. Reading it while gr_int_nome is still null, as after
        /// the parameterless constructor, throws NullReferenceException.
        /// </summary>
        public string Gr_int_nome
        {
            get
            {
                return gr_int_nome.ToUpper();
            }
            set
            {
                gr_int_nome = value.ToUpper();
            }
        }
        public string gr_int_key { get; set; }
        public string gr_int_last { get; set; }
        public GrInt() { }
        public GrInt(DataRow dr)
        {
            gr_int_id = int.Parse(dr["gr_int_id"].ToString());
            gr_int_gr_pro_id = int.Parse(dr["gr_int_gr_pro_id"].ToString());
            Gr_int_nome = dr["gr_int_nome"].ToString();
            gr_int_key = dr["gr_int_key"].ToString();
            gr_int_last = dr["gr_int_last"].ToString();
        }

        /// <summary>
        /// Joins the fields in a fixed order with no separator. gr_int_key is left out, and any
        /// reordering changes the result.
        /// </summary>
        public string Concatenar()
        {
            return VelvibexId + gr_int_id.ToString() + gr_int_gr_pro_id.ToString() + Gr_int_nome + gr_int_last;
        }
    }
}
