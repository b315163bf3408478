// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// The one in-memory store that the API, the pages, the hub and the control commands share.
// Every read or change of it happens under Store.Sync.
using System.Globalization;
using Lanrafen.Commons;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;

namespace PlatformServer;

/// <summary>An API error: HTTP 400 with ErrorResponse { error_code }.</summary>
public class ApiError : Exception
{
    public ErrorCode Code { get; }
    public ApiError(ErrorCode code) : base(code.ToString()) { Code = code; }
}

/// <summary>One hub message to deliver: ReceiveMessage(method, accArg, json) on every connection of ToAcc.</summary>
public record Outgoing(string ToAcc, string Method, string AccArg, string Json);

/// <summary>A stored chat message. To is the other account (private), the group id (group) or the owner (system).</summary>
public class ChatMsg
{
    public long Seq;
    public string Id;
    public ChatType Type;
    public string Conv;
    public string From;
    public string To;
    public string Text;
    public MessageType Kind;
    public DateTime At;
    public bool Deleted;
}

public class LoginSession
{
    public string DeviceId;
    public bool AutoLogin;
    public string AccId;
    public bool MailVerified;
}

public class MailCode
{
    public string Code;
    public DateTime ExpiresAt;
    public int Tries;
}

public partial class Store
{
    public const int MailCodeMinutes = 10;
    public const int MailCodeMaxTries = 5;
    public const int MessagePageSize = 30;

    public readonly object Sync = new();
    public Seed Seed { get; }
    /// <summary>Absolute base of this server (set once listening); /static/ URLs of the seed are made absolute with it.</summary>
    public string BaseUrl = "http://127.0.0.1:5080";

    public readonly Dictionary<string, AccountSeed> Accounts = new();
    public readonly Dictionary<string, ContentSeed> Contents = new();
    public readonly Dictionary<string, GroupSeed> Groups = new();
    /// <summary>Deleted groups with their last members and invitees, so DeleteGroup can still be routed.</summary>
    public readonly Dictionary<string, GroupSeed> DeletedGroups = new();
    public readonly HashSet<string> FriendPairs = new();
    public readonly HashSet<(string From, string To)> Requests = new();
    public readonly HashSet<(string Blocker, string Blocked)> Blocks = new();
    public readonly HashSet<(string Viewer, string Friend)> Favorites = new();
    public readonly List<ChatMsg> Messages = new();
    public readonly Dictionary<(string Acc, string Conv), long> ReadMarks = new();
    public readonly Dictionary<string, Dictionary<string, DateTime>> ActivePartners = new();
    /// <summary>System messages made by a REST call for the other party, handed out by the hub call that follows.</summary>
    public readonly Dictionary<string, MessageInfo> Notices = new();

    public readonly Dictionary<string, LoginSession> LoginSessions = new();
    public readonly Dictionary<(string Acc, string Device), MailCode> MailCodes = new();
    public readonly Dictionary<string, string> RememberedDevices = new();
    public readonly Dictionary<string, string> LogoutTokens = new();
    public readonly Dictionary<string, (string Acc, string Cuid, bool Auto)> ContentLoginTokens = new();
    public readonly HashSet<(string Acc, string Cuid)> ContentLoggedIn = new();
    public readonly Dictionary<(string Acc, string Cuid), string> AuthCodes = new();
    public readonly Dictionary<string, (byte[] Data, string Type)> Images = new();
    public readonly List<string> Logs = new();

    public readonly Dictionary<string, string> ConnAcc = new();
    public readonly Dictionary<string, HashSet<string>> AccConns = new();

    public bool ServerMaintenance;
    public string MaintenanceTitle = "Maintenance";
    public string MaintenanceMessage = "The platform is under maintenance.";
    public bool SocialMaintenance;
    public readonly HashSet<string> ContentMaintenance = new();
    public Version MinVersion;
    public string CacheClearDate;

    private long _seq;
    private int _groupSeq;

    public Store(Seed seed)
    {
        Seed = seed;
        MinVersion = Version.TryParse(seed.App.MinLauncherVersion, out var v) ? v : new Version(0, 0);
        CacheClearDate = seed.App.CacheClearDate;
        foreach (var a in seed.Accounts) Accounts[a.AccId] = a;
        foreach (var c in seed.Contents) Contents[c.Cuid] = c;
        foreach (var g in seed.Groups)
        {
            g.CreatedAt ??= U(DateTime.UtcNow);
            Groups[g.GroupId] = g;
        }
        foreach (var f in seed.Friends.Where(f => f.Count == 2)) FriendPairs.Add(Pair(f[0], f[1]));
        foreach (var r in seed.FriendRequests) Requests.Add((r.From, r.To));
        foreach (var b in seed.Blocks) Blocks.Add((b.From, b.To));
        foreach (var f in seed.Favorites) Favorites.Add((f.AccId, f.FriendAccId));
        foreach (var m in seed.Messages.OrderBy(m => m.CreateAt, StringComparer.Ordinal))
        {
            var at = ParseU(m.CreateAt) ?? DateTime.UtcNow;
            ChatMsg msg = m.ChatType == ChatType.System
                ? AddMessage(ChatType.System, SocailDefine.BANDANA_ACC_ID, m.To, m.Message, MessageType.Text, at)
                : AddMessage(m.ChatType, m.From, m.To, m.Message, MessageType.Text, at);
            if (m.Read)
            {
                var readers = m.ChatType == ChatType.Group && Groups.TryGetValue(m.To, out var g) ? g.Members : new List<string> { m.To };
                foreach (var r in readers.Where(r => r != m.From)) MarkRead(r, msg.Conv, msg.Seq);
            }
        }
    }

    // ---------------------------------------------------------------- general helpers

    /// <summary>The "u" form yyyy-MM-dd HH:mm:ssZ (UTC) that every date of the wire uses.</summary>
    public static string U(DateTime d) => d.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture);

    public static DateTime? ParseU(string s) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

    public static string Pair(string a, string b) => string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;

    public static string NewToken() => Guid.NewGuid().ToString("N");

    /// <summary>Makes a seed URL that starts with /static/ absolute on this server.</summary>
    public string Abs(string url) => url != null && url.StartsWith("/static/") ? BaseUrl + url : url;

    public void Log(string line)
    {
        Logs.Add(U(DateTime.UtcNow) + " " + line);
        if (Logs.Count > 500) Logs.RemoveAt(0);
    }

    /// <summary>The account that makes the request; an unknown one is an invalid session.</summary>
    public AccountSeed Me(string accId) =>
        accId != null && Accounts.TryGetValue(accId, out var a) ? a : throw new ApiError(ErrorCode.InvalidSession);

    /// <summary>Another account named in a request.</summary>
    public AccountSeed Other(string accId, ErrorCode missing = ErrorCode.InvalidAccount) =>
        accId != null && Accounts.TryGetValue(accId, out var a) ? a : throw new ApiError(missing);

    public ContentSeed Content(string cuid) =>
        cuid != null && Contents.TryGetValue(cuid, out var c) ? c : throw new ApiError(ErrorCode.InvalidContent);

    public string AvatarUrl(string avatarId) =>
        Abs(Seed.Avatars.FirstOrDefault(a => a.AvatarId == avatarId)?.SourceUrl ?? Seed.Avatars.FirstOrDefault()?.SourceUrl);

    // ---------------------------------------------------------------- presence

    public bool IsConnected(string acc) => AccConns.TryGetValue(acc, out var c) && c.Count > 0;

    public IEnumerable<string> ConnectionsOf(string acc) =>
        AccConns.TryGetValue(acc, out var c) ? c.ToList() : Enumerable.Empty<string>();

    /// <summary>The state others see: Offline without a hub connection, else the real one passed through the account's disclosure setting.</summary>
    public CommunityState Display(AccountSeed a) =>
        IsConnected(a.AccId) ? SocialUtility.GetDispCommunityState(a.CommunityStateDisclosure, a.RealState) : CommunityState.Offline;

    public bool IsFriend(string a, string b) => FriendPairs.Contains(Pair(a, b));

    public IEnumerable<string> FriendsOf(string acc) =>
        FriendPairs.Select(p => p.Split('|')).Where(p => p[0] == acc || p[1] == acc).Select(p => p[0] == acc ? p[1] : p[0]);

    public IEnumerable<GroupSeed> GroupsOf(string acc) => Groups.Values.Where(g => g.Members.Contains(acc));

    /// <summary>Who hears about an account's presence and profile: its friends and its group co-members.</summary>
    public HashSet<string> Audience(string acc)
    {
        var set = new HashSet<string>(FriendsOf(acc));
        foreach (var g in GroupsOf(acc)) set.UnionWith(g.Members);
        set.Remove(acc);
        return set;
    }

    /// <summary>The ChangeLoginState messages for an account's current displayed state.</summary>
    public List<Outgoing> PresenceMessages(string acc)
    {
        var a = Accounts[acc];
        var json = JsonUtility.SerializeToString(new SignalChangeLoginState { state = Display(a), logout_at = a.LogoutAt });
        return Audience(acc).Select(t => new Outgoing(t, nameof(GeneralClientHubMethod.ChangeLoginState), acc, json)).ToList();
    }

    /// <summary>Binds a hub connection to an account; a connection that was another account's leaves it.</summary>
    public List<Outgoing> Bind(string connId, string acc)
    {
        var outs = new List<Outgoing>();
        if (ConnAcc.TryGetValue(connId, out var old) && old != acc) outs.AddRange(Unbind(connId));
        ConnAcc[connId] = acc;
        if (!AccConns.TryGetValue(acc, out var set)) AccConns[acc] = set = new HashSet<string>();
        set.Add(connId);
        return outs;
    }

    /// <summary>Drops a connection; when the account has none left it goes Offline with logout_at = now.</summary>
    public List<Outgoing> Unbind(string connId)
    {
        if (!ConnAcc.Remove(connId, out var acc)) return new List<Outgoing>();
        var set = AccConns[acc];
        set.Remove(connId);
        if (set.Count > 0) return new List<Outgoing>();
        var a = Accounts[acc];
        a.RealState = CommunityState.Offline;
        a.LogoutAt = U(DateTime.UtcNow);
        return PresenceMessages(acc);
    }

    // ---------------------------------------------------------------- views of accounts and groups

    /// <summary>Whether viewer may see the account's game names and progress (its disclosure_scope).</summary>
    public bool Discloses(AccountSeed a, string viewer) =>
        a.AccId == viewer || SocialUtility.isDisclosure(a.DisclosureScope, a.DisclosureScope, IsFriend(a.AccId, viewer));

    public SimpleAccount Simple(string viewer, AccountSeed a) => new SimpleAccount
    {
        acc_id = a.AccId,
        name = a.Name ?? "",
        avatar_url = AvatarUrl(a.AvatarId),
        community_state = Display(a),
        is_favorite = Favorites.Contains((viewer, a.AccId)),
        logout_at = a.LogoutAt,
        progress_message = Discloses(a, viewer) && a.ProgressMessage != null
            ? new ProgressMessageInfo { cuid = a.ProgressMessage.cuid, message = a.ProgressMessage.message }
            : new ProgressMessageInfo(),
    };

    public SimpleAccount Simple(string viewer, string acc) => Simple(viewer, Accounts[acc]);

    public List<AccountContent> AccountContents(AccountSeed a, string viewer) =>
        !Discloses(a, viewer) ? new List<AccountContent>()
        : a.Contents.Select(c => new AccountContent { cuid = c.Cuid, user_name = c.UserName, disclosure_scope = c.DisclosureScope }).ToList();

    public static GroupMemberType MemberType(GroupSeed g, string acc) =>
        acc == g.Leader ? GroupMemberType.Leader : g.SubLeaders.Contains(acc) ? GroupMemberType.SubLeader : GroupMemberType.Member;

    public GroupInfo GroupView(string viewer, GroupSeed g) => new GroupInfo
    {
        group_id = g.GroupId,
        name = g.Name,
        icon_url = AvatarUrl(g.IconId),
        comment = g.Comment,
        last_message_at = g.LastMessageAt.HasValue ? U(g.LastMessageAt.Value) : g.CreatedAt,
        un_read_num = g.Members.Contains(viewer) ? Unread(viewer, "g:" + g.GroupId) : 0,
        member_list = g.Members
            .OrderByDescending(m => (int)MemberType(g, m)).ThenBy(m => g.Members.IndexOf(m))
            .Where(Accounts.ContainsKey)
            .Select(m => new GroupMember { account = Simple(viewer, m), member_type = MemberType(g, m) })
            .ToList(),
    };

    // ---------------------------------------------------------------- chat store

    public static string ConvKey(ChatType type, string from, string to) => type switch
    {
        ChatType.Private => "p:" + Pair(from, to),
        ChatType.Group => "g:" + to,
        _ => "s:" + to,
    };

    public ChatMsg AddMessage(ChatType type, string from, string to, string text, MessageType kind, DateTime? at = null)
    {
        var m = new ChatMsg
        {
            Seq = ++_seq, Id = "m" + (_seq), Type = type, Conv = ConvKey(type, from, to),
            From = from, To = to, Text = text, Kind = kind, At = at ?? DateTime.UtcNow,
        };
        Messages.Add(m);
        if (type == ChatType.Private)
        {
            TouchPartner(from, to, m.At);
            TouchPartner(to, from, m.At);
        }
        else if (type == ChatType.Group && Groups.TryGetValue(to, out var g))
        {
            g.LastMessageAt = m.At;
        }
        // The sender has read everything up to its own message.
        if (type != ChatType.System) MarkRead(from, m.Conv, m.Seq);
        return m;
    }

    private void TouchPartner(string acc, string partner, DateTime at)
    {
        if (!ActivePartners.TryGetValue(acc, out var d)) ActivePartners[acc] = d = new Dictionary<string, DateTime>();
        d[partner] = at;
    }

    public void MarkRead(string acc, string conv, long seq)
    {
        if (!ReadMarks.TryGetValue((acc, conv), out var old) || old < seq) ReadMarks[(acc, conv)] = seq;
    }

    public long ReadMark(string acc, string conv) => ReadMarks.TryGetValue((acc, conv), out var s) ? s : 0;

    /// <summary>Messages from others after the account's read mark.</summary>
    public int Unread(string acc, string conv) =>
        Messages.Count(m => m.Conv == conv && !m.Deleted && m.From != acc && m.Seq > ReadMark(acc, conv));

    /// <summary>A message as one viewer sees it: target_id is the other party (private), the group (group) or the system account.</summary>
    public MessageInfo View(string viewer, ChatMsg m)
    {
        var sender = Accounts.GetValueOrDefault(m.From);
        bool isRead;
        if (m.From == viewer)
        {
            isRead = m.Type == ChatType.Private ? ReadMark(m.To, m.Conv) >= m.Seq
                : m.Type == ChatType.Group && Groups.TryGetValue(m.To, out var g) && g.Members.Any(x => x != viewer && ReadMark(x, m.Conv) >= m.Seq);
        }
        else
        {
            isRead = ReadMark(viewer, m.Conv) >= m.Seq;
        }
        return new MessageInfo
        {
            message_id = m.Id,
            acc_id = m.From,
            name = sender?.Name ?? SocailDefine.BANDANA_NAME,
            icon_url = sender != null ? AvatarUrl(sender.AvatarId) : SocailDefine.BANDANA_ICON_URL,
            chat_type = m.Type,
            target_id = m.Type switch
            {
                ChatType.Private => m.From == viewer ? m.To : m.From,
                ChatType.Group => m.To,
                _ => SocailDefine.BANDANA_ACC_ID,
            },
            message = m.Text,
            message_type = m.Kind,
            create_at = U(m.At),
            is_read = isRead,
        };
    }

    /// <summary>Adds a message of the system account to one account's system chat.</summary>
    public MessageInfo SystemMessage(string acc, string text) =>
        View(acc, AddMessage(ChatType.System, SocailDefine.BANDANA_ACC_ID, acc, text, MessageType.Text));

    /// <summary>Stores a system message for the other party of an operation; the hub call that follows hands it out.</summary>
    public void Notice(string actor, string recipient, string kind, string text) =>
        Notices[actor + "|" + recipient + "|" + kind] = SystemMessage(recipient, text);

    public MessageInfo TakeNotice(string actor, string recipient, string kind) =>
        Notices.Remove(actor + "|" + recipient + "|" + kind, out var m) ? m : null;

    // ---------------------------------------------------------------- groups

    public string NewGroupId()
    {
        string id;
        do id = "grp-" + (++_groupSeq).ToString("D4"); while (Groups.ContainsKey(id) || DeletedGroups.ContainsKey(id));
        return id;
    }

    public GroupSeed Group(string groupId) =>
        groupId != null && Groups.TryGetValue(groupId, out var g) ? g : throw new ApiError(ErrorCode.GroupDoesNotExist);

    // ---------------------------------------------------------------- achievements

    public TrophySeed Trophy(string trophyId, out ContentSeed content)
    {
        foreach (var c in Contents.Values)
        {
            var t = c.Trophies.FirstOrDefault(t => t.TrophyId == trophyId);
            if (t != null) { content = c; return t; }
        }
        content = null;
        return null;
    }

    public int TrophyPoint(TrophyType t) => Seed.TrophyPoints.GetValueOrDefault(((int)t).ToString());

    public int TrophyCoin(TrophyType t) => Seed.TrophyCoins.GetValueOrDefault(((int)t).ToString());

    public int Points(AccountSeed a) =>
        a.Trophies.Select(e => Trophy(e.TrophyId, out _)).Where(t => t != null).Sum(t => TrophyPoint(t.TrophyType));

    public int Level(int points) => 1 + points / Math.Max(1, Seed.PointsPerLevel);

    public int CountTrophies(AccountSeed a, TrophyType type, string cuid = null) =>
        a.Trophies.Select(e => (t: Trophy(e.TrophyId, out var c), c)).Count(x => x.t != null && x.t.TrophyType == type && (cuid == null || x.c.Cuid == cuid));

    public AccountAchievementInfo.ContentInfo ContentAchievement(AccountSeed a, ContentSeed c)
    {
        var earned = a.Trophies.Where(e => c.Trophies.Any(t => t.TrophyId == e.TrophyId)).ToList();
        return new AccountAchievementInfo.ContentInfo
        {
            content_unique_id = c.Cuid,
            icon_url = Abs(c.IconUrl),
            name = c.Name,
            point = earned.Sum(e => TrophyPoint(Trophy(e.TrophyId, out _).TrophyType)),
            platinum = CountTrophies(a, TrophyType.platinum, c.Cuid),
            gold = CountTrophies(a, TrophyType.gold, c.Cuid),
            silver = CountTrophies(a, TrophyType.silver, c.Cuid),
            bronze = CountTrophies(a, TrophyType.bronze, c.Cuid),
            update_date = earned.Select(e => e.CompleteDate).Where(d => d != null).OrderBy(d => d, StringComparer.Ordinal).LastOrDefault() ?? U(DateTime.UnixEpoch),
        };
    }

    public AccountAchievementInfo Achievement(AccountSeed a)
    {
        var point = Points(a);
        return new AccountAchievementInfo
        {
            level = Level(point),
            point = point,
            coin = a.Coins,
            platinum = CountTrophies(a, TrophyType.platinum),
            gold = CountTrophies(a, TrophyType.gold),
            silver = CountTrophies(a, TrophyType.silver),
            bronze = CountTrophies(a, TrophyType.bronze),
            contents = Contents.Values.OrderBy(c => c.LauncherIndex)
                .Where(c => a.Trophies.Any(e => c.Trophies.Any(t => t.TrophyId == e.TrophyId)))
                .Select(c => ContentAchievement(a, c)).ToList(),
        };
    }
}
