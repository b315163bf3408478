/*
 * Starts its own launchers in each test, disposed at the end, instead of the shared Alice and Bob
 * pair. J49 checks that changes made on Alice's launcher or by platform commands reach other
 * launchers as messages, then turns maintenance on and checks that windows close and dialogs
 * appear. J7 checks that a friend-online toast's button opens Social at a room, and that
 * show_social_window focuses the existing window instead of opening another.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;
using static Launcher.Tests.SocialJobTests;

namespace Launcher.Tests
{
    /// <summary>
    /// J49: what the signal hub sends reaches the other launchers. Apart from J36-J48, since maintenance
    /// reaches every launcher that is connected.
    /// </summary>
    [Collection("launcher")]
    public class SocialSignalJobTests
    {
        private readonly StandIns _standIns;

        public SocialSignalJobTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        [Fact]
        public void J49_Notifications_PresenceProfilePlayAchievementAndMaintenance_ReachTheOtherLaunchers()
        {
            using var alice = _standIns.StartLauncher();
            using var bob = _standIns.StartLauncher();
            using var gail = _standIns.StartLauncher();
            // All three sign in at once; homes[i].Result blocks until that launcher's Home window
            // id is known.
            var homes = new[] { (alice, "alice"), (bob, "bob"), (gail, "gail") }.Select(s => Task.Run(() => s.Item1.SignIn(_standIns, s.Item2, s.Item2 + "-pass"))).ToArray();
            var bobSocial = OpenSocial(bob, homes[1].Result);
            // Alice's comment is saved so it can be restored after the profile change below.
            var comment = _standIns.Platform("state acc-alice").GetProperty("comment").GetString();

            var seq = Seq(bob);
            Ipc(alice, homes[0].Result, "change_community_state", "3");
            Got(bob, seq, "update_friend_profile", "\"acc_id\":\"acc-alice\"", "\"community_state\":3");
            // The active friend count Bob receives goes to "0" after state 3 and back to "1" after
            // state 1.
            Got(bob, seq, "update_active_friend_num", "0");
            seq = Seq(bob);
            Ipc(alice, homes[0].Result, "change_community_state", "1");
            Got(bob, seq, "update_friend_profile", "\"acc_id\":\"acc-alice\"", "\"community_state\":1");
            Got(bob, seq, "update_active_friend_num", "1");

            seq = Seq(bob);
            // A random six-character suffix makes the text unique each run, so earlier messages
            // cannot match it.
            var play = "Boss " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Ipc(alice, homes[0].Result, "change_profile", JsonSerializer.Serialize(new { update_type = 2, value = play }));
            Got(bob, seq, "update_friend_profile", "\"acc_id\":\"acc-alice\"");
            // Sending update_type 2 with the saved comment restores it, which is then polled on
            // the platform for up to 10 seconds.
            Ipc(alice, homes[0].Result, "change_profile", JsonSerializer.Serialize(new { update_type = 2, value = comment }));
            Assert.True(LauncherRun.Eventually(() => _standIns.Platform("state acc-alice").GetProperty("comment").GetString() == comment, 10));
            _standIns.Platform($"play-state acc-alice ALPHA0001 \"{play}\"");
            Got(bob, seq, "update_friend_profile", play);

            var gailSeq = Seq(gail);
            _standIns.Platform("achievement acc-gail GAMMA0003 1");
            // Gail's own launcher receives both achievement messages for the content.
            Got(gail, gailSeq, "update_achievement", "GAMMA0003");
            Got(gail, gailSeq, "update_achievement_content", "GAMMA0003");

            // Maintenance reaches every connected launcher, so finally turns both modes off even
            // when an assertion fails.
            try
            {
                _standIns.Platform("social-maintenance on");
                // Social maintenance closes Bob's Social window and shows a Dialog; full
                // maintenance then does the same to Alice's Home.
                bob.Cmd("wait-gone /Social/ 30000");
                Assert.True(LauncherRun.Eventually(() => bob.Windows().Any(w => w.label == "Dialog"), 30));
                _standIns.Platform("maintenance on");
                alice.Cmd("wait-gone /Home/ 30000");
                Assert.True(LauncherRun.Eventually(() => alice.Windows().Any(w => w.label == "Dialog"), 30));
            }
            finally
            {
                _standIns.Platform("maintenance off");
                _standIns.Platform("social-maintenance off");
            }
        }

        [Fact]
        public void J7_FriendOnlineToast_OpenButton_OpensTheSocialWindowAtItsRoom_WhichShowSocialWindowThenFocuses()
        {
            using var alice = _standIns.StartLauncher();
            using var bob = _standIns.StartLauncher();
            var homes = new[] { (alice, "alice"), (bob, "bob") }.Select(s => Task.Run(() => s.Item1.SignIn(_standIns, s.Item2, s.Item2 + "-pass"))).ToArray();
            var home = homes[0].Result;
            Ipc(alice, home, "get_content_options", "ALPHA0001");
            alice.WaitSent("update_content_options");
            // Social is opened and then closed, so the toast button has to open it again.
            Ipc(alice, OpenSocial(alice, home), "act_window_close", "Social");
            alice.Cmd("wait-gone /Social/ 10000");

            // Bob going to state 3 and back to 1 makes Alice's launcher show the toast.
            Ipc(bob, homes[1].Result, "change_community_state", "3");
            Ipc(bob, homes[1].Result, "change_community_state", "1");
            var toast = alice.WaitWindow("Toast");
            // Exactly one toast button sends send_social, and its value is sent as a page would
            // send it.
            var open = alice.Window(toast).GetProperty("buttons").EnumerateArray().Single(b => b.GetProperty("ipc").GetString() == "send_social");
            Ipc(alice, toast, "send_social", open.GetProperty("value").GetString());
            var social = alice.WaitWindow("Social");
            Assert.Matches("^http://localhost:\\d+/Social/Index\\?room_id=1$", alice.Window(social).GetProperty("url").GetString());
            Assert.Equal(200, alice.Window(social).GetProperty("httpStatus").GetInt32());

            Ipc(alice, home, "act_window_min", "Social");
            // Minimising Social takes focus from it; show_social_window from Home must give it
            // focus again, still as one window.
            Assert.True(LauncherRun.Eventually(() => !alice.Window(social).GetProperty("focused").GetBoolean(), 10));
            Ipc(alice, home, "show_social_window", "");
            Assert.True(LauncherRun.Eventually(() => alice.Window(social).GetProperty("focused").GetBoolean(), 10));
            Assert.Single(alice.Windows(), w => w.label == "Social");
        }
    }
}
