/*
 * Defines an update payload: a query text, the connection details it runs against, and lists of
 * parameters and key columns. Each parameter or key carries a column name, a value, a type name
 * and an ordem position.
 */
using System.Collections.Generic;

namespace Licencas.Cliente.Api.Models
{
    #region UpdateService
    public class DtoUpdate
    {
        public string query { get; set; }
        public Conexao conexao { get; set; }
        public List<Parametro> parametros { get; set; }
        public List<Chave> chave { get; set; }
    }
    public class Conexao
    {
        public string usuario { get; set; }
        public string senha { get; set; }
        public string banco { get; set; }
        public string servidor { get; set; }
        public string dbms { get; set; }
        public string dsn { get; set; }
        public string pathLog { get; set; }
    }
    public class Chave
    {
        public string coluna { get; set; }
        public string valor { get; set; }
        public string tipo { get; set; }
        public int ordem { get; set; }
    }
    /// <summary>
    /// Unlike Chave, each parameter also carries a path string.
    /// </summary>
    public class Parametro
    {
        public string coluna { get; set; }
        public string valor { get; set; }
        public string tipo { get; set; }
        public string path { get; set; }
        public int ordem { get; set; }
    }
    #endregion
}
