/*
 * Runs chat and group jobs between the Alice and Bob launchers, each action being an ipc message
 * from a Social window. Seq marks how far a launcher's sent messages have got before an action.
 * Got then waits for a later message on a channel that contains every given fragment and returns
 * its text. State returns an account's state as JSON, and the tests poll it for results that
 * settle later. Confirm follows each action that asks for confirmation, and its returned text can
 * be checked.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// J46-J48: chat and groups, with the same Alice and Bob launchers as J36-J45.
    /// </summary>
    public partial class SocialJobTests
    {
        [Fact]
        public void J46_Chat_TextImageReadMarksDeleteAndHistory_ReachTheOtherLauncher()
        {
            // The private chat needs Alice and Bob to be friends.
            Befriend();
            // A unique text, so this message can be told apart from messages sent earlier.
            var text = "hi " + Guid.NewGuid().ToString("N");
            var seq = Seq(Alice);
            Ipc(Alice, _pair.AliceSocial, "message_private_open", "acc-bob");
            Got(Alice, seq, "show_chat_message", "\"target_id\":\"acc-bob\"");

            var bobSeq = Seq(Bob);
            Ipc(Bob, _pair.BobSocial, "send_message_text", JsonSerializer.Serialize(new { chat_type = 0, target_id = "acc-alice", message = text }));
            Got(Bob, bobSeq, "social_action_result", "send_text_request\",\"is_success\":true");
            // Alice's open chat receives Bob's text; its id is kept for the delete step.
            var id = Message(Got(Alice, seq, "add_last_message", text), text).GetProperty("message_id").GetString();
            Ipc(Alice, _pair.AliceSocial, "update_message_read", "");
            // Bob's view is sent when the chat opens, so the chat is reopened on each poll until
            // the read mark shows.
            Assert.True(LauncherRun.Eventually(() =>
            {
                bobSeq = Seq(Bob);
                Ipc(Bob, _pair.BobSocial, "message_private_open", "acc-alice");
                return Message(Got(Bob, bobSeq, "show_chat_message", text), text).GetProperty("is_read").GetBoolean();
            }, 10));
            // The upload names the sender, private chat type 0 and the recipient, and carries a
            // four-byte file named shot.png.
            var upload = new MultipartFormDataContent { { new StringContent("acc-alice"), "acc_id" }, { new StringContent("0"), "chat_type" }, { new StringContent("acc-bob"), "target_id" }, { new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4e, 0x47 }), "file", "shot.png" } };
            // The upload endpoint's answer is passed unchanged as the image message.
            Ipc(Alice, _pair.AliceSocial, "send_message_image", new HttpClient().PostAsync(_standIns.PlatformUrl + "/api/chat/upload_image", upload).Result.Content.ReadAsStringAsync().Result);
            // bobSeq comes from Bob's last poll, so this matches only the image, which arrives as
            // message_type 1.
            Got(Bob, bobSeq, "add_last_message", "\"message_type\":1");

            seq = Seq(Alice);
            // Bob deletes his text after confirming, and Alice's chat drops it by id.
            Ipc(Bob, _pair.BobSocial, "message_delete", id);
            Confirm(Bob);
            Got(Alice, seq, "delete_chat_message", id);
            Ipc(Alice, _pair.AliceSocial, "get_message_history", "");
            Got(Alice, seq, "add_first_message", "\"target_id\":\"acc-bob\"");
            // Removing Bob from Alice's active list must reach Alice's state.
            Ipc(Alice, _pair.AliceSocial, "delete_active_message_user", "acc-bob");
            Assert.True(LauncherRun.Eventually(() => !Strings(State("acc-alice"), "active_partners").Contains("acc-bob"), 10));
        }

        [Fact]
        public void J46_GroupAndSystemChats_Open_AGroupMessageNotifiesTheOtherMember()
        {
            var seq = Seq(Alice);
            var bobSeq = Seq(Bob);
            Ipc(Alice, _pair.AliceSocial, "message_system_open", "");
            // The system chat opens as chat_type 2, a group chat as chat_type 1.
            Got(Alice, seq, "show_chat_message", "\"chat_type\":2");
            Ipc(Alice, _pair.AliceSocial, "message_group_open", "grp-weekend");
            Got(Alice, seq, "show_chat_message", "\"chat_type\":1");
            Ipc(Bob, _pair.BobSocial, "show_intro", "");

            Ipc(Alice, _pair.AliceSocial, "send_message_text", JsonSerializer.Serialize(new { chat_type = 1, target_id = "grp-weekend", message = "group hello" }));

            Got(Alice, seq, "add_last_message", "group hello");
            // Bob is notified of the group message with its chat type and group id.
            Got(Bob, bobSeq, "notify_message", "\"chat_type\":1", "grp-weekend");
        }

        [Fact]
        public void J46_UnderAChatPenalty_SendingShowsTheLimitAndSendsNothing()
        {
            // A separate launcher signed in as gail.
            using var gail = _standIns.StartLauncher();
            var social = OpenSocial(gail, gail.SignIn(_standIns, "gail", "gail-pass"));
            var seq = Seq(gail);

            Ipc(gail, social, "send_message_text", JsonSerializer.Serialize(new { chat_type = 0, target_id = "acc-alice", message = "hello" }));

            // Sending brings up a confirm that states the penalty limit instead of sending.
            Assert.Contains("2099/06/30", Confirm(gail));
            // None of the last 50 sent messages after the mark is a send result, and Alice gains
            // no active partner.
            Assert.DoesNotContain(gail.Cmd("sent 50").EnumerateArray(), m => m.GetProperty("seq").GetInt32() > seq && m.GetProperty("channel").GetString() == "social_action_result");
            Assert.DoesNotContain("acc-gail", Strings(State("acc-alice"), "active_partners"));
        }

        [Fact]
        public void J47_Invitations_RejectDropsIt_AcceptJoinsAndTellsTheMembers()
        {
            // Bob now holds a pending invitation to the new group.
            var group = CreateGroup("Inv");
            var seq = Seq(Bob);
            Ipc(Bob, _pair.BobSocial, "get_group_list", "");
            Got(Bob, seq, "update_group_list", "\"is_pending\":true", group);
            // Rejecting succeeds, removes the group from Bob's list and removes the invitation
            // from his state.
            Ipc(Bob, _pair.BobSocial, "pending_group_reject", group);
            Got(Bob, seq, "social_action_result", "pending_group_result\",\"is_success\":true");
            Got(Bob, seq, "delete_group", group);
            Assert.DoesNotContain(group, Strings(State("acc-bob"), "invitations"));

            // The mark is renewed here, so the delete_group sent for the rejection cannot satisfy
            // the check at the end.
            seq = Seq(Bob);
            Ipc(Alice, _pair.AliceSocial, "request_group_member", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-bob" } }));
            Got(Bob, seq, "update_group", group, "\"is_pending\":true");
            var aliceSeq = Seq(Alice);
            // Accepting makes Bob a member, and Alice's launcher gets the updated group.
            Ipc(Bob, _pair.BobSocial, "pending_group_accept", group);
            Got(Alice, aliceSeq, "update_group", group, "acc-bob");

            Assert.Contains("acc-bob", Group(group).GetProperty("members").EnumerateArray().Select(m => m.GetString()));
            // Alice deletes the group after confirming, and Bob's launcher is told.
            Ipc(Alice, _pair.AliceSocial, "group_delete", group);
            Confirm(Alice);
            Got(Bob, seq, "delete_group", group);
        }

        [Fact]
        public void J48_ManageGroup_EmptyNameRefused_SettingsLeadersRemoveAndLastWithdrawDeletes()
        {
            var seq = Seq(Alice);
            // An empty name is refused with the create_group_Name result.
            Ipc(Alice, _pair.AliceSocial, "create_group", JsonSerializer.Serialize(new { name = "", icon_id = "1", comment = "", inviting_accids = new string[0] }));
            Got(Alice, seq, "social_action_result", "create_group_Name\",\"is_success\":false");
            var group = CreateGroup("Mgr");
            Ipc(Bob, _pair.BobSocial, "pending_group_accept", group);
            Got(Alice, seq, "update_group", group, "acc-bob");
            // An id that is no member (e.g. one that left) asks nothing and leaves the launcher running.
            Ipc(Alice, _pair.AliceSocial, "group_member_delete", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-nobody" } }));
            Ipc(Alice, _pair.AliceSocial, "change_leader", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-nobody" } }));
            Assert.False(LauncherRun.Eventually(() => Alice.Windows().Any(w => w.label == "Dialog"), 3));

            var bobSeq = Seq(Bob);
            // change_type 2 renames the group, and Bob's group list shows the new name.
            Ipc(Alice, _pair.AliceSocial, "change_group_setting", JsonSerializer.Serialize(new { group_id = group, change_type = 2, value = "Renamed " + group }));
            Got(Bob, bobSeq, "update_group_list", "Renamed " + group);
            // Each of these changes asks Alice to confirm before it applies.
            Ipc(Alice, _pair.AliceSocial, "change_sub_leaders", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-bob" } }));
            Confirm(Alice);
            Assert.True(LauncherRun.Eventually(() => Group(group).GetProperty("sub_leaders").GetArrayLength() == 1, 10));
            Ipc(Alice, _pair.AliceSocial, "change_leader", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-bob" } }));
            Confirm(Alice);
            Assert.True(LauncherRun.Eventually(() => Group(group).GetProperty("leader").GetString() == "acc-bob", 10));

            seq = Seq(Alice);
            // Bob, now leader, removes Alice, whose launcher drops the group.
            Ipc(Bob, _pair.BobSocial, "group_member_delete", JsonSerializer.Serialize(new { group_id = group, acc_ids = new[] { "acc-alice" } }));
            Confirm(Bob);
            Got(Alice, seq, "delete_group", group);
            // Withdrawing asks twice, and the second confirm names the group; Bob was the last
            // member, so the group then leaves his state.
            Ipc(Bob, _pair.BobSocial, "group_with_draw", group);
            Confirm(Bob);
            Assert.Contains("Renamed " + group, Confirm(Bob));
            Assert.True(LauncherRun.Eventually(() => State("acc-bob").GetProperty("groups").EnumerateArray().All(g => g.GetProperty("group_id").GetString() != group), 10));
        }

        /// <summary>
        /// Alice creates a group inviting Bob; Bob's launcher holds the invitation. Returns the group id.
        /// </summary>
        private string CreateGroup(string prefix)
        {
            // Eight hex digits of a new guid make the name unique, so Single finds exactly one
            // group in Alice's state.
            var name = prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var seq = Seq(Alice);
            var bobSeq = Seq(Bob);
            Ipc(Alice, _pair.AliceSocial, "create_group", JsonSerializer.Serialize(new { name, icon_id = "1", comment = "", inviting_accids = new[] { "acc-bob" } }));
            Got(Alice, seq, "social_action_result", "create_group\",\"is_success\":true");
            var group = State("acc-alice").GetProperty("groups").EnumerateArray().Single(g => g.GetProperty("name").GetString() == name).GetProperty("group_id").GetString();
            // Returns only once Bob's launcher holds the invitation, so callers can act on it at
            // once.
            Got(Bob, bobSeq, "update_group", group, "\"is_pending\":true");
            return group;
        }

        /// <summary>
        /// Searches Alice's groups first, then Bob's; First throws if neither has the group.
        /// </summary>
        private JsonElement Group(string group) =>
            State("acc-alice").GetProperty("groups").EnumerateArray().Concat(State("acc-bob").GetProperty("groups").EnumerateArray())
                .First(g => g.GetProperty("group_id").GetString() == group);

        /// <summary>
        /// The message info with this text in a message list sent to the Social window.
        /// </summary>
        private static JsonElement Message(string list, string text) =>
            JsonDocument.Parse(list).RootElement.GetProperty("messages").EnumerateArray().Select(m => m.GetProperty("info")).Single(i => i.GetProperty("message").GetString() == text);
    }
}
