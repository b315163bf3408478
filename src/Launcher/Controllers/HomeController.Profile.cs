/*
 * Handles the profile side of the home screen: it binds the profile UI events, loads the signed-in
 * account from the server, applies profile edits and fetches the avatar list. GetProfile is the
 * central step. It fetches the account, caches each part of the response in the user settings
 * helper, then builds a display model from that cache and sends the same JSON to the main and
 * social windows. UpdateProfile sends one edit, notifies the general hub when the change is
 * visible to others, reruns GetProfile and reports the outcome through SendSettingResult. On
 * failure it reports the value still cached, so the UI can restore the field. Community state
 * changes go only to the hub.
 */
using ElectronNET.API;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons.Models.Protocols.Social;

namespace Launcher.Controllers
{

    public partial class HomeController : LanrafenController<HomeController>
    {
        /// <summary>
        /// プロフィールIPCイベントバインド
        /// </summary>
        private void ElectronEventBindProfile()
        {
            // The argument is the JSON of one UpdateAccountItem and is passed to UpdateProfile
            // unchanged.
            this.OnUiEvent("change_profile", async (args) =>
            {
                await this.UpdateProfile((string)args);
            });

            this.OnUiEvent("change_community_state", (args) =>
            {
                // The argument arrives as a numeric string, for example "2", which is parsed to
                // int and mapped onto CommunityState. A non-numeric string makes int.Parse throw
                // inside this handler. Enum.ToObject also accepts numbers that have no defined
                // member.
                var state = (CommunityState)Enum.ToObject(typeof(CommunityState), int.Parse((string)args));
                // Only the hub is told; the cached community state is not touched here.
                UpdateComunityState(state);
            });
        }

        /// <summary>
        /// ユーザー情報取得
        /// </summary>
        public async Task<bool> GetProfile()
        {
            // Returns true only when every step has finished, down to the IPC sends. FirstInit
            // stops its load chain when this returns false.
            const string api_url = "/api/account/info";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

            try
            {
                var acc_id = this._userSettingDataHelper.GetAccId();
                // The stored account id is the only request field; the response carries account,
                // content, progress, achievement and config data together.
                var response = await this._protocolRequester.Request<GetAccountRequestModel, GetAccountResponseModel>(api_url, new GetAccountRequestModel { acc_id = acc_id });
                
                // UIに表示する用の加工済みお友達コード
                var friendCodeParts = StringUtility.SizeSplit(response.account.friend_code, 4);
                // The parts that StringUtility.SizeSplit returns for size 4 are joined with
                // hyphens, so parts "1234" and "5678" become "1234-5678". Because response.account
                // is changed in place, the cache and the UI both get this formatted code.
                response.account.friend_code = String.Join("-", friendCodeParts);

                // The displayed state comes from the disclosure setting, with Online passed in as
                // the state to use. It is stored below as the backup community state.
                CommunityState state = SocialUtility.GetDispCommunityState(response.account.community_state_disclosure, CommunityState.Online);

                // アカウント情報を保存
                this._userSettingDataHelper.SetAccountData(response.account, response.launcher_id);

                // 汎用端末のbackupも更新する
                this._userSettingDataHelper.SetcommunityState(state);

                // 所持コンテンツ一覧
                this._userSettingDataHelper.SetAccountDataComplete(true);
                // Each part of the response is cached so other screens and later handlers can read
                // it without another request.
                this._userSettingDataHelper.SetAccountContentList(response.account_content_list);
                this._userSettingDataHelper.SetProgressMessageInfo(response.progress_message);
                this._userSettingDataHelper.SetAchievementInfo(response.achievementInfo);
                this._userSettingDataHelper.SetRequiredChatTermsAgree(response.required_chat_terms_agree);
                this._userSettingDataHelper.SetAccountContentUniqueConfigList(response.unique_config);
                this._userSettingDataHelper.SetMainAuth(response.lanrafen_mailauth, response.account_mailauth);

                var updateValues = new GetProfileModel();
                var tempAccount = response.account;
                // Only these six account fields are copied into a new BaseAccount. The rest of the
                // model is read back from the cache, so the lists are the helper's display
                // versions rather than the raw response.
                updateValues.account = new BaseAccount {
                    acc_id = tempAccount.acc_id,
                    name = tempAccount.name,
                    source_url = tempAccount.source_url,
                    avatar_id = tempAccount.avatar_id,
                    friend_code = tempAccount.friend_code,
                    comment = tempAccount.comment
                };
                updateValues.community_state_disclosure = tempAccount.community_state_disclosure;
                // isMyProfile set to true with a null friendType marks this as the user's own
                // profile rather than a friend's.
                updateValues.isMyProfile = true;
                updateValues.friendType = null;
                updateValues.communityState = this._userSettingDataHelper.GetCommunityState();
                updateValues.account_content_list = this._userSettingDataHelper.GetAccountContentDispList(null, true);
                updateValues.progress_message = this._userSettingDataHelper.GetProgressMessageInfoDisp(null, true);
                updateValues.achievementInfo = this._userSettingDataHelper.GetAchievementInfo();
                updateValues.unique_config = this._userSettingDataHelper.GetAccountContentUniqueConfigList();

                var result = JsonUtility.SerializeToString(updateValues);
                // The same JSON goes to both windows; each send is skipped when that window is not
                // open.
                this.SendIpcMainWindow("update_profile", result);
                this.SendIpcSocialWindow("update_profile", result);
                return true;
            }
            catch (ApiException ae)
            {
                // CommonCheckApiExceptionAsync decides whether the error is already fully handled.
                // False ends the method at once with no further dialog. True shows the debug error
                // dialog with the localized text for the error key.
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message));
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            // Every handled exception ends here, so callers always get false after an error.
            return false;
        }

        /// <summary>
        /// プロフィール情報更新
        /// </summary>
        public async Task UpdateProfile(string update_data)
        {
            // update_data must be the JSON of a single UpdateAccountItem; it is wrapped in a
            // one-item update_list.
            const string api_url = "/api/account/update";

            // Declared outside the try so the error path further down can still report which item
            // failed.
            UpdateAccountRequestModel.UpdateAccountItem item = null;
            string errorMsg = null;

            try
            {
                this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

                item = JsonUtility.DeserializeFromJsonString<UpdateAccountRequestModel.UpdateAccountItem>(update_data);
                var param = new UpdateAccountRequestModel
                {
                    acc_id = this._userSettingDataHelper.GetAccId(),
                };
                param.update_list = new System.Collections.Generic.List<UpdateAccountRequestModel.UpdateAccountItem> { item };

                UpdateAccountResponseModel response = await this._protocolRequester.Request<UpdateAccountRequestModel, UpdateAccountResponseModel>(api_url, param);
                
                // Hub通知
                GeneralServerHubMethod? hubmethod = null;
                string hubValue = string.Empty;
                // Only changes visible to others notify the general hub. Name, avatar, comment and
                // disclosure scope send SendProfile with an empty value,
                // community_state_disclosure sends SendLoginStateSettings with the new value, and
                // mailauth or any other type sends nothing.
                switch (item.update_type)
                {
                    case AccountUpdateType.name:
                    case AccountUpdateType.avatar_id:
                    case AccountUpdateType.comment:
                    case AccountUpdateType.disclosure_scope:
                        hubmethod = GeneralServerHubMethod.SendProfile;
                        hubValue = "";
                        break;

                    case AccountUpdateType.community_state_disclosure:
                        hubmethod = GeneralServerHubMethod.SendLoginStateSettings;
                        hubValue = item.value;
                        break;
                }

                if (hubmethod.HasValue)
                {
                    this._signal.Send(HubType.general, hubmethod.Value, this._userSettingDataHelper.GetAccId(), hubValue);
                }

                // プロフィール情報変更
                await Task.Run(async() => {
                    // The refresh is awaited, so the success result goes out only after the
                    // profile has been reloaded and sent to the windows. GetProfile's bool is not
                    // checked.
                    var result = await this.GetProfile();
                });

                // Success
                this.SendSettingResult(item.update_type.ToString(), item.value);
                return;
            }
            catch (ApiException ae)
            {
                // When the common check reports the error as fully handled, no result is sent to
                // the UI at all.
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                     return;
                }

                // 名前更新時エラー系の場合
                if (ae.ErrorCode == ErrorCode.AccountNameOverLimit)
                {
                    // Length errors format the localized message with their limits: the name error
                    // gets the minimum and maximum, the comment error only the maximum.
                    errorMsg = this._localizer.GetString(this._default_error_prefix+ae.Message, AccountDefine.NameMinLength, AccountDefine.NameMaxLength);
                }
                else if (ae.ErrorCode == ErrorCode.AccountCommentOverLimit)
                {
                    errorMsg = this._localizer.GetString(this._default_error_prefix+ae.Message, AccountDefine.CommentMaxLength);
                }
                else
                {
                    // Other API errors go through GetErrorMsg, with the common update message key
                    // also passed in.
                    errorMsg = this.GetErrorMsg(ae.Message, null, "e_error_common_update");
                }
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
                errorMsg = this._localizer.GetString("e_error_common_update");
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }

            // Reached only after a failure. The item's value is replaced by the value still
            // cached, so the UI can roll the field back. The comment type and any other type not
            // listed keep the submitted value.
            try
            {
                var accountData = this._userSettingDataHelper.GetAccountData();
                switch (item.update_type)
                {
                    case AccountUpdateType.name:
                        item.value = accountData.name;
                        break;

                    case AccountUpdateType.avatar_id:
                        item.value = accountData.avatar_id;
                        break;

                    case AccountUpdateType.community_state_disclosure:
                        item.value = ((int)accountData.community_state_disclosure).ToString();
                        break;

                    case AccountUpdateType.disclosure_scope:
                        item.value = ((int)accountData.disclosure_scope).ToString();
                        break;

                    case AccountUpdateType.mailauth:
                        // The mailauth state is reported as the string "true" or "false".
                        item.value = this._userSettingDataHelper.IsAccountMailAuth() ? "true" : "false";
                        break;
                }

                // Error
                this.SendSettingResult(item.update_type.ToString(), item.value, null, false, errorMsg);
            }
            catch(Exception e)
            {
                // If deserialization failed, item is still null, so reading update_type throws and
                // the failure ends with only a log entry.
                this.OutputErrorException("UpdateProfile ErrorResponse", e, false);
            }
        }

        /// <summary>
        /// アバター情報一覧
        /// </summary>
        public async Task<bool> GetAvatarList(bool sendIpc = false)
        {
            // sendIpc defaults to false, so FirstInit's call only caches the list. The main window
            // gets update_avatar_list only when a caller passes true.
            const string api_url = "/api/avatar/list";
            try
            {
                this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

                var acc_id = this._userSettingDataHelper.GetAccId();
                var language = this._userSettingDataHelper.GetLanguage(false).Value;
                var response = await this._protocolRequester.Request<GetUserAvatarListRequestModel, GetUserAvatarListResponseModel>(api_url, new GetUserAvatarListRequestModel { acc_id = acc_id, language = language });

                // The list is cached before any send, so the cache is filled even when sendIpc is
                // false.
                this._userSettingDataHelper.SetAvatarList(response.avatar_list);

                if(sendIpc)
                {
                    var result = JsonUtility.SerializeToString(response);
                    this.SendIpcMainWindow("update_avatar_list", result);
                }
                return true;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message));
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// コミュニティステート更新
        /// </summary>
        public void UpdateComunityState(CommunityState state)
        {
            // Sends the enum name, for example "Online", with the account id to the general hub;
            // no local cache is updated.
            this._signal.Send(HubType.general, GeneralServerHubMethod.SendLoginState, this._userSettingDataHelper.GetAccId(), state.ToString());
        }
    }
}
