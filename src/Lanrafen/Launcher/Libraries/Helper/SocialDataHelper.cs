using ElectronNET.API;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Lanrafen.Launcher.Libraries.Helper
{
  public class SocialDataHelper : ISocialDataHelper
  {
    // State
    private ChatType _chatType = ChatType.Intro;
    private string _targetId;
    private string _oldestMessageCreateAt;
    private List<MessageInfoDisp> _messageList;
    private List<SocialMessageDispAccount> _activeMessageUserList;

    private SimpleAccount _systemAccount;
    private int _systemUnReadNum;

    private ILogger<SocialDataHelper> _logger;
    protected IStringLocalizer _localizer;

    private IUserSettingDataHelper _userSettingDataHelper;
    private IWindowControlHelper _windowControlHelper;
    private ISignalControlHelper _signalControlHelper;
    private IBridgeServiceCommunicator _bridgeService;

    private string _serverUrl;
    public bool _isFriendDataComplete;
    private string _accId;
    private bool _enableSocialIpc = true;
    private int activeFriendNum = -1;
    private List<SocialSimpleAccount> _friendAccountList;
    private List<SocialGroupInfo> _groupList;

    public SocialDataHelper(
      ILogger<SocialDataHelper> logger,
      IStringLocalizer<Resources.SharedResource> localizer,
      IUserSettingDataHelper userSettingDataHelper,
      IWindowControlHelper windowControlHelper,
      ISignalControlHelper signalControlHelper,
      IBridgeServiceCommunicator bridgeService)
    {
      _logger = logger;
      _userSettingDataHelper = userSettingDataHelper;
      // The localizer is fixed to the culture set at construction. A later culture change does not
      // reach it.
      _localizer = localizer.WithCulture(_userSettingDataHelper.GetCultureInfo());
      _windowControlHelper = windowControlHelper;
      _signalControlHelper = signalControlHelper;
      _bridgeService = bridgeService;
      ClearSocialData();
    }

    public void ClearSocialData()
    {
      _accId = null;

      // ファーストフレンド反映判定用
      activeFriendNum = -1;

      _isFriendDataComplete = false;

      // システムメッセージ
      _systemUnReadNum = 0;

      // フレンドリスト
      _friendAccountList = new List<SocialSimpleAccount>();

      // グループリスト
      _groupList = new List<SocialGroupInfo>();

      _messageList = new List<MessageInfoDisp>();
      _activeMessageUserList = new List<SocialMessageDispAccount>();

      // The server URL is read again on every clear. Upload URLs come from it.
      _serverUrl =  AppSettings.Values[AppSettings.ConnectionStringsProtocol];

      _systemAccount = new SimpleAccount()
      {
        acc_id = SocailDefine.BANDANA_ACC_ID,
        name = SocailDefine.BANDANA_NAME,
        avatar_url = SocailDefine.BANDANA_ICON_URL,
        community_state = CommunityState.Offline,
        progress_message = new ProgressMessageInfo()
      };
    }

    public void TestUpdateProfile(string friendAccId)
    {
      SimpleAccount account = GetFriendByAccId(FriendType.Friend, friendAccId);
      if (account != null)
      {
        account.name = "TEST USER";
        account.avatar_url = "/img/chat/ChatList__memberListIcon--userImage03.png";
        _UpdateProfile(SocialProfileUpdateType.Profile, friendAccId, account);
      }
    }

    public void LoginCompleted(Func<MaintenanceType, bool, Task> MaintenanceAction)
    {
      _accId = _userSettingDataHelper.GetAccId();
      // The callback runs for every general hub message. Method names that do not map to
      // GeneralClientHubMethod are ignored.
      _signalControlHelper.BindCallback(HubType.general, async (method, accId, message) => {
        _logger.LogDebug("[GENERAL CALLBACK] " + "method => " + method + " accId => " + accId + " message => " + message);
        GeneralClientHubMethod? methodEnum = EnumUtility.GeByString<GeneralClientHubMethod>(method);
        if (methodEnum.HasValue)
        {
          switch (methodEnum.Value)
          {
            case GeneralClientHubMethod.NotifyMaintenance:
              SignalNotifyMaintenanceResponseModel maintenance = JsonUtility.ToObj<SignalNotifyMaintenanceResponseModel>(message);
              // Maintenance is the only handler that is awaited. The others run synchronously and
              // catch their own errors.
              await MaintenanceAction(maintenance.maintenance_type, maintenance.is_maintenance);
              break;
            case GeneralClientHubMethod.ChangeLoginState:
              _ChangeLoginState(accId, message);
              break;
            case GeneralClientHubMethod.ChangeProfile:
              _ChangeProfile(message);
              break;
            case GeneralClientHubMethod.NotifyFriendOperation:
              _NotifyFriendOperation(message);
              break;
            case GeneralClientHubMethod.NotifyGroupOperation:
              _NotifyGroupOperation(message);
              break;
            case GeneralClientHubMethod.ChangeGamePlayState:
              _ChangeGamePlayState(message);
              break;
            case GeneralClientHubMethod.NotifyChatTextMessage:
              _NotifyChatTextMessage(message);
              break;
            case GeneralClientHubMethod.NotifyChatUploadImage:
              _NotifyChatUploadImage(message);
              break;
            case GeneralClientHubMethod.NotifyChatMessageDelete:
              _NotifyChatMessageDelete(message);
              break;
            case GeneralClientHubMethod.NotifyAchievement:
              _NotifyAchievement(message);
              break;
          }
        }
      });
    }

    private void _NotifyChatTextMessage(string receiveMessage)
    {
      try
      {
        SignalChatNotifyTextModel notifyMessage = JsonUtility.ToObj<SignalChatNotifyTextModel>(receiveMessage);
        if (notifyMessage == null) return;

        _NotifyChat(notifyMessage.textmessage_info);

        _ShowToastReceiveMessage(notifyMessage.textmessage_info);
        _inactiveChatNotification();
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }
    private void _NotifyChatUploadImage(string receiveMessage)
    {
      try
      {
        SignalChatNotifyImageModel notifyMessage = JsonUtility.ToObj<SignalChatNotifyImageModel>(receiveMessage);
        if (notifyMessage == null) return;

        _NotifyChat(notifyMessage.image_info);

        _ShowToastReceiveMessage(notifyMessage.image_info);
        _inactiveChatNotification();
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }
    private void _NotifyChat(MessageInfo info)
    {
      // Only the chat that is open right now gets the message appended and pushed as its newest
      // row. For any other chat, the unread count goes up and a notice goes out so that chat's
      // entry in the list can refresh.
      if (_chatType == info.chat_type && _targetId == info.target_id)
      {
        MessageInfoDisp messageDisp = AddMessageInfo(info);
        SendIpcMessageInfo(messageDisp, MessageUpdateType.Last);
      }
      else
      {
        // A message with the user's own acc_id was sent from this account, so it adds 0 to the
        // unread count. Other senders add 1.
        int addUnReadNum = (info.acc_id != _accId) ? 1 : 0;
        AddUnReadNum(info.chat_type, info.target_id, addUnReadNum, lastMessageAt: info.create_at);
        SendNotifyMessage(info.target_id, info.chat_type);
      }
    }

    private void _NotifyChatMessageDelete(string receiveMessage)
    {
      try
      {
        SignalChatNotifyDeleteMessageModel notifyMessage = JsonUtility.ToObj<SignalChatNotifyDeleteMessageModel>(receiveMessage);
        if (notifyMessage == null) return;

        if (_chatType == notifyMessage.info.chat_type && _targetId == notifyMessage.info.target_id)
        {
          DeleteMessage(notifyMessage.info);
        }
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }
    public void DeleteMessage(MessageInfo info)
    {
      if (_chatType == info.chat_type && _targetId == info.target_id)
      {
        MessageInfoDisp oldMessage = GetMessageInfoDisp(info.message_id);
        // A delete for a message that is not loaded is ignored.
        if (oldMessage == null) return;

        MessageInfoDisp messageDisp = CreateMessageInfoDisp(info);
        _DeleteMessage(info.message_id);
        _messageList.Add(messageDisp);
        _SendIpcDeleteMessage(messageDisp);
      }
    }

    public void SendNotifyMessage(string targetId, ChatType chatType, bool newSystemMessage = false)
    {
      NotifyMessage model = new NotifyMessage()
      {
        chat_type = chatType,
        target_id = targetId,
        new_system_message = newSystemMessage
      };
      if (chatType == ChatType.Private)
      {
        model.account = GetFriendByAccId(FriendType.Friend, targetId);
        SocialMessageDispAccount account = _GetActiveMessageUser(targetId);
        if (account != null)
        {
          model.unread_num = account.unread_num;
        }
      }
      else if (chatType == ChatType.Group)
      {
        GroupInfo info = GetGroupInfo(targetId, false);
        if (info != null)
        {
          model.group = info;
          model.unread_num = info.un_read_num;
        }
      }
      else if (chatType == ChatType.System)
      {
        model.unread_num = _systemUnReadNum;
      }
      _SendIpcSocial("notify_message", JsonUtility.ToJson(model));
    }
    public void SetDispChat(string targetId, ChatType chatType)
    {
      _chatType = chatType;
      _targetId = targetId;

      // Returning to the intro screen drops the loaded messages and the paging point.
      if (_chatType == ChatType.Intro)
      {
        _messageList.Clear();
        _oldestMessageCreateAt = null;
      }
    }

    public void SetMessageList(string targetId, ChatType chatType, List<MessageInfo> list, string oldestMessageCreateAt)
    {
      List<MessageInfoDisp> messageList = new List<MessageInfoDisp>();
      foreach (MessageInfo info in list)
      {
        messageList.Add(CreateMessageInfoDisp(info));
      }

      _messageList = messageList;
      _chatType = chatType;
      _targetId = targetId;
      _oldestMessageCreateAt = oldestMessageCreateAt;
    }
    public void SetMargeMessageList(string targetId, ChatType chatType, List<MessageInfo> list, string oldestMessageCreateAt)
    {
      // A different target or chat type starts a new list. With the same target, the batch is
      // added to the messages already held.
      if (_targetId != targetId || _chatType != chatType)
      {
        _messageList = new List<MessageInfoDisp>();
      }

      foreach (MessageInfo item in list)
      {
        // A message_id already held, or repeated in the batch, is replaced: the later copy wins.
        _messageList.RemoveAll(x => x.info.message_id == item.message_id);
        _messageList.Add(CreateMessageInfoDisp(item));
      }

      // Ordered by the create_at string. This only matches time order if the server's timestamp
      // format sorts correctly as text.
      _messageList = _MessageSortList(_messageList);
      _oldestMessageCreateAt = oldestMessageCreateAt;
    }
    public MessageInfoDisp AddMessageInfo(MessageInfo item)
    {
      if (item == null || _targetId != item.target_id || _chatType != item.chat_type) return null;

      MessageInfoDisp result = CreateMessageInfoDisp(item);
      _messageList.Add(result);
      // The first message added to an empty chat also becomes the oldest known time. Later history
      // requests page back from the oldest message instead.
      if (string.IsNullOrWhiteSpace(_oldestMessageCreateAt))
      {
        _oldestMessageCreateAt = item.create_at;
      }

      // Messages the user sent do not count as unread.
      int addUnReadNum = (item.acc_id == _accId) ? 0 : 1;
      AddUnReadNum(item.chat_type, item.target_id, addUnReadNum);
      return result;
    }

    public MessageInfoDisp CreateMessageInfoDisp(MessageInfo info)
    {
      DateTimeFormatInfo format = _userSettingDataHelper.GetCultureInfo().DateTimeFormat;
      MessageInfoDisp res = new MessageInfoDisp() { info = info };

      DateTime date = TimeUtility.ParseDate(info.create_at, false);
      res.disp_time = date.ToShortTimeString();

      DateTime nowDate = DateTime.Now;
      String nowYearStr = nowDate.ToString("yyyy");

      // Messages from the current year show month and day. Older ones show the long date pattern.
      // distinction_date in yyyyMMdd form lets the window group messages by calendar day.
      bool isSameYear = date.ToString("yyyy") == nowYearStr;
      if (isSameYear)
      {
        res.disp_date = date.ToString(format.MonthDayPattern + "(ddd)");
      }
      else
      {
        res.disp_date = date.ToString(format.LongDatePattern + "(ddd)");
      }
      res.distinction_date = date.ToString("yyyyMMdd");
      _logger.LogDebug("||||||[DATE TEST] disp_date => " + res.disp_date +
       " disp_time => " + res.disp_time +
       " distinction_date => " + res.distinction_date);
      return res;
    }

    public List<MessageInfoDisp> GetMessageList(string targetId, ChatType chatType, string readTime = null)
    {
      if (_targetId != targetId || _chatType != chatType) return null;
      if (string.IsNullOrWhiteSpace(readTime))
      {
        return _MessageSortList(_messageList);
      }
      // readTime is compared as a string. Only messages strictly older than it are returned.
      IEnumerable<MessageInfoDisp> olderMessages = _messageList.Where(x => x.info.create_at.CompareTo(readTime) < 0);

      return _MessageSortList(olderMessages);
    }
    private List<MessageInfoDisp> _MessageSortList(List<MessageInfoDisp> list)
    {
      if (list == null) return null;

      IOrderedEnumerable<MessageInfoDisp> orderd = list.OrderBy(x => x.info.create_at);
      if (orderd == null) return null;
      return orderd.ToList();
    }
    private List<MessageInfoDisp> _MessageSortList(IEnumerable<MessageInfoDisp> list)
    {
      if (list == null) return null;

      IOrderedEnumerable<MessageInfoDisp> orderd = list.OrderBy(x => x.info.create_at);
      if (orderd == null) return null;
      return orderd.ToList();
    }

    public void SendIpcMessageInfo(MessageInfoDisp item, MessageUpdateType updateType)
    {
      if (item == null) return;
      SendChatList(item.info.target_id, item.info.chat_type, new List<MessageInfoDisp>() { item }, updateType);
    }

    public void SendChatList(string targetId, ChatType chatType, List<MessageInfoDisp> messageList, MessageUpdateType updateType)
    {
      if (messageList == null) return;
      try
      {
        string jsonMessage = null;
        if (chatType == ChatType.Group)
        {
          GroupInfo info = GetGroupInfo(targetId);
          GroupMessageList groupMessageList = new GroupMessageList()
          {
            chat_type = chatType,
            target_id = targetId,
            group_info = info,
            messages = messageList,
            oldest_message_create_at = _oldestMessageCreateAt
          };
          jsonMessage = JsonUtility.SerializeToString(groupMessageList);
        }
        else if (chatType == ChatType.System)
        {
          PrivateMessageList privateMessageList = new PrivateMessageList()
          {
            chat_type = chatType,
            target_id = targetId,
            account = _systemAccount,
            messages = messageList,
            oldest_message_create_at = _oldestMessageCreateAt,
            unread_num = _systemUnReadNum
          };
          jsonMessage = JsonUtility.SerializeToString(privateMessageList);
        }
        else if (chatType == ChatType.Private)
        {
          SimpleAccount account = GetFriendByAccId(FriendType.Friend, targetId);
          int unReadNum = GetUnReadNum(chatType, targetId);
          PrivateMessageList privateMessageList = new PrivateMessageList()
          {
            chat_type = chatType,
            target_id = targetId,
            account = account,
            messages = messageList,
            oldest_message_create_at = _oldestMessageCreateAt,
            unread_num = unReadNum < 0 ? 0 : unReadNum
          };
          jsonMessage = JsonUtility.SerializeToString(privateMessageList);
        }

        if (string.IsNullOrWhiteSpace(jsonMessage)) return;
        if (updateType == MessageUpdateType.Replace)
        {
          _SendIpcSocial("show_chat_message", jsonMessage);
        }
        else if (updateType == MessageUpdateType.First)
        {
          _SendIpcSocial("add_first_message", jsonMessage);
        }
        else if (updateType == MessageUpdateType.Last)
        {
          _SendIpcSocial("add_last_message", jsonMessage);
        }
      }
      catch (Exception e)
      {
        _ErrorOutPut("SendGroupList", e);
      }
    }
    
    public ChatGetMessagesRequestModel GetMessageHistoryModel()
    {
      // The oldest loaded message marks where the next history page starts. Null means nothing is
      // loaded to page from.
      MessageInfoDisp result = _messageList.OrderBy(x => x.info.create_at).FirstOrDefault();
      if (result == null) return null;
      return new ChatGetMessagesRequestModel()
      {
        acc_id = _userSettingDataHelper.GetAccId(),
        chat_type = _chatType,
        target_id = _targetId,
        older_than_message_id = result.info.message_id,
        older_than_time = result.info.create_at
      };
    }

    public ChatRegistReadRequestModel GetMessageRegistReadModel()
    {
      // The user's own messages are skipped. The newest message from others marks how far the chat
      // is read.
      MessageInfoDisp result = _messageList
                                .Where(x => x.info.acc_id != _accId)
                                .OrderByDescending(x => x.info.create_at).FirstOrDefault();
      if (result == null) return null;
      return new ChatRegistReadRequestModel()
      {
        acc_id = _userSettingDataHelper.GetAccId(),
        chat_type = _chatType,
        target_id = _targetId,
        message_id = result.info.message_id
      };
    }
    
    public void UpdateMessageReadFlag(string targetId, ChatType chatType, string messageId)
    {
      if (_targetId != targetId || _chatType != chatType) return;
      MessageInfoDisp message = _messageList
              .Where(x => x.info.message_id == messageId)
              .FirstOrDefault();
      if (message == null) return;

      // The query is lazy. Count is taken before the loop because running the query again after
      // is_read is set would find nothing. Every unread message at or before the given message's
      // create_at is marked read.
      IEnumerable<MessageInfoDisp> unreadMessages = _messageList
                                                .Where(x => x.info.create_at.CompareTo(message.info.create_at) <= 0 &&
                                                            !x.info.is_read);
      int count = unreadMessages.Count();
      foreach (MessageInfoDisp messageItem in unreadMessages)
      {
        messageItem.info.is_read = true;
      }
      // Zero newly read messages means nothing changed, so neither the count nor the badge is
      // touched.
      if (count == 0) return;

      // The unread count is rebuilt from the loaded messages and set outright, not subtracted. The
      // chat's total is the number of unread messages held in memory.
      int unReadNum = _messageList
              .Where(x => !x.info.is_read)
              .Count();
      SetUnReadNum(_chatType, _targetId, unReadNum);

      SendIpcSocialBadge();
    }

    public void SetActiveMessageUserList(List<SocialMessageDispAccount> list, int systemUnreadNum)
    {
      _activeMessageUserList = list;
      _systemUnReadNum = systemUnreadNum;
      foreach (SocialMessageDispAccount item in _activeMessageUserList)
      {
        _SetEmplayProgressMessageInfo(item.account);
      }
    }

    private SocialMessageDispAccount _GetActiveMessageUser(string accId)
    {
      return _activeMessageUserList
                .Where(x => x.account.acc_id == accId)
                .FirstOrDefault();
    }

    public List<SocialMessageDispAccount> GetActiveMessageUserList()
    {
      // Chats with the newest last_message_at come first, compared as strings. Ties are ordered by
      // account name.
      return _activeMessageUserList
                .OrderByDescending(x => x.last_message_at)
                .ThenBy(x => x.account.name)
                .ToList();
    }

    public void DeleteActiveMessageUserList(string accId)
    {
      _activeMessageUserList.RemoveAll(x => x.account.acc_id == accId);
    }

    public string GetUploadImageUrl()
    {
      return _serverUrl + "/api/chat/upload_image";
    }

    public void SetSystemMessageInfo(MessageInfo info, bool notify = false)
    {
      _logger.LogDebug($"[SetSystemMessageInfo] _chatType => {_chatType} _targetId => {_targetId} info.chatType =>{info?.chat_type} info.targetId =>{info?.target_id}");
      if (info == null) return;
      // While the system chat is open, the message is shown at once. Otherwise it only raises the
      // count, and only when notify is set.
      if (_chatType == ChatType.System)
      {
        MessageInfoDisp messageDisp = AddMessageInfo(info);
        SendIpcMessageInfo(messageDisp, MessageUpdateType.Last);
      }
      else if (notify)
      {
        AddUnReadNum(info.chat_type, info.target_id, 1);
        SendNotifyMessage(SocailDefine.BANDANA_ACC_ID, ChatType.System);
      }
    }

    public bool GetSystemUnread()
    {
      return _systemUnReadNum > 0;
    }

    public MessageInfoDisp GetMessageInfoDisp(string messageId)
    {
      return _messageList.Where(x => x.info.message_id == messageId).FirstOrDefault();
    }

    private void _DeleteMessage(string messageId)
    {
      _messageList.RemoveAll(x => x.info.message_id == messageId);
    }

    public void _SendIpcDeleteMessage(MessageInfoDisp info)
    {
      DeleteMessage deleteMessage = new DeleteMessage() { info = info };
      _SendIpcSocial("delete_chat_message", JsonUtility.ToJson(deleteMessage));
    }

    private int GetUnReadNum(ChatType chatType, string targetId = "")
    {
      // -1 means no count was found for this chat.
      int unReadNum = -1;
      if (_chatType == ChatType.System)
      {
        unReadNum = _systemUnReadNum;
      }
      if (_chatType == ChatType.Group)
      {
        GroupInfo info = GetGroupInfo(targetId);
        if (info != null)
        {
          unReadNum = info.un_read_num;
        }
      }
      else if (_chatType == ChatType.Private)
      {
        SocialMessageDispAccount account = _GetActiveMessageUser(targetId);
        if (account != null)
        {
          unReadNum = account.unread_num;
        }
      }
      return unReadNum;
    }

    private void AddUnReadNum(ChatType chatType, string targetId = "", int addUnReadNum = 0, string lastMessageAt = null)
    {
      int unReadNum = -1;
      if (chatType == ChatType.System)
      {
        unReadNum = _systemUnReadNum;
        unReadNum += addUnReadNum;
        // Negative amounts are allowed. The result never goes below 0.
        _systemUnReadNum = unReadNum < 0 ? 0 : unReadNum;
      }
      if (chatType == ChatType.Group)
      {
        GroupInfo info = GetGroupInfo(targetId);
        if (info != null)
        {
          unReadNum = info.un_read_num;
          unReadNum += addUnReadNum;
          info.un_read_num = unReadNum < 0 ? 0 : unReadNum;
          if (!string.IsNullOrWhiteSpace(lastMessageAt))
          {
            info.last_message_at = lastMessageAt;
          }
        }
      }
      else if (chatType == ChatType.Private)
      {
        SocialMessageDispAccount account = _GetActiveMessageUser(targetId);
        if (account != null)
        {
          unReadNum = account.unread_num;
          unReadNum += addUnReadNum;
          account.unread_num = unReadNum < 0 ? 0 : unReadNum;
          if (!string.IsNullOrWhiteSpace(lastMessageAt))
          {
            account.last_message_at = lastMessageAt;
          }
        }
        else
        {
          // A private chat with no entry yet is created only when the target is a friend.
          // Otherwise the count is dropped.
          SimpleAccount simpleAccount = GetFriendByAccId(FriendType.Friend, targetId);
          if (simpleAccount == null) return;

          unReadNum = 0;
          unReadNum += addUnReadNum;
          account = new SocialMessageDispAccount()
          {
            last_message_at = lastMessageAt,
            unread_num = unReadNum < 0 ? 0 : unReadNum,
            account = simpleAccount
          };
          _activeMessageUserList.Add(account);
        }
      }
    }
    private void SetUnReadNum(ChatType chatType, string targetId = "", int unReadNum = 0, string lastMessageAt = null)
    {
      if (chatType == ChatType.System)
      {
        _systemUnReadNum = unReadNum < 0 ? 0 : unReadNum;
      }
      if (chatType == ChatType.Group)
      {
        GroupInfo info = GetGroupInfo(targetId);
        if (info != null)
        {
          info.un_read_num = unReadNum < 0 ? 0 : unReadNum;
          if (!string.IsNullOrWhiteSpace(lastMessageAt))
          {
            info.last_message_at = lastMessageAt;
          }
        }
      }
      else if (chatType == ChatType.Private)
      {
        SocialMessageDispAccount account = _GetActiveMessageUser(targetId);
        if (account != null)
        {
          account.unread_num = unReadNum < 0 ? 0 : unReadNum;
          if (!string.IsNullOrWhiteSpace(lastMessageAt))
          {
            account.last_message_at = lastMessageAt;
          }
        }
        else
        {
          SimpleAccount simpleAccount = GetFriendByAccId(FriendType.Friend, targetId);
          if (simpleAccount == null) return;

          // Same rule as AddUnReadNum: only friends get a new chat entry.
          account = new SocialMessageDispAccount()
          {
            last_message_at = lastMessageAt,
            unread_num = unReadNum < 0 ? 0 : unReadNum,
            account = simpleAccount
          };
          _activeMessageUserList.Add(account);
        }
      }
    }

    private async void _inactiveChatNotification()
    {
      try
      {
        // async void, so every error must be caught here. After 5 seconds the taskbar frame
        // flashes only if the window is still not focused.
        await Task.Delay(5000);

        BrowserWindow socialWindow = _windowControlHelper.GetWindow(WindowType.Social);
        if (socialWindow != null)
        {
          if (!await socialWindow.IsFocusedAsync())
          {
            socialWindow.FlashFrame(true);
          }
        }
        else
        {
          // When there is no social window, the main window is flashed instead.
          BrowserWindow mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
          if (!await mainWindow.IsFocusedAsync())
          {
            mainWindow.FlashFrame(true);
          }
        }
      }
      catch (Exception e)
      {
        _logger.LogError("[InactiveChatNotification Error]" + e.Message);
        _logger.LogError(e.StackTrace);
      }
    }

    private void _ChangeLoginState(string accId, string receiveMessage)
    {
      try
      {
        SignalChangeLoginState response = JsonUtility.ToObj<SignalChangeLoginState>(receiveMessage);
        _logger.LogDebug($"||||[ChangeLoginState] accId:{accId} communityState:{response.state} logout_at:{response.logout_at}");

        if (Enum.IsDefined(typeof(CommunityState), response.state))
        {
          _UpdateProfile(SocialProfileUpdateType.CommunityState, accId, null, sendState: response.state, logoutAt: response.logout_at);
          _ShowToastCommunityState(accId, response.state);
        }
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    private void _ChangeProfile(string receiveMessage)
    {
      try
      {
        SignalProfileChangeResponseModel response = JsonUtility.ToObj<SignalProfileChangeResponseModel>(receiveMessage);
        _UpdateProfile(SocialProfileUpdateType.Profile, response.simpleAccount.acc_id, sendAccount: response.simpleAccount);
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    private void _NotifyFriendOperation(string receiveMessage)
    {
      try
      {
        SignalFriendOperationResponseModel operation = JsonUtility.ToObj<SignalFriendOperationResponseModel>(receiveMessage);
        switch (operation.operation_type)
        {
          case SignalFriendOperationType.Request:
            _SetFriendItem(FriendType.Pending, operation.simpleAccount);
            _SendUpdateFriendList(FriendType.Pending);
            _ShowToastFriendReceiveRequest(operation);
            SendIpcSocialBadge();
            break;
          case SignalFriendOperationType.Accept:
            _SetFriendItem(FriendType.Friend, operation.simpleAccount);
            // Accept turns the Requests entry into a Friend entry with the same acc_id, so both
            // lists are sent again.
            _SendUpdateFriendList(FriendType.Requests);
            _SendUpdateFriendList(FriendType.Friend);
            _ShowToastFriendReceiveAccept(operation);
            break;
          case SignalFriendOperationType.Reject:
            _DeleteFriendItem(operation.simpleAccount.acc_id, FriendType.Requests);
            _SendUpdateFriendList(FriendType.Requests);
            break;
          case SignalFriendOperationType.ReqCancel:
            _DeleteFriendItem(operation.simpleAccount.acc_id, FriendType.Pending);
            _SendUpdateFriendList(FriendType.Pending);
            SendIpcSocialBadge();
            break;
          case SignalFriendOperationType.FriRelease:
            FriendDelete(operation.simpleAccount.acc_id);
            SendIpcSocialBadge();
            break;
        }
        // The system message is handled after every friend operation. A null message returns early
        // in SetSystemMessageInfo.
        SetSystemMessageInfo(operation.bandana_system_message, true);
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    private void _ChangeGamePlayState(string receiveMessage)
    {
      try
      {
        ToClientGameProgressModel progress = JsonUtility.ToObj<ToClientGameProgressModel>(receiveMessage);
        if (progress.acc_id == _accId && progress.account_content != null)
        {
          _userSettingDataHelper.SetAccountContent(progress.account_content);
          SendAccountContentList model = new SendAccountContentList()
          {
            account_content_list = _userSettingDataHelper.GetAccountContentDispList(null, true)
          };
          BrowserWindow mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
          if (mainWindow != null)
          {
            Electron.IpcMain.Send(mainWindow, "update_account_content_list", JsonUtility.ToJson(model));
          }
        }
        _UpdateProfile(SocialProfileUpdateType.ProgressMessage, progress.acc_id, null, sendMessageInfo: progress.messageInfo);
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    private void _NotifyAchievement(string receiveMessage)
    {
      try
      {
        ToSignalSvAchievementRequestModel model = JsonUtility.ToObj<ToSignalSvAchievementRequestModel>(receiveMessage);
        AccountAchievementInfo achievement = _userSettingDataHelper.GetAchievementInfo();
        achievement.level = model.to_level;
        achievement.point = model.to_point;
        achievement.coin = model.to_coin;
        achievement.platinum = model.platinum;
        achievement.gold = model.gold;
        achievement.silver = model.silver;
        achievement.bronze = model.bronze;

        // Each entry adds exactly one trophy to its game's count. SingleOrDefault throws if two
        // stored contents share a content_unique_id, and the catch logs it.
        foreach (ToSignalSvAchievementRequestModel.ContentInfo item in model.contents)
        {
          AccountAchievementInfo.ContentInfo content = achievement.contents
                    .SingleOrDefault(n => n.content_unique_id == item.content_unique_id);
          if (content == null)
          {
            content = new AccountAchievementInfo.ContentInfo()
            {
              content_unique_id = item.content_unique_id,
              icon_url = item.game_icon_url,
              name = item.game_name
            };
            achievement.contents.Add(content);
          }
          content.point = item.to_point;
          switch (item.trophy_type)
          {
            case TrophyType.bronze:
              content.bronze++;
              break;
            case TrophyType.silver:
              content.silver++;
              break;
            case TrophyType.gold:
              content.gold++;
              break;
            case TrophyType.platinum:
              content.platinum++;
              break;
          }
          content.update_date = item.complete_date;
        }

        _userSettingDataHelper.SetAchievementInfo(achievement);
        string achievementJson = JsonUtility.SerializeToString(achievement);
        BrowserWindow mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
        if (mainWindow != null)
        {
          Electron.IpcMain.Send(mainWindow, "update_achievement", achievementJson);

          Dictionary<string, string> localize = new Dictionary<string, string>();
          List<string> localizeKeys = new List<string>()
          {
            "l_achievement_achieved",
            "l_achievement_normal",
            "l_achievement_rare",
            "l_achievement_hyper_rare",
            "l_achievement_super_rare"
          };
          foreach (string key in localizeKeys)
          {
            localize.Add(key, _localizer[key]);
          }
          AchievementContentModel contentModel = new AchievementContentModel()
          {
            contents = model.contents,
            localize = localize
          };
          string contentJson = JsonUtility.SerializeToString(contentModel);
          Electron.IpcMain.Send(mainWindow, "update_achievement_content", contentJson);
        }

        _ShowToastAcievement(receiveMessage);
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    public void SetFriendFavorite(string friendAccId, bool isFavorite)
    {
      _UpdateProfile(SocialProfileUpdateType.IsFavorite, friendAccId, null, isFavorite: isFavorite);
    }

    private void _UpdateProfile(
      SocialProfileUpdateType type,
      string accId,
      SimpleAccount sendAccount,
      ProgressMessageInfo sendMessageInfo = null,
      CommunityState? sendState = null,
      string logoutAt = null,
      bool? isFavorite = null)
    {
      try
      {
        SimpleAccount sendTarget = null;
        bool hasFriend = false;
        bool hasGroup = false;
        bool hasMessage = false;
        // One accId can sit in the friend list, the active message list and several group member
        // lists. Each copy is updated on its own. The first copy found becomes the account sent to
        // the window.
        SocialSimpleAccount friend = _GetSocialSimpleAccount(accId);
        if (friend != null)
        {
          switch (type)
          {
            case SocialProfileUpdateType.Profile:
              friend.account = sendAccount;
              break;
            case SocialProfileUpdateType.ProgressMessage:
              friend.account.progress_message = sendMessageInfo;
              break;
            case SocialProfileUpdateType.CommunityState:
              // sendState, isFavorite and the other optional values are only given for their own
              // update type. Reading .Value on an absent one throws, and the catch below logs it.
              friend.account.community_state = sendState.Value;
              friend.account.logout_at = logoutAt;
              break;
            case SocialProfileUpdateType.IsFavorite:
              friend.account.is_favorite = isFavorite.Value;
              break;
          }
          _SetEmplayProgressMessageInfo(friend.account);

          // For a friend, a favorite or login-state change can move them in the sorted friend
          // list, so the whole list is sent again, with the online count. Every other case sends
          // only this account through update_friend_profile, and only then is has_friend true.
          if (friend.friendType == FriendType.Friend && (type == SocialProfileUpdateType.IsFavorite || type == SocialProfileUpdateType.CommunityState))
          {
            _SendUpdateFriendList(FriendType.Friend);
            _SendUpdateActiveFriend();
          }
          else
          {
            sendTarget = friend.account;
            hasFriend = true;
            _SendUpdateActiveFriend();
          }
        }

        _logger.LogDebug($"[UPDATE PROFILE] accId => {accId} hasFriend => {hasFriend}");

        SocialMessageDispAccount message = _GetActiveMessageUser(accId);
        if (message != null)
        {
          switch (type)
          {
            case SocialProfileUpdateType.Profile:
              message.account = sendAccount;
              break;
            case SocialProfileUpdateType.ProgressMessage:
              message.account.progress_message = sendMessageInfo;
              break;
            case SocialProfileUpdateType.CommunityState:
              message.account.community_state = sendState.Value;
              message.account.logout_at = logoutAt;
              break;
            case SocialProfileUpdateType.IsFavorite:
              message.account.is_favorite = isFavorite.Value;
              break;
          }
          _SetEmplayProgressMessageInfo(message.account);

          if (sendTarget == null)
          {
            sendTarget = message.account;
          }
          hasMessage = true;
        }
        _logger.LogDebug($"[UPDATE PROFILE] accId => {accId} hasMessage => {hasMessage}");
        // Every group is checked because one account can be a member of many groups.
        foreach (SocialGroupInfo groupInfo in _groupList)
        {
          GroupMember member = groupInfo.info.member_list
                .Where(m => m.account.acc_id == accId)
                .FirstOrDefault();
          if (member != null)
          {
            switch (type)
            {
              case SocialProfileUpdateType.Profile:
                member.account = sendAccount;
                break;
              case SocialProfileUpdateType.ProgressMessage:
                member.account.progress_message = sendMessageInfo;
                break;
              case SocialProfileUpdateType.CommunityState:
                member.account.community_state = sendState.Value;
                member.account.logout_at = logoutAt;
                break;
              case SocialProfileUpdateType.IsFavorite:
                member.account.is_favorite = isFavorite.Value;
                break;
            }
            _SetEmplayProgressMessageInfo(member.account);

            if (sendTarget == null)
            {
              sendTarget = member.account;
            }
            hasGroup = true;
          }
        }
        _logger.LogDebug($"[UPDATE PROFILE] accId => {accId} hasGroup => {hasGroup}");
        // Nothing is sent when the account is in none of the lists.
        if (sendTarget != null)
        {
          _SendUpdateProfile(sendTarget, hasFriend, hasMessage, hasGroup);
        }
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    private void _SendUpdateProfile(SimpleAccount account, bool hasFriend, bool hasMessage, bool hasGroup)
    {
      UpdateFriendProfileModel model = new UpdateFriendProfileModel()
      {
        account = account,
        has_friend = hasFriend,
        has_group = hasGroup,
        has_message = hasMessage
      };
      _SendIpcSocial("update_friend_profile", JsonUtility.ToJson(model));
    }

    private void _ErrorOutPut(string errorTitle, Exception e)
    {
      _logger.LogError("[" + errorTitle + " Error] => " + e.Message);
      _logger.LogError(e.StackTrace);
    }

    private void _SendUpdateFriendList(FriendType friendType)
    {
      AccountListModel model = new AccountListModel
      {
        friend_type = friendType,
        accounts = GetFriendList(friendType)
      };
      string message = JsonUtility.SerializeToString(model);
      _SendIpcSocial("update_friend_list", message);
    }

    private bool _SendIpcSocial(string channel, string msg)
    {
      // With IPC turned off or the social window closed, the message is dropped and false is
      // returned. State changes made before the call still hold.
      if (!_enableSocialIpc)
      {
        return false;
      }
      BrowserWindow window = _windowControlHelper.GetWindow(WindowType.Social);
      if (window == null)
      {
        return false;
      }
      Electron.IpcMain.Send(window, channel, msg);
      return true;
    }

    public void SetFriendDataComplete(bool state)
    {
      _isFriendDataComplete = state;
    }
    public bool IsFriendDataComplete()
    {
      return _isFriendDataComplete;
    }

    public List<string> GetFilterResultAccId(FriendType friendType, string searchWord)
    {
      List<SimpleAccount> list = GetFilterResult(friendType, searchWord);
      if (list.Count > 0)
      {
        // An empty result returns null, not an empty list.
        return list.Select(x => x.acc_id).ToList();
      }
      else
      {
        return null;
      }
    }

    private void _DeleteFriendItem(string accId)
    {
      _friendAccountList.RemoveAll(x => x.account.acc_id == accId);
    }

    private void _DeleteFriendItem(string accId, FriendType friendType)
    {
      _friendAccountList.RemoveAll(x => x.account.acc_id == accId && x.friendType == friendType);
    }

    private void _SetFriendItem(FriendType friendType, SimpleAccount item)
    {
      _SetEmplayProgressMessageInfo(item);
      SocialSimpleAccount friend = _friendAccountList
                                  .Where(x => x.account.acc_id == item.acc_id)
                                  .FirstOrDefault();
      // There is one entry per acc_id. A type change, such as Pending to Friend, overwrites the
      // existing entry.
      if (friend == null)
      {
        _friendAccountList.Add(new SocialSimpleAccount()
        {
          friendType = friendType,
          account = item
        });
      }
      else
      {
        friend.friendType = friendType;
        friend.account = item;
      }
    }

    private void _SetEmplayProgressMessageInfo(SimpleAccount item)
    {
      if (item.progress_message == null) item.progress_message = new ProgressMessageInfo();
      // A game cuid is kept only while its content info is known. Otherwise, and whenever cuid is
      // empty, the message becomes the localized text for the account's community state.
      if (!string.IsNullOrWhiteSpace(item.progress_message.cuid))
      {
        var contentInfo = _userSettingDataHelper.GetContentInfo(item.progress_message.cuid);
        if (contentInfo == null)
        {
          item.progress_message.cuid = null;
          item.progress_message.message = _localizer["I_community_state_" + item.community_state.ToString()];
        }
      }
      else
      {
        item.progress_message.message = _localizer["I_community_state_" + item.community_state.ToString()];
      }
    }

    public void SetFriendList(FriendType friendType, List<SimpleAccount> list)
    {
      // Only entries of this friend type are cleared. _SetFriendItem matches by acc_id across all
      // types, so an account listed under another type is moved to this one, not duplicated.
      int removeCount = _friendAccountList.RemoveAll(item => item.friendType == friendType);
      foreach (SimpleAccount item in list)
      {
        _SetEmplayProgressMessageInfo(item);
        _SetFriendItem(friendType, item);
      }

      if (friendType == FriendType.Friend)
      {
        _SendUpdateActiveFriend();
      }
    }

    private void _SendUpdateActiveFriend()
    {
      int activeUserNum = _friendAccountList
                  .Where(x => x.friendType == FriendType.Friend
                                && x.account.community_state == CommunityState.Online)
                  .Count();

      // activeFriendNum starts at -1 after ClearSocialData, so the first call always sends, even
      // when no friend is online. After that, a count goes out only when the number of online
      // friends has changed.
      if (activeFriendNum == activeUserNum) return;

      BrowserWindow mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
      if (mainWindow != null)
      {
        Electron.IpcMain.Send(mainWindow, "update_active_friend_num", activeUserNum.ToString());
      }
      // The count is recorded even when there is no main window. That count is then not sent again
      // until it changes.
      activeFriendNum = activeUserNum;
    }

    public SocialSimpleAccount _GetSocialSimpleAccount(string accId)
    {
      return _friendAccountList
              .Where(x => x.account.acc_id == accId)
              .FirstOrDefault();
    }
    public SimpleAccount GetFriendByAccId(FriendType friendType, string accId)
    {
      return _friendAccountList
              .Where(x => x.friendType == friendType && x.account.acc_id == accId)
              .Select(x => x.account)
              .FirstOrDefault();
    }
    public List<SimpleAccount> GetFilterResult(FriendType friendType, string searchWord)
    {
      // Contains is ordinal and case-sensitive here. A null name throws.
      List<SimpleAccount> result = _friendAccountList
                  .Where(x => x.friendType == friendType && x.account.name.Contains(searchWord))
                  .Select(x => x.account)
                  .ToList();
      return _SortList(result);
    }
    public List<SimpleAccount> GetFriendList(FriendType friendType)
    {
      List<SimpleAccount> result = _friendAccountList
                  .Where(x => x.friendType == friendType)
                  .Select(x => x.account)
                  .ToList();
      
      return _SortList(result);
    }
    private List<SimpleAccount> _SortList(List<SimpleAccount> list)
    {
      if (list == null) return null;

      // Favorites come first, then online, then Leave, then everyone else. Within each group,
      // accounts are ordered by name.
      IOrderedEnumerable<SimpleAccount> orderd = list
                .OrderByDescending(x => x.is_favorite)
                .ThenByDescending(x => x.community_state == CommunityState.Online)
                .ThenByDescending(x => x.community_state == CommunityState.Leave)
                .ThenBy(x => x.name);
      if (orderd == null) return null;
      return orderd.ToList();
    }
    public FriendType? GetFriendType(string accId)
    {
      SocialSimpleAccount friend = _friendAccountList
                    .Where(x => x.account.acc_id == accId)
                    .FirstOrDefault();
      if (friend == null) return null;
      return friend.friendType;
    }
    public void FriendDelete(string friendAccId)
    {
      _DeleteFriendItem(friendAccId, FriendType.Friend);
      DeleteActiveMessageUserList(friendAccId);
      _SendIpcSocial("delete_friend", friendAccId);
      _SendUpdateActiveFriend();
    }

    private void _ShowToastCommunityState(string accId, CommunityState communityState)
    {
      // The user's own login state changes never raise a toast.
      if (accId == _accId) return;
      SimpleAccount account = GetFriendByAccId(FriendType.Friend, accId);
      // Only friends coming online raise a toast. Going away or offline does not.
      if (account != null && communityState == CommunityState.Online)
      {
        string body = _localizer["l_social_toast_online_body", account.name];
        _windowControlHelper.ReserveToast(new ToasterModel()
        {
          action_type = ToastActionType.SendSocial,
          title = _localizer["l_social_toast_online_title"],
          body = body.ReplaceToRawNewLine(),
          icon = account.avatar_url,
          id = 0,
          send_param = "1",
          toast_type = ToastType.Social,
          toast_key = ToastKey.FriendLogin
        });
      }
    }

    private void _ShowToastFriendReceiveRequest(SignalFriendOperationResponseModel operation)
    {
      SocialSimpleAccount friend = _GetSocialSimpleAccount(operation.simpleAccount.acc_id);
      if (friend != null)
      {
        string body = _localizer["l_social_toast_friend_req_body", friend.account.name];
        _windowControlHelper.ReserveToast(new ToasterModel()
        {
          action_type = ToastActionType.SendSocial,
          title = _localizer["l_social_toast_friend_req_title"],
          body = body.ReplaceToRawNewLine(),
          icon = friend.account.avatar_url,
          id = 0,
          send_param = "1",
          toast_type = ToastType.Social,
          toast_key = ToastKey.FriendRequest
        });
      }
    }
    private void _ShowToastFriendReceiveAccept(SignalFriendOperationResponseModel operation)
    {
      SocialSimpleAccount friend = _GetSocialSimpleAccount(operation.simpleAccount.acc_id);
      if (friend != null)
      {
        string body = _localizer["l_social_toast_friend_accept_body", friend.account.name];
        _windowControlHelper.ReserveToast(new ToasterModel()
        {
          action_type = ToastActionType.SendSocial,
          title = _localizer["l_social_toast_friend_accept_title"],
          body = body.ReplaceToRawNewLine(),
          icon = friend.account.avatar_url,
          id = 0,
          send_param = "1",
          toast_type = ToastType.Social,
          toast_key = ToastKey.FriendRequest
        });
      }
    }
    private void _ShowToastGroupReceiveInvite(SignalGroupNotifyOperationModel operation)
    {
      string body = _localizer["l_social_toast_group_body", operation.group_info.name];
      _windowControlHelper.ReserveToast(new ToasterModel()
      {
        action_type = ToastActionType.SendSocial,
        title = _localizer["l_social_toast_group_title"],
        body = body.ReplaceToRawNewLine(),
        icon = operation.group_info.icon_url,
        id = 0,
        send_param = "1",
        toast_type = ToastType.Social,
        toast_key = ToastKey.GroupInvitation
      });
    }
    private void _ShowToastReceiveMessage(MessageInfo message)
    {
      if (message != null)
      {
        string title = "";

        if (message.chat_type == ChatType.Private)
        {
          title = _localizer["l_social_toast_message_title", message.name];
        }
        else if (message.chat_type == ChatType.Group)
        {
          GroupInfo result = GetGroupInfo(message.target_id);
          // A message for a group not held locally gets no toast.
          if (result == null) return;
          title = _localizer["l_social_toast_group_message_title", result.name, message.name];
        }
        else if (message.chat_type == ChatType.System)
        {
          title = _localizer["l_bot_information"];
        }
        else
        {
          return;
        }
        string body = message.message;
        if (message.message_type == MessageType.Image)
        {
          body = _localizer["l_social_toast_image_message_body"];
        }

        _windowControlHelper.ReserveToast(new ToasterModel()
        {
          action_type = ToastActionType.SendSocial,
          title = title,
          body = body,
          icon = message.icon_url,
          id = 0,
          send_param = "1",
          toast_type = ToastType.Social,
          toast_key = ToastKey.ChatMessage
        });
      }
    }
    private void _ShowToastAcievement(string message)
    {
      _logger.LogDebug("_ShowToastAcievement");
      try
      {
        ToSignalSvAchievementRequestModel model = JsonUtility.ToObj<ToSignalSvAchievementRequestModel>(message);

        List<Task<LauncherActionResponseModel>> taskList = new List<Task<LauncherActionResponseModel>>();

        foreach (var content in model.contents)
        {
          _windowControlHelper.ReserveToast(new ToasterModel()
          {
            action_type = ToastActionType.SendSocial,
            title = _localizer["l_toast_performance_achievement"],
            body = content.name,
            icon = content.game_icon_url,
            id = 0,
            send_param = "1",
            toast_type = ToastType.Social,
            toast_key = ToastKey.PerformanceAchievement
          });
        }

        // A level-up toast appears only when the level actually rose.
        if (model.from_level < model.to_level)
        {
          _windowControlHelper.ReserveToast(new ToasterModel()
          {
            action_type = ToastActionType.SendSocial,
            title = _localizer["l_toast_levelup_title"],
            body = _localizer["l_toast_levelup_body", model.to_level],
            icon = "",
            id = 0,
            send_param = "1",
            toast_type = ToastType.Social,
            toast_key = ToastKey.PerformanceAchievement
          });
        }

        // The toasts above are reserved synchronously. The list stays empty.
        Task.WhenAll(taskList);
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }

    public ProgressMessageInfoDisp GetCommunityStateProgressMessageInfoDisp(CommunityState state)
    {
      ProgressMessageInfoDisp disp = new ProgressMessageInfoDisp();
      disp.message = _localizer["I_community_state_" + state.ToString()];
      switch (state)
      {
        case CommunityState.Online:
          disp.icon_url = "/img/chat/chat_iconOnline.png";
          break;
        case CommunityState.Offline:
          disp.icon_url = "/img/chat/chat_iconLogout.png";
          break;
        case CommunityState.Leave:
          disp.icon_url = "/img/chat/chat_iconAbsent.png";
          break;
        default:
          disp.icon_url = "";
          break;
      }
      return disp;
    }

    public void SendIpcSocialBadge()
    {
      bool newBadge = false;

      // The badge is on when any private or group chat has unread messages, or when a friend
      // request or group invite is pending. Unread counts of pending groups are not included.
      int unReadNumPrivate = _activeMessageUserList.Where(x => x.unread_num > 0).Select(x => x.unread_num).Sum();
      int unReadNumGroup = _groupList.Where(x => !x.isPending && x.info.un_read_num > 0).Select(x => x.info.un_read_num).Sum();
      int friendPendingNum = _friendAccountList.Where(x => x.friendType == FriendType.Pending).Count();
      int groupPendingNum = _groupList.Where(x => x.isPending).Count();

      _logger.LogDebug($"[SendIpcSocialBadge] activeUserNum={unReadNumPrivate}, groupNum={unReadNumGroup}, friendPendingNum={friendPendingNum}, groupPendingNum={groupPendingNum}");

      newBadge = (unReadNumPrivate + unReadNumGroup + friendPendingNum + groupPendingNum) > 0;

      BrowserWindow window = _windowControlHelper.GetWindow(WindowType.Main);
      if (window != null)
      {
        Electron.IpcMain.Send(window, "shop_social_badge", newBadge ? "true" : "false");
      }
    }

    public void SetEnableSocialIpc(bool enabled)
    {
      _enableSocialIpc = enabled;
    }

    public bool IsEnableSocialIpc()
    {
      return _enableSocialIpc;
    }

    private void _NotifyGroupOperation(string receiveMessage)
    {
      try
      {
        SignalGroupNotifyOperationModel operation =
          JsonUtility.ToObj<SignalGroupNotifyOperationModel>(receiveMessage);

        switch (operation.operation_type)
        {
          case SignalGroupOperationType.Invite:
            {
              SetGroupInfo(operation.group_info, true);
              SendUpdateGroupInfo(operation.group_info.group_id, true, true);
              _ShowToastGroupReceiveInvite(operation);
              break;
            }
          case SignalGroupOperationType.Accept:
          case SignalGroupOperationType.Reject:
          case SignalGroupOperationType.Withdraw:
          case SignalGroupOperationType.ChangeLeaders:
          case SignalGroupOperationType.ChangeSetting:
            {
              SocialGroupInfo result = _GetSocialGroupInfo(operation.group_info.group_id);
              // Notices for groups not held locally are logged and skipped.
              if (result == null)
              {
                _logger.LogDebug("[NotifyGroupOperation] target none : group_id => " + operation.group_info.group_id + " operation => " + operation.operation_type.ToString());
                break;
              }
              else
              {
                SetGroupInfo(operation.group_info, result.isPending);
                if (SignalGroupOperationType.ChangeSetting == operation.operation_type)
                {
                  // A settings change can alter a group's name or icon, so the whole list is
                  // resent, not just the group.
                  _SendUpdateGroupList(result.isPending);
                }
                else
                {
                  SendUpdateGroupInfo(operation.group_info.group_id, false, result.isPending);
                }
              }
              break;
            }
          case SignalGroupOperationType.DeleteMember:
            {
              SocialGroupInfo result = _GetSocialGroupInfo(operation.group_info.group_id);
              string myAccId = _userSettingDataHelper.GetAccId();

              // If the user's account is still in the member list, someone else was removed and
              // the group is refreshed. Otherwise the user was removed, and the group is dropped
              // from both the joined and pending lists.
              bool isMember = operation.group_info.member_list.Where(x => x.account.acc_id == myAccId).FirstOrDefault() != null;
              if (isMember)
              {
                if (result != null)
                {
                  SetGroupInfo(operation.group_info, result.isPending);
                  SendUpdateGroupInfo(operation.group_info.group_id, false, result.isPending);
                }
                else
                {
                  _logger.LogDebug("[NotifyGroupOperation] target none : group_id => " + operation.group_info.group_id + " operation => " + operation.operation_type.ToString());
                }
              }
              else
              {
                GroupDelete(operation.group_info.group_id);
              }
              break;
            }
          case SignalGroupOperationType.DeleteGroup:
            {
              GroupDelete(operation.group_info.group_id);
              break;
            }
        }

        // The system message and badge are updated after every group operation, including ones
        // that found no local group.
        SetSystemMessageInfo(operation.bandana_system_message, true);
        SendIpcSocialBadge();
      }
      catch (Exception e)
      {
        _ErrorOutPut("general - " + MethodBase.GetCurrentMethod().Name, e);
      }
    }
    private void _SetMemberEmplayProgressMessageInfo(GroupInfo info)
    {
      foreach (GroupMember member in info.member_list)
      {
        _SetEmplayProgressMessageInfo(member.account);
      }
    }
    public void SetGroupList(List<GroupInfo> list, bool isPending = false)
    {
      // Only groups with the same pending flag are replaced. Invitations and joined groups are
      // loaded separately.
      _groupList.RemoveAll(item => item.isPending == isPending);
      foreach (GroupInfo item in list)
      {
        _SetMemberEmplayProgressMessageInfo(item);
        _groupList.Add(new SocialGroupInfo()
        {
          isPending = isPending,
          info = item
        });
      }
    }
    public List<GroupInfo> GetGroupList(bool isPending = false)
    {
      return _groupList?
                .Where(x => x.isPending == isPending)
                .Select(x => x.info)
                .OrderByDescending(x => x.last_message_at)
                .ThenBy(x => x.name)
                .ToList();
    }
    public GroupInfo GetGroupInfo(string groupId, bool? isPending = null)
    {
      if (_groupList == null || _groupList.Count == 0) return null;
      if (!isPending.HasValue)
      {
        return _groupList
                .Where(x => x.info.group_id == groupId)
                .Select(x => x.info)
                .FirstOrDefault();
      }
      else
      {
        return _groupList
                .Where(x => x.info.group_id == groupId && x.isPending == isPending.Value)
                .Select(x => x.info)
                .FirstOrDefault();
      }
    }
    private SocialGroupInfo _GetSocialGroupInfo(string groupId, bool? isPending = null)
    {
      if (_groupList == null || _groupList.Count == 0) return null;
      if (!isPending.HasValue)
      {
        return _groupList.Where(x => x.info.group_id == groupId).FirstOrDefault();
      }
      else
      {
        return _groupList
                .Where(x => x.info.group_id == groupId && x.isPending == isPending.Value)
                .FirstOrDefault();
      }
    }
    public void SetGroupInfo(GroupInfo item, bool isPending = false)
    {
      // The lookup ignores the pending flag, so each group_id has at most one entry. Its flag is
      // overwritten by the one passed in.
      SocialGroupInfo socialInfo = _groupList.Where(x => x.info.group_id == item.group_id).FirstOrDefault();

      _SetMemberEmplayProgressMessageInfo(item);
      if (socialInfo == null)
      {
        _groupList.Add(new SocialGroupInfo()
        {
          isPending = isPending,
          info = item
        });
      }
      else
      {
        socialInfo.isPending = isPending;
        socialInfo.info = item;
      }
    }
    public void GroupInvitation(string groupId, GroupInvitationResponseType res, GroupInfo info = null)
    {

      if (GroupInvitationResponseType.Accept == res)
      {
        SocialGroupInfo result = _GetSocialGroupInfo(groupId, true);
        result.isPending = false;
        result.info = info;
        SendUpdateGroupInfo(groupId, true);
      }
      else
      {
        _DeleteGroupItem(groupId, true);
        SendDeleteGroupInfo(groupId, true);
      }
    }
    public void GroupDelete(string groupId, bool onlyNoPending = false)
    {
      // With onlyNoPending, the pending invitation for the group is kept.
      if (onlyNoPending)
      {
        _DeleteGroupItem(groupId, false);
        SendDeleteGroupInfo(groupId, false);
      }
      else
      {
        _DeleteGroupItem(groupId, false);
        _DeleteGroupItem(groupId, true);
        SendDeleteGroupInfo(groupId, null);
      }
    }
    public void GroupWithDraw(string groupId)
    {
      _DeleteGroupItem(groupId, false);
      SendDeleteGroupInfo(groupId, false);
    }

    private void _DeleteGroupItem(string groupId, bool isPending = false)
    {
      _groupList.RemoveAll(x => x.info.group_id == groupId && x.isPending == isPending);
    }

    private void _SendUpdateGroupList(bool isPending = false)
    {
      GroupListModel model = new GroupListModel
      {
        is_pending = isPending,
        groups = GetGroupList(isPending)
      };
      string message = JsonUtility.SerializeToString(model);
      _SendIpcSocial("update_group_list", message);
    }

    public void SendUpdateGroupInfo(string groupId, bool newAdd, bool isPending = false)
    {
      UpdateGroupModel model = new UpdateGroupModel
      {
        is_pending = isPending,
        new_add = newAdd,
        info = GetGroupInfo(groupId, isPending)
      };
      string message = JsonUtility.SerializeToString(model);
      _SendIpcSocial("update_group", message);
    }


    public void SendDeleteGroupInfo(string groupId, bool? isPending = false)
    {
      DeleteGroupModel model = new DeleteGroupModel
      {
        is_pending = isPending,
        group_id = groupId
      };
      string message = JsonUtility.SerializeToString(model);
      _SendIpcSocial("delete_group", message);
    }
  }
}
