/*
 * Runs the launcher's social window: Index renders the page and registers UI event handlers for
 * friends, groups and chat, and Profile renders one account's profile through a view component.
 * Each handler checks its argument and often a cached entry in the social data helper, may ask for
 * confirmation in a dialog, then calls a private API method. These methods post to a server
 * endpoint through the protocol requester and write the result into the social or user-setting
 * caches. On success they broadcast an operation to other clients over the signal hub and report
 * back to the page over IPC, mostly through the social_action_result channel. API errors first go
 * through CommonCheckApiExceptionAsync; when it says processing cannot continue, the method stops
 * without any message, and otherwise it shows or sends a localized error. Both helpers act as
 * shared state: the user's account ID, friend lists, groups, messages and the displayed chat are
 * read back from them between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;

using ElectronNET.API;
using ElectronNET.API.Entities;
using ElectronNET.API.Extensions;

using Lanrafen.Commons;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Client;
using Lanrafen.Launcher;
using Lanrafen.Launcher.ViewModels;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Libraries.Define;
using Lanrafen.Launcher.Libraries.Helper;

namespace Launcher.Controllers
{
    /// <summary>
    /// Its base class supplies the helpers used without declaration here (_userSettingDataHelper,
    /// _socialDataHelper, _windowControlHelper, _protocolRequester, _localizer, _appHelper), along
    /// with OnUiEvent, CommonCheckApiExceptionAsync, GetErrorMsg, OutputErrorException and
    /// _default_error_prefix, which every handler and API method below relies on.
    /// </summary>
    public class SocialController : LanrafenController<SocialController>
    {
        /// <summary>
        /// Signal hub sender for all outgoing broadcasts: chat sends and deletes, group operations
        /// and friend operations all call its Send with HubType.general, the user's account ID and
        /// a JSON payload.
        /// </summary>
        private ISignalControlHelper _signal;

        /// <summary>
        /// Most dependencies go to the base constructor; only the signal helper is kept as a field
        /// of this class.
        /// </summary>
        public SocialController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wcHelper, IProtocolRequester pReq, ILogger<SocialController> logger, IBridgeServiceCommunicator pipe, ISignalControlHelper signal, ISocialDataHelper social, IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, pReq, pipe, logger, social, appHelper)
        {
            _logger = logger;
            _signal = signal;
        }

        /// <summary>
        /// ソーシャル画面表示
        /// </summary>
        public async Task<IActionResult> Index(string room_id = "")
        {
            ViewBag.HostUrl = "http://localhost:" + BridgeSettings.WebPort;
            // When the query has no room_id, the default empty string is passed to the view
            // instead.
            ViewBag.RoomId = room_id;

            // All three binders run on every Index request, before the page is returned, and
            // register handlers by event name in the order friend, group, chat.
            ElectronEventBind();
            ElectronEventBindGroup();
            ElectronEventBindChat();

            // GetIconList also writes the avatar list into the user settings; it returns null when
            // the request fails, when the common check stops processing, or when any other
            // exception is caught.
            var iconList = await GetIconList();
            // The view model always receives a list, so a failed icon fetch gives the view an
            // empty list rather than null.
            if (iconList == null)
            {
                iconList = new List<GetUserAvatarListResponseModel.AvatarInfo>();
            }

            // Account data and community state are read from the user-setting cache as last
            // stored; Index makes no account request, unlike Profile, which refreshes the cache
            // first.
            var model = new SocialModel
            {
                useHeader = false,
                account_data = _userSettingDataHelper.GetAccountData(),
                state = _userSettingDataHelper.GetCommunityState(),
                imageUploadUrl = _socialDataHelper.GetUploadImageUrl(),
                useContainer = false,
                iconList = iconList,
                messageUserLimit = SocailDefine.ChatActiveUserGetLimit,
                requiredChatTermsAgree = _userSettingDataHelper.GetRequiredChatTermsAgree()
            };
            return View(model);
        }

        /// <summary>
        /// プロフィール表示
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Profile(string accId)
        {
            // Both branches fill the same model fields; the only difference is whether the data
            // comes from the refreshed own account or from a friend_info request for another
            // account.
            var model = new GetProfileModel();
            // A null, empty or whitespace accId selects the user's own profile, so the page can
            // open its own profile without knowing its account ID.
            if (string.IsNullOrWhiteSpace(accId))
            {
                // 自分のプロフィール
                await _GetMyAccountData();
                // _GetMyAccountData refreshes the cache before it is read here; when that request
                // fails it only logs or shows a dialog, so the previously cached account is used
                // for the profile.
                var account = _userSettingDataHelper.GetAccountData();
                // Only five fields are copied into a new BaseAccount for the view, the same five
                // as in the other-user branch.
                model.account = new BaseAccount
                {
                    acc_id = account.acc_id,
                    name = account.name,
                    source_url = account.source_url,
                    comment = account.comment,
                    logout_at = account.logout_at
                };
                // The own profile has no friend relation, so friendType stays null and isFavorite
                // keeps its default.
                model.isMyProfile = true;
                model.friendType = null;
                model.communityState = _userSettingDataHelper.GetCommunityState();
                // The own profile passes null and true to both display helpers, where the
                // other-user branch passes the response's list and message with false.
                model.account_content_list = _userSettingDataHelper.GetAccountContentDispList(null, true);
                var progressMessage = _userSettingDataHelper.GetProgressMessageInfoDisp(null, true);
                // When no progress message is available, one derived from the community state is
                // used instead; the other branch uses the same fallback.
                if (progressMessage == null)
                {
                    progressMessage = _socialDataHelper.GetCommunityStateProgressMessageInfoDisp(model.communityState);
                }
                model.progress_message = progressMessage;
            }
            else
            {
                // 他ユーザーのプロフィール
                var response = await _GetFriendAccountData(accId);
                // Without the account's data there is no profile to build.
                if (response == null)
                {
                    // A 400 result is returned whenever the lookup gave null: a common API error,
                    // any other API error (which already showed a debug dialog) or a caught
                    // exception.
                    return BadRequest();
                }
                // Same five-field copy as the own-profile branch, taken here from the friend_info
                // response.
                model.account = new BaseAccount
                {
                    acc_id = response.account.acc_id,
                    name = response.account.name,
                    source_url = response.account.source_url,
                    comment = response.account.comment,
                    logout_at = response.account.logout_at
                };
                model.isMyProfile = false;
                // The favorite flag is set only in this branch, from the response.
                model.isFavorite = response.is_favorite;
                // The relation type comes from the local friend-list cache and not from the
                // response, so it reflects the lists as they were last fetched.
                model.friendType = _socialDataHelper.GetFriendType(accId);
                model.communityState = response.communityState;
                model.account_content_list = _userSettingDataHelper.GetAccountContentDispList(response.account_content_list, false);
                var progressMessage = _userSettingDataHelper.GetProgressMessageInfoDisp(response.progress_message, false);
                if (progressMessage == null)
                {
                    progressMessage = _socialDataHelper.GetCommunityStateProgressMessageInfoDisp(model.communityState);
                }
                model.progress_message = progressMessage;
            }
            // The model is rendered through the GetProfile view component, so the response is that
            // component's output rather than a full page with layout.
            return ViewComponent("GetProfile", model);
        }

        #region Electron Ipc

        /// <summary>
        /// Electron Ipc Event節の登録
        /// </summary>
        private void ElectronEventBindChat()
        {
            #region チャットイベント

            /// <summary>
            /// フレンドチャット開く。
            /// </summary>
            OnUiEvent("message_private_open", async (args) =>
            {
                // The page sends the friend's account ID as a plain string argument.
                var accId = (string)args;
                // フレンド最新情報取得
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Friend, accId);
                // A private chat opens only for accounts in the cached Friend list; any other ID
                // is ignored without feedback to the page.
                if (account == null)
                {
                    return;
                }
                // チャット一覧取得API
                var ret = await _GetChatMessage(new ChatGetMessagesRequestModel { chat_type = ChatType.Private, target_id = accId }, true);
                // The fetch ran with isReplace true, so the cached messages for this chat were
                // replaced by the fetched page; on failure the handler stops and the chat shown so
                // far stays as it was.
                if (!ret)
                {
                    return;
                }
                // The displayed chat is recorded only after a successful fetch; the history and
                // read handlers below build their request models from the helper with no argument
                // from the page.
                _socialDataHelper.SetDispChat(accId, ChatType.Private);
                // 表示用リスト取得
                var disp_list = _socialDataHelper.GetMessageList(accId, ChatType.Private);
                // The list goes out with MessageUpdateType.Replace; sending a message uses Last
                // and loading older history uses First.
                _socialDataHelper.SendChatList(accId, ChatType.Private, disp_list, MessageUpdateType.Replace);
            });
            /// <summary>
            /// システムチャット開く。
            /// </summary>
            OnUiEvent("message_system_open", async (args) =>
            {
                // The system chat takes no argument; its target is the fixed system account ID
                // from SocailDefine.
                var accId = SocailDefine.BANDANA_ACC_ID;
                var ret = await _GetChatMessage(new ChatGetMessagesRequestModel { chat_type = ChatType.System, target_id = accId }, true);
                if (!ret)
                {
                    return;
                }
                // Unlike a private chat there is no friend-list check, since the target is always
                // the same fixed ID.
                _socialDataHelper.SetDispChat(accId, ChatType.System);
                // 表示用リスト取得
                var disp_list = _socialDataHelper.GetMessageList(accId, ChatType.System);
                _socialDataHelper.SendChatList(accId, ChatType.System, disp_list, MessageUpdateType.Replace);
            });
            /// <summary>
            /// グループチャット開く。
            /// </summary>
            OnUiEvent("message_group_open", async (args) =>
            {
                // Group chat takes the group ID as its argument and, unlike a private chat, is not
                // checked against any cached list before the request.
                var groupId = (string)args;
                // チャット一覧取得API
                var ret = await _GetChatMessage(new ChatGetMessagesRequestModel { chat_type = ChatType.Group, target_id = groupId }, true);
                if (!ret)
                {
                    return;
                }
                _socialDataHelper.SetDispChat(groupId, ChatType.Group);
                // 表示用リスト取得
                var disp_list = _socialDataHelper.GetMessageList(groupId, ChatType.Group);
                _socialDataHelper.SendChatList(groupId, ChatType.Group, disp_list, MessageUpdateType.Replace);
            });
            /// <summary>
            /// 削除確認ダイアログ表示
            /// </summary>
            OnUiEvent("message_delete", async (args) =>
            {
                // The message ID is checked for blank input and then against the cached display
                // messages, because the dialog needs the message's icon and the delete request
                // needs its chat type and target ID.
                var messageId = (string)args;
                if (string.IsNullOrWhiteSpace(messageId))
                {
                    return;
                }
                var message = _socialDataHelper.GetMessageInfoDisp(messageId);
                if (message == null)
                {
                    return;
                }
                // The callback receives the chosen button; the delete starts only from inside it.
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_chat_message_delete"),
                    message = _localizer.GetString("c_chat_message_delete_confirm"),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = message.info.icon_url
                }, select =>
                {
                    // Any answer other than Ok, including closing the dialog, leaves the message
                    // in place.
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    // The delete runs on a thread-pool task that is not awaited, so the callback
                    // returns at once; failures are reported by _SendChatMessageDelete itself
                    // through social_action_result.
                    Task.Run(() =>
                    {
                        return _SendChatMessageDelete(message.info.chat_type, message.info.target_id, messageId);
                    });
                }, true);
            });
            /// <summary>
            /// テキストメッセージ送信
            /// </summary>
            OnUiEvent("send_message_text", async (args) =>
            {
                // args is turned into a string and parsed as JSON; when parsing gives null the
                // handler ends without any message.
                var model = JsonUtility.ToObj<ChatSendTextRequestModel>(args.ToString());
                if (model == null)
                {
                    return;
                }
                // 送信
                var message = await _SendTextMessageRequest(model);
                // IPC送信
                if (message != null)
                {
                    // A null result means the send failed or was refused, and that was already
                    // reported, so only a successful message is appended to the page, with
                    // MessageUpdateType.Last.
                    _socialDataHelper.SendIpcMessageInfo(message, MessageUpdateType.Last);
                }
            });

            /// <summary>
            /// 画像メッセージ送信
            /// </summary>
            OnUiEvent("send_message_image", async (args) =>
            {
                // This handler receives the upload's server response as JSON, not image data, and
                // finishes the send from that response.
                var json = args.ToString();
                var responseModel = JsonUtility.ToObj<ChatImageUploadResponseModel>(json);
                // The page matches this action name in social_action_result for both the success
                // and the failure of the image send.
                var actionName = "send_image_request";
                if (responseModel == null)
                {
                    return;
                }
                try
                {
                    // message_error is tested before error_code, so a chat penalty is shown as a
                    // dialog even when error_code is also set.
                    if (responseModel.message_error != SendMessageErrorCode.None)
                    {
                        string message = null;
                        // A timed penalty shows its end, parsed from penalty_date and formatted as
                        // year/month/day hour:minute; an indefinite penalty has a fixed text; any
                        // other message_error leaves the text null.
                        if (responseModel.message_error == SendMessageErrorCode.Penalty)
                        {
                            var displayDate = TimeUtility.ParseDate(responseModel.penalty_date);
                            var date = TimeUtility.FormatString(displayDate, "yyyy/MM/dd HH:mm");
                            message = _localizer.GetString("e_account_limit_chat", date);
                        }
                        else if (responseModel.message_error == SendMessageErrorCode.PenaltyIndefinitely)
                        {
                            message = _localizer.GetString("e_account_limit_chat_indefinitely");
                        }
                        await _ShowSocialErrorDialog(message);

                        // Returning here sends no social_action_result, so the page learns of a
                        // refused send only through the dialog.
                        return;
                    }
                    if (responseModel.error_code != ErrorCode.None)
                    {
                        // A server error code is rethrown as an ApiException so it goes through
                        // the same catch path as a failed request.
                        throw new ApiException(HttpStatusCode.BadRequest, responseModel.error_code);
                    }
                    // On success the order is: signal other clients, report success to the page,
                    // add the message to the cache, notify, then append it to the page.
                    _SendSignalChatMessage(responseModel.image_info);
                    _SendActionResult(actionName, true, null);
                    // 自身の送信メッセージ登録
                    var disp = _socialDataHelper.AddMessageInfo(responseModel.image_info);
                    // The notify call here uses the target and chat type from the returned
                    // image_info, not from any request model.
                    _socialDataHelper.SendNotifyMessage(responseModel.image_info.target_id, responseModel.image_info.chat_type, false);
                    _socialDataHelper.SendIpcMessageInfo(disp, MessageUpdateType.Last);
                }
                catch (ApiException e)
                {
                    // 検査回避
                    var canContinue = await CommonCheckApiExceptionAsync(e);
                    // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                    if (!canContinue)
                    {
                        return;
                    }
                    // Errors that pass the common check are sent to the page as a failed result
                    // with the text from GetErrorMsg; no dialog is shown.
                    var errorMsg = GetErrorMsg(e.Message);
                    _SendActionResult(actionName, false, null, errorMsg);

                }
                catch (Exception e)
                {
                    // Other exceptions go to OutputErrorException only; the page receives no
                    // action result for them.
                    OutputErrorException($"API(/api/chat/upload_image)", e);
                }

            });

            /// <summary>
            /// 過去ログ取得
            /// </summary>
            OnUiEvent("get_message_history", async (args) =>
            {
                // The helper builds the request for the older page, and its target, chat type and
                // older_than_time are reused below to read and send that page.
                var model = _socialDataHelper.GetMessageHistoryModel();
                // チャット一覧取得API
                var ret = await _GetChatMessage(model, false);
                // With isReplace false the fetched page is merged into the cached list; on failure
                // nothing is sent to the page.
                if (!ret)
                {
                    return;
                }
                // 表示用リスト取得
                var disp_list = _socialDataHelper.GetMessageList(model.target_id, model.chat_type, model.older_than_time);
                // This page goes out with MessageUpdateType.First, where opening a chat uses
                // Replace.
                _socialDataHelper.SendChatList(model.target_id, model.chat_type, disp_list, MessageUpdateType.First);
            });

            /// <summary>
            /// 既読フラグ更新
            /// </summary>
            OnUiEvent("update_message_read", async (args) =>
            {
                // The read model is built entirely by the helper; the page's event argument is not
                // used.
                var model = _socialDataHelper.GetMessageRegistReadModel();
                _logger.LogDebug($"[Message Read] chatType => {model.chat_type.ToString()} targetId => {model.target_id} read_time => {model.message_id}");
                // 既読更新送信
                await _SendChatRegistReadRequest(model);
            });

            /// <summary>
            /// 送信先履歴削除
            /// </summary>
            OnUiEvent("delete_active_message_user", async (args) =>
            {
                // The boolean result is not used; on success the helper drops the user from the
                // cached recipient list, and no updated list is sent to the page from here.
                var ret = await _DeleteActiveMessageUser((string)args);
                return;
            });

            /// <summary>
            /// 送信先履歴変更に伴う送信リスト変更
            /// </summary>
            OnUiEvent("show_intro", (args) =>
            {
                // Intro mode has no target, so null is recorded as the displayed chat ID.
                _socialDataHelper.SetDispChat(null, ChatType.Intro);
            });

            #endregion
        }

        /// <summary>
        /// 送信先ユーザリスト送信
        /// </summary>
        private async void _SendActiveMessageUserList()
        {
            // As an async void method the caller cannot await it; when the recipient fetch fails,
            // nothing is sent and the method just ends.
            var ret = await _GetActiveMessageUserList();
            if (!ret)
            {
                return;
            }

            // The list is read back from the cache that _GetActiveMessageUserList just filled, so
            // the IPC payload is the cached form.
            var list = _socialDataHelper.GetActiveMessageUserList();
            var model = new ActiveMessageUserList
            {
                users = list,
                systemUnRead = _socialDataHelper.GetSystemUnread()
            };
            // systemUnRead comes from the same API response, stored by SetActiveMessageUserList
            // along with the users.
            _SendSocialWindow("update_active_message_user_list", JsonUtility.ToJson(model));
        }


        /// <summary>
        /// チャットメッセージ取得API
        /// </summary>
        private async Task<bool> _GetChatMessage(ChatGetMessagesRequestModel model, bool isReplace = true)
        {
            // Returns true only when the request and the cache update both succeed; every failure
            // path ends in false after its own handling.
            string api_url = "/api/chat/get_messages";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                // The account ID is written into the caller's model object, so the request model
                // is changed in place before it is sent.
                model.acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ChatGetMessagesRequestModel, ChatGetMessagesResponseModel>(api_url, model);
                if (isReplace)
                {
                    // Both the replace and the merge paths pass the response's
                    // oldest_message_create_at together with the messages.
                    _socialDataHelper.SetMessageList(model.target_id, model.chat_type, response.messages, response.oldest_message_create_at);
                }
                else
                {
                    // 過去ログなので、ソートを間違わないように、後ろに追加
                    _socialDataHelper.SetMargeMessageList(model.target_id, model.chat_type, response.messages, response.oldest_message_create_at);
                }
                return true;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return false;
                }
                // Errors that pass the common check show a debug error dialog over the social
                // window, with the localized text for the error prefix plus the exception message.
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                // Non-API exceptions go to OutputErrorException and the method falls through to
                // return false.
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                // The end log line runs on every path, including the early return after the common
                // check.
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// 送信先ユーザリスト取得API
        /// </summary>
        private async Task<bool> _GetActiveMessageUserList()
        {
            // Same request-and-cache shape as _GetChatMessage: success stores the recipient users
            // and the system unread count, and every failure returns false.
            string api_url = "/api/chat/get_active_message_users";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            // The account ID is read before the try block, so an exception from GetAccId is not
            // handled by this method's catch clauses.
            var accId = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<ChatGetActiveMessageUsersRequestModel, ChatGetActiveMessageUsersResponseModel>(api_url,
                new ChatGetActiveMessageUsersRequestModel
                {
                    acc_id = accId
                });
                _socialDataHelper.SetActiveMessageUserList(response.message_friends, response.system_unread_num);

                return true;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// 送信先ユーザ削除API
        /// </summary>
        private async Task<bool> _DeleteActiveMessageUser(string friendAccId)
        {
            // Removes one user from the chat recipient history on the server and then from the
            // cache; the response body is not read.
            string api_url = "/api/chat/delete_active_message_user";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var accId = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<ChatDeleteActiveMessageUserRequestModel, ChatDeleteActiveMessageUserResponseModel>(api_url,
                new ChatDeleteActiveMessageUserRequestModel
                {
                    acc_id = accId,
                    friend_acc_id = friendAccId
                });
                // The cache entry is removed only after the server accepted the request, so a
                // failed call leaves the local list unchanged.
                _socialDataHelper.DeleteActiveMessageUserList(friendAccId);

                return true;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// テキストメッセージ送信API
        /// </summary>
        private async Task<MessageInfoDisp> _SendTextMessageRequest(ChatSendTextRequestModel model)
        {
            // Returns the display form of the sent message on success and null on every other
            // path; the caller appends only a non-null result to the page.
            string api_url = "/api/chat/send_textmessage";
            var actionName = "send_text_request";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                // acc_id is set on the model the page sent, replacing any value it carried.
                model.acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ChatSendTextRequestModel, ChatSendTextResponseModel>(api_url, model);

                // Same penalty handling as the image handler: a timed penalty shows its end time,
                // an indefinite one a fixed text, and the method returns null without sending an
                // action result.
                if (response.message_error != SendMessageErrorCode.None)
                {
                    string message = null;
                    if (response.message_error == SendMessageErrorCode.Penalty)
                    {
                        var displayDate = TimeUtility.ParseDate(response.penalty_date);
                        var date = TimeUtility.FormatString(displayDate, "yyyy/MM/dd HH:mm");
                        message = _localizer.GetString("e_account_limit_chat", date);
                    }
                    else if (response.message_error == SendMessageErrorCode.PenaltyIndefinitely)
                    {
                        message = _localizer.GetString("e_account_limit_chat_indefinitely");
                    }
                    await _ShowSocialErrorDialog(message);

                    return null;
                }

                // On success the signal is sent before the success result and the cache update, in
                // the same order as the image path.
                _SendSignalChatMessage(response.textmessage_info);
                _SendActionResult(actionName, true, null);
                // 自身の送信メッセージ登録
                var disp = _socialDataHelper.AddMessageInfo(response.textmessage_info);
                // The notify call here uses the request's target and chat type, where the image
                // path uses those of the returned message.
                _socialDataHelper.SendNotifyMessage(model.target_id, model.chat_type, false);
                return disp;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                // The error text goes only to the page's action result; no dialog is shown for a
                // failed text send.
                var errorMsg = GetErrorMsg(e.Message);
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// 既読フラグ更新送信API
        /// </summary>
        private async Task _SendChatRegistReadRequest(ChatRegistReadRequestModel model)
        {
            // Sends the read update for the displayed chat to the server and then updates the read
            // flag in the cache for that target, chat type and message ID.
            string api_url = "/api/chat/regist_read_messages";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                model.acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ChatRegistReadRequestModel, ChatRegistReadResponseModel>(api_url, model);

                // The cached read flag changes only after the server accepted the update; a failed
                // request leaves the cache as it was.
                _socialDataHelper.UpdateMessageReadFlag(model.target_id, model.chat_type, model.message_id);
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// チャットメッセージ削除API
        /// </summary>
        private async Task _SendChatMessageDelete(ChatType chatType, string targetId, string messageId)
        {
            // Runs from the delete dialog's callback on a background task; success changes the
            // cache and signals other clients but sends no social_action_result, while failure
            // sends one with the localized error.
            string api_url = "/api/chat/message_delete";
            var actionName = "message_delete";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                // The account ID read here is used both in the request and as the sender of the
                // delete signal below.
                var accId = _userSettingDataHelper.GetAccId();
                var model = new ChatDeleteMessageRequestModel
                {
                    acc_id = accId,
                    chat_type = chatType,
                    target_id = targetId,
                    message_id = messageId
                };
                var response = await _protocolRequester.Request<ChatDeleteMessageRequestModel, ChatDeleteMessageResponseModel>(api_url, model);

                // The cache is updated from the info the server returned, not from the IDs passed
                // in.
                _socialDataHelper.DeleteMessage(response.info);

                {
                    // 削除シグナル送信
                    var signal_model = new SignalChatSendDeleteMessageModel { info = response.info };
                    // Other clients receive the same returned info object that was applied to the
                    // local cache.
                    _signal.Send(HubType.general, GeneralServerHubMethod.SendChatMessageDelete, accId, JsonUtility.ToJson(signal_model));
                }
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = GetErrorMsg(e.Message);
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// メッセージ送信シグナル送信
        /// </summary>
        /// <param name="info"></param>
        private void _SendSignalChatMessage(MessageInfo info)
        {
            // Any failure while building or sending the signal is caught and logged, so the
            // calling send method still reports success to the page.
            try
            {
                // シグナル送信
                var acc_id = _userSettingDataHelper.GetAccId();
                // 画像
                if (info.message_type == MessageType.Image)
                {
                    var signal_model = new SignalChatSendImageModel { image_info = info };
                    _signal.Send(HubType.general, GeneralServerHubMethod.SendChatUploadImage, acc_id, JsonUtility.ToJson(signal_model));
                }
                // テキスト
                else
                {
                    var signal_model = new SignalChatSendTextModel { textmessage_info = info };
                    _signal.Send(HubType.general, GeneralServerHubMethod.SendChatTextMessage, acc_id, JsonUtility.ToJson(signal_model));
                }
            }
            catch (Exception e)
            {
                OutputErrorException($"signal(SignalChatSendText)", e);
            }
        }

        #endregion

        #region グループ

        /// <summary>
        /// Electron Ipc Event節の登録
        /// </summary>
        private void ElectronEventBindGroup()
        {
            #region グループ機能

            /// <summary>
            /// グループ一覧取得。
            /// </summary>
            OnUiEvent("get_group_list", (args) =>
            {
                // グループ一覧取得API
                _SendGroupList();
            });

            /// <summary>
            /// グループ作成。
            /// </summary>
            OnUiEvent("create_group", async (args) =>
            {
                // JSON parsing and the API call are both inside the try, so an exception from
                // either goes to OutputErrorException instead of leaving the handler.
                try
                {
                    var model = JsonUtility.ToObj<GroupCreateRequestModel>(args.ToString());
                    if (model == null)
                    {
                        return;
                    }
                    // グループ作成API
                    await _CreateGroup(model);
                }
                catch (Exception e)
                {
                    OutputErrorException($"create_group", e);
                }
            });

            /// <summary>
            /// グループ削除確認ダイアログ。
            /// </summary>
            OnUiEvent("group_delete", async (args) =>
            {
                // Blank IDs are rejected, then the group must be in the cache, looked up with
                // false as in the other group dialogs; without a cached entry no dialog is shown.
                var groupId = (string)args;
                if (string.IsNullOrWhiteSpace(groupId))
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(groupId, false);
                if (group == null)
                {
                    return;
                }
                // The dialog takes the group's name for its text and the group's icon, both from
                // the cached entry.
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_group_delete"),
                    message = _localizer.GetString("c_group_delete_confirm", group.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = group.icon_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    // The delete runs on a background task that is not awaited; _GroupDelete
                    // reports its own success or failure.
                    Task.Run(() =>
                    {
                        return _GroupDelete(groupId);
                    });
                }, true);
            });


            /// <summary>
            /// グループ脱退確認ダイアログ。
            /// </summary>
            OnUiEvent("group_with_draw", async (args) =>
            {
                // Withdrawal uses the same checks and dialog layout as group deletion, with
                // withdraw texts.
                var groupId = (string)args;
                if (string.IsNullOrWhiteSpace(groupId))
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(groupId, false);
                if (group == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_group_with_draw"),
                    message = _localizer.GetString("c_group_with_draw_confirm", group.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = group.icon_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        // _GroupWithDraw may open a second dialog itself when the user is the last
                        // member of the group.
                        return _GroupWithDraw(groupId);
                    });
                }, true);
            });

            /// <summary>
            /// グループ招待拒否。
            /// </summary>
            OnUiEvent("pending_group_reject", async (args) =>
            {
                // Only null is rejected here, unlike the delete and withdraw handlers, which also
                // reject empty or whitespace IDs.
                var groupId = (string)args;
                if (groupId == null)
                {
                    return;
                }
                // API通信
                await _GroupResponsInvitation(groupId, GroupInvitationResponseType.Reject);
            });

            /// <summary>
            /// グループ招待受けるイベント開始。
            /// </summary>
            OnUiEvent("pending_group_accept", async (args) =>
            {
                // Accept mirrors reject and differs only in the response type sent to the server.
                var groupId = (string)args;
                if (groupId == null)
                {
                    return;
                }
                // API通信
                await _GroupResponsInvitation(groupId, GroupInvitationResponseType.Accept);
            });

            /// <summary>
            /// メンバー招待リクエスト。
            /// </summary>
            OnUiEvent("request_group_member", async (args) =>
            {
                // The JSON carries group_id and acc_ids; the list is sent on as is, without
                // checking the cached group or its members.
                var model = JsonUtility.ToObj<MemberRequest>(args.ToString());
                if (model == null)
                {
                    return;
                }
                // API通信
                await _GroupInviteMember(model.group_id, model.acc_ids);
            });

            /// <summary>
            /// グループメンバー削除確認ダイアログ。
            /// </summary>
            OnUiEvent("group_member_delete", async (args) =>
            {
                var request = JsonUtility.ToObj<MemberRequest>(args.ToString());
                // An empty acc_ids list is rejected because the dialog text needs the first
                // member's name.
                if (request == null || request.acc_ids.Count == 0)
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(request.group_id, false);
                if (group == null)
                {
                    return;
                }
                // Only acc_ids[0] is looked up for the dialog text, but the whole list is sent to
                // the delete request.
                var member = group.member_list.Where(x => x.account.acc_id == request.acc_ids[0]).FirstOrDefault();
                // When the first ID is not in the cached member_list, the flow stops without any
                // message.
                if (member == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_group_member_delete"),
                    message = _localizer.GetString("c_group_member_delete_confirm", group.name, member.account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = group.icon_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _GroupMemberDelete(request.group_id, request.acc_ids);
                    });
                }, true);
            });

            /// <summary>
            /// グループリーダー変更ダイアログ。
            /// </summary>
            OnUiEvent("change_leader", async (args) =>
            {
                // Uses the same checks as member deletion; the first ID names the new leader in
                // the dialog text.
                var request = JsonUtility.ToObj<MemberRequest>(args.ToString());
                if (request == null || request.acc_ids.Count == 0)
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(request.group_id, false);
                if (group == null)
                {
                    return;
                }
                var member = group.member_list.Where(x => x.account.acc_id == request.acc_ids[0]).FirstOrDefault();
                if (member == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_group_change_leader"),
                    message = _localizer.GetString("c_group_change_leader_confirm", group.name, member.account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = group.icon_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        // Leader and sub-leader changes share _ChangeGroupLeader; the change type
                        // selects both the request's leader_change_type and the action name.
                        return _ChangeGroupLeader(request.group_id, GroupLeaderChangeType.Leader, request.acc_ids);
                    });
                }, true);
            });

            /// <summary>
            /// グループサブリーダー登録/解除ダイアログ。
            /// </summary>
            OnUiEvent("change_sub_leaders", async (args) =>
            {
                // Unlike change_leader there is no check on acc_ids, and the dialog names only the
                // group, so the list is sent as received.
                var request = JsonUtility.ToObj<MemberRequest>(args.ToString());
                if (request == null)
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(request.group_id, false);
                if (group == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_group_change_sub_leaders"),
                    message = _localizer.GetString("c_group_change_sub_leaders_confirm", group.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = group.icon_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _ChangeGroupLeader(request.group_id, GroupLeaderChangeType.SubLeaders, request.acc_ids);
                    });
                }, true);
            });

            /// <summary>
            /// グループ設定変更
            /// </summary>
            OnUiEvent("change_group_setting", async (args) =>
            {
                // The setting change carries group_id, change_type and one string value; the
                // cached group is required but is not used beyond that check.
                var model = JsonUtility.ToObj<ChangeGroupSetting>(args.ToString());
                if (model == null)
                {
                    return;
                }
                var group = _socialDataHelper.GetGroupInfo(model.group_id, false);
                if (group == null)
                {
                    return;
                }
                await _ChangeGroupSetting(model.group_id, model.change_type, model.value);
            });

            /// <summary>
            /// フレンド情報更新。
            /// </summary>
            OnUiEvent("test_update_friend", (args) =>
            {
                // No API call is made; the argument goes straight to the helper's
                // TestUpdateProfile.
                _socialDataHelper.TestUpdateProfile((string)args);
            });


            #endregion
        }

        /// <summary>
        /// ソーシャルリスト送信
        /// </summary>
        private async void _SendGroupList(bool? isPending = null)
        {
            // A null isPending fetches and sends both lists, the group list first and then the
            // invitation list; true or false limits the work to one of them.
            var isAll = isPending == null;
            if (isAll || isPending == false)
            {
                // When the group list fetch fails the method returns before the invitation part,
                // so a null isPending can end with neither list sent.
                var ret = await _GetGroupList();
                if (!ret)
                {
                    return;
                }
                // The list overload defaults is_pending to false for this send.
                _SendGroupList(_socialDataHelper.GetGroupList(false));
            }
            if (isAll || isPending == true)
            {
                var ret = await _GetGroupInvitationRequests();
                if (!ret)
                {
                    return;
                }
                _SendGroupList(_socialDataHelper.GetGroupList(true), true);
            }
        }

        /// <summary>
        /// グループリストリスト送信
        /// </summary>
        /// <param name="list"></param>
        private void _SendGroupList(List<GroupInfo> list, bool isPending = false)
        {
            try
            {
                // The page tells the two lists apart only by is_pending inside the same
                // update_group_list message.
                var item = new GroupListModel
                {
                    is_pending = isPending,
                    groups = list
                };

                string strData = JsonUtility.SerializeToString(item);
                _SendSocialWindow("update_group_list", strData);
            }
            catch (Exception e)
            {
                OutputErrorException($"SendGroupList", e);
            }
        }

        /// <summary>
        /// グループ情報更新リクエスト
        /// </summary>
        /// <param name="groupId">対象グループID</param>
        /// <param name="newAdd">再生成(トークで聞くようの一時データ)</param>
        /// <param name="isPending">招待中か</param>
        private async void _SendGroupInfo(string groupId, bool newAdd, bool isPending = false)
        {
            // As an async void method, callers such as _GroupInviteMember carry on without waiting
            // for the refreshed group.
            var ret = await _GetGroupInfo(groupId);
            if (!ret)
            {
                // When the member fetch fails no update is sent; _GetGroupInfo has already handled
                // the error, including dropping a group that no longer exists.
                return;
            }
            {
                // DataHelper
                _socialDataHelper.SendUpdateGroupInfo(groupId, newAdd, isPending);

            }
        }

        #endregion


        #region API Access

        /// <summary>
        /// グループ情報取得API（/api/group/get_members）
        /// </summary>
        /// <param name="groupId">グループ一覧</param>
        /// <returns></returns>
        private async Task<bool> _GetGroupInfo(string groupId)
        {
            // Fetches one group with its members and stores it in the cache; returns true on
            // success and false on every failure.
            string api_url = "/api/group/get_members";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GroupGetMembersRequestModel, GroupGetMembersResponseModel>(api_url,
                    new GroupGetMembersRequestModel { acc_id = acc_id, group_id = groupId });
                _socialDataHelper.SetGroupInfo(response.group_info);
                return true;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return false;
                }
                // The localized text is built before the code is checked, because the
                // group-missing branch shows it in a dialog.
                var errorMsg = _localizer.GetString(_default_error_prefix + e.Message);

                // A group that no longer exists is removed from the cache and explained in a
                // social error dialog; other errors get the debug dialog.
                if (e.ErrorCode == ErrorCode.GroupDoesNotExist)
                {
                    _socialDataHelper.GroupDelete(groupId, false);

                    await _ShowSocialErrorDialog(errorMsg);
                }
                else
                {
                    await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);
                }
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;

        }

        /// <summary>
        /// グループ一覧取得API（/api/group/list）
        /// </summary>
        /// <returns></returns>
        private async Task<bool> _GetGroupList()
        {
            // Stores the fetched groups through SetGroupList without the true flag that the
            // invitation fetch passes.
            string api_url = "/api/group/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GroupListRequestModel, GroupListResponseModel>(api_url,
                    new GroupListRequestModel { acc_id = acc_id });
                _socialDataHelper.SetGroupList(response.groups);
                return true;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// グループ招待一覧取得API（/api/group/get_invitations）
        /// </summary>
        /// <returns></returns>
        private async Task<bool> _GetGroupInvitationRequests()
        {
            // Invitation groups go into the same store as ordinary groups, marked with true, and
            // are read back by GetGroupList(true) for the pending list.
            string api_url = "/api/group/get_invitations";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GroupGetInvitationsRequestModel, GroupGetInvitationsResponseModel>(api_url,
                    new GroupGetInvitationsRequestModel { acc_id = acc_id });
                _socialDataHelper.SetGroupList(response.inviting_groups, true);
                return true;
            }
            catch (ApiException e)
            {
                await CommonCheckApiExceptionAsync(e);
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        ///  グループ招待結果API（/api/group/respond_invitation）
        /// </summary>
        /// <param name="responseType">INVITE_ACCEPT/INVITE_REJECT</param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private async Task _GroupResponsInvitation(string groupId, GroupInvitationResponseType responseType)
        {
            // Answers a group invitation; on success it signals other clients, reports the result
            // with any system message, then updates the cache and refreshes the badge.
            string api_url = "/api/group/respond_invitation";
            var actionName = "pending_group_result";
            try
            {
                // The start log is inside the try here, while the end log in finally still runs on
                // every path.
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GroupRespondInvitationRequestModel, GroupRespondInvitationResponseModel>(api_url,
                    new GroupRespondInvitationRequestModel { respond_type = responseType, acc_id = acc_id, from_group_id = groupId });
                // シグナル送信
                var operationType = responseType == GroupInvitationResponseType.Accept ? SignalGroupOperationType.Accept : SignalGroupOperationType.Reject;
                // Accept maps to the Accept signal and every other response type to Reject.
                _SendSignalGroupAction(groupId, operationType);

                // When the response carries a system message, _SendActionResult stores it before
                // the page is told of the success.
                _SendActionResult(actionName, true, response.bandana_system_message);

                // ディスパッチ
                _socialDataHelper.GroupInvitation(groupId, responseType, response.accepted_group_info);
                // The badge is refreshed after GroupInvitation has changed the cache.
                _socialDataHelper.SendIpcSocialBadge();
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                // GetErrorMsg gives the default text; some codes in the switch below replace it.
                var errorMsg = GetErrorMsg(e.Message);
                // Each code gets its own cache repair, and in every case the failure result is
                // sent after the switch.
                switch (e.ErrorCode)
                {
                    // 削除されている場合、一覧から削除して返す
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        break;
                    // 招待リクエストがない場合、グループリストのみ再送信
                    case ErrorCode.GroupInvitationNotFound:
                    case ErrorCode.GroupAlreadyMemberMyself:
                        // A parameterless _SendGroupList fetches and resends both the group list
                        // and the invitation list.
                        _SendGroupList();
                        break;
                    // 人数オーバー
                    case ErrorCode.GroupMemberCountOverLimit:
                        // The member-limit text takes SocailDefine.GroupMemberCountMax as its
                        // argument, so it shows the configured maximum.
                        errorMsg = _localizer.GetString("e_error_code_GroupMemberCountOverLimit_respond_invitation", SocailDefine.GroupMemberCountMax);
                        break;
                }
                _SendActionResult(actionName, false, null, errorMsg);
                return;
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループメンバー招待リクエストAPI（/api/group/invite_members）
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="members">招待するユーザーのアカウントID一覧</param>
        /// <returns></returns>
        private async Task _GroupInviteMember(string groupId, List<string> members)
        {
            // Invites the listed accounts; on success it signals them, reports the result, and
            // starts an unawaited refresh of the group's members with newAdd true.
            string api_url = "/api/group/invite_members";
            var actionName = "request_group_member";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GroupInviteMembersRequestModel, GroupInviteMembersResponseModel>(api_url,
                    new GroupInviteMembersRequestModel { group_id = groupId, acc_id = acc_id, target_accids = members });

                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.Invite, members);
                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // グループ更新送信
                _SendGroupInfo(groupId, true);
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                // Only the member limit has its own text; all other codes use GetErrorMsg.
                var errorMsg = "";
                switch (e.ErrorCode)
                {
                    // 人数オーバー
                    case ErrorCode.GroupMemberCountOverLimit:
                        errorMsg = _localizer.GetString("e_error_code_GroupMemberCountOverLimit_invite_members", SocailDefine.GroupMemberCountMax);
                        break;
                    default:
                        errorMsg = GetErrorMsg(e.Message);
                        break;
                }
                // The failure result is sent before the group-missing check, so for
                // GroupDoesNotExist the page gets both the action result and the error dialog.
                _SendActionResult(actionName, false, null, errorMsg);
                if (e.ErrorCode == ErrorCode.GroupDoesNotExist)
                {
                    _socialDataHelper.GroupDelete(groupId, false);

                    await _ShowSocialErrorDialog(errorMsg);
                }

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループ作成API（/api/group/create）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private async Task _CreateGroup(GroupCreateRequestModel model)
        {
            // Creates a group from the page's model, including inviting_accids; on success the
            // group is cached and the non-pending list is resent from the cache without another
            // fetch.
            string api_url = "/api/group/create";
            var actionName = "create_group";
            try
            {
                model.acc_id = _userSettingDataHelper.GetAccId();
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var response = await _protocolRequester.Request<GroupCreateRequestModel, GroupCreateResponseModel>(api_url, model);

                // ディスパッチ
                _socialDataHelper.SetGroupInfo(response.group_info);
                // Invite signals go out only when initial members were chosen, using the group ID
                // returned by the server.
                if (model.inviting_accids.Count > 0)
                {
                    _SendSignalGroupAction(response.group_info.group_id, SignalGroupOperationType.Invite, model.inviting_accids);
                }


                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // グループ一覧送信
                _SendGroupList(_socialDataHelper.GetGroupList(false), false);

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                // Errors tied to a field add the field name to the action name, so a duplicate
                // name is reported as create_group_Name; other errors keep plain create_group.
                string errorMsg = null;
                switch (e.ErrorCode)
                {
                    // グループ名が起因
                    case ErrorCode.GroupEmptyGroupName:
                    case ErrorCode.GroupDuplicateGroupName:
                        errorMsg = GetErrorMsg(e.Message);
                        actionName = $"{actionName}_{GroupSettingChangeType.Name}";
                        break;
                    // グループ名が起因
                    case ErrorCode.GroupNameOverLimit:
                        // Length errors pass the configured maximum into the localized text, for
                        // the name and the comment alike.
                        errorMsg = _localizer.GetString(_default_error_prefix + e.Message, SocailDefine.GroupNameMaxLength);
                        actionName = $"{actionName}_{GroupSettingChangeType.Name}";
                        break;
                    // コメントが起因
                    case ErrorCode.GroupCommentOverLimit:
                        errorMsg = _localizer.GetString(_default_error_prefix + e.Message, SocailDefine.GroupCommentMaxLength);
                        actionName = $"{actionName}_{GroupSettingChangeType.Comment}";
                        break;
                    // グループメンバー数が起因
                    case ErrorCode.GroupMemberCountOverLimit:
                        errorMsg = _localizer.GetString("e_error_code_GroupMemberCountOverLimit_invite_members", SocailDefine.GroupMemberCountMax);
                        actionName = $"{actionName}_{GroupSettingChangeType.Member}";
                        break;
                    // The generic Error code gets a create-specific text instead of the default
                    // one.
                    case ErrorCode.Error:
                        errorMsg = _localizer.GetString("e_group_create_error");
                        break;
                    default:
                        errorMsg = GetErrorMsg(e.Message);
                        break;
                }

                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループ削除API（/api/group/delete_group）
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private async Task _GroupDelete(string groupId)
        {
            // Deletes a group on the server; it runs from dialog callbacks on background tasks,
            // including the last-member case in _GroupWithDraw.
            string api_url = "/api/group/delete_group";
            var actionName = "delete_group";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var response = await _protocolRequester.Request<GroupDeleteGroupRequestModel, GroupDeleteGroupResponseModel>(api_url,
                    new GroupDeleteGroupRequestModel { acc_id = _userSettingDataHelper.GetAccId(), group_id = groupId });
                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.DeleteGroup);

                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // グループ一覧送信
                _socialDataHelper.GroupDelete(groupId, false);
                // On success the signal goes first, then the result with any system message, then
                // the group is dropped from the cache with false and the badge is refreshed.
                _socialDataHelper.SendIpcSocialBadge();

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                string errorMsg = GetErrorMsg(e.Message);
                // GroupDoesNotExist drops the entry with false and GroupAlreadyWithdraw with true;
                // in both cases the error is still shown and reported.
                switch (e.ErrorCode)
                {
                    // 削除されている
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        break;
                    // 自分が脱退済み
                    case ErrorCode.GroupAlreadyWithdraw:
                        _socialDataHelper.GroupDelete(groupId, true);
                        break;
                    // 汎用エラー
                    case ErrorCode.Error:
                        errorMsg = _localizer.GetString("e_group_delete_error");
                        break;
                }
                // The error dialog is awaited before the failure result is sent, the reverse of
                // the withdraw and member-delete paths.
                await _ShowSocialErrorDialog(errorMsg);

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループ脱退API（/api/group/withdraw）
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private async Task _GroupWithDraw(string groupId)
        {
            // Leaves a group; if the server refuses because the user is the last member, the user
            // is offered deletion of the group instead.
            string api_url = "/api/group/withdraw";
            var actionName = "group_with_draw";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var response = await _protocolRequester.Request<GroupWithdrawRequestModel, GroupWithdrawResponseModel>(api_url,
                    new GroupWithdrawRequestModel { acc_id = _userSettingDataHelper.GetAccId(), group_id = groupId });
                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.Withdraw);


                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // 脱退後削除
                _socialDataHelper.GroupWithDraw(groupId);
                // On success the cache is updated through GroupWithDraw, and the badge is
                // refreshed after that.
                _socialDataHelper.SendIpcSocialBadge();
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = GetErrorMsg(e.Message);
                switch (e.ErrorCode)
                {
                    // もともと削除されている
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        break;
                    // 自分が不在
                    case ErrorCode.GroupAlreadyWithdrawMyself:
                        _socialDataHelper.GroupDelete(groupId, true);
                        break;
                    // In the last-member case the cached group supplies the dialog's name and
                    // icon; without it the method returns with no result and no dialog.
                    case ErrorCode.GroupWithDrawLastOneMember:
                        var group = _socialDataHelper.GetGroupInfo(groupId, false);
                        if(group == null)
                        {
                            return;
                        }
                        // This dialog takes the place of the usual error path; its callback
                        // decides what happens next.
                        await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                        {
                            title = _localizer.GetString("c_group_delete"),
                            message = _localizer.GetString("c_group_delete_confirm_last_one_member", group.name),
                            type = DialogType.SocialDelete,
                            level = DialogLevel.Info,
                            parent = WindowType.Social,
                            iconUrl = group.icon_url
                        }, select =>
                        {
                            // Only a refusal sends the failure result. Ok starts the delete, and
                            // that method reports its own result under "delete_group".
                            if (select != DialogButtonSelect.Ok)
                            {
                                // ディスパッチ
                                _SendActionResult(actionName, false, null, errorMsg);

                                return;
                            }
                            // Choosing Ok starts _GroupDelete on a background task, which reports
                            // under delete_group; this method sends no result of its own in that
                            // case.
                            Task.Run(() =>
                            {
                                return _GroupDelete(groupId);
                            });
                        }, true);

                        // ダイアログを出すのでここで早期リターンし、ディスパッチしない
                        return;
                    // 汎用エラー
                    case ErrorCode.Error:
                        errorMsg = _localizer.GetString("e_group_withdraw_error");
                        break;
                }
                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);
                // Here the failure result is sent before the error dialog.
                await _ShowSocialErrorDialog(errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループメンバー削除API（/api/group/delete_member）
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="targetAccIds"></param>
        /// <returns></returns>
        private async Task _GroupMemberDelete(string groupId, List<string> targetAccIds)
        {
            // Removes members; the returned group info replaces the cached group before the signal
            // and the page update.
            string api_url = "/api/group/delete_member";
            var actionName = "group_member_delete";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var response = await _protocolRequester.Request<GroupDeleteMemberRequestModel, GroupDeleteMemberResponseModel>(api_url,
                    new GroupDeleteMemberRequestModel
                    {
                        acc_id = _userSettingDataHelper.GetAccId(),
                        group_id = groupId,
                        target_accids = targetAccIds
                    });
                // グループ情報更新
                _socialDataHelper.SetGroupInfo(response.group_info);
                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.DeleteMember, targetAccIds);
                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);

                // グループ更新送信
                _socialDataHelper.SendUpdateGroupInfo(groupId, true, false);

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = GetErrorMsg(e.Message);
                switch (e.ErrorCode)
                {
                    // グループ削除済み
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        break;
                    // リーダー不在
                    case ErrorCode.GroupAlreadyWithdraw:
                        // GroupAlreadyWithdraw triggers a fresh, unawaited fetch of the group
                        // through _SendGroupInfo with newAdd false.
                        _SendGroupInfo(groupId, false);
                        break;
                    case ErrorCode.Error:
                        errorMsg = _localizer.GetString("e_group_member_delete_error");
                        break;
                }
                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);

                // As in withdrawal, the result goes out before the error dialog.
                await _ShowSocialErrorDialog(errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループ変更API（/api/group/change_setting）
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="changeType"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private async Task _ChangeGroupSetting(string groupId, GroupSettingChangeType changeType, string param)
        {
            // The action name is change_group_setting_ followed by the enum name, so a comment
            // change reports as change_group_setting_Comment.
            string api_url = "/api/group/change_setting";
            // 更新名と対象名は1対1対応なので、アンダーバー後の文字列を変更する
            var actionName = $"change_group_setting_{changeType.ToString()}";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                // Only the field matching change_type is filled in; the other two stay unset in
                // the request.
                var request = new GroupChangeSettingRequestModel
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    group_id = groupId,
                    change_type = changeType
                };
                // A change_type other than Name, Icon or Comment sends the request with none of
                // the three fields set.
                switch (changeType)
                {
                    case GroupSettingChangeType.Name:
                        request.new_name = param;
                        break;
                    case GroupSettingChangeType.Icon:
                        request.new_icon_id = param;
                        break;
                    case GroupSettingChangeType.Comment:
                        request.new_comment = param;
                        break;

                }
                var response = await _protocolRequester.Request<GroupChangeSettingRequestModel, GroupChangeSettingResponseModel>(api_url, request);

                // グループ情報更新
                _socialDataHelper.SetGroupInfo(response.changed_groupinfo);

                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.ChangeSetting);
                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);

                // グループ更新送信
                _socialDataHelper.SendUpdateGroupInfo(groupId, true, false);

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                string errorMsg = null;
                // ディスパッチ
                switch (e.ErrorCode)
                {
                    // A group that no longer exists is removed from the cache before the failure
                    // result is sent.
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        errorMsg = null;

                        await _ShowSocialErrorDialog(errorMsg);
                        break;
                    // グループ名が起因
                    case ErrorCode.GroupNameOverLimit:
                        // Name and comment length errors put the configured maximum into the text.
                        errorMsg = _localizer.GetString(_default_error_prefix + e.Message, SocailDefine.GroupNameMaxLength);
                        break;
                    // コメントが起因
                    case ErrorCode.GroupCommentOverLimit:
                        errorMsg = _localizer.GetString(_default_error_prefix + e.Message, SocailDefine.GroupCommentMaxLength);
                        break;
                    case ErrorCode.Error:
                        errorMsg = _localizer.GetString("e_group_change_setting_error");
                        break;
                    default:
                        errorMsg = GetErrorMsg(e.Message);
                        break;
                }
                // Every error that passes the common check ends with a failure result under the
                // per-field action name.
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        ///  グループ変更API（/api/group/change_leaders）
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="changeType"></param>
        /// <param name="targetAccIds"></param>
        /// <returns></returns>
        private async Task _ChangeGroupLeader(string groupId, GroupLeaderChangeType changeType, List<string> targetAccIds)
        {
            // Leader and sub-leader changes share this endpoint; the request carries the change
            // type and the target IDs.
            string api_url = "/api/group/change_leaders";
            // Any change type other than Leader is reported under change_sub_leaders.
            var actionName = changeType == GroupLeaderChangeType.Leader ? "change_leader" : "change_sub_leaders";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                var response = await _protocolRequester.Request<GroupChangeLeadersRequestModel, GroupChangeLeadersResponseModel>(api_url,
                    new GroupChangeLeadersRequestModel
                    {
                        acc_id = _userSettingDataHelper.GetAccId(),
                        group_id = groupId,
                        leader_change_type = changeType,
                        new_leader_accids = targetAccIds
                    });

                // グループ情報更新
                _socialDataHelper.SetGroupInfo(response.changed_groupinfo);
                // シグナル送信
                _SendSignalGroupAction(groupId, SignalGroupOperationType.ChangeLeaders, targetAccIds);
                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);

                // グループ更新送信
                _socialDataHelper.SendUpdateGroupInfo(groupId, true, false);

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                string errorMsg = null;
                switch (e.ErrorCode)
                {
                    // 汎用エラー対策処理
                    case ErrorCode.Error:
                        // The generic Error code gets a text that matches the change type.
                        if (changeType == GroupLeaderChangeType.Leader)
                        {
                            // グループリーダー
                            errorMsg = _localizer.GetString("e_group_change_leader_error");
                        }
                        else
                        {
                            // サブリーダー
                            errorMsg = _localizer.GetString("e_group_change_sub_leader_error");
                        }
                        break;
                    // A missing group is dropped from the cache with false before the failure
                    // result is sent.
                    case ErrorCode.GroupDoesNotExist:
                        _socialDataHelper.GroupDelete(groupId, false);
                        errorMsg = null;
                        await _ShowSocialErrorDialog(errorMsg);
                        break;

                    default:
                        errorMsg = GetErrorMsg(e.Message);
                        break;
                }

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// アイコンリスト取得API
        /// </summary>
        private async Task<List<GetUserAvatarListResponseModel.AvatarInfo>> GetIconList()
        {
            // Fetches the avatar list in the user's language and stores it in the user settings;
            // returns the list, or null on any failure.
            string api_url = "/api/avatar/list";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                // 認証情報取得
                string acc_id = _userSettingDataHelper.GetAccId();
                var language = _userSettingDataHelper.GetLanguage(false).Value;
                var response = await _protocolRequester.Request<GetUserAvatarListRequestModel, GetUserAvatarListResponseModel>(api_url,
                    new GetUserAvatarListRequestModel { acc_id = acc_id, language = language });

                // 共通認証情報（ローカルファイルSet）
                _userSettingDataHelper.SetAvatarList(response.avatar_list);
                return response.avatar_list;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                // This debug dialog is shown without a parent window, unlike the social-window
                // dialogs elsewhere in this controller.
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message));

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        #endregion

        #region Signal

        /// <summary>
        /// グループシグナル送信
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="operationType"></param>
        /// <param name="accIds"></param>
        private void _SendSignalGroupAction(string groupId, SignalGroupOperationType operationType, List<string> accIds = null)
        {
            // accIds defaults to null: group deletion, withdrawal, invitation answers and setting
            // changes send no IDs, while invitations, member deletion and leader changes name the
            // affected accounts.
            try
            {
                // シグナル送信
                var model = new SignalGroupSendOperationModel
                {
                    target_group_id = groupId,
                    specially_accIds = accIds,
                    operation_type = operationType
                };
                // The sender's account ID is read at send time instead of being passed in.
                _signal.Send(HubType.general, GeneralServerHubMethod.SendGroupOperation, _userSettingDataHelper.GetAccId(), JsonUtility.ToJson(model));
            }
            catch (Exception e)
            {
                // Signal failures are only logged; the callers already have a successful API
                // response and carry on with their updates.
                OutputErrorException($"signal(SendSignalGroupAction)", e);
            }
        }
        #endregion

        #region マイフレンド

        /// <summary>
        /// Electron Ipc Event節の登録
        /// </summary>
        private void ElectronEventBind()
        {
            #region ダイアログトリガーイベント

            /// <summary>
            /// フレンドリスト取得（初期表示処理以降フレンドタイプを指定して最新情報を取得する。）
            /// </summary>
            OnUiEvent("get_social_list", (args) =>
            {
                // The all fetch fills friends, pending and requests in one call, then the group
                // lists and chat recipients follow; all three are async void, so they overlap and
                // their IPC updates can arrive in any order.
                _SendFriendList(SocailDefine.FriendTypeAll);

                // グループリスト1ページ目を取得
                _SendGroupList();
                // chat送信先リスト取得API
                _SendActiveMessageUserList();
            });

            /// <summary>
            /// フレンドリスト取得（初期表示処理以降フレンドタイプを指定して最新情報を取得する。）
            /// </summary>
            OnUiEvent("get_friend_list", (args) =>
            {
                // The argument is a friend type name as a string; _SendFriendList ignores any
                // value it does not recognise.
                _SendFriendList((string)args);
            });

            /// <summary>
            /// フレンドリストの検索処理
            /// </summary>
            OnUiEvent("filter_friends_list", (args) =>
            {
                // The search word is applied by the helper to every friend type, and the page
                // receives one filter result per type.
                _FilterFriend((string)args);
            });



            /// <summary>
            /// チャットエリアの表示切替。　open=trueで開く、falseで閉じる。
            /// </summary>
            OnUiEvent("show_chat_area", (args) =>
            {
                _ShowChatArea(true);
            });
            // Show and hide share _ShowChatArea and differ only in the flag.
            OnUiEvent("hide_chat_area", (args) =>
            {
                _ShowChatArea(false);
            });




            /// <summary>
            /// フレンド削除確認ダイアログ（プロフィール透上）
            /// </summary>
            OnUiEvent("friend_delete_profile", async (args) =>
            {
                // Electronから受け取AccアカウントIDからユーザー情報を取得
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Friend, (string)args);
                // Only cached friends can be deleted through this dialog; the name and avatar come
                // from the cached entry.
                if (account == null)
                {
                    return;
                }

                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_friend_delete"),
                    message = _localizer.GetString("c_friend_delete_confirm", account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = account.avatar_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _DeleteFriend(account.acc_id);
                    });
                }, true);
            });

            /// <summary>
            /// フレンド申請拒否リクエスト
            /// </summary>
            OnUiEvent("pending_friend_reject", async (args) =>
            {
                // Rejection looks in the Pending list, and an ID not in it is ignored.
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Pending, (string)args);
                if (account == null)
                {
                    return;
                }
                // API通信
                await _EditPendingFriend(FriendEditMethod.Delete, account.acc_id);
            });

            /// <summary>
            /// フレンド申請拒否リクエスト（プロフィール）
            /// </summary>
            OnUiEvent("pending_friend_reject_profile", async (args) =>
            {
                // The _profile suffix changes only the action name, giving
                // pending_friend_result_Delete_profile, so the profile view receives its own
                // result.
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Pending, (string)args);
                if (account == null)
                {
                    return;
                }
                // API通信
                await _EditPendingFriend(FriendEditMethod.Delete, account.acc_id, "_profile");
            });

            /// <summary>
            /// フレンド申請を受けるイベント処理。
            /// </summary>
            OnUiEvent("pending_friend_accept", async (args) =>
            {
                // Accepting sends Add for a received request, which is signalled as Accept.
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Pending, (string)args);
                if (account == null)
                {
                    return;
                }
                // API通信
                await _EditPendingFriend(FriendEditMethod.Add, account.acc_id);
            });

            /// <summary>
            /// フレンド申請を受けるイベント処理（プロフィール）
            /// </summary>
            OnUiEvent("pending_friend_accept_profile", async (args) =>
            {
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Pending, (string)args);

                if (account == null)
                {
                    return;
                }
                // API通信
                await _EditPendingFriend(FriendEditMethod.Add, account.acc_id, "_profile");
            });

            /// <summary>
            /// フレンドコードを検索して申請する　確認ダイアログ表示
            /// </summary>
            OnUiEvent("request_friend_friendcode", async (args) =>
            {
                // The friend code is resolved on the server; a lookup error was already reported
                // as a failed friend_request_Add result, so here the handler just stops.
                var account = await _GetAccountDataByFriendCode((string)args);
                if (account == null)
                {
                    return;
                }
                // The dialog shows the friend code in the hyphen-joined form produced by
                // _GetAccountDataByFriendCode.
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_friend_request"),
                    message = _localizer.GetString("c_friend_request_confirm", account.friend_code, account.name),
                    type = DialogType.SocialInfo,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = account.source_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _EditRequestFriend(FriendEditMethod.Add, account.acc_id);
                    });
                }, true);

            });

            /// <summary>
            /// プロフィることのフレンド申請確認ダイアログ表示
            /// </summary>
            OnUiEvent("request_friend_profile", async (args) =>
            {
                // The account data is fetched fresh from the server, so the target need not be in
                // any cached list.
                var result = await _GetFriendAccountData((string)args);
                if (result == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_friend_request"),
                    message = _localizer.GetString("c_friend_request_acc_confirm", result.account.name),
                    type = DialogType.SocialInfo,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = result.account.source_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        // The _profile suffix makes the result friend_request_Add_profile.
                        return _EditRequestFriend(FriendEditMethod.Add, result.account.acc_id, "_profile");
                    });
                }, true);
            });

            /// <summary>
            /// フレンド一覧からの申請処理
            /// </summary>
            OnUiEvent("request_friend_or_pending_friend_accept", async (args) =>
            {
                // フレンド申請リストから対象を取得。いなかったら次へ
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Pending, (string)args);
                // A pending request from this account is accepted directly; otherwise a new
                // request is sent, and both paths report under the _tooltip suffix.
                if (account == null)
                {
                    // データを専用リストからではなく、共通リストから取ってくる
                    var result = await _GetFriendAccountData((string)args);
                    if (result == null)
                    {
                        return;
                    }
                    // With _tooltip, a failure shows an error dialog in addition to the action
                    // result.
                    await _EditRequestFriend(FriendEditMethod.Add, result.account.acc_id, "_tooltip");
                }
                else
                {
                    await _EditPendingFriend(FriendEditMethod.Add, account.acc_id, "_tooltip");
                }
            });

            /// <summary>
            /// フレンド申請取消確認
            /// </summary>
            OnUiEvent("request_friend_delete_side", async (args) =>
            {
                // Cancelling a sent request looks in the Requests list; the _side and _profile
                // handlers differ only in the action name suffix.
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Requests, (string)args);
                if (account == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_friend_request_delete"),
                    message = _localizer.GetString("c_friend_request_delete_confirm", account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = account.avatar_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _EditRequestFriend(FriendEditMethod.Delete, account.acc_id, "_side");
                    });
                }, true);
            });

            /// <summary>
            /// フレンド申請取消確認（プロフィール）
            /// </summary>
            OnUiEvent("request_friend_delete_profile", async (args) =>
            {
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Requests, (string)args);
                if (account == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_friend_request_delete"),
                    message = _localizer.GetString("c_friend_request_delete_confirm", account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = account.avatar_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _EditRequestFriend(FriendEditMethod.Delete, account.acc_id, "_profile");
                    });
                }, true);
            });



            /// <summary>
            /// ブロック確認画面（プロフィール）で「ユーザー情報を取得して更新する」
            /// </summary>
            OnUiEvent("block_acc", async (args) =>
            {
                // Blocking works for any account, because the data comes from the server rather
                // than from a cached list.
                var info = await _GetFriendAccountData((string)args);
                if (info == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_acc_block"),
                    message = _localizer.GetString("c_acc_block_confirm", info.account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = info.account.source_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _EditBlockAccount(FriendEditMethod.Add, info.account.acc_id);
                    });
                }, true);
            });

            /// <summary>
            /// ブロック解除確認ダイアログ
            /// </summary>
            OnUiEvent("block_acc_delete", async (args) =>
            {
                // Unblocking requires the account to be in the cached Block list, which the Block
                // list fetch fills.
                var account = _socialDataHelper.GetFriendByAccId(FriendType.Block, (string)args);
                if (account == null)
                {
                    return;
                }
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_acc_block_delete"),
                    message = _localizer.GetString("c_acc_block_delete_confirm", account.name),
                    type = DialogType.SocialDelete,
                    level = DialogLevel.Info,
                    parent = WindowType.Social,
                    iconUrl = account.avatar_url
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    Task.Run(() =>
                    {
                        return _EditBlockAccount(FriendEditMethod.Delete, account.acc_id);
                    });
                }, true);
            });

            /// <summary>
            /// お気に入り変更
            /// </summary>
            OnUiEvent("change_favorite", async (args) =>
            {
                try
                {
                    // Parsing and the API call are both in the try, so errors from either are
                    // logged.
                    var model = JsonUtility.ToObj<ChangeFavorite>(args.ToString());
                    if (model == null)
                    {
                        return;
                    }
                    await _ChangeFriendFavorite(model.target_id, model.is_favorite);
                }
                catch (Exception e)
                {
                    OutputErrorException($"change_favorite", e);
                }

            });
            #endregion

            /// <summary>
            /// HTMLからの通報ページブラウザ通知
            /// </summary>
            OnUiEvent("send_report_page", async (args) =>
            {
                var account_id = (string)args;

                // A blank target account ID opens nothing.
                if (string.IsNullOrWhiteSpace(account_id))
                {
                    return;
                }

                try
                {
                    // The report page URL is built from a configured base address and a fixed
                    // relative path, joined with Path.Combine.
                    string endPoint = AppSettings.GetKeyValue(AppSettings.ConnectionStringsS3);
                    var uri_str = System.IO.Path.Combine(endPoint, "contents/report/report.html");

                    var para_dict = new Dictionary<string, string>();
                    var acc_id = _userSettingDataHelper.GetAccId();
                    // Both account IDs are encrypted with the same configured key and IV before
                    // going into the query; place and content_id are fixed text.
                    para_dict.Add("from", Encryption.Encrypt(acc_id, EncryptionDefine.EXPAGE_ACCID_ENC_IV, EncryptionDefine.EXPAGE_ACCID_ENC_KEY));
                    para_dict.Add("to", Encryption.Encrypt(account_id, EncryptionDefine.EXPAGE_ACCID_ENC_IV, EncryptionDefine.EXPAGE_ACCID_ENC_KEY));
                    para_dict.Add("place", "launcher");
                    para_dict.Add("content_id", "chat");
                    // AddUrlParams appends the four parameters to the page URL.
                    var new_uri_str = StringUtility.AddUrlParams(uri_str, para_dict);

                    _logger.LogDebug("[SEND REPORT]" + new_uri_str);
                    // The page opens through Electron's shell in the system's default handler,
                    // outside the launcher window.
                    await Electron.Shell.OpenExternalAsync(new_uri_str);
                }
                catch (Exception e)
                {
                    OutputErrorException($"browser_open", e);
                }
            });

            #region 画面遷移実行確認ダイアログ

            /// <summary>
            /// 画面遷移の実行確認ダイアログ表示
            /// </summary>
            OnUiEvent("entering_confirm_social", async (args) =>
            {
                // args names the target function and its label is looked up with the l_social_fnc_
                // prefix, so an argument of chat reads the key l_social_fnc_chat; a null args
                // reads the bare prefix.
                var func = _localizer.GetString("l_social_fnc_" + args?.ToString());
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_confirm"),
                    message = _localizer.GetString("c_entering_confirm", func),
                    type = DialogType.Confirm,
                    level = DialogLevel.Info,
                    parent = WindowType.Social
                }, select =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    // The reply is sent only on Ok and has the form "<args>__Ok". The UI gets no
                    // reply for other answers.
                    _SendSocialWindow("entering_confirm_social_result", $"{args}__{select.ToString()}");

                }, true);
            });


            #endregion

        }

        /// <summary>
        /// フレンドリスト送信
        /// </summary>
        private async void _SendFriendList(string targetType)
        {
            // フレンドタイプには列挙値にはないALLというものがある。
            // ALLの場合は、3のAPI（全種類の結果が取得できる api/friend/all/list）を呼び出し、
            // そこから結果をとって きたtypeに応じた要素を抜き取る
            if (SocailDefine.FriendTypeAll == targetType)
            {
                // One API call fills the Friend, Pending and Requests caches; the Block list is
                // not part of this fetch.
                var responseModel = await _GetAllList();
                if (responseModel == null)
                {
                    return;
                }

                // Each type goes out in its own update_friend_list message, and the badge is
                // refreshed afterwards.
                _SendFriendList(FriendType.Friend, _socialDataHelper.GetFriendList(FriendType.Friend));
                _SendFriendList(FriendType.Pending, _socialDataHelper.GetFriendList(FriendType.Pending));
                _SendFriendList(FriendType.Requests, _socialDataHelper.GetFriendList(FriendType.Requests));

                _socialDataHelper.SendIpcSocialBadge();
            }
            else if (FriendType.Friend.ToString() == targetType)
            {
                // Single-type requests call the matching list API and send only that type; Friend
                // and Pending also refresh the badge, while Requests and Block do not.
                var responseModel = await _GetFriendList();
                if (responseModel == null)
                {
                    return;
                }
                _SendFriendList(FriendType.Friend, _socialDataHelper.GetFriendList(FriendType.Friend));
                _socialDataHelper.SendIpcSocialBadge();
            }
            else if (FriendType.Pending.ToString() == targetType)
            {
                var responseModel = await _GetPendingFriendList();
                if (responseModel == null)
                {
                    return;
                }
                _SendFriendList(FriendType.Pending, _socialDataHelper.GetFriendList(FriendType.Pending));
                _socialDataHelper.SendIpcSocialBadge();
            }
            else if (FriendType.Requests.ToString() == targetType)
            {
                var responseModel = await _GetRequestFriendList();
                if (responseModel == null)
                {
                    return;
                }
                _SendFriendList(FriendType.Requests, _socialDataHelper.GetFriendList(FriendType.Requests));
            }
            else if (FriendType.Block.ToString() == targetType)
            {
                if (await _GetBlockAccountList() == null)
                {
                    return;
                }
                _SendFriendList(FriendType.Block, _socialDataHelper.GetFriendList(FriendType.Block));
            }
            else
            {
                // フレンドタイプの不正な指定は受け付けない。
                return;
            }


        }

        /// <summary>
        /// フレンドリスト送信
        /// </summary>
        private void _SendFriendList(FriendType friendType, List<SimpleAccount> list)
        {
            try
            {
                // Every friend list message carries the content info list from the user settings
                // along with the accounts.
                var model = new AccountListModel
                {
                    friend_type = friendType,
                    accounts = list,
                    content_info_list = _userSettingDataHelper.GetSimpleContentInfoList()
                };

                string strData = JsonUtility.SerializeToString(model);
                _SendSocialWindow("update_friend_list", strData);
            }
            catch (Exception e)
            {
                OutputErrorException($"SendFriendList", e);
            }
        }

        /// <summary>
        /// チャット表示トグル
        /// </summary>
        private async void _ShowChatArea(bool open)
        {
            // This async void wrapper lets the synchronous IPC handlers start the window change
            // without awaiting it.
            await _windowControlHelper.ShowSocialWindowMainArea(open);
        }

        #endregion

        #region フレンド

        /// <summary>
        /// ソーシャルリスト全部取得API（api/friend/all/list）
        /// </summary>
        /// <returns></returns>
        private async Task<GetFriendListAllResponseModel> _GetAllList()
        {
            // Returns the whole response on success or null on failure; callers only test it for
            // null.
            string api_url = "/api/friend/all/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            string acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetFriendListAllRequestModel, GetFriendListAllResponseModel>(api_url,
                    new GetFriendListAllRequestModel { acc_id = acc_id });

                // Social IPC is enabled exactly when chat is not under maintenance; this is set
                // before the lists are stored, and the maintenance state goes to the app helper
                // after them.
                _socialDataHelper.SetEnableSocialIpc(!response.is_chat_maintenance);

                _socialDataHelper.SetFriendList(FriendType.Friend, response.friend_accounts);
                _socialDataHelper.SetFriendList(FriendType.Pending, response.pending_accounts);
                _socialDataHelper.SetFriendList(FriendType.Requests, response.requesting_accounts);

                // チャットメンテナンスの影響を表示処理へ
                await _appHelper.SocialMaintenance(response.is_chat_maintenance);

                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// フレンドリスト取得API（api/friend/list）
        /// </summary>
        /// <returns></returns>
        private async Task<GetFriendListResponseModel> _GetFriendList()
        {
            // Refreshes only the Friend cache; the pending, request and block fetchers below have
            // the same shape for their own types.
            string api_url = "/api/friend/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            string acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetFriendListRequestModel, GetFriendListResponseModel>(api_url,
                    new GetFriendListRequestModel { acc_id = acc_id });

                _socialDataHelper.SetFriendList(FriendType.Friend, response.friends);
                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }


        /// <summary>
        /// フレンド申請取得API（api/friend/pending/list）
        /// </summary>
        /// <returns></returns>
        private async Task<GetPendingFriendResponseModel> _GetPendingFriendList()
        {
            string api_url = "/api/friend/pending/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            string acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetPendingFriendRequestModel, GetPendingFriendResponseModel>(api_url,
                    new GetPendingFriendRequestModel { acc_id = acc_id });

                _socialDataHelper.SetFriendList(FriendType.Pending, response.accounts);
                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// フレンド申請一覧取得API（api/friend/request/list）
        /// </summary>
        /// <returns></returns>
        private async Task<GetRequestsFriendResponseModel> _GetRequestFriendList()
        {
            string api_url = "/api/friend/request/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            string acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetRequestsFriendRequestModel, GetRequestsFriendResponseModel>(api_url,
                    new GetRequestsFriendRequestModel { acc_id = acc_id });

                _socialDataHelper.SetFriendList(FriendType.Requests, response.accounts);
                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                await CommonCheckApiExceptionAsync(e);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// ブロックアカウント一覧取得API (api/friend/block/list)
        /// </summary>
        /// <returns></returns>
        private async Task<GetBlockAccountsResponse> _GetBlockAccountList()
        {
            string api_url = "/api/friend/block/list";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            string acc_id = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetBlockAccountsRequest, GetBlockAccountsResponse>(api_url,
                    new GetBlockAccountsRequest { acc_id = acc_id });

                _socialDataHelper.SetFriendList(FriendType.Block, response.accounts);
                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// フレンド検索
        /// </summary>
        private void _FilterFriend(string searchWord)
        {
            // Every value of FriendType is iterated, Block included, and one filter_friend_list
            // message goes out per type.
            var type_array = (FriendType[])Enum.GetValues(typeof(FriendType));
            foreach (var type in type_array)
            {
                // socialData 内で フィルターを自分で実施し、ID一覧を返してくる
                var acc_list = _socialDataHelper.GetFilterResultAccId(type, searchWord);
                var model = new FilterResultModel
                {
                    friend_type = type,
                    acc_id_list = acc_list
                };
                var filterResultMessage = JsonUtility.ToJson(model);
                _SendSocialWindow("filter_friend_list", filterResultMessage);
            }
        }

        /// <summary>
        /// アカウント情報取得API（/api/account/info）
        /// </summary>
        private async Task _GetMyAccountData()
        {
            // Refreshes the user's own account and related settings; nothing is returned, and
            // callers read the cache afterwards.
            string api_url = "/api/account/info";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                string acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GetAccountRequestModel, GetAccountResponseModel>(api_url,
                    new GetAccountRequestModel { acc_id = acc_id });

                // The friend code is split by StringUtility.SizeSplit with size 4 and rejoined
                // with hyphens before it is cached.
                var friendCodeParts = StringUtility.SizeSplit(response.account.friend_code, 4);
                response.account.friend_code = string.Join("-", friendCodeParts);

                // Every part of the response is stored; Index and Profile read these values back
                // from the settings helper.
                _userSettingDataHelper.SetAccountData(response.account);
                _userSettingDataHelper.SetcommunityState(response.communityState);
                _userSettingDataHelper.SetAccountContentList(response.account_content_list);
                _userSettingDataHelper.SetProgressMessageInfo(response.progress_message);
                _userSettingDataHelper.SetRequiredChatTermsAgree(response.required_chat_terms_agree);

                _userSettingDataHelper.SetMainAuth(response.lanrafen_mailauth, response.account_mailauth);

            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }

                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message));

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }

        }

        /// <summary>
        /// 表示中アカウントのフレンド情報取得API（/api/account/friend_info）
        /// </summary>
        private async Task<BaseAccount> _GetAccountDataByFriendCode(string friendCode)
        {

            // Shares the friend_info endpoint with _GetFriendAccountData but looks up by
            // friend_code instead of account ID, and returns only the account.
            string api_url = "/api/account/friend_info";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GetFriendAccountRequestModel, GetFriendAccountResponseModel>(api_url,
                    new GetFriendAccountRequestModel { acc_id = acc_id, friend_code = friendCode });

                var friendCodeParts = StringUtility.SizeSplit(response.account.friend_code, 4);
                response.account.friend_code = string.Join("-", friendCodeParts);

                return response.account;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                // Errors are reported as a failed friend_request_Add result, with
                // e_friend_type_Requests passed as the third argument to GetErrorMsg.
                var errorMsg = GetErrorMsg(e.Message, null, $"e_friend_type_{FriendType.Requests.ToString()}");
                var actionName = $"friend_request_{FriendEditMethod.Add}";

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// フレンドアカウント情報取得API（/api/account/friend_info）
        /// </summary>
        private async Task<GetFriendAccountResponseModel> _GetFriendAccountData(string friendAccId)
        {

            // Returns the whole response, including the favorite flag, community state, content
            // list and progress message that Profile uses.
            string api_url = "/api/account/friend_info";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GetFriendAccountRequestModel, GetFriendAccountResponseModel>(api_url,
                    new GetFriendAccountRequestModel { acc_id = acc_id, friend_acc_id = friendAccId });

                var friendCodeParts = StringUtility.SizeSplit(response.account.friend_code, 4);
                response.account.friend_code = string.Join("-", friendCodeParts);

                return response;
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }


        /// <summary>
        /// フレンド削除API
        /// </summary>
        private async Task _DeleteFriend(string friendAccId)
        {
            // Ends a friendship; on success the result goes out first, then the signal, then the
            // cache removal and the badge refresh.
            string api_url = "/api/friend/delete";
            var actionName = $"delete_friend_result";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var model = new DeleteFriendRequestModel { acc_id = acc_id, friend_acc_id = friendAccId };
                var response = await _protocolRequester.Request<DeleteFriendRequestModel, DeleteFriendResponseModel>(api_url, model);

                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // シグナル送信
                _SendSignalFriendAction(friendAccId, SignalFriendOperationType.FriRelease);

                // ディスパッチ
                _socialDataHelper.FriendDelete(friendAccId);
                _socialDataHelper.SendIpcSocialBadge();
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                // The failure result is sent before the code is checked for the full list refresh.
                string errorMsg = GetErrorMsg(e.Message);

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);

                switch (e.ErrorCode)
                {
                    // 関係不正の可能性がある、タイプが変わっている可能性あるので、全部
                    case ErrorCode.FriendDiscardEdit:
                        _SendFriendList(SocailDefine.FriendTypeAll);
                        break;
                }

            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// 申請中からの状態編集API
        /// </summary>
        private async Task _EditPendingFriend(FriendEditMethod method, string friendAccId, string accrionNameAdd = "")
        {
            // Answers a received friend request: Add accepts and Delete rejects, as the signal
            // mapping below shows.
            string api_url = "/api/friend/pending/edit";
            // The action name combines method and suffix, so Add with _tooltip gives
            // pending_friend_result_Add_tooltip.
            var actionName = $"pending_friend_result_{method.ToString()}{accrionNameAdd}";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var model = new EditPendingFriendRequestModel { edit_method = method, acc_id = acc_id, friend_acc_id = friendAccId };
                var response = await _protocolRequester.Request<EditPendingFriendRequestModel, EditPendingFriendResponseModel>(api_url, model);

                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // シグナル送信
                var operationType = method == FriendEditMethod.Delete ? SignalFriendOperationType.Reject : SignalFriendOperationType.Accept;
                _SendSignalFriendAction(friendAccId, operationType);
                // After success the page is sent reopen_profile with the friend's ID.
                _SendSocialWindow("reopen_profile", friendAccId);
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = "";
                switch (e.ErrorCode)
                {
                    case ErrorCode.FriendCountOverLimit:
                        // Both count limits use FriendCountMax in their texts.
                        errorMsg = _localizer.GetString("e_error_code_FriendCountOverLimit", SocailDefine.FriendCountMax);
                        break;
                    case ErrorCode.FriendTargetCountOverLimit:
                        errorMsg = _localizer.GetString("e_error_code_FriendTargetCountOverLimit", SocailDefine.FriendCountMax);
                        break;
                    default:
                        errorMsg = GetErrorMsg(e.Message);
                        break;
                }

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);

                // アラートダイアログ
                if (accrionNameAdd == "_tooltip")
                {
                    // Only the tooltip path shows a dialog; the others rely on the action result.
                    await _ShowSocialErrorDialog(errorMsg);
                }

                // FriendBlock and FriendAlreadyFriend return at once, FriendDiscardEdit resends
                // all lists, and every error path returns before the final list refresh.
                switch (e.ErrorCode)
                {
                    // ブロック等
                    case ErrorCode.FriendBlock:
                        return;
                    // すでに申請中
                    case ErrorCode.FriendAlreadyFriend:
                        _SendFriendList(FriendType.Friend.ToString());
                        return;
                    // 関係不正の可能性がある、タイプが変わっている可能性あるので、全部
                    case ErrorCode.FriendDiscardEdit:
                        _SendFriendList(SocailDefine.FriendTypeAll);
                        break;
                }
                return;
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            // 申請中フレンド、フレンドのリストを再送信する
            _SendFriendList(FriendType.Pending.ToString());
            // These refreshes run after a success and after a non-API exception, but never after
            // an ApiException, whose branch always returns.
            _SendFriendList(FriendType.Friend.ToString());
        }

        /// <summary>
        /// 申請中に状態（新規登録）変更API
        /// </summary>
        private async Task _EditRequestFriend(FriendEditMethod method, string friendAccId, string accrionNameAdd = "")
        {
            // Sends or cancels a friend request; action names follow friend_request_, then the
            // method, then the suffix, as in friend_request_Delete_side.
            string api_url = "/api/friend/request/edit";
            var actionName = $"friend_request_{method.ToString()}{accrionNameAdd}";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var model = new EditRequestFriendRequestModel { edit_method = method, acc_id = acc_id, friend_acc_id = friendAccId };
                var response = await _protocolRequester.Request<EditRequestFriendRequestModel, EditRequestFriendResponseModel>(api_url, model);

                // ディスパッチ
                _SendActionResult(actionName, true, response.bandana_system_message);
                // シグナル送信
                var operationType = method == FriendEditMethod.Delete ? SignalFriendOperationType.ReqCancel : SignalFriendOperationType.Request;
                _SendSignalFriendAction(friendAccId, operationType);
                _SendSocialWindow("reopen_profile", friendAccId);
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                string errorMsg = null;
                // At the request limit the text names FriendRequestCountMax and the Friend list is
                // fetched and resent.
                if (e.ErrorCode == ErrorCode.FriendRequestCountMax)
                {
                    errorMsg = _localizer.GetString("e_error_code_FriendRequestCountMax", SocailDefine.FriendRequestCountMax);
                    _SendFriendList(FriendType.Friend.ToString());
                }

                // Any other error, or an empty limit text, falls back to GetErrorMsg with the
                // Requests key.
                if (string.IsNullOrWhiteSpace(errorMsg))
                {
                    errorMsg = GetErrorMsg(e.Message, null, $"e_friend_type_{FriendType.Requests.ToString()}");
                }

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);
                if (accrionNameAdd == "_tooltip")
                {
                    await _ShowSocialErrorDialog(errorMsg);
                }

                // The ApiException branch always returns here, so the Requests refresh below runs
                // only after a success or a non-API exception.
                return;
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            // フレンド申請一覧を再取得送信する
            _SendFriendList(FriendType.Requests.ToString());
        }

        /// <summary>
        /// ブロックリスト変更API（/api/friend/block/edit）
        /// </summary>
        private async Task _EditBlockAccount(FriendEditMethod method, string friendAccId)
        {
            // Adds or removes a block; after success the account's former relation decides which
            // signal is sent and which list is refreshed.
            string api_url = "/api/friend/block/edit";
            var actionName = $"block_acc_{method.ToString()}";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var model = new EditBlockAccountRequestModel { edit_method = method, acc_id = acc_id, friend_acc_id = friendAccId };
                var response = await _protocolRequester.Request<EditBlockAccountRequestModel, EditBlockAccountResponseModel>(api_url, model);
                // The relation is read from the cache after the server call but before any local
                // change, so it is still the type the account had.
                var type = _socialDataHelper.GetFriendType(friendAccId);
                // A former friend is removed and released, a sent request is cancelled, a received
                // request is rejected, and any other type sends no friend signal.
                switch (type)
                {
                    // シグナル送信を行う前に、チャット送信先から除外する
                    case FriendType.Friend:
                        _socialDataHelper.FriendDelete(friendAccId);
                        _SendSignalFriendAction(friendAccId, SignalFriendOperationType.FriRelease);
                        _socialDataHelper.FriendDelete(friendAccId);
                        break;
                    case FriendType.Requests:
                        _SendSignalFriendAction(friendAccId, SignalFriendOperationType.ReqCancel);
                        _SendFriendList(FriendType.Requests.ToString());
                        break;
                    case FriendType.Pending:
                        _SendSignalFriendAction(friendAccId, SignalFriendOperationType.Reject);
                        _SendFriendList(FriendType.Pending.ToString());
                        break;
                    default:
                        break;
                }
                // ディスパッチ
                _SendActionResult(actionName, true, null);
                // The Block list is fetched again for both add and remove, after the success
                // result.
                _SendFriendList(FriendType.Block.ToString());
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = GetErrorMsg(e.Message);

                // ディスパッチ
                _SendActionResult(actionName, false, null, errorMsg);
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// フレンドお気に入り変更API（/api/friend/change_favorite_setting）
        /// </summary>
        private async Task _ChangeFriendFavorite(string friendAccId, bool isFavorite)
        {
            // Changes the favorite flag; on success the cache follows and the profile is reopened,
            // and on failure a debug dialog is shown with no action result.
            string api_url = "/api/friend/change_favorite_setting";
            try
            {
                _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
                string acc_id = _userSettingDataHelper.GetAccId();
                var model = new ChangeFriendFavoriteRequestModel { acc_id = acc_id, friend_acc_id = friendAccId, is_favorite = isFavorite };
                var response = await _protocolRequester.Request<ChangeFriendFavoriteRequestModel, ChangeFriendFavoriteResponseModel>(api_url, model);

                // 保持しているソーシャルデータに変更を適応させる。
                _socialDataHelper.SetFriendFavorite(friendAccId, isFavorite);
                _SendSocialWindow("reopen_profile", friendAccId);
            }
            catch (ApiException e)
            {
                // 検査回避
                var canContinue = await CommonCheckApiExceptionAsync(e);
                // 共通エラーの場合は、ここで処理を終了し、メッセージを出さない
                if (!canContinue)
                {
                    return;
                }
                var errorMsg = GetErrorMsg(e.Message);
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message), WindowType.Social);
                return;
            }
            catch (Exception e)
            {
                OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }

        }

        /// <summary>
        /// シグナル送信
        /// </summary>
        /// <param name="friend_acc_id"></param>
        /// <param name="operationType"></param>
        private void _SendSignalFriendAction(string friend_acc_id, SignalFriendOperationType operationType)
        {
            try
            {
                // The model carries the sender's ID and the target ID; the sender ID is also
                // passed to Send, as in the other signal helpers.
                var model = new SignalFriendOperationRequestModel
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    target_accId = friend_acc_id,
                    operation_type = operationType
                };

                _signal.Send(HubType.general, GeneralServerHubMethod.SendFriendOperation, _userSettingDataHelper.GetAccId(), JsonUtility.ToJson(model));
            }
            catch (Exception e)
            {
                OutputErrorException($"signal(SendSignalFriendAction)", e);
            }
        }

        /// <summary>
        /// ソーシャル画面へアクション結果を送信
        /// </summary>
        private void _SendActionResult(string action_type, bool is_success, MessageInfo systemMessage, string message = "")
        {
            // 成功時にシステムメッセージがあれば登録する
            if (is_success == true && systemMessage != null)
            {
                // The system message is cached only on success, so a failure never stores one even
                // when it is passed in.
                _socialDataHelper.SetSystemMessageInfo(systemMessage);
            }

            // new_system_message is true only when a system message was stored just above.
            var model = new AcrionResultModel
            {
                action_type = action_type,
                is_success = is_success,
                message = message,
                new_system_message = is_success && systemMessage != null
            };

            _SendSocialWindow("social_action_result", JsonUtility.ToJson(model));
        }

        /// <summary>
        /// ソーシャルWindowへのIPC送信（Electron -> UI）
        /// </summary>
        private void _SendSocialWindow(string channel, string sendData)
        {
            // Every IPC message to the page goes through here; when the social window does not
            // exist the message is dropped without notice.
            var win = _windowControlHelper.GetWindow(WindowType.Social);
            if (win != null)
            {
                Electron.IpcMain.Send(win, channel, sendData);
            }
        }


        /// <summary>
        /// フレンドコードフレンド申請に関するソーシャル画面独自のエラーダイアログ
        /// </summary>
        /// <param name="errorMsg">表示するエラーメッセージ</param>
        private async Task _ShowSocialErrorDialog(string errorMsg)
        {
            // ユーザアカウントコードに処理がないエラーの場合は、lang定義ファイルを参照しない。
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = errorMsg,
                type = DialogType.Alert,
                level = DialogLevel.Info,
                parent = WindowType.Social,
            }, select =>
            {
            }, true);

        }


        #endregion

    }
}
