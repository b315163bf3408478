/*
 * Sends each API call as a POST whose body is the request model serialized with JsonUtility,
 * through the HttpClient named "Protocol" that the factory hands out. The short Request overload
 * passes null headers to the full one. The full overload adds the optional version header, sends
 * the request and logs path, status and body. It then either throws ApiException or deserializes
 * the body to U, passes it to the optional callback and returns it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// Posts the request model as JSON (JsonUtility) to the "Protocol" client's base address +
    /// path. 200 gives the response model; any other status throws ApiException.
    /// </summary>
    public class ProtocolRequester : IProtocolRequester
    {
        /// <summary>
        /// Carries the launcher's version while the playable-version check is on; the server
        /// answers 400 NotPlayableVersion to a version it no longer accepts.
        /// </summary>
        public const string AppVersionHeader = "X-App-Version";

        private readonly HttpClient _client;
        private readonly ILogger<ProtocolRequester> _logger;
        private readonly bool _playableVersionCheck;

        public ProtocolRequester(IHttpClientFactory factory, ILogger<ProtocolRequester> logger, bool playableVersionCheck)
        {
            _client = factory.CreateClient("Protocol");
            _logger = logger;
            _playableVersionCheck = playableVersionCheck;
        }

        public Task<U> Request<T, U>(string path, T requestModel, Action<U> callback = null) where T : new() where U : new()
        {
            return Request(path, null, requestModel, callback);
        }

        public async Task<U> Request<T, U>(string path, Dictionary<string, string> headers, T requestModel, Action<U> callback = null) where T : new() where U : new()
        {
            // A null request model is replaced by new T(), which is why T needs a parameterless
            // constructor; the server still gets a serialized object instead of no body.
            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(JsonUtility.SerializeToString(requestModel ?? new T()), Encoding.UTF8, "application/json")
            };
            if (_playableVersionCheck)
            {
                // With no entry assembly or no version number, the header is sent with an empty
                // value.
                request.Headers.Add(AppVersionHeader, Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "");
            }
            // A null dictionary means no extra headers.
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers.Add(header.Key, header.Value);
            }

            var response = await _client.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            _logger.LogDebug("[API] " + path + " => " + (int)response.StatusCode + " " + body);
            // Only exactly 200 counts as success, so 201 or 204 also end in ApiException.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw ApiException.FromResponse(response.StatusCode, body);
            }

            var result = JsonUtility.ToObj<U>(body);
            // The callback runs before the returned task completes, with the same object that is
            // returned.
            callback?.Invoke(result);
            return result;
        }

        public void SetBaseAddress(string baseAddress)
        {
            // Relative paths in Request resolve against this address, so it has to be set before
            // the first request. HttpClient rejects a BaseAddress change once it has sent a
            // request, and new Uri throws on a string that is not an absolute URI.
            _client.BaseAddress = new Uri(baseAddress);
        }
    }
}
