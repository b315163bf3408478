/*
 * Checks the launcher's HTTP and named-pipe transports without a real server. FixedAnswer acts as
 * the HTTP side for ProtocolRequester: it answers every request with one status and one JSON body,
 * and it keeps the last request so a test can inspect it. The pipe test runs
 * ProcessCommunicationService as both server and client in one process. The last test reads the
 * environment tables in AppSettings.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The transports every API and bridge job rests on.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Serves both as the factory ProtocolRequester asks for clients and as the handler those
        /// clients send through, so no request leaves the process. The base address on port 1 only
        /// gives relative paths such as "/api/account/info" something to resolve against.
        /// </summary>
        private sealed class FixedAnswer : HttpMessageHandler, IHttpClientFactory
        {
            private readonly HttpStatusCode _status;
            private readonly string _body;
            public HttpRequestMessage Request;

            public FixedAnswer(HttpStatusCode status, object body)
            {
                _status = status;
                // The body is serialised once here; each response wraps the same text in fresh
                // content.
                _body = body.ToJson();
            }

            public HttpClient CreateClient(string name) => new HttpClient(this) { BaseAddress = new Uri("http://127.0.0.1:1/") };

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Overwritten on every send, so after several requests it holds only the latest
                // one.
                Request = request;
                return Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body) });
            }
        }

        /// <summary>
        /// Runs one account-info request that must fail and hands back the ApiException so its
        /// fields can be checked; playableVersionCheck goes straight to the requester.
        /// </summary>
        private static Task<ApiException> RequestFailing(FixedAnswer server, bool playableVersionCheck = true)
        {
            var requester = new ProtocolRequester(server, NullLogger<ProtocolRequester>.Instance, playableVersionCheck);
            return Assert.ThrowsAsync<ApiException>(() => requester.Request<GetAccountRequestModel, GetAccountResponseModel>("/api/account/info", new GetAccountRequestModel()));
        }

        [Fact]
        public async Task ApiErrors_CarryTheirCodeOrTheMaintenanceNotice()
        {
            var badRequest = await RequestFailing(new FixedAnswer(HttpStatusCode.BadRequest, new ErrorResponse { error_code = ErrorCode.FriendBlock }));
            Assert.Equal(HttpStatusCode.BadRequest, badRequest.StatusCode);
            Assert.Equal(ErrorCode.FriendBlock, badRequest.ErrorCode);
            // The message is the error code's enum name, not text taken from the body.
            Assert.Equal("FriendBlock", badRequest.Message);

            var maintenance = await RequestFailing(new FixedAnswer(HttpStatusCode.ServiceUnavailable,
                new ErrorResponse { error_code = ErrorCode.Maintenance, maintenance_info = new MaintenanceInfo { Title = "t", Message = "m" } }));
            Assert.Equal(HttpStatusCode.ServiceUnavailable, maintenance.StatusCode);
            Assert.Equal("m", maintenance.MaintenanceInfo.Message);
        }

        [Fact]
        public async Task NoUpdateSwitch_DropsTheVersionTheServerChecks()
        {
            var server = new FixedAnswer(HttpStatusCode.OK, new GetAccountResponseModel());
            await new ProtocolRequester(server, NullLogger<ProtocolRequester>.Instance, true).Request<GetAccountRequestModel, GetAccountResponseModel>("/api/account/info", new GetAccountRequestModel());
            Assert.True(server.Request.Headers.Contains(ProtocolRequester.AppVersionHeader));

            // The same server is reused, and Request is replaced on each send, so the next
            // assertion looks only at the request made with the check switched off.
            await new ProtocolRequester(server, NullLogger<ProtocolRequester>.Instance, false).Request<GetAccountRequestModel, GetAccountResponseModel>("/api/account/info", new GetAccountRequestModel());
            Assert.False(server.Request.Headers.Contains(ProtocolRequester.AppVersionHeader));
        }

        [Fact]
        public async Task Pipe_AnswersEachMessageAndTimesOutWithoutServer()
        {
            var service = new ProcessCommunicationService();
            // A fresh 32-hex-digit name per run keeps this pipe from meeting one left by another
            // run.
            var pipe = "lanrafen-test-" + Guid.NewGuid().ToString("N");
            // The handler answers with the pipe name and the pid from the request, so each reply
            // shows which message it answers.
            service.StartServer(pipe, (name, message) => new EchoResponseModel { pipeName = name + ":" + message.ToObj<EchoRequestModel>().pid }.ToJson());

            // Task.WhenAll keeps the order of its tasks, so replies[0] belongs to pid 1 and
            // replies[1] to pid 2, even though both requests are in flight at once.
            var replies = await Task.WhenAll(
                service.SendMessageFromClient<EchoRequestModel, EchoResponseModel>(pipe, new EchoRequestModel { pid = 1 }),
                service.SendMessageFromClient<EchoRequestModel, EchoResponseModel>(pipe, new EchoRequestModel { pid = 2 }));
            Assert.Equal(pipe + ":1", replies[0].pipeName);
            Assert.Equal(pipe + ":2", replies[1].pipeName);

            // No server listens on this fresh name, so the client must give up with a
            // TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => service.SendMessageFromClient("lanrafen-test-nobody-" + Guid.NewGuid().ToString("N"), "x"));
        }

        [Fact]
        public void LocalEnvironment_PointsAtThisMachine()
        {
            var local = AppSettings.Get("Local");
            foreach (var key in new[] { AppSettings.ConnectionStringsProtocol, AppSettings.ConnectionStringsS3, AppSettings.ConnectionStringsSignal })
            {
                Assert.Equal("127.0.0.1", new Uri(local[key]).Host);
            }
            // Production has no protocol connection string in its table at all.
            Assert.False(AppSettings.Get("production").ContainsKey(AppSettings.ConnectionStringsProtocol));
        }
    }
}
