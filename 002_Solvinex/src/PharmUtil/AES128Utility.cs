/*
 * Encrypts and decrypts UTF-8 text with AES-128 in CBC mode with PKCS7 padding, keyed from the
 * static AES128Key string. Each method builds its own RijndaelManaged instance and derives the
 * same 16 key bytes, so text from Encrypt can be read back by Decrypt(string). The decrypt methods
 * differ only in how the ciphertext arrives: as standard Base64 text, as raw bytes, or as
 * URL-encoded URL-safe Base64 decoded through UrlBase64. HexToByte is a separate helper that turns
 * a hex string into bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using NeoSmart.Utils;

namespace PharmUtil
{
    internal static class AES128Utility
    {
        /// <summary>
        /// Only the UTF-8 bytes of this string are used. The first 16 become the key, and a shorter
        /// string is zero-filled up to 16 bytes.
        /// </summary>
        private static string AES128Key = "YOUR_AES_128_KEY";

        public static byte[] AESEncrypt128(string data)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(AES128Key);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            // A longer key string is cut to 16 bytes. When it is shorter, the remaining bytes of
            // keyBytes keep the zeros they got when the array was allocated.
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            // The IV is the same 16 bytes as the key, so a given text always produces the same
            // ciphertext. Each decrypt method repeats exactly this derivation.
            rijndaelCipher.IV = keyBytes;
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(data);

            // The output length is the UTF-8 length rounded up to the next multiple of 16, with a
            // whole extra block when the length is already a multiple: 5 bytes give 16, and 16
            // bytes give 32.
            return transform.TransformFinalBlock(plainText, 0, plainText.Length);
        }

        public static string AESDecrypt128(string data)
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.Mode = CipherMode.CBC;
            RijndaelCipher.Padding = PaddingMode.PKCS7;
            RijndaelCipher.KeySize = 128;
            RijndaelCipher.BlockSize = 128;
            // The input must be standard Base64 with '+', '/' and padding, or Convert throws
            // FormatException. Ciphertext made with other key bytes can make TransformFinalBlock
            // throw CryptographicException when the padding does not check out.
            byte[] encryptedData = Convert.FromBase64String(data);
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(AES128Key);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            Array.Copy(pwdBytes, keyBytes, len);
            RijndaelCipher.Key = keyBytes;
            RijndaelCipher.IV = keyBytes;
            byte[] plainText = RijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return Encoding.UTF8.GetString(plainText);
        }

        public static string DecryptBase64Url(string data)
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.Mode = CipherMode.CBC;
            RijndaelCipher.Padding = PaddingMode.PKCS7;
            RijndaelCipher.KeySize = 128;
            RijndaelCipher.BlockSize = 128;
            // UrlDecode runs first, so percent escapes are restored before the URL-safe alphabet
            // is mapped back. UrlDecode also turns '+' into a space, and '+' never occurs in the
            // URL-safe alphabet.
            byte[] encryptedData = NeoSmart.Utils.UrlBase64.Decode(HttpUtility.UrlDecode(data));
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(AES128Key);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }

            Array.Copy(pwdBytes, keyBytes, len);
            RijndaelCipher.Key = keyBytes;
            RijndaelCipher.IV = keyBytes;
            byte[] plainText = RijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return Encoding.UTF8.GetString(plainText);
        }

        public static byte[] DecryptBase64Url(byte[] data)
        {
            // The bytes are read as the UTF-8 text of the URL-safe string, not as ciphertext. The
            // decrypted text is then returned encoded as UTF-8.
            string str = DecryptBase64Url(Encoding.UTF8.GetString(data));
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// AES128 then Base64; the inverse of <see cref="Decrypt(string)"/>.
        /// </summary>
        public static string Encrypt(string data)
        {
            return Convert.ToBase64String(AESEncrypt128(data));
        }

        /// <summary>
        /// Expects standard Base64 ciphertext, such as the output of Encrypt.
        /// </summary>
        public static string Decrypt(string data)
        {
            return AESDecrypt128(data);
        }

        /// <summary>
        /// Decrypts raw AES128 bytes (e.g. URL-safe Base64 already decoded) to the UTF-8 bytes of the text.
        /// </summary>
        public static byte[] Decrypt(byte[] data)
        {
            // The raw bytes go through Base64 so that AESDecrypt128 can be reused with its string
            // input.
            return Encoding.UTF8.GetBytes(AESDecrypt128(Convert.ToBase64String(data)));
        }

        public static byte[] HexToByte(string msg)
        {
            // Spaces are removed first, so "0A 1B" gives {0x0A, 0x1B}.
            msg = msg.Replace(" ", "");
            // With an odd length, the buffer holds Length/2 bytes. The lone final digit makes
            // Substring throw ArgumentOutOfRangeException, which is caught and printed, so "0A1"
            // yields {0x0A}. A non-hex pair makes Convert.ToByte throw FormatException, which is
            // not caught.
            byte[] comBuffer = new byte[msg.Length / 2];
            for (int i = 0; i < msg.Length; i += 2)
            {
                try
                {
                    comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);
                }
                catch(ArgumentOutOfRangeException ae)
                {
                    Console.WriteLine(ae);
                }
            }
            return comBuffer;
        }
    }
}
