/*
 * Describes one database connection target. The controller iterates over a list of these, building
 * a separate service chain for each one.
 */
namespace Licencas.Cliente.Api.Models
{
    public class MultiConexao
    {
        public MultiConexao() { }
        #region Apontamentos para banco de dados
        public string serverName { get; set; }
        public string userid { get; set; }
        public string logpass { get; set; }
        public string elogpass { get; set; }
        public string database { get; set; }
        public string dbms { get; set; }
        public string dsn { get; set; }
        public string tipoBanco { get; set; }
        public string tipoBancoODBC { get; set; }
        #endregion

        /// <summary>
        /// Builds a readable summary that leaves both password fields out. For server "srv",
        /// database "db", DBMS "x" and user "u", the result is "Server:srv, Database: db, DBMS: x,
        /// User: u".
        /// </summary>
        public string RecuperarConcatenado()
        {
            return "Server:" + serverName + ", Database: " + database + ", DBMS: " + dbms + ", User: " + userid;
        }
    }
}
