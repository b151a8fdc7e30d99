/*
 * Maps an XML root named insurers whose repeated insurer elements fill Items directly.
 */
using System.Xml.Serialization;

namespace PharmacyTerm
{
    [XmlRoot("insurers")]
    public class Insurers
    {
        [XmlElement("insurer")]
        public Insurer[] Items { get; set; }
    }
}
