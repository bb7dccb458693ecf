/*
 * Reconciles locally stored license rows (gr_pro products, with gr_mod modules and gr_int
 * interfaces) against a status payload. It first drops payload products whose code is not in
 * Constantes.ProdutosPermitidos, then deletes stored products, modules and interfaces that the
 * payload no longer lists, and finally updates or inserts each remaining product with encrypted
 * field values, a stored base64 day-month value (gr_pro_last) and a hash over the record. Module
 * and interface rows are then upserted under the product id. Depending on the resulting status,
 * configuration is disabled and DbSyncService is told to mark the client inactive, blocked or
 * unblocked. Most steps catch their own exceptions and write them to a local log file, so the item
 * methods return true with failures reported only in the log.
 */
using Licencas.Cliente.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Licencas.Cliente.Api.Service
{
    /// <summary>
    /// Receives the connection, encryption and utility services from the caller and builds its own
    /// GrProComService, AuthService and DbSyncService from them, so every instance holds its own
    /// copies of those three helpers.
    /// </summary>
    public class StatusService
    {
        private UtilitarioService _utilitarioService;
        private ConexaoDBService _conexaoDBService;
        private EncryptDecryptService _encryptDecryptService;
        private GrProComService _grProComService;
        private AuthService _authService;
        private DbSyncService _dbSyncService;
        /// <summary>
        /// Passed into each LogService created by the methods below, so set it before calling them
        /// if log entries should carry a particular value.
        /// </summary>
        public int contador { get; set; }
        /// <summary>
        /// Read once in the constructor and used for log messages and for the DbSyncService status
        /// calls. SQL filtering uses the velvibexId carried by the payload instead, which is a
        /// separate value.
        /// </summary>
        private string VelvibexId = "";
        
        public StatusService(ConexaoDBService conexaoDBService, EncryptDecryptService encryptDecryptService, UtilitarioService utilitarioService)
        {
            _conexaoDBService = conexaoDBService;
            _encryptDecryptService = encryptDecryptService;
            _utilitarioService = utilitarioService;
            // Assigned once here, so later changes to what GetVelvibexId returns are not seen by
            // this field. The module and interface methods call GetVelvibexId again each time
            // instead of using this field.
            VelvibexId = _utilitarioService.GetVelvibexId();
            _grProComService = new GrProComService(_conexaoDBService);
            _authService = new AuthService(utilitarioService);
            // DbSyncService receives the AuthService instance built on the line above, so both
            // share the same utility service.
            _dbSyncService = new DbSyncService(utilitarioService, _authService, conexaoDBService, encryptDecryptService);
        }

        /// <summary>
        /// An empty list returns true without touching the database. Otherwise the work is done by
        /// AtualizarStatusClienteItem for the StatusResponse entries.
        /// </summary>
        public bool AtualizarStatusCliente(List<StatusResponse> request)
        {
            foreach (StatusResponse produtoItem in request)
            {
                return AtualizarStatusClienteItem(produtoItem);
            }
            
            return true;
        }

        /// <summary>
        /// Single-payload entry point for the full reconcile-and-upsert flow.
        /// </summary>
        public bool AtualizarStatusCliente(StatusResponse request)
        {
            return AtualizarStatusClienteItem(request);
        }

        /// <summary>
        /// StatusRequest payloads go to the lighter overload at the end of the class, which only
        /// rewrites the stored status.
        /// </summary>
        public bool AtualizarStatusCliente(StatusRequest produtoItem)
        {
            return AtualizarStatusClienteItem(produtoItem);
        }

        /// <summary>
        /// Runs three phases in a fixed order: filter the payload's products, delete stored rows
        /// the payload no longer lists, then upsert each product with its modules and interfaces.
        /// Deletion has to happen before the upsert, because the upsert recreates anything that is
        /// missing. If deletion ran afterwards, rows inserted for the payload would not be
        /// affected, but stale rows would survive until the next call.
        /// </summary>
        public bool AtualizarStatusClienteItem(StatusResponse produtoItem)
        {
            #region remover não autorizados
            // One logger per call, built with the current contador. Every catch block in this
            // method writes through it.
            LogService logService = new LogService(contador);
            try
            {
                // Filtering is skipped when products is null or empty, and the list is then left
                // as received. Codes are upper-cased before the lookup, so a code "abc" passes
                // when the allowed list holds "ABC".
                if (produtoItem.products != null && produtoItem.products.Count > 0)
                {
                    var response = new List<ProductCrm>();
                    foreach (var item in produtoItem.products)
                    {
                        if (item.velvibexProductCode != null  && Constantes.ProdutosPermitidos.Contains(item.VelvibexProductCode.ToUpper()))
                            response.Add(item);
                    }
                    // Replaces the payload's list, so the removal diff and the upsert loop below
                    // see only allowed products.
                    produtoItem.products = response;
                }

                #region Remover itens deletados na API
                try
                {
                    // Loads every stored product for the payload's id. Sql doubles single quotes
                    // so the id fits inside the quoted literal.
                    string strComando = "select gr_pro_id, gr_pro_nome from gr_pro where gr_pro_pixeonid='" + Sql(produtoItem.velvibexId) + "'";
                    DataSet dsProd = _conexaoDBService.execConsultaDados(strComando);
                    // The dataset is assumed to carry at least one table whenever it is not null.
                    // With no stored rows there is nothing to remove.
                    if (dsProd != null && dsProd.Tables[0].Rows.Count > 0)
                    {
                        // A non-null product list triggers a per-product diff. A null list takes
                        // the else branch, which clears the tables entirely.
                        if (produtoItem.products != null)
                        {
                            foreach (DataRow dr in dsProd.Tables[0].Rows)
                            {
                                // Compares the stored gr_pro_nome with each payload product code,
                                // ignoring case. No match means the product was dropped upstream,
                                // so its row and everything hanging off it are deleted.
                                var itemRemover = produtoItem.products.Where(x => x.VelvibexProductCode.ToUpper().Equals(dr["gr_pro_nome"].ToString().ToUpper())).FirstOrDefault();
                                if (itemRemover == null)
                                {
                                    try
                                    {
                                        // Deletes children before the product: session-module
                                        // links for the product's modules, then sessions,
                                        // interfaces, modules, and finally the gr_pro row. All
                                        // five deletes share one try, so a failure stops the
                                        // remaining deletes for this product, and the partial
                                        // state is only logged as L00.
                                        strComando = "delete from gr_api_ses_mod where gr_api_ses_mod_gr_mod_id in (select gr_mod_id from gr_mod where gr_mod_gr_pro_id="+ dr["gr_pro_id"].ToString() + ")";
                                        _conexaoDBService.Execute(strComando);
                                        strComando = "delete from gr_api_ses where gr_api_ses_gr_pro_id=" + dr["gr_pro_id"].ToString();
                                        _conexaoDBService.Execute(strComando);
                                        strComando = "delete from gr_int where gr_int_gr_pro_id=" + dr["gr_pro_id"].ToString();
                                        _conexaoDBService.Execute(strComando);
                                        strComando = "delete from gr_mod where gr_mod_gr_pro_id=" + dr["gr_pro_id"].ToString();
                                        _conexaoDBService.Execute(strComando);
                                        strComando = "delete from gr_pro where gr_pro_id=" + dr["gr_pro_id"].ToString();
                                        _conexaoDBService.Execute(strComando);
                                    }
                                    catch (Exception ex)
                                    {
                                        logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L00)", ex.Message + " - " + ex.StackTrace, "");
                                    }
                                    // Skips the module and interface diff, since this product's
                                    // rows were just deleted.
                                    continue;
                                }

                                // The product is still listed, so its stored modules are compared
                                // against the payload's modules by name.
                                strComando = "select gr_mod_id, gr_mod_nome from gr_mod where gr_mod_gr_pro_id=" + dr["gr_pro_id"].ToString();
                                DataSet dsMod = _conexaoDBService.execConsultaDados(strComando);
                                // When the payload carries no modules list (null), stored modules
                                // are kept rather than deleted.
                                if (dsMod != null && dsMod.Tables[0].Rows.Count > 0 && itemRemover.modules != null)
                                {
                                    foreach (DataRow drm in dsMod.Tables[0].Rows)
                                    {
                                        // Matches the stored gr_mod_nome against ModuleId,
                                        // ignoring case. Stored modules with no match are removed.
                                        var itemRemoveM = itemRemover.modules.Where(x => x.ModuleId.ToUpper().Equals(drm["gr_mod_nome"].ToString().ToUpper())).FirstOrDefault();
                                        if (itemRemoveM == null)
                                        {
                                            try
                                            {
                                                // Removes the module's session links first, then the
                                                // module row itself. A failure is logged as L01 and
                                                // the loop moves on to the next module.
                                                strComando = "delete from gr_api_ses_mod where gr_api_ses_mod_gr_mod_id=" + drm["gr_mod_id"].ToString();
                                                _conexaoDBService.Execute(strComando);
                                                strComando = "delete from gr_mod where gr_mod_id=" + drm["gr_mod_id"].ToString();
                                                _conexaoDBService.Execute(strComando);
                                            }
                                            catch (Exception ex)
                                            {
                                                logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L01)", ex.Message + " - " + ex.StackTrace, "");
                                            }
                                        }
                                    }
                                }

                                // Same diff for interfaces, matched by gr_int_nome against the
                                // plain strings in laboratoryEquipments.
                                strComando = "select gr_int_id, gr_int_nome from gr_int where gr_int_gr_pro_id=" + dr["gr_pro_id"].ToString();
                                DataSet dsInt = _conexaoDBService.execConsultaDados(strComando);
                                // A null laboratoryEquipments list leaves every stored interface
                                // in place.
                                if (dsInt != null && dsInt.Tables[0].Rows.Count > 0 && itemRemover.laboratoryEquipments != null)
                                {
                                    foreach (DataRow dri in dsInt.Tables[0].Rows)
                                    {
                                        // Case-insensitive comparison, so "Abc" in the payload
                                        // keeps a stored "ABC" interface.
                                        var itemRemover2 = itemRemover.laboratoryEquipments.Where(x => x.ToUpper().Equals(dri["gr_int_nome"].ToString().ToUpper())).FirstOrDefault();
                                        if (itemRemover2 == null)
                                        {
                                            try
                                            {
                                                // Interfaces have no child rows here, so only the
                                                // gr_int row is deleted. A failure is logged as L02.
                                                strComando = "delete from gr_int where gr_int_id=" + dri["gr_int_id"].ToString();
                                                _conexaoDBService.Execute(strComando);
                                            }
                                            catch (Exception ex)
                                            {
                                                logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L02)", ex.Message + " - " + ex.StackTrace, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Reached when stored rows exist but the payload's products list
                                // is null. These deletes carry no id filter, so every row in all
                                // five tables is removed, children first. A failure is logged as
                                // L03.
                                strComando = "delete from gr_api_ses_mod";
                                _conexaoDBService.Execute(strComando);
                                strComando = "delete from gr_api_ses";
                                _conexaoDBService.Execute(strComando);
                                strComando = "delete from gr_int";
                                _conexaoDBService.Execute(strComando);
                                strComando = "delete from gr_mod";
                                _conexaoDBService.Execute(strComando);
                                strComando = "delete from gr_pro";
                                _conexaoDBService.Execute(strComando);
                            }
                            catch (Exception ex)
                            {
                                logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L03)", ex.Message + " - " + ex.StackTrace, "");
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L04)", ex.Message + " - " + ex.StackTrace, "");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches failures from the filtering step. Processing continues to the upsert
                // loop in either case.
                logService.LogArquivoLocal("Erro ao limpar tabelas processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".(L04)", ex.Message + " - " + ex.StackTrace, "");
            }
            #endregion
            // Upserts each remaining product. Each product has its own try, so one failure is
            // logged as P00 and the loop continues with the next product.
            foreach (ProductCrm itemProduto in produtoItem.products)
            {
                try
                {
                    // Looks up the stored row by both the payload id and the product code. Zero
                    // rows sends the product to the insert branch below.
                    string strComando = "select gr_pro_id, gr_pro_pixeonid, gr_pro_nome, gr_pro_cod, gr_pro_vm, gr_pro_pct, gr_pro_cmt, gr_pro_bm, gr_pro_lem, gr_pro_pm, gr_pro_duc, gr_pro_dus, gr_pro_st, gr_pro_timer_minutos_alerta, gr_pro_key, gr_pro_last, gr_pro_licenca" +
                        " from gr_pro where gr_pro_pixeonid='" + Sql(produtoItem.velvibexId) + "' and gr_pro_nome='" + Sql(itemProduto.VelvibexProductCode) + "'";
                    DataSet ds = _conexaoDBService.execConsultaDados(strComando);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // Uses the product's own configuration when one exists, otherwise the
                        // Smart configuration. The alert timer at the end of this block comes from
                        // here.
                        GrProCom grProTela = _grProComService.ObterConfiguracaoPorProduto(itemProduto.VelvibexProductCode, Constantes.ambiente) ?? _grProComService.ObterConfiguracaoPorProduto(Constantes.Smart, Constantes.ambiente);


                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // Builds the record from the row. At this point its fields still hold
                            // the encrypted values exactly as stored.
                            GrPro grpro = new GrPro(dr);

                            // gr_pro_last holds the base64 day-month value the row was encrypted
                            // with. Every decrypt of this row's fields must use it, not the
                            // current day.
                            string diaMesBase64 = grpro.gr_pro_last;
                            // Previous status, falling back to string.Empty when decryption throws
                            // or yields nothing. It decides later whether an unblock is sent.
                            var stAtualSalvo = DescriptografarOuPadrao(
                                                grpro.gr_pro_st,
                                                diaMesBase64,
                                                string.Empty,
                                                itemProduto.VelvibexProductCode,
                                                "gr_pro_st",
                                                logService
                                            );


                            // The upper-cased and mapped status is written back into
                            // produtoItem.status. Products later in the same loop therefore start
                            // from the mapped value rather than the status originally received.
                            produtoItem.status = produtoItem.status.ToUpper();
                            var statusAplicar = produtoItem.status;
                            // For CDU licenses, an Inactive or Blocked status is replaced by
                            // Defaulter. Example: a CDU product received as Blocked is stored and
                            // acted on as Defaulter, so it shows the warning message and is not
                            // blocked.
                            if (itemProduto.licenseType.ToUpper().Equals(Constantes.CDU))
                            {
                                if (produtoItem.status.ToUpper().Equals(Constantes.Inactive) ||
                                    produtoItem.status.ToUpper().Equals(Constantes.Blocked))
                                {
                                    if (!produtoItem.status.ToUpper().Equals(Constantes.Defaulter))
                                        statusAplicar = Constantes.Defaulter;
                                }
                            }
                            produtoItem.status = statusAplicar;

                            // Plain values are set here and encrypted only after the empty-field
                            // check. The same nextCommunicationDays value feeds both gr_pro_pct
                            // and gr_pro_cmt, and null becomes "".
                            grpro.gr_pro_cod = itemProduto.total.ToString();
                            grpro.gr_pro_licenca = itemProduto.licenseType.ToUpper();
                            grpro.gr_pro_vm = itemProduto.versionId ?? "";
                            grpro.gr_pro_pct = produtoItem.nextCommunicationDays ?? "";
                            grpro.gr_pro_cmt = produtoItem.nextCommunicationDays ?? "";

                            // With an Inactive or Blocked status, the block message is the
                            // payload's Portuguese message, or msgBloqueio when none is given.
                            // With any other status, the previously stored message is kept after
                            // decryption, falling back to msgBloqueio.
                            grpro.gr_pro_bm = statusAplicar.ToUpper().Equals(Constantes.Inactive) || statusAplicar.ToUpper().Equals(Constantes.Blocked) ?
                                MensagemPortugues(itemProduto, Constantes.msgBloqueio)
                               : DescriptografarOuPadrao(
                                      grpro.gr_pro_bm,
                                      diaMesBase64,
                                      Constantes.msgBloqueio,
                                      itemProduto.VelvibexProductCode,
                                      "gr_pro_bm",
                                      logService
                                  );
                            // Double quotes are removed from the message before it is encrypted
                            // and stored.
                            grpro.gr_pro_bm = grpro.gr_pro_bm.Replace("\"", "");

                            // The licenses-exceeded message follows the same rule, keyed on
                            // Exceeded_Licences and defaulting to msgQuantidadeLicencaExcedida.
                            grpro.gr_pro_lem = statusAplicar.ToUpper().Equals(Constantes.Exceeded_Licences) ?
                                MensagemPortugues(itemProduto, Constantes.msgQuantidadeLicencaExcedida)
                               : DescriptografarOuPadrao(
                                      grpro.gr_pro_lem,
                                      diaMesBase64,
                                      Constantes.msgQuantidadeLicencaExcedida,
                                      itemProduto.VelvibexProductCode,
                                      "gr_pro_lem",
                                      logService
                                  );
                            grpro.gr_pro_lem = grpro.gr_pro_lem.Replace("\"", "");

                            // The pop-up warning follows the same rule, keyed on Defaulter and
                            // defaulting to msgAvisoBloqueio.
                            grpro.gr_pro_pm = statusAplicar.ToUpper().Equals(Constantes.Defaulter) ?
                                MensagemPortugues(itemProduto, Constantes.msgAvisoBloqueio)
                               : DescriptografarOuPadrao(
                                      grpro.gr_pro_pm,
                                      diaMesBase64,
                                      Constantes.msgAvisoBloqueio,
                                      itemProduto.VelvibexProductCode,
                                      "gr_pro_pm",
                                      logService
                                  );
                            grpro.gr_pro_pm = grpro.gr_pro_pm.Replace("\"", "");

                            // Both communication dates are set to the local current day in
                            // dd/MM/yyyy format, as text.
                            grpro.gr_pro_duc = DateTime.Now.ToString("dd/MM/yyyy");
                            grpro.gr_pro_dus = DateTime.Now.ToString("dd/MM/yyyy");
                            grpro.gr_pro_st = statusAplicar;
                            // If neither configuration lookup returned a value, this dereference
                            // throws and the product is abandoned through the P00 catch.
                            grpro.gr_pro_timer_minutos_alerta = grProTela.gr_pro_timer_minutos_alerta.ToString();

                            // When any checked field is empty, the log records the field names and
                            // the serialized product, and the gr_pro update is skipped. Module and
                            // interface upserts and the status side effects below still run.
                            var campos = CamposVazios(grpro);
                            if (campos.Count > 0)
                            {
                                logService.LogArquivoLocal("Produto não atualizado, campos vazios recebidos da API de status. Produto: " + itemProduto.VelvibexProductCode + ". ", string.Join(", ", campos), JsonConvert.SerializeObject(itemProduto));
                            }
                            else
                            {
                                // A fresh day-month value is used for every field of this write
                                // and stored in gr_pro_last, so the next read can decrypt with the
                                // matching value.
                                diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());

                                grpro.gr_pro_last = diaMesBase64;
                                grpro.gr_pro_cod = _encryptDecryptService.Criptografar("Quantidade de licenças", grpro.gr_pro_cod, diaMesBase64);
                                grpro.gr_pro_vm = _encryptDecryptService.Criptografar("Versão Mínima", grpro.gr_pro_vm, diaMesBase64);
                                grpro.gr_pro_pct = _encryptDecryptService.Criptografar("Limite de dias sem comunicação API SERVER", grpro.gr_pro_pct, diaMesBase64);
                                grpro.gr_pro_cmt = _encryptDecryptService.Criptografar("Limite de dias sem comunicação API CLIENT", grpro.gr_pro_cmt, diaMesBase64);
                                grpro.gr_pro_bm = _encryptDecryptService.Criptografar("Mensagem de bloqueio inadimplencia", grpro.gr_pro_bm, diaMesBase64);
                                grpro.gr_pro_lem = _encryptDecryptService.Criptografar("Mensagem licenças excedidas", grpro.gr_pro_lem, diaMesBase64);
                                grpro.gr_pro_pm = _encryptDecryptService.Criptografar("Mensagem Pop Up", grpro.gr_pro_pm, diaMesBase64);
                                grpro.gr_pro_duc = _encryptDecryptService.Criptografar("Data última comunicação API CLIENT", grpro.gr_pro_duc, diaMesBase64);
                                grpro.gr_pro_dus = _encryptDecryptService.Criptografar("Data última comunicação API SERVER", grpro.gr_pro_dus, diaMesBase64);
                                grpro.gr_pro_st = _encryptDecryptService.Criptografar("Status do Produto", grpro.gr_pro_st, diaMesBase64);
                                grpro.gr_pro_timer_minutos_alerta = _encryptDecryptService.Criptografar("Minutos para alertar", grpro.gr_pro_timer_minutos_alerta, diaMesBase64);
                                grpro.gr_pro_licenca = _encryptDecryptService.Criptografar("Tipo de licença", grpro.gr_pro_licenca, diaMesBase64);
                                // Computed after every field has been replaced by its encrypted
                                // form, so the key is built from the stored representation.
                                grpro.gr_pro_key = _encryptDecryptService.GerarSha5(grpro.Concatenar());

                                // Matched on product code and payload id, the same pair used by
                                // the lookup above. Only the identifying values go through Sql;
                                // the other values are the encrypted strings.
                                string comando = "update gr_pro set gr_pro_last ='" + diaMesBase64 + "', gr_pro_cod='" + grpro.gr_pro_cod + "', gr_pro_vm='" + grpro.gr_pro_vm + "', gr_pro_pct='" + grpro.gr_pro_pct + "', gr_pro_cmt='" + grpro.gr_pro_cmt + "', " +
                                    "gr_pro_bm='" + grpro.gr_pro_bm + "', gr_pro_lem='" + grpro.gr_pro_lem + "', gr_pro_pm='" + grpro.gr_pro_pm + "', gr_pro_duc='" + grpro.gr_pro_duc + "', gr_pro_dus='" + grpro.gr_pro_dus + "', gr_pro_timer_minutos_alerta='" + grpro.gr_pro_timer_minutos_alerta + "'," +
                                    " gr_pro_st='" + grpro.gr_pro_st + "', gr_pro_key = '" + grpro.gr_pro_key + "', gr_pro_licenca = '" + grpro.gr_pro_licenca + "'" +
                                    " where gr_pro_nome='" + Sql(itemProduto.VelvibexProductCode) + "' and gr_pro_pixeonid = '" + Sql(produtoItem.velvibexId) + "'";
                                _conexaoDBService.Execute(comando);
                            }

                            // Children are keyed by the id of the existing row, which never
                            // changes in this branch.
                            atualizarCadastrarModulo(itemProduto, grpro.gr_pro_id);
                            atualizarCadastrarInterface(itemProduto, grpro.gr_pro_id);

                            // Inactive or Blocked disables configuration and sends INATIVO or
                            // BLOQUEAR. Any other status sends DESBLOQUEAR only when it differs
                            // from the saved one. Example: saved Defaulter and new status
                            // Defaulter sends nothing. When the saved status could not be
                            // decrypted, stAtualSalvo is "", so any non-empty status differs and
                            // DESBLOQUEAR is sent.
                            if (statusAplicar.ToUpper().Equals(Constantes.Inactive) ||
                                statusAplicar.ToUpper().Equals(Constantes.Blocked))
                            {
                                try
                                {
                                    CfgService cfgService = new CfgService(_conexaoDBService);
                                    cfgService.DesabilitarCfg();

                                    var pacoteAlterar = statusAplicar.Equals(Constantes.Inactive) ? Constantes.INATIVO : Constantes.BLOQUEAR;
                                    // Uses the instance's VelvibexId, not the payload's
                                    // velvibexId.
                                    _dbSyncService.AtualizarStatusClienteVelvibexId(VelvibexId, pacoteAlterar);
                                }
                                catch (Exception ex)
                                {
                                    logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".[P04] ", ex.Message, "");
                                }
                            }
                            else if (!statusAplicar.ToUpper().Equals(stAtualSalvo.ToUpper()) && !statusAplicar.ToUpper().Equals(Constantes.Inactive) &&
                                     !statusAplicar.ToUpper().Equals(Constantes.Blocked))
                            {
                                try
                                {
                                    _dbSyncService.AtualizarStatusClienteVelvibexId(VelvibexId, Constantes.DESBLOQUEAR);
                                }
                                catch (Exception ex)
                                {
                                    logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".[P03]", ex.Message, "");
                                }
                            }

                        }
                    }
                    else
                    {
                        // Insert branch: no stored row for this id and code pair. A new day-month
                        // value encrypts every field.
                        string diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());
                        // The next id is the current maximum plus one. An empty table returns
                        // null, and that maps to 1. Example: a highest id of 7 gives 8.
                        string comandoI = "select max(gr_pro_id) + 1 gr_pro_id from gr_pro";
                        DataRow drI = _conexaoDBService.execConsulta(comandoI);

                        // New products always take the Smart configuration, unlike the update
                        // branch, which tries the product's own configuration first.
                        GrProCom grProTela = _grProComService.ObterConfiguracaoPorProduto(Constantes.Smart, Constantes.ambiente);

                        GrPro grpro = new GrPro();

                        // Same CDU mapping as in the update branch. The mapped value is also
                        // written back into produtoItem.status.
                        var prodAplicar = produtoItem.status.ToUpper();
                        if (itemProduto.licenseType.ToUpper().Equals(Constantes.CDU))
                        {
                            if (produtoItem.status.ToUpper().Equals(Constantes.Inactive) ||
                                produtoItem.status.ToUpper().Equals(Constantes.Blocked))
                            {
                                if (!produtoItem.status.ToUpper().Equals(Constantes.Defaulter))
                                    prodAplicar = Constantes.Defaulter;
                            }
                        }
                        produtoItem.status = prodAplicar;

                        grpro.gr_pro_id = drI["gr_pro_id"] == null || drI["gr_pro_id"].ToString().Trim().Length == 0 ? 1 : int.Parse(drI["gr_pro_id"].ToString());
                        grpro.gr_pro_pixeonid = produtoItem.velvibexId;
                        grpro.Gr_pro_nome = itemProduto.VelvibexProductCode;
                        grpro.gr_pro_cod = itemProduto.total.ToString();
                        grpro.gr_pro_vm = itemProduto.versionId ?? "";
                        grpro.Gr_pro_licenca = itemProduto.licenseType.ToUpper();
                        grpro.gr_pro_pct = produtoItem.nextCommunicationDays ?? "";
                        grpro.gr_pro_cmt = produtoItem.nextCommunicationDays ?? "";
                        // With no previous row, each message is the payload's Portuguese text when
                        // its status applies, and otherwise the default constant.
                        grpro.gr_pro_bm = produtoItem.status.ToUpper().Equals(Constantes.Inactive) || produtoItem.status.ToUpper().Equals(Constantes.Blocked) ? 
                            MensagemPortugues(itemProduto, Constantes.msgBloqueio) : Constantes.msgBloqueio;
                        grpro.gr_pro_bm = grpro.gr_pro_bm.Replace("\"", "");
                        grpro.gr_pro_lem = produtoItem.status.ToUpper().Equals(Constantes.Exceeded_Licences) ? 
                            MensagemPortugues(itemProduto, Constantes.msgQuantidadeLicencaExcedida) : Constantes.msgQuantidadeLicencaExcedida;
                        grpro.gr_pro_lem = grpro.gr_pro_lem.Replace("\"", "");
                        grpro.gr_pro_pm = produtoItem.status.ToUpper().Equals(Constantes.Defaulter) ? 
                            MensagemPortugues(itemProduto, Constantes.msgAvisoBloqueio) : Constantes.msgAvisoBloqueio;
                        grpro.gr_pro_pm = grpro.gr_pro_pm.Replace("\"", "");
                        grpro.gr_pro_duc = DateTime.Now.ToString("dd/MM/yyyy");
                        grpro.gr_pro_dus = DateTime.Now.ToString("dd/MM/yyyy");
                        grpro.gr_pro_st = prodAplicar;
                        grpro.gr_pro_timer_minutos_alerta = grProTela.gr_pro_timer_minutos_alerta.ToString();

                        // Unlike an update, empty fields only produce a log entry. The row is
                        // still inserted with those empty values encrypted.
                        var campos = CamposVazios(grpro);
                        if (campos.Count > 0)
                        {
                            logService.LogArquivoLocal("Produto cadastrado com campos vazios recebidos da API de status. Produto: " + itemProduto.VelvibexProductCode + ". ", string.Join(", ", campos), JsonConvert.SerializeObject(itemProduto));
                        }

                        grpro.gr_pro_last = diaMesBase64;
                        grpro.gr_pro_cod = _encryptDecryptService.Criptografar("Quantidade de licenças", grpro.gr_pro_cod, diaMesBase64);
                        grpro.gr_pro_vm = _encryptDecryptService.Criptografar("Versão Mínima", grpro.gr_pro_vm, diaMesBase64);
                        grpro.gr_pro_pct = _encryptDecryptService.Criptografar("Limite de dias sem comunicação API SERVER", grpro.gr_pro_pct, diaMesBase64);
                        grpro.gr_pro_cmt = _encryptDecryptService.Criptografar("Limite de dias sem comunicação API CLIENT", grpro.gr_pro_cmt, diaMesBase64);
                        grpro.gr_pro_bm = _encryptDecryptService.Criptografar("Mensagem de bloqueio inadimplencia", grpro.gr_pro_bm, diaMesBase64);
                        grpro.gr_pro_lem = _encryptDecryptService.Criptografar("Mensagem licenças excedidas", grpro.gr_pro_lem, diaMesBase64);
                        grpro.gr_pro_pm = _encryptDecryptService.Criptografar("Mensagem Pop Up", grpro.gr_pro_pm, diaMesBase64);
                        grpro.gr_pro_duc = _encryptDecryptService.Criptografar("Data última comunicação API CLIENT", grpro.gr_pro_duc, diaMesBase64);
                        grpro.gr_pro_dus = _encryptDecryptService.Criptografar("Data última comunicação API SERVER", grpro.gr_pro_dus, diaMesBase64);
                        grpro.gr_pro_st = _encryptDecryptService.Criptografar("Status do Produto", grpro.gr_pro_st, diaMesBase64);
                        grpro.gr_pro_timer_minutos_alerta = _encryptDecryptService.Criptografar("Minutos para alertar", grpro.gr_pro_timer_minutos_alerta, diaMesBase64);
                        grpro.gr_pro_licenca = _encryptDecryptService.Criptografar("Tipo de licença", grpro.gr_pro_licenca, diaMesBase64);
                        // Hash over the record after encryption, matching what the update branch
                        // does.
                        grpro.gr_pro_key = _encryptDecryptService.GerarSha5(grpro.Concatenar());

                        // Numeric id unquoted, id and name escaped with Sql, and every other
                        // column written as its encrypted text.
                        string comandoi = string.Format(
                            "insert into gr_pro(gr_pro_id, gr_pro_pixeonid, gr_pro_nome, gr_pro_cod, gr_pro_vm, gr_pro_pct, gr_pro_cmt, gr_pro_bm, gr_pro_lem, gr_pro_pm, gr_pro_duc, gr_pro_dus, gr_pro_st, gr_pro_timer_minutos_alerta, gr_pro_key, gr_pro_last, gr_pro_licenca)" +
                            " values ({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}')",
                            grpro.gr_pro_id, Sql(grpro.gr_pro_pixeonid), Sql(grpro.Gr_pro_nome), grpro.gr_pro_cod, grpro.gr_pro_vm, grpro.gr_pro_pct, grpro.gr_pro_cmt, grpro.gr_pro_bm, grpro.gr_pro_lem, grpro.gr_pro_pm, grpro.gr_pro_duc, grpro.gr_pro_dus, grpro.gr_pro_st, grpro.gr_pro_timer_minutos_alerta, grpro.gr_pro_key, grpro.gr_pro_last, grpro.gr_pro_licenca);
                        _conexaoDBService.Execute(comandoi);

                        // Modules and interfaces are created under the newly assigned product id.
                        atualizarCadastrarModulo(itemProduto, grpro.gr_pro_id);
                        atualizarCadastrarInterface(itemProduto, grpro.gr_pro_id);

                        // A new product has no earlier status to compare with, so any status other
                        // than Inactive or Blocked sends DESBLOQUEAR.
                        if (prodAplicar.Equals(Constantes.Inactive) || prodAplicar.Equals(Constantes.Blocked))
                        {
                            try
                            {
                                CfgService cfgService = new CfgService(_conexaoDBService);
                                cfgService.DesabilitarCfg();

                                var pacoteAlterar = prodAplicar.Equals(Constantes.Inactive) ? Constantes.INATIVO : Constantes.BLOQUEAR;
                                _dbSyncService.AtualizarStatusClienteVelvibexId(VelvibexId, pacoteAlterar);
                            }
                            catch (Exception ex)
                            {
                                logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".[P02] ", ex.Message + " - " + ex.StackTrace, "");
                            }
                        }
                        else
                        {
                            try
                            {
                                _dbSyncService.AtualizarStatusClienteVelvibexId(VelvibexId, Constantes.DESBLOQUEAR);
                            }
                            catch (Exception ex)
                            {
                                logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface, problemas ao tentar alterar status VelvibexId: " + VelvibexId + ".[P01]", ex.Message + " - " + ex.StackTrace, "");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the product code and moves on, so later products are still processed.
                    logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface.[P00] Produto: " + itemProduto.VelvibexProductCode + ". ", ex.Message + " - " + ex.StackTrace, "");
                    continue;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the gr_pro rows named SMART and decrypts each field with that row's own
        /// gr_pro_last value. Failures are logged with the P00 code.
        /// </summary>
        public string ObterDados()
        {
            LogService logService = new LogService(contador);
            try
            {
                string strComando = "select gr_pro_id, gr_pro_pixeonid, gr_pro_nome, gr_pro_cod, gr_pro_vm, gr_pro_pct, gr_pro_cmt, gr_pro_bm, gr_pro_lem, gr_pro_pm, gr_pro_duc, gr_pro_dus, gr_pro_st, gr_pro_timer_minutos_alerta, gr_pro_licenca, gr_pro_key, gr_pro_last, gr_pro_acess_token, gr_pro_acess_expires from gr_pro where gr_pro_nome= 'SMART'";
                DataSet ds = _conexaoDBService.execConsultaDados(strComando);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        GrPro grpro = new GrPro(dr);

                        string diaMesBase64 = grpro.gr_pro_last;
                        
                        grpro.gr_pro_cod = _encryptDecryptService.Descriptografar(grpro.gr_pro_cod, diaMesBase64);
                        grpro.gr_pro_vm = _encryptDecryptService.Descriptografar(grpro.gr_pro_vm, diaMesBase64);
                        grpro.gr_pro_pct = _encryptDecryptService.Descriptografar(grpro.gr_pro_pct, diaMesBase64);
                        grpro.gr_pro_cmt = _encryptDecryptService.Descriptografar(grpro.gr_pro_cmt, diaMesBase64);
                        grpro.gr_pro_bm = _encryptDecryptService.Descriptografar(grpro.gr_pro_bm, diaMesBase64);
                        grpro.gr_pro_lem = _encryptDecryptService.Descriptografar(grpro.gr_pro_lem, diaMesBase64);
                        grpro.gr_pro_pm = _encryptDecryptService.Descriptografar(grpro.gr_pro_pm, diaMesBase64);
                        grpro.gr_pro_duc = _encryptDecryptService.Descriptografar(grpro.gr_pro_duc, diaMesBase64);
                        grpro.gr_pro_dus = _encryptDecryptService.Descriptografar(grpro.gr_pro_dus, diaMesBase64);
                        grpro.gr_pro_st = _encryptDecryptService.Descriptografar(grpro.gr_pro_st, diaMesBase64);
                        grpro.gr_pro_timer_minutos_alerta = _encryptDecryptService.Descriptografar(grpro.gr_pro_timer_minutos_alerta, diaMesBase64);
                        // diaMesBase64 was captured before this line, so decoding the property
                        // here does not affect the decrypts above.
                        grpro.gr_pro_last = _encryptDecryptService.DecodeBase64(grpro.gr_pro_last);
                        // gr_pro_key is overwritten with the concatenated decrypted record itself,
                        // not with a hash of it.
                        grpro.gr_pro_key = grpro.Concatenar();
                    }
                }
            }
            catch (Exception ex)
            {
                logService.LogArquivoLocal("Erro processo obter informações de produto, módulo, interface.[P00] ", ex.Message + " - " + ex.StackTrace, "");
            }

            return "";
        }


        /// <summary>
        /// Each GUID in "N" format is 32 hex digits with no hyphens, so the two together give 64
        /// characters.
        /// </summary>
        public static string Generate64CharacterString()
        {
            Guid guid1 = Guid.NewGuid();
            Guid guid2 = Guid.NewGuid();

            string combinedString = guid1.ToString("N") + guid2.ToString("N");

            if (combinedString.Length > 64)
            {
                combinedString = combinedString.Substring(0, 64);
            }

            return combinedString;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. Example:
        /// O'Brien becomes O''Brien. Null stays null, and concatenating null into the command adds
        /// nothing.
        /// </summary>
        private static string Sql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Decrypts a stored field with the row's day-month value. A non-empty result is returned
        /// as is. An exception is logged with the field and product and returns padrao. An empty or
        /// null result is logged as an empty stored field and also returns padrao.
        /// </summary>
        private string DescriptografarOuPadrao(
            string texto,
            string diaMesBase64,
            string padrao,
            string produto,
            string campo,
            LogService logService)
        {
            try
            {
                var valor = _encryptDecryptService.Descriptografar(texto, diaMesBase64);
                if (!string.IsNullOrEmpty(valor))
                    return valor;
            }
            catch (Exception ex)
            {
                logService.LogArquivoLocal(
                    "Falha ao descriptografar " + campo + " gravado. Produto: " + produto + ". ",
                    ex.Message,
                    "Usado o valor padrão.");
                return padrao;
            }
            logService.LogArquivoLocal(
                   "Campo " + campo + " gravado vazio. Produto: " + produto + ". ", "", "Usado o valor padrão.");

            return padrao;
        }


        /// <summary>
        /// Returns the text of the first message whose language equals
        /// Constantes.linguagemPortugues. A null messages list, no matching entry or an empty
        /// message text all give padrao.
        /// </summary>
        private string MensagemPortugues(ProductCrm prod, string padrao)
        {
            var val = prod.messages?.Where(x => x.language.Equals(Constantes.linguagemPortugues))?.FirstOrDefault()?.message;
            if (!string.IsNullOrEmpty(val))
                return val;

            return padrao;
                   
        }
        /// <summary>
        /// Lists the names of the ten checked fields that are null or empty. The two dates, the id,
        /// the name and the key are not checked. Example: gr_pro_vm set to "" yields a list
        /// containing "gr_pro_vm".
        /// </summary>
        private List<string> CamposVazios(GrPro grpro)
        {
            return new Dictionary<string, string>
            {
                { "gr_pro_cod", grpro.gr_pro_cod },
                { "gr_pro_vm", grpro.gr_pro_vm },
                { "gr_pro_pct", grpro.gr_pro_pct },
                { "gr_pro_cmt", grpro.gr_pro_cmt },
                { "gr_pro_bm", grpro.gr_pro_bm },
                { "gr_pro_lem", grpro.gr_pro_lem },
                { "gr_pro_pm", grpro.gr_pro_pm },
                { "gr_pro_st", grpro.gr_pro_st },
                { "gr_pro_timer_minutos_alerta", grpro.gr_pro_timer_minutos_alerta },
                { "gr_pro_licenca", grpro.gr_pro_licenca }
            }
            .Where(x => string.IsNullOrEmpty(x.Value))
            .Select(x => x.Key)
            .ToList();

        }
        /// <summary>
        /// Upserts each payload module under produtoId. A null modules list does nothing. An
        /// existing module is rewritten only when its hash validates and its version changed. A
        /// missing module is inserted with a new id.
        /// </summary>
        public void atualizarCadastrarModulo(ProductCrm itemProduto, int produtoId)
        {
            if (itemProduto.modules != null)
            {
                foreach (Module modulo in itemProduto.modules)
                {
                    // Looks the module up by product id and the module name as received, escaped
                    // with Sql.
                    string strComando = "select gr_mod_id, gr_mod_gr_pro_id, gr_mod_nome, gr_mod_ver, gr_mod_key, gr_mod_last from gr_mod where gr_mod_gr_pro_id=" + produtoId.ToString() + " and gr_mod_nome='" + Sql(modulo.moduleId) + "'";
                    DataSet dsModulos = _conexaoDBService.execConsultaDados(strComando);
                    if (dsModulos != null && dsModulos.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drModulo in dsModulos.Tables[0].Rows)
                        {
                            GrMod grMod = new GrMod(drModulo);
                            // Set before Concatenar() so the string checked against gr_mod_key is
                            // built with the current id.
                            grMod.VelvibexId = _utilitarioService.GetVelvibexId();
                            string grMods = grMod.Concatenar();
                            string diaMesBase64 = string.Empty;
                            // Rows whose stored key does not match the recomputed hash are left
                            // untouched and produce no log entry.
                            if (_encryptDecryptService.HashValido(grMods, grMod.gr_mod_key))
                            {
                                diaMesBase64 = grMod.gr_mod_last;
                                // The old version is decrypted with the row's own stored day-month
                                // value, which has to be read before a new value replaces it.
                                var nomeOld = _encryptDecryptService.Descriptografar(grMod.gr_mod_ver, diaMesBase64);

                                var nome = modulo.version;
                                // A new day-month value re-encrypts the version, and the key is
                                // recomputed from the updated record.
                                diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());
                                grMod.gr_mod_last = diaMesBase64;
                                grMod.gr_mod_ver = _encryptDecryptService.Criptografar(modulo.version, diaMesBase64);
                                grMod.VelvibexId = _utilitarioService.GetVelvibexId();

                                grMod.gr_mod_key = _encryptDecryptService.GerarSha5(grMod.Concatenar());
                                // Writes only when the version changed, compared without case.
                                // Example: stored "1.2" and payload "1.2" leave the row, its key
                                // and its gr_mod_last as they were.
                                if (!nome.ToUpper().Equals(nomeOld.ToUpper()))
                                {
                                    string comando = "update gr_mod set gr_mod_last='" + grMod.gr_mod_last + "', gr_mod_ver='" + grMod.gr_mod_ver + "', gr_mod_key='" + grMod.gr_mod_key + "' where gr_mod_gr_pro_id=" + produtoId.ToString() + " and gr_mod_nome='" + Sql(modulo.moduleId.ToUpper()) + "'";
                                    _conexaoDBService.Execute(comando);
                                }
                            }
                        }
                    }
                    else
                    {
                        // New module: it gets a fresh day-month value and an id equal to the
                        // current maximum plus one, or 1 when the table is empty.
                        string diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());

                        string comandoI = "select max(gr_mod_id) + 1 gr_mod_id from gr_mod";
                        DataRow drI = _conexaoDBService.execConsulta(comandoI);
                        GrMod grMod = new GrMod();
                        grMod.gr_mod_id = drI["gr_mod_id"] == null || drI["gr_mod_id"].ToString().Trim().Length == 0 ? 1 : int.Parse(drI["gr_mod_id"].ToString());
                        grMod.gr_mod_gr_pro_id = produtoId;
                        grMod.Gr_mod_nome = modulo.moduleId;
                        // The plain version is assigned first and replaced by its encrypted form
                        // two lines below, once gr_mod_last holds the value used to encrypt it.
                        grMod.gr_mod_ver = modulo.version;
                        grMod.gr_mod_last = diaMesBase64;
                        grMod.gr_mod_ver = _encryptDecryptService.Criptografar(grMod.gr_mod_ver, diaMesBase64);
                        grMod.VelvibexId = _utilitarioService.GetVelvibexId();
                        // The key is computed after encryption and after VelvibexId is set, as in
                        // the update path.
                        grMod.gr_mod_key = _encryptDecryptService.GerarSha5(grMod.Concatenar());
                        string comandoi = string.Format("insert into gr_mod(gr_mod_id, gr_mod_gr_pro_id, gr_mod_nome, gr_mod_ver, gr_mod_key, gr_mod_last) values ({0}, '{1}', '{2}', '{3}', '{4}', '{5}')", grMod.gr_mod_id, grMod.gr_mod_gr_pro_id, Sql(grMod.Gr_mod_nome), grMod.gr_mod_ver, grMod.gr_mod_key, grMod.gr_mod_last);
                        _conexaoDBService.Execute(comandoi);
                    }
                }
            }
        }
        /// <summary>
        /// Upserts each payload interface name under produtoId, with the same pattern as the module
        /// upsert. A null laboratoryEquipments list does nothing.
        /// </summary>
        public void atualizarCadastrarInterface(ProductCrm itemProduto, int produtoId)
        {
            if (itemProduto.laboratoryEquipments != null)
            {
                foreach (string modulo in itemProduto.laboratoryEquipments)
                {
                    // The lookup compares the stored gr_int_nome with the name as received.
                    string strComando = "select gr_int_id, gr_int_gr_pro_id, gr_int_nome, gr_int_key, gr_int_last from gr_int where gr_int_gr_pro_id=" + produtoId.ToString() + " and gr_int_nome='" + Sql(modulo) + "'";
                    DataSet dsInterface = _conexaoDBService.execConsultaDados(strComando);
                    if (dsInterface != null && dsInterface.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drInterface in dsInterface.Tables[0].Rows)
                        {
                            GrInt grInt = new GrInt(drInterface);
                            grInt.VelvibexId = _utilitarioService.GetVelvibexId();
                            string grInts = grInt.Concatenar();
                            string diaMesBase64 = string.Empty;
                            // Rows whose stored key does not validate are left as they are.
                            if (_encryptDecryptService.HashValido(grInts, grInt.gr_int_key))
                            {
                                diaMesBase64 = grInt.gr_int_last;
                                var nomeOld = grInt.Gr_int_nome;

                                var nome = modulo;
                                // A new day-month value re-encrypts the name, and the key is
                                // recomputed before any write.
                                diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());
                                grInt.gr_int_last = diaMesBase64;
                                grInt.Gr_int_nome = _encryptDecryptService.Criptografar(modulo, diaMesBase64);
                                grInt.VelvibexId = _utilitarioService.GetVelvibexId();
                                grInt.gr_int_key = _encryptDecryptService.GerarSha5(grInt.Concatenar());
                                if (!nome.ToUpper().Equals(nomeOld.ToUpper()))
                                {
                                    string comando = "update gr_int set gr_int_last='" + grInt.gr_int_last + "', gr_int_nome='" + grInt.Gr_int_nome + "', gr_int_key='" + grInt.gr_int_key + "' where gr_int_gr_pro_id=" + produtoId.ToString() + " and gr_int_nome='" + Sql(modulo) + "'";
                                    _conexaoDBService.Execute(comando);
                                }
                            }
                        }
                    }
                    else
                    {
                        // New interface: the name is stored as received, without encryption, and
                        // the key is the hash of the record with the current VelvibexId.
                        string diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());

                        string comandoI = "select max(gr_int_id) + 1 gr_int_id from gr_int";
                        DataRow drI = _conexaoDBService.execConsulta(comandoI);
                        GrInt grInt = new GrInt();
                        // Next id is the current maximum plus one, or 1 when the table is empty.
                        grInt.gr_int_id = drI["gr_int_id"] == null || drI["gr_int_id"].ToString().Trim().Length == 0 ? 1 : int.Parse(drI["gr_int_id"].ToString());
                        grInt.gr_int_gr_pro_id = produtoId;
                        grInt.Gr_int_nome = modulo;
                        grInt.gr_int_last = diaMesBase64;
                        grInt.VelvibexId = _utilitarioService.GetVelvibexId();
                        grInt.gr_int_key = _encryptDecryptService.GerarSha5(grInt.Concatenar());
                        string comandoi = string.Format("insert into gr_int(gr_int_id, gr_int_gr_pro_id, gr_int_nome, gr_int_key, gr_int_last) values ({0}, '{1}', '{2}', '{3}', '{4}')", grInt.gr_int_id, grInt.gr_int_gr_pro_id, Sql(grInt.Gr_int_nome), grInt.gr_int_key, grInt.gr_int_last);
                        _conexaoDBService.Execute(comandoi);
                    }
                }
            }
        }

        /// <summary>
        /// Lighter status path for a StatusRequest. It loads the row for the payload id,
        /// re-encrypts the received status with a fresh day-month value and recomputes the key. For
        /// Inactive or Blocked it disables configuration. It touches no modules or interfaces and
        /// makes no DbSyncService call.
        /// </summary>
        public bool AtualizarStatusClienteItem(StatusRequest produtoItem)
        {
            string strComando = "select gr_pro_id, gr_pro_pixeonid, gr_pro_nome, gr_pro_cod, gr_pro_vm, gr_pro_pct, gr_pro_cmt, gr_pro_bm, gr_pro_lem, gr_pro_pm, gr_pro_duc, gr_pro_dus, gr_pro_st, gr_pro_timer_minutos_alerta, gr_pro_key, gr_pro_last, gr_pro_licenca" +
            " from gr_pro where gr_pro_pixeonid='" + Sql(produtoItem.velvibexId) + "'";
            // execConsulta returns a single row, so only one product row is read for this id.
            DataRow dr = _conexaoDBService.execConsulta(strComando);
            GrPro grpro = new GrPro(dr);
            string diaMesBase64 = grpro.gr_pro_last;
            var status = _encryptDecryptService.Descriptografar(grpro.gr_pro_st, diaMesBase64);

            string statusRetornado = produtoItem.status;

            // Fresh day-month value, stored in gr_pro_last before the key is computed from the
            // record.
            diaMesBase64 = _encryptDecryptService.EncodeBase64(_utilitarioService.ObterDiaMes());
            grpro.gr_pro_last = diaMesBase64;
            string statusAplicar = _encryptDecryptService.Criptografar(statusRetornado, diaMesBase64);
            grpro.gr_pro_st = statusAplicar;

            string comando = "update gr_pro set gr_pro_st='" + statusAplicar + "', gr_pro_key = '" + _encryptDecryptService.GerarSha5(grpro.Concatenar()) + "', where gr_pro_pixeonid='" + Sql(produtoItem.velvibexId) + "'";


            // The received status is compared after upper-casing, with no CDU-to-Defaulter mapping
            // in this path.
            if (statusRetornado.ToUpper().Equals(Constantes.Inactive) ||
                statusRetornado.ToUpper().Equals(Constantes.Blocked))
            {
                CfgService cfgService = new CfgService(_conexaoDBService);
                cfgService.DesabilitarCfg();
            }

            return true;
        }
    }
}
