/*
 * Maps the JSON reply to a downstream FCM send onto typed properties: multicast id, success and
 * failure counts, canonical id count and per-message results. JsonProperty binds each one to its
 * snake_case key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenroTix.Services
{
    /// <summary>
    /// Implementing IFCMResponse lets this reply be handled wherever that interface is expected.
    /// </summary>
    public class DownstreamMessageResponse :IFCMResponse
    {
        [JsonProperty(PropertyName = "multicast_id")]
        public long MulticastId { get; set; }

        [JsonProperty(PropertyName = "success")]
        public long Success { get; set; }

        [JsonProperty(PropertyName = "failure")]
        public long Failure { get; set; }

        [JsonProperty(PropertyName = "canonical_ids")]
        public long CanonicalIds { get; set; }

        [JsonProperty(PropertyName = "results")]
        public IList<MessageResult> Results { get; set; }
    }
}
