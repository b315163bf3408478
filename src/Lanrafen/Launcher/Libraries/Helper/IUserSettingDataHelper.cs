/*
 * Declares the launcher's contract for per-user setting data, mostly as paired getters and
 * setters, many keyed by a cuid string. It covers login progress, account and content records,
 * terms agreement, themes, shop, achievements, notification and release-note state. It extends
 * IUserSettingFileHelper, so an implementer must satisfy both contracts. LauncherLoginProgress
 * lists the login stages as ordered integer values.
 */
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Collections.Generic;

namespace Lanrafen.Launcher.Libraries.Helper
{
    /// <summary>
    /// Code holding this type can also reach every member of IUserSettingFileHelper, since this
    /// interface inherits it.
    /// </summary>
    public interface IUserSettingDataHelper : IUserSettingFileHelper
    {
        /// <summary>
        /// Both delegates are supplied in one call, so neither can be set without the other. The
        /// write side takes two strings, and the read side maps one string to another.
        /// </summary>
        void SetBridgeServiceMethod(Action<string, string> writeBridge, Func<string, string> readBridge);

        LauncherLoginProgress GetLoginProggress();

        void SetLoginProggress(LauncherLoginProgress loginProggress);

        string GetDeviceId();

        string GetLauncherPath();

        /// <summary>
        /// launcher_id is null when omitted. An interface default is copied into each call site at
        /// compile time, so changing it needs callers rebuilt. A call made through the implementing
        /// class uses that class's own default instead.
        /// </summary>
        void SetAccountData(Account account, string launcher_id = null);

        Account GetAccountData();

        string GetLauncherId();

        void SetcommunityState(CommunityState state);
        CommunityState GetCommunityState();

        void SetAccountDataComplete(bool state);

        bool IsAccountDataComplete();

        /// <summary>
        /// When omitted, info is default: null if LauncherReleasenotesInfo is a class, or a zeroed
        /// value if it is a struct.
        /// </summary>
        void SetContentList(List<ContentListResponseModel.Content> list, LauncherReleasenotesInfo info = default);

        void SetContentAddData(ContentTabResponseModel tabModel);

        ContentInfo GetContentInfo(string cuid);

        bool GetSettingsAutoLogin();

        void SetBsOptions(BsOptionSettingsModel bsOptions);

        OptionSettingsModel GetOptionSettings();

        InstallationInfo GetContentOptionSetting(string cuid);

        DisclosureScope GetContentDisclosureScope(string cuid);

        string GetContentInstallLocation(string cuid);

        bool CheckNeedContentTermsAgree(string cuid);

        void SetContentAgreeDate(string cuid, int termsId);

        void SetContentTermsList(string cuid, List<ContentTermsInfo> termsList);

        /// <summary>
        /// exceptTermsId is -1 when omitted, so a real terms id of -1 cannot be told apart from
        /// passing no exclusion.
        /// </summary>
        ContentTermsInfo GetNextContentTermsAgree(string cuid, int exceptTermsId = -1);

        void SetRequiredChatTermsAgree(bool flag);

        bool GetRequiredChatTermsAgree();

        void SetProgressMessageInfo(ProgressMessageInfo info);

        ProgressMessageInfo GetProgressMessageInfo();

        void SetAccountContentList(List<AccountContent> accountContentList);

        List<AccountContent> GetAccountContentList();

        void SetAccountContent(AccountContent content);

        void SetContentUniqueConfigList(string cuid, List<ContentTabResponseModel.ContentUniqueConfigInfo> options);

        List<ContentTabResponseModel.ContentUniqueConfigInfo> GetContentUniqueConfigList(string contentId);

        void SetAccountContentUniqueConfigList(List<AccountContentUniqueConfig> uniqueConfig);

        List<AccountContentUniqueConfig> GetAccountContentUniqueConfigList(string contentId = null);

        string GetContentStartParams(string cuid);

        ProgressMessageInfoDisp GetProgressMessageInfoDisp(ProgressMessageInfo info, bool isMyData = false);

        List<AccountContentDisp> GetAccountContentDispList(List<AccountContent> list, bool isMyData = false);

        List<SimpleContentInfo> GetSimpleContentInfoList();

        void SetAvatarList(List<GetUserAvatarListResponseModel.AvatarInfo> list);
        List<GetUserAvatarListResponseModel.AvatarInfo> GetAvatarList();

        List<UserSettingTheme> GetSettingsTheme();
        void SetSettingsTheme(UserSettingTheme theme);

        void ResetSettingsTheme(string id);

        string GetPendingAuthenticationAccId();
        void SetPendingAuthenticationAccId(string pendingAccId);

        AccountAchievementInfo GetAchievementInfo();

        void SetAchievementInfo(AccountAchievementInfo achievementInfo);

        ShopInfo GetShopInfo();

        void SetShopInfo(ShopInfo shopInfo);

        void ExchangeShopItem(string itemId);

        string UseShopItem(string itemId, bool isUse);

        bool IsContentMaintenance(string cuid);

        void SetContentMaintenance(string cuid, bool isMaintenance);

        /// <summary>
        /// The result is nullable, so callers must handle getting no date back for the given
        /// windowUserName.
        /// </summary>
        DateTime? GetCacheClearDate(string windowUserName);
        void SetDefaultContent(string cuid);
        string GetDefaultContent();
        void ClearAccountData();
        string GetContentGroupKey();
        void SetContentGroupKey(string key);

        bool IsNotificationDisp(ToastKey toastKey);
        bool IsNotificationSound(ToastKey toastKey);

        /// <summary>
        /// This setter returns bool, unlike the void setters here, so callers can check the outcome
        /// of the update.
        /// </summary>
        bool SetUserSettingItem(UpdateSettingItem model);

        NotificationSettings GetNotificationSettings();
        void SetInstallDirectory(string cuid, string dir);
        string GetContentLoginCode(string cuid);
        void SetContentLoginCode(string cuid, string code);
        bool RequestRereleasenotes();
        bool CheckNeedShowReleseNotes();
        void SetReleseNotesDate();
        LauncherReleasenotesInfo GetReleasenotesInfo();
        bool IsFirstStart();
        void SetFirstStart(bool isFirstStart);
        bool IsAccountMailAuth();
        bool IsLanrafenMailAuth();
        void SetMainAuth(bool lanrafenAuth, bool accountAuth);
        void SetSetNoticeToastDateTime(DateTime lastTime);
    }

    /// <summary>
    /// Values rise in the listed order, so stages compare numerically to show how far login has
    /// got. The gaps leave unnamed integers that a cast can still produce.
    /// </summary>
    public enum LauncherLoginProgress
    {
        /// <summary>
        /// Zero is the enum default, so an uninitialized LauncherLoginProgress reads as
        /// Unauthenticated.
        /// </summary>
        Unauthenticated = 0,
        ServerAuthenticated = 70,
        Original_account_logged_on = 75,
        LoadUserSettingData = 80,
        SignalConnected = 90,
        Completed = 100,
    }
}
