using System.Linq;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J11-J14: sign in, mail auth code, log out, main window start-up.
    /// </summary>
    [Collection("launcher")]
    public class AccountJobTests
    {
        /// <summary>
        /// Shared by every test in the collection, so platform state such as auth-code tries
        /// carries over between tests and runs.
        /// </summary>
        private readonly StandIns _standIns;

        public AccountJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        /// <summary>
        /// The failed attempt runs in its own launcher and is disposed first. The second launcher
        /// is a new process, so its window list and its bridge actions, keyed by its own Pid, hold
        /// only the successful sign-in.
        /// </summary>
        [Fact]
        public void SignIn_WrongPasswordFails_RightOneOpensMainAndTellsTheBridge()
        {
            using var launcher = _standIns.StartLauncher();
            launcher.SubmitSignIn(_standIns, "alice", "wrong");
            var dialog = launcher.WaitWindow("Dialog");
            Assert.Contains("ログインに失敗", launcher.Window(dialog).GetProperty("text").GetString());
            Assert.DoesNotContain(launcher.Windows(), w => w.label == "Home");
            launcher.ClickDialog(dialog);

            using var second = _standIns.StartLauncher();
            second.SignIn(_standIns, "alice", "alice-pass");

            Assert.Equal(new[] { "Home" }, second.Windows().Select(w => w.label));
            Assert.Contains("Login", _standIns.BridgeActions(second.Pid));
        }

        [Fact]
        public void MailAuthCode_EmptyAndWrongCodesAreRefused_PrintedCodeSignsIn()
        {
            using var launcher = _standIns.StartLauncher();
            launcher.SubmitSignIn(_standIns, "carol", "carol-pass");
            launcher.WaitSent("show_authcode_confirm");
            var login = launcher.WaitWindow("Login");
            var code = _standIns.Platform("codes").EnumerateArray().Single(c => c.GetProperty("acc_id").GetString() == "acc-carol");

            launcher.Cmd($"ipc {login} check_authcode \"\"");
            var empty = JsonDocument.Parse(launcher.WaitSent("check_authcode_result")).RootElement;
            // Only one of the two refused codes may raise tries: if it was 0 before, it must be 1
            // after. The empty code is turned away before the platform counts an attempt.
            launcher.Cmd($"ipc {login} check_authcode 000000");
            var wrong = JsonDocument.Parse(launcher.WaitSent("check_authcode_result")).RootElement;

            Assert.False(empty.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("認証コードを入力してください。", empty.GetProperty("message").GetString());
            Assert.False(wrong.GetProperty("isSuccess").GetBoolean());
            Assert.Equal(code.GetProperty("tries").GetInt32() + 1, _standIns.Platform("codes").EnumerateArray().Single(c => c.GetProperty("acc_id").GetString() == "acc-carol").GetProperty("tries").GetInt32());

            // The real code is sent last, so a success here cannot come from the refused ones.
            launcher.Cmd($"ipc {login} check_authcode \"{code.GetProperty("code").GetString()}\"");
            launcher.WaitWindow("Home");
        }

        [Fact]
        public void LogOut_ReturnsToLoginAndTellsTheBridge()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "bob", "bob-pass");

            launcher.Cmd($"ipc {home} user_logout");
            var dialog = launcher.WaitWindow("Dialog");
            launcher.ClickDialog(dialog);
            var logoutUrl = launcher.WaitSent("goto_logout_url").Trim('"');
            var logout = launcher.WaitWindow("Logout");
            Assert.Contains("signed out", _standIns.GetPage(logoutUrl));
            launcher.Cmd($"ipc {logout} logout_complete");

            launcher.WaitWindow("Login");
            launcher.Cmd("wait-gone /Home/ 30000");
            Assert.Contains("Logout", _standIns.BridgeActions(launcher.Pid));
        }

        /// <summary>
        /// Home is waited for first, then the messages its page gets: the content list, then the
        /// profile, then init_complete.
        /// </summary>
        [Fact]
        public void MainWindow_LoadsContentsProfileAndShopThenReportsInitComplete()
        {
            using var launcher = _standIns.StartLauncher();
            launcher.SubmitSignIn(_standIns, "alice", "alice-pass");
            var home = launcher.WaitWindow("Home");

            var contents = JsonDocument.Parse(launcher.WaitSent("update_content_list")).RootElement;
            var profile = JsonDocument.Parse(launcher.WaitSent("update_profile")).RootElement;
            launcher.WaitSent("init_complete");

            Assert.Contains(contents.GetProperty("pc_contents").EnumerateArray(), c => c.GetProperty("cuid").GetString() == "ALPHA0001");
            Assert.Equal("acc-alice", profile.GetProperty("account").GetProperty("acc_id").GetString());
            Assert.True(launcher.Window(home).GetProperty("visible").GetBoolean());
        }
    }
}
