/*
 * Sends a sync request to a remote license API and stores the outcome in _mensagem. Sync first
 * calls AutenticarJwt, which creates the auth service if absent and requests a token only when the
 * current one is invalid, then reads the base url and subscription key from appsettings.json and
 * posts the serialized request with a bearer header.
 */
using Microsoft.Extensions.Configuration;
using Licencas.Cliente.Api.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Licencas.Cliente.Api.Service
{
    public class CrmService
    {
        private readonly UtilitarioService _utilitarioService;
        public string _mensagem;
        public JwtResponse _jwtResponse;

        private AuthService _jwtService;

        public CrmService(UtilitarioService utilitarioService, AuthService jwtService)
        {
            _utilitarioService = utilitarioService;
            _jwtService = jwtService;
        }

        public void Sync(Sync syncRequest){
            // Only the first product's id is used to authenticate; with no products,
            // FirstOrDefault returns null and the productId access throws before any request is
            // sent.
            AutenticarJwt(syncRequest.products.FirstOrDefault().productId);
            IConfigurationRoot configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            var key = "Px-Subscription-Key";
            var URL = configuration["url"].ToString() + "/api/v1/license/sync";

            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                {key, configuration[key].ToString()},
                {"Authorization", "Bearer " + _jwtService._jwtResponse.access_token}
            };

            var resquest = _utilitarioService.requisicao(URL, "POST", "application/json", "*/*", _utilitarioService.Serializar(syncRequest), headers);

            // Index 0 holds a status compared case-insensitively with OK; index 1 holds the
            // response body on success or the error text otherwise.
            if (resquest[0].ToUpper().Equals("OK")) //Requisição funcionou
            {
                try
                {
                    Console.WriteLine(resquest[1].ToString());
                    _mensagem = "OK";
                }

                catch (Exception e)
                {
                    _mensagem = e.Message;
                }
            }

            else
            {
                _mensagem = resquest[1].ToString();
            }
        }

        public void AutenticarJwt(string produto)
        {
            if(_jwtService == null){
                _jwtService = new AuthService(_utilitarioService);
            }
            // Requesting a token only when the cached one is invalid lets repeated Sync calls
            // reuse the same token.
            if(!_jwtService.TokenValido()){
                _jwtService.AutenticarJwt(produto);
            }
        }
    }
}
