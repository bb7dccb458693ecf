/*
 * Shared helpers for HTTP calls, JSON serialization, INI reading and small formatting tasks.
 * requisicao sends a request with the caller's headers and folds every outcome into a four-slot
 * string array instead of throwing. It passes that array to SalvarJson, which logs it only when a
 * constant flag is set. GetIniValue reads through IniReader and, when the result is blank, queries
 * the database through the ConexaoDBService given to the constructor. IniReader parses a whole
 * file once in its constructor into case-insensitive dictionaries that its GetValue overloads then
 * query.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Licencas.Cliente.Api.Conversao;
using Newtonsoft.Json;
using BribeMex.Util;

namespace Licencas.Cliente.Api.Service
{
    public class UtilitarioService
    {
        /// <summary>
        /// This is only set by the second constructor. With the parameterless one it stays null,
        /// and GetIniValue's database fallback would then throw a NullReferenceException.
        /// </summary>
        public readonly ConexaoDBService _iconexaoDB;
        private readonly LogService _logLogService;
        private string VelvibexId = "";

        public UtilitarioService()
        {
            VelvibexId = "";
            _logLogService = new LogService();
        }
        public UtilitarioService(ConexaoDBService iconexaoDB)
        {
            VelvibexId = "";
            _iconexaoDB = iconexaoDB;
            _logLogService = new LogService();
        }

        /// <summary>
        /// Returns the field when it is non-empty; otherwise it reads the configured id through a
        /// new CfgService on the stored connection. Both constructors leave the field empty and
        /// nothing in the class assigns it later, so each call reads the configuration.
        /// </summary>
        public string GetVelvibexId()
        {
            if (VelvibexId.Equals(""))
            {
                CfgService cfgService = new CfgService(_iconexaoDB);
                return cfgService.ObterCfg().cfg_pixeonid;
            }
            else
            {
                return VelvibexId;
            }
        }
        /// <summary>
        /// A string argument is serialized as a JSON string literal, not parsed: abc becomes the
        /// quoted, escaped text "abc". Pass an object to the other overload to get its members
        /// written out.
        /// </summary>
        public string Serializar(string conteudo)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None
            };
            string retorno = JsonConvert.SerializeObject(conteudo, Newtonsoft.Json.Formatting.Indented, settings);
            return retorno;
        }
        public string Serializar(object conteudo)
        {
            // Members that are null or hold their type's default (0, false) are left out of the
            // output, so the receiver sees them as absent rather than as zero or false.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None
            };
            string retorno = JsonConvert.SerializeObject(conteudo, Newtonsoft.Json.Formatting.Indented, settings);
            return retorno;
        }

        public object DeserializeObject(string conteudo)
        {
            // Without a target type, JSON objects and arrays come back as JObject and JArray token
            // trees rather than typed objects.
            return JsonConvert.DeserializeObject(conteudo);
        }
        /// <summary>
        /// Request failures never throw out of this method. Slot 0 is "ok" or "error". Slot 1 holds
        /// the response body or the exception message. Slot 2 holds the HTTP status code as text,
        /// or "500" when none was received. Slot 3 holds the X-SHA256-Hash response header and is
        /// filled only on success.
        /// </summary>
        public string[] requisicao(string url, string method, string contentType, string accept, string parametros, Dictionary<string, string> headers)
        {
            // Pre-filled with empty strings, so slots a path does not set, such as the hash on
            // errors, read as "" rather than null.
            string[] XmlRetorno = new string[] { "", "", "", "" };

            try
            {
                // força uso do TLS 1.2 a fim de evitar erro de falha de 
                // segurança na conexão: "Could not create SSL/TLS secure channel"
                try
                {
                    // ServicePointManager is process-wide, so this also sets the protocol for
                    // every later HttpWebRequest in the process. A failure to set it is ignored
                    // and the request still proceeds.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                catch (Exception)
                {
                }

                // criando o objeto que irá se conectar
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(url);

                // atribui método a ser utilizado na conexão
                Request.Method = method;

                // atribui o tipo de dado que será enviado ou e recebido
                Request.Accept = accept;

                // atribui o tipo de codigo que será utilizado na conexão
                Request.ContentType = contentType;

                // Gzip-compressed responses are unpacked before the body is read below.
                Request.AutomaticDecompression = DecompressionMethods.GZip;

                // pega as chaves cabeçaloas
                foreach (var header in headers)
                {
                    // Each dictionary entry becomes a request header. An exception while adding
                    // one lands in the generic catch and yields "error" with status "500".
                    Request.Headers.Add(header.Key, header.Value);
                }

                // se ouver parametros então codifica-os em bytes
                if (!string.IsNullOrEmpty(parametros))
                {
                    // codifica string para envio
                    var dados = Encoding.UTF8.GetBytes(parametros);
                    // atribui tamanho do dados dos parametros
                    Request.ContentLength = dados.Length;

                    // escreve os parametros para serem enviados
                    using (var stream = Request.GetRequestStream())
                    {
                        // envia os dados 
                        stream.Write(dados, 0, dados.Length);
                    }
                }

                // busca a resposta da comunicação
                HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();

                // carrega a resposta da solicitação
                using (Response)
                {
                    // cria os objetos para leitura do Stream
                    using (Stream dataStream = Response.GetResponseStream())
                    using (var reader = new StreamReader(dataStream, Encoding.Latin1, false))
                    {
                        // busca a resposta da conexão em um texto
                        XmlRetorno[0] = "ok";
                        // Success bodies are decoded as Latin-1, so UTF-8 text such as "ç" arrives
                        // as two characters. Error bodies below use the StreamReader default
                        // instead.
                        XmlRetorno[1] = reader.ReadToEnd();
                        // Error statuses (4xx, 5xx) make GetResponse raise WebException, so they
                        // are handled in the catch below, not here.
                        XmlRetorno[2] = ((int)Response.StatusCode).ToString();
                        // An absent header gives an empty string, keeping slot 3 non-null.
                        XmlRetorno[3] = (Response.Headers["X-SHA256-Hash"] == null ? "" : Response.Headers["X-SHA256-Hash"]);
                    }
                }

                // The success path is logged the same way as each failure path before returning.
                SalvarJson(url + " - " + method, XmlRetorno);

                // retorna o conteudo do texto do Stream
                return XmlRetorno;
            }
            catch (WebException WebEx)
            {
                // cria um manipulador de resposta uma vez que a mesma retornou um status 500 ou outro

                using (WebResponse response = WebEx.Response)
                {
                    var httpResponse = (HttpWebResponse)response;

                    // HTTP error replies carry the server's response. Timeouts and connection
                    // failures leave WebEx.Response null and fall through to the message-only
                    // result below.
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            // busca a resposta da conexão em um texto
                            XmlRetorno[0] = "error";
                            // The server's error body is returned in slot 1, so the caller can log
                            // what the server said.
                            XmlRetorno[1] = reader.ReadToEnd();
                            XmlRetorno[2] = httpResponse == null ? "500" : ((int)httpResponse.StatusCode).ToString();

                            SalvarJson(url + " - " + method, XmlRetorno);

                            // retorna o conteudo do texto do Stream
                            return XmlRetorno;
                        }
                    }
                    // Reached with no response object: the status is reported as "500" even though
                    // no HTTP status was received.
                    XmlRetorno[0] = "error";
                    XmlRetorno[1] = WebEx.Message;
                    XmlRetorno[2] = "500";

                    SalvarJson(url + " - " + method, XmlRetorno);
                    return XmlRetorno;

                }
            }
            catch (Exception Ex)
            {
                // Any other exception, for example a malformed URL from WebRequest.Create, is
                // folded into the same error shape with status "500".
                XmlRetorno[0] = "error";
                XmlRetorno[1] = Ex.Message;
                XmlRetorno[2] = "500";

                SalvarJson(url + " - " + method, XmlRetorno);

                return XmlRetorno;
            }
        }
        /// <summary>
        /// Looks up ini_cod under section ini_ing_cod in the file at path and, if that is blank,
        /// asks the ini table for the same pair. The file lookup already returns defaultValue when
        /// the section or key is missing. So with a non-blank default, the database is consulted
        /// only when the key exists with an empty value.
        /// </summary>
        public string GetIniValue(string path, string ini_ing_cod, string ini_cod, string defaultValue)
        {

            IniReader objIni = new IniReader(path);
            string ini_valor = "";

            if (objIni != null)
            {
                // The argument order differs from this method's: IniReader.GetValue takes the key
                // first, then the section.
                ini_valor = objIni.GetValue(ini_cod, ini_ing_cod, defaultValue);
            }

            if (ini_valor == null || ini_valor.Trim().Length == 0)
            {
                // Single quotes in either code are doubled, so a value like d'agua stays inside
                // the SQL literal.
                string sqlIni = "select ini_valor from ini where ini_ing_cod = '" + (ini_ing_cod ?? "").Replace("'", "''") + "' and ini_cod = '" + (ini_cod ?? "").Replace("'", "''") + "'";
                var resultIni = _iconexaoDB.execConsulta(sqlIni);
                ini_valor = resultIni["ini_valor"].ToString().Trim();
            }

            // Whitespace-only results count as empty, so "  " from either source falls back to
            // defaultValue.
            if (ini_valor.Trim().Length != 0)
            {
                return ini_valor;
            }
            return defaultValue;
        }
        /// <summary>
        /// Writes only slots 0 to 2 of a requisicao result; the hash in slot 3 is not logged.
        /// Nothing is written unless Constantes.SalvarJson is exactly "S", compared
        /// case-sensitively.
        /// </summary>
        public void SalvarJson(string tipo, string[] dados)
        {
            if (Licencas.Cliente.Api.Constantes.SalvarJson.Equals("S"))
            {
                _logLogService.LogArquivoLocal("Salvando JSON comunicacao - url_metodo: " + tipo, " status: " + dados[0] + " " + Environment.NewLine
                  + " mensagem: " + dados[1] + " " + Environment.NewLine +
                  " statuscode: " + dados[2], "");

            }
        }
        public string ObterDiaMes()
        {
            // Day, then month, each zero-padded to two digits: 5 March gives "0503" and 21
            // November gives "2111".
            return DateTime.Now.Day.ToString().PadLeft(2, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0');
        }
        /// <summary>
        /// The writer is flushed but not disposed, so the MemoryStream stays open. The position is
        /// rewound to 0 so a reader starts at the first byte. The caller owns the returned stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream, Encoding.Default);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// Builds a flat key-to-value map with no section handling. Each line is split at every
        /// '='; the first piece is the key and the rest are rejoined with '=', so "url=a=b" gives
        /// key "url" and value "a=b". Lines without '=' map to "", and section headers become keys
        /// too. For duplicate keys, GroupBy with Last keeps the final line's value. Keys and values
        /// are not trimmed.
        /// </summary>
        public Dictionary<string, string> ReadIniFile(string fileName)
        {
            return File.ReadLines(fileName).Select(s => s.Split('='))
            .Select(s => new {
               key = s[0],
                value = string.Join("=",s.Select((o, n) => new { o, n }).Where(o => o.n > 0).Select(o => o.o))
            })
            .GroupBy(o => o.key).ToDictionary(o => o.Key, o => o.Last().value);
        }
    }
    public class IniReader
    {
        /// <summary>
        /// Maps each section name to its key/value dictionary, with both levels compared
        /// case-insensitively under the invariant culture.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

        public IniReader()
        {

        }
        public IniReader(string file)
        {
            string content = string.Empty;
            Latin1Encoding ENCODING = new Latin1Encoding();
            // A blank Constantes.collationIni reads with File.ReadAllText's default UTF-8
            // detection; any other value reads through Latin1Encoding.
            if (Constantes.collationIni.Trim().Equals(""))
            {
                content = System.IO.File.ReadAllText(file);
            }
            else
            {
                content = System.IO.File.ReadAllText(file, ENCODING);
            }
           


            var section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Lines before the first [section] header land in this unnamed section, which
            // GetSections leaves out.
            ini[""] = section;

            // Splitting on "\n" and then trimming each line also strips the "\r" of CRLF files;
            // blank lines are dropped.
            foreach (var line in content.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()))
            {
                // Only lines starting with ';' are comments; lines starting with '#' are kept as
                // data.
                if (line.StartsWith(";"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    // The name is the text between the first character and the last ']', so
                    // "[Banco]" gives "Banco". A repeated header replaces the earlier section's
                    // dictionary instead of merging into it.
                    ini[line.Substring(1, line.LastIndexOf("]") - 1)] = section;
                    continue;
                }

                int index = line.IndexOf("=");
                if (index == -1)
                {
                    // A bare key with no '=' is stored with an empty value, which GetIniValue
                    // treats as blank.
                    section[line] = "";
                    continue;
                }

                // Splits at the first '=', so values may contain '='. Text around it is not
                // trimmed, so "a = b" gives key "a " and value " b". A repeated key overwrites the
                // earlier value.
                section[line.Substring(0, index)] = line.Substring(index + 1);
            }
        }


        public string GetValue(string key)
        {
            return GetValue(key, "", "");
        }

        public string GetValue(string key, string section)
        {
            return GetValue(key, section, "");
        }

        public string GetValue(string key, string section, string @default)
        {
            if (!ini.ContainsKey(section))
            {
                return @default;
            }

            if (!ini[section].ContainsKey(key))
            {
                return @default;
            }

            return ini[section][key];
        }

        public string[] GetKeys(string section)
        {
            if (!ini.ContainsKey(section))
            {
                return new string[0];
            }

            return ini[section].Keys.ToArray();
        }

        public string[] GetSections()
        {
            // The unnamed leading section is excluded.
            return ini.Keys.Where(t => t != "").ToArray();
        }
    }
   
}
