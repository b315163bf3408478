using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J31-J32: settings and language, profile, with the seeded account erin.
    /// </summary>
    [Collection("launcher")]
    public class ExtrasJobTests
    {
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
            Assert.Contains("id=\"total_settings\"", Page(launcher, home, "/Home/TotalSettings"));

            Ipc(launcher, home, "bs_change_setting", Setting("n_invite_to_chat_group", ""));
            Ipc(launcher, home, "bs_change_setting", Setting("n_invite_to_chat_group", "false"));
            var result = Json(launcher.WaitSent("setting_change_result"));

            Assert.True(result.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("n_invite_to_chat_group", result.GetProperty("target_name").GetString());
            Assert.False(UserSettings("acc-erin").GetProperty("Options").GetProperty("notification").GetProperty("n_invite_to_chat_group").GetBoolean());
            Assert.Single(launcher.Cmd("sent 100").EnumerateArray(), m => m.GetProperty("channel").GetString() == "setting_change_result");
        }

        [Fact]
        public void Language_SwitchToEnglishChangesTheNextPage()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "erin", "erin-pass");
            Assert.Contains("通知", Page(launcher, home, "/Home/Settings"));
            try
            {
                Ipc(launcher, home, "bs_change_setting", Setting("launcher_language", "1"));
                Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());

                Assert.Contains("Notifications", Page(launcher, home, "/Home/Settings"));
                Assert.Equal(1, UserSettings("acc-erin").GetProperty("Language").GetInt32());
            }
            finally
            {
                Ipc(launcher, home, "bs_change_setting", Setting("launcher_language", "0"));
                launcher.WaitSent("setting_change_result");
            }
        }

        [Fact]
        public void Profile_NewNameReachesAccountInfo_TooLongNameKeepsTheOld()
        {
            using var launcher = _standIns.StartLauncher();
            var home = launcher.SignIn(_standIns, "erin", "erin-pass");

            Ipc(launcher, home, "change_profile", "{\"update_type\":0,\"value\":\"Erin Renamed\"}");
            var profile = Json(launcher.WaitSent("update_profile"));
            Assert.True(Json(launcher.WaitSent("setting_change_result")).GetProperty("isSuccess").GetBoolean());
            Assert.Equal("Erin Renamed", profile.GetProperty("account").GetProperty("name").GetString());
            Assert.Equal("Erin Renamed", _standIns.Platform("state acc-erin").GetProperty("name").GetString());

            Ipc(launcher, home, "change_profile", "{\"update_type\":0,\"value\":\"" + new string('x', 21) + "\"}");
            var refused = Json(launcher.WaitSent("setting_change_result"));
            Assert.False(refused.GetProperty("isSuccess").GetBoolean());
            Assert.Equal("Erin Renamed", refused.GetProperty("target_value").GetString());
            Assert.NotEmpty(refused.GetProperty("message").GetString());
        }

        private static void Ipc(LauncherRun launcher, int window, string channel, string payload) =>
            launcher.Cmd($"ipc {window} {channel} {JsonSerializer.Serialize(payload)}");

        private static string Setting(string name, string value) =>
            JsonSerializer.Serialize(new { target_name = name, target_value = value });

        private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

        private JsonElement UserSettings(string accId) =>
            Json(File.ReadAllText(Path.Combine(_standIns.BridgeData, "settings", accId + "_settings.json")));

        private string Page(LauncherRun launcher, int window, string path) =>
            WebUtility.HtmlDecode(_standIns.GetPage(new Uri(new Uri(launcher.Window(window).GetProperty("url").GetString()), path).ToString()));
    }
}
