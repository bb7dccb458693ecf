/*
 * Request models for registering a callback. CallBackRequest carries an id, a product id, a target
 * url and a list of header/value pairs. AtualizarStatusClienteVelvibexIdRequest is a separate
 * two-string status update request.
 */
using System;
using System.Collections.Generic;
namespace Licencas.Cliente.Api.Models
{
    public class AtualizarStatusClienteVelvibexIdRequest
    {
        public AtualizarStatusClienteVelvibexIdRequest()
        {
        }

        public String pixeonid { get; set; }
        public String status { get; set; }
    }
    public class HeaderCallBack
    {
        public HeaderCallBack()
        {
        }

        public HeaderCallBack(string header, string value)
        {
            this.header = header;
            this.value = value;
        }

        public string header { get; set; }
        public string value { get; set; }
    }
    public class CallBackRequest
    {
        public CallBackRequest()
        {
            // The header list starts empty rather than null, so callers can Add entries right
            // after construction.
            headers = new List<HeaderCallBack>();
        }

        public string velvibexId { get; set; }
        public string productId { get; set; }
        public string url { get; set; }

        public List<HeaderCallBack> headers { get; set; }
    }
}
