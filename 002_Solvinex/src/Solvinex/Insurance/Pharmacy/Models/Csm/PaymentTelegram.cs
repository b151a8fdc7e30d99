/*
 * Extends the pipe-split request telegram by decrypting its content in a way chosen by the
 * telegram type. The base constructor runs first and fills Type and Content. Init then takes one
 * of three paths: an encrypted request envelope whose inner body holds payment data, a URL-safe
 * Base64 encrypted payment body, or a URL-safe Base64 encrypted claim bundle. Keep-alive telegrams
 * and unrecognised types leave all three decoded properties null.
 */
using Solvinex.Insurance.Pharmacy.Models.Evnotec;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Solvinex.Insurance.Pharmacy.Models.Zendazo;
using NeoSmart.Utils;
using System.Collections.Generic;
using System.Text;
using PharmUtil;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    public class PaymentTelegram : RequestTelegram
    {
        public RequestContent DecryptedContent { get; private set; }
        public PaymentInfo PaymentInfo { get; private set; }
        public EvnotecClaimBundle ClaimBundle { get; private set; }

        public PaymentTelegram(IEnumerable<byte> bytes) : base(bytes)
        {
            Init();
        }

        public PaymentTelegram(string telegram) : base(telegram)
        {
            Init();
        }

        /// <summary>
        /// Must run after the base constructor. On a keep-alive telegram, Type and Content were
        /// never set, so it returns before any decryption.
        /// </summary>
        private void Init()
        {
            if (IsAlive)
            {
                return;
            }

            string json;
            string decryptedJson;

            switch(Type)
            {
                case Constants.AUTO_CLAIM_ID:
                    json = AES128Utility.Decrypt(Content);
                    DecryptedContent = json.DeserializeJson<RequestContent>();

                    // The envelope's body is decoded from URL-safe Base64 and decrypted again, so
                    // the payment data sits under two layers of encryption in this path.
                    var bodyData = AES128Utility.Decrypt(UrlBase64.Decode(DecryptedContent.BodyData));
                    decryptedJson = Encoding.UTF8.GetString(bodyData);
                    PaymentInfo = decryptedJson.DeserializeJson<PaymentInfo>();
                    break;

                case Constants.WEB_CLAIM_ID:
                    bodyData = AES128Utility.Decrypt(UrlBase64.Decode(Content));
                    decryptedJson = Encoding.UTF8.GetString(bodyData);
                    PaymentInfo = decryptedJson.DeserializeJson<PaymentInfo>();
                    break;

                // Kiosk telegrams carry a claim bundle rather than payment info, so only
                // ClaimBundle is set here.
                case Constants.KIOSK_CLAIM_ID:
                    bodyData = AES128Utility.Decrypt(UrlBase64.Decode(Content));
                    decryptedJson = Encoding.UTF8.GetString(bodyData);
                    ClaimBundle = decryptedJson.DeserializeJson<EvnotecClaimBundle>();
                    break;
            }
        }
    }
}
