/*
 * Describes a client status with its products. Each product carries modules, messages by language
 * and equipment names. Both ProductCrm constructors start those lists empty, so callers can add
 * items without null checks.
 */
using System.Collections.Generic;
using Licencas.Cliente.Api.Conversao;
using Newtonsoft.Json;

namespace Licencas.Cliente.Api.Models
{
    public class Crm
    {
        public string velvibexId { get; set; }
        public string status { get; set; }
        public List<ProductCrm> products { get; set; }
    }
    public class ProductCrm
    {
        public ProductCrm()
        {
            modules = new List<Module>();
            messages = new List<Message>();
            laboratoryEquipments = new List<string>();
        }
        public ProductCrm(string productId, string versionId)
        {
            ProductId = productId;
            this.versionId = versionId;
            modules = new List<Module>();
            messages = new List<Message>();
            laboratoryEquipments = new List<string>();
        }
        public string productId { get; set; }

        public string ProductId
        {
            get => productId.ToUpper();
            set => productId = value.ToUpper();
        }
        public string versionId { get; set; }
        public string velvibexProductCode { get; set; }

        /// <summary>
        /// Neither constructor sets velvibexProductCode, so reading VelvibexProductCode before it
        /// is assigned throws.
        /// </summary>
        public string VelvibexProductCode
        {
            get => velvibexProductCode.ToUpper();
            set => velvibexProductCode = value.ToUpper();
        }
        /// <summary>
        /// Without the converter, a JSON null here would fail to deserialize into the non-nullable
        /// int, so null is read as 0 instead.
        /// </summary>
        [JsonConverter(typeof(NullToZeroConverter))]
        public int total { get; set; }
        public string licenseType { get; set; }
        public List<string> laboratoryEquipments { get; set; }
        public List<Module> modules { get; set; }
        public List<Message> messages { get; set; }
    }
    public class Message
    {
        public string language { get; set; }
        public string message { get; set; }
    }
}
