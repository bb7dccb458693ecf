/*
 * Talks to the sync API configured as DbSyncApiUrl in appsettings.json and mirrors downloaded
 * components into the gr_obj table. Every remote call first gets a bearer token through
 * AutenticarJwt, which returns an empty string on failure. It then sends an HTTP request through
 * UtilitarioService.requisicao and checks whether element 0 of the returned array is "OK".
 * Download is the main path: it fetches a component, writes it under a down folder, checks its
 * SHA-256 against the value the server sent, then inserts or updates the gr_obj row and stores the
 * file as a binary parameter. RecuperaArquivoBanco goes the other way, writing every stored blob
 * back to disk, and the void methods leave their outcome in the public _mensagem field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Licencas.Cliente.Api.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Licencas.Cliente.Api.Service
{
    public class DbSyncService
    {
        private readonly UtilitarioService _utilitarioService;
        public string _mensagem;
        public string _jwtResponse;
        private AuthService _jwtService;
        private readonly ConexaoDBService _conexaoDBService;
        private readonly EncryptDecryptService _encryptDecryptService;
        public DbSyncService(UtilitarioService utilitarioService, AuthService jwtService,
            ConexaoDBService conexaoDBService, EncryptDecryptService encryptDecryptService)
        {
            _utilitarioService = utilitarioService;
            _jwtService = jwtService;
            _conexaoDBService = conexaoDBService;
            _encryptDecryptService = encryptDecryptService;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. d'agua
        /// becomes d''agua. Null stays null, which the string concatenation at the call sites turns
        /// into an empty literal.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Resolves nome inside pasta and throws for any result that leaves the folder. The folder
        /// is normalized with exactly one trailing separator, so the prefix test cannot match a
        /// sibling such as down2 when the folder is down. Example with folder /app/down: a.dll
        /// gives /app/down/a.dll and passes, while ../a.dll resolves to /app/a.dll, fails the
        /// prefix test and throws. The comparison ignores case.
        /// </summary>
        private static string CaminhoNaPasta(string pasta, string nome)
        {
            string baseCompleta = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string caminho = Path.GetFullPath(Path.Combine(baseCompleta, nome));
            if (!caminho.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Nome de arquivo inválido: " + nome);
            }
            return caminho;
        }

        /// <summary>
        /// Asks the API which version applies to the given id and clt_cod, which are concatenated
        /// into the query string without URL encoding. On success it returns the raw requisicao
        /// array, with element 1 holding the response body as text. When no token is obtained it
        /// returns the three-element array ERRO, message, empty string.
        /// </summary>
        public string[] ConsultarVersao(string velvibexId, string clt_cod)
        {
            string _jwtResponse = AutenticarJwt();
            if (_jwtResponse.Length == 0)
            {
                return new string[] { "ERRO", "Problemas na autenticação.", "" };
            }

            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var configuration = builder.Build();
            // The configuration is rebuilt on every call. If DbSyncApiUrl is absent, the indexer
            // returns null and ToString throws.
            var endpoint = configuration["DbSyncApiUrl"].ToString() + "/api/gerenciadorlicencas/consultar-versao?pixeonid=" + velvibexId + "&clt_cod=" + clt_cod;

            var requestDados = new Dictionary<string, string>();
            requestDados.Add("Authorization", "Bearer " + _jwtResponse);
            var result = _utilitarioService.requisicao(endpoint, "GET", "application/json", "*/*", "", requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    return result;

                }
                catch (Exception e5)
                {
                    result[1] = e5.Message;
                    return result;
                }
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Streams the file through SHA-256 and returns 64 lowercase hex characters, two per hash
        /// byte. Download compares this value with the server's value without regard to case.
        /// </summary>
        public string CalcularSHA256Arquivo(string caminhoArquivo)
        {
            using (FileStream fs = File.OpenRead(caminhoArquivo))
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(fs);

                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hashBytes)
                    {
                        sb.Append(b.ToString("x2")); // "x2" formata como hexadecimal
                    }

                    return sb.ToString();
                }
            }
        }
        /// <summary>
        /// Downloads one component and records it in gr_obj. It returns without setting _mensagem
        /// when no token is obtained. On a non-OK reply it sets _mensagem to the server's text, and
        /// on success to OK. A hash mismatch throws to the caller and leaves the written file in
        /// the down folder.
        /// </summary>
        public void Download(string pixeonid, string clt_cod, Componente item)
        {
            string _jwtResponse = AutenticarJwt();
            if (_jwtResponse.Length == 0)
            {
                return;
            }
            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var configuration = builder.Build();

            // Request body naming the component and its version plus the two client identifiers.
            GerenciadorLicencasDownload gerenciadorLicencasDownload = new GerenciadorLicencasDownload();
            gerenciadorLicencasDownload.nome = item.nome;
            gerenciadorLicencasDownload.pixeonid = pixeonid;
            gerenciadorLicencasDownload.clt_cod = clt_cod;
            gerenciadorLicencasDownload.versao = item.versao;
            var endpoint = configuration["DbSyncApiUrl"].ToString() + "/api/gerenciadorlicencas/v2/download";
            var requestDados = new Dictionary<string, string>();
            requestDados.Add("Authorization", "Bearer " + _jwtResponse);

            string[] result = _utilitarioService.requisicao(endpoint, "POST", "application/json",
                "*/*", _utilitarioService.Serializar(gerenciadorLicencasDownload), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                string dirDownCompleto = Path.Combine(AppContext.BaseDirectory, "down");
                bool isExists = System.IO.Directory.Exists(dirDownCompleto);
                if (!isExists)
                {
                    System.IO.Directory.CreateDirectory(dirDownCompleto);
                }
                // The file name comes from the component name, so CaminhoNaPasta is used to keep
                // the file inside the down folder.
                var arquivo = CaminhoNaPasta(dirDownCompleto, item.nome);
                // Latin-1 maps each character with a code from 0 to 255 to one byte of the same
                // value, so the written file holds the response text character for character as
                // bytes.
                var rF_getData = Encoding.Latin1.GetBytes(result[1]);
                System.IO.File.WriteAllBytes(arquivo, rF_getData);
                string shaCalculado = CalcularSHA256Arquivo(arquivo);
                // Element 3 of the reply is taken as the expected SHA-256. Both sides are
                // upper-cased before comparing, so hex case does not matter.
                string shaDownload = result[3].ToString();
                if (shaCalculado.ToUpper() != shaDownload.ToUpper())
                {
                    throw new Exception("O sha256 do " + item.nome.ToLower() + " baixado (" + shaDownload + ") ficou diferente do calculado (" + shaCalculado + ")");

                }
                // The version in an existing row decides below whether to insert, update or change
                // nothing.
                DataRow dr0 = _conexaoDBService.execConsulta("select gr_obj_v from gr_obj where gr_obj_nome='" + EscaparSql(item.nome) + "'");
                string sql = "";
                // strData, the base64 of ObterDiaMes, is stored in gr_obj_last and is also mixed
                // into the key hash, so both uses must come from this one call.
                string strData = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());
                // The key input is the lower-cased name, then the version, path, strData and the
                // file content as Latin-1 text with NUL characters removed. GerarSha5 hashes it
                // into gr_obj_key.
                string textoHash = item.nome.ToLower() + item.versao + item.path + strData + Encoding.Latin1.GetString(rF_getData).Replace("\0", "");
                string hash = _encryptDecryptService.GerarSha5(textoHash);
                // Placeholder for the binary parameter in the dialect of the connection. A type of
                // exactly ODBC (after upper-casing) uses ?, any type containing ORACLE uses :blob,
                // and every other type keeps @blob.
                string blob = "@blob";
                if (_conexaoDBService._tipoBanco.ToUpper().Equals("ODBC"))
                {
                    blob = "?";
                }
                if (_conexaoDBService._tipoBanco.ToUpper().Contains("ORACLE"))
                {
                    blob = blob.Replace("@", ":");
                }
                // No row, or a row with an empty version, counts as a new component. The metadata
                // row is inserted first because the binary update that follows finds its row by
                // gr_obj_nome. The file content is then passed by path as a binary parameter, and
                // the local file is deleted afterwards.
                if (dr0 == null || dr0["gr_obj_v"].ToString().Length == 0)
                {
                    sql = "insert into gr_obj (gr_obj_nome, gr_obj_v, gr_obj_path, gr_obj_key, gr_obj_last, gr_obj_sha256) values ('" + EscaparSql(item.nome) + "', '" + EscaparSql(item.versao) + "', '" + EscaparSql(item.path) + "', '" + hash + "', '" + strData + "', '" + EscaparSql(shaDownload.ToUpper()) + "')";
                    _conexaoDBService.Execute(sql);
                    DtoUpdate dtoUpdate = new DtoUpdate();
                    dtoUpdate.query = "update gr_obj set gr_obj_obj=" + blob + " where gr_obj_nome='" + EscaparSql(item.nome) + "'";
                    dtoUpdate.chave = new List<Chave>();
                    dtoUpdate.parametros = new List<Parametro>();
                    dtoUpdate.parametros.Add(new Parametro() { coluna = blob, ordem = 1, path = arquivo, tipo = "binary", valor = "" });
                    _conexaoDBService.getInstacia().ExecuteUpdate(dtoUpdate);
                    System.IO.File.Delete(arquivo);
                }
                else
                {
                    // string.Equals(object) is true only when the cell holds a string with
                    // identical characters, so any difference, including case, triggers the
                    // update. An equal version writes nothing and leaves the downloaded file in
                    // place.
                    if (!item.versao.Equals(dr0["gr_obj_v"]))
                    {
                        sql = "update gr_obj set gr_obj_v='" + EscaparSql(item.versao) + "', gr_obj_path='" + EscaparSql(item.path) + "', gr_obj_key='" + hash + "', gr_obj_last='" + strData + "', gr_obj_sha256 = '" + EscaparSql(shaDownload.ToUpper()) + "' where gr_obj_nome='" + EscaparSql(item.nome) + "'";
                        _conexaoDBService.Execute(sql);
                        DtoUpdate dtoUpdate = new DtoUpdate();
                        dtoUpdate.query = "update gr_obj set gr_obj_obj=" + blob + " where gr_obj_nome='" + EscaparSql(item.nome) + "'";
                        dtoUpdate.chave = new List<Chave>();
                        dtoUpdate.parametros = new List<Parametro>();
                        dtoUpdate.parametros.Add(new Parametro() { coluna = blob, ordem = 1, path = arquivo, tipo = "binary", valor = "" });
                        _conexaoDBService.getInstacia().ExecuteUpdate(dtoUpdate);
                        System.IO.File.Delete(arquivo);
                    }
                }
                _mensagem = "OK";
                return;
            }
            else
            {
                _mensagem = result[1].ToString();
                return;
            }
        }

        /// <summary>
        /// Delegates to AuthService.AutenticarJwtDbSync and returns its token only when that
        /// service reports OK. Otherwise it returns an empty string, which every caller in this
        /// class treats as an authentication failure.
        /// </summary>
        public string AutenticarJwt()
        {

            _jwtService.AutenticarJwtDbSync();
            if (_jwtService._mensagem.Equals("OK"))
            {
                return _jwtService._jwtDbSyncResponse;
            }
            return "";

        }
        /// <summary>
        /// Writes every gr_obj blob to a downbanco folder under the application base directory, one
        /// file per gr_obj_nome. Any failure stops the remaining rows and leaves the exception
        /// message in _mensagem; examples are a NULL blob failing the byte[] cast or a name
        /// rejected by CaminhoNaPasta. Success leaves _mensagem unchanged.
        /// </summary>
        public void RecuperaArquivoBanco()
        {

            try
            {
                var dtG = _conexaoDBService.execConsultaDados("select gr_obj_nome, gr_obj_obj from gr_obj");
                string dirDownCompleto = Path.Combine(AppContext.BaseDirectory, "downbanco");
                bool isExists = System.IO.Directory.Exists(dirDownCompleto);
                if (!isExists)
                {
                    System.IO.Directory.CreateDirectory(dirDownCompleto);
                }
                foreach (DataRow dr in dtG.Tables[0].Rows)
                {
                    var arquivo = CaminhoNaPasta(dirDownCompleto, dr["gr_obj_nome"].ToString());
                    var rF_getData = (byte[])dr["gr_obj_obj"];
                    System.IO.File.WriteAllBytes(arquivo, rF_getData);
                }
            }
            catch (System.Exception e3)
            {
                _mensagem = e3.Message;

            }


        }


        /// <summary>
        /// Posts an error report to the coletar-err endpoint. It returns true only when a token was
        /// obtained and the reply status is OK.
        /// </summary>
        public bool EnviarRegErro(ErrClientApiRequest request)
        {
            string _jwtResponse = AutenticarJwt();
            if (_jwtResponse.Length == 0)
            {
                return false;
            }

            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var configuration = builder.Build();
            var endpoint = configuration["DbSyncApiUrl"].ToString() + "/api/gerenciadorlicencas/coletar-err";

            var requestDados = new Dictionary<string, string>();
            requestDados.Add("Authorization", "Bearer " + _jwtResponse);
            var result = _utilitarioService.requisicao(endpoint, "POST", "application/json", "*/*", _utilitarioService.Serializar(request), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    return true;

                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the id and status as a JSON body to the status endpoint. It returns true only when
        /// a token was obtained and the reply is OK.
        /// </summary>
        public bool AtualizarStatusClienteVelvibexId(string velvibexId, string status)
        {
            string _jwtResponse = AutenticarJwt();
            if (_jwtResponse.Length == 0)
            {
                return false;
            }
            AtualizarStatusClienteVelvibexIdRequest request = new AtualizarStatusClienteVelvibexIdRequest();
            request.pixeonid = velvibexId;
            request.status = status;
            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            var configuration = builder.Build();
            var endpoint = configuration["DbSyncApiUrl"].ToString() + "/api/gerenciadorlicencas/atualizar-status-pixeonid";

            var requestDados = new Dictionary<string, string>();
            requestDados.Add("Authorization", "Bearer " + _jwtResponse);
            var result = _utilitarioService.requisicao(endpoint, "POST", "application/json", "*/*", _utilitarioService.Serializar(request), requestDados);
            if (result[0].ToUpper().Equals("OK"))
            {
                try
                {
                    Console.WriteLine(result[1].ToString());
                    return true;

                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
