using Newtonsoft.Json;

namespace PharmacyAPI
{
    /// <summary>
    /// The pharmacy of one prescription (<see cref="Solvinex.Insurance.Pharmacy.Models.PrescriptionInfo.PharmacyInfo"/>);
    /// not the pharmacy settings of Solvinex.Insurance.Pharmacy.Models.Settings.PharmacyInfo.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PharmacyInfo
    {
        /// <summary>
        /// 약국명
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 약국사업자번호
        /// </summary>
        [JsonProperty("bnum")]
        public string BNum { get; set; }

        /// <summary>
        /// 요양기관기호
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// 약국 지부코드(지역)
        /// </summary>
        [JsonProperty("area")]
        public string Area { get; set; }
    }
}
