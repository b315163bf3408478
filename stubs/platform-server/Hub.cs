// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// The signal hub at /general. The launcher invokes the GeneralServerHubMethod names with (user, message);
// the hub reaches a client only through "ReceiveMessage"(method, accId, message), method being a
// GeneralClientHubMethod name and message JsonUtility JSON. The REST call changes the store first; the
// hub call that follows only routes the notice (hosts.md §3.4). Nothing is echoed to the sender.
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Microsoft.AspNetCore.SignalR;

namespace PlatformServer;

/// <summary>Delivers Outgoing messages to every connection of their account.</summary>
public class Notifier
{
    private readonly IHubContext<GeneralHub> _hub;
    private readonly Store _store;

    public Notifier(IHubContext<GeneralHub> hub, Store store)
    {
        _hub = hub;
        _store = store;
    }

    public async Task Send(IEnumerable<Outgoing> outs)
    {
        foreach (var o in outs)
        {
            List<string> conns;
            lock (_store.Sync) conns = _store.ConnectionsOf(o.ToAcc).ToList();
            if (conns.Count == 0) continue;
            Console.WriteLine($"HUB {o.Method} -> {o.ToAcc}");
            await _hub.Clients.Clients(conns).SendAsync(SignalConnecter<object>.ClientMethod, o.Method, o.AccArg, o.Json);
        }
    }

    /// <summary>One message to every connected account.</summary>
    public Task Broadcast(string method, object payload)
    {
        List<Outgoing> outs;
        lock (_store.Sync)
        {
            var json = JsonUtility.SerializeToString(payload);
            outs = _store.AccConns.Where(p => p.Value.Count > 0).Select(p => new Outgoing(p.Key, method, p.Key, json)).ToList();
        }
        return Send(outs);
    }
}

public class GeneralHub : Hub
{
    private const int OK = (int)SignalServerResponseCode.OK;
    private const int ErrEmptyAccid = (int)SignalServerResponseCode.ErrEmptyAccid;
    private const int ErrEmptyMessage = (int)SignalServerResponseCode.ErrEmptyMessage;
    private const int ErrNotification = (int)SignalServerResponseCode.ErrNotification;

    private readonly Store _store;
    private readonly Notifier _notifier;

    public GeneralHub(Store store, Notifier notifier)
    {
        _store = store;
        _notifier = notifier;
    }

    public override async Task OnDisconnectedAsync(Exception exception)
    {
        List<Outgoing> outs;
        lock (_store.Sync) outs = _store.Unbind(Context.ConnectionId);
        await _notifier.Send(outs);
        await base.OnDisconnectedAsync(exception);
    }

    /// <summary>Runs a hub call under the store lock: an unknown account is refused, the connection is bound to it.</summary>
    private async Task<int> Run(string user, string message, bool needMessage, Func<List<Outgoing>, int> body)
    {
        var outs = new List<Outgoing>();
        int code;
        lock (_store.Sync)
        {
            if (string.IsNullOrEmpty(user) || !_store.Accounts.ContainsKey(user)) return ErrEmptyAccid;
            if (needMessage && string.IsNullOrEmpty(message)) return ErrEmptyMessage;
            outs.AddRange(_store.Bind(Context.ConnectionId, user));
            try
            {
                code = body(outs);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[hub] {user}: {e.GetType().Name}: {e.Message}");
                code = ErrNotification;
            }
        }
        await _notifier.Send(outs);
        return code;
    }

    private static Outgoing Out(string to, GeneralClientHubMethod method, string accArg, object payload) =>
        new Outgoing(to, method.ToString(), accArg, JsonUtility.SerializeToString(payload));

    public Task<int> SendLoginState(string user, string message) => Run(user, message, true, outs =>
    {
        if (!Enum.TryParse<CommunityState>(message, true, out var state) || !Enum.IsDefined(state)) return ErrNotification;
        var a = _store.Accounts[user];
        a.RealState = state;
        if (state == CommunityState.Offline) a.LogoutAt = Store.U(DateTime.UtcNow);
        outs.AddRange(_store.PresenceMessages(user));
        return OK;
    });

    public Task<int> SendLoginStateSettings(string user, string message) => Run(user, message, true, outs =>
    {
        if (!int.TryParse(message, out var d) || !Enum.IsDefined(typeof(CommunityStateDisclosure), d)) return ErrNotification;
        _store.Accounts[user].CommunityStateDisclosure = (CommunityStateDisclosure)d;
        outs.AddRange(_store.PresenceMessages(user));
        return OK;
    });

    public Task<int> SendProfile(string user, string message) => Run(user, message, false, outs =>
    {
        foreach (var t in _store.Audience(user))
            outs.Add(Out(t, GeneralClientHubMethod.ChangeProfile, user, new SignalProfileChangeResponseModel { simpleAccount = _store.Simple(t, user) }));
        return OK;
    });

    public Task<int> SendFriendOperation(string user, string message) => Run(user, message, true, outs =>
    {
        var req = JsonUtility.ToObj<SignalFriendOperationRequestModel>(message);
        if (string.IsNullOrEmpty(req.target_accId)) return (int)SignalServerFriendOperationResponseCode.ErrEmptyTargetAccId;
        if (!_store.Accounts.ContainsKey(req.target_accId) || req.target_accId == user) return (int)SignalServerFriendOperationResponseCode.ErrInvalidAccId;
        outs.Add(Out(req.target_accId, GeneralClientHubMethod.NotifyFriendOperation, user, new SignalFriendOperationResponseModel
        {
            operation_type = req.operation_type,
            simpleAccount = _store.Simple(req.target_accId, user),
            bandana_system_message = _store.TakeNotice(user, req.target_accId, "friend:" + (int)req.operation_type),
        }));
        return OK;
    });

    public Task<int> SendGroupOperation(string user, string message) => Run(user, message, true, outs =>
    {
        var req = JsonUtility.ToObj<SignalGroupSendOperationModel>(message);
        var op = req.operation_type;
        GroupSeed g = null;
        if (req.target_group_id != null && !_store.Groups.TryGetValue(req.target_group_id, out g) && op == SignalGroupOperationType.DeleteGroup)
            _store.DeletedGroups.TryGetValue(req.target_group_id, out g);
        if (g == null) return ErrNotification;
        var special = req.specially_accIds ?? new List<string>();
        IEnumerable<string> to = op switch
        {
            SignalGroupOperationType.Invite => special,
            SignalGroupOperationType.DeleteMember => g.Members.Concat(special),
            SignalGroupOperationType.DeleteGroup => g.Members.Concat(g.Invitees),
            _ => g.Members,
        };
        foreach (var t in to.Distinct().Where(t => t != user && _store.Accounts.ContainsKey(t)))
        {
            outs.Add(Out(t, GeneralClientHubMethod.NotifyGroupOperation, user, new SignalGroupNotifyOperationModel
            {
                operation_type = op,
                group_info = _store.GroupView(t, g),
                bandana_system_message = _store.TakeNotice(user, t, "group:" + g.GroupId + ":" + (int)op),
            }));
        }
        return OK;
    });

    /// <summary>A chat notice goes to the other party (private) or to every other member (group), as each of them sees the message.</summary>
    private int Chat(string user, MessageInfo info, List<Outgoing> outs, GeneralClientHubMethod method, Func<MessageInfo, object> wrap)
    {
        var m = info == null ? null : _store.Messages.FirstOrDefault(x => x.Id == info.message_id);
        if (m == null || m.From != user) return ErrNotification;
        IEnumerable<string> to = m.Type switch
        {
            ChatType.Private => new[] { m.To },
            ChatType.Group => _store.Groups.TryGetValue(m.To, out var g) ? g.Members : Enumerable.Empty<string>(),
            _ => Enumerable.Empty<string>(),
        };
        foreach (var t in to.Where(t => t != user && _store.Accounts.ContainsKey(t)))
            outs.Add(Out(t, method, user, wrap(_store.View(t, m))));
        return OK;
    }

    public Task<int> SendChatTextMessage(string user, string message) => Run(user, message, true, outs =>
        Chat(user, JsonUtility.ToObj<SignalChatSendTextModel>(message).textmessage_info, outs, GeneralClientHubMethod.NotifyChatTextMessage,
            i => new SignalChatNotifyTextModel { textmessage_info = i }));

    public Task<int> SendChatUploadImage(string user, string message) => Run(user, message, true, outs =>
        Chat(user, JsonUtility.ToObj<SignalChatSendImageModel>(message).image_info, outs, GeneralClientHubMethod.NotifyChatUploadImage,
            i => new SignalChatNotifyImageModel { image_info = i }));

    public Task<int> SendChatMessageDelete(string user, string message) => Run(user, message, true, outs =>
        Chat(user, JsonUtility.ToObj<SignalChatSendDeleteMessageModel>(message).info, outs, GeneralClientHubMethod.NotifyChatMessageDelete,
            i => new SignalChatNotifyDeleteMessageModel { info = i }));

    /// <summary>Not sent by the launcher; takes a ProgressMessageInfo and spreads it like the play-state command.</summary>
    public Task<int> SendGamePlayState(string user, string message) => Run(user, message, true, outs =>
    {
        var p = JsonUtility.ToObj<ProgressMessageInfo>(message);
        outs.AddRange(Control.PlayState(_store, user, p.cuid, p.message));
        return OK;
    });
}
