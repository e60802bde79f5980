/*
 * Runs FCMClient against a local push server that is started for each test with a known server
 * key. The first test checks that a topic message gets a message id and reaches the server with
 * the expected JSON. The second checks that a wrong key is refused and nothing is recorded. The
 * constructor saves FCMClient's static endpoint and key and points them at the server, and Dispose
 * puts them back. Tests that change them in parallel would clash.
 */
using System;
using System.Threading.Tasks;
using FcmServer;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenroTix.Services;

namespace ZenroTix.Tests
{
    /// <summary>
    /// FCMClient against the FCM server stand-in. FCMClient's settings are static, so they are put
    /// back after each test.
    /// </summary>
    public class FCMClientTests : IDisposable
    {
        private const string ServerKey = "test-server-key";

        private readonly PushServer _server;
        private readonly string _previousEndpoint;
        private readonly string _previousServerKey;

        public FCMClientTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own server and
            // reads the settings before changing them.
            _server = PushServer.Start(ServerKey);
            _previousEndpoint = FCMClient.Endpoint;
            _previousServerKey = FCMClient.ServerKey;
            FCMClient.Endpoint = _server.Endpoint;
            FCMClient.ServerKey = ServerKey;
        }

        public void Dispose()
        {
            FCMClient.Endpoint = _previousEndpoint;
            FCMClient.ServerKey = _previousServerKey;
            _server.Dispose();
        }

        [Fact]
        public async Task SendMessageAsync_ToATopic_AnswersAMessageIdAndTheServerKeepsTheMessage()
        {
            var message = new Message
            {
                To = "/topics/partner-1",
                Notification = new Notification { Title = "New Challenge", Body = "Cook dinner" },
                Priority = MessagePriority.High
            };

            var response = await new FCMClient().SendMessageAsync(message);

            var topicResponse = Assert.IsType<TopicMessageResponse>(response);
            Assert.NotNull(topicResponse.MessageId);
            // Assert.Single also proves the message was sent exactly once. The raw body is parsed
            // as JSON to check the names on the wire, for example that MessagePriority.High goes
            // out as "high".
            var received = JObject.Parse(Assert.Single(_server.Received));
            Assert.Equal("/topics/partner-1", (string)received["to"]);
            Assert.Equal("New Challenge", (string)received["notification"]["title"]);
            Assert.Equal("high", (string)received["priority"]);
        }

        [Fact]
        public async Task SendMessageAsync_WithAWrongServerKey_ThrowsFCMUnauthorizedException()
        {
            // Only the client's key changes; the server still expects the key it was started with.
            // Dispose restores the static key afterwards.
            FCMClient.ServerKey = "wrong-key";
            var message = new Message
            {
                To = "/topics/partner-1",
                Notification = new Notification { Title = "New Challenge" }
            };

            await Assert.ThrowsAsync<FCMUnauthorizedException>(() => new FCMClient().SendMessageAsync(message));
            Assert.Empty(_server.Received);
        }
    }
}
