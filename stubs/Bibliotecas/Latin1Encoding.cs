// Substituto de BribeMex.Util.Latin1Encoding, que nenhum registro serve: ISO-8859-1, repassado ao Encoding.Latin1 do .NET.
using System.Text;

namespace BribeMex.Util
{
    public class Latin1Encoding : Encoding
    {
        public override string WebName => Latin1.WebName;
        public override int GetByteCount(char[] chars, int index, int count) => Latin1.GetByteCount(chars, index, count);
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => Latin1.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        public override int GetCharCount(byte[] bytes, int index, int count) => Latin1.GetCharCount(bytes, index, count);
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => Latin1.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        public override int GetMaxByteCount(int charCount) => Latin1.GetMaxByteCount(charCount);
        public override int GetMaxCharCount(int byteCount) => Latin1.GetMaxCharCount(byteCount);
    }
}
