/*
 * Calls a remote settings API to generate keys and to create, update, read and delete callbacks,
 * and reports each outcome through the public _mensagem field instead of a return value. Each
 * public operation first calls AutenticarJwt to make sure a token is available. It then rereads
 * appsettings.json for the base url and the Px-Subscription-Key value, and adds a bearer header
 * from the AuthService's token. The request goes to UtilitarioService.requisicao, whose string
 * array is read as a status in element 0 and a body or error text in element 1. Callers must read
 * _mensagem after each call, because the response body is only printed to the console.
 */
using Licencas.Cliente.Api.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Licencas.Cliente.Api.Service
{
    public class SettingsService
    {
        private readonly UtilitarioService _utilitarioService;
        /// <summary>
        /// Holds the outcome of the most recent call: "OK", an exception message, or the error text
        /// from element 1. Every operation overwrites it, so concurrent callers sharing one
        /// instance see each other's results.
        /// </summary>
        public string _mensagem;
        public JwtResponse _jwtResponse;
        /// <summary>
        /// Not readonly, because AutenticarJwt replaces it with a new AuthService when it is null.
        /// </summary>
        private AuthService _jwtService;
        public SettingsService(UtilitarioService utilitarioService, AuthService jwtService)
        {
            _utilitarioService = utilitarioService;
            _jwtService = jwtService;
        }

        public void KeyGen(Keygen keyGenRequest)
        {
            // Must run before the headers are built, since the Authorization header reads
            // access_token from _jwtService, which this call refreshes when the token is not
            // valid.
            AutenticarJwt(Constantes.Smart);
            // The file is read on every call from the current working directory. If "url" or the
            // subscription key is absent, the indexer yields null and ToString throws before any
            // request is sent.
            IConfigurationRoot dados = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            string sufixoHeader = "Px-Subscription-Key";
            string url = dados["url"].ToString() + "/api/v1/settings/keygen";
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add(sufixoHeader, dados[sufixoHeader].ToString());
            Headers.Add("Authorization", "Bearer " + this._jwtService._jwtResponse.access_token);

            string[] retornowsRest = this._utilitarioService.requisicao(url, "POST", "application/json", "*/*", this._utilitarioService.Serializar(keyGenRequest), Headers);
            // Only the status text is checked, without regard to case. For example, "ok" or "Ok"
            // counts as success, while any other text takes the else branch.
            if (retornowsRest[0].ToUpper().Equals("OK") == true)
            {
                try
                {
                    // The body is written to the console and not parsed or kept, so _mensagem only
                    // tells the caller that the call succeeded.
                    Console.WriteLine(retornowsRest[1].ToString());
                    _mensagem = "OK";
                }
                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }
            else
            {
                // On failure, element 1 is copied as is, so its content depends entirely on what
                // requisicao returns for errors.
                _mensagem = retornowsRest[1].ToString();
            }
        }

        public void CallBackPost(CallBack callBackRequest)
        {
            AutenticarJwt(Constantes.Smart);
            IConfigurationRoot dados = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            string sufixoHeader = "Px-Subscription-Key";
            string url = dados["url"].ToString() + "/api/v1/settings/callback";
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add(sufixoHeader, dados[sufixoHeader].ToString());
            Headers.Add("Authorization", "Bearer " + this._jwtService._jwtResponse.access_token);

            string[] retornowsRest = this._utilitarioService.requisicao(url, "POST", "application/json", "*/*", this._utilitarioService.Serializar(callBackRequest), Headers);
            if (retornowsRest[0].ToUpper().Equals("OK") == true)
            {
                try
                {
                    Console.WriteLine(retornowsRest[1].ToString());
                    _mensagem = "OK";
                }
                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }
            else
            {
                _mensagem = retornowsRest[1].ToString();
            }
        }

        public void CallBackPut(string id, CallBack callBackRequest)
        {
            AutenticarJwt(Constantes.Smart);
            IConfigurationRoot dados = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            string sufixoHeader = "Px-Subscription-Key";
            // The id is appended without encoding. For example, the id "42" gives
            // {url}/api/v1/settings/callback/42.
            string url = dados["url"].ToString() + "/api/v1/settings/callback/"+id;
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add(sufixoHeader, dados[sufixoHeader].ToString());
            Headers.Add("Authorization", "Bearer " + this._jwtService._jwtResponse.access_token);

            // Uses PUT against the id-specific path, whereas CallBackPost uses POST on the
            // collection path.
            string[] retornowsRest = this._utilitarioService.requisicao(url, "PUT", "application/json", "*/*", this._utilitarioService.Serializar(callBackRequest), Headers);
            if (retornowsRest[0].ToUpper().Equals("OK") == true)
            {
                try
                {
                    Console.WriteLine(retornowsRest[1].ToString());
                    _mensagem = "OK";
                }
                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }
            else
            {
                _mensagem = retornowsRest[1].ToString();
            }
        }

        public void CallBackGet(string velvibexId, string id)
        {
            AutenticarJwt(Constantes.Smart);
            IConfigurationRoot dados = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            string sufixoHeader = "Px-Subscription-Key";
            // Both ids become path segments in order. For example, velvibexId "a" and id "7" give
            // {url}/api/v1/settings/callback/a/7.
            string url = dados["url"].ToString() + "/api/v1/settings/callback/" + velvibexId + "/"+ id;
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add(sufixoHeader, dados[sufixoHeader].ToString());
            Headers.Add("Authorization", "Bearer " + this._jwtService._jwtResponse.access_token);

            // A GET sends an empty string as its body, while still declaring the JSON content
            // type.
            string[] retornowsRest = this._utilitarioService.requisicao(url, "GET", "application/json", "*/*", "", Headers);
            if (retornowsRest[0].ToUpper().Equals("OK") == true)
            {
                try
                {
                    Console.WriteLine(retornowsRest[1].ToString());
                    _mensagem = "OK";
                }
                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }
            else
            {
                _mensagem = retornowsRest[1].ToString();
            }
        }

        public void CallBackDelete(string velvibexId, string id)
        {
            AutenticarJwt(Constantes.Smart);
            IConfigurationRoot dados = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            string sufixoHeader = "Px-Subscription-Key";
            string url = dados["url"].ToString() + "/api/v1/settings/callback/" + velvibexId + "/" + id;
            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add(sufixoHeader, dados[sufixoHeader].ToString());
            Headers.Add("Authorization", "Bearer " + this._jwtService._jwtResponse.access_token);

            // Targets the same path shape as CallBackGet, but with DELETE and an empty body.
            string[] retornowsRest = this._utilitarioService.requisicao(url, "DELETE", "application/json", "*/*", "", Headers);
            if (retornowsRest[0].ToUpper().Equals("OK") == true)
            {
                try
                {
                    Console.WriteLine(retornowsRest[1].ToString());
                    this._mensagem = "OK";
                }
                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }
            else
            {
                _mensagem = retornowsRest[1].ToString();
            }
        }

        /// <summary>
        /// Lazily creates an AuthService when none was supplied, then authenticates only when
        /// TokenValido reports false. Repeated calls therefore reuse a still-valid token instead of
        /// requesting a new one each time.
        /// </summary>
        public void AutenticarJwt(string produto)
        {
            if (this._jwtService == null)
            {
                // The new instance shares this service's UtilitarioService, so authentication uses
                // the same request helper as the API calls.
                this._jwtService = new AuthService(this._utilitarioService);
            }

            if (!this._jwtService.TokenValido())
            {
                this._jwtService.AutenticarJwt(produto);
            }
        }
    }
}
