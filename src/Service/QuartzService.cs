/*
 * Reads timer intervals from appsettings.json, starts a Quartz scheduler and, for each entry in
 * Constantes.MultiConexoes, registers five repeating jobs whose job data carries that connection
 * serialized to JSON and a 1-based counter. Each job rebuilds the connection and its service chain
 * from that data when it fires, works against the database and remote services, and writes to a
 * LogService keyed by the counter, catching and logging its own exceptions. Later connections get
 * intervals 60 seconds longer per position, and registration pauses 30 seconds between
 * connections. After the loop one more job issues an HTTP GET to a configured URL. The
 * error-collection job writes its last-run timestamp back into appsettings.json under a
 * per-counter key, so each run only reads error rows newer than the previous successful one.
 */
using Quartz.Impl;
using Quartz;
using Licencas.Cliente.Api.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Quartz.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Licencas.Cliente.Api.Service
{
    /// <summary>
    /// Holds no state; all configuration reading and job registration happen inside Exec.
    /// </summary>
    public class QuartzService
    {
        public QuartzService() { }
        /// <summary>
        /// Control returns to the caller at the first await, while the remaining registrations
        /// carry on in the background; with the 30 second pause per connection, registering every
        /// job takes roughly 30 seconds times the number of connections.
        /// </summary>
        public async void Exec()
        {
            // Configuration is read once here, so intervals are fixed when the jobs are scheduled;
            // timestamps that VerificarColetaErr later writes to the file do not change them.
            var configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json")
            .Build();

            // A missing key becomes an empty string so the parsing below can fall back to a
            // default instead of handling null.
            string sTimerVerificarVersaoCliente = configuration["TimerVerificarVersaoCliente"] ?? "";
            string sTimerVerificarInformacoesCliente = configuration["TimerVerificarInformacoesCliente"] ?? "";
            string sTimerVerificarPendenciaSyncRelease = configuration["TimerVerificarPendenciaSyncRelease"] ?? "";
            string sTimerVerificarCallBack = configuration["TimerVerificarCallBack"] ?? "";
            string sTimerColetaErr = configuration["TimerColetaErr"] ?? "";
            string sTimerAutoChamar = configuration["TimerAutoChamar"] ?? "";
            string sUrlAutoCall = configuration["UrlAutoCall"] ?? "";

            // Intervals are in seconds: an empty value gives 86400 (one day) here, 43200 (12
            // hours) for client information and 10800 (3 hours) for pending sync; a non-empty
            // value that is not an integer makes int.Parse throw before any job is scheduled.
            int timerVerificarVersaoCliente = sTimerVerificarVersaoCliente.Length == 0 ? 86400 : int.Parse(sTimerVerificarVersaoCliente);
            int timerVerificarInformacoesCliente = sTimerVerificarInformacoesCliente.Length == 0 ? 43200 : int.Parse(sTimerVerificarInformacoesCliente);
            int timerVerificarPendenciaSyncRelease = sTimerVerificarPendenciaSyncRelease.Length == 0 ? 10800 : int.Parse(sTimerVerificarPendenciaSyncRelease);
            int timerVerificarCallBack = sTimerVerificarCallBack.Length == 0 ? 86400 : int.Parse(sTimerVerificarCallBack);
            int timerColetaErr = sTimerColetaErr.Length == 0 ? 86400 : int.Parse(sTimerColetaErr);
            // Defaults to 300 seconds (5 minutes); this interval gets no per-connection offset.
            int timerAutoChamar = sTimerAutoChamar.Length == 0 ? 300 : int.Parse(sTimerAutoChamar);

            // Routes Quartz's own log messages to ConsoleLogProvider below, which prints Info
            // level and above.
            LogProvider.SetCurrentLogProvider(new ConsoleLogProvider());
            // Each entry in this list gets its own independent set of five jobs.
            var listaMultiConexao = Constantes.MultiConexoes;
            // Grab the Scheduler instance from the Factory
            StdSchedulerFactory factory = new StdSchedulerFactory();

            var scheduler = await factory.GetScheduler();

            // The scheduler begins firing triggers only after 20 seconds, so jobs registered with
            // StartNow in the meantime do not run before then.
            await scheduler.StartDelayed(TimeSpan.FromSeconds(20));

            // The counter keeps job and trigger identities unique across connections; Quartz
            // rejects a second job with the same name and group. Jobs also use it to pick their
            // LogService and, in VerificarColetaErr, their timestamp key.
            int contador = 1;
            // Extra seconds added to every interval: 0 for the first connection, 60 for the
            // second, 120 for the third. With the default 86400, the third connection's jobs
            // repeat every 86520 seconds.
            int somaTempo = 0;
            foreach (var itemW in listaMultiConexao)
            {

                // The connection travels to the jobs as a JSON string in the job data, and every
                // job deserializes it back into a MultiConexao when it runs.
                string conexao = JsonConvert.SerializeObject(itemW);

                // For the second connection this yields the identity jobVerificarVersaoCliente2 in
                // group grupoVerificarVersaoCliente; all five jobs follow the same
                // name-plus-counter pattern.
                IJobDetail jobVerificarVersaoCliente = JobBuilder.Create<VerificarVersaoCliente>()
                   .WithIdentity("jobVerificarVersaoCliente" + contador.ToString(), "grupoVerificarVersaoCliente")
                   .UsingJobData("conexao", conexao)
                   .UsingJobData("contador", contador)
                   .Build();

                // StartNow with RepeatForever gives a first run as soon as the scheduler is
                // firing, then one run every interval plus offset for as long as the process
                // lives.
                ITrigger triggerVerificarVersaoCliente = TriggerBuilder.Create()
                    .WithIdentity("triggerVerificarVersaoCliente" + contador.ToString(), "grupoVerificarVersaoCliente")
                      .StartNow()
                    .WithSimpleSchedule(x => x
                      .WithIntervalInSeconds(timerVerificarVersaoCliente + somaTempo)
                      .RepeatForever())
                    .Build();

                IJobDetail jobVerificarInformacoesCliente = JobBuilder.Create<VerificarInformacoesCliente>()
                    .WithIdentity("jobVerificarInformacoesCliente" + contador.ToString(), "grupoVerificarInformacoesCliente")
                    .UsingJobData("conexao", conexao)
                    .UsingJobData("contador", contador)
                    .Build();

                ITrigger triggerVerificarInformacoesCliente = TriggerBuilder.Create()
                    .WithIdentity("triggerVerificarInformacoesCliente" + contador.ToString(), "grupoVerificarInformacoesCliente")
                    .StartNow()
                    .WithSimpleSchedule(x => x
                      .WithIntervalInSeconds(timerVerificarInformacoesCliente + somaTempo)
                      .RepeatForever())
                    .Build();

                IJobDetail jobVerificarPendenciaSyncRelease = JobBuilder.Create<VerificarPendenciaSyncRelease>()
                    .WithIdentity("jobVerificarPendenciaSyncRelease" + contador.ToString(), "grupoVerificarPendenciaSyncRelease")
                    .UsingJobData("conexao", conexao)
                    .UsingJobData("contador", contador)
                    .Build();

                ITrigger triggerVerificarPendenciaSyncRelease = TriggerBuilder.Create()
                    .WithIdentity("triggerVerificarPendenciaSyncRelease" + contador.ToString(), "grupoVerificarPendenciaSyncRelease")
                    .StartNow()
                    .WithSimpleSchedule(x => x
                      .WithIntervalInSeconds(timerVerificarPendenciaSyncRelease + somaTempo)
                      .RepeatForever())
                    .Build();

                IJobDetail jobVerificarCallBack = JobBuilder.Create<VerificarCallBack>()
                    .WithIdentity("jobVerificarCallBack" + contador.ToString(), "grupoVerificarCallBack")
                    .UsingJobData("conexao", conexao)
                    .UsingJobData("contador", contador)
                    .Build();

                ITrigger triggerVerificarCallBack = TriggerBuilder.Create()
                    .WithIdentity("triggerVerificarCallBack" + contador.ToString(), "grupoVerificarCallBack")
                    .StartNow()
                    .WithSimpleSchedule(x => x
                      .WithIntervalInSeconds(timerVerificarCallBack + somaTempo)
                      .RepeatForever())
                    .Build();

                IJobDetail jobVerificarColetaErr = JobBuilder.Create<VerificarColetaErr>()
                    .WithIdentity("jobVerificarColetaErr" + contador.ToString(), "grupoVerificarColetaErr")
                    .UsingJobData("conexao", conexao)
                    .UsingJobData("contador", contador)
                    .Build();

                ITrigger triggerVerificarColetaErr = TriggerBuilder.Create()
                    .WithIdentity("triggerVerificarColetaErr" + contador.ToString(), "grupoVerificarColetaErr")
                    .StartNow()
                    .WithSimpleSchedule(x => x
                      .WithIntervalInSeconds(timerColetaErr + somaTempo)
                      .RepeatForever())
                    .Build();

                // A job is only known to the scheduler once its ScheduleJob call completes; the
                // five registrations are awaited one after another for this connection.
                await scheduler.ScheduleJob(jobVerificarCallBack, triggerVerificarCallBack);
                await scheduler.ScheduleJob(jobVerificarVersaoCliente, triggerVerificarVersaoCliente);
                await scheduler.ScheduleJob(jobVerificarInformacoesCliente, triggerVerificarInformacoesCliente);
                await scheduler.ScheduleJob(jobVerificarPendenciaSyncRelease, triggerVerificarPendenciaSyncRelease);
                await scheduler.ScheduleJob(jobVerificarColetaErr, triggerVerificarColetaErr);

                // Delays the next connection's registration, so its StartNow triggers first fire
                // about 30 seconds after this connection's, on top of the 60 second interval
                // offset.
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(30));
                contador = contador + 1;
                somaTempo = somaTempo + 60;
            }

            // A single job for the whole process, so its identity is fixed and its counter is 0;
            // an unset UrlAutoCall reaches the job as an empty string.
            IJobDetail jobAutoChamar = JobBuilder.Create<AutoChamar>()
                   .WithIdentity("jobAutoChamar", "grupoAutoChamar")
                   .UsingJobData("UrlAutoCall", sUrlAutoCall)
                   .UsingJobData("contador", 0)
                   .Build();

            ITrigger triggerAutoChamar = TriggerBuilder.Create()
                .WithIdentity("triggerAutoChamar", "grupoAutoChamar")
                  .StartNow()
                .WithSimpleSchedule(x => x
                  .WithIntervalInSeconds(timerAutoChamar) 
                  .RepeatForever())
                .Build();

            await scheduler.ScheduleJob(jobAutoChamar, triggerAutoChamar);
        }
    }

    /// <summary>
    /// Prints Quartz log messages to the console with a local time stamp; it keeps no mapped or
    /// nested logging context.
    /// </summary>
    public class ConsoleLogProvider : ILogProvider
    {
        public Logger GetLogger(string name)
        {
            // Quartz may call the delegate with a null message function to ask whether a level is
            // enabled; returning true for every call reports all levels as enabled, while only
            // Info and above with a message are printed.
            return (level, func, exception, parameters) =>
            {
                if (level >= Quartz.Logging.LogLevel.Info && func != null)
                {
                    // The built message is passed as a composite format string, so the parameters
                    // fill placeholders such as {0} in it.
                    Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] [" + level + "] " + func(), parameters);
                }
                return true;
            };
        }

        /// <summary>
        /// No mapped context is kept; null is returned in place of a disposable scope, and the same
        /// holds for the nested context below.
        /// </summary>
        public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
        {
            return null;
        }

        public IDisposable OpenNestedContext(string message)
        {
            return null;
        }
    }

    /// <summary>
    /// Asks the remote side which component versions the client should have, checks each against
    /// the gr_obj table and downloads those missing locally.
    /// </summary>
    public class VerificarVersaoCliente : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sconexao = dataMap.GetString("conexao");
            int icontador = dataMap.GetInt("contador");
            // Logger creation, deserialization and the start message run before the try block, so
            // the catch at the end covers only the work that follows them.
            LogService log = new LogService(icontador);
            MultiConexao conexao = JsonConvert.DeserializeObject<MultiConexao>(sconexao);
            string concatenado = conexao.RecuperarConcatenado();
            log.LogArquivoLocal("Iniciando Processo atualização arquivos conexoes. ", "Ini_lista_Conexoes", concatenado);
            try
            {
                // A fresh service chain is built on every run: the connection feeds
                // UtilitarioService, which feeds AuthService, and all of them feed DbSyncService.
                ConexaoDBService conexaoDBService = new ConexaoDBService(conexao);
                UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                AuthService authService = new AuthService(utilitarioService);
                EncryptDecryptService encDecrypt = new EncryptDecryptService();
                DbSyncService dbSyncService = new DbSyncService(utilitarioService, authService, conexaoDBService, encDecrypt);
                CfgService cfgService = new CfgService(conexaoDBService);
                // The Cfg row read from this connection's database supplies the two identifiers
                // sent with the version query and with each download.
                Cfg cfg = cfgService.ObterCfg();

                var velvibexId = cfg.cfg_pixeonid;
                var cltCod = cfg.cfg_clt_cod_mw20.ToString();

                // The result is indexed as an array: element 0 is a status compared
                // case-insensitively with "OK" and element 1 is a JSON body; a non-OK status or an
                // empty body ends the run with no success message.
                var retorno = dbSyncService.ConsultarVersao(velvibexId, cltCod);
                if (!retorno[0].ToUpper().Equals("OK"))
                {
                    return;
                }
                if (retorno[1].Length <= 0)
                {
                    return;
                }
                // The body is parsed into Componentes, whose componente list drives the
                // per-component check below.
                Componentes objComponentes = Newtonsoft.Json.JsonConvert.DeserializeObject<Componentes>(retorno[1]);

                foreach (Componente objCom in objComponentes.componente)
                {
                    // Each component has its own try, so a failed lookup or download is logged and
                    // the remaining components are still processed.
                    try
                    {
                        // Looks for a gr_obj row with this exact name and version; null values are
                        // treated as empty and single quotes are doubled so they stay inside the
                        // SQL literal, for example a'b becomes a''b.
                        var query = "select gr_obj_v from gr_obj where gr_obj_nome='" + (objCom.nome ?? "").Replace("'", "''") + "' and gr_obj_v='" + (objCom.versao ?? "").Replace("'", "''") + "'";
                        DataRow dataRow = conexaoDBService.execConsulta(query);
                        // A download happens when no row comes back or its version column is
                        // empty; the third log argument records which of the two cases applied.
                        if (dataRow == null || dataRow["gr_obj_v"].ToString().Length == 0)
                        {
                            log.LogArquivoLocal("Baixando arquivo " + objCom.nome + " versão " + objCom.versao + " ", concatenado,
                                dataRow == null ? "Registro não encontrado" : "Registro encontrado");
                            dbSyncService.Download(velvibexId, cltCod, objCom);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.LogArquivoLocal("Erro Processo atualização arquivos down. ", concatenado + " - " + ex.Message, "");
                    }
                }
                // Logged even when some components failed, since those failures were already
                // caught inside the loop.
                log.LogArquivoLocal("Sucesso Processo atualização arquivos. ", "Sucesso - " + concatenado, "");
            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro Processo atualização arquivos[0]. ", concatenado + " - " + ex.Message + " - " + ex.StackTrace, "");
            }
        }
    }

    /// <summary>
    /// Refreshes this connection's client status through LicenceService on every run.
    /// </summary>
    public class VerificarInformacoesCliente : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sconexao = dataMap.GetString("conexao");
            int icontador = dataMap.GetInt("contador");
            LogService log = new LogService(icontador);
            MultiConexao conexao = JsonConvert.DeserializeObject<MultiConexao>(sconexao);
            string concatenado = conexao.RecuperarConcatenado();
            log.LogArquivoLocal("Iniciando Processo verificar informacoes de cliente conexoes. ", "Ini_lista_Conexoes", concatenado);

            try
            {
                ConexaoDBService conexaoDBService = new ConexaoDBService(conexao);
                UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                AuthService authService = new AuthService(utilitarioService);
                LicenceService licenceService = new LicenceService(utilitarioService, authService, conexaoDBService);
                // The counter is set before Status is called, so the service works with this
                // connection's numbering.
                licenceService.contador = icontador;
                licenceService.Status("");
                log.LogArquivoLocal("Sucesso obter de produto, módulo, interface. ", "Sucesso - " + concatenado, "");

            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro obter de produto, módulo, interface. ", "Erro - " + concatenado + " - " + ex.Message + " - " + ex.StackTrace, "");
            }
        }
    }

    /// <summary>
    /// Sends unsynchronized session events (gr_api_ses_sincronizada = 'N') through LicenceService,
    /// oldest first, each as either a Sync or a Release.
    /// </summary>
    public class VerificarPendenciaSyncRelease : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sconexao = dataMap.GetString("conexao");
            int icontador = dataMap.GetInt("contador");

            MultiConexao conexao = JsonConvert.DeserializeObject<MultiConexao>(sconexao);
            string concatenado = conexao.RecuperarConcatenado();
            LogService log = new LogService(icontador);
            try
            {
                log.LogArquivoLocal("Laço Processo Sync Release sincronizar. ", concatenado, "");
                ConexaoDBService conexaoDBService = new ConexaoDBService(conexao);
                UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                AuthService authService = new AuthService(utilitarioService);
                LicenceService licenceService = new LicenceService(utilitarioService, authService, conexaoDBService);
                licenceService.contador = icontador;
                GrProComService grProComService = new GrProComService(conexaoDBService);
                // Product configuration is fetched once per run for the product constant and
                // environment, and the same object is passed with every row.
                GrProCom grProCom = grProComService.ObterConfiguracaoPorProduto(Licencas.Cliente.Api.Constantes.Smart, Licencas.Cliente.Api.Constantes.ambiente);
                // The inner joins give one row per session module, so a session with several
                // modules appears several times and is handed to Sync or Release once per row;
                // ordering by registration date processes older events first.
                string query = "select gr_mod_gr_pro_id, gr_pro_nome, gr_mod_id, gr_mod_nome, gr_api_ses_mod_versao, gr_api_ses.gr_api_ses_id gr_api_ses_id, gr_api_ses_correlationid, gr_api_ses_pixeonid, gr_api_ses_host, gr_api_ses_identifier, gr_api_ses_login, gr_api_ses_network_login, gr_api_ses_gr_pro_id, gr_api_ses_pro_versao,\tgr_api_ses_data_registro, gr_api_ses_acao, gr_api_ses_sincronizada from gr_api_ses inner join gr_api_ses_mod on gr_api_ses_mod.gr_api_ses_id = gr_api_ses.gr_api_ses_id inner join gr_pro on gr_pro.gr_pro_id = gr_api_ses.gr_api_ses_gr_pro_id inner join gr_mod on gr_mod.gr_mod_id = gr_api_ses_mod.gr_api_ses_mod_gr_mod_id where gr_api_ses_sincronizada = 'N'  order by gr_api_ses_data_registro";
                DataSet dataSetPendenciaSync = conexaoDBService.execConsultaDados(query);
                // A null result skips the loop; otherwise the first table is read and an empty
                // table also skips the loop.
                if (dataSetPendenciaSync != null && dataSetPendenciaSync.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataSetPendenciaSync.Tables[0].Rows)
                    {
                        try
                        {
                            int sessaoId = int.Parse(dataRow["gr_api_ses_id"].ToString());
                            string acaoEvento = dataRow["gr_api_ses_acao"].ToString();
                            // Only an action of exactly "L" goes to Sync; every other value,
                            // including an empty one, goes to Release.
                            if (acaoEvento.Equals("L"))
                            {
                                Sync sync = new Sync(dataRow);
                                licenceService.Sync(sync, sessaoId, grProCom);
                            }
                            else
                            {
                                Release release = new Release(dataRow);
                                licenceService.Release(release, sessaoId, grProCom);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and the loop moves on to the next row.
                            log.LogArquivoLocal("Erro ao sincronizar informações de login. ", concatenado + " - " + ex.Message, "");
                        }
                    }
                    log.LogArquivoLocal("Sucesso ao sincronizar informações de login. ", "Sucesso - " + concatenado, "");
                    // Status is refreshed only in runs that found at least one pending row.
                    licenceService.Status("");
                }
            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro ao sincronizar informações de login[0]. ", concatenado + " - " + ex.Message + " - " + ex.StackTrace, "");
            }
        }
    }

    /// <summary>
    /// Runs the callback service for two product constants in sequence on one connection and log;
    /// an exception in the first call skips the second and is logged as an error.
    /// </summary>
    public class VerificarCallBack : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sconexao = dataMap.GetString("conexao");
            int icontador = dataMap.GetInt("contador");

            MultiConexao conexao = JsonConvert.DeserializeObject<MultiConexao>(sconexao);
            string concatenado = conexao.RecuperarConcatenado();
            LogService log = new LogService(icontador);
            try
            {
                log.LogArquivoLocal("Laço Processo informar CallBack. ", concatenado, "");
                ConexaoDBService conexaoDBService = new ConexaoDBService(conexao);
                VerificarCallBackService verificarCallBackService = new VerificarCallBackService(conexaoDBService, log);
                verificarCallBackService.Execute(Licencas.Cliente.Api.Constantes.Smart);
                verificarCallBackService.Execute(Licencas.Cliente.Api.Constantes.Teleconsulta);

                log.LogArquivoLocal("Sucesso Processo informar CallBack. ", "Sucesso - " + concatenado, "");
            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro Processo informar CallBack. ", "Erro - " + concatenado + " - " + ex.Message + " - " + ex.StackTrace, "");
            }

        }
    }

    /// <summary>
    /// Collects err rows newer than the last recorded run, sends each through DbSyncService and
    /// stores a new timestamp in appsettings.json for this counter.
    /// </summary>
    public class VerificarColetaErr : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sconexao = dataMap.GetString("conexao");
            int icontador = dataMap.GetInt("contador");

            MultiConexao conexao = JsonConvert.DeserializeObject<MultiConexao>(sconexao);
            string concatenado = conexao.RecuperarConcatenado();
            LogService log = new LogService(icontador);
            try
            {
                log.LogArquivoLocal("Iniciando Processo de coleta de err. ", "Ini", "");
                var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .Build();

                // The per-counter key is read first and the shared key is the fallback; the
                // per-counter key exists only after this job has written it once below.
                var ultimaExecucaoTimerColetaErr = (configuration["UltimaExecucaoTimerColetaErr" + icontador] ?? configuration["UltimaExecucaoTimerColetaErr"]).ToString();
                // The run's start time is the candidate new timestamp; a configured value that is
                // present but empty also makes it the lower bound, so that run selects only rows
                // stamped after it starts.
                DateTime data = DateTime.Now;
                DateTime dataUltimaExecucao = data;
                if (ultimaExecucaoTimerColetaErr.Length > 0)
                {
                    dataUltimaExecucao = DateTime.Parse(ultimaExecucaoTimerColetaErr);
                }

                // Any failure in this block resets the candidate timestamp to the previous one, so
                // the same time window is queried again on the next run.
                try
                {
                    log.LogArquivoLocal("Laço Processo de coleta de err. ", concatenado, "");
                    ConexaoDBService conexaoDBService = new ConexaoDBService(conexao);
                    UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                    AuthService authService = new AuthService(utilitarioService);
                    CfgService cfgService = new CfgService(conexaoDBService);
                    EncryptDecryptService encDecrypt = new EncryptDecryptService();
                    DbSyncService dbSyncService = new DbSyncService(utilitarioService, authService, conexaoDBService, encDecrypt);
                    Cfg cfg = cfgService.ObterCfg();
                    int cltCod = cfg.cfg_clt_cod_mw20;
                    string pixeonid = cfg.cfg_pixeonid;
                    // The bound is written with millisecond precision; for Oracle, selected when
                    // the database type contains "ORA" in any case or the ODBC type is exactly
                    // "ORACLE", it is wrapped in TO_TIMESTAMP with a matching format mask.
                    string dataQuery = "'" + dataUltimaExecucao.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
                    if (conexaoDBService._tipoBanco.ToUpper().Contains("ORA")||conexao.tipoBancoODBC=="ORACLE")
                    {
                        dataQuery = "TO_TIMESTAMP('" + dataUltimaExecucao.ToString("yyyy-MM-dd HH:mm:ss.fff") + "', 'YYYY-MM-DD HH24:MI:SS.FF3')";
                    }
                    // The comparison is strict, so a row stamped exactly at the previous bound is
                    // not read again.
                    string queryColetErr = "select err_seq, err_numero, err_mensagem, err_dthr, err_aplic, " +
                        "err_usr_smart, err_computador, err_versao, err_msg_longa from err where err_dthr > " + dataQuery;
                    var dataSetPendenciaSync = conexaoDBService.execConsultaDados(queryColetErr);
                    List<ErrClientApiRequest> lstErrClientApiRequest = new List<ErrClientApiRequest>();
                    if (dataSetPendenciaSync != null && dataSetPendenciaSync.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in dataSetPendenciaSync.Tables[0].Rows)
                        {
                            try
                            {
                                // A row that fails to convert is logged and left out, and it does
                                // not hold the timestamp back.
                                lstErrClientApiRequest.Add(new ErrClientApiRequest()
                                {
                                    err_seq = int.Parse(dataRow["err_seq"].ToString()),
                                    err_numero = int.Parse(dataRow["err_numero"].ToString()),
                                    err_aplic = dataRow["err_aplic"].ToString(),
                                    err_computador = dataRow["err_computador"].ToString(),
                                    err_dthr = DateTime.Parse(dataRow["err_dthr"].ToString()),
                                    err_mensagem = dataRow["err_mensagem"].ToString(),
                                    err_msg_longa = dataRow["err_msg_longa"].ToString(),
                                    err_usr_smart = dataRow["err_usr_smart"].ToString(),
                                    err_versao = dataRow["err_versao"].ToString(),
                                    err_pixeonid = pixeonid,
                                    err_clt_cod = cltCod
                                });

                            }
                            catch (Exception ex)
                            {
                                log.LogArquivoLocal("Erro no processo de coleta de err(3). ", concatenado + " - " + ex.Message + " - Seq: " + dataRow["err_seq"].ToString() + " - VelvibexId: " + pixeonid, "");
                            }
                        }
                    }
                    foreach (var erroItem in lstErrClientApiRequest)
                    {
                        try
                        {
                            // A false result or an exception for any row keeps the previous
                            // timestamp, so the whole window, including rows already sent, is
                            // queried again: with a bound of 10:00 and a run at 11:00 in which one
                            // of three sends fails, the bound stays 10:00 and all three are sent
                            // again.
                            if (!dbSyncService.EnviarRegErro(erroItem))
                            {
                                data = dataUltimaExecucao;
                            }
                        }
                        catch (Exception ex)
                        {
                            data = dataUltimaExecucao;
                            log.LogArquivoLocal("Erro no process de coleta de err(2). ", concatenado + " - " + ex.Message + " - Seq: " + erroItem.err_seq.ToString() + " - VelvibexId: " + erroItem.err_pixeonid, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    data = dataUltimaExecucao;
                    log.LogArquivoLocal("Erro no process de coleta de err(4). ", concatenado + " - " + ex.Message + " - " + ex.StackTrace, "");
                }
                // Either the run's start time or, after any failure, the previous bound; this
                // value is what gets persisted.
                dataUltimaExecucao = data;
                // The file is read from the application's base directory, parsed as a JObject,
                // updated under one key and written back indented, with all other keys kept.
                var filePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

                // Read the file contents
                string json = File.ReadAllText(filePath);

                // Deserialize JSON into a JObject
                var jsonObj = JsonConvert.DeserializeObject<JObject>(json);
                // Update the value
                jsonObj["UltimaExecucaoTimerColetaErr" + icontador] = dataUltimaExecucao.ToString("yyyy-MM-dd HH:mm:ss.fff");

                // Serialize back to JSON and save
                var outputJson = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                // A failed write is tried once more; if the second attempt also throws, the outer
                // catch logs it and the timestamp is not saved.
                try
                {
                    File.WriteAllText(filePath, outputJson);
                }
                catch (Exception)
                {
                    File.WriteAllText(filePath, outputJson);
                }

                log.LogArquivoLocal("Sucesso no processo de coleta de err. ", "Sucesso", "");
            }
            catch (Exception ex)
            {
                log.LogArquivoLocal("Erro no process de coleta de err(1). ", concatenado + " - " + ex.Message, "");
            }
        }
    }

    /// <summary>
    /// Issues a GET to the configured URL on every trigger and logs either the response body or the
    /// status code.
    /// </summary>
    public class AutoChamar : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            JobDataMap dataMap = context.JobDetail.JobDataMap;
            string sUrlAutoCall = dataMap.GetString("UrlAutoCall");
            int icontador = dataMap.GetInt("contador");
            string responseBody = "";
            // Logs under counter 0, the same value this job was registered with.
            LogService logService = new LogService(0);
            try
            {
                using HttpClient client = new HttpClient();
                logService.LogArquivoLocal("Processo AutoCall.", "", "");
                using HttpResponseMessage response = await client.GetAsync(sUrlAutoCall);

                // A non-success status does not throw here; it is written to the console and
                // logged as an error instead.
                if (response.IsSuccessStatusCode)
                {
                    responseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine(responseBody);
                    logService.LogArquivoLocal("Sucesso Processo AutoCall.", "Sucesso: " + responseBody, "");
                }
                else
                {
                    Console.WriteLine($"Erro na requisição: {response.StatusCode}");
                    logService.LogArquivoLocal("Erro  Processo AutoCall.", "Erro: " + response.StatusCode.ToString(), "");
                }
            }

            catch (Exception ex)
            {
                // Network failures and an invalid or empty URL end up here as exceptions and are
                // logged with their stack trace.
                logService.LogArquivoLocal("Erro Processo AutoCall.", "Erro - " + ex.Message + " - " + ex.StackTrace, "");
            }
        }
    }
}
