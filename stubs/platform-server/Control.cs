// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// Control commands for people and tests: one line on stdin, or the same text POSTed to /control
// (answer {"ok":true,"result":...} or {"ok":false,"error":"..."}).
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanrafen.Commons;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;

namespace PlatformServer;

public class Control
{
    public const string Help =
        "maintenance on|off [title] [message]   server maintenance: 503 on every API path, NotifyMaintenance(Server) when on\n" +
        "social-maintenance on|off              400 SocialMaintenance on social paths, NotifyMaintenance(Social)\n" +
        "content-maintenance <cuid> on|off      is_maintenance on that content's endpoints\n" +
        "achievement <acc_id> <cuid> <trophy>   grant a trophy (1 bronze .. 4 platinum, or its name); NotifyAchievement\n" +
        "play-state <acc_id> <cuid> <message>   set the progress message; ChangeGamePlayState\n" +
        "codes                                  pending mail codes\n" +
        "expire-code <acc_id>                   let that account's mail codes expire\n" +
        "state <acc_id>                         coins, items, friends, groups, presence of an account\n" +
        "min-version <version>                  minimum launcher version (X-App-Version below it: NotPlayableVersion)\n" +
        "cache-clear <date|off>                 cache_clear_date of /api/login/url (\"yyyy-MM-dd HH:mm:ssZ\")\n" +
        "logs                                   the last log lines (sign-ins, log/save calls, exchanges)\n" +
        "help                                   this text\n" +
        "Quote an argument that has spaces: maintenance on \"Big update\" \"Back at noon\"";

    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        IncludeFields = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public class Reply
    {
        [JsonPropertyName("ok")] public bool Ok { get; set; }
        [JsonPropertyName("result")] public object Result { get; set; }
        [JsonPropertyName("error")] public string Error { get; set; }
        public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);
    }

    private class ControlError : Exception
    {
        public ControlError(string message) : base(message) { }
    }

    private readonly Store _store;
    private readonly Notifier _notifier;

    public Control(Store store, Notifier notifier)
    {
        _store = store;
        _notifier = notifier;
    }

    /// <summary>Splits a command line into words; "double quotes" keep spaces.</summary>
    public static List<string> Split(string line)
    {
        var words = new List<string>();
        var cur = new StringBuilder();
        bool quoted = false, any = false;
        foreach (var ch in line ?? "")
        {
            if (ch == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(ch) && !quoted)
            {
                if (any) words.Add(cur.ToString());
                cur.Clear();
                any = false;
            }
            else { cur.Append(ch); any = true; }
        }
        if (any) words.Add(cur.ToString());
        return words;
    }

    private static bool OnOff(List<string> a, int i) =>
        a.Count > i && a[i].ToLowerInvariant() is "on" or "off" ? a[i].ToLowerInvariant() == "on" : throw new ControlError("expected on|off");

    private static string Arg(List<string> a, int i, string what) => a.Count > i ? a[i] : throw new ControlError("missing " + what);

    private AccountSeed Account(string id) => _store.Accounts.TryGetValue(id, out var a) ? a : throw new ControlError("unknown account " + id);

    private ContentSeed Content(string cuid) => _store.Contents.TryGetValue(cuid, out var c) ? c : throw new ControlError("unknown content " + cuid);

    public async Task<Reply> Run(string line)
    {
        var a = Split(line);
        try
        {
            if (a.Count == 0) throw new ControlError("empty command; try help");
            var outs = new List<Outgoing>();
            object result;
            switch (a[0].ToLowerInvariant())
            {
                case "help":
                    result = Help;
                    break;
                case "maintenance":
                {
                    var on = OnOff(a, 1);
                    lock (_store.Sync)
                    {
                        _store.ServerMaintenance = on;
                        if (a.Count > 2) _store.MaintenanceTitle = a[2];
                        if (a.Count > 3) _store.MaintenanceMessage = string.Join(" ", a.Skip(3));
                        result = new { maintenance = on, title = _store.MaintenanceTitle, message = _store.MaintenanceMessage };
                    }
                    // The launcher shows the maintenance dialog for every Server notice, so only "on" is sent.
                    if (on) await _notifier.Broadcast(nameof(GeneralClientHubMethod.NotifyMaintenance),
                        new SignalNotifyMaintenanceResponseModel { maintenance_type = MaintenanceType.Server, is_maintenance = true });
                    break;
                }
                case "social-maintenance":
                {
                    var on = OnOff(a, 1);
                    lock (_store.Sync) _store.SocialMaintenance = on;
                    await _notifier.Broadcast(nameof(GeneralClientHubMethod.NotifyMaintenance),
                        new SignalNotifyMaintenanceResponseModel { maintenance_type = MaintenanceType.Social, is_maintenance = on });
                    result = new { social_maintenance = on };
                    break;
                }
                case "content-maintenance":
                {
                    var on = OnOff(a, 2);
                    lock (_store.Sync)
                    {
                        var c = Content(Arg(a, 1, "cuid"));
                        if (on) _store.ContentMaintenance.Add(c.Cuid);
                        else _store.ContentMaintenance.Remove(c.Cuid);
                        result = new { cuid = c.Cuid, content_maintenance = on };
                    }
                    break;
                }
                case "achievement":
                    lock (_store.Sync) result = Achievement(Arg(a, 1, "acc_id"), Arg(a, 2, "cuid"), Arg(a, 3, "trophy type"), outs);
                    break;
                case "play-state":
                    lock (_store.Sync)
                    {
                        Account(Arg(a, 1, "acc_id"));
                        Content(Arg(a, 2, "cuid"));
                        outs.AddRange(PlayState(_store, a[1], a[2], string.Join(" ", a.Skip(3))));
                        result = new { acc_id = a[1], cuid = a[2], message = string.Join(" ", a.Skip(3)), notified = outs.Select(o => o.ToAcc).ToList() };
                    }
                    break;
                case "codes":
                    lock (_store.Sync)
                        result = _store.MailCodes.Select(p => new
                        {
                            acc_id = p.Key.Acc, device_id = p.Key.Device, code = p.Value.Code,
                            expires_at = Store.U(p.Value.ExpiresAt), tries = p.Value.Tries,
                        }).ToList();
                    break;
                case "expire-code":
                    lock (_store.Sync)
                    {
                        var acc = Account(Arg(a, 1, "acc_id")).AccId;
                        var codes = _store.MailCodes.Where(p => p.Key.Acc == acc).Select(p => p.Value).ToList();
                        foreach (var c in codes) c.ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
                        result = new { acc_id = acc, expired = codes.Count };
                    }
                    break;
                case "state":
                    lock (_store.Sync) result = State(Account(Arg(a, 1, "acc_id")));
                    break;
                case "min-version":
                    if (!Version.TryParse(Arg(a, 1, "version"), out var v)) throw new ControlError("not a version: " + a[1]);
                    lock (_store.Sync) _store.MinVersion = v;
                    result = new { min_version = v.ToString() };
                    break;
                case "cache-clear":
                    lock (_store.Sync) _store.CacheClearDate = Arg(a, 1, "date") == "off" ? "" : a[1];
                    result = new { cache_clear_date = _store.CacheClearDate };
                    break;
                case "logs":
                    lock (_store.Sync) result = _store.Logs.TakeLast(50).ToList();
                    break;
                default:
                    throw new ControlError("unknown command " + a[0] + "; try help");
            }
            await _notifier.Send(outs);
            return new Reply { Ok = true, Result = result };
        }
        catch (Exception e)
        {
            return new Reply { Ok = false, Error = e.Message };
        }
    }

    /// <summary>Sets an account's progress message and tells it and those allowed to see it (ChangeGamePlayState).</summary>
    public static List<Outgoing> PlayState(Store store, string acc, string cuid, string message)
    {
        var a = store.Accounts[acc];
        if (cuid == null || !store.Contents.ContainsKey(cuid)) throw new ArgumentException("unknown content " + cuid);
        a.ProgressMessage = new ProgressMessageInfo { cuid = cuid, message = message ?? "" };
        var game = a.Contents.FirstOrDefault(g => g.Cuid == cuid);
        var json = JsonUtility.SerializeToString(new ToClientGameProgressModel
        {
            acc_id = acc,
            account_content = new AccountContent { cuid = cuid, user_name = game?.UserName ?? "", disclosure_scope = game?.DisclosureScope },
            messageInfo = new ProgressMessageInfo { cuid = cuid, message = message ?? "" },
        });
        return new[] { acc }.Concat(store.Audience(acc).Where(t => store.Discloses(a, t)))
            .Select(t => new Outgoing(t, nameof(GeneralClientHubMethod.ChangeGamePlayState), acc, json)).ToList();
    }

    private ToSignalSvAchievementRequestModel Achievement(string accId, string cuid, string typeText, List<Outgoing> outs)
    {
        var a = Account(accId);
        var c = Content(cuid);
        TrophyType type = int.TryParse(typeText, out var n) && Enum.IsDefined(typeof(TrophyType), n) ? (TrophyType)n
            : Enum.TryParse<TrophyType>(typeText, true, out var t0) && Enum.IsDefined(t0) ? t0 : throw new ControlError("trophy type is 1-4 or bronze|silver|gold|platinum");
        var fromLevel = _store.Level(_store.Points(a));
        var trophy = c.Trophies.FirstOrDefault(t => t.TrophyType == type && a.Trophies.All(e => e.TrophyId != t.TrophyId));
        if (trophy == null)
        {
            // Every trophy of that rank is earned: grant an extra one.
            var i = c.Trophies.Count + 1;
            while (_store.Trophy($"{c.ContentId}-extra-{i}", out _) != null) i++;
            trophy = new TrophySeed { TrophyId = $"{c.ContentId}-extra-{i}", Name = $"Extra {type} trophy {i}", TrophyType = type };
            c.Trophies.Add(trophy);
        }
        var date = Store.U(DateTime.UtcNow);
        a.Trophies.Add(new EarnedTrophy { TrophyId = trophy.TrophyId, CompleteDate = date });
        a.Coins += _store.TrophyCoin(type);
        var info = _store.Achievement(a);
        var model = new ToSignalSvAchievementRequestModel
        {
            from_level = fromLevel, to_level = info.level, to_point = info.point, to_coin = info.coin,
            platinum = info.platinum, gold = info.gold, silver = info.silver, bronze = info.bronze,
            contents = new List<ToSignalSvAchievementRequestModel.ContentInfo>
            {
                new()
                {
                    content_unique_id = c.Cuid, game_icon_url = _store.Abs(c.IconUrl), game_name = c.Name, name = trophy.Name,
                    to_point = _store.ContentAchievement(a, c).point, trophy_type = type, complete_date = date,
                },
            },
        };
        outs.Add(new Outgoing(a.AccId, nameof(GeneralClientHubMethod.NotifyAchievement), a.AccId, JsonUtility.SerializeToString(model)));
        return model;
    }

    private object State(AccountSeed a)
    {
        var acc = a.AccId;
        var info = _store.Achievement(a);
        return new
        {
            acc_id = acc, name = a.Name, coins = a.Coins, owned_items = a.OwnedItems.ToList(),
            level = info.level, point = info.point, trophies = a.Trophies.Select(e => e.TrophyId).ToList(),
            friends = _store.FriendsOf(acc).OrderBy(x => x).ToList(),
            pending = _store.Requests.Where(q => q.To == acc).Select(q => q.From).ToList(),
            requesting = _store.Requests.Where(q => q.From == acc).Select(q => q.To).ToList(),
            blocks = _store.Blocks.Where(b => b.Blocker == acc).Select(b => b.Blocked).ToList(),
            favorites = _store.Favorites.Where(f => f.Viewer == acc).Select(f => f.Friend).ToList(),
            groups = _store.GroupsOf(acc).Select(g => new
            {
                group_id = g.GroupId, name = g.Name, comment = g.Comment, leader = g.Leader,
                sub_leaders = g.SubLeaders, members = g.Members, invitees = g.Invitees,
            }).ToList(),
            invitations = _store.Groups.Values.Where(g => g.Invitees.Contains(acc)).Select(g => g.GroupId).ToList(),
            online = _store.IsConnected(acc), connections = _store.ConnectionsOf(acc).Count(),
            real_state = a.RealState.ToString(), community_state = _store.Display(a).ToString(),
            community_state_disclosure = a.CommunityStateDisclosure.ToString(), disclosure_scope = a.DisclosureScope.ToString(),
            comment = a.Comment, avatar_id = a.AvatarId, progress_message = a.ProgressMessage,
            required_chat_terms_agree = a.RequiredChatTermsAgree, account_mailauth = a.AccountMailauth,
            active_partners = _store.ActivePartners.GetValueOrDefault(acc)?.Keys.ToList() ?? new List<string>(),
            system_unread = _store.Unread(acc, Store.ConvKey(ChatType.System, SocailDefine.BANDANA_ACC_ID, acc)),
        };
    }
}
