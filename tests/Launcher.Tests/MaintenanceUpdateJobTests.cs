using System.Linq;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J9 maintenance notices and J10 the launcher's self-update, run as a user does.
    /// </summary>
    [Collection("launcher")]
    public class MaintenanceUpdateJobTests
    {
        /// <summary>
        /// Shared collection fixture: Platform switches server-side states, while Bridge and
        /// BridgeActions report what launchers asked of the bridge.
        /// </summary>
        private readonly StandIns _standIns;

        public MaintenanceUpdateJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void ServerMaintenance_LeavesOnlyItsNotice_NoneWhileTrayOnly_ThenTheApiGivesTheServerText()
        {
            using var launcher = _standIns.StartLauncher();
            launcher.SignIn(_standIns, "alice", "alice-pass");
            try
            {
                // The notice text is given in two quoted parts; the dialog later shows them joined
                // by one space.
                _standIns.Platform("maintenance on \"Big update\" \"Back at noon\"");
                var notice = launcher.WaitWindow("Dialog");
                // The notice must be the only window left, so maintenance closes the signed-in
                // windows.
                Assert.Equal(new[] { "Dialog" }, launcher.Windows().Select(w => w.label));
                launcher.ClickDialog(notice);
                // After the dialog is dismissed no window stays open.
                Assert.True(LauncherRun.Eventually(() => launcher.Windows().Count == 0, 10));

                // Turning maintenance on again with no text while no window is open must open
                // nothing within 3 seconds.
                _standIns.Platform("maintenance on");
                Assert.False(LauncherRun.Eventually(() => launcher.Windows().Count > 0, 3));

                // A tray click brings the notice back, still with the text set earlier.
                launcher.Cmd("tray-click");
                notice = launcher.WaitWindow("Dialog");
                Assert.Contains("Big update Back at noon", launcher.Window(notice).GetProperty("text").GetString());
                launcher.ClickDialog(notice);
            }
            finally
            {
                _standIns.Platform("maintenance off");
            }
        }

        [Fact]
        public void SocialMaintenance_ClosesTheSocialWindowWithItsNotice_AndKeepsItClosed()
        {
            using var launcher = _standIns.StartLauncher();
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            // An empty string payload opens the social window; two windows means main plus social.
            launcher.Cmd($"ipc {main} show_social_window \"\"");
            Assert.True(LauncherRun.Eventually(() => launcher.Windows().Count == 2, 15));
            try
            {
                _standIns.Platform("social-maintenance on");
                var notice = launcher.WaitWindow("Dialog");
                // The notice is parented to main, and the window ids being exactly main and notice
                // show the social window was closed.
                Assert.Equal(main, launcher.Window(notice).GetProperty("parent").GetInt32());
                Assert.Equal(new[] { main, notice }, launcher.Windows().Select(w => w.id).OrderBy(id => id));
                launcher.ClickDialog(notice);
                launcher.Cmd("wait-gone /Dialog/ 10000");

                // Asking again for the social window during maintenance shows only the notice.
                launcher.Cmd($"ipc {main} show_social_window \"\"");
                notice = launcher.WaitWindow("Dialog");
                Assert.Equal(new[] { main, notice }, launcher.Windows().Select(w => w.id).OrderBy(id => id));
            }
            finally
            {
                _standIns.Platform("social-maintenance off");
            }
        }

        [Fact]
        public void ContentMaintenance_ShowsTheContentNoticeOverMain()
        {
            using var launcher = _standIns.StartLauncher();
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            try
            {
                // The content tabs are requested and their reply awaited before the login
                // instruction is sent.
                _standIns.Platform("content-maintenance ALPHA0001 on");
                launcher.Cmd($"ipc {main} get_content_tabs ALPHA0001");
                launcher.WaitSent("update_content_tab");
                launcher.Cmd($"ipc {main} content_login_instruction ALPHA0001");

                var notice = launcher.WaitWindow("Dialog");
                Assert.Equal(main, launcher.Window(notice).GetProperty("parent").GetInt32());
                // The notice must name the content, expected here as Alpha Quest for ALPHA0001.
                Assert.Contains("Alpha Quest", launcher.Window(notice).GetProperty("text").GetString());
            }
            finally
            {
                _standIns.Platform("content-maintenance ALPHA0001 off");
            }
        }

        [Fact]
        public void NotPlayableVersion_AsksToUpdate_DownloadsTheNewLauncher_AndTheServiceEndsIt_UnlessNoUpdate()
        {
            // Baseline count from bridge state; exactly one more update is expected at the end.
            var updates = LauncherUpdateCount();
            // A minimum version of 9.0 makes the running launcher not playable.
            _standIns.Platform("min-version 9.0");
            try
            {
                // With --noupdate, sign-in completes and no dialog opens despite the minimum
                // version.
                using (var noUpdate = _standIns.StartLauncher("--noupdate"))
                {
                    noUpdate.SignIn(_standIns, "alice", "alice-pass");
                    Assert.DoesNotContain(noUpdate.Windows(), w => w.label == "Dialog");
                }

                using var launcher = _standIns.StartLauncher();
                // The pid is kept because the bridge's actions are looked up by pid after the
                // process has exited.
                var pid = launcher.Pid;
                // The update prompt opens during start-up, before Login, so FirstDialog drives
                // start-up instead of SignIn.
                launcher.ClickDialog(FirstDialog(launcher));
                launcher.WaitWindow("LauncherUpdate");
                launcher.Cmd("wait-sent download-progress 30000");
                launcher.Cmd("wait-sent download-complete 30000");

                // The launcher must end by itself within 30 seconds once the download completes.
                Assert.True(launcher.WaitExit(30));
                Assert.Contains("LauncherUpdate", _standIns.BridgeActions(pid));
                Assert.Equal(updates + 1, LauncherUpdateCount());
            }
            finally
            {
                _standIns.Platform("min-version 1.0.0.0");
            }
        }

        [Fact]
        public void ForceUpdateSwitch_OpensOnlyTheUpdateWindow_AndHandsTheContentsToTheService()
        {
            using var launcher = _standIns.StartLauncher("--forceupdate=GAMMA0003");
            var pid = launcher.Pid;
            // The update window must be the first window, with id 1.
            Assert.Equal(1, launcher.WaitWindow("LauncherUpdate"));

            Assert.True(launcher.WaitExit(30));
            // Takes the last LauncherUpdate entry for this pid; its body must list the content
            // from the switch and set the force flag.
            var update = JsonDocument.Parse(_standIns.Bridge("state")).RootElement.GetProperty("log").EnumerateArray()
                .Last(e => e.GetProperty("pid").GetInt32() == pid && e.GetProperty("action").GetString() == "LauncherUpdate");
            Assert.Contains("\"contents\":[\"GAMMA0003\"],\"isForceUpdate\":true", update.GetProperty("body").GetString());
        }

        /// <summary>
        /// force-update-finish shows a notice that must be clicked before the launcher quits;
        /// launcher-update-error quits without one.
        /// </summary>
        [Theory]
        [InlineData("force-update-finish \"The contents were updated.\"", true)]
        [InlineData("launcher-update-error /bin/true --updated", false)]
        public void ServiceUpdatePushes_EndTheLauncher(string push, bool withNotice)
        {
            using var launcher = _standIns.StartLauncher("--tray");
            var pid = launcher.Pid;
            // The push is repeated until the bridge answers with result OK or 30 seconds pass.
            Assert.True(LauncherRun.Eventually(() => _standIns.Bridge($"{push} --pid {pid}").Contains("\"result\":\"OK\""), 30));
            if (withNotice)
            {
                launcher.ClickDialog(launcher.WaitWindow("Dialog"));
            }

            Assert.True(launcher.WaitExit(30));
            // The bridge must have logged a Quit from this pid.
            Assert.Contains("Quit", _standIns.BridgeActions(pid));
        }

        /// <summary>
        /// Start-up until a dialog opens: the Init page asks for the bridge until the Login window is there.
        /// </summary>
        private static int FirstDialog(LauncherRun launcher)
        {
            // Each poll sends is_bridgeservice_start_completed to every Init window while no Login
            // window exists; once Login is there, polling only waits for a Dialog.
            Assert.True(LauncherRun.Eventually(() =>
            {
                var windows = launcher.Windows();
                if (!windows.Any(w => w.label == "Login"))
                {
                    windows.Where(w => w.label == "Init").ToList().ForEach(w => launcher.Cmd($"ipc {w.id} is_bridgeservice_start_completed"));
                }
                return windows.Any(w => w.label == "Dialog");
            }, 30));
            return launcher.WaitWindow("Dialog");
        }

        /// <summary>
        /// Reads launcher_update_count from bridge state; the version test expects it to rise by
        /// exactly one per completed update.
        /// </summary>
        private int LauncherUpdateCount() => JsonDocument.Parse(_standIns.Bridge("state")).RootElement.GetProperty("launcher_update_count").GetInt32();
    }
}
