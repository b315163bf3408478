/*
 * Drives a running launcher through its IPC channels to check settings, language, profile
 * renaming, release notes, achievements and the shop. Each test starts a launcher from the shared
 * StandIns fixture and signs in. It sends channel messages to a window id through the Ipc helper,
 * then waits for the launcher's outgoing reply on a named channel. It checks that reply against
 * the per-account settings file under BridgeData or the platform's account state. The language
 * test switches back in finally, and the shop test reads the coin balance first so its expected
 * totals are relative.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J31-J35: settings and language, profile, release notes, achievements, shop. Settings and
    /// profile use the seeded account erin, the extras finn.
    /// </summary>
    [Collection("launcher")]
    public class ExtrasJobTests
    {
        /// <summary>
        /// Collection fixture shared by every test in the launcher collection; it starts launchers,
        /// fetches pages, sends platform commands and gives the BridgeData folder where settings
        /// files are read.
        /// </summary>
        private readonly StandIns _standIns;

        public ExtrasJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void Settings_NotificationIsWrittenToTheUserSettings_EmptyValueIsIgnored()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "erin", "erin-pass");
            // Confirms the total settings page renders for this account before any setting is
            // changed.
            Assert.Contains("id=\"total_settings\"", Page(launcher, home, "/Home/TotalSettings"));

            // The empty value is sent first and must leave no trace: the last assertion requires
            // exactly one setting_change_result among the messages returned by sent 100, so a
            // reply to this empty change would fail the test.
            Ipc(launcher, home, "bs_change_setting", Setting("n_invite_to_chat_group", ""));
            Ipc(launcher, home, "bs_change_setting", Setting("n_invite_to_chat_group", "false"));
            var result = Json(launcher.WaitSent("setting_change_result"));

            Assert.True(result.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("n_invite_to_chat_group", result.GetProperty("target_name").GetString());
            // The settings file is read from disk right after the reply, so the change must
            // already be saved when setting_change_result is sent.
            Assert.False(UserSettings("acc-erin").GetProperty("Options").GetProperty("notification").GetProperty("n_invite_to_chat_group").GetBoolean());
            Assert.Single(launcher.Cmd("sent 100").EnumerateArray(), m => m.GetProperty("channel").GetString() == "setting_change_result");
        }

        [Fact]
        public void Language_SwitchToEnglishChangesTheNextPage()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "erin", "erin-pass");
            // Before the switch the settings page shows its non-English label.
            Assert.Contains("通知", Page(launcher, home, "/Home/Settings"));
            // finally sets launcher_language back to 0, so the page shows the non-English label
            // again, which this test's first assertion needs on the next run.
            try
            {
                Ipc(launcher, home, "bs_change_setting", Setting("launcher_language", "1"));
                Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());

                // Page makes a fresh request, so the newly chosen language shows on the very next
                // page; the settings file stores it as the number 1.
                Assert.Contains("Notifications", Page(launcher, home, "/Home/Settings"));
                Assert.Equal(1, UserSettings("acc-erin").GetProperty("Language").GetInt32());
            }
            finally
            {
                Ipc(launcher, home, "bs_change_setting", Setting("launcher_language", "0"));
                // Waiting for the reply keeps the launcher from being disposed before the reset is
                // saved.
                launcher.WaitSent("setting_change_result");
            }
        }

        [Fact]
        public void Profile_NewNameReachesAccountInfo_TooLongNameKeepsTheOld()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "erin", "erin-pass");

            // With update_type 0 the value is treated as the account name; the launcher answers on
            // two channels, update_profile carrying the account and setting_change_result.
            Ipc(launcher, home, "change_profile", "{\"update_type\":0,\"value\":\"Erin Renamed\"}");
            var profile = Json(launcher.WaitSent("update_profile"));
            Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());
            Assert.Equal("Erin Renamed", profile.GetProperty("account").GetProperty("name").GetString());
            // Platform state for acc-erin shows the rename reached the platform, not only the
            // launcher's reply.
            Assert.Equal("Erin Renamed", _standIns.Platform("state acc-erin").GetProperty("name").GetString());

            // A name of 21 'x' characters must be refused: the failure reply carries a message and
            // keeps the previous name as target_value.
            Ipc(launcher, home, "change_profile", "{\"update_type\":0,\"value\":\"" + new string('x', 21) + "\"}");
            var refused = Json(launcher.WaitSent("setting_change_result"));
            Assert.False(refused.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("Erin Renamed", refused.GetProperty("target_value").GetString());
            Assert.NotEmpty(refused.GetProperty("message").GetString());
        }

        [Fact]
        public void ReleaseNotes_OpenOncePerReleaseDate_AndOnDemand()
        {
            // The first launcher is disposed before the second starts, so the second sign-in sees
            // the date the first one saved.
            using (var first = _standIns.StartLauncher())
            {
                var home = first.SignIn(_standIns, "finn", "finn-pass");
                // load_anime_completed is what lets the notes open automatically after sign-in.
                first.Cmd($"ipc {home} load_anime_completed");
                var notes = first.WaitWindow("ReleseNotes");
                Assert.Contains("Launcher 1.0", first.Window(notes).GetProperty("text").GetString());
                // The stored ShowReleseNotesDate is the release date of the notes just shown; the
                // second run expects this stored date to stop an automatic reopen.
                Assert.Equal("2024-03-01 00:00:00Z", UserSettings("acc-finn").GetProperty("ShowReleseNotesDate").GetString());
            }

            using var second = _standIns.StartLauncher();
            var main = second.SignIn(_standIns, "finn", "finn-pass");
            second.Cmd($"ipc {main} load_anime_completed");
            // Eventually returns false when the window never appears within the 3 seconds.
            Assert.False(LauncherRun.Eventually(() => second.Windows().Any(w => w.label == "ReleseNotes"), 3));
            // On request the notes open even though this release date was already shown.
            second.Cmd($"ipc {main} show_relese_note");
            second.WaitWindow("ReleseNotes");
        }

        [Fact]
        public void Achievements_ContentDetailAndOverallPage_CloseWindowClosesThem()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "finn", "finn-pass");

            // A content code opens the ContentDetail page for that content's achievements; the
            // empty payload below opens the overall Index page instead.
            Ipc(launcher, home, "show_achievement", "ALPHA0001");
            // wait-window with a label and a 30000 timeout returns the window's details, including
            // its text, id and httpStatus.
            var detail = launcher.Cmd("wait-window Achievement/ContentDetail 30000");
            Assert.Contains("First steps", detail.GetProperty("text").GetString());

            Ipc(launcher, home, "show_achievement", "");
            var index = launcher.Cmd("wait-window Achievement/Index 30000");
            Assert.Equal(200, index.GetProperty("httpStatus").GetInt32());
            Assert.Contains("Beta Racers", index.GetProperty("text").GetString());

            // close_window goes only to the Index window, yet wait-gone expects every Achievement
            // window, the detail page too, to go.
            launcher.Cmd($"ipc {index.GetProperty("id").GetInt32()} close_window");
            launcher.Cmd("wait-gone Achievement 30000");
        }

        [Fact]
        public void Shop_ExchangeSpendsCoins_UnknownItemChangesNothing_ThemeIsKeptAndApplied()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "finn", "finn-pass");
            launcher.Cmd($"ipc {home} show_shop");
            var shop = launcher.WaitWindow("Shop");
            // The coin balance is read before any exchange, so the expected totals hold whatever
            // earlier runs spent.
            var coins = _standIns.Platform("state acc-finn").GetProperty("coins").GetInt32();

            // The unknown item goes straight to exchange_item; no sent message among the last 100
            // may mention it afterwards.
            Ipc(launcher, shop, "exchange_item", "itemId:no-such-item");
            // show_exchange_dialog asks for confirmation, and clicking the dialog completes the
            // exchange; update_achievement then carries the new balance.
            Ipc(launcher, shop, "show_exchange_dialog", "itemId:theme-alpha-night");
            launcher.ClickDialog(launcher.WaitWindow("Dialog"));
            var achievement = Json(launcher.WaitSent("update_achievement"));

            // theme-alpha-night costs 100 coins: a balance of 500 before gives 400 in both the
            // reply and the platform state.
            Assert.Equal(coins - 100, achievement.GetProperty("coin").GetInt32());
            Assert.Equal(coins - 100, _standIns.Platform("state acc-finn").GetProperty("coins").GetInt32());
            Assert.DoesNotContain(launcher.Cmd("sent 100").EnumerateArray(), m => m.GetProperty("args").ToString().Contains("no-such-item"));

            // exchange_item on theme-alpha-dawn works as a toggle: the first call applies it, puts
            // it first in ThemeList and turns the tab font #402000, and the second removes it,
            // empties ThemeList and restores #ffffff.
            Ipc(launcher, shop, "exchange_item", "itemId:theme-alpha-dawn");
            launcher.WaitSent("show_use_dialog_reply");
            Assert.Equal("theme-alpha-dawn", UserSettings("acc-finn").GetProperty("ThemeList")[0].GetProperty("id").GetString());
            Assert.Equal("#402000", ContentTabFontColor(launcher, home));

            Ipc(launcher, shop, "exchange_item", "itemId:theme-alpha-dawn");
            launcher.WaitSent("show_unuse_dialog_reply");
            Assert.Equal(0, UserSettings("acc-finn").GetProperty("ThemeList").GetArrayLength());
            Assert.Equal("#ffffff", ContentTabFontColor(launcher, home));
        }

        /// <summary>
        /// The payload is serialized as a JSON string literal, so a JSON payload with quotes and
        /// spaces reaches the command as a single quoted argument, e.g. "{\"target_name\":...}".
        /// </summary>
        private static void Ipc(LauncherRun launcher, int window, string channel, string payload) =>
            launcher.Cmd($"ipc {window} {channel} {JsonSerializer.Serialize(payload)}");

        /// <summary>
        /// Builds the object bs_change_setting reads, e.g.
        /// {"target_name":"launcher_language","target_value":"1"}.
        /// </summary>
        private static string Setting(string name, string value) =>
            JsonSerializer.Serialize(new { target_name = name, target_value = value });

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        /// <summary>
        /// Settings live at BridgeData/settings/&lt;account id&gt;_settings.json, e.g.
        /// acc-erin_settings.json, and are read anew on each call.
        /// </summary>
        private JsonElement UserSettings(string accId) =>
            Json(File.ReadAllText(Path.Combine(_standIns.BridgeData, "settings", accId + "_settings.json")));

        /// <summary>
        /// Resolves path against the window's current URL, keeping its scheme and host, then
        /// HTML-decodes the page so entity-encoded text can be matched as plain characters.
        /// </summary>
        private string Page(LauncherRun launcher, int window, string path) =>
            WebUtility.HtmlDecode(_standIns.GetPage(new Uri(new Uri(launcher.Window(window).GetProperty("url").GetString()), path).ToString()));

        /// <summary>
        /// Asks for the ALPHA0001 content tab and returns its font_color, which follows the theme
        /// in use.
        /// </summary>
        private static string ContentTabFontColor(LauncherRun launcher, int home)
        {
            Ipc(launcher, home, "get_content_tabs", "ALPHA0001");
            return Json(launcher.WaitSent("update_content_tab")).GetProperty("content_tab").GetProperty("font_color").GetString();
        }
    }
}
