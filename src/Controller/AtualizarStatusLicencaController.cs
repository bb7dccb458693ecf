/*
 * Exposes HTTP endpoints under the "smart" route that send a status update or a status refresh to
 * every database connection listed in Constantes.MultiConexoes. For each connection, a new
 * ConexaoDBService is built and shared by the utility, status, auth and licence services created
 * in that iteration, so no service instance is reused across databases. A 1-based counter tells
 * each service which position in the list it is handling. Any exception ends the loop and is
 * returned as a 404 carrying the exception message, so connections after the failing one are not
 * processed.
 */
using Licencas.Cliente.Api;
using Licencas.Cliente.Api.Models;
using Licencas.Cliente.Api.Service;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Licencas.Cliente.Api.Controller
{

    [ApiController]
    [Route("smart")]
    public class AtualizarStatusLicencaController : ControllerBase
    {
        public AtualizarStatusLicencaController()
        {

        }

        [HttpGet]
        public IActionResult Get()
        {
            return Ok("Gerenciador de Licenças!");
        }

        /// <summary>
        /// Applies the request body to each configured connection in list order. The id_cliente
        /// route value is not passed on, so every database receives the same StatusRequest.
        /// </summary>
        [HttpPost("{id_cliente}/status")]
        public IActionResult Execute(int id_cliente, [FromBody] StatusRequest request)
        {
            try
            {
                System.Collections.Generic.List<MultiConexao> multiConexoes = Constantes.MultiConexoes;
                int i = 1;
                foreach (MultiConexao item in multiConexoes)
                {
                    ConexaoDBService conexaoDBService = new ConexaoDBService(item);
                    UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                    EncryptDecryptService encryptDecryptService = new EncryptDecryptService();
                    StatusService statusService = new StatusService(conexaoDBService, encryptDecryptService, utilitarioService);
                    // The counter starts at 1, so with three connections the services see 1, 2 and
                    // 3.
                    statusService.contador = i;
                    statusService.AtualizarStatusCliente(request);
                    i++;
                }
                return Ok();
            }
            catch (Exception ex)
            {
                return NotFound(ex.Message);
            }

        }

        [HttpPost("{id_cliente}/callback")]
        public IActionResult Callback(string id_cliente)
        {
            try
            {
                string tokenSmart = Request.Headers["TokenSmart"];
                // The callback goes ahead only when the TokenSmart header exactly matches
                // Constantes.TokenValidarCallBack. A missing or different header yields 400 before
                // any database is touched.
                if (tokenSmart == null || !tokenSmart.Equals(Constantes.TokenValidarCallBack))
                {
                    return BadRequest("Requisição inválida.");
                }
                System.Collections.Generic.List<MultiConexao> multiConexoes = Constantes.MultiConexoes;
                int i = 1;
                foreach (MultiConexao item in multiConexoes)
                {
                    ConexaoDBService conexaoDBService = new ConexaoDBService(item);
                    UtilitarioService utilitarioService = new UtilitarioService(conexaoDBService);
                    AuthService authService = new AuthService(utilitarioService);
                    LicenceService licenceService = new LicenceService(utilitarioService, authService, conexaoDBService);
                    licenceService.contador = i;
                    licenceService.Status(id_cliente);
                    i++;
                }
                // True is returned only after Status has run for every connection without
                // throwing.
                return Ok(true);
            }
            catch (Exception ex)
            {
                return NotFound(ex.Message);
            }

        }


        /// <summary>
        /// Health check that reports the configured name and version as text.
        /// </summary>
        [HttpGet("health")]
        public IActionResult Health()
        {
            try
            {
                return Ok(Constantes.nome + " ativo. Versão: " + Constantes.versao);
            }
            catch (Exception ex)
            {
                return NotFound(ex.Message);
            }
        }
    }
}
