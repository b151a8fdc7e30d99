/*
 * Holds the fields sent in an auto-claim request. Opt-in JSON serialization writes only the
 * members that carry a JSON name, so the Rrn object is never written directly. Its text goes out
 * through the read-only rrn property instead.
 */
using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AutoClaimParameters
    {
        /// <summary>
        /// 보험사
        /// </summary>
        [JsonProperty("comp")]
        public string Comp { get; set; }

        /// <summary>
        /// 요양기관 기호
        /// </summary>
        [JsonProperty("oid")]
        public string PharmacyCode { get; set; }

        /// <summary>
        /// 주민등록번호
        /// </summary>
        public Rrn Rrn { get; set; }

        /// <summary>
        /// 주민등록번호. JSON 변환용. Base64, AES128 인코딩
        /// </summary>
        [JsonProperty("rrn")]
        public string JSON_rrn
        {
            get
            {
                if (Rrn == null)
                {
                    return null;
                }
                else
                {
                    // Rrn.ToString() joins the front and back parts with no hyphen.
                    // ToEncryptedBase64Url then encrypts that text with AES128 and encodes it as
                    // URL-safe Base64 with the padding discarded.
                    return Rrn.ToString().ToEncryptedBase64Url();
                }
            }
        }
    }
}
