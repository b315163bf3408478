using System.Linq;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J1, J3, J4, J5: start-up, tray, quit and window chrome, run as a user does.
    /// </summary>
    [Collection("launcher")]
    public class ShellJobTests
    {
        private readonly StandIns _standIns;

        public ShellJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void StartUp_ShowsInitUntilTheBridgeIsReady_ThenLogin()
        {
            _standIns.Bridge("hold-echo on");
            using var launcher = _standIns.StartLauncher();
            int init;
            try
            {
                var page = launcher.Cmd("wait-window /Init/ 30000");
                Assert.Equal(200, page.GetProperty("httpStatus").GetInt32());
                init = page.GetProperty("id").GetInt32();
                launcher.Cmd("wait-channel is_bridgeservice_start_completed 30000");

                launcher.Cmd($"ipc {init} is_bridgeservice_start_completed");
                Assert.False(LauncherRun.Eventually(() => launcher.Windows().Any(w => w.label == "Login"), 2));
            }
            finally
            {
                _standIns.Bridge("hold-echo off");
            }

            Assert.True(LauncherRun.Eventually(() =>
            {
                launcher.Cmd($"ipc {init} is_bridgeservice_start_completed");
                return launcher.Windows().Any(w => w.label == "Login");
            }, 30));
            launcher.Cmd("wait-gone /Init/ 30000");
        }

        [Fact]
        public void TraySwitch_ShowsOnlyTheTray_ClickOpensAWindow_QuitItemEndsTheLauncher()
        {
            using var launcher = _standIns.StartLauncher("--tray");
            Assert.True(LauncherRun.Eventually(() => launcher.Cmd("tray") is { ValueKind: System.Text.Json.JsonValueKind.Object } t && t.GetProperty("clickId").ValueKind != System.Text.Json.JsonValueKind.Null, 30));
            var tray = launcher.Cmd("tray");

            Assert.Empty(launcher.Windows());
            Assert.Equal(2, tray.GetProperty("menu").GetArrayLength());
            launcher.Cmd("tray-click");
            launcher.WaitWindow("Login");

            launcher.Cmd("tray-menu 終了");
            Assert.True(launcher.WaitExit(30));
        }

        [Fact]
        public void WindowMinimise_TakesTheWindowTypeName_AndIgnoresAnUnknownOne()
        {
            // The Init window shows only while the bridge has not answered, as in the start-up test.
            _standIns.Bridge("hold-echo on");
            using var launcher = _standIns.StartLauncher();
            int init;
            try
            {
                init = launcher.WaitWindow("Init");
            }
            finally
            {
                _standIns.Bridge("hold-echo off");
            }
            launcher.Cmd("wait-channel act_window_min 30000");
            bool Minimised() => launcher.Cmd("windows").EnumerateArray().Single(w => w.GetProperty("id").GetInt32() == init).GetProperty("minimized").GetBoolean();

            launcher.Cmd($"ipc {init} act_window_min Nope");
            Assert.False(LauncherRun.Eventually(Minimised, 2));

            launcher.Cmd($"ipc {init} act_window_min Init");
            Assert.True(LauncherRun.Eventually(Minimised, 10));
        }
    }
}
