/*
 * Shared xUnit fixture for the "Servicos" collection. Its constructor rewrites appsettings.json to
 * target the licencas_teste database and the local ServidorLicencas app, resets the tables, and
 * starts that app and the client API. It then waits until the API's scheduled jobs have each fired
 * and gone idle, pauses that scheduler, and starts a second scheduler for tests. Tests trigger
 * single jobs with Executar, inspect the database with Linhas and Sql, and read what the
 * ServidorLicencas app received with Recebidos. Test parallelisation is disabled for the assembly
 * because the config file and all this state are shared.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Licencas.Cliente.Api;
using Licencas.Cliente.Api.Models;
using Licencas.Cliente.Api.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Licencas.Cliente.Api.Tests
{
    [CollectionDefinition("Servicos")]
    public class ColecaoServicos : ICollectionFixture<Ambiente> { }

    // O serviço como o README o sobe, contra o banco licencas_teste (ODBC) e o substituto dos servidores remotos.
    public class Ambiente : IDisposable
    {
        public static readonly string[] Jobs = { "VerificarVersaoCliente", "VerificarInformacoesCliente", "VerificarPendenciaSyncRelease", "VerificarCallBack", "VerificarColetaErr" };
        public const string Cliente = "CLIENTE-0001";
        public const string UrlSubstituto = "http://127.0.0.1:5091";
        public const string UrlFalso = "http://127.0.0.1:5092";
        public readonly string PastaDados = Path.Combine(Path.GetTempPath(), "licencas-testes-" + Guid.NewGuid().ToString("N"));
        public readonly MultiConexao Conexao;
        public readonly ConexaoDBService Banco;
        public readonly IScheduler AgendadorServico;
        public readonly HttpClient Http;
        private readonly WebApplication _substituto;
        private readonly WebApplicationFactory<Program> _servico;
        private readonly IScheduler _agendadorTestes;

        public Ambiente()
        {
            // The file is rewritten before Constantes is first read here, because its fields load
            // appsettings.json only once.
            JObject config = LerConfig();
            config["MultiConexoes"][0]["dsn"] = "licencas_teste";
            config["MultiConexoes"][0]["database"] = "licencas_teste";
            config["DbSyncApiUrl"] = UrlSubstituto;
            config.Remove("TimerVerificarCallBack");
            GravarConfig(config);
            // Single throws unless the rewritten file lists exactly one connection.
            Conexao = Constantes.MultiConexoes.Single();
            Banco = new ConexaoDBService(Conexao);
            Limpar();

            Directory.CreateDirectory(Path.Combine(PastaDados, "clientes"));
            Directory.CreateDirectory(Path.Combine(PastaDados, "arquivos"));
            // Criar returns the app unstarted. Waiting on StartAsync blocks until it listens on
            // 5091, the port the rewritten config points at.
            _substituto = ServidorLicencas.Program.Criar(new[] { "--PastaDados=" + PastaDados, "--urls=" + UrlSubstituto });
            _substituto.StartAsync().Wait();

            // WebApplicationFactory builds the API host on first use, so CreateClient is what
            // starts the service and runs its QuartzStart.
            _servico = new WebApplicationFactory<Program>();
            Http = _servico.CreateClient();
            // Os jobs que o QuartzStart agenda disparam ao subir; quando todos rodaram, o agendador do serviço
            // fica parado para que cada teste dispare os seus.
            AgendadorServico = new StdSchedulerFactory().GetScheduler().Result;
            // Polls every 100 ms for at most 600 rounds, about 60 s. It stops early after three
            // consecutive polls in which every job's trigger has a previous fire time and nothing
            // is executing; quietos counts 1, 2, 3, and any busy poll resets it to 0.
            for (int i = 0, quietos = 0; i < 600 && quietos < 3; i++)
            {
                Thread.Sleep(100);
                // The trigger and group names built here must match those the service registers; a
                // missing trigger gives null and counts as not yet fired.
                bool dispararam = Jobs.All(j => AgendadorServico.GetTrigger(new TriggerKey("trigger" + j + "1", "grupo" + j)).Result?.GetPreviousFireTimeUtc() != null);
                quietos = dispararam && AgendadorServico.GetCurrentlyExecutingJobs().Result.Count == 0 ? quietos + 1 : 0;
            }
            // Standby stops further firing without removing the service's jobs or triggers.
            AgendadorServico.Standby().Wait();

            // A different instance name makes the factory build a separate scheduler, so jobs
            // triggered by tests run apart from the paused service one.
            _agendadorTestes = new StdSchedulerFactory(new NameValueCollection { { "quartz.scheduler.instanceName", "Testes" } }).GetScheduler().Result;
            _agendadorTestes.Start().Wait();
        }

        /// <summary>
        /// The copy next to the test binaries, which is the same path Constantes resolves
        /// appsettings.json against.
        /// </summary>
        public static string ArquivoConfig => Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        public static JObject LerConfig() => JObject.Parse(File.ReadAllText(ArquivoConfig));
        public static void GravarConfig(JObject config) => File.WriteAllText(ArquivoConfig, config.ToString());

        /// <summary>
        /// Sets one top-level key as a string. Only code that reads the file afterwards sees the
        /// change; values already loaded into Constantes keep their old values.
        /// </summary>
        public static void Configurar(string chave, string valor)
        {
            JObject config = LerConfig();
            config[chave] = valor;
            GravarConfig(config);
        }

        // Esvazia as tabelas e carrega o exemplo do substituto (cfg e gr_pro_com), apontado para a porta dos testes.
        public void Limpar()
        {
            foreach (string tabela in new[] { "gr_api_ses_mod", "gr_api_ses", "gr_int", "gr_mod", "gr_pro", "gr_obj", "err" })
            {
                Banco.Execute("delete from " + tabela);
            }
            string exemplo = File.ReadAllText(Path.Combine(Raiz, "stubs", "ServidorLicencas", "exemplo.sql"));
            // Splitting on every ; assumes no statement has a semicolon inside a literal. Blank
            // pieces, such as the one after the last ;, are skipped.
            foreach (string comando in exemplo.Split(';').Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                // Moves the script's URLs from port 5090 to 5091, where this fixture runs the
                // ServidorLicencas app.
                Banco.Execute(comando.Replace("127.0.0.1:5090", "127.0.0.1:5091"));
            }
        }

        public static string Raiz
        {
            get
            {
                DirectoryInfo pasta = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(pasta.FullName, "stubs"))) pasta = pasta.Parent;
                return pasta.FullName;
            }
        }

        /// <summary>
        /// Runs a non-query over a new ODBC connection, binding each value in turn to a positional
        /// ? placeholder. Unlike Banco.Execute, it can pass values as parameters.
        /// </summary>
        public void Sql(string sql, params object[] valores)
        {
            using (OdbcConnection conexao = new OdbcConnection("DSN=" + Conexao.dsn + ";UID=" + Conexao.userid + ";PWD=" + Conexao.logpass))
            using (OdbcCommand comando = new OdbcCommand(sql, conexao))
            {
                conexao.Open();
                foreach (object valor in valores) comando.Parameters.AddWithValue("?", valor);
                comando.ExecuteNonQuery();
            }
        }

        public DataRowCollection Linhas(string sql) => Banco.execConsultaDados(sql).Tables[0].Rows;

        /// <summary>
        /// Overwrites the JSON file for Cliente that the ServidorLicencas app reads on its license
        /// status route.
        /// </summary>
        public void EscreverCliente(object dados) => File.WriteAllText(Path.Combine(PastaDados, "clientes", Cliente + ".json"), JsonConvert.SerializeObject(dados));

        public const string Mensagem = "Licença bloqueada: procure o setor de cobrança.";

        /// <summary>
        /// Shaped like one entry of the client file's products array. Every product gets version
        /// 5.2, total 10, laboratory equipment COBAS and a single pt-BR message.
        /// </summary>
        public static object Produto(string codigo, string licenca, params string[] modulos)
        {
            return new
            {
                productId = codigo,
                versionId = "5.2",
                velvibexProductCode = codigo,
                total = 10,
                licenseType = licenca,
                modules = modulos.Select(m => new { moduleId = m, version = "5.2" }),
                laboratoryEquipments = new[] { "COBAS" },
                messages = new[] { new { language = Constantes.linguagemPortugues, message = Mensagem } }
            };
        }

        public string Descriptografar(DataRow linha, string coluna, string colunaLast)
        {
            return new EncryptDecryptService().Descriptografar(linha[coluna].ToString(), linha[colunaLast].ToString());
        }

        public string[] Recebidos(string rota)
        {
            string arquivo = Path.Combine(PastaDados, "recebidos.txt");
            // Each line starts with date, time and route, separated by spaces, so index 2 is the
            // route even when the JSON body contains spaces. A missing file gives an empty array.
            return File.Exists(arquivo) ? File.ReadAllLines(arquivo).Where(l => l.Split(' ')[2] == rota).ToArray() : new string[0];
        }

        // Dispara um job como o QuartzService o agenda e espera que termine.
        public void Executar<TJob>(string urlAutoCall = "", int contador = 1) where TJob : IJob
        {
            // The job data carries the connection as JSON, a counter and the auto-call URL, under
            // the same keys the jobs read.
            IJobDetail job = JobBuilder.Create<TJob>()
                .UsingJobData("conexao", JsonConvert.SerializeObject(Conexao))
                .UsingJobData("contador", contador)
                .UsingJobData("UrlAutoCall", urlAutoCall)
                .Build();
            _agendadorTestes.ScheduleJob(job, TriggerBuilder.Create().StartNow().Build()).Wait();
            // CheckExists turns false once the one-shot trigger has completed and Quartz deletes
            // the non-durable job. The wait is capped at 600 × 50 ms, about 30 s, after which the
            // method returns anyway.
            for (int i = 0; i < 600 && _agendadorTestes.CheckExists(job.Key).Result; i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            // Shutdown(true) waits for running test jobs to finish before the services they call
            // are stopped.
            _agendadorTestes.Shutdown(true).Wait();
            _servico.Dispose();
            _substituto.StopAsync().Wait();
            // Removes the temporary data folder, including recebidos.txt and the client files.
            Directory.Delete(PastaDados, true);
        }
    }

    // Um servidor HTTP que responde como o teste manda e guarda o caminho de cada pedido.
    public sealed class ServidorFalso : IDisposable
    {
        private readonly HttpListener _ouvinte = new HttpListener();
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Pedidos = new System.Collections.Concurrent.ConcurrentQueue<string>();

        /// <summary>
        /// Listens on UrlFalso and serves one request at a time. It records the path before calling
        /// responder, and closes each response after responder returns.
        /// </summary>
        public ServidorFalso(Action<HttpListenerContext> responder)
        {
            _ouvinte.Prefixes.Add(Ambiente.UrlFalso + "/");
            _ouvinte.Start();
            Task.Run(async () =>
            {
                while (_ouvinte.IsListening)
                {
                    HttpListenerContext ctx;
                    // Dispose closes the listener, which makes GetContextAsync throw; the catch
                    // turns that into the loop's exit.
                    try { ctx = await _ouvinte.GetContextAsync(); } catch { return; }
                    Pedidos.Enqueue(ctx.Request.Url.AbsolutePath);
                    responder(ctx);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => _ouvinte.Close();
    }
}
