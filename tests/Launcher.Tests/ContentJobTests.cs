using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J15-J18, J23-J29: browsing contents and every content operation, signed in, through the
    /// Main, Install and Dialog pages and the bridge stand-in's state machine.
    /// </summary>
    [Collection("launcher")]
    public class ContentJobTests
    {
        private readonly StandIns _standIns;

        public ContentJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void Tabs_CarryTheContentsTabsAndTheServiceOptions_UnknownContentHasNoOptions()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state BETA0002 Standby");

            var tab = Tabs(launcher, home, "BETA0002");
            var content = tab.GetProperty("content_tab");
            Assert.Equal(new[] { 0, 1, 4 }, content.GetProperty("tabs").EnumerateArray().Select(t => t.GetProperty("tab_type").GetInt32()));
            Assert.Equal(2, content.GetProperty("login_type").GetInt32());
            Assert.Contains("scene=installed", content.GetProperty("tabs")[0].GetProperty("url").GetString());
            Assert.True(tab.GetProperty("options").GetProperty("installed").GetBoolean());

            launcher.Cmd($"ipc {home} get_content_options NOPE0009");
            Assert.Equal(JsonValueKind.Null, Json(launcher.WaitSent("update_content_options")).GetProperty("options").ValueKind);
        }

        [Fact]
        public void StatePoll_AnswersTheStateTheBridgeHolds()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state ALPHA0001 UpdateRequired");

            launcher.Cmd($"ipc {home} bs_get_content_state ALPHA0001");
            var state = Json(launcher.WaitSent("update_content_state"));

            Assert.Equal(2, state.GetProperty("content_state").GetInt32());
            Assert.Equal("Update required", state.GetProperty("caption").GetString());
        }

        [Fact]
        public void Install_IntoAPickedFolderMakesTheGame_AFolderHoldingItIsRefused()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state BETA0002 NotInstalled");
            var dir = Directory.CreateTempSubdirectory("lanrafen-install-").FullName;

            launcher.Cmd($"ipc {home} open_install_window BETA0002");
            var install = launcher.WaitWindow("Install");
            Assert.Contains("BETA0002", launcher.WaitSent("update_content_volume"));
            launcher.Cmd("dialog-next " + JsonSerializer.Serialize(new[] { dir }));
            launcher.Cmd($"ipc {install} select_directory x");
            Assert.Equal(dir, launcher.WaitSent("select-directory-reply"));
            var request = Payload(new { cuid = "BETA0002", install_dir = dir });
            launcher.Cmd($"ipc {install} install_start {request}");
            Assert.Contains("Beta Racers", Answer(launcher));
            Assert.Equal(6, Json(launcher.WaitSent("content_install_start")).GetProperty("content_state").GetInt32());
            Assert.True(LauncherRun.Eventually(() => State("BETA0002") == "Standby", 30));
            Assert.True(Directory.Exists(Path.Combine(dir, "BETA0002")));
            launcher.Cmd("wait-gone /Install/ 10000");

            launcher.Cmd($"ipc {home} open_install_window BETA0002");
            install = launcher.WaitWindow("Install");
            launcher.Cmd($"ipc {install} install_start {request}");
            Assert.Contains("既にあります", Answer(launcher));
            Assert.Single(_standIns.BridgeActions(launcher.Pid), a => a == "ContentInstall");
        }

        [Fact]
        public void Update_StartsAtOnceAndTheBridgeRaisesTheVersion()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state ALPHA0001 UpdateRequired");
            var version = Record("ALPHA0001").GetProperty("version").GetInt32();

            launcher.Cmd($"ipc {home} bs_content_update ALPHA0001");
            var start = Json(launcher.WaitSent("content_update_start"));

            Assert.Equal(4, start.GetProperty("content_state").GetInt32());
            Assert.True(start.GetProperty("is_waiting").GetBoolean());
            Assert.True(LauncherRun.Eventually(() => State("ALPHA0001") == "Standby" && Record("ALPHA0001").GetProperty("version").GetInt32() == version + 1, 30));
        }

        [Fact]
        public void Pause_CancelledConfirmSendsNothing_ConfirmedOnePausesTheUpdate()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("phase-time 30");
            try
            {
                _standIns.Bridge("set-state ALPHA0001 UpdateRequired");
                launcher.Cmd($"ipc {home} bs_content_update ALPHA0001");
                Assert.True(LauncherRun.Eventually(() => Record("ALPHA0001").GetProperty("operation").GetString() == "update", 10));

                launcher.Cmd($"ipc {home} send_content_change_pause_update ALPHA0001");
                Answer(launcher, "Cancel");
                Assert.DoesNotContain("ContentChangePause", _standIns.BridgeActions(launcher.Pid));

                launcher.Cmd($"ipc {home} send_content_change_pause_update ALPHA0001");
                Assert.Contains("Alpha Quest", Answer(launcher));
                Assert.True(Json(launcher.WaitSent("content_update_start")).GetProperty("is_canceling").GetBoolean());
                Assert.True(LauncherRun.Eventually(() => Record("ALPHA0001").GetProperty("paused").GetBoolean(), 10));
                Assert.Equal("UpdateRequired", State("ALPHA0001"));
            }
            finally
            {
                _standIns.Bridge("phase-time 3");
            }
        }

        [Fact]
        public void Uninstall_RemovesTheGameFolder()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state BETA0002 Standby");
            var folder = Folder("BETA0002");
            Assert.True(Directory.Exists(folder));

            launcher.Cmd($"ipc {home} send_content_uninstall BETA0002");
            Answer(launcher);

            Assert.Equal("BETA0002", launcher.WaitSent("content_uninstall_start"));
            Assert.True(LauncherRun.Eventually(() => State("BETA0002") == "NotInstalled" && !Directory.Exists(folder), 30));
        }

        [Fact]
        public void Check_RepairsAMissingFile()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state ALPHA0001 Standby");
            var file = Path.Combine(Folder("ALPHA0001"), "content.txt");
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            launcher.Cmd($"ipc {home} send_content_check ALPHA0001");
            Assert.Contains("検証", Answer(launcher));

            Assert.True(LauncherRun.Eventually(() => File.Exists(file) && State("ALPHA0001") == "Standby", 30));
            Assert.Contains("ContentCheck", _standIns.BridgeActions(launcher.Pid));
        }

        [Fact]
        public void Shortcuts_AreRecordedByTheService()
        {
            using var launcher = SignedIn(out var home);
            var shortcut = Path.Combine(_standIns.BridgeData, "shortcuts", "ALPHA0001.desktop");
            File.Delete(shortcut);

            launcher.Cmd($"ipc {home} send_create_shortcuts ALPHA0001");
            Answer(launcher);

            Assert.True(LauncherRun.Eventually(() => File.Exists(shortcut), 10));
            Assert.Contains("lanrafen://ALPHA0001/", File.ReadAllText(shortcut));
        }

        [Fact]
        public void InstallLocation_ChangedInTheDirectoryDialog_MovesTheGame()
        {
            using var launcher = SignedIn(out var home);
            var from = Directory.CreateTempSubdirectory("lanrafen-from-").FullName;
            var to = Directory.CreateTempSubdirectory("lanrafen-to-").FullName;
            _standIns.Bridge("set-state ALPHA0001 NotInstalled");
            launcher.Cmd($"ipc {home} bs_change_setting " + Payload(new { target_name = "install_location", cuid = "ALPHA0001", target_value = from }));
            launcher.WaitSent("setting_change_result");
            _standIns.Bridge("set-state ALPHA0001 Standby");
            launcher.Cmd($"ipc {home} get_content_options ALPHA0001");
            Assert.Equal(from, Json(launcher.WaitSent("update_content_options")).GetProperty("options").GetProperty("install_location").GetString());

            launcher.Cmd($"ipc {home} content_select_directory ALPHA0001");
            var dialog = launcher.WaitWindow("Dialog");
            Assert.Contains(from, launcher.Window(dialog).GetProperty("text").GetString());
            launcher.Cmd("dialog-next " + JsonSerializer.Serialize(new[] { to }));
            launcher.ClickDialog(dialog, "Change");
            Assert.Equal(to, launcher.WaitSent("directory_change_result"));
            launcher.Cmd($"ipc {dialog} {DialogChannel(launcher, "Ok")} {Payload(to)}");

            Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());
            Assert.True(LauncherRun.Eventually(() => State("ALPHA0001") == "Standby" && Directory.Exists(Path.Combine(to, "ALPHA0001")), 30));
            Assert.False(Directory.Exists(Path.Combine(from, "ALPHA0001")));
        }

        [Fact]
        public void CacheDelete_EmptiesTheServicesCache()
        {
            using var launcher = SignedIn(out var home);
            var cache = Path.Combine(_standIns.BridgeData, "cache");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "old.download"), "x");

            launcher.Cmd($"ipc {home} download_cache_delete");
            Answer(launcher);

            Assert.True(LauncherRun.Eventually(() => Directory.Exists(cache) && !Directory.EnumerateFileSystemEntries(cache).Any(), 10));
        }

        [Fact]
        public void OperationError_FromTheService_ComesBackAsAnErrorDialog()
        {
            using var launcher = SignedIn(out var home);

            _standIns.Bridge($"error ALPHA0001 FailedRequest --pid {launcher.Pid}");
            var error = launcher.WaitSent("contents_operetion_error");
            launcher.Cmd($"ipc {home} contents_operetion_error {JsonSerializer.Serialize(error)}");

            Assert.Contains("サービスへの要求に失敗しました。", Answer(launcher));
        }

        private LauncherRun SignedIn(out int home)
        {
            var launcher = _standIns.StartLauncher();
            home = launcher.SignIn(_standIns, "alice", "alice-pass");
            return launcher;
        }

        private static JsonElement Tabs(LauncherRun launcher, int home, string cuid)
        {
            launcher.Cmd($"ipc {home} get_content_tabs {cuid}");
            return Json(launcher.WaitSent("update_content_tab"));
        }

        /// <summary>
        /// Clicks a button of the dialog that opens next, once it has loaded; returns its text.
        /// </summary>
        private static string Answer(LauncherRun launcher, string button = "Ok")
        {
            var dialog = launcher.WaitWindow("Dialog");
            var text = launcher.Window(dialog).GetProperty("text").GetString();
            launcher.ClickDialog(dialog, button);
            launcher.Cmd("wait-gone /Dialog/ 10000");
            return text;
        }

        private static string DialogChannel(LauncherRun launcher, string button)
        {
            var prefix = "DialogButtonSelect_" + button + "_";
            return launcher.Cmd("channels").EnumerateObject().Where(c => c.Name.StartsWith(prefix) && c.Value.GetInt32() > 0)
                .OrderBy(c => int.Parse(c.Name.Substring(prefix.Length))).Last().Name;
        }

        private JsonElement Record(string cuid) => Json(_standIns.Bridge("state")).GetProperty("contents").EnumerateArray().Single(c => c.GetProperty("cuid").GetString() == cuid);

        private string State(string cuid) => Record(cuid).GetProperty("content_state_name").GetString();

        /// <summary>
        /// The content's folder on disk, as the bridge stand-in lists it.
        /// </summary>
        private string Folder(string cuid) => Regex.Match(_standIns.Bridge("contents"), cuid + ": [^|]* installed at (\\S+)").Groups[1].Value;

        /// <summary>
        /// A JSON string payload, as a page sends a model.
        /// </summary>
        private static string Payload(object value) => JsonSerializer.Serialize(value is string s ? s : JsonSerializer.Serialize(value));

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
    }
}
