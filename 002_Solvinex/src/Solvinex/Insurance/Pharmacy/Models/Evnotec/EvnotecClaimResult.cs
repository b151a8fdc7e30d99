/*
 * Outcome of a claim as JSON: a success flag, a message and the claim key. Only the three marked
 * properties are serialized.
 */
using Newtonsoft.Json;

namespace Solvinex.Insurance.Pharmacy.Models.Evnotec
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EvnotecClaimResult
    {
        [JsonProperty(PropertyName = "isSuccess")]
        public bool IsSuccess { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
}
