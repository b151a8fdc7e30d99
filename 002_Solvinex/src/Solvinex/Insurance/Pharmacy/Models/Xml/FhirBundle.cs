using System.Xml.Serialization;

namespace Solvinex.Insurance.Pharmacy.Models.Xml
{
    /// <summary>
    /// Represents a FHIR Bundle.
    /// </summary>
    [XmlRoot(ElementName = "Bundle", Namespace = "http://hl7.org/fhir")]
    public class FhirBundle
    {
        /// <summary>
        /// Only the total element of the Bundle is mapped; every other element is ignored when
        /// reading.
        /// </summary>
        [XmlElement(ElementName = "total")]
        public TotalElement Total { get; set; }
    }

    /// <summary>
    /// Represents a Total element with a Value attribute.
    /// </summary>
    public class TotalElement
    {
        /// <summary>
        /// The count is held as a string exactly as it appears in the value attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }
}
