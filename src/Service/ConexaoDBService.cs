/*
 * Wraps ADO.NET access for one configured connection. It picks ODBC, Oracle or SQL Server from
 * tipoBanco and builds the connection string once. Every query or update opens its own connection
 * and disposes it before returning, so no connection is held between calls. Queries return
 * disconnected DataSets, and updates run as non-query commands with optional parameters bound in a
 * defined order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Licencas.Cliente.Api.Models;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;

namespace Licencas.Cliente.Api.Service
{
    public class ConexaoDBService
    {
        public string _tipoBanco;
        private readonly DbProviderFactory _fabrica;
        private readonly string _stringConexao;

        public ConexaoDBService(MultiConexao multiConexao)
        {
            // A null tipoBanco becomes empty and falls through to SQL Server, as does any value
            // that is neither ODBC nor contains ORACLE. Both tests are case-insensitive, but ODBC
            // must match exactly while ORACLE only needs to appear; for example, "oracle11"
            // selects Oracle.
            _tipoBanco = multiConexao.tipoBanco ?? "";
            if (_tipoBanco.ToUpper().Equals("ODBC"))
            {
                _fabrica = OdbcFactory.Instance;
                _stringConexao = "DSN=" + multiConexao.dsn + ";UID=" + multiConexao.userid + ";PWD=" + multiConexao.logpass;
            }
            else if (_tipoBanco.ToUpper().Contains("ORACLE"))
            {
                _fabrica = OracleClientFactory.Instance;
                _stringConexao = "Data Source=" + multiConexao.serverName + ";User Id=" + multiConexao.userid + ";Password=" + multiConexao.logpass;
            }
            else
            {
                _fabrica = SqlClientFactory.Instance;
                _stringConexao = "Server=" + multiConexao.serverName + ";Database=" + multiConexao.database + ";User Id=" + multiConexao.userid + ";Password=" + multiConexao.logpass + ";TrustServerCertificate=True";
            }
        }

        private DbConnection AbrirConexao()
        {
            DbConnection conexao = _fabrica.CreateConnection();
            conexao.ConnectionString = _stringConexao;
            // Callers receive an already open connection and must dispose it; both callers in this
            // class wrap it in using.
            conexao.Open();
            return conexao;
        }

        public DataRow execConsulta(string sql)
        {
            // Only the first table and its first row are used. An empty result gives null instead
            // of throwing, and ObterCfg depends on that.
            DataTable tabela = execConsultaDados(sql).Tables[0];
            return tabela.Rows.Count == 0 ? null : tabela.Rows[0];
        }

        public DataSet execConsultaDados(string sql)
        {
            using (DbConnection conexao = AbrirConexao())
            using (DbCommand comando = conexao.CreateCommand())
            using (DbDataAdapter adaptador = _fabrica.CreateDataAdapter())
            {
                comando.CommandText = sql;
                adaptador.SelectCommand = comando;
                DataSet dataSet = new DataSet();
                // Fill loads every result set into the DataSet, which stays readable after the
                // connection is disposed at the end of the using block.
                adaptador.Fill(dataSet);
                return dataSet;
            }
        }

        public int Execute(string sql)
        {
            // Convenience path with no parameters; ExecuteUpdate replaces the null list with an
            // empty one.
            return ExecuteUpdate(new DtoUpdate() { query = sql });
        }

        public ConexaoDBService getInstacia()
        {
            return this;
        }

        public int ExecuteUpdate(DtoUpdate dtoUpdate)
        {
            using (DbConnection conexao = AbrirConexao())
            using (DbCommand comando = conexao.CreateCommand())
            {
                comando.CommandText = dtoUpdate.query;
                // Parameters are added in ordem order, not list order. This matters for providers
                // such as ODBC that bind ? placeholders by position.
                foreach (Parametro parametro in (dtoUpdate.parametros ?? new List<Parametro>()).OrderBy(p => p.ordem))
                {
                    DbParameter dbParametro = comando.CreateParameter();
                    dbParametro.ParameterName = parametro.coluna;
                    // For "binary", the value is the whole file at path, read at this moment. A
                    // missing or unreadable file throws before the command runs.
                    if (parametro.tipo == "binary")
                    {
                        dbParametro.DbType = DbType.Binary;
                        dbParametro.Value = File.ReadAllBytes(parametro.path);
                    }
                    else
                    {
                        dbParametro.Value = parametro.valor;
                    }
                    comando.Parameters.Add(dbParametro);
                }
                // Returns the affected row count as reported by the provider.
                return comando.ExecuteNonQuery();
            }
        }
    }
}
