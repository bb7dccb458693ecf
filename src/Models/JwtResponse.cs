/*
 * Holds a name, password and role triple, and the fields of an OAuth-style token response.
 */
using System;
using Newtonsoft.Json;

namespace Licencas.Cliente.Api.Models
{

    #region JWT.io
    public class JwtDbSync
    {
        public JwtDbSync() { }
        public JwtDbSync(string nome, string senha, string role)
        {
            this.nome = nome;
            this.senha = senha;
            this.role = role;
        }
        public string nome { get; set; }
        public string senha { get; set; }
        public string role { get; set; }
    }
    public class JwtResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public int refresh_expires_in { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// Maps the hyphenated JSON key, which is not a valid C# identifier, onto notbeforepolicy.
        /// </summary>
        [JsonProperty("not-before-policy")]
        public int notbeforepolicy { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// Has no counterpart among the token fields above. It stays at DateTime's default unless
        /// the caller sets it.
        /// </summary>
        public DateTime dataCriacao { get; set; }
    }
    #endregion
}
