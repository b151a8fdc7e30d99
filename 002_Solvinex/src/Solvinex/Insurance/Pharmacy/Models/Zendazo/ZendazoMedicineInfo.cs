/*
 * Holds one drug line of a prescription read from JSON with Korean key names. Dose, dose count and
 * total dose stay as text with a default of "0". ZendazoPrescriptionInfo.Normalize copies them
 * unchanged into MedicineInfo.
 */
using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Zendazo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ZendazoMedicineInfo
    {
        /// <summary>
        /// 약품명
        /// </summary>
        [JsonProperty("약품명")]
        public string Name { get; set; } = "";

        /// <summary>
        /// 약품코드
        /// </summary>
        [JsonProperty("약품코드")]
        public string Code { get; set; } = "";

        /// <summary>
        /// 투약량
        /// </summary>
        [JsonProperty("투약량")]
        public string Dose { get; set; } = "0";

        /// <summary>
        /// 투여횟수
        /// </summary>
        [JsonProperty("투여횟수")]
        public string NumberOfDoses { get; set; } = "0";

        /// <summary>
        /// 총투약량
        /// </summary>
        [JsonProperty("총투약량")]
        public string TotalDose { get; set; } = "0";
    }
}
