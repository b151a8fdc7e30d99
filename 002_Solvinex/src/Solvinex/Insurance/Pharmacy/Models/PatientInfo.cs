/*
 * The patient block of a claim as JSON. Only the tagged properties are written, all as plain
 * strings except the insurer, which goes through InsurerJsonConverter.
 */
using Newtonsoft.Json;

using Solvinex.Insurance.Pharmacy.Models.JsonConverters;

using PharmacyTerm;

namespace Solvinex.Insurance.Pharmacy.Models
{
    /// <summary>
    /// The patient of a claim (<see cref="ClaimInfo.Patient"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PatientInfo
    {
        /// <summary>
        /// Claim2 fills name, sex, age and birth from the first prescription and the remaining
        /// fields from the claim info.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sex")]
        public string Sex { get; set; }

        [JsonProperty("age")]
        public string Age { get; set; }

        [JsonProperty("birth")]
        public string Birth { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("bank")]
        public string Bank { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("insurer")]
        [JsonConverter(typeof(InsurerJsonConverter))]
        public Insurer Insurer { get; set; }

        [JsonProperty("diagnosisName")]
        public string DiagnosisName { get; set; }

        [JsonProperty("beneficiaryName")]
        public string BeneficiaryName { get; set; }
    }
}
