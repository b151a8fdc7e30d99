/*
 * Claim bundle sent by kiosk telegrams, pairing one insurance claim with a list of dispensing
 * records under a claim key. PaymentTelegram deserializes it from the decrypted kiosk content.
 * Validate checks the claim and then each record in turn, stopping at the first failure.
 */
using Solvinex.Insurance.Pharmacy.Models.Zendazo;
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solvinex.Insurance.Pharmacy.Models.Evnotec
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EvnotecClaimBundle : IValidatable
    {
        [JsonProperty(PropertyName = "청구키")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "보험청구정보")]
        public EvnotecClaimInfo ClaimInfo { get; set; } = new EvnotecClaimInfo();

        [JsonProperty(PropertyName = "조제정보")]
        public List<ZendazoPrescriptionInfo> PrescriptionInfos { get; set; } = new List<ZendazoPrescriptionInfo>();

        public override string ToString()
        {
            return this.SerializeJson();
        }

        /// <summary>
        /// Null and empty prescription lists report the same missing-data message. The claim info
        /// is checked before any prescription, and the first invalid result is returned unchanged,
        /// so a caller sees only one problem at a time.
        /// </summary>
        public ValidationResult Validate()
        {
            if (ClaimInfo == null)
            {
                return new ValidationResult(false, "보험청구정보 누락");
            }
            if (PrescriptionInfos == null)
            {
                return new ValidationResult(false, "조제정보 누락");
            }
            if (PrescriptionInfos.Count == 0)
            {
                return new ValidationResult(false, "조제정보 누락");
            }

            var validationResult = ClaimInfo.Validate();

            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            foreach (var p in PrescriptionInfos)
            {
                var result = p.Validate();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            return new ValidationResult(true, null);
        }
    }
}
