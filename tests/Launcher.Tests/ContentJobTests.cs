using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J15-J30: browsing contents, every content operation, play, game login, terms and external
    /// pages, signed in, through the launcher's pages and the bridge and platform stand-ins. Each
    /// account agrees to a content's terms in one test only (alice: ALPHA in play, BETA in terms;
    /// bob: both in the game-login tests).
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
            // Standby is set first, so the options in the reply must report installed as true.
            _standIns.Bridge("set-state BETA0002 Standby");

            var tab = Tabs(launcher, home, "BETA0002");
            var content = tab.GetProperty("content_tab");
            // The content tab lists tab types 0, 1 and 4 in that order. The first tab's URL
            // carries scene=installed, which matches the Standby state set above.
            Assert.Equal(new[] { 0, 1, 4 }, content.GetProperty("tabs").EnumerateArray().Select(t => t.GetProperty("tab_type").GetInt32()));
            Assert.Equal(2, content.GetProperty("login_type").GetInt32());
            Assert.Contains("scene=installed", content.GetProperty("tabs")[0].GetProperty("url").GetString());
            Assert.True(tab.GetProperty("options").GetProperty("installed").GetBoolean());

            // A cuid with no content still gets an update_content_options reply, but its options
            // are null.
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

            // The page gets the state as a number, 2 for UpdateRequired here, together with its
            // caption.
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
            // dialog-next supplies dir as the answer of the next directory dialog, so
            // select_directory returns it without a real dialog.
            launcher.Cmd("dialog-next " + JsonSerializer.Serialize(new[] { dir }));
            launcher.Cmd($"ipc {install} select_directory x");
            Assert.Equal(dir, launcher.WaitSent("select-directory-reply"));
            // Payload double-encodes the model: {cuid, install_dir} becomes a JSON string whose
            // text is that object's JSON, as a page sends it.
            var request = Payload(new { cuid = "BETA0002", install_dir = dir });
            launcher.Cmd($"ipc {install} install_start {request}");
            Assert.Contains("Beta Racers", Answer(launcher));
            Assert.Equal(6, Json(launcher.WaitSent("content_install_start")).GetProperty("content_state").GetInt32());
            Assert.True(LauncherRun.Eventually(() => State("BETA0002") == "Standby", 30));
            Assert.True(Directory.Exists(Path.Combine(dir, "BETA0002")));
            launcher.Cmd("wait-gone /Install/ 10000");

            // Installing again into dir, which now holds BETA0002, is refused with a dialog. The
            // bridge still saw ContentInstall only once, so the refusal happens before the bridge
            // is asked.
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

            // 4 is the state sent when an update starts, with is_waiting set.
            Assert.Equal(4, start.GetProperty("content_state").GetInt32());
            Assert.True(start.GetProperty("is_waiting").GetBoolean());
            // Standby alone is not enough: the bridge record's version must also have grown by
            // one, for example 3 to 4.
            Assert.True(LauncherRun.Eventually(() => State("ALPHA0001") == "Standby" && Record("ALPHA0001").GetProperty("version").GetInt32() == version + 1, 30));
        }

        [Fact]
        public void Pause_CancelledConfirmSendsNothing_ConfirmedOnePausesTheUpdate()
        {
            using var launcher = SignedIn(out var home);
            // A longer phase time keeps the update running long enough to be paused. finally puts
            // back 3 for the other tests.
            _standIns.Bridge("phase-time 30");
            try
            {
                _standIns.Bridge("set-state ALPHA0001 UpdateRequired");
                launcher.Cmd($"ipc {home} bs_content_update ALPHA0001");
                // The pause must only be sent once the bridge record shows the update under way.
                Assert.True(LauncherRun.Eventually(() => Record("ALPHA0001").GetProperty("operation").GetString() == "update", 10));

                launcher.Cmd($"ipc {home} send_content_change_pause_update ALPHA0001");
                // Cancel in the confirm dialog must not reach the bridge at all.
                Answer(launcher, "Cancel");
                Assert.DoesNotContain("ContentChangePause", _standIns.BridgeActions(launcher.Pid));

                launcher.Cmd($"ipc {home} send_content_change_pause_update ALPHA0001");
                Assert.Contains("Alpha Quest", Answer(launcher));
                // A confirmed pause is reported to the page as an update start with is_canceling
                // set. The content then falls back to UpdateRequired, not Standby.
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
            // Folder pulls the path after "installed at" from the cuid's line in the bridge's
            // listing. It is checked to exist so that its later absence proves the removal.
            var folder = Folder("BETA0002");
            Assert.True(Directory.Exists(folder));

            launcher.Cmd($"ipc {home} send_content_uninstall BETA0002");
            Answer(launcher);

            // The uninstall start message carries only the cuid.
            Assert.Equal("BETA0002", launcher.WaitSent("content_uninstall_start"));
            Assert.True(LauncherRun.Eventually(() => State("BETA0002") == "NotInstalled" && !Directory.Exists(folder), 30));
        }

        [Fact]
        public void Check_RepairsAMissingFile()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state ALPHA0001 Standby");
            var file = Path.Combine(Folder("ALPHA0001"), "content.txt");
            // The file is deleted only if present, so the test does not rely on the folder's
            // earlier state; the check must recreate it either way.
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            launcher.Cmd($"ipc {home} send_content_check ALPHA0001");
            // The confirm dialog text names the check.
            Assert.Contains("検証", Answer(launcher));

            Assert.True(LauncherRun.Eventually(() => File.Exists(file) && State("ALPHA0001") == "Standby", 30));
            Assert.Contains("ContentCheck", _standIns.BridgeActions(launcher.Pid));
        }

        [Fact]
        public void Shortcuts_AreRecordedByTheService()
        {
            using var launcher = SignedIn(out var home);
            var shortcut = Path.Combine(_standIns.BridgeData, "shortcuts", "ALPHA0001.desktop");
            // Removing the shortcut first means one found later can only come from this request.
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
            // The location is set while the content is NotInstalled, and only then is the content
            // made Standby. The directory change that follows therefore starts from from.
            _standIns.Bridge("set-state ALPHA0001 NotInstalled");
            launcher.Cmd($"ipc {home} bs_change_setting " + Payload(new { target_name = "install_location", cuid = "ALPHA0001", target_value = from }));
            launcher.WaitSent("setting_change_result");
            _standIns.Bridge("set-state ALPHA0001 Standby");
            // The launcher's own reload after the change may still be under way and land last.
            Assert.True(LauncherRun.Eventually(() =>
            {
                // Each try asks again and reads the newest reply, until one reports from.
                launcher.Cmd($"ipc {home} get_content_options ALPHA0001");
                return Json(launcher.WaitSent("update_content_options")).GetProperty("options").GetProperty("install_location").GetString() == from;
            }, 10));

            launcher.Cmd($"ipc {home} content_select_directory ALPHA0001");
            var dialog = launcher.WaitWindow("Dialog");
            // Before the change, the dialog shows the current location.
            Assert.Contains(from, launcher.Window(dialog).GetProperty("text").GetString());
            launcher.Cmd("dialog-next " + JsonSerializer.Serialize(new[] { to }));
            launcher.ClickDialog(dialog, "Change");
            Assert.Equal(to, launcher.WaitSent("directory_change_result"));
            // The new folder goes back as a JSON string on the newest DialogButtonSelect_Ok_
            // channel, which is the one this dialog listens on.
            launcher.Cmd($"ipc {dialog} {DialogChannel(launcher, "Ok")} {Payload(to)}");

            Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());
            Assert.True(LauncherRun.Eventually(() => State("ALPHA0001") == "Standby" && Directory.Exists(Path.Combine(to, "ALPHA0001")), 30));
            // The game was moved, not copied: the old folder is gone.
            Assert.False(Directory.Exists(Path.Combine(from, "ALPHA0001")));
        }

        [Fact]
        public void CacheDelete_EmptiesTheServicesCache()
        {
            using var launcher = SignedIn(out var home);
            var cache = Path.Combine(_standIns.BridgeData, "cache");
            Directory.CreateDirectory(cache);
            // A file is put in the cache so that emptying it can be seen.
            File.WriteAllText(Path.Combine(cache, "old.download"), "x");

            launcher.Cmd($"ipc {home} download_cache_delete");
            Answer(launcher);

            // The cache folder must still exist but hold no entries.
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

        [Fact]
        public void Play_AsksForTheGameLogin_PlaysThenHidesToTheTray()
        {
            using var launcher = SignedIn(out var home);
            _standIns.Bridge("set-state ALPHA0001 NotInstalled");
            _standIns.Bridge("set-state ALPHA0001 Standby");
            Tabs(launcher, home, "ALPHA0001");

            // Play first sends the page a content_login request. alice has not agreed to ALPHA's
            // terms yet, so they are agreed here (terms id 101) to let the game start.
            launcher.Cmd($"ipc {home} bs_content_play ALPHA0001");
            Assert.Equal("ALPHA0001", launcher.WaitSent("content_login"));
            AgreeTerms(launcher, home, "ALPHA0001", 101);

            Assert.True(LauncherRun.Eventually(() => State("ALPHA0001") == "Playing", 10));
            // The bridge was handed start parameters that begin with -quality.
            Assert.StartsWith("-quality ", Record("ALPHA0001").GetProperty("start_params").GetString());
            // Once the game plays, the Home window goes. After it is gone, the content is expected
            // back at Standby.
            launcher.Cmd("wait-gone /Home/ 30000");
            Assert.Equal("Standby", State("ALPHA0001"));
        }

        [Fact]
        public void BrowserPlay_OpensTheExecuteUrlInTheSystemBrowser()
        {
            using var launcher = SignedIn(out var home);
            Tabs(launcher, home, "GAMMA0003");

            launcher.Cmd($"ipc {home} browser_title_play GAMMA0003");

            Assert.True(LauncherRun.Eventually(() => Externals(launcher).Contains(_standIns.PlatformUrl + "/static/contents/gamma/play.html"), 10));
        }

        [Fact]
        public void GameLoginSso_OnceTheTermsAreAgreed_HandsANewCodeToTheService()
        {
            using var launcher = SignedIn(out var home, "bob");
            Tabs(launcher, home, "ALPHA0001");
            // bob agrees to ALPHA's terms in this test, and that agreement already completes one
            // game login. The instruction that follows must send a new code without showing terms
            // again.
            AgreeTerms(launcher, home, "ALPHA0001", 101);
            var code = Code("ALPHA0001");

            launcher.Cmd($"ipc {home} content_login_instruction ALPHA0001");

            Assert.True(LauncherRun.Eventually(() => Code("ALPHA0001") != code, 10));
            Assert.DoesNotContain(launcher.Windows(), w => w.label == "Terms");
            // Two "content login log" lines for bob and ALPHA: one from the agreement, one from
            // this instruction.
            Assert.True(LauncherRun.Eventually(() => _standIns.Platform("logs").EnumerateArray().Count(l => l.GetString().EndsWith("content login log acc-bob ALPHA0001")) == 2, 10));
        }

        [Fact]
        public void GameLoginV2_PageResultForAnotherContentIsIgnored_OwnCodeGoesToTheService_MaintenanceShowsTheDialog()
        {
            using var launcher = SignedIn(out var home, "bob");
            Tabs(launcher, home, "BETA0002");
            AgreeTerms(launcher, home, "BETA0002", 201, 202);

            launcher.Cmd($"ipc {home} content_login_instruction BETA0002");
            var sub = launcher.WaitWindow("ContentLogin");
            // The sub-window's first frame is the content's own login page, submitted with bob's
            // BETA credentials. The page answers with the login result JSON in
            // pre#content_login_state, HTML-encoded.
            var page = _standIns.SubmitPage(launcher.Window(sub).GetProperty("frames")[0].GetString(), ("name", "bobby"), ("password", "bob-beta"));
            var result = System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<pre id=\"content_login_state\">(.*?)</pre>").Groups[1].Value);
            // The same result relabelled for ALPHA0001 must be ignored. The Eventually returning
            // false shows that ContentLogin stayed open for the whole wait.
            launcher.Cmd($"ipc {sub} get_content_login_state {Payload(result.Replace("BETA0002", "ALPHA0001"))}");
            Assert.False(LauncherRun.Eventually(() => launcher.Windows().All(w => w.label != "ContentLogin"), 2));
            launcher.Cmd($"ipc {sub} get_content_login_state {Payload(result)}");
            launcher.Cmd("wait-gone /ContentLogin/ 10000");
            // The code in the page's own result is the one the bridge now holds for BETA0002.
            Assert.Equal(Json(result).GetProperty("code").GetString(), Code("BETA0002"));

            // With BETA under maintenance, the instruction ends in a maintenance dialog and no
            // ContentLogin window stays. finally turns maintenance off for later tests.
            _standIns.Platform("content-maintenance BETA0002 on");
            try
            {
                launcher.Cmd($"ipc {home} content_login_instruction BETA0002");
                Assert.Contains("メンテナンス中", Answer(launcher));
                launcher.Cmd("wait-gone /ContentLogin/ 10000");
            }
            finally
            {
                _standIns.Platform("content-maintenance BETA0002 off");
            }
        }

        [Fact]
        public void Terms_AreShownOneByOne_AgreedOnesAreKeptAndTheLoginCompletes()
        {
            using var launcher = SignedIn(out var home);
            Tabs(launcher, home, "BETA0002");
            // The code from before lets the end of the test prove that the last agreement sent a
            // new one.
            var code = Code("BETA0002");

            launcher.Cmd($"ipc {home} content_login_instruction BETA0002");
            var terms = launcher.WaitWindow("Terms");
            Assert.Contains("Beta Racers terms of use", launcher.Window(terms).GetProperty("text").GetString());
            // nextTerms true moves on to the next terms, the privacy notice, while the Terms
            // window stays open.
            launcher.Cmd($"ipc {terms} content_agree " + Payload(new { cuid = "BETA0002", terms_id = 201, nextTerms = true }));
            Assert.Contains("privacy notice", launcher.Cmd("wait-window ContentNext 10000").GetProperty("text").GetString());
            // Under maintenance no auth code comes back: nothing goes to the service and the terms stay open.
            _standIns.Platform("content-maintenance BETA0002 on");
            try
            {
                launcher.Cmd($"ipc {terms} content_agree " + Payload(new { cuid = "BETA0002", terms_id = 202, nextTerms = false }));
                Assert.False(LauncherRun.Eventually(() => launcher.Windows().All(w => w.label != "Terms"), 3));
            }
            finally
            {
                _standIns.Platform("content-maintenance BETA0002 off");
            }
            // After maintenance ends, agreeing to 202 again completes the login and closes Terms.
            launcher.Cmd($"ipc {terms} content_agree " + Payload(new { cuid = "BETA0002", terms_id = 202, nextTerms = false }));
            launcher.Cmd("wait-gone /Terms/ 10000");

            Assert.NotEqual(code, Code("BETA0002"));
            // The platform logged the agreement to terms 202 for alice.
            Assert.Contains(_standIns.Platform("logs").EnumerateArray(), l => l.GetString().EndsWith("terms agree log acc-alice BETA0002 202"));
            // With both terms now kept, a new instruction goes straight to ContentLogin rather
            // than Terms.
            launcher.Cmd($"ipc {home} content_login_instruction BETA0002");
            launcher.WaitWindow("ContentLogin");
        }

        [Fact]
        public void ExternalPages_SupportAndHttpLinksOpen_OtherSchemesDoNot()
        {
            using var launcher = SignedIn(out var home);
            Tabs(launcher, home, "ALPHA0001");

            launcher.Cmd($"ipc {home} send_support_page ALPHA0001");
            // A file: URL sent to browser_open must not be opened.
            launcher.Cmd($"ipc {home} browser_open file:///etc/passwd");
            launcher.Cmd($"ipc {home} browser_open https://example.com/news");

            // The https link is sent last, so waiting for it gives the earlier requests time to be
            // handled before they are checked.
            Assert.True(LauncherRun.Eventually(() => Externals(launcher).Contains("https://example.com/news"), 10));
            Assert.Contains(_standIns.PlatformUrl + "/static/contents/alpha/support.html", Externals(launcher));
            Assert.DoesNotContain("file:///etc/passwd", Externals(launcher));
        }

        private LauncherRun SignedIn(out int home, string name = "alice")
        {
            // Seed passwords follow "<name>-pass". home is the Home window id, and the caller must
            // dispose the returned run.
            var launcher = _standIns.StartLauncher();
            home = launcher.SignIn(_standIns, name, name + "-pass");
            return launcher;
        }

        /// <summary>
        /// Starts the game login of a content whose terms the account has not agreed yet, and
        /// agrees to each of them on the terms page.
        /// </summary>
        private static void AgreeTerms(LauncherRun launcher, int home, string cuid, params int[] termsIds)
        {
            launcher.Cmd($"ipc {home} content_login_instruction {cuid}");
            var terms = launcher.WaitWindow("Terms");
            foreach (var id in termsIds)
            {
                // nextTerms is true for every id but the last. With 201, 202: after 201 the test
                // waits for the ContentNext load, and after 202 for Terms to go.
                launcher.Cmd($"ipc {terms} content_agree " + Payload(new { cuid, terms_id = id, nextTerms = id != termsIds.Last() }));
                launcher.Cmd(id != termsIds.Last() ? "wait-window ContentNext 10000" : "wait-gone /Terms/ 10000");
            }
        }

        /// <summary>
        /// The URLs the Electron stand-in was asked to open in the system browser.
        /// </summary>
        private static string[] Externals(LauncherRun launcher)
        {
            return launcher.State().GetProperty("externals").EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        private static JsonElement Tabs(LauncherRun launcher, int home, string cuid)
        {
            // The update_content_tab reply carries both the content tab and the options.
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
            // Waiting for the dialog to close keeps the next WaitWindow("Dialog") from finding
            // this one again.
            launcher.Cmd("wait-gone /Dialog/ 10000");
            return text;
        }

        private static string DialogChannel(LauncherRun launcher, string button)
        {
            // Of the channels named DialogButtonSelect_<button>_<n> whose value is above zero,
            // this takes the one with the highest n. For example, _Ok_3 is chosen over _Ok_2,
            // which makes it the newest dialog's channel.
            var prefix = "DialogButtonSelect_" + button + "_";
            return launcher.Cmd("channels").EnumerateObject().Where(c => c.Name.StartsWith(prefix) && c.Value.GetInt32() > 0)
                .OrderBy(c => int.Parse(c.Name.Substring(prefix.Length))).Last().Name;
        }

        /// <summary>
        /// Single throws if the bridge state has no record for the cuid, or has more than one.
        /// </summary>
        private JsonElement Record(string cuid) => Json(_standIns.Bridge("state")).GetProperty("contents").EnumerateArray().Single(c => c.GetProperty("cuid").GetString() == cuid);

        /// <summary>
        /// The game login code the bridge stand-in holds for the content (null before any).
        /// </summary>
        private string Code(string cuid) => Json(_standIns.Bridge("state")).GetProperty("contents").EnumerateArray().Where(c => c.GetProperty("cuid").GetString() == cuid)
            .Select(c => c.GetProperty("code").GetString()).FirstOrDefault();

        /// <summary>
        /// The state name from the record, such as Standby or Playing.
        /// </summary>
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
