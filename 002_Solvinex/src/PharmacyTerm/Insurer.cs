/*
 * Describes an insurer for both XML and JSON. XML uses lower-case element names, while JSON is
 * opt-in and writes only members marked JsonProperty. As a result, _DataYN goes to XML alone and
 * the two computed flags go to JSON alone. Equality and hashing rest solely on Code.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PharmacyTerm
{
    [XmlRoot("insurer")]
    [JsonObject(MemberSerialization.OptIn)]
    public class Insurer : System.IEquatable<Insurer>
    {
        /// <summary>
        /// True unless Contact is "N" in either case; a null Contact also gives true.
        /// </summary>
        [XmlIgnore]
        [JsonProperty("NeedsVirtualFax")]
        public bool IsVirtualFaxRequired => Contact?.ToUpper() != "N";

        /// <summary>
        /// Only "Y" or "y" in _DataYN gives true; null gives false.
        /// </summary>
        [XmlIgnore]
        [JsonProperty("IsPartnership")]
        public bool IsPartnership => _DataYN?.ToUpper() == "Y";

        [JsonProperty("Code")]
        [XmlElement("code")]
        public string Code { get; set; }

        [JsonProperty("Name")]
        [XmlElement("name")]
        public string Name { get; set; }

        [JsonProperty("Contact")]
        [XmlElement("vfax")]
        public string Contact { get; set; }

        [XmlElement("datayn")]
        public string _DataYN { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances.
        /// </summary>
        public Insurer() { }
        public Insurer(string code)
        {
            Code = code;
        }

        public Insurer(string code, string name, string contact = null)
        {
            Code = code;
            Name = name;
            Contact = contact;
        }


        #region Comparing
        public override bool Equals(object obj) => Equals(obj as Insurer);
        public override int GetHashCode() => Code?.GetHashCode() ?? 0;
        /// <summary>
        /// Two insurers with the same Code are equal whatever their names, and two insurers with
        /// null Codes are equal as well.
        /// </summary>
        public bool Equals(Insurer insurer) => !(insurer is null) && Code == insurer.Code;
        public static bool operator ==(Insurer a, Insurer b)
        {
            if (a is null && b is null) return true;
            return a?.Equals(b) ?? false;
        }
        public static bool operator !=(Insurer a, Insurer b) => !(a == b);
        #endregion
    }
}
