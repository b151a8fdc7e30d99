/*
 * The JSON shape of one prescription and its medicines in the common claim format that Claim2
 * sends after Normalize. The charges and MDate are ints, while dates and medicine quantities stay
 * strings.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using PharmacyAPI;

namespace Solvinex.Insurance.Pharmacy.Models
{
    /// <summary>
    /// One prescription of a claim, in the common format (see <see cref="Zendazo.ZendazoPrescriptionInfo.Normalize"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrescriptionInfo
    {
        [JsonProperty("receiptNumber")]
        public string ReceiptNumber { get; set; }

        [JsonProperty("prescriptionNumber")]
        public string PrescriptionNumber { get; set; }

        [JsonProperty("chargeDate")]
        public string ChargeDate { get; set; }

        [JsonProperty("pdate")]
        public string PDate { get; set; }

        [JsonProperty("mdate")]
        public int MDate { get; set; }

        [JsonProperty("individualCharge")]
        public int IndividualCharge { get; set; }

        [JsonProperty("organizationCharge")]
        public int OrganizationCharge { get; set; }

        [JsonProperty("uninsuredCharge")]
        public int UninsuredCharge { get; set; }

        [JsonProperty("paidCharge")]
        public int PaidCharge { get; set; }

        [JsonProperty("dcode")]
        public string DCode { get; set; }

        [JsonProperty("hospitalName")]
        public string HospitalName { get; set; }

        [JsonProperty("hospitalInstCode")]
        public string HospitalInstCode { get; set; }

        /// <summary>
        /// A prescription deserialized from JSON without a "pharmacy" key still has an empty
        /// PharmacyInfo instead of null. An explicit null in the JSON still sets it to null.
        /// </summary>
        [JsonProperty("pharmacy")]
        public PharmacyInfo PharmacyInfo { get; set; } = new PharmacyInfo();

        /// <summary>
        /// Also starts as an empty list, so a missing "medicines" key gives no medicines instead of
        /// null.
        /// </summary>
        [JsonProperty("medicines")]
        public List<MedicineInfo> MedicineInfos { get; set; } = new List<MedicineInfo>();
    }

    /// <summary>
    /// One medicine line. Quantity, count and total are kept as strings, exactly as the JSON gives
    /// them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MedicineInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("qty")]
        public string Qty { get; set; }

        [JsonProperty("cnt")]
        public string Cnt { get; set; }

        [JsonProperty("tqty")]
        public string Tqty { get; set; }
    }
}
