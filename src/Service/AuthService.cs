/*
 * Obtains bearer tokens from two remote services and keeps them in public fields for callers to
 * read. The first is an OAuth client-credentials token from the licence server, configured per
 * product from a database row. The second comes from the update server's authenticate route, using
 * credentials from appsettings.json. Both methods report their outcome in _mensagem: "OK" on
 * success, or the error text otherwise. On failure the previous token is left in place.
 * TokenValido lets callers reuse the licence token until its lifetime has passed.
 */
using System;
using System.Collections.Generic;
using Licencas.Cliente.Api.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Licencas.Cliente.Api.Service
{
    public class AuthService
    {
        private readonly UtilitarioService _utilitarioService;
        /// <summary>
        /// Stays null until the first successful AutenticarJwt. Its dataCriacao is stamped locally,
        /// not taken from the response.
        /// </summary>
        public JwtResponse _jwtResponse;
        public string _jwtDbSyncResponse;
        public string _mensagem;

        public AuthService(UtilitarioService utilitarioService)
        {
            _utilitarioService = utilitarioService;
        }

        public bool TokenValido()
        {
            // A token counts as valid only while its creation time plus expires_in seconds is
            // still ahead of the local clock. For example, a token created at 10:00:00 with
            // expires_in 300 stops being valid at 10:05:00.
            return _jwtResponse != null && _jwtResponse.access_token != null
                && _jwtResponse.dataCriacao.AddSeconds(_jwtResponse.expires_in) > DateTime.Now;
        }

        public void AutenticarJwt(string produto)
        {
            GrProComService grProComService = new GrProComService(_utilitarioService._iconexaoDB);
            // This row supplies the base URL, auth path, client id, secret, scope and subscription
            // key. If null is returned, the field accesses below throw NullReferenceException.
            GrProCom grProCom = grProComService.ObterConfiguracaoPorProduto(produto, Constantes.ambiente);
            // Form-encoded body. Each value is percent-escaped, so characters such as & or =
            // inside the secret cannot split the fields.
            string parametros = "grant_type=client_credentials" +
                "&client_id=" + Uri.EscapeDataString(grProCom.gr_pro_com_client_id) +
                "&client_secret=" + Uri.EscapeDataString(grProCom.gr_pro_com_secret) +
                "&scope=" + Uri.EscapeDataString(grProCom.gr_pro_com_scope);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Px-Subscription-Key", grProCom.gr_pro_com_sub_key);
            string[] result = _utilitarioService.requisicao(grProCom.gr_pro_com_url + grProCom.gr_pro_com_url_auth, "POST",
                "application/x-www-form-urlencoded", "*/*", parametros, headers);
            // The code reads [0] as a status word, compared case-insensitively with OK, and [1] as
            // either the response body or the error text.
            if (result[0].ToUpper().Equals("OK"))
            {
                _jwtResponse = JsonConvert.DeserializeObject<JwtResponse>(result[1]);
                // Stamped after deserialising, so TokenValido measures expiry from the moment the
                // response was handled.
                _jwtResponse.dataCriacao = DateTime.Now;
                _mensagem = "OK";
            }
            else
            {
                _mensagem = result[1];
            }
        }

        public void AutenticarJwtDbSync()
        {
            // Reads appsettings.json afresh on every call, so changes to credentials or the URL
            // take effect without a restart, unlike the static values in Constantes.
            IConfigurationRoot configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            JwtDbSync jwtDbSync = new JwtDbSync(configuration["DbSyncUsuario"], configuration["DbSyncSenha"], configuration["DbSyncRole"]);
            string[] result = _utilitarioService.requisicao(configuration["DbSyncApiUrl"] + "/api/gerenciadorlicencas/autenticar", "POST",
                "application/json", "*/*", _utilitarioService.Serializar(jwtDbSync), new Dictionary<string, string>());
            if (result[0].ToUpper().Equals("OK"))
            {
                // The response body is kept verbatim as the token; it is not parsed as JSON.
                _jwtDbSyncResponse = result[1];
                _mensagem = "OK";
            }
            else
            {
                _mensagem = result[1];
            }
        }
    }
}
