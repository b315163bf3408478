/*
 * Drives a running launcher end to end. Each test starts one through the shared StandIns and sends
 * it text commands with Cmd: ipc messages from a window, tray clicks, and waits for windows,
 * channels and sent messages. The bridge side is steered with _standIns.Bridge. Conditions that
 * settle later are polled with LauncherRun.Eventually, and negative checks assert that something
 * stays false for a short limit. Several tests change bridge modes or user settings and then
 * restore them, in finally blocks or at the end, because the fixture and the settings file outlive
 * each test.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J1-J8: start-up, shortcuts, tray, quit, window chrome, dialogs, toasts and errors, run as a user does.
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
            // While this mode is on, the Init page's start-completed check must not advance. The
            // finally block turns it off again so later tests find the bridge answering normally.
            _standIns.Bridge("hold-echo on");
            using var launcher = _standIns.StartLauncher();
            int init;
            try
            {
                var page = launcher.Cmd("wait-window /Init/ 30000");
                Assert.Equal(200, page.GetProperty("httpStatus").GetInt32());
                init = page.GetProperty("id").GetInt32();
                // Waits until the launcher lists the channel, so the ipc below is not sent before
                // the page listens on it.
                launcher.Cmd("wait-channel is_bridgeservice_start_completed 30000");

                launcher.Cmd($"ipc {init} is_bridgeservice_start_completed");
                // Negative check: Login must stay absent for the whole short limit.
                Assert.False(LauncherRun.Eventually(() => launcher.Windows().Any(w => w.label == "Login"), 2));
            }
            finally
            {
                _standIns.Bridge("hold-echo off");
            }

            Assert.True(LauncherRun.Eventually(() =>
            {
                // The message is sent again on each poll, so a poll made after the hold is lifted
                // can succeed.
                launcher.Cmd($"ipc {init} is_bridgeservice_start_completed");
                return launcher.Windows().Any(w => w.label == "Login");
            }, 30));
            // Login replaces Init, so Init must close as well.
            launcher.Cmd("wait-gone /Init/ 30000");
        }

        [Fact]
        public void TraySwitch_ShowsOnlyTheTray_ClickOpensAWindow_QuitItemEndsTheLauncher()
        {
            using var launcher = _standIns.StartLauncher("--tray");
            // The tray command yields JSON null until the tray exists.
            Assert.True(LauncherRun.Eventually(() => launcher.Cmd("tray").ValueKind != System.Text.Json.JsonValueKind.Null, 30));
            var tray = launcher.Cmd("tray");

            // Started with --tray, no window opens, and the tray menu has exactly two items.
            Assert.Empty(launcher.Windows());
            Assert.Equal(2, tray.GetProperty("menu").GetArrayLength());
            launcher.Cmd("tray-click");
            // Nobody is signed in, so the tray click brings up Login.
            launcher.WaitWindow("Login");

            // Picks the tray menu item by its label; the launcher must then exit within the limit.
            launcher.Cmd("tray-menu 終了");
            Assert.True(launcher.WaitExit(30));
        }

        [Fact]
        public void WindowMinimise_TakesTheWindowTypeName_AndIgnoresAnUnknownOne()
        {
            using var launcher = _standIns.StartLauncher();
            // The first window may be Init or Login; its label doubles as the window type name
            // that act_window_min expects.
            var first = launcher.Cmd("wait-window /(Init|Login)/ 30000");
            var (window, type) = (first.GetProperty("id").GetInt32(), first.GetProperty("label").GetString());
            launcher.Cmd("wait-channel act_window_min 30000");
            bool Minimised() => launcher.Window(window).GetProperty("minimized").GetBoolean();

            // An unknown type name must leave the window as it is.
            launcher.Cmd($"ipc {window} act_window_min Nope");
            Assert.False(LauncherRun.Eventually(Minimised, 2));

            launcher.Cmd($"ipc {window} act_window_min {type}");
            Assert.True(LauncherRun.Eventually(Minimised, 10));
        }

        [Fact]
        public void Shortcut_OpensMainWithItsContent_ASecondStartForwardsOne_AnotherEnvironmentRelaunches()
        {
            // The shortcut names cuid ALPHA0001 and the Local environment, so Main opens straight
            // on that content after sign-in.
            using var launcher = _standIns.StartLauncher("--shortcut=lanrafen://ALPHA0001/Local");
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            Assert.EndsWith("Home/Index?cuid=ALPHA0001", launcher.Window(main).GetProperty("url").GetString());

            // A second start in the same environment does not become a new launcher; its content
            // key reaches the running one as start_contents_shortcut.
            launcher.Cmd("second-instance --shortcut=lanrafen://BETA0002/Local");
            Assert.Equal("BETA0002", launcher.WaitSent("start_contents_shortcut"));
            _standIns.Bridge($"start-content GAMMA0003 --pid {launcher.Pid}");
            // The last sent message must be the one the bridge pushed, with the content key as its
            // first argument.
            Assert.True(LauncherRun.Eventually(() => launcher.Cmd("sent 1")[0].GetProperty("args")[0].GetString() == "GAMMA0003", 10));

            // Pid is read again after the restart, so the old value is kept to show that a new
            // process took over.
            var pid = launcher.Pid;
            // A different environment is not served in place: the launcher sends quit_for_reboot
            // and a new process starts in Staging, which needs its own sign-in.
            launcher.Cmd("second-instance --shortcut=lanrafen://BETA0002/Staging");
            launcher.Cmd("wait-sent quit_for_reboot 30000");
            Assert.True(LauncherRun.Eventually(() => launcher.Pid != pid, 30));
            main = launcher.SignIn(_standIns, "alice", "alice-pass");
            Assert.EndsWith("Home/Index?cuid=BETA0002", launcher.Window(main).GetProperty("url").GetString());
            // The bridge's state must list the new process with its environment.
            Assert.Contains(JsonDocument.Parse(_standIns.Bridge("state")).RootElement.GetProperty("launchers").EnumerateArray(),
                l => l.GetProperty("pid").GetInt32() == launcher.Pid && l.GetProperty("environment").GetString() == "Staging");
        }

        [Fact]
        public void ShortcutKeyNoLongerThanThePrefix_OpensMainWithNoContent_InProductionWhereJsErrorsShowNothing()
        {
            // With only the prefix, the key gives no cuid and falls back to production (see
            // ShellRuleTests), so Main opens on the plain home page.
            using var launcher = _standIns.StartLauncher("--shortcut=lanrafen://");
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            Assert.EndsWith("Home/Index", launcher.Window(main).GetProperty("url").GetString());

            launcher.Cmd($"ipc {main} javascript_error_msg boom");
            // In production a JavaScript error brings up no dialog, unlike the run in
            // JavascriptError_ShowsTheDebugDialogInLocal.
            Assert.False(LauncherRun.Eventually(() => launcher.Windows().Any(w => w.label == "Dialog"), 3));
        }

        [Fact]
        public void ClosingMain_AsksWithTheQuitNotice_SavesItsCheckbox_ThenGoesStraightToTheTray()
        {
            using var launcher = _standIns.StartLauncher();
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            // Turned on first, so the quit notice shows whatever an earlier test left in the
            // settings file.
            ChangeSetting(launcher, main, "app_quit_dialog_display", "true");

            launcher.Cmd($"ipc {main} act_window_close Main");
            // Cancel closes only the dialog; Main stays open and the close can be tried again.
            launcher.ClickDialog(launcher.WaitWindow("Dialog"), "Cancel");
            launcher.Cmd("wait-gone /Dialog/ 10000");
            launcher.Cmd($"ipc {main} act_window_close Main");
            // OK sends the dialog's checkbox as false, which stores the choice and lets the close
            // go through to the tray with no windows left.
            ClickOk(launcher, launcher.WaitWindow("Dialog"), "{\"target_name\":\"app_quit_dialog_display\",\"target_value\":\"false\"}");
            Assert.True(LauncherRun.Eventually(() => launcher.Windows().Count == 0, 10));
            // The choice is written to Alice's settings file under the bridge data folder.
            Assert.Contains("\"app_quit_dialog_display\":false", File.ReadAllText(Path.Combine(_standIns.BridgeData, "settings", "acc-alice_settings.json")));

            launcher.Cmd("tray-click");
            main = launcher.WaitWindow("Home");
            // With the notice switched off, closing Main goes straight to the tray with no dialog.
            launcher.Cmd($"ipc {main} act_window_close Main");
            Assert.True(LauncherRun.Eventually(() => launcher.Windows().Count == 0, 10));
            launcher.Cmd("tray-click");
            // Restores the setting for later tests.
            ChangeSetting(launcher, launcher.WaitWindow("Home"), "app_quit_dialog_display", "true");
        }

        [Fact]
        public void TrayQuit_AsksTheServiceState_RegisteredOnlyKeepsRunning_InstallingStopsTheServiceOnConfirm()
        {
            using var launcher = _standIns.StartLauncher("--tray");
            Assert.True(LauncherRun.Eventually(() => launcher.Cmd("tray").ValueKind != JsonValueKind.Null, 30));
            // The stop count is taken before the test, since the bridge's state counts across
            // tests.
            var stops = StopServiceCount();
            try
            {
                // With the service only registered, confirming the quit dialog keeps the launcher
                // running.
                _standIns.Bridge("service-state Registered");
                launcher.Cmd("tray-menu 終了");
                launcher.ClickDialog(launcher.WaitWindow("Dialog"));
                launcher.Cmd("wait-gone /Dialog/ 10000");
                Assert.False(launcher.WaitExit(2));

                // While the service is installing or updating, confirming quits the launcher and
                // stops the service exactly once.
                _standIns.Bridge("service-state InstallingUpdating");
                launcher.Cmd("tray-menu 終了");
                launcher.ClickDialog(launcher.WaitWindow("Dialog"));
                Assert.True(launcher.WaitExit(30));
                Assert.Equal(stops + 1, StopServiceCount());
            }
            finally
            {
                // Resets the bridge's service-state mode to auto for later tests.
                _standIns.Bridge("service-state auto");
            }
        }

        [Fact]
        public void ServiceQuitTray_EndsTheLauncher()
        {
            using var launcher = _standIns.StartLauncher("--tray");
            // The bridge may not know the new launcher yet, so quit-tray is repeated until it
            // answers OK.
            Assert.True(LauncherRun.Eventually(() => _standIns.Bridge($"quit-tray --pid {launcher.Pid}").Contains("\"result\":\"OK\""), 30));
            Assert.True(launcher.WaitExit(30));
        }

        [Fact]
        public void ModalDialog_DimsItsParent_PassesItsClicksOn_AndClosesOnCancel_MaximiseToggles()
        {
            using var launcher = _standIns.StartLauncher();
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            // Each act_window_max toggles the window: the first reports maximize, the second
            // unmaximize.
            launcher.Cmd($"ipc {main} act_window_max Main");
            Assert.Equal("maximize", launcher.WaitSent("act_window_max_result"));
            launcher.Cmd($"ipc {main} act_window_max Main");
            Assert.Equal("unmaximize", launcher.WaitSent("act_window_max_result"));

            // Logging out asks for confirmation in a Dialog owned by Main, and Main is told to
            // show its modal cover.
            launcher.Cmd($"ipc {main} user_logout");
            var dialog = launcher.WaitWindow("Dialog");
            Assert.Contains("\"show\":true", launcher.WaitSent("modal_ctrl"));
            Assert.Equal(main, launcher.Window(dialog).GetProperty("parent").GetInt32());
            // A click on Main's cover is passed on to the dialog, whose window id comes back in
            // parent_modal_clicked.
            launcher.Cmd($"ipc {main} window_modal_clicked Main");
            Assert.Equal(dialog, launcher.Cmd("wait-sent parent_modal_clicked 10000").GetProperty("windowId").GetInt32());

            // Cancelling hides the cover, closes the dialog and leaves the user signed in on Home.
            launcher.ClickDialog(dialog, "Cancel");
            Assert.Contains("\"show\":false", launcher.WaitSent("modal_ctrl"));
            launcher.Cmd("wait-gone /Dialog/ 10000");
            Assert.Contains(launcher.Windows(), w => w.label == "Home");
        }

        [Fact]
        public void Toast_ShowsWhenItsKeyIsOn_ClosesOnClick_ASwitchedOffKeyShowsNothing_AndTheLastToastTimeIsKept()
        {
            using var launcher = _standIns.StartLauncher();
            var main = launcher.SignIn(_standIns, "alice", "alice-pass");
            var pid = launcher.Pid;
            // The content options of ALPHA0001 are requested and answered before any toast is
            // sent.
            launcher.Cmd($"ipc {main} get_content_options ALPHA0001");
            launcher.WaitSent("update_content_options");

            // A PerformanceAchievement toast is allowed by the current settings, so a Toast window
            // shows its text until clicked.
            _standIns.Bridge($"toast --pid {pid} --key PerformanceAchievement Trophy \"Gold in Alpha Quest\"");
            var toast = launcher.WaitWindow("Toast");
            Assert.Contains("Gold in Alpha Quest", launcher.Window(toast).GetProperty("text").GetString());
            launcher.Cmd($"ipc {toast} toast_click");
            launcher.Cmd("wait-gone /Toast/ 10000");

            // With n_installation_complete off, an Installed toast opens no window; the setting is
            // turned back on for later tests.
            ChangeSetting(launcher, main, "n_installation_complete", "false");
            _standIns.Bridge($"toast --pid {pid} Installed \"Alpha Quest is ready\"");
            Assert.False(LauncherRun.Eventually(() => launcher.Windows().Any(w => w.label == "Toast"), 3));
            ChangeSetting(launcher, main, "n_installation_complete", "true");

            var settings = Path.Combine(_standIns.BridgeData, "settings", "acc-alice_settings.json");
            var before = File.ReadAllText(settings);
            _standIns.Bridge($"toast-time --pid {pid}");
            // The settings file keeps the time of the last toast, and it must move past the value
            // read before.
            Assert.True(LauncherRun.Eventually(() => ToastTime(File.ReadAllText(settings)) > ToastTime(before), 10));
        }

        [Fact]
        public void JavascriptError_ShowsTheDebugDialogInLocal()
        {
            using var launcher = _standIns.StartLauncher();
            var init = launcher.WaitWindow("(Init|Login)");
            launcher.Cmd("wait-channel javascript_error_msg 30000");

            // Sent from the first window; in this run the launcher shows the error text in a debug
            // dialog.
            launcher.Cmd($"ipc {init} javascript_error_msg \"x is undefined\"");
            var dialog = launcher.WaitWindow("Dialog");
            Assert.Contains("[DEBUG] Error x is undefined", launcher.Window(dialog).GetProperty("text").GetString());
            launcher.ClickDialog(dialog);
            launcher.Cmd("wait-gone /Dialog/ 10000");
        }

        [Fact]
        public void UnknownContentGroupKey_ShowsTheNoValidContentDialog_ThenQuits()
        {
            using var launcher = _standIns.StartLauncher("--groupkey=nope");
            // Only the sign-in is submitted, because with an unknown group key Main never opens
            // and a dialog comes instead.
            launcher.SubmitSignIn(_standIns, "alice", "alice-pass");
            // Taken before the exit, since the bridge's actions are looked up by this process id.
            var pid = launcher.Pid;
            launcher.ClickDialog(launcher.WaitWindow("Dialog"));

            // After OK the launcher exits and the bridge records a Quit for it.
            Assert.True(launcher.WaitExit(30));
            Assert.Contains("Quit", _standIns.BridgeActions(pid));
        }

        /// <summary>
        /// Changes a user setting as the settings page does, and waits for its result.
        /// </summary>
        private static void ChangeSetting(LauncherRun launcher, int main, string name, string value)
        {
            // Builds the setting item as JSON; for example, name a and value true give
            // {"target_name":"a","target_value":"true"}.
            var item = $"{{\"target_name\":\"{name}\",\"target_value\":\"{value}\"}}";
            // The JSON text is serialised again as a JSON string literal, quoted and escaped,
            // before it goes into the command.
            launcher.Cmd($"ipc {main} bs_change_setting {JsonSerializer.Serialize(item)}");
            // Waits for the launcher's answer and checks that it names the setting.
            Assert.Contains(name, launcher.WaitSent("setting_change_result"));
        }

        /// <summary>
        /// The OK button of a dialog, with what its page sends (the checkbox of a checkbox dialog).
        /// </summary>
        private static void ClickOk(LauncherRun launcher, int dialog, string payload)
        {
            // OK channels end in a number. Parsing the part after the 22-character prefix sorts
            // them by number, so of _Ok_3 and _Ok_12 the channel _Ok_12 is used, where plain
            // string order would pick _Ok_3.
            var channel = launcher.Cmd("channels").EnumerateObject().Select(c => c.Name).Where(c => c.StartsWith("DialogButtonSelect_Ok_")).OrderBy(c => int.Parse(c.Substring(22))).Last();
            launcher.Cmd($"ipc {dialog} {channel} {JsonSerializer.Serialize(payload)}");
        }

        /// <summary>
        /// Reads from the bridge's state JSON how many times the service has been stopped.
        /// </summary>
        private int StopServiceCount() => JsonDocument.Parse(_standIns.Bridge("state")).RootElement.GetProperty("stop_service_count").GetInt32();

        /// <summary>
        /// Takes the signed number after "\/Date(" in the NoticeToastDateTime entry; for example,
        /// "\/Date(-5)" gives -5.
        /// </summary>
        private static long ToastTime(string settings) => long.Parse(System.Text.RegularExpressions.Regex.Match(settings, "NoticeToastDateTime\":\"\\\\/Date\\((-?\\d+)").Groups[1].Value);
    }
}
