/*
 * Runs each scheduled job once through Ambiente.Executar and checks its effects: rows in gr_obj,
 * gr_pro, gr_mod, gr_int and gr_api_ses, keys read back with LerConfig, and requests read through
 * Recebidos. Component tests write componentes.json and the matching file under arquivos in
 * PastaDados before running VerificarVersaoCliente. When a test needs a custom or unreachable
 * server, ExecutarComDbSyncEm points DbSyncApiUrl at UrlFalso for one run. It then restores it in
 * a finally block, so later tests sharing the fixture see the usual address.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Licencas.Cliente.Api.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using Xunit;

namespace Licencas.Cliente.Api.Tests
{
    [Collection("Servicos")]
    public class JobsTests
    {
        private readonly Ambiente _ambiente;

        public JobsTests(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        /// <summary>
        /// Builds a manifest listing exactly one component with path "bin".
        /// </summary>
        private static string Componentes(string nome, string versao)
        {
            return JsonConvert.SerializeObject(new { componente = new[] { new { nome = nome, versao = versao, path = "bin" } } });
        }

        /// <summary>
        /// Overwrites both the manifest and the binary, so a second call with a new version
        /// replaces what the previous call wrote.
        /// </summary>
        private void Componente(string nome, string versao, byte[] bytes)
        {
            File.WriteAllText(Path.Combine(_ambiente.PastaDados, "componentes.json"), Componentes(nome, versao));
            File.WriteAllBytes(Path.Combine(_ambiente.PastaDados, "arquivos", nome), bytes);
        }

        // Roda o job com DbSyncApiUrl apontado para outro endereço e volta ao substituto.
        private void ExecutarComDbSyncEm<TJob>(string url) where TJob : IJob
        {
            // Configurar is static and changes config shared by every test, which is why the
            // restore sits in finally and runs even if the job throws.
            Ambiente.Configurar("DbSyncApiUrl", url);
            try
            {
                _ambiente.Executar<TJob>();
            }
            finally
            {
                Ambiente.Configurar("DbSyncApiUrl", Ambiente.UrlSubstituto);
            }
        }

        /// <summary>
        /// Returns every gr_obj row; the tests expect at most one component to be stored.
        /// </summary>
        private DataRow[] Objetos() => _ambiente.Linhas("select gr_obj_nome, gr_obj_v, gr_obj_obj from gr_obj").Cast<DataRow>().ToArray();

        [Fact]
        public void VerificarVersaoCliente_GravaComponenteBinarioESoBaixaVersaoNova()
        {
            _ambiente.Limpar();
            // The 256 bytes cover every value from 0 to 255, so the byte-for-byte comparison below
            // catches any change made to the content on its way to the database.
            byte[] versao1 = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            Componente("componente.bin", "1.0", versao1);

            _ambiente.Executar<VerificarVersaoCliente>();
            DataRow objeto = Objetos().Single();
            Assert.Equal("1.0", objeto["gr_obj_v"]);
            Assert.Equal(versao1, (byte[])objeto["gr_obj_obj"]);

            // A second run with the manifest still at 1.0 must add no download request.
            int downloads = _ambiente.Recebidos("download").Length;
            _ambiente.Executar<VerificarVersaoCliente>();
            Assert.Equal(downloads, _ambiente.Recebidos("download").Length);

            // Version 2 is the reversed array plus three bytes, 259 in all, so it differs from
            // version 1 in both length and order.
            byte[] versao2 = versao1.Reverse().Concat(new byte[] { 0, 0xC3, 0xA7 }).ToArray();
            Componente("componente.bin", "2.0", versao2);
            _ambiente.Executar<VerificarVersaoCliente>();
            objeto = Objetos().Single();
            Assert.Equal("2.0", objeto["gr_obj_v"]);
            Assert.Equal(versao2, (byte[])objeto["gr_obj_obj"]);
        }

        [Fact]
        public void VerificarVersaoCliente_HashDiferenteDoArquivoNaoGrava()
        {
            _ambiente.Limpar();
            using (ServidorFalso falso = new ServidorFalso(ctx =>
            {
                string caminho = ctx.Request.Url.AbsolutePath;
                // Answers by path suffix: autenticar gets "token", consultar-versao gets a 1.0
                // manifest, and any other path gets the body "conteudo".
                string corpo = caminho.EndsWith("autenticar") ? "token" : caminho.EndsWith("consultar-versao") ? Componentes("componente.bin", "1.0") : "conteudo";
                // The download carries an X-SHA256-Hash header that does not match the hash of its
                // body.
                if (caminho.EndsWith("download")) ctx.Response.Headers["X-SHA256-Hash"] = new string('0', 64);
                byte[] bytes = Encoding.UTF8.GetBytes(corpo);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }))
            {
                ExecutarComDbSyncEm<VerificarVersaoCliente>(Ambiente.UrlFalso);
                // Confirms the download was actually requested, so the empty table comes from the
                // hash check and not from a skipped download.
                Assert.Contains("/api/gerenciadorlicencas/v2/download", falso.Pedidos);
            }
            Assert.Empty(Objetos());
        }

        [Fact]
        public void VerificarInformacoesCliente_CduViraDefaulterEProdutoRetiradoSaiComModulosEInterfaces()
        {
            _ambiente.Limpar();
            // Two products: Smart, and Teleconsulta carrying the CDU code and the VIDEO module.
            _ambiente.EscreverCliente(new { nextCommunicationDays = "30", products = new[] { Ambiente.Produto(Constantes.Smart, "CCU", "AGENDA"), Ambiente.Produto(Constantes.Teleconsulta, Constantes.CDU, "VIDEO") } });

            _ambiente.Executar<VerificarInformacoesCliente>();
            DataRow[] produtos = _ambiente.Linhas("select * from gr_pro order by gr_pro_id").Cast<DataRow>().ToArray();
            Assert.Equal(new[] { Constantes.Smart, Constantes.Teleconsulta }, produtos.Select(p => p["gr_pro_nome"].ToString()));
            Assert.Equal(Constantes.Blocked, _ambiente.Descriptografar(produtos[0], "gr_pro_st", "gr_pro_last"));
            // The CDU product's status must decrypt to Defaulter, and its gr_pro_pm must hold the
            // message.
            Assert.Equal(Constantes.Defaulter, _ambiente.Descriptografar(produtos[1], "gr_pro_st", "gr_pro_last"));
            Assert.Equal(Ambiente.Mensagem, _ambiente.Descriptografar(produtos[1], "gr_pro_pm", "gr_pro_last"));
            Assert.Equal(2, _ambiente.Linhas("select gr_int_id from gr_int").Count);

            // The second lookup drops Teleconsulta. After the run only Smart remains, with a
            // single module row and a single interface row.
            _ambiente.EscreverCliente(new { nextCommunicationDays = "30", products = new[] { Ambiente.Produto(Constantes.Smart, "CCU", "AGENDA") } });
            _ambiente.Executar<VerificarInformacoesCliente>();
            Assert.Equal(Constantes.Smart, _ambiente.Linhas("select gr_pro_nome from gr_pro").Cast<DataRow>().Single()[0]);
            Assert.Equal("AGENDA", _ambiente.Linhas("select gr_mod_nome from gr_mod").Cast<DataRow>().Single()[0]);
            Assert.Single(_ambiente.Linhas("select gr_int_id from gr_int").Cast<DataRow>());
        }

        [Fact]
        public void VerificarPendenciaSyncRelease_LoginVaiAoSyncOsDemaisAoReleaseETodosFicamSincronizados()
        {
            _ambiente.Limpar();
            _ambiente.Sql("insert into gr_pro (gr_pro_id, gr_pro_pixeonid, gr_pro_nome) values (?, ?, ?)", 1, Ambiente.Cliente, Constantes.Smart);
            _ambiente.Sql("insert into gr_mod (gr_mod_id, gr_mod_gr_pro_id, gr_mod_nome) values (?, ?, ?)", 1, 1, "AGENDA");
            string login = Guid.NewGuid().ToString(), saida = Guid.NewGuid().ToString();
            int sessao = 1;
            // Creates two unsynchronized sessions, a login "L" and an exit "S". The post-increment
            // gives them ids 1 and 2, each with one module row.
            foreach (var (correlacao, acao) in new[] { (login, "L"), (saida, "S") })
            {
                _ambiente.Sql("insert into gr_api_ses (gr_api_ses_id, gr_api_ses_correlationid, gr_api_ses_pixeonid, gr_api_ses_gr_pro_id, gr_api_ses_pro_versao, gr_api_ses_data_registro, gr_api_ses_acao, gr_api_ses_sincronizada) values (?, ?, ?, ?, ?, ?, ?, ?)",
                    sessao, correlacao, Ambiente.Cliente, 1, "5.2", DateTime.Now, acao, "N");
                _ambiente.Sql("insert into gr_api_ses_mod (gr_api_ses_id, gr_api_ses_mod_gr_mod_id, gr_api_ses_mod_versao) values (?, ?, ?)", sessao++, 1, "5.2");
            }

            _ambiente.Executar<VerificarPendenciaSyncRelease>();

            // A login is sent only to sync and an exit only to release, and afterwards every
            // session is flagged S.
            Assert.Contains(_ambiente.Recebidos("sync"), l => l.Contains(login));
            Assert.DoesNotContain(_ambiente.Recebidos("sync"), l => l.Contains(saida));
            Assert.Contains(_ambiente.Recebidos("release"), l => l.Contains(saida));
            Assert.DoesNotContain(_ambiente.Recebidos("release"), l => l.Contains(login));
            Assert.All(_ambiente.Linhas("select gr_api_ses_sincronizada from gr_api_ses").Cast<DataRow>(), l => Assert.Equal("S", l[0]));
        }

        [Fact]
        public void VerificarCallBack_GuardaOIdDevolvidoENaoRegistraDeNovo()
        {
            _ambiente.Limpar();
            // Empty ids make the job register both callbacks on this run.
            Ambiente.Configurar("RetornoCallBackSmart", "");
            Ambiente.Configurar("RetornoCallBackTeleConsulta", "");
            int antes = _ambiente.Recebidos("callback").Length;

            _ambiente.Executar<VerificarCallBack>();
            JObject config = Ambiente.LerConfig();
            Assert.False(string.IsNullOrEmpty((string)config["RetornoCallBackSmart"]));
            Assert.False(string.IsNullOrEmpty((string)config["RetornoCallBackTeleConsulta"]));
            string[] registros = _ambiente.Recebidos("callback").Skip(antes).ToArray();
            // Exactly two registrations are expected; the first must hold the Smart callback path
            // and the validation token.
            Assert.Equal(2, registros.Length);
            Assert.Contains("/smart/" + Ambiente.Cliente + "/callback", registros[0]);
            Assert.Contains(Constantes.TokenValidarCallBack, registros[0]);

            // With both ids now stored, a second run sends nothing and leaves the config text
            // unchanged.
            _ambiente.Executar<VerificarCallBack>();
            Assert.Equal(antes + 2, _ambiente.Recebidos("callback").Length);
            Assert.Equal(config.ToString(), Ambiente.LerConfig().ToString());
        }

        private void Erro(int seq, DateTime dthr)
        {
            // err_numero is 100 plus seq, so Erro(2, ...) writes 102.
            _ambiente.Sql("insert into err (err_seq, err_numero, err_mensagem, err_dthr, err_aplic, err_usr_smart, err_computador, err_versao, err_msg_longa) values (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                seq, 100 + seq, "erro " + seq, dthr, "smart", "usuario", "estacao", "5.2", "detalhe");
        }

        [Fact]
        public void VerificarColetaErr_EnviaSoOsErrosNovosEAvancaADataDeCadaConexao()
        {
            _ambiente.Limpar();
            // Both connections start one hour back. Error 1 falls five minutes before that cutoff
            // and error 2 five minutes after, so only error 2 counts as new.
            DateTime corte = DateTime.Now.AddHours(-1);
            Ambiente.Configurar("UltimaExecucaoTimerColetaErr1", corte.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Ambiente.Configurar("UltimaExecucaoTimerColetaErr2", corte.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Erro(1, corte.AddMinutes(-5));
            Erro(2, corte.AddMinutes(5));
            int antes = _ambiente.Recebidos("coletar-err").Length;
            // Taken one second early so the date the job stores is not lost to clock resolution.
            DateTime inicio = DateTime.Now.AddSeconds(-1);

            _ambiente.Executar<VerificarColetaErr>();

            string enviado = _ambiente.Recebidos("coletar-err").Skip(antes).Single();
            Assert.Contains("\"err_seq\":2", enviado);
            Assert.Contains("\"err_pixeonid\":\"" + Ambiente.Cliente + "\"", enviado);
            // Connection 1's date must have moved to at least the start of the run.
            Assert.True(DateTime.Parse((string)Ambiente.LerConfig()["UltimaExecucaoTimerColetaErr1"]) >= inicio);

            // A segunda conexão guarda a sua própria data: a execução da primeira não lhe tira os erros.
            _ambiente.Executar<VerificarColetaErr>(contador: 2);
            // Connection 2 still holds the old cutoff, so it sends error 2 again; Skip(antes + 1)
            // skips the first send.
            Assert.Contains("\"err_seq\":2", _ambiente.Recebidos("coletar-err").Skip(antes + 1).Single());
        }

        [Fact]
        public void VerificarColetaErr_ServidorForaDoArNaoAvancaAData()
        {
            _ambiente.Limpar();
            // Kept as text so the check below compares the exact string and not a reparsed date.
            string corte = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss.fff");
            Ambiente.Configurar("UltimaExecucaoTimerColetaErr1", corte);
            Erro(3, DateTime.Now.AddMinutes(-30));
            ExecutarComDbSyncEm<VerificarColetaErr>(Ambiente.UrlFalso); // ninguém escuta ali
            // A failed send must leave the stored date unchanged.
            Assert.Equal(corte, (string)Ambiente.LerConfig()["UltimaExecucaoTimerColetaErr1"]);
        }

        [Fact]
        public void AutoChamar_ChamaAUrlAutoCall()
        {
            // Answers 200 to every path and records the paths it receives.
            using (ServidorFalso falso = new ServidorFalso(ctx => ctx.Response.StatusCode = 200))
            {
                _ambiente.Executar<AutoChamar>(Ambiente.UrlFalso + "/smart");
                Assert.Contains("/smart", falso.Pedidos);
            }
        }
    }
}
