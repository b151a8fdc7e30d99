/*
 * Maps payment JSON with short keys to typed properties, using custom converters for resident
 * numbers, contacts and the payment date, and exposes the insurer code and name as one Insurer
 * value.
 */
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Newtonsoft.Json;
using System;
using PharmacyTerm;
using Solvinex.Insurance.Pharmacy.Models.Utilities;

namespace Solvinex.Insurance.Pharmacy.Models.Zendazo
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are read or written, so the computed Insurer
    /// property is never serialized itself.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PaymentInfo
    {
        /// <summary>
        /// 환자이름
        /// </summary>
        [JsonProperty("Pname")]
        public string PatientName { get; set; }

        /// <summary>
        /// 환자주민번호
        /// </summary>
        [JsonProperty("Prrn")]
        [JsonConverter(typeof(JsonConverters.RrnJsonConverter))]
        public Rrn PatientRrn { get; set; }

        /// <summary>
        /// 환자전화번호
        /// </summary>
        [JsonProperty("Ptel")]
        [JsonConverter(typeof(JsonConverters.ContactJsonConverter))]
        public Contact PatientContact { get; set; }

        [JsonProperty("Cname")]
        public string BeneficiaryName { get; set; }

        [JsonProperty("Crrn")]
        [JsonConverter(typeof(JsonConverters.RrnJsonConverter))]
        public Rrn BeneficiaryRrn { get; set; }

        [JsonProperty("Ctel")]
        [JsonConverter(typeof(JsonConverters.ContactJsonConverter))]
        public Contact BeneficiaryContact { get; set; }

        [JsonProperty("Cbank")]
        public string BankName { get; set; }

        [JsonProperty("Caccount")]
        public string BankAccountNumber { get; set; }

        [JsonProperty("PayDate")]
        [JsonConverter(typeof(JsonConverters.DateTimeJsonConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("InsurerCode")]
        public string InsurerCode { get; set; }

        [JsonProperty("InsurerName")]
        public string InsurerName { get; set; }

        /// <summary>
        /// The getter returns null when InsurerCode is blank and otherwise builds a new Insurer on
        /// every read; setting null clears both the code and the name.
        /// </summary>
        public Insurer Insurer
        {
            get
            {
                if (InsurerCode.IsNullOrWhitespace()) return null;
                return new Insurer(InsurerCode, InsurerName, null);
            }
            set
            {
                InsurerCode = value?.Code;
                InsurerName = value?.Name;
            }
        }

        [JsonProperty("DigNm")]
        public string DiagnosisName { get; set; }
    }
}
