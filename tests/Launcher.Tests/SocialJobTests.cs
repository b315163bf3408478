/*
 * Drives two signed-in launchers, Alice and Bob, through the IPC messages their Social pages send,
 * and checks what each launcher sends back and what the platform records per account. The Pair
 * fixture is built once and shared by every test in the class, so friendship, block and favourite
 * state carries from one test to the next. Befriend, Unfriend and Request bring Alice and Bob to
 * the relation a test needs, and several tests end with Befriend to leave them friends. Seq must
 * be read before the Ipc that triggers a reply, because Got only matches messages with a higher
 * sequence number.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Launcher.Libraries.Define;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J36-J45: the Social window, chat terms and friends, with Alice and Bob on two launchers side by side
    /// (J46-J48 in SocialChatJobTests.cs).
    /// </summary>
    [Collection("launcher")]
    public partial class SocialJobTests : IClassFixture<SocialJobTests.Pair>
    {
        /// <summary>
        /// Alice and Bob signed in on two launchers, each with its Social window open and its lists loaded.
        /// </summary>
        public sealed class Pair : IDisposable
        {
            /// <summary>
            /// Both launchers live for the whole test class; tests that need a third account start
            /// their own launcher.
            /// </summary>
            public readonly LauncherRun Alice, Bob;
            /// <summary>
            /// Window ids, set once in the constructor; tests pass them to Ipc and Window to
            /// address Home or Social.
            /// </summary>
            public int AliceHome, BobHome, AliceSocial, BobSocial;

            public Pair(StandIns standIns)
            {
                Alice = standIns.StartLauncher();
                Bob = standIns.StartLauncher();
                // Both sign-ins run at once on separate tasks, and reading Result blocks until
                // each has its Home window id.
                var homes = new[] { Task.Run(() => Alice.SignIn(standIns, "alice", "alice-pass")), Task.Run(() => Bob.SignIn(standIns, "bob", "bob-pass")) };
                (AliceHome, BobHome) = (homes[0].Result, homes[1].Result);
                // Social opens only after both sign-ins finish, and OpenSocial returns once the
                // lists have been sent, so tests start with loaded lists.
                AliceSocial = OpenSocial(Alice, AliceHome);
                BobSocial = OpenSocial(Bob, BobHome);
            }

            public void Dispose()
            {
                // StandIns also disposes every launcher it started, and LauncherRun.Dispose skips
                // a process that has already exited, so this second call does no harm.
                Alice.Dispose();
                Bob.Dispose();
            }
        }

        /// <summary>
        /// J39 sends this code and expects the confirmation dialog to show it in four groups of
        /// four digits joined by hyphens.
        /// </summary>
        private const string AliceCode = "4821093755621048";
        private readonly StandIns _standIns;
        private readonly Pair _pair;

        public SocialJobTests(StandIns standIns, Pair pair)
        {
            _standIns = standIns;
            _pair = pair;
        }

        private LauncherRun Alice => _pair.Alice;
        private LauncherRun Bob => _pair.Bob;

        [Fact]
        public void J36_SocialWindow_IsALauncherPage_OpensOnce_WidensForChat_ConfirmsEntering()
        {
            // The window entry is read here and checked at the end: its URL and HTTP status.
            var social = Alice.Window(_pair.AliceSocial);
            // Asking for Social again while it is open must not create a second window, which the
            // Single assertion below checks.
            Ipc(Alice, _pair.AliceHome, "show_social_window", "");
            Ipc(Alice, _pair.AliceSocial, "show_chat_area", "");
            // The width changes asynchronously, so it is polled for up to 10 seconds for each
            // expected value.
            Assert.True(LauncherRun.Eventually(() => Width(Alice, _pair.AliceSocial) == 1140, 10));
            Ipc(Alice, _pair.AliceSocial, "hide_chat_area", "");
            Assert.True(LauncherRun.Eventually(() => Width(Alice, _pair.AliceSocial) == 398, 10));
            Ipc(Alice, _pair.AliceSocial, "entering_confirm_social", "chat");
            // After OK, the launcher reports the payload and the button joined by a double
            // underscore, as in "chat__Ok".
            Confirm(Alice);

            Assert.Matches("^http://localhost:\\d+/Social/Index", social.GetProperty("url").GetString());
            Assert.Equal(200, social.GetProperty("httpStatus").GetInt32());
            Assert.Single(Alice.Windows(), w => w.label == "Social");
            Assert.Equal("chat__Ok", Alice.WaitSent("entering_confirm_social_result"));
        }

        [Fact]
        public void J37_ChatTerms_GateTheSocialWindow_AgreeingOpensIt()
        {
            // Carol is a fresh launcher, disposed at the end of the test; her account has to agree
            // to the chat terms first.
            using var carol = _standIns.StartLauncher();
            carol.SubmitSignIn(_standIns, "carol", "carol-pass");
            carol.WaitSent("show_authcode_confirm");
            // Carol's sign-in stops at an auth-code step, so the last code the platform lists for
            // acc-carol is read back and entered in the Login window.
            var code = _standIns.Platform("codes").EnumerateArray().Last(c => c.GetProperty("acc_id").GetString() == "acc-carol").GetProperty("code").GetString();
            Ipc(carol, carol.WaitWindow("Login"), "check_authcode", code);
            var home = carol.WaitWindow("Home");
            carol.WaitSent("init_complete");

            Ipc(carol, home, "show_social_window", "");
            var terms = carol.WaitWindow("Terms");
            // Until the terms are agreed, the Terms window shows and the Social window does not.
            Assert.DoesNotContain(carol.Windows(), w => w.label == "Social");
            Ipc(carol, terms, "chat_trems_agree", "");

            var social = carol.Window(carol.WaitWindow("Social"));
            Assert.Equal(200, social.GetProperty("httpStatus").GetInt32());
            carol.Cmd("wait-gone /Terms/ 30000");
            // The platform clears the account's flag once the agreement goes through.
            Assert.False(State("acc-carol").GetProperty("required_chat_terms_agree").GetBoolean());
        }

        [Fact]
        public void J38_Lists_ComeByType_FilterMatchesEachListApart()
        {
            Befriend();
            var seq = Seq(Alice);
            Ipc(Alice, _pair.AliceSocial, "get_social_list", "");
            // The test reads friend_type 0 as the friends list and 1 as the pending list; each
            // list arrives in its own message.
            var friends = Got(Alice, seq, "update_friend_list", "\"friend_type\":0");
            Got(Alice, seq, "update_group_list", "grp-weekend");
            Got(Alice, seq, "update_active_message_user_list");

            seq = Seq(Alice);
            // The filter text is Bob's display name taken from platform state, and the launcher
            // answers with one filter_friend_list message per list type.
            Ipc(Alice, _pair.AliceSocial, "filter_friends_list", State("acc-bob").GetProperty("name").GetString());
            var inFriends = Got(Alice, seq, "filter_friend_list", "\"friend_type\":0");
            var inPending = Got(Alice, seq, "filter_friend_list", "\"friend_type\":1");

            Assert.Contains("acc-bob", friends);
            Assert.Contains("acc-bob", inFriends);
            Assert.DoesNotContain("acc-bob", inPending);
        }

        [Fact]
        public void J39_FriendRequest_UnknownCodeFails_ByCodeReachesTheOther_CancelWithdrawsIt()
        {
            // Unfriend makes sure a new request can be made even if an earlier test left them
            // friends.
            Unfriend();
            var seq = Seq(Bob);
            // This first code is refused: the result reports is_success false and no Dialog opens.
            Ipc(Bob, _pair.BobSocial, "request_friend_friendcode", "0000000000000000");
            Got(Bob, seq, "social_action_result", "\"action_type\":\"friend_request_Add\",\"is_success\":false");
            Assert.DoesNotContain(Bob.Windows(), w => w.label == "Dialog");

            // Both sequence numbers are read before the request, because messages reach Alice and
            // Bob from one action.
            seq = Seq(Alice);
            var bobSeq = Seq(Bob);
            Ipc(Bob, _pair.BobSocial, "request_friend_friendcode", AliceCode);
            Assert.Contains("4821-0937-5562-1048", Confirm(Bob));
            Got(Bob, bobSeq, "social_action_result", "\"action_type\":\"friend_request_Add\",\"is_success\":true");
            Got(Alice, seq, "update_friend_list", "acc-bob", "\"friend_type\":1");
            // The platform holds Bob in Alice's pending list until it is withdrawn, rejected or
            // accepted.
            Assert.Contains("acc-bob", Strings(State("acc-alice"), "pending"));

            // Bob withdraws his own request, named by the target account, and the removal is
            // confirmed in a dialog.
            Ipc(Bob, _pair.BobSocial, "request_friend_delete_side", "acc-alice");
            Confirm(Bob);
            Assert.True(LauncherRun.Eventually(() => !Strings(State("acc-alice"), "pending").Contains("acc-bob"), 10));
            // Befriend leaves Alice and Bob friends for the tests that follow.
            Befriend();
        }

        [Fact]
        public void J40_ReceivedRequest_RejectTellsTheSender_AcceptMakesBothFriends()
        {
            Unfriend();
            Request();
            var seq = Seq(Bob);
            Ipc(Alice, _pair.AliceSocial, "pending_friend_reject", "acc-bob");
            // The text is matched whole, so Bob's update must serialize exactly these fields, in
            // this order, with no accounts.
            Got(Bob, seq, "update_friend_list", "{\"accounts\":[],\"content_info_list\":null,\"friend_type\":2}");
            Assert.Empty(Strings(State("acc-bob"), "requesting"));

            Request();
            seq = Seq(Bob);
            var aliceSeq = Seq(Alice);
            Ipc(Alice, _pair.AliceSocial, "pending_friend_accept", "acc-bob");
            // The match starts partway into the action_type value, so only its ending and the
            // success flag are checked.
            Got(Alice, aliceSeq, "social_action_result", "pending_friend_result_Add\",\"is_success\":true");
            Got(Bob, seq, "update_friend_list", "acc-alice", "\"friend_type\":0");
            Assert.Contains("acc-alice", Strings(State("acc-bob"), "friends"));
        }

        [Fact]
        public void J41_RemoveFriend_AfterConfirm_BothSidesDropIt_ANonFriendIsIgnored()
        {
            Befriend();
            var seq = Seq(Bob);
            var aliceSeq = Seq(Alice);
            // Removing a friend only goes ahead after the confirmation dialog; Confirm clicks OK.
            Ipc(Alice, _pair.AliceSocial, "friend_delete_profile", "acc-bob");
            Confirm(Alice);

            Got(Alice, aliceSeq, "social_action_result", "\"action_type\":\"delete_friend_result\",\"is_success\":true");
            // Bob's launcher is told which account dropped him through the first argument of
            // delete_friend.
            Assert.Equal("acc-alice", Got(Bob, seq, "delete_friend"));
            Assert.DoesNotContain("acc-bob", Strings(State("acc-alice"), "friends"));
            Ipc(Alice, _pair.AliceSocial, "friend_delete_profile", "acc-bob");
            // Bob is no longer a friend, so no Dialog may appear; Eventually must return false
            // after polling for 2 seconds.
            Assert.False(LauncherRun.Eventually(() => Alice.Windows().Any(w => w.label == "Dialog"), 2));
            Befriend();
        }

        [Fact]
        public void J42_Block_EndsTheFriendshipAndRefusesRequests_UnblockFindsTheBlockedAccount()
        {
            Befriend();
            // Sent before block_acc; the test confirms only one Dialog, the one whose text is
            // checked below.
            Ipc(Alice, _pair.AliceSocial, "block_acc_delete", "acc-bob");
            Ipc(Alice, _pair.AliceSocial, "block_acc", "acc-bob");
            // Read after the Ipc calls but before the OK click, so results caused by confirming
            // have higher sequence numbers.
            var seq = Seq(Bob);
            var aliceSeq = Seq(Alice);
            // Confirm takes the Dialog with the highest id; its text must contain the first string
            // and not the second.
            var confirm = Confirm(Alice);
            Assert.Contains("ブロック", confirm);
            Assert.DoesNotContain("解除", confirm);
            Got(Alice, aliceSeq, "social_action_result", "block_acc_Add\",\"is_success\":true");
            Got(Bob, seq, "delete_friend");
            Assert.Equal(new[] { "acc-bob" }, Strings(State("acc-alice"), "blocks"));

            seq = Seq(Bob);
            // Bob's request to the account that blocked him is refused with a tooltip result, and
            // a dialog follows, which Confirm closes.
            Ipc(Bob, _pair.BobSocial, "request_friend_or_pending_friend_accept", "acc-alice");
            Got(Bob, seq, "social_action_result", "friend_request_Add_tooltip\",\"is_success\":false");
            Confirm(Bob);

            seq = Seq(Alice);
            // The "Block" list comes back as friend_type 3.
            Ipc(Alice, _pair.AliceSocial, "get_friend_list", "Block");
            Got(Alice, seq, "update_friend_list", "\"friend_type\":3");
            Ipc(Alice, _pair.AliceSocial, "block_acc_delete", "acc-bob");
            Confirm(Alice);
            Assert.True(LauncherRun.Eventually(() => Strings(State("acc-alice"), "blocks").Length == 0, 10));
            Befriend();
        }

        [Fact]
        public void J43_Favourite_IsStoredAndReordersTheFriendList()
        {
            Befriend();
            // Turning the favourite off, then on, checks both directions and leaves Bob a
            // favourite.
            foreach (var on in new[] { false, true })
            {
                var seq = Seq(Alice);
                // The JSON object is serialized here and again by Ipc, so the launcher receives it
                // as a JSON string, like a page sends it.
                Ipc(Alice, _pair.AliceSocial, "change_favorite", JsonSerializer.Serialize(new { target_id = "acc-bob", is_favorite = on }));
                Assert.Equal("acc-bob", Got(Alice, seq, "reopen_profile"));
                // bool.ToString gives "False" or "True", hence the lowercasing to match JSON; the
                // first text ties the flag to Bob's entry.
                Got(Alice, seq, "update_friend_list", "acc-bob\",\"avatar_url", "\"is_favorite\":" + on.ToString().ToLowerInvariant());
                Assert.Equal(on, Strings(State("acc-alice"), "favorites").Contains("acc-bob"));
            }
        }

        [Fact]
        public void J44_Profile_OfAFriendOffersChat_BlankIdIsOwn()
        {
            Befriend();
            var root = new Uri(Alice.Window(_pair.AliceSocial).GetProperty("url").GetString()).GetLeftPart(UriPartial.Authority);

            var bob = _standIns.GetPage(root + "/Social/Profile?accId=acc-bob");
            // %20 sends a single space as the id, and the page then shows Alice's own profile,
            // without the block button.
            var own = _standIns.GetPage(root + "/Social/Profile?accId=%20");

            Assert.Contains("acc-bob", bob);
            Assert.Contains("data-ipc=\"message_private_open\" data-value=\"acc-bob\"", bob);
            Assert.Contains("acc-alice", own);
            Assert.DoesNotContain("data-ipc=\"block_acc\"", own);

            // An unknown account has no profile: the (debug) error dialog, then a refusal, not a crash.
            var unknown = Task.Run(() => new System.Net.Http.HttpClient().GetAsync(root + "/Social/Profile?accId=acc-nobody").Result.StatusCode);
            Confirm(Alice);
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, unknown.Result);
        }

        [Fact]
        public void J45_Report_OpensTheReportPageWithEncryptedIds_BlankIdOpensNothing()
        {
            // The count before the sends lets the test check that the two sends open exactly one
            // page.
            var before = Externals().Length;
            Ipc(Alice, _pair.AliceSocial, "send_report_page", "");
            Ipc(Alice, _pair.AliceSocial, "send_report_page", "acc-bob");
            Assert.True(LauncherRun.Eventually(() => Externals().Length > before, 10));

            var opened = Externals();
            var query = System.Web.HttpUtility.ParseQueryString(new Uri(opened.Last()).Query);
            Assert.Equal(before + 1, opened.Length);
            Assert.StartsWith(_standIns.PlatformUrl + "/static/contents/report/report.html?", opened.Last());
            // Both ids go into the query encrypted; decrypting them with the shared key and IV
            // must give back the target and the sender.
            Assert.Equal("acc-bob", Encryption.Decrypt(query["to"], EncryptionDefine.EXPAGE_ACCID_ENC_IV, EncryptionDefine.EXPAGE_ACCID_ENC_KEY));
            Assert.Equal("acc-alice", Encryption.Decrypt(query["from"], EncryptionDefine.EXPAGE_ACCID_ENC_IV, EncryptionDefine.EXPAGE_ACCID_ENC_KEY));
        }

        // ------------------------------------------------------------------ helpers

        internal static int OpenSocial(LauncherRun launcher, int home)
        {
            Ipc(launcher, home, "show_social_window", "");
            var social = launcher.WaitWindow("Social");
            Ipc(launcher, social, "get_social_list", "");
            // This list is awaited as the sign that the lists requested by get_social_list have
            // been sent.
            launcher.WaitSent("update_active_message_user_list");
            return social;
        }

        /// <summary>
        /// Sends what a page sends: the payload always as a string.
        /// </summary>
        internal static void Ipc(LauncherRun launcher, int window, string channel, string payload) =>
            launcher.Cmd($"ipc {window} {channel} {JsonSerializer.Serialize(payload)}");

        /// <summary>
        /// The sequence number of the message that "sent 1" returns, or 0 when nothing has been
        /// sent yet; Got counts only messages after it.
        /// </summary>
        internal static int Seq(LauncherRun launcher) =>
            launcher.Cmd("sent 1").EnumerateArray().Select(m => m.GetProperty("seq").GetInt32()).DefaultIfEmpty(0).Last();

        /// <summary>
        /// The first argument of the first message on the channel after seq that contains the text.
        /// </summary>
        internal static string Got(LauncherRun launcher, int seq, string channel, params string[] texts)
        {
            string found = null;
            // Polls for up to 30 seconds, searching only the last 400 sent messages; with no
            // texts, the first message on the channel matches.
            Assert.True(LauncherRun.Eventually(() => (found = launcher.Cmd("sent 400").EnumerateArray()
                .Where(m => m.GetProperty("seq").GetInt32() > seq && m.GetProperty("channel").GetString() == channel)
                .Select(m => m.GetProperty("args")[0].ToString()).FirstOrDefault(a => texts.All(a.Contains))) != null, 30), $"{channel} with {string.Join(", ", texts)}");
            return found;
        }

        /// <summary>
        /// Clicks OK on the dialog that opens; returns its page text.
        /// </summary>
        internal static string Confirm(LauncherRun launcher)
        {
            launcher.WaitWindow("Dialog");
            // WaitWindow only shows a Dialog exists; the highest id is taken as the newest one.
            var dialog = launcher.Windows().Where(w => w.label == "Dialog").Max(w => w.id);
            var text = launcher.Window(dialog).GetProperty("text").GetString();
            launcher.ClickDialog(dialog);
            // Waits until that dialog's id is gone, so the next step does not see it still open.
            Assert.True(LauncherRun.Eventually(() => launcher.Windows().All(w => w.id != dialog), 30));
            return text;
        }

        private static int Width(LauncherRun launcher, int window) => launcher.Window(window).GetProperty("bounds").GetProperty("width").GetInt32();

        /// <summary>
        /// The URLs Alice's launcher opened in the system browser (the Electron stand-in's state).
        /// </summary>
        private string[] Externals()
        {
            // Reads Alice's private control URL by reflection and fetches the launcher's state
            // from it.
            var control = (string)typeof(LauncherRun).GetField("_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Alice);
            return JsonDocument.Parse(new System.Net.Http.HttpClient().GetStringAsync(control + "/state").Result)
                .RootElement.GetProperty("externals").EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        /// <summary>
        /// The platform's record of one account, with lists such as friends, pending, requesting,
        /// blocks and favorites.
        /// </summary>
        private JsonElement State(string accId) => _standIns.Platform("state " + accId);

        private static string[] Strings(JsonElement state, string name) => state.GetProperty(name).EnumerateArray().Select(e => e.GetString()).ToArray();

        /// <summary>
        /// Bob asks Alice for friendship; Alice's launcher gets it in her Pending list.
        /// </summary>
        private void Request()
        {
            var seq = Seq(Alice);
            Ipc(Bob, _pair.BobSocial, "request_friend_or_pending_friend_accept", "acc-alice");
            // Read before the request, so only Alice's update that contains Bob counts.
            Got(Alice, seq, "update_friend_list", "acc-bob");
        }

        private void Befriend()
        {
            // Returns early when they are already friends, so the request is only sent when
            // needed.
            if (Strings(State("acc-alice"), "friends").Contains("acc-bob"))
            {
                return;
            }
            Request();
            Ipc(Alice, _pair.AliceSocial, "pending_friend_accept", "acc-bob");
            // Polls the platform for up to 10 seconds until the friendship is recorded.
            Assert.True(LauncherRun.Eventually(() => Strings(State("acc-alice"), "friends").Contains("acc-bob"), 10));
        }

        private void Unfriend()
        {
            // Returns early when they are not friends; otherwise the removal is confirmed and
            // polled for up to 10 seconds.
            if (!Strings(State("acc-alice"), "friends").Contains("acc-bob"))
            {
                return;
            }
            Ipc(Alice, _pair.AliceSocial, "friend_delete_profile", "acc-bob");
            Confirm(Alice);
            Assert.True(LauncherRun.Eventually(() => !Strings(State("acc-alice"), "friends").Contains("acc-bob"), 10));
        }
    }
}
