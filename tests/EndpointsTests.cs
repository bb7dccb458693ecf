/*
 * Exercises the status and callback HTTP endpoints through the shared Ambiente fixture, checking
 * response codes and what they leave in gr_pro, gr_mod, gr_int and the cfg_desabilitado flag.
 * Requests are built by PostStatus and PostCallback, and results are read back as rows through
 * Linhas. The fixture is shared by every class in the "Servicos" collection, which xUnit runs one
 * test at a time. Tests that depend on table contents call Limpar first, and tests that count
 * recorded requests take the count with Recebidos before acting and compare only the new entries.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Licencas.Cliente.Api.Service;
using Newtonsoft.Json;
using Xunit;

namespace Licencas.Cliente.Api.Tests
{
    /// <summary>
    /// Shares one Ambiente instance with the other classes in this collection, so database rows,
    /// config and recorded requests carry over between tests.
    /// </summary>
    [Collection("Servicos")]
    public class EndpointsTests
    {
        private readonly Ambiente _ambiente;

        public EndpointsTests(Ambiente ambiente)
        {
            _ambiente = ambiente;
        }

        /// <summary>
        /// Serializes an anonymous object into a JSON body with two properties and blocks on
        /// .Result until the response arrives.
        /// </summary>
        private HttpResponseMessage PostStatus(string velvibexId, string status)
        {
            string corpo = JsonConvert.SerializeObject(new { velvibexId = velvibexId, status = status });
            return _ambiente.Http.PostAsync("/smart/1/status", new StringContent(corpo, Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>
        /// A null token omits the TokenSmart header entirely, which is a different case from
        /// sending a wrong value.
        /// </summary>
        private HttpResponseMessage PostCallback(string idCliente, string token)
        {
            HttpRequestMessage pedido = new HttpRequestMessage(HttpMethod.Post, "/smart/" + idCliente + "/callback");
            if (token != null) pedido.Headers.Add("TokenSmart", token);
            return _ambiente.Http.SendAsync(pedido).Result;
        }

        /// <summary>
        /// Reads the first column of the first row, so cfg must hold at least one row.
        /// </summary>
        private string Desabilitado() => _ambiente.Linhas("select cfg_desabilitado from cfg")[0][0].ToString();

        [Fact]
        public void Status_BloqueadoDesabilitaCliente_AtivoNao()
        {
            _ambiente.Limpar();
            EncryptDecryptService criptografia = new EncryptDecryptService();
            // The Base64 of ObterDiaMes is both the key used to encrypt the status and the value
            // stored in gr_pro_last, so the service can decrypt the row from its own columns.
            string last = criptografia.EncodeBase64(new UtilitarioService().ObterDiaMes());
            _ambiente.Sql("insert into gr_pro (gr_pro_id, gr_pro_pixeonid, gr_pro_nome, gr_pro_st, gr_pro_last) values (?, ?, ?, ?, ?)",
                1, Ambiente.Cliente, Constantes.Smart, criptografia.Criptografar("ACTIVE", last), last);

            Assert.Equal(HttpStatusCode.OK, PostStatus(Ambiente.Cliente, "ACTIVE").StatusCode);
            Assert.Equal("N", Desabilitado());
            // The lowercase literal "blocked" is still expected to flip the flag from N to S.
            Assert.Equal(HttpStatusCode.OK, PostStatus(Ambiente.Cliente, "blocked").StatusCode);
            Assert.Equal("S", Desabilitado());
        }

        [Fact]
        public void Status_ClienteSemProduto_Responde404()
        {
            _ambiente.Limpar();
            // With no gr_pro row for the client, the endpoint answers 404 and leaves the flag at
            // N.
            Assert.Equal(HttpStatusCode.NotFound, PostStatus(Ambiente.Cliente, Constantes.Blocked).StatusCode);
            Assert.Equal("N", Desabilitado());
        }

        [Fact]
        public void Callback_SemTokenOuComTokenErrado_Responde400()
        {
            // There is no Limpar here because neither request is expected to write anything.
            Assert.Equal(HttpStatusCode.BadRequest, PostCallback(Ambiente.Cliente, null).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, PostCallback(Ambiente.Cliente, "outro").StatusCode);
        }

        [Fact]
        public void Callback_GravaProdutosDoServidorCriptografadosEPedeBloqueio()
        {
            _ambiente.Limpar();
            // Sets what the client lookup returns: one product with modules AGENDA and LAUDO.
            _ambiente.EscreverCliente(new { nextCommunicationDays = "30", products = new[] { Ambiente.Produto(Constantes.Smart, "CCU", "AGENDA", "LAUDO") } });
            // The count is taken first because earlier tests in the shared fixture may already
            // have recorded requests under this name.
            int antes = _ambiente.Recebidos("atualizar-status-pixeonid").Length;

            HttpResponseMessage resposta = PostCallback(Ambiente.Cliente, Constantes.TokenValidarCallBack);

            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            var produto = _ambiente.Linhas("select * from gr_pro").Cast<System.Data.DataRow>().Single();
            Assert.Equal(Constantes.Smart, produto["gr_pro_nome"]);
            // The raw column must differ from the plain status, which proves it is stored
            // encrypted. The next line decrypts it with the same row's gr_pro_last.
            Assert.NotEqual(Constantes.Blocked, produto["gr_pro_st"]);
            Assert.Equal(Constantes.Blocked, _ambiente.Descriptografar(produto, "gr_pro_st", "gr_pro_last"));
            Assert.Equal("10", _ambiente.Descriptografar(produto, "gr_pro_cod", "gr_pro_last"));
            Assert.Equal(Ambiente.Mensagem, _ambiente.Descriptografar(produto, "gr_pro_bm", "gr_pro_last"));
            // Ordering by name makes the expected array deterministic, and every module version is
            // expected to decrypt to 5.2.
            var modulos = _ambiente.Linhas("select gr_mod_nome, gr_mod_ver, gr_mod_last from gr_mod order by gr_mod_nome").Cast<System.Data.DataRow>().ToArray();
            Assert.Equal(new[] { "AGENDA", "LAUDO" }, modulos.Select(m => m["gr_mod_nome"].ToString()));
            Assert.All(modulos, m => Assert.Equal("5.2", _ambiente.Descriptografar(m, "gr_mod_ver", "gr_mod_last")));
            Assert.Equal("COBAS", _ambiente.Linhas("select gr_int_nome from gr_int")[0][0]);
            Assert.Equal("S", Desabilitado());
            // Exactly one new request is expected. Its JSON must carry the client id followed by
            // the BLOQUEAR status, with the keys in that order.
            string pedido = _ambiente.Recebidos("atualizar-status-pixeonid").Skip(antes).Single();
            Assert.Contains("\"pixeonid\":\"" + Ambiente.Cliente + "\",\"status\":\"" + Constantes.BLOQUEAR + "\"", pedido);
        }

        [Fact]
        public void Callback_ClienteDesconhecido_NaoGravaNada()
        {
            _ambiente.Limpar();
            _ambiente.EscreverCliente(new { nextCommunicationDays = "30", products = new[] { Ambiente.Produto(Constantes.Smart, "CCU") } });
            // An id that does not match the configured client still gets 200, but no product row
            // is written.
            Assert.Equal(HttpStatusCode.OK, PostCallback("OUTRO-CLIENTE", Constantes.TokenValidarCallBack).StatusCode);
            Assert.Empty(_ambiente.Linhas("select gr_pro_id from gr_pro"));
        }
    }
}
