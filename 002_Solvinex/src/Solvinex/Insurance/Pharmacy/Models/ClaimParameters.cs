using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.JsonConverters;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

using PharmacyTerm;

namespace Solvinex.Insurance.Pharmacy.Models
{
    /// <summary>
    /// The claim's parameters sent beside the encrypted <see cref="ClaimInfo"/> (see <see cref="Csm.AutoClaimParameters"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ClaimParameters
    {
        /// <summary>
        /// 요양기관 기호
        /// </summary>
        [JsonProperty("oid")]
        public string PharmacyCode { get; set; }

        /// <summary>
        /// 환자명
        /// </summary>
        [JsonProperty("name")]
        public string PatientName { get; set; }

        /// <summary>
        /// 환자 연락처
        /// </summary>
        [JsonProperty("tel")]
        [JsonConverter(typeof(ContactJsonConverter))]
        public Contact PatientContact { get; set; }

        /// <summary>
        /// 주민등록번호
        /// </summary>
        public Rrn Rrn { get; set; }

        /// <summary>
        /// 주민등록번호. JSON 변환용. Base64, AES128 인코딩
        /// </summary>
        [JsonProperty("rrn")]
        public string JSON_rrn => Rrn?.ToString().ToEncryptedBase64Url();

        /// <summary>
        /// 보험사
        /// </summary>
        [JsonProperty("insurer")]
        [JsonConverter(typeof(InsurerJsonConverter))]
        public Insurer Insurer { get; set; }

        /// <summary>
        /// 가상팩스번호
        /// </summary>
        [JsonProperty("fax")]
        public string VirtualFaxNumber { get; set; }

        /// <summary>
        /// 은행명
        /// </summary>
        [JsonProperty("bank")]
        public string BankName { get; set; }

        /// <summary>
        /// 계좌번호
        /// </summary>
        [JsonProperty("account")]
        public string BankAccountNumber { get; set; }

        /// <summary>
        /// 수익자명
        /// </summary>
        [JsonProperty("beneficiary")]
        public string BeneficiaryName { get; set; }
    }
}
