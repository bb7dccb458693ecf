/*
 * Carries one error record: sequence, error number, short and long messages, timestamp,
 * application, user, computer, version, an identifier string and a client code.
 */
using System;

namespace Licencas.Cliente.Api.Models
{
    public class ErrClientApiRequest
    {
        public int err_seq { get; set; }
        public int err_numero { get; set; }
        public string err_mensagem { get; set; }
        public DateTime err_dthr { get; set; }
        public string err_aplic { get; set; }
        public string err_usr_smart { get; set; }
        public string err_computador { get; set; }
        public string err_versao { get; set; }
        public string err_msg_longa { get; set; }
        public string err_pixeonid { get; set; }
        public int err_clt_cod { get; set; }
    }
}
