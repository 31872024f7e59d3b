/*
 * Encrypts and decrypts strings through one cipher built by Create, so text encrypted by
 * EncryptRJ256 comes back only through DecryptRJ256 with the same key and IV. The plaintext is
 * UTF-8 before encryption, and the ciphertext is carried as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MagicPlus_Lib
{
    /// <summary>
    /// Rijndael(ブロック256bit・キー256bit・CBC・ゼロパディング)による文字列の暗号化
    /// 暗号文はBase64
    /// </summary>
    public static class Encrypt
    {
        public static string EncryptRJ256(string key, string iv, string text)
        {
            byte[] src = Encoding.UTF8.GetBytes(text);
            using (RijndaelManaged rj = Create(key, iv))
            using (ICryptoTransform enc = rj.CreateEncryptor())
            {
                return Convert.ToBase64String(enc.TransformFinalBlock(src, 0, src.Length));
            }
        }

        public static string DecryptRJ256(string key, string iv, string text)
        {
            // FromBase64String throws FormatException when the text is not Base64.
            byte[] src = Convert.FromBase64String(text);
            using (RijndaelManaged rj = Create(key, iv))
            using (ICryptoTransform dec = rj.CreateDecryptor())
            {
                // ゼロパディングを取り除く
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(src, 0, src.Length)).TrimEnd('\0');
            }
        }

        private static RijndaelManaged Create(string key, string iv)
        {
            RijndaelManaged rj = new RijndaelManaged();
            // The block size is set before the IV, because the IV length is checked against the
            // block size.
            rj.BlockSize = 256;
            rj.KeySize = 256;
            rj.Mode = CipherMode.CBC;
            rj.Padding = PaddingMode.Zeros;
            // Key and IV must each be 32 bytes once UTF-8 encoded, or the setters throw.
            // Thirty-two ASCII characters give 32 bytes, while a Japanese character takes three.
            rj.Key = Encoding.UTF8.GetBytes(key);
            rj.IV = Encoding.UTF8.GetBytes(iv);
            return rj;
        }
    }
}
