/*
 * Holds process-wide settings from appsettings.json, along with fixed product codes, status
 * strings, messages and key strings used by the rest of the API. The static readonly fields are
 * set once, no later than the first use of the class, so later edits to the file do not reach
 * them. Missing settings fall back to defaults instead of null, so callers need no null checks.
 */
using System.Collections.Generic;
using Licencas.Cliente.Api.Models;
using Microsoft.Extensions.Configuration;

namespace Licencas.Cliente.Api
{
    public static class Constantes
    {
        /// <summary>
        /// No base path is set, so the file is resolved against the application base directory.
        /// AddJsonFile is not marked optional here, so Build throws if the file is absent.
        /// </summary>
        private static readonly IConfigurationRoot configuracao = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

        #region Lidos do appsettings.json
        /// <summary>
        /// A missing MultiConexoes section gives an empty list rather than null.
        /// </summary>
        public static readonly List<MultiConexao> MultiConexoes = configuracao.GetSection("MultiConexoes").Get<List<MultiConexao>>() ?? new List<MultiConexao>();
        /// <summary>
        /// A missing key gives an empty string here and in the lines below, except SalvarJson,
        /// which defaults to "N".
        /// </summary>
        public static readonly string TokenValidarCallBack = configuracao["TokenValidarCallBack"] ?? "";
        public static readonly string ambiente = configuracao["ambiente"] ?? "";
        public static readonly string SalvarJson = configuracao["SalvarJson"] ?? "N";
        public static readonly string collationIni = configuracao["collationIni"] ?? "";
        #endregion

        public const string nome = "Gerenciador de Licenças - API Cliente";
        public const string versao = "1.0.0";

        #region Produtos
        public const string Smart = "SMART";
        public const string Teleconsulta = "TELECONSULTA";
        /// <summary>
        /// Built from the two product constants above, so adding a product means adding its
        /// constant to this list too.
        /// </summary>
        public static readonly List<string> ProdutosPermitidos = new List<string> { Smart, Teleconsulta };
        #endregion

        #region Status enviados pelo servidor de licenças
        public const string Inactive = "INACTIVE";
        public const string Blocked = "BLOCKED";
        public const string Defaulter = "DEFAULTER";
        public const string Exceeded_Licences = "EXCEEDED_LICENCES";
        public const string CDU = "CDU";
        #endregion

        #region Status enviados ao servidor de atualização
        public const string INATIVO = "INATIVO";
        public const string BLOQUEAR = "BLOQUEAR";
        public const string DESBLOQUEAR = "DESBLOQUEAR";
        #endregion

        #region Mensagens
        public const string linguagemPortugues = "pt-BR";
        public const string msgBloqueio = "Sistema bloqueado. Entre em contato com o setor financeiro.";
        public const string msgQuantidadeLicencaExcedida = "A quantidade de licenças contratadas foi excedida.";
        public const string msgAvisoBloqueio = "Existem pendências financeiras. O sistema poderá ser bloqueado.";
        #endregion

        #region Chaves de criptografia
        public const string key = "9f3c1a7e5b2d4c8f0a6e3b1d7c5f2a9e";
        public const string comKeyAant = "L1c3nc@s#Ant";
        public const string comKeyPos = "L1c3nc@s#Pos";
        #endregion
    }
}
