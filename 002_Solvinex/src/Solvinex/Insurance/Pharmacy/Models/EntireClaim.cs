/*
 * Models a claim as a bundle of request parameters and a body. The body serializes to JSON under
 * the keys patient and prescriptions through CommonUtility.SerializeJson. ToEncryptedString passes
 * that same JSON text through ToEncryptedBase64Url.
 */
using System.Collections.Generic;
using Solvinex.Insurance.Pharmacy.Models.Primitives;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models
{
    public class ClaimBundle
    {
        /// <summary>
        /// Both parts start non-null, which ClaimData.ToClaimBundle relies on when it fills them.
        /// </summary>
        public ClaimParameters Parameters { get; set; } = new ClaimParameters();
        public ClaimInfo Body { get; set; } = new ClaimInfo();
    }
    
    [JsonObject(MemberSerialization.OptIn)]
    public class ClaimInfo
    {
        [JsonProperty("patient")]
        public PatientInfo Patient { get; set; } = new PatientInfo();

        [JsonProperty("prescriptions")]
        public List<PrescriptionInfo> Prescriptions { get; set; } = new List<PrescriptionInfo>();

        public override string ToString() => CommonUtility.SerializeJson(this);
        public string ToEncryptedString() => ToString().ToEncryptedBase64Url();
    }
}
