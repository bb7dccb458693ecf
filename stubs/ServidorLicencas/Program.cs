// Substituto (stand-in) dos dois servidores remotos que o serviço chama e que não podem ser tidos aqui:
// o servidor de licenças (rotas /api/v1/...) e o servidor de atualização (rotas /api/gerenciadorlicencas/...).
// Serve só o que o serviço chama e responde a partir da pasta de dados dada pela configuração PastaDados:
//   clientes/{velvibexId}.json  nextCommunicationDays e products de cada cliente
//   componentes.json            {"componente":[{nome, versao, path}]}
//   arquivos/{nome}             o arquivo de cada componente
//   recebidos.txt               cada requisição recebida, uma por linha (também no console)
// Como servidor de licenças, sempre recusa: todo status que dá é BLOCKED.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServidorLicencas
{
    public class Program
    {
        private const string Recusa = "BLOCKED";
        private static readonly object travaRecebidos = new object();

        public static void Main(string[] args)
        {
            Criar(args).Run();
        }

        public static WebApplication Criar(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            string pasta = Path.GetFullPath(app.Configuration["PastaDados"] ?? "dados");
            ConcurrentDictionary<string, bool> tokensLicenca = new ConcurrentDictionary<string, bool>();
            ConcurrentDictionary<string, bool> tokensAtualizacao = new ConcurrentDictionary<string, bool>();

            #region Servidor de licenças
            app.MapPost("/api/v1/auth/token", async (HttpContext ctx) =>
            {
                IFormCollection form = await ctx.Request.ReadFormAsync();
                if (form["grant_type"] != "client_credentials" || string.IsNullOrEmpty(form["client_id"]))
                {
                    return Results.Unauthorized();
                }
                string token = NovoToken(tokensLicenca);
                return Json(new JObject { ["access_token"] = token, ["expires_in"] = 300, ["token_type"] = "Bearer" });
            });

            app.MapGet("/api/v1/license/status/{velvibexId}", (HttpContext ctx, string velvibexId) =>
            {
                if (!Autorizado(ctx, tokensLicenca)) return Results.Unauthorized();
                string arquivo = Path.Combine(pasta, "clientes", velvibexId + ".json");
                if (Path.GetFileName(velvibexId) != velvibexId || !File.Exists(arquivo)) return Results.NotFound();
                JObject cliente = JObject.Parse(File.ReadAllText(arquivo));
                return Json(new JObject
                {
                    ["velvibexId"] = velvibexId,
                    ["status"] = Recusa,
                    ["nextCommunicationDays"] = cliente["nextCommunicationDays"],
                    ["products"] = cliente["products"] ?? new JArray()
                });
            });

            app.MapPost("/api/v1/license/sync", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensLicenca)) return Results.Unauthorized();
                await Registrar(ctx, pasta, "sync");
                return Json(new JObject { ["status"] = Recusa, ["overflowLock"] = true });
            });

            app.MapPost("/api/v1/license/release", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensLicenca)) return Results.Unauthorized();
                JObject corpo = await Registrar(ctx, pasta, "release");
                return Json(new JObject { ["correlationId"] = corpo["correlationId"] });
            });

            app.MapPost("/api/v1/settings/callback", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensLicenca)) return Results.Unauthorized();
                await Registrar(ctx, pasta, "callback");
                return Json(new JObject { ["id"] = Guid.NewGuid().ToString(), ["status"] = "CREATED" });
            });
            #endregion

            #region Servidor de atualização
            app.MapPost("/api/gerenciadorlicencas/autenticar", async (HttpContext ctx) =>
            {
                JObject corpo = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                if (string.IsNullOrEmpty((string)corpo["nome"]) || string.IsNullOrEmpty((string)corpo["senha"]))
                {
                    return Results.Unauthorized();
                }
                return Results.Text(NovoToken(tokensAtualizacao));
            });

            app.MapGet("/api/gerenciadorlicencas/consultar-versao", (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensAtualizacao)) return Results.Unauthorized();
                return Json(Componentes(pasta));
            });

            app.MapPost("/api/gerenciadorlicencas/v2/download", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensAtualizacao)) return Results.Unauthorized();
                JObject pedido = await Registrar(ctx, pasta, "download");
                string nome = (string)pedido["nome"];
                bool listado = Componentes(pasta)["componente"].Any(c => (string)c["nome"] == nome && (string)c["versao"] == (string)pedido["versao"]);
                string arquivo = Path.Combine(pasta, "arquivos", nome ?? "");
                if (!listado || Path.GetFileName(nome) != nome || !File.Exists(arquivo)) return Results.NotFound();
                byte[] bytes = File.ReadAllBytes(arquivo);
                ctx.Response.Headers["X-SHA256-Hash"] = Convert.ToHexStringLower(SHA256.HashData(bytes));
                return Results.Bytes(bytes, "application/octet-stream");
            });

            app.MapPost("/api/gerenciadorlicencas/coletar-err", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensAtualizacao)) return Results.Unauthorized();
                await Registrar(ctx, pasta, "coletar-err");
                return Results.Ok();
            });

            app.MapPost("/api/gerenciadorlicencas/atualizar-status-pixeonid", async (HttpContext ctx) =>
            {
                if (!Autorizado(ctx, tokensAtualizacao)) return Results.Unauthorized();
                await Registrar(ctx, pasta, "atualizar-status-pixeonid");
                return Results.Ok();
            });
            #endregion

            app.Map("{**caminho}", () => Results.StatusCode(403));
            return app;
        }

        private static string NovoToken(ConcurrentDictionary<string, bool> tokens)
        {
            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
            tokens[token] = true;
            return token;
        }

        private static bool Autorizado(HttpContext ctx, ConcurrentDictionary<string, bool> tokens)
        {
            string autorizacao = ctx.Request.Headers["Authorization"].ToString();
            return autorizacao.StartsWith("Bearer ") && tokens.ContainsKey(autorizacao.Substring(7).Trim());
        }

        private static JObject Componentes(string pasta)
        {
            string arquivo = Path.Combine(pasta, "componentes.json");
            return File.Exists(arquivo) ? JObject.Parse(File.ReadAllText(arquivo)) : new JObject { ["componente"] = new JArray() };
        }

        private static IResult Json(JObject objeto)
        {
            return Results.Text(objeto.ToString(Formatting.None), "application/json; charset=utf-8");
        }

        // Escreve a requisição recebida no console e em recebidos.txt, e a devolve lida.
        private static async Task<JObject> Registrar(HttpContext ctx, string pasta, string rota)
        {
            JObject corpo = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            string linha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + rota + " " + corpo.ToString(Formatting.None);
            lock (travaRecebidos)
            {
                Console.WriteLine(linha);
                Directory.CreateDirectory(pasta);
                File.AppendAllText(Path.Combine(pasta, "recebidos.txt"), linha + Environment.NewLine);
            }
            return corpo;
        }
    }
}
