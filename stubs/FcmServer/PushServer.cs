// Stand-in for the Firebase Cloud Messaging server (not served here), which would push messages to
// devices. Server: plain stand-in. An HTTP endpoint on 127.0.0.1 that takes the FCM legacy send
// format (JSON with "to" or "registration_ids", header "Authorization: key=<server key>"), keeps each
// message it accepts and answers a message id. It pushes to no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FcmServer
{
    public sealed class PushServer : IDisposable
    {
        private const string SendPath = "/fcm/send";

        private readonly string _serverKey;
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _gate = new object();
        private readonly List<string> _received = new List<string>();
        private long _lastId;

        private PushServer(string serverKey, int port)
        {
            _serverKey = serverKey;
            Endpoint = $"http://127.0.0.1:{port}{SendPath}";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// The full send URL, for FCMClient.Endpoint.
        /// </summary>
        public string Endpoint { get; }

        /// <summary>
        /// A copy of the JSON bodies of the messages accepted so far, oldest first.
        /// </summary>
        public IReadOnlyList<string> Received
        {
            get
            {
                lock (_gate)
                {
                    return _received.ToList();
                }
            }
        }

        /// <summary>
        /// Starts a server on a free port of 127.0.0.1 that accepts requests carrying this key.
        /// </summary>
        public static PushServer Start(string serverKey)
        {
            var server = new PushServer(serverKey, FreePort());
            server._listener.Start();
            Task.Run(server.ServeAsync);
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    // Disposed: stop serving.
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            try
            {
                if (request.HttpMethod != "POST" || request.Url.AbsolutePath != SendPath)
                {
                    Reply(context, HttpStatusCode.NotFound, "Not Found");
                    return;
                }
                if (request.Headers["Authorization"] != "key=" + _serverKey)
                {
                    Reply(context, HttpStatusCode.Unauthorized, "Unauthorized");
                    return;
                }

                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                JObject message;
                try
                {
                    message = JObject.Parse(body);
                }
                catch (JsonException)
                {
                    Reply(context, HttpStatusCode.BadRequest, "JSON_PARSING_ERROR");
                    return;
                }

                var to = (string)message["to"];
                var registrationIds = message["registration_ids"] as JArray;
                if (string.IsNullOrEmpty(to) && (registrationIds == null || registrationIds.Count == 0))
                {
                    Reply(context, HttpStatusCode.BadRequest, "Missing \"to\" or \"registration_ids\" field.");
                    return;
                }

                lock (_gate)
                {
                    _received.Add(body);
                }

                JObject answer;
                if (to != null && to.StartsWith("/topics/", StringComparison.Ordinal))
                {
                    answer = new JObject { ["message_id"] = NewId() };
                }
                else
                {
                    // One result for each target device: the "to" token, or each registration id.
                    var targets = registrationIds?.Count ?? 1;
                    var results = new JArray(Enumerable.Range(0, targets).Select(_ => new JObject { ["message_id"] = "0:" + NewId() }));
                    answer = new JObject
                    {
                        ["multicast_id"] = NewId(),
                        ["success"] = targets,
                        ["failure"] = 0,
                        ["canonical_ids"] = 0,
                        ["results"] = results
                    };
                }

                Reply(context, HttpStatusCode.OK, answer.ToString(Formatting.None), "application/json");
            }
            catch (Exception e)
            {
                Reply(context, HttpStatusCode.InternalServerError, e.Message);
            }
        }

        private long NewId()
        {
            return Interlocked.Increment(ref _lastId);
        }

        private static void Reply(HttpListenerContext context, HttpStatusCode status, string body, string contentType = "text/plain")
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = contentType + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away, or the server was disposed mid-answer: nobody to answer.
            }
        }
    }
}
