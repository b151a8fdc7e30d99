/*
 * JSON envelope carried by auto-claim telegrams. PaymentTelegram decrypts the telegram content
 * into this type, then decodes and decrypts BodyData to get the payment info. With opt-in
 * serialization, only the properties marked with JsonProperty are read or written.
 */
using Solvinex.Insurance.Pharmacy.Models.Utilities;
using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Csm
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RequestContent
    {
        [JsonProperty(PropertyName = "sender")]
        public string Sender { get; set; }

        [JsonProperty(PropertyName = "insurerCode")]
        public string InsurerCode { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "hospitalKey")]
        public string HospitalKey { get; set; }

        [JsonProperty(PropertyName = "messageId")]
        public string MessageId { get; set; }

        [JsonProperty(PropertyName = "bodyData")]
        public string BodyData { get; set; }

        public override string ToString()
        {
            return this.SerializeJson();
        }
    }
}
