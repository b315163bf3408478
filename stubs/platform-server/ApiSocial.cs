// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// Web API: friends, groups and chat (hosts.md §2.4-§2.6). "Pending" = requests the account received,
// "Requests" = requests it sent. Private chat target_id is always the other party as the viewer sees it.
using Lanrafen.Commons;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;

namespace PlatformServer;

public static partial class Api
{
    // ------------------------------------------------------------------ friends

    private static List<SimpleAccount> Simples(Store store, string viewer, IEnumerable<string> ids) =>
        ids.Where(store.Accounts.ContainsKey).Select(id => store.Simple(viewer, id)).OrderBy(s => s.name, StringComparer.Ordinal).ToList();

    private static void MapFriends(WebApplication app, Store store)
    {
        app.Post<GetFriendListAllRequestModel>(store, "/api/friend/all/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GetFriendListAllResponseModel
            {
                is_chat_maintenance = store.SocialMaintenance,
                friend_accounts = Simples(store, a, store.FriendsOf(a)),
                pending_accounts = Simples(store, a, store.Requests.Where(q => q.To == a).Select(q => q.From)),
                requesting_accounts = Simples(store, a, store.Requests.Where(q => q.From == a).Select(q => q.To)),
            };
        });

        app.Post<GetFriendListRequestModel>(store, "/api/friend/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GetFriendListResponseModel { friends = Simples(store, a, store.FriendsOf(a)) };
        });

        app.Post<GetPendingFriendRequestModel>(store, "/api/friend/pending/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GetPendingFriendResponseModel { accounts = Simples(store, a, store.Requests.Where(q => q.To == a).Select(q => q.From)) };
        });

        app.Post<GetRequestsFriendRequestModel>(store, "/api/friend/request/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GetRequestsFriendResponseModel { accounts = Simples(store, a, store.Requests.Where(q => q.From == a).Select(q => q.To)) };
        });

        app.Post<GetBlockAccountsRequest>(store, "/api/friend/block/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GetBlockAccountsResponse { accounts = Simples(store, a, store.Blocks.Where(b => b.Blocker == a).Select(b => b.Blocked)) };
        });

        app.Post<EditRequestFriendRequestModel>(store, "/api/friend/request/edit", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var t = store.Other(r.friend_acc_id);
            if (t == a) throw new ApiError(ErrorCode.InvalidAccount);
            if (r.edit_method == FriendEditMethod.Delete)
            {
                if (!store.Requests.Remove((a.AccId, t.AccId))) throw new ApiError(ErrorCode.FriendDiscardEdit);
                return new EditRequestFriendResponseModel();
            }
            if (store.IsFriend(a.AccId, t.AccId)) throw new ApiError(ErrorCode.FriendAlreadyFriend);
            if (store.Blocks.Contains((a.AccId, t.AccId)) || store.Blocks.Contains((t.AccId, a.AccId))) throw new ApiError(ErrorCode.FriendBlock);
            if (store.Requests.Contains((a.AccId, t.AccId))) throw new ApiError(ErrorCode.FriendAlreadyRequestingTo);
            if (store.Requests.Contains((t.AccId, a.AccId))) throw new ApiError(ErrorCode.FriendAlreadyRequestedFrom);
            var sent = store.Requests.Count(q => q.From == a.AccId);
            if (sent >= SocailDefine.FriendRequestCountMax) throw new ApiError(ErrorCode.FriendRequestCountMax);
            if (store.FriendsOf(a.AccId).Count() + sent >= SocailDefine.FriendCountMax) throw new ApiError(ErrorCode.FriendCountOverLimit);
            if (store.FriendsOf(t.AccId).Count() >= SocailDefine.FriendCountMax) throw new ApiError(ErrorCode.FriendTargetCountOverLimit);
            store.Requests.Add((a.AccId, t.AccId));
            store.Notice(a.AccId, t.AccId, "friend:" + (int)SignalFriendOperationType.Request, $"{a.Name} sent you a friend request.");
            return new EditRequestFriendResponseModel { bandana_system_message = store.SystemMessage(a.AccId, $"You sent a friend request to {t.Name}.") };
        });

        app.Post<EditPendingFriendRequestModel>(store, "/api/friend/pending/edit", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var t = store.Other(r.friend_acc_id);
            if (!store.Requests.Contains((t.AccId, a.AccId))) throw new ApiError(ErrorCode.FriendDiscardEdit);
            if (r.edit_method == FriendEditMethod.Delete)
            {
                store.Requests.Remove((t.AccId, a.AccId));
                return new EditPendingFriendResponseModel();
            }
            if (store.FriendsOf(a.AccId).Count() >= SocailDefine.FriendCountMax) throw new ApiError(ErrorCode.FriendCountOverLimit);
            if (store.FriendsOf(t.AccId).Count() >= SocailDefine.FriendCountMax) throw new ApiError(ErrorCode.FriendTargetCountOverLimit);
            store.Requests.Remove((t.AccId, a.AccId));
            store.Requests.Remove((a.AccId, t.AccId));
            store.FriendPairs.Add(Store.Pair(a.AccId, t.AccId));
            store.Notice(a.AccId, t.AccId, "friend:" + (int)SignalFriendOperationType.Accept, $"{a.Name} accepted your friend request.");
            return new EditPendingFriendResponseModel { bandana_system_message = store.SystemMessage(a.AccId, $"You and {t.Name} are now friends.") };
        });

        app.Post<DeleteFriendRequestModel>(store, "/api/friend/delete", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var t = store.Other(r.friend_acc_id);
            if (!store.FriendPairs.Remove(Store.Pair(a.AccId, t.AccId))) throw new ApiError(ErrorCode.FriendDiscardEdit);
            store.Favorites.Remove((a.AccId, t.AccId));
            store.Favorites.Remove((t.AccId, a.AccId));
            return new DeleteFriendResponseModel();
        });

        app.Post<EditBlockAccountRequestModel>(store, "/api/friend/block/edit", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var t = store.Other(r.friend_acc_id).AccId;
            if (t == a) throw new ApiError(ErrorCode.InvalidAccount);
            if (r.edit_method == FriendEditMethod.Delete)
            {
                store.Blocks.Remove((a, t));
                return new EditBlockAccountResponseModel();
            }
            // A block ends every relation between the two.
            store.Blocks.Add((a, t));
            store.FriendPairs.Remove(Store.Pair(a, t));
            store.Requests.Remove((a, t));
            store.Requests.Remove((t, a));
            store.Favorites.Remove((a, t));
            store.Favorites.Remove((t, a));
            return new EditBlockAccountResponseModel();
        });

        app.Post<ChangeFriendFavoriteRequestModel>(store, "/api/friend/change_favorite_setting", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var t = store.Other(r.friend_acc_id).AccId;
            if (!store.IsFriend(a, t)) throw new ApiError(ErrorCode.FriendDiscardEdit);
            if (r.is_favorite) store.Favorites.Add((a, t));
            else store.Favorites.Remove((a, t));
            return new ChangeFriendFavoriteResponseModel();
        });
    }

    // ------------------------------------------------------------------ groups

    private static string GroupKind(string groupId, SignalGroupOperationType op) => "group:" + groupId + ":" + (int)op;

    private static void CheckGroupName(Store store, string name, string acc, GroupSeed self)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new ApiError(ErrorCode.GroupEmptyGroupName);
        if (name.Trim().Length > SocailDefine.GroupNameMaxLength) throw new ApiError(ErrorCode.GroupNameOverLimit);
        if (store.GroupsOf(acc).Any(g => g != self && g.Name == name.Trim())) throw new ApiError(ErrorCode.GroupDuplicateGroupName);
    }

    private static void CheckGroupComment(string comment)
    {
        if ((comment ?? "").Length > SocailDefine.GroupCommentMaxLength) throw new ApiError(ErrorCode.GroupCommentOverLimit);
    }

    /// <summary>Leader or sub-leader.</summary>
    private static void RequireManager(GroupSeed g, string acc)
    {
        if (!g.Members.Contains(acc) || Store.MemberType(g, acc) == GroupMemberType.Member) throw new ApiError(ErrorCode.GroupNotAuthorized);
    }

    private static void MapGroups(WebApplication app, Store store)
    {
        app.Post<GroupListRequestModel>(store, "/api/group/list", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GroupListResponseModel
            {
                groups = store.GroupsOf(a).Select(g => store.GroupView(a, g)).OrderByDescending(g => g.last_message_at, StringComparer.Ordinal).ToList(),
            };
        });

        app.Post<GroupGetInvitationsRequestModel>(store, "/api/group/get_invitations", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            return new GroupGetInvitationsResponseModel
            {
                inviting_groups = store.Groups.Values.Where(g => g.Invitees.Contains(a)).Select(g => store.GroupView(a, g)).ToList(),
            };
        });

        app.Post<GroupGetMembersRequestModel>(store, "/api/group/get_members", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var g = store.Group(r.group_id);
            if (!g.Members.Contains(a) && !g.Invitees.Contains(a)) throw new ApiError(ErrorCode.GroupNotAuthorized);
            return new GroupGetMembersResponseModel { group_info = store.GroupView(a, g) };
        });

        app.Post<GroupCreateRequestModel>(store, "/api/group/create", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            CheckGroupName(store, r.name, a.AccId, null);
            CheckGroupComment(r.comment);
            var icon = string.IsNullOrEmpty(r.icon_id) ? store.Seed.Avatars.FirstOrDefault()?.AvatarId : r.icon_id;
            if (store.Seed.Avatars.All(v => v.AvatarId != icon)) throw new ApiError(ErrorCode.GroupEmptyGroupIcon);
            var invitees = (r.inviting_accids ?? new List<string>()).Where(x => x != a.AccId).Distinct().ToList();
            foreach (var x in invitees) store.Other(x);
            if (1 + invitees.Count > SocailDefine.GroupMemberCountMax) throw new ApiError(ErrorCode.GroupMemberCountOverLimit);
            var g = new GroupSeed
            {
                GroupId = store.NewGroupId(), Name = r.name.Trim(), IconId = icon, Comment = r.comment ?? "", Leader = a.AccId,
                Members = new List<string> { a.AccId }, Invitees = invitees, CreatedAt = Store.U(DateTime.UtcNow),
            };
            store.Groups[g.GroupId] = g;
            foreach (var x in invitees) store.Notice(a.AccId, x, GroupKind(g.GroupId, SignalGroupOperationType.Invite), $"{a.Name} invited you to the group {g.Name}.");
            return new GroupCreateResponseModel { group_info = store.GroupView(a.AccId, g), bandana_system_message = store.SystemMessage(a.AccId, $"You created the group {g.Name}.") };
        });

        app.Post<GroupInviteMembersRequestModel>(store, "/api/group/invite_members", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var g = store.Group(r.group_id);
            if (!g.Members.Contains(a.AccId)) throw new ApiError(ErrorCode.GroupNotAuthorized);
            var targets = (r.target_accids ?? new List<string>()).Distinct().ToList();
            if (targets.Count == 0) throw new ApiError(ErrorCode.GroupEmptyInvitationMembers);
            foreach (var x in targets)
            {
                store.Other(x);
                if (g.Members.Contains(x)) throw new ApiError(ErrorCode.GroupAlreadyMember);
                if (g.Invitees.Contains(x)) throw new ApiError(ErrorCode.GroupAlreadyInvited);
            }
            if (g.Members.Count + g.Invitees.Count + targets.Count > SocailDefine.GroupMemberCountMax) throw new ApiError(ErrorCode.GroupMemberCountOverLimit);
            g.Invitees.AddRange(targets);
            foreach (var x in targets) store.Notice(a.AccId, x, GroupKind(g.GroupId, SignalGroupOperationType.Invite), $"{a.Name} invited you to the group {g.Name}.");
            return new GroupInviteMembersResponseModel();
        });

        app.Post<GroupRespondInvitationRequestModel>(store, "/api/group/respond_invitation", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var g = store.Group(r.from_group_id);
            if (g.Members.Contains(a)) throw new ApiError(ErrorCode.GroupAlreadyMemberMyself);
            if (!g.Invitees.Contains(a)) throw new ApiError(ErrorCode.GroupInvitationNotFound);
            if (r.respond_type == GroupInvitationResponseType.Reject)
            {
                g.Invitees.Remove(a);
                return new GroupRespondInvitationResponseModel();
            }
            if (g.Members.Count >= SocailDefine.GroupMemberCountMax) throw new ApiError(ErrorCode.GroupMemberCountOverLimit);
            g.Invitees.Remove(a);
            g.Members.Add(a);
            return new GroupRespondInvitationResponseModel { accepted_group_info = store.GroupView(a, g) };
        });

        app.Post<GroupWithdrawRequestModel>(store, "/api/group/withdraw", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var g = store.Group(r.group_id);
            if (!g.Members.Contains(a)) throw new ApiError(ErrorCode.GroupAlreadyWithdrawMyself);
            if (g.Members.Count == 1) throw new ApiError(ErrorCode.GroupWithDrawLastOneMember);
            g.Members.Remove(a);
            g.SubLeaders.Remove(a);
            if (g.Leader == a)
            {
                // The first sub-leader, else the longest member, takes over.
                g.Leader = g.SubLeaders.FirstOrDefault() ?? g.Members[0];
                g.SubLeaders.Remove(g.Leader);
            }
            return new GroupWithdrawResponseModel();
        });

        app.Post<GroupDeleteGroupRequestModel>(store, "/api/group/delete_group", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var g = store.Group(r.group_id);
            if (g.Leader != a.AccId) throw new ApiError(ErrorCode.GroupNotAuthorized);
            store.Groups.Remove(g.GroupId);
            store.DeletedGroups[g.GroupId] = g;
            foreach (var x in g.Members.Concat(g.Invitees).Where(x => x != a.AccId))
                store.Notice(a.AccId, x, GroupKind(g.GroupId, SignalGroupOperationType.DeleteGroup), $"The group {g.Name} was deleted.");
            return new GroupDeleteGroupResponseModel { bandana_system_message = store.SystemMessage(a.AccId, $"You deleted the group {g.Name}.") };
        });

        app.Post<GroupChangeLeadersRequestModel>(store, "/api/group/change_leaders", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var g = store.Group(r.group_id);
            if (g.Leader != a.AccId) throw new ApiError(ErrorCode.GroupNotAuthorized);
            var ids = (r.new_leader_accids ?? new List<string>()).Distinct().ToList();
            foreach (var x in ids)
                if (!g.Members.Contains(x)) throw new ApiError(ErrorCode.GroupAlreadyWithdraw);
            if (r.leader_change_type == GroupLeaderChangeType.Leader)
            {
                if (ids.Count != 1) throw new ApiError(ErrorCode.Error);
                if (ids[0] != a.AccId)
                {
                    g.Leader = ids[0];
                    g.SubLeaders.Remove(ids[0]);
                    store.Notice(a.AccId, ids[0], GroupKind(g.GroupId, SignalGroupOperationType.ChangeLeaders), $"You are now the leader of the group {g.Name}.");
                }
            }
            else
            {
                if (ids.Contains(g.Leader)) throw new ApiError(ErrorCode.GroupNotAuthorized);
                g.SubLeaders = ids;
            }
            return new GroupChangeLeadersResponseModel { changed_groupinfo = store.GroupView(a.AccId, g) };
        });

        app.Post<GroupChangeSettingRequestModel>(store, "/api/group/change_setting", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var g = store.Group(r.group_id);
            RequireManager(g, a);
            switch (r.change_type)
            {
                case GroupSettingChangeType.Name:
                    CheckGroupName(store, r.new_name, a, g);
                    g.Name = r.new_name.Trim();
                    break;
                case GroupSettingChangeType.Icon:
                    if (store.Seed.Avatars.All(v => v.AvatarId != r.new_icon_id)) throw new ApiError(ErrorCode.GroupEmptyGroupIcon);
                    g.IconId = r.new_icon_id;
                    break;
                case GroupSettingChangeType.Comment:
                    CheckGroupComment(r.new_comment);
                    g.Comment = r.new_comment ?? "";
                    break;
            }
            return new GroupChangeSettingResponseModel { changed_groupinfo = store.GroupView(a, g) };
        });

        app.Post<GroupDeleteMemberRequestModel>(store, "/api/group/delete_member", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var g = store.Group(r.group_id);
            RequireManager(g, a);
            var targets = (r.target_accids ?? new List<string>()).Distinct().ToList();
            if (targets.Count == 0) throw new ApiError(ErrorCode.Error);
            foreach (var x in targets)
            {
                if (x == a || x == g.Leader || (g.SubLeaders.Contains(x) && g.Leader != a)) throw new ApiError(ErrorCode.GroupNotAuthorized);
                if (!g.Members.Contains(x) && !g.Invitees.Contains(x)) throw new ApiError(ErrorCode.GroupAlreadyWithdraw);
            }
            foreach (var x in targets)
            {
                g.Members.Remove(x);
                g.SubLeaders.Remove(x);
                g.Invitees.Remove(x);
                store.Notice(a, x, GroupKind(g.GroupId, SignalGroupOperationType.DeleteMember), $"You were removed from the group {g.Name}.");
            }
            return new GroupDeleteMemberResponseModel { group_info = store.GroupView(a, g) };
        });
    }

    // ------------------------------------------------------------------ chat

    /// <summary>The conversation a request names, checked for the viewer.</summary>
    private static string Conversation(Store store, string viewer, ChatType type, string targetId)
    {
        switch (type)
        {
            case ChatType.Private:
                var t = store.Other(targetId, ErrorCode.ChatTargetNotExists);
                if (t.AccId == viewer) throw new ApiError(ErrorCode.ChatTargetNotExists);
                return Store.ConvKey(type, viewer, t.AccId);
            case ChatType.Group:
                if (targetId == null || !store.Groups.TryGetValue(targetId, out var g)) throw new ApiError(ErrorCode.GroupDoesNotExist);
                if (!g.Members.Contains(viewer)) throw new ApiError(ErrorCode.GroupNotAuthorized);
                return Store.ConvKey(type, viewer, targetId);
            case ChatType.System:
                return Store.ConvKey(type, SocailDefine.BANDANA_ACC_ID, viewer);
            default:
                throw new ApiError(ErrorCode.ChatTargetNotExists);
        }
    }

    /// <summary>Checks that the account may send to the target now; returns the penalty answer, or null to go on.</summary>
    public static (SendMessageErrorCode, string) ChatPenalty(AccountSeed a)
    {
        if (a.ChatPenalty == SendMessageErrorCode.PenaltyIndefinitely) return (a.ChatPenalty, null);
        if (a.ChatPenalty == SendMessageErrorCode.Penalty && Store.ParseU(a.ChatPenaltyDate) > DateTime.UtcNow) return (a.ChatPenalty, a.ChatPenaltyDate);
        return (SendMessageErrorCode.None, null);
    }

    /// <summary>Private: an existing other account that neither side blocks. Group: a group the sender is in.</summary>
    public static void CheckSendTarget(Store store, string from, ChatType type, string targetId)
    {
        if (type == ChatType.Private)
        {
            if (targetId == null || targetId == from || !store.Accounts.ContainsKey(targetId)
                || store.Blocks.Contains((from, targetId)) || store.Blocks.Contains((targetId, from))) throw new ApiError(ErrorCode.ChatTargetNotExists);
        }
        else if (type == ChatType.Group)
        {
            if (targetId == null || !store.Groups.TryGetValue(targetId, out var g) || !g.Members.Contains(from)) throw new ApiError(ErrorCode.ChatTargetNotExists);
        }
        else
        {
            throw new ApiError(ErrorCode.ChatTargetNotExists);
        }
    }

    private static void MapChat(WebApplication app, Store store)
    {
        app.Post<ChatGetMessagesRequestModel>(store, "/api/chat/get_messages", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var conv = Conversation(store, a, r.chat_type, r.target_id);
            var list = store.Messages.Where(m => m.Conv == conv && !m.Deleted);
            var older = string.IsNullOrEmpty(r.older_than_message_id) ? null : store.Messages.FirstOrDefault(m => m.Id == r.older_than_message_id && m.Conv == conv);
            if (older != null) list = list.Where(m => m.Seq < older.Seq);
            else if (Store.ParseU(r.older_than_time) is DateTime before) list = list.Where(m => m.At < before);
            var page = list.OrderBy(m => m.Seq).TakeLast(Store.MessagePageSize).ToList();
            return new ChatGetMessagesResponseModel
            {
                messages = page.Select(m => store.View(a, m)).ToList(),
                oldest_message_create_at = page.Count > 0 ? Store.U(page[0].At) : null,
            };
        });

        app.Post<ChatGetActiveMessageUsersRequestModel>(store, "/api/chat/get_active_message_users", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var partners = store.ActivePartners.GetValueOrDefault(a) ?? new Dictionary<string, DateTime>();
            return new ChatGetActiveMessageUsersResponseModel
            {
                message_friends = partners.Where(p => store.Accounts.ContainsKey(p.Key)).OrderByDescending(p => p.Value)
                    .Take(SocailDefine.ChatActiveUserGetLimit)
                    .Select(p => new SocialMessageDispAccount
                    {
                        account = store.Simple(a, p.Key), last_message_at = Store.U(p.Value), unread_num = store.Unread(a, Store.ConvKey(ChatType.Private, a, p.Key)),
                    }).ToList(),
                system_unread_num = store.Unread(a, Store.ConvKey(ChatType.System, SocailDefine.BANDANA_ACC_ID, a)),
            };
        });

        app.Post<ChatDeleteActiveMessageUserRequestModel>(store, "/api/chat/delete_active_message_user", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            store.ActivePartners.GetValueOrDefault(a)?.Remove(r.friend_acc_id ?? "");
            return new ChatDeleteActiveMessageUserResponseModel();
        });

        app.Post<ChatSendTextRequestModel>(store, "/api/chat/send_textmessage", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var (penalty, date) = ChatPenalty(a);
            if (penalty != SendMessageErrorCode.None) return new ChatSendTextResponseModel { message_error = penalty, penalty_date = date };
            if (string.IsNullOrWhiteSpace(r.message)) throw new ApiError(ErrorCode.ChatEmptyMessage);
            CheckSendTarget(store, a.AccId, r.chat_type, r.target_id);
            var m = store.AddMessage(r.chat_type, a.AccId, r.target_id, r.message, MessageType.Text);
            return new ChatSendTextResponseModel { message_error = SendMessageErrorCode.None, textmessage_info = store.View(a.AccId, m) };
        });

        app.Post<ChatRegistReadRequestModel>(store, "/api/chat/regist_read_messages", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var conv = Conversation(store, a, r.chat_type, r.target_id);
            var msg = store.Messages.FirstOrDefault(m => m.Id == r.message_id && m.Conv == conv)
                ?? (string.IsNullOrEmpty(r.message_id) ? store.Messages.LastOrDefault(m => m.Conv == conv) : null);
            if (msg != null) store.MarkRead(a, conv, msg.Seq);
            return new ChatRegistReadResponseModel();
        });

        app.Post<ChatDeleteMessageRequestModel>(store, "/api/chat/message_delete", (r, ctx) =>
        {
            var a = store.Me(r.acc_id).AccId;
            var m = store.Messages.FirstOrDefault(m => m.Id == r.message_id && !m.Deleted) ?? throw new ApiError(ErrorCode.ChatTargetNotExists);
            // Only the sender deletes a message.
            if (m.From != a) throw new ApiError(ErrorCode.Error);
            m.Deleted = true;
            return new ChatDeleteMessageResponseModel { info = store.View(a, m) };
        });
    }
}
