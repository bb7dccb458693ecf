/*
 * Defines the request and response shapes for sync, status, callback and release exchanges, plus
 * header pairs and component lists. Sync and Release can be built straight from a session DataRow,
 * each reading gr_api_ses_ columns. A Sync built that way holds exactly one product with one
 * module and a total of 1.
 */
using System.Collections.Generic;

namespace Licencas.Cliente.Api.Models
{
    #region Modelos
    public class Header
    {
        public Header()
        {
        }
        public Header(string header, string value)
        {
            this.header = header;
            this.value = value;
        }
        public string header { get; set; }
        public string value { get; set; }
    }
    /// <summary>
    /// Starts with empty module and equipment lists, and upper-cases its id through ProductId.
    /// Unlike ProductCrm, its total has no null-to-zero converter.
    /// </summary>
    public class ProductSync
    {
        public ProductSync()
        {
            modules = new List<Module>();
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
        public int total { get; set; }
        public List<Module> modules { get; set; }
        public List<string> laboratoryEquipments { get; set; }
    }
    /// <summary>
    /// Body of the status endpoint, which the controller passes unchanged to StatusService for
    /// every connection.
    /// </summary>
    public class StatusRequest
    {
        public string velvibexId { get; set; }
        public string domain { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string text { get; set; }
        public string language { get; set; }
    }
    /// <summary>
    /// Keeps nextCommunicationDays as a string, while SyncResponse keeps it as an int.
    /// </summary>
    public class StatusResponse
    {
        public string velvibexId { get; set; }
        public string status { get; set; }
        public string nextCommunicationDays { get; set; }
        public bool overflowLock { get; set; }
        public List<ProductCrm> products { get; set; }
    }
    public class Sync
    {
        public Sync()
        {
            products = new List<ProductSync>();
        }
        /// <summary>
        /// Builds a single-product sync from one session row. overflowLock is always true and
        /// domain always empty, whatever the row holds.
        /// </summary>
        public Sync(System.Data.DataRow dr)
        {
            products = new List<ProductSync>();
            correlationId = dr["gr_api_ses_correlationid"].ToString();
            velvibexId = dr["gr_api_ses_pixeonid"].ToString();
            overflowLock = true;
            domain = string.Empty;
            host = dr["gr_api_ses_host"].ToString();
            identifier = dr["gr_api_ses_identifier"].ToString();
            login = dr["gr_api_ses_login"].ToString();
            network_login = dr["gr_api_ses_network_login"].ToString();
            List<Module> modulos = new List<Module>();
            // Only one module is read per row, and its name is upper-cased through ModuleId, so a
            // module named "lab" with version "2" becomes ModuleId "LAB" with version "2".
            modulos.Add(new Module() { ModuleId = dr["gr_mod_nome"].ToString(), version = dr["gr_api_ses_mod_versao"].ToString() });
            // The product name is upper-cased through ProductId, and total is fixed at 1 for this
            // single session row.
            products.Add(new ProductSync() { ProductId = dr["gr_pro_nome"].ToString(), versionId = dr["gr_api_ses_pro_versao"].ToString(), total = 1, modules = modulos });
        }
        public string correlationId { get; set; }
        public string velvibexId { get; set; }
        public bool overflowLock { get; set; }
        public string domain { get; set; }
        public string host { get; set; }
        public string identifier { get; set; }
        public string login { get; set; }
        public string network_login { get; set; }
        public List<ProductSync> products { get; set; }
    }
    public class SyncResponse
    {
        public string expiresIn { get; set; }
        public int nextCommunicationDays { get; set; }
        public string status { get; set; }
        public bool overflowLock { get; set; }
        public int total { get; set; }
        public List<ProductSync> products { get; set; }
    }
    /// <summary>
    /// Starts with an empty header list, so headers can be added directly.
    /// </summary>
    public class CallBack
    {
        public CallBack()
        {
            headers = new List<Header>();
        }
        public string velvibexId { get; set; }
        public string productId { get; set; }
        public string url { get; set; }
        public List<Header> headers { get; set; }
    }
    public class Release
    {
        public Release() { }
        /// <summary>
        /// Reads the same correlation, client and identifier columns as Sync, so one session row
        /// can feed either type.
        /// </summary>
        public Release(System.Data.DataRow dr)
        {
            correlationId = dr["gr_api_ses_correlationid"].ToString();
            velvibexId = dr["gr_api_ses_pixeonid"].ToString();
            identifier = dr["gr_api_ses_identifier"].ToString();
        }
        public string correlationId { get; set; }
        public string velvibexId { get; set; }
        public string identifier { get; set; }
    }
    public class Componente
    {        
        public string nome { get; set; }
        public string versao { get; set; }
        public string path { get; set; }
    }
    /// <summary>
    /// Wraps a component list that starts empty.
    /// </summary>
    public class Componentes
    {
        public Componentes()
        {
            componente = new List<Componente>();
        }
        public List<Componente> componente { get; set; }
    }
    /// <summary>
    /// Carries only a correlation id.
    /// </summary>
    public class ReleaseResponse
    {
        public string correlationId { get; set; }
    }
    #endregion
}
