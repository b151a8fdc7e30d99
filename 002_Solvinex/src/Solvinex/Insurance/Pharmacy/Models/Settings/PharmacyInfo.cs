using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Settings
{
    /// <summary>
    /// Information about a pharmacy.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PharmacyInfo
    {
        /// <summary>
        /// Name of the pharmacy.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Business number of the pharmacy.
        /// </summary>
        [JsonProperty("bizno")]
        public string BusinessNumber { get; set; }

        /// <summary>
        /// Address of the pharmacy.
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PharmacyInfo"/> class.
        /// </summary>
        public PharmacyInfo()
        {
            // Default constructor.
            // This constructor is used when an object is created without specifying any parameters.
            // It does not perform any additional initialization.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PharmacyInfo"/> class with the specified field values.
        /// </summary>
        /// <param name="name">The name of the pharmacy.</param>
        /// <param name="businessNumber">The business number of the pharmacy.</param>
        /// <param name="address">The address of the pharmacy.</param>
        public PharmacyInfo(string name, string businessNumber, string address)
        {
            // Field initialization constructor.
            // This constructor is used to create an object with specific field values.
            // It assigns the provided values to the corresponding fields in the class.

            Name = name;
            // The values are stored exactly as given; nothing here checks them.
            BusinessNumber = businessNumber;
            // A null address is accepted here.
            Address = address;
        }
    }
}
