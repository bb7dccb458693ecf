// Substituto da biblioteca de criptografia usada por EncryptDecryptService e VerificarCallBackService,
// que nenhum registro serve: só os membros chamados, com código próprio (AES-GCM do .NET).
using System;
using System.Security.Cryptography;
using System.Text;

namespace licencaspixeon.criptografia.libraryframework
{
    public class EncryptDecrypt
    {
        private const int TamanhoNonce = 12;
        private const int TamanhoTag = 16;

        public string EncodeBase64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        public string DecodeBase64(string texto)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(texto));
        }

        public string Sha256(string texto)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(texto)));
        }

        // A chave AES vem de chave e diamesbase64 juntos: outra chave ou outro dia/mês não abre o texto.
        private static byte[] Chave(string chave, string diamesbase64)
        {
            return HMACSHA256.HashData(Encoding.UTF8.GetBytes(chave), Encoding.UTF8.GetBytes(diamesbase64));
        }

        public string Criptografar(string texto, string chave, string diamesbase64)
        {
            byte[] aberto = Encoding.UTF8.GetBytes(texto);
            byte[] saida = new byte[TamanhoNonce + TamanhoTag + aberto.Length];
            Span<byte> nonce = saida.AsSpan(0, TamanhoNonce);
            RandomNumberGenerator.Fill(nonce);
            using (AesGcm aes = new AesGcm(Chave(chave, diamesbase64), TamanhoTag))
            {
                aes.Encrypt(nonce, aberto, saida.AsSpan(TamanhoNonce + TamanhoTag), saida.AsSpan(TamanhoNonce, TamanhoTag));
            }
            return Convert.ToBase64String(saida);
        }

        public string Descriptografar(string texto, string chave, string diamesbase64)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return "";
            }
            byte[] entrada = Convert.FromBase64String(texto);
            byte[] aberto = new byte[entrada.Length - TamanhoNonce - TamanhoTag];
            using (AesGcm aes = new AesGcm(Chave(chave, diamesbase64), TamanhoTag))
            {
                aes.Decrypt(entrada.AsSpan(0, TamanhoNonce), entrada.AsSpan(TamanhoNonce + TamanhoTag), entrada.AsSpan(TamanhoNonce, TamanhoTag), aberto);
            }
            return Encoding.UTF8.GetString(aberto);
        }
    }
}
