/*
 * Checks the remote service's health endpoint. Exec reuses the shared AuthService token and loads
 * the Constantes.Smart connection row for Constantes.ambiente through GrProComService on the
 * UtilitarioService connection. It then sends a GET to the configured base URL plus /health with
 * the subscription key and bearer token. The outcome lands in _mensagem: OK, or the error text
 * from the reply or the exception.
 */
using System;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using Newtonsoft.Json;
using Licencas.Cliente.Api.Models;


namespace Licencas.Cliente.Api.Service
{

    public class HealthService
    {
        private readonly UtilitarioService _utilitarioService;
        public string _mensagem;
        public JwtResponse _jwtResponse;
        private AuthService _jwtService;
        public HealthService(UtilitarioService utilitarioService, AuthService jwtService)
        {
            _utilitarioService = utilitarioService;
            _jwtService = jwtService;
        }
        public void Exec()
        {
            // Must run before the header is built, because access_token is read from
            // _jwtService._jwtResponse.
            AutenticarJwt(Constantes.Smart);

            ConexaoDBService cdbS = _utilitarioService._iconexaoDB;
            GrProComService grProComService = new GrProComService(cdbS);
            GrProCom grProComModel = grProComService.ObterConfiguracaoPorProduto(Constantes.Smart, Constantes.ambiente);
            var subKeyHeader = "Px-Subscription-Key";
            var endpoint = grProComModel.gr_pro_com_url + "/health";
            var requestDados = new Dictionary<string, string>();
            requestDados.Add(subKeyHeader, grProComModel.gr_pro_com_sub_key);
            requestDados.Add("Authorization", "Bearer " + _jwtService._jwtResponse.access_token);
            var result = _utilitarioService.requisicao(endpoint, "GET",
                "application/json", "*/*", "", requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    _mensagem = "OK";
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
        /// Creates an AuthService when none was injected and authenticates only if the current
        /// token is no longer valid, so repeated calls reuse one token.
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
    }
}
