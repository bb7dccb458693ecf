/*
 * Wraps the external EncryptDecrypt helper, exposing its base64, SHA-256 and symmetric cipher
 * calls. It adds GerarSha5, a chained hash whose output also serves as the cipher key.
 */
using licencaspixeon.criptografia.libraryframework;

namespace Licencas.Cliente.Api.Service
{
    public class EncryptDecryptService
    {
        EncryptDecrypt EncryptDecrypt ;
        public EncryptDecryptService()
        {
            EncryptDecrypt= new licencaspixeon.criptografia.libraryframework.EncryptDecrypt();
        }
        /// <summary>
        /// Hashes four times: once on the plain message, then in three rounds. Round i hashes
        /// base64(i), comKeyAant, the previous hash, base64(i) again and comKeyPos. The same input
        /// always yields the same result, which HashValido relies on.
        /// </summary>
        public string GerarSha5(string mensagem)
        {
            mensagem = Sha256(mensagem);
            for (int i = 1; i <= 3; i++)
            {
                var i1 = EncodeBase64(i.ToString());
                mensagem = Sha256(i1 + Constantes.comKeyAant + mensagem + i1 + Constantes.comKeyPos);
            }
            return mensagem;
        }
        /// <summary>
        /// Recomputes the hash and compares it using ordinal, case-sensitive equality.
        /// </summary>
        public bool HashValido(string mensagem, string hash)
        {
            if (GerarSha5(mensagem) == hash)
            {
                return true;
            }
            return false;
        }


        public string EncodeBase64(string mensagem)
        {
            return EncryptDecrypt.EncodeBase64(mensagem);
        }
        public string DecodeBase64(string mensagem)
        {
            return EncryptDecrypt.DecodeBase64(mensagem);
        }
        public string Sha256(string mensagem)
        {
            return EncryptDecrypt.Sha256(mensagem);
        }

        /// <summary>
        /// Both directions derive the same key from GerarSha5 of Constantes.key and pass
        /// diamesbase64 through to the helper unchanged.
        /// </summary>
        public string Descriptografar(string texto, string diamesbase64)
        {
            return EncryptDecrypt.Descriptografar(texto, GerarSha5(Constantes.key), diamesbase64);
        }

        public string Criptografar(string texto, string diamesbase64)
        {
            return EncryptDecrypt.Criptografar(texto, GerarSha5(Constantes.key), diamesbase64);
        }
        public string Criptografar(string coluna, string texto, string diamesbase64)
        {
            if (texto == null)
            {
                throw new System.Exception("Valor informado de " + coluna + " é nulo.");
            }
            return Criptografar(texto, diamesbase64);
        }

    }
}
