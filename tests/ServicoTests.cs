/*
 * Checks the service's own surface through the shared Ambiente fixture: the root and health texts,
 * Basic auth on the swagger page, the Quartz jobs scheduled at startup, and ReadIniFile parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Quartz.Impl.Matchers;
using Xunit;

namespace Licencas.Cliente.Api.Tests
{
    [Collection("Servicos")]
    public class ServicoTests
    {
        private readonly Ambiente _ambiente;

        public ServicoTests(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        [Fact]
        public void GetSmart_RespondeGerenciadorDeLicencas()
        {
            HttpResponseMessage resposta = _ambiente.Http.GetAsync("/smart").Result;
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Equal("Gerenciador de Licenças!", resposta.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Health_RespondeNomeEVersao()
        {
            string corpo = _ambiente.Http.GetStringAsync("/smart/health").Result;
            Assert.Equal(Constantes.nome + " ativo. Versão: " + Constantes.versao, corpo);
        }

        [Theory]
        [InlineData(null, HttpStatusCode.Unauthorized)]
        [InlineData("smart:errada", HttpStatusCode.Unauthorized)]
        [InlineData("smart:SWAGGER_PASSWORD", HttpStatusCode.OK)]
        public void Swagger_SoComCredenciaisBasic(string credenciais, HttpStatusCode esperado)
        {
            HttpRequestMessage pedido = new HttpRequestMessage(HttpMethod.Get, "/swagger/index.html");
            if (credenciais != null)
            {
                // The Basic header value is the Base64 of the UTF-8 "user:password" text; only the
                // third case is expected to be accepted.
                pedido.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credenciais)));
            }
            HttpResponseMessage resposta = _ambiente.Http.SendAsync(pedido).Result;
            Assert.Equal(esperado, resposta.StatusCode);
            if (esperado == HttpStatusCode.OK)
            {
                Assert.Contains("swagger-ui", resposta.Content.ReadAsStringAsync().Result);
            }
            else
            {
                // A refusal must carry exactly one WWW-Authenticate challenge, with the Basic
                // scheme.
                Assert.Equal("Basic", resposta.Headers.WwwAuthenticate.Single().Scheme);
            }
        }

        [Fact]
        public void QuartzStart_AgendaOsJobsDeCadaConexao()
        {
            // Collects job names from every group of the scheduler.
            string[] jobs = _ambiente.AgendadorServico.GetJobKeys(GroupMatcher<Quartz.JobKey>.AnyGroup()).Result.Select(j => j.Name).ToArray();
            foreach (string job in Ambiente.Jobs)
            {
                // Job names follow "job" + name + connection number; only connection 1 is checked.
                Assert.Contains("job" + job + "1", jobs);
            }
            // O Ambiente tira TimerVerificarCallBack do appsettings.json: vale o intervalo padrão.
            Quartz.ISimpleTrigger gatilho = (Quartz.ISimpleTrigger)_ambiente.AgendadorServico.GetTrigger(new Quartz.TriggerKey("triggerVerificarCallBack1", "grupoVerificarCallBack")).Result;
            // 86400 seconds is 24 hours.
            Assert.Equal(TimeSpan.FromSeconds(86400), gatilho.RepeatInterval);
        }

        [Fact]
        public void ReadIniFile_LinhasEmBrancoEChaveEmDuasSecoes()
        {
            string arquivo = Path.Combine(_ambiente.PastaDados, "teste.ini");
            // Blank lines and the same key in sections A and B. The expected "2=3" means only the
            // first '=' splits the line and the later section's value wins under the plain key.
            File.WriteAllText(arquivo, "[A]\nchave=1\n\n\n[B]\nchave=2=3\n");
            var valores = new Licencas.Cliente.Api.Service.UtilitarioService(_ambiente.Banco).ReadIniFile(arquivo);
            Assert.Equal("2=3", valores["chave"]);
        }
    }
}
