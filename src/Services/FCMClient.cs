using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ZenroTix.Services
{
    /// <summary>
    /// Sends push messages in the FCM legacy HTTP format to Endpoint, authorised with ServerKey.
    /// </summary>
    public class FCMClient
    {
        /// <summary>
        /// One HttpClient for every instance, so sends reuse connections.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly ISerializer _serializer = new JsonNetSerializer();

        /// <summary>
        /// The send address; the FCM legacy send address unless the host sets another.
        /// </summary>
        public static string Endpoint { get; set; } = "https://fcm.googleapis.com/fcm/send";

        /// <summary>
        /// The FCM server key. The code holds none: the host sets it, and until then every send is
        /// refused with FCMUnauthorizedException.
        /// </summary>
        public static string ServerKey { get; set; }

        /// <summary>
        /// Answers TopicMessageResponse for a "/topics/" target, DownstreamMessageResponse
        /// otherwise. Throws FCMUnauthorizedException on 401 and FCMException on any other failure.
        /// </summary>
        public async Task<IFCMResponse> SendMessageAsync(Message message)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, Endpoint))
            {
                request.Headers.TryAddWithoutValidation("Authorization", "key=" + ServerKey);
                request.Content = new StringContent(_serializer.Serialize(message), Encoding.UTF8, "application/json");

                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new FCMUnauthorizedException();
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new FCMException(response.StatusCode, body);
                    }

                    if (message.To != null && message.To.StartsWith("/topics/", StringComparison.Ordinal))
                    {
                        return _serializer.Deserialize<TopicMessageResponse>(body);
                    }

                    return _serializer.Deserialize<DownstreamMessageResponse>(body);
                }
            }
        }
    }
}
