using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace SylaRioSuNapWaitList.XUtil
{
    /// <summary>
    /// SEED 암복호화 (128비트 블록, 16자리 키)
    /// ECB와 PKCS7 패딩을 쓰므로 같은 값은 항상 같은 암호문이 된다. 암호문은 Base64 문자열.
    /// </summary>
    public static class XSeed
    {
        /// <summary>
        /// 암호화
        /// </summary>
        /// <param name="_plainText">평문</param>
        /// <param name="_seedKey">16자리 키</param>
        /// <returns>Base64 암호문</returns>
        public static string Encrypt(string _plainText, string _seedKey)
        {
            byte[] m_data = Encoding.UTF8.GetBytes(_plainText);
            return Convert.ToBase64String(Process(true, m_data, _seedKey));
        }

        /// <summary>
        /// 복호화
        /// </summary>
        /// <param name="_cipherText">Base64 암호문</param>
        /// <param name="_seedKey">16자리 키</param>
        /// <returns>평문</returns>
        public static string Decrypt(string _cipherText, string _seedKey)
        {
            byte[] m_data = Convert.FromBase64String(_cipherText);
            return Encoding.UTF8.GetString(Process(false, m_data, _seedKey));
        }

        /// <summary>
        /// 현금영수증번호 복호화
        /// 암호화된 값과 평문이 섞여 저장되어 있으므로, 복호화되지 않는 값은 평문으로 보고 그대로 돌려준다.
        /// </summary>
        /// <param name="_cashNo">암호문 또는 평문</param>
        /// <param name="_seedKey">16자리 키</param>
        /// <returns>평문</returns>
        public static string DecryptCashNo(string _cashNo, string _seedKey)
        {
            try
            {
                return Decrypt(_cashNo, _seedKey);
            }
            catch (FormatException)
            {
                return _cashNo;
            }
            catch (CryptoException)
            {
                return _cashNo;
            }
        }

        private static byte[] Process(bool _isEncrypt, byte[] _data, string _seedKey)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new SeedEngine(), new Pkcs7Padding());
            cipher.Init(_isEncrypt, new KeyParameter(Encoding.UTF8.GetBytes(_seedKey)));
            return cipher.DoFinal(_data);
        }
    }
}
