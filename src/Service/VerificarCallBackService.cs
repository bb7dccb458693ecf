/*
 * Registers a callback URL with a remote product service and stores the returned id in
 * appsettings.json. Execute does this only when that product's stored id is blank. It
 * authenticates, posts a CallBackRequest through requisicao and, on a CREATED or UPDATED reply,
 * writes the id back, so the next run skips registration. Failures are logged to the local file,
 * not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Licencas.Cliente.Api.Models;
using Licencas.Cliente.Api;
using licencaspixeon.criptografia.libraryframework;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Licencas.Cliente.Api.Service

{
    public class VerificarCallBackService
    {
        private readonly ConexaoDBService _conexaoDBService;
        private readonly UtilitarioService _utilitarioService;
        private readonly AuthService _jwtService;
        private readonly GrProComService _grProComService;
        private readonly LogService _logService;
        private string VelvibexId = "";
        public VerificarCallBackService(ConexaoDBService conexaoDBService, LogService logService)
        {
            _conexaoDBService = conexaoDBService;
            _logService = logService;
            _utilitarioService = new UtilitarioService(_conexaoDBService);
            // Read once at construction; Execute uses this value both for the URL placeholder and
            // for the request body.
            VelvibexId = _utilitarioService.GetVelvibexId();
            _jwtService = new AuthService(_utilitarioService);
            _grProComService = new GrProComService(_conexaoDBService);
        }

        public void Execute(string produtoId)
        {
            try
            {
                var filePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
                var json = File.ReadAllText(filePath);
                // Loaded as a JObject, so the id can be set in place and the whole file written
                // back with its other settings kept.
                dynamic config = JsonConvert.DeserializeObject<JObject>(json);
                string urlBase = config["UrlCallBack"];
                string urlApi = config["UrlCallBackComplemento"];
                string RetornoCallBack = string.Empty;

                // Constantes.Smart selects RetornoCallBackSmart; every other product id shares the
                // RetornoCallBackTeleConsulta key.
                if (produtoId == Constantes.Smart)
                {
                    RetornoCallBack = config["RetornoCallBackSmart"];
                }
                else
                {
                    RetornoCallBack = config["RetornoCallBackTeleConsulta"];
                }

                // A missing key also gives null here, which leads to registration. A non-blank id
                // means nothing is sent and nothing is logged.
                if (RetornoCallBack == null || RetornoCallBack.Trim().Length == 0)
                {
                    // A missing UrlCallBackComplemento leaves urlApi null; Replace then throws and
                    // the outer catch logs it.
                    urlApi = urlApi.Replace("{velvibexId}", VelvibexId);
                    // This must run before the headers are built, because the bearer token is read
                    // from _jwtService._jwtResponse.
                    _jwtService.AutenticarJwt(produtoId);

                    string keyType = "Px-Subscription-Key";

                    GrProCom grProCom = _grProComService.ObterConfiguracaoPorProduto(produtoId, Constantes.ambiente);

                    string url = grProCom.gr_pro_com_url + grProCom.gr_pro_com_url_callback;

                    Dictionary<string, string> _headers = new Dictionary<string, string>();
                    _headers.Add(keyType, grProCom.gr_pro_com_sub_key);
                    _headers.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
                    CallBackRequest callBackRequest = new CallBackRequest();
                    callBackRequest.velvibexId = VelvibexId;
                    callBackRequest.productId = produtoId;
                    callBackRequest.url = urlBase + urlApi;
                    // TokenSmart travels inside the JSON body as data, not as a header of this
                    // POST; the subscription key and bearer token go in _headers.
                    callBackRequest.headers.Add(new HeaderCallBack("TokenSmart", Constantes.TokenValidarCallBack));
                    string[] XML = _utilitarioService.requisicao(url, "POST", "application/json", "*/*", _utilitarioService.Serializar(callBackRequest), _headers);

                    if (XML[0].ToUpper().Equals("OK"))
                    {
                        try
                        {
                            Console.WriteLine(XML[1].ToString());
                            CallBackResponse callbackResponse = JsonConvert.DeserializeObject<CallBackResponse>(XML[1].ToString());
                            if (callbackResponse != null)
                            {
                                // A null status throws in ToUpper and is caught below, ending
                                // Execute without saving.
                                if (callbackResponse.status.ToUpper().Equals("CREATED")
                                        || callbackResponse.status.ToUpper().Equals("UPDATED"))
                                {
                                    if (produtoId == Constantes.Smart)
                                    {
                                        // This changes only the in-memory JObject; the file write
                                        // after this block persists it.
                                        config["RetornoCallBackSmart"] = callbackResponse.id;
                                    }
                                    else
                                    {
                                        config["RetornoCallBackTeleConsulta"] = callbackResponse.id;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logService.LogArquivoLocal("Erro VerificarCallBack1: ", e.Message + " - " + e.StackTrace, "");
                            return;
                        }
                    }
                    else
                    {
                        // Slot 1 holds the error body or exception message from requisicao, and
                        // the file is left unchanged.
                        _logService.LogArquivoLocal("Erro VerificarCallBack2: ", XML[1].ToString(), "");
                        return;
                    }

                    // Reached whenever the reply was ok and parsed, even if the status was neither
                    // CREATED nor UPDATED. In that case the unchanged config is rewritten and
                    // success is still logged.
                    string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    try
                    {
                        File.WriteAllText(filePath, newJson);
                    }
                    catch (System.Exception)
                    {
                        File.WriteAllText(filePath, newJson);
                    }

                    _logService.LogArquivoLocal("Sucesso VerificarCallBack3: ", "Sucesso", "");
                }
            }
            catch (Exception e)
            {
                _logService.LogArquivoLocal("Erro VerificarCallBack4: ", e.Message + " - " + e.StackTrace, "");
            }
        }
    }
}
