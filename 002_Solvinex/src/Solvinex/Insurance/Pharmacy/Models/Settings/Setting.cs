using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Settings
{
    /// <summary>
    /// The pharmacy code issued for a business number, kept in Setting.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Setting
    {
        [JsonProperty("pharmacyCode")]
        public string PharmacyCode { get; set; }

        [JsonProperty("businessNumber")]
        public string BusinessNumber { get; set; }
    }
}
