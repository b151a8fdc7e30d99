/*
 * Sends one request per call to the CSM server's web port. Each public method builds parameters,
 * and Call joins them with '|', opens a new TCP connection, writes them with a trailing Etx, and
 * reads until the reply ends with Etx. The reply is returned without that marker, and some methods
 * then parse it as JSON and turn its status and key into a result or an exception. No connection
 * or buffer is kept between calls.
 */
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using System;
using System.Net.Sockets;
using System.Text;
using PharmacyTerm;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Solvinex.Insurance.Pharmacy.Models.Settings;
using Newtonsoft.Json.Linq;
using System.IO;
using PharmUtil;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    // 웹 전용 remote 서버.
    public class CsmWebClient
    {
        private const char Etx = Constants.END_CHAR;

        /// <summary>
        /// Applied as both the send and the receive timeout of each connection, 10,000 ms each.
        /// </summary>
        private readonly TimeSpan _timeout = TimeSpan.FromSeconds(10.0);

        // 크레소티_약국 프로그램 개발가이드, 페이지 5.
        /// <summary>
        /// 크레소티가 수집하여보내는 정보는 반드시disconnect()로 접속종료를 하도록 합니다
        /// </summary>
        /// <param name="pharmacyCode">요양기관번호</param>
        /// <returns></returns>
        public string ExecEvnotecInsurerList(string pharmacyCode)
        {
            // A whitespace-only code is rejected as well, also as ArgumentNullException.
            if (CommonUtility.IsNullOrWhitespace(pharmacyCode))
                throw new ArgumentNullException(nameof(pharmacyCode));

            return Call("CRESOTI_INSU_LIST", pharmacyCode);
        }

        // 크레소티_약국 프로그램 개발가이드, 페이지 6.
        /// <summary>
        /// 실손보험 청구 가능 여부확인 파라미터를 전송하여 보험 가능 여부를 확인하는 방법입니다. 크레소티가 보험 가입 정보를 확인 후 가능 여부를 전송합니다.
        /// </summary>
        /// <returns></returns>
        public string ExecCheckInsurer(Rrn rrn, Insurer insurer, string pharmacyCode)
        {
            // Only the Rrn is AES-encrypted; the pharmacy code and insurer code are sent as plain
            // text.
            return Call("CRESOTI_INSU_CHECK", pharmacyCode, insurer.Code, AES128Utility.Encrypt(rrn.ToString()));
        }

        public string ExecEvnotecCode(string pharmacyName, string pharmacyBusinessNumber, string pharmacyAddress)
        {
            string paramJson = CommonUtility.SerializeJson(new PharmacyInfo(pharmacyName, pharmacyBusinessNumber, pharmacyAddress));

            string result = Call("CRESOTI_CODE", paramJson);
            // The code is the value of the reply object's first property, whatever its name; for
            // example, a reply with the single property "x":"123" returns "123".
            JToken first = JObject.Parse(result).First;
            string pharmacyCode = ((JProperty)first).Value.ToString();
            return pharmacyCode;
        }

        // Send Pharmacy Receipt api. for Web
        public ResultOfSendPharmReceipt ExecSendPharmReceipt(ClaimBundle bundle)
        {
            string param1 = CommonUtility.SerializeJson(bundle.Parameters);
            string param2 = bundle.Body.ToEncryptedString();

            string result = Call("SEND_PHARM_RECEIPT", bundle.Parameters.PharmacyCode, param1, param2);
            Log.Write("ExecSendPharmReceipt result: " + result);

            JObject resultJson = JObject.Parse(result);
            
            // Status is compared to OK case-insensitively; a missing status gives false, and a
            // missing key gives null.
            var resultStatus = resultJson["status"]?.ToString().ToUpper();
            var key = resultJson["key"]?.ToString();
            return new ResultOfSendPharmReceipt(resultStatus == "OK", key);
        }

        // 자동청구시 보험사 체크가 되는 경우 전송하는 API입니다.(웹전용)
        public string ExecSendPharmReceiptAuto(Rrn rrn, ClaimInfo claimInfo, string pharmacyCode, string comp, string messageId)
        {
            string param1 = CommonUtility.SerializeJson(new AutoClaimParameters()
            {
                Comp = comp,
                PharmacyCode = pharmacyCode,
                Rrn = rrn
            });
            string param2 = claimInfo.ToEncryptedString();
            string param3 = messageId;

            string result = Call("SEND_PHARM_RECEIPT_AUTO", pharmacyCode, param1, param2, param3);
            JObject resultJson = JObject.Parse(result);
            var resultStatus = resultJson["status"]?.ToString().ToUpper();
            var key = resultJson["key"]?.ToString();
            var isSuccessful = resultStatus == "OK";

            // Unlike ExecSendPharmReceipt, a non-OK status throws with the status in the message
            // instead of returning a flag.
            if (!isSuccessful)
            {
                throw new Exception($"결과값이 '{resultStatus}'입니다.");
            }

            return key;
        }

        public string ExecEvnotecCustomerInfo(string rrn)
        {
            if (string.IsNullOrEmpty(rrn))
                throw new ArgumentException("rrn 값이 비어있으나 null입니다. rrn: [" + rrn + "]");

            Rrn _rrn = new Rrn(rrn);

            JObject json = new JObject(new JProperty("rrn", _rrn.ToString(true)));
            return Call("CRESOTI_CUSTOMER_INFO", json.ToString());
        }

        public string ExecSendBitAlim(string insurantName, Contact insurantContact, string pharmacyName, string pharmacyBusinessNumber)
        {
            string paramInsurerName = insurantName.ToEncryptedBase64Url();
            string paramContact = insurantContact.ToString().ToEncryptedBase64Url();
            string paramPharmacyName = pharmacyName.ToEncryptedBase64Url();
            string paramBusinessNumber = pharmacyBusinessNumber.ToEncryptedBase64Url();

            // The business number is sent before the pharmacy name, the reverse of the parameter
            // order.
            return Call("SEND_BIT_ALIM", paramInsurerName, paramContact, paramBusinessNumber, paramPharmacyName);
        }

        /// <summary>
        /// For example, Call("A", "B") writes "A|B" plus Etx on a new connection and returns the
        /// reply with its last character, the Etx, removed.
        /// </summary>
        private string Call(params string[] items)
        {
            using (TcpClient client = new TcpClient(Constants.CSM_SERVER_ADDRESS, Constants.CSM_WEB_PORT))
            {
                client.SendTimeout = (int)_timeout.TotalMilliseconds;
                client.ReceiveTimeout = (int)_timeout.TotalMilliseconds;

                using (NetworkStream stream = client.GetStream())
                {
                    string content = string.Join("|", items);
                    SendString(content, stream);

                    string result = ReceiveString(stream);
                    return result.Substring(0, result.Length - 1);
                }
            }
        }

        private void SendString(string content, NetworkStream stream)
        {
            string telegram = content + Etx;
            Log.Write($"[CsmWebClient] [SendString] telegram: '{telegram}'");
            using (MemoryStream memoryStream = new MemoryStream(telegram.GetBytes()))
            {
                memoryStream.CopyStream(stream);
            }
        }

        private string ReceiveString(NetworkStream stream)
        {
            var builder = new StringBuilder();
            // Keeps the bytes of a character split across two reads until the rest arrives.
            Decoder decoder = Encoding.UTF8.GetDecoder();

            // Reading stops only when a read ends exactly on Etx; an Etx in the middle of the
            // received text does not end the loop.
            do
            {
                byte[] buffer = new byte[Constants.BUFFER_SIZE];
                int readSize = stream.Read(buffer, 0, Constants.BUFFER_SIZE);
                if (readSize <= 0)
                    throw new IOException("스트림의 끝에 도달했습니다. 서버와 연결이 끊긴것같습니다.");

                char[] chunk = new char[decoder.GetCharCount(buffer, 0, readSize)];
                builder.Append(chunk, 0, decoder.GetChars(buffer, 0, readSize, chunk, 0));
            } while (builder.Length == 0 || builder[builder.Length - 1] != Etx);

            return builder.ToString();
        }
    }

    /// <summary>
    /// Holds whether the receipt upload reported OK, and the key the server returned.
    /// </summary>
    public class ResultOfSendPharmReceipt
    {
        public bool IsSuccess { get; set; }
        public string Key { get; set; }

        public ResultOfSendPharmReceipt()
        {
            
        }

        public ResultOfSendPharmReceipt(bool isSuccess, string key)
        {
            IsSuccess = isSuccess;
            Key = key;
        }
    }
}
