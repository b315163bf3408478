/*
 * Runs BridgeServiceCommunicator against a real named pipe in the same process, with the test
 * playing the bridge service on the "<pipe>_Bridge" pipe. The handler records each launcher action
 * and answers it, returning ContentMaintenance for installs only. It checks that StartSuccess
 * listens on the given pipe and announces itself with CreatedPipe. It also checks that requests go
 * to the _Bridge pipe and that a non-None result_status comes back as a BsException carrying that
 * code.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// BridgeServiceCommunicator's rules that every content and settings job rests on.
    /// </summary>
    public class BridgeRuleTests
    {
        [Fact]
        public async Task Handshake_ListensOnThePipeAndSendsToItsBridgePipe_AndServiceErrorsBecomeBsException()
        {
            // A new GUID per run keeps this pipe apart from any other test's pipes.
            var pipe = "lanrafen-test-" + Guid.NewGuid().ToString("N");
            var received = new ConcurrentQueue<LauncherAction>();
            var service = new ProcessCommunicationService();
            service.StartServer(pipe + "_Bridge", (name, message) =>
            {
                var action = message.ToObj<LauncherActionBaseModel>().launcher_action;
                received.Enqueue(action);
                // Only ContentInstall gets ContentMaintenance, so that call alone must throw while
                // ContentState returns normally.
                var status = action == LauncherAction.ContentInstall ? BsErrorCode.ContentMaintenance : BsErrorCode.None;
                return new ContentStateResultModel { result = "OK", result_status = status, content_state = ContentState.Standby }.ToJson();
            });
            var communicator = new BridgeServiceCommunicator(NullLogger<BridgeServiceCommunicator>.Instance, service, null);

            await communicator.StartSuccess(pipe);
            // This goes to the communicator's own pipe, the way the service pushes to the
            // launcher. The "OK" reply proves StartSuccess is listening there.
            var pushReply = await service.SendMessageFromClient<LauncherActionRequestModel, LauncherActionResponseModel>(pipe, new LauncherActionRequestModel { launcher_action = LauncherAction.ResponseInterrupt });
            var state = await communicator.SendLauncherAction<ContentStateRequestModel, ContentStateResultModel>(new ContentStateRequestModel { cuid = "c1" });
            var error = await Assert.ThrowsAsync<BsException>(() => communicator.SendLauncherAction<ContentInstallRequestModel, ContentStateResultModel>(new ContentInstallRequestModel { cuid = "c1" }));

            Assert.Equal("OK", pushReply.result);
            Assert.Equal(ContentState.Standby, state.content_state);
            Assert.Equal(BsErrorCode.ContentMaintenance, error.ErrorCode);
            // CreatedPipe comes first, so StartSuccess reached the bridge before any request.
            // ResponseInterrupt is absent because it went to the launcher's pipe, not the
            // bridge's.
            Assert.Equal(new[] { LauncherAction.CreatedPipe, LauncherAction.ContentState, LauncherAction.ContentInstall }, received.ToArray());
        }
    }
}
