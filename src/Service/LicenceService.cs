/*
 * Sends license operations to the remote API and applies the replies locally. Sync and Release
 * post a request to the URL and path taken from a GrProCom row; when the reply parses, they mark
 * the gr_api_ses session as synchronized. Refresh posts to a URL and subscription key read from
 * appsettings.json. Status fetches the client's status for one Cfg record, hands the parsed reply
 * to StatusService and logs the outcome to a local file. All calls share one AuthService token
 * through AutenticarJwt and mostly report failures in _mensagem or the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Licencas.Cliente.Api.Models;
using Licencas.Cliente.Api.Conversao;

namespace Licencas.Cliente.Api.Service
{

    public class LicenceService
    {
        private UtilitarioService _utilitarioService;
        public string _mensagem;
        public JwtResponse _jwtResponse;
        private AuthService _jwtService;
        public int contador { get; set; }
        private EncryptDecryptService _encryptDecryptService;
        private StatusService _statusService;

        private ConexaoDBService _conexaoDBService;
        private GrProComService _grProComService;
        private CfgService _cfgService;
        /// <summary>
        /// The injected connection is shared with the StatusService, GrProComService and CfgService
        /// built here, so their database work runs through the same connection.
        /// </summary>
        public LicenceService(UtilitarioService utilitarioService, AuthService jwtService, ConexaoDBService conexaoDBService)
        {
            _utilitarioService = utilitarioService;
            _jwtService = jwtService;
            _conexaoDBService = conexaoDBService;
            _encryptDecryptService = new EncryptDecryptService();
            _statusService = new StatusService(_conexaoDBService, _encryptDecryptService, _utilitarioService);
            _grProComService = new GrProComService(_conexaoDBService);
            _cfgService = new CfgService(_conexaoDBService);
        }
        /// <summary>
        /// The token is requested for the first product's productId. An empty products list makes
        /// FirstOrDefault return null, and that access throws before any request is sent. The reply
        /// is deserialized before the session is marked, so a body that Json.NET cannot read as
        /// SyncResponse leaves gr_api_ses_sincronizada unchanged and sets _mensagem instead.
        /// </summary>
        public void Sync(Sync syncRequest, int gr_api_ses_id, GrProCom grProCom)
        {
            AutenticarJwt(syncRequest.products.FirstOrDefault().productId);
            var subKeyHeader = "Px-Subscription-Key";
            var endpoint = grProCom.gr_pro_com_url + grProCom.gr_pro_com_url_sync;
            var requestDados = new Dictionary<string, string>();
            requestDados.Add(subKeyHeader, grProCom.gr_pro_com_sub_key);
            requestDados.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
            var result = _utilitarioService.requisicao(endpoint, "POST",
                "application/json", "*/*", _utilitarioService.Serializar(syncRequest), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    SyncResponse resultObj = JsonConvert.DeserializeObject<SyncResponse>(result[1].ToString());
                    AtualizarStatusGrApiSes(gr_api_ses_id);
                }
                catch (Exception e1)
                {
                    _mensagem = e1.Message;
                }
            }
            else
            {
                _mensagem = result[1].ToString();
            }
        }
        /// <summary>
        /// Same flow as Sync, except the token is always requested for Constantes.Smart and the
        /// reply is read as ReleaseResponse before the session is marked.
        /// </summary>
        public void Release(Release releaseRequest, int gr_api_ses_id, GrProCom grProCom)
        {
            AutenticarJwt(Constantes.Smart);
            var subKeyHeader = "Px-Subscription-Key";
            var endpoint = grProCom.gr_pro_com_url + grProCom.gr_pro_com_url_release;
            var requestDados = new Dictionary<string, string>();
            requestDados.Add(subKeyHeader, grProCom.gr_pro_com_sub_key);
            requestDados.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
            var result = _utilitarioService.requisicao(endpoint, "POST",
                "application/json", "*/*", _utilitarioService.Serializar(releaseRequest), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    ReleaseResponse resultObj = JsonConvert.DeserializeObject<ReleaseResponse>(result[1].ToString());
                    AtualizarStatusGrApiSes(gr_api_ses_id);
                }
                catch (Exception e1)
                {
                    _mensagem = e1.Message;
                }
            }
            else
            {
                _mensagem = result[1].ToString();
            }
        }

        /// <summary>
        /// Unlike Sync and Release, this method takes the endpoint and subscription key from the
        /// url and Px-Subscription-Key entries of appsettings.json. A missing entry makes ToString
        /// throw, and that happens outside the try block, so the exception reaches the caller.
        /// </summary>
        public void Refresh(Refresh refreshRequest)
        {
            AutenticarJwt(Constantes.Smart);
            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var configuration = builder.Build();
            var subKeyHeader = "Px-Subscription-Key";
            var endpoint = configuration["url"].ToString() + "/api/v1/license/refresh";
            var requestDados = new Dictionary<string, string>();
            requestDados.Add(subKeyHeader, configuration[subKeyHeader].ToString());
            requestDados.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
            var result = _utilitarioService.requisicao(endpoint, "POST", "application/json",
                "*/*", _utilitarioService.Serializar(refreshRequest), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    _mensagem = "OK";
                }
                catch (System.Exception e6)
                {
                    _mensagem = e6.Message;


                }
            }
            else
            {
                _mensagem = result[1].ToString();
            }
        }

        /// <summary>
        /// Fetches status for one client and stores it through StatusService. Every outcome goes to
        /// the local log file named with contador rather than to _mensagem. A non-empty velvibexId
        /// selects that client's Cfg, and an empty one selects the default Cfg. A null id throws on
        /// Length, and the outer handler catches and logs it.
        /// </summary>
        public void Status(string velvibexId)
        {

            LogService log = new LogService(contador);
            try
            {

                string produto = Constantes.Smart;

                AutenticarJwt(produto);
                GrProCom grProCom = _grProComService.ObterConfiguracaoPorProduto(produto, Constantes.ambiente);
                Cfg _cfg;
                if (!velvibexId.Length.Equals(0))
                {
                    _cfg = _cfgService.ObterCfg(velvibexId);
                }
                else
                {
                    _cfg = _cfgService.ObterCfg();
                }

                var subKeyHeader = "Px-Subscription-Key";
                // The status path is followed by the id read from the chosen Cfg, not by the id
                // passed in.
                var endpoint = grProCom.gr_pro_com_url + grProCom.gr_pro_com_url_status + "/" + _cfg.cfg_pixeonid;
                var requestDados = new Dictionary<string, string>();
                requestDados.Add(subKeyHeader, grProCom.gr_pro_com_sub_key);
                requestDados.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
                var result = _utilitarioService.requisicao(endpoint, "GET", "application/json",
                    "*/*", "", requestDados);
                // Re-reads the response as UTF-8: the text is turned back into bytes, one per
                // character, and decoded again. For example, the two characters Ã© (bytes C3 A9)
                // become é. This runs before the status check, so error text is converted too.
                Byte[] latin1 = System.Text.Encoding.Latin1.GetBytes(result[1]);
                result[1] = System.Text.Encoding.UTF8.GetString(latin1);
                if (result[0].ToUpper().Equals("OK"))
                {
                    try
                    {
                        try
                        {
                            // The reply may be a single object or a list, so it is first read as a
                            // single StatusResponse. A JSON array makes that throw a
                            // JsonException, and the fallback then reads the text as a list,
                            // without the null-to-zero converter. A null object or an empty list
                            // updates nothing, yet the success line is still logged.
                            var settings = new JsonSerializerSettings();
                            settings.Converters.Add(new NullToZeroConverter()); // Esse conversor vai converter null para 0 em int

                            StatusResponse statusResponse = JsonConvert.DeserializeObject<StatusResponse>(result[1].ToString(), settings);
                            if (statusResponse != null)
                            {
                                _statusService.AtualizarStatusCliente(statusResponse);
                            }

                        }
                        catch (JsonException)
                        {
                            List<StatusResponse> statusResponseList = JsonConvert.DeserializeObject<List<StatusResponse>>(result[1].ToString());
                            if (statusResponseList.Count > 0)
                            {
                                _statusService.AtualizarStatusCliente(statusResponseList);
                            }
                        }
                        log.LogArquivoLocal("Processo obter informações de produto, módulo, interface realizado com sucesso. ", "Sucesso", "");
                    }
                    catch (Exception ex)
                    {
                        log.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface. ", ex.Message, "");
                    }
                }
                else
                {
                    log.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface. ", result[1].ToString(), "");
                }

            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface. ", ex.Message, "");
            }
        }
        /// <summary>
        /// Creates an AuthService when none exists and authenticates for the given product only
        /// when TokenValido rejects the current token. This way one token serves Sync, Release,
        /// Refresh and Status until TokenValido rejects it.
        /// </summary>
        public void AutenticarJwt(string produto)
        {
            if (_jwtService == null)
            {
                _jwtService = new AuthService(_utilitarioService);
            }
            if (!_jwtService.TokenValido())
            {
                _jwtService.AutenticarJwt(produto);
            }
        }
        /// <summary>
        /// Flags the gr_api_ses row with the given id as synchronized ('S'). An id with no matching
        /// row updates zero rows.
        /// </summary>
        public void AtualizarStatusGrApiSes(int gr_api_ses_id)
        {
            string sql = "update gr_api_ses set gr_api_ses_sincronizada='S' where gr_api_ses_id=" + gr_api_ses_id;
            _conexaoDBService.Execute(sql);
        }
    }
}
