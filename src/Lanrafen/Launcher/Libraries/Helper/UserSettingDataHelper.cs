/*
 * Keeps one launcher account's settings in memory and saves them as JSON, either through a pair of
 * bridge delegates or to files under a relative folder, optionally encrypted. The constructor
 * clears the account state and loads the "default" account's file. LoadSettingFileByAccId or
 * CreateUserSettings switch to another account and reload through LoadData, which sets _userData
 * and, on the bridge path only, _global. Some setters change _userData and call WriteData at once;
 * other fields are session caches that callers fill from server responses (content list, account
 * contents, shop, achievements, options) and that lookups such as SetBsOptions and
 * GetContentStartParams combine. Many methods read _userData or _global without a null check, so
 * they rely on an earlier successful load.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries.Define;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using static Lanrafen.Commons.Models.Protocols.ContentTabResponseModel;
using static Lanrafen.Commons.Models.Protocols.GetUserAvatarListResponseModel;

namespace Lanrafen.Launcher.Libraries.Helper
{
    /// <summary>
    /// Every method shares state through the instance fields below. ClearAccountData resets the
    /// login and content caches but leaves _userData, _global, _bsOprions, _launcher_id, _shopInfo,
    /// _achievementInfo, _releseNotes and the release-notes shown flag as they are.
    /// </summary>
    public class UserSettingDataHelper : IUserSettingDataHelper, IUserSettingFileHelper
    {
        /// <summary>
        /// Copied once from UserSettingFileHelper.Encrypt when the type initializes. It only
        /// affects the local-file branches of CreateUserSettings, LoadData and WriteData; data sent
        /// to or read from the bridges is never encrypted or decrypted here.
        /// </summary>
        public static readonly bool Encrypt = UserSettingFileHelper.Encrypt;

        private ILogger<UserSettingDataHelper> _logger;
        private ILoginUserDataHelper _loginUserDataHelper;

        /// <summary>
        /// Account id used when nobody is logged in, giving the file name "default_settings".
        /// LoadData does not add Options for it, LoadSettingFileByAccId does not pass it to the
        /// login helper, and SetSetNoticeToastDateTime never saves for it.
        /// </summary>
        private const string _DefaultUser = "default";

        /// <summary>
        /// Joined directly to the file name with no separator in between, so it must end with "/".
        /// The constructor sets "UserSettings/", a relative path that File APIs resolve against the
        /// process's current directory.
        /// </summary>
        private string _path;           // UserSettingファイルの格納パス
        private string _accId;          // unique_id
        /// <summary>
        /// Always "{accId}_settings" with no extension. It is both the local file name and the key
        /// passed to writeBridge and readBridge.
        /// </summary>
        private string _loadFileName;    // 読み込んだファイル名
        private string _pendingAuthenticationAccId; // 認証待機中のアカウント情報
        private LauncherLoginProgress _lancherLoginProggress; // ランチャーログイン進捗
        /// <summary>
        /// A public field that is also exposed through SetAccountDataComplete and
        /// IsAccountDataComplete; ClearAccountData resets it to false.
        /// </summary>
        public bool _isAccountDataComplete;  // アカウントデータ読み込み中：false, 完了：true

        private UserSettingModel _userData;         // 読み込んだデータ
        /// <summary>
        /// Assigned only in LoadData's bridge branch. After a load from a local file it stays null,
        /// so GetDeviceId and GetLauncherPath return null and GetSettingsAutoLogin and
        /// GetCacheClearDate dereference null.
        /// </summary>
        private GlobalSettingModel _global;          // グローバルデータ
        /// <summary>
        /// Null until SetBsOptions runs. IsNotificationDisp and IsNotificationSound return false
        /// while it is null, and GetContentInstallLocation and GetContentOptionSetting return null.
        /// </summary>
        private OptionSettingsModel _bsOprions;
        private Account _account_data; // アカウントデータ
        private CommunityState _communityState; //  ソーシャル通信状態
        private ProgressMessageInfo _progress_message;
        private List<AccountContent> _account_content_list;
        private bool _requiredChatTermsAgree = false; // チャット利用規約合意画面必須フラグ
        private string _launcher_id;
        private List<ContentInfo> _contentList;
        private List<GetUserAvatarListResponseModel.AvatarInfo> _avatar_list;
        private AccountAchievementInfo _achievementInfo;
        private ShopInfo _shopInfo = null;
        private string _contentGroupKey;
        private string _contentTermsCuid; // 個別ライセンスのコンテンツ取得コンテンツを一時保存しておく
        private List<ContentTermsInfo> _contentTerms; // 個別ライセンスのコンテンツ取得コンテンツを一時保存しておく
        private List<ContentUniqueConfig> _contentUniqueConfig = null;
        private List<AccountContentUniqueConfig> _accountUniqueConfig = null;
        private LauncherReleasenotesInfo _releseNotes;
        /// <summary>
        /// True after construction and after ClearAccountData, false after the first
        /// SetContentList. As a result, release notes are taken only from the first content-list
        /// refresh after each reset.
        /// </summary>
        private bool _request_rereleasenotes = true;
        private bool _firstStart = true;
        /// <summary>
        /// Set true by SetReleseNotesDate and never reset, not even by ClearAccountData. From then
        /// on CheckNeedShowReleseNotes returns false for the life of this instance.
        /// </summary>
        private bool _firstShowReleseNotes = false;
        private bool _lanrafenMailAuth;
        private bool _accountMailAuth = true;
        /// <summary>
        /// Order matters here. ClearAccountData calls _loginUserDataHelper.SetAccId(null), so the
        /// helper must be assigned first. No bridge can be subscribed yet during construction, so
        /// this first load always reads the local file under "UserSettings/".
        /// </summary>
        public UserSettingDataHelper(ILogger<UserSettingDataHelper> logger, ILoginUserDataHelper loginUserDataHelper, string accId = _DefaultUser)
        {
            _logger = logger;
            _loginUserDataHelper = loginUserDataHelper;
            ClearAccountData();
            // パスの決可プログラムで決めている
            var path = "UserSettings/";
            _logger.LogDebug($"[CREATE UserSettingDataHelper] basepath:{path} accId:{accId}");
            LoadSettingFile(path, accId);
        }

        /// <summary>
        /// Resets state at logout back to the default account. It does not touch _loadFileName or
        /// _userData, so a WriteData after this and before the next load still writes the previous
        /// account's file.
        /// </summary>
        public void ClearAccountData()
        {
            _lancherLoginProggress = LauncherLoginProgress.Unauthenticated;
            _pendingAuthenticationAccId = null;
            _isAccountDataComplete = false;
            _accId = _DefaultUser;
            _account_data = null;
            _communityState = CommunityState.Offline;
            _progress_message = null;
            _requiredChatTermsAgree = false;
            _contentList = new List<ContentInfo>();
            _account_content_list = new List<AccountContent>();
            _avatar_list = new List<GetUserAvatarListResponseModel.AvatarInfo>();
            _accountUniqueConfig = new List<AccountContentUniqueConfig>();
            _contentUniqueConfig = new List<ContentUniqueConfig>();
            _contentTermsCuid = null;
            _request_rereleasenotes = true;
            _loginUserDataHelper.SetAccId(null);
            _firstStart = true;
        }

        /// <summary>
        /// Sets _accId before loading, so the id changes even when the load returns false. Example:
        /// accId "abc" gives _loadFileName "abc_settings", calls the login helper with "abc", and
        /// returns LoadData's result.
        /// </summary>
        public bool LoadSettingFileByAccId(string accId)
        {
            _accId = accId;
            if (_DefaultUser != accId)
            {
                _loginUserDataHelper.SetAccId(accId);
            }
            _loadFileName = $"{_accId}_settings";
            return LoadData();
        }

        public void LoadSettingFile(string path, string accId = _DefaultUser)
        {
            // A null or empty path or accId returns at once, leaving _path and the current account
            // unchanged.
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(accId))
                return;

            _path = path;

            LoadSettingFileByAccId(accId);
        }

        // UserSetting <- datastore
        public void CreateUserSettings(string accId, UserSettingModel userSetting)
        {
            // Saves the given model under the accId's file name, through writeBridge if there is
            // one, otherwise by overwriting the local file. It then switches _accId and
            // _loadFileName and reloads, so _userData comes from what was just written. Unlike
            // LoadSettingFileByAccId, it does not call _loginUserDataHelper.SetAccId.
            _logger.LogDebug("[FILE CREATE START]--------------------------------------");

            var data = JsonUtility.SerializeToString(userSetting);

            var loadFileName = $"{accId}_settings";

            if (writeBridge != null)
            {
                _logger.LogInformation($"WriteData() -> bridge");
                // Only the UserSettingModel JSON is sent here, but LoadData's bridge branch parses
                // readBridge's result as a TotalSettingModel with Global and User parts.
                writeBridge(loadFileName, data);
            }
            else
            {
                var filePath = _path + loadFileName;
                _logger.LogDebug($"[FILE PATH]" + filePath + $" EXIST:" + (File.Exists(filePath)));
                if (Encrypt)
                {
                    data = Encryption.Encrypt(data, EncryptionDefine.USER_SETTINGS_ENC_IV, EncryptionDefine.USER_SETTINGS_ENC_KEY);
                }

                _logger.LogInformation($"WriteData() -> file");
                // append is false, so the file is replaced rather than extended. With
                // Encoding.UTF8 the StreamWriter writes a byte order mark, which the StreamReader
                // in LoadData detects and strips by default.
                using (var sw = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    sw.Write(data);
                }
            }

            _accId = accId;
            _loadFileName = loadFileName;
            LoadData();
            _logger.LogDebug("[FILE CREATE END]--------------------------------------");
        }

        // ファイル -> 読み込み
        public bool LoadData()
        {
            // Returns false when there is no file name, when readBridge returns null, when the
            // bridge data has no User part, or when the local file is missing; otherwise it
            // returns true. The empty-name check comes before _userData is cleared, so in that one
            // case the old data stays loaded.
            _logger.LogDebug("[USER DATA LOAD START]--------------------------------------");
            if (string.IsNullOrEmpty(_loadFileName))
                return false;
            _userData = null;

            var data = "";
            if (readBridge != null)
            {
                _logger.LogInformation($"[LoadData => readBridge]");
                data = readBridge(_loadFileName);
                if (data == null)
                {
                    // The bridge has no data for this name. An empty GlobalSettingModel is created
                    // only if none exists yet, so an earlier global setting survives and later
                    // _global reads do not hit null.
                    if (_global == null)
                    {
                        _global = new GlobalSettingModel();
                        _logger.LogInformation($"[LoadData => grobal none]");
                    }

                    return false;
                }
                else
                {
                    TotalSettingModel totalSetting = data.DeserializeFromJsonString<TotalSettingModel>();

                    // Replaces _global with whatever the bridge supplied, which may be null if the
                    // JSON has no Global part.
                    _global = totalSetting.Global;
                    _userData = totalSetting.User;

                    if (_userData == null)
                        return false;
                }
            }
            else
            {
                _logger.LogInformation($"[LoadData => localfile]");
                // The local-file branch reads only the user part and leaves _global as it was.
                var readPath = _path + _loadFileName;
                var exists = File.Exists(readPath);
                _logger.LogDebug($"[FILE PATH]" + readPath + $" EXIST:" + (exists));
                if (!exists)
                {
                    return false;
                }
                else
                {
                    using (var sr = new StreamReader(readPath))
                    {
                        data = sr.ReadToEnd();
                    }

                    // The file must have been written with the same Encrypt setting and constants,
                    // because this decrypts before the JSON parse.
                    if (Encrypt)
                    {
                        data = Encryption.Decrypt(data, EncryptionDefine.USER_SETTINGS_ENC_IV, EncryptionDefine.USER_SETTINGS_ENC_KEY);
                    }

                    _logger.LogDebug("[FILE READ & DECRYPT]" + data);
                    _userData = data.DeserializeFromJsonString<UserSettingModel>();
                }
            }

            _logger.LogDebug("[USER DATA] Load:" + (_userData !=null) + $" Language:{_userData?.Language} DeviceId:{_global?.DeviceId}");
            // After a load, a non-default account always has a non-null Options, which
            // SetContentAgreeDate, CheckNeedContentTermsAgree and SetUserSettingItem dereference.
            // The default account's Options may stay null.
            if(_accId != _DefaultUser && _userData != null && _userData.Options == null)
            {
                _userData.Options = new UserSettingOptions();
            }

            _logger.LogDebug("[USER DATA LOAD END]--------------------------------------");
            return true;
        }


        /// <summary>
        /// Saves the current _userData under the current _loadFileName, through the bridge if there
        /// is one, otherwise to the local file, encrypting it when Encrypt is set. Only some
        /// setters call it; changes from SetLanguage, SetUserSettingItem and ResetSettingsTheme
        /// stay in memory until something calls WriteData.
        /// </summary>
        public void WriteData()
        {
            _logger.LogDebug("[FILE WRITE START]--------------------------------------");

            var data = JsonUtility.SerializeToString(_userData);
            var writePath = _path + _loadFileName;

            // The file's existence is checked only for this log line, even when the bridge branch
            // will be used.
            _logger.LogDebug("[FILE PATH]" + writePath + $" EXIST:" + (File.Exists(writePath)));
            _logger.LogDebug("[FILE DATA]" + data);

            if (writeBridge != null)
            {
                _logger.LogInformation($"WriteData() -> bridge | " + data);
                writeBridge(_loadFileName, data);
            }
            else
            {
                if (Encrypt)
                {
                    data = Encryption.Encrypt(data, EncryptionDefine.USER_SETTINGS_ENC_IV, EncryptionDefine.USER_SETTINGS_ENC_KEY);
                }
                _logger.LogInformation($"WriteData() -> file");
                using (var sw = new StreamWriter(writePath, false, Encoding.UTF8))
                {
                    sw.Write(data);
                }
            }
            _logger.LogDebug("[FILE WRITE END]--------------------------------------");

        }

        /// <summary>
        /// With no user data it returns null, or LauncherDefaultOption.Language when
        /// returnDefaultValueIfEmpty is true, so GetLanguage(true) always has a value.
        /// </summary>
        public LanguageDefine? GetLanguage(bool returnDefaultValueIfEmpty = false)
        {
            return _userData == null
                ? (returnDefaultValueIfEmpty ? LauncherDefaultOption.Language : (LanguageDefine?)null)
                : _userData.Language;
        }

        public CultureInfo GetCultureInfo()
        {
            // Uses the enum member's name as the culture name. A LanguageDefine member whose name
            // is not a valid culture makes the CultureInfo constructor throw
            // CultureNotFoundException.
            return new CultureInfo(GetLanguage(true).ToString());
        }

        public void SetLanguage(LanguageDefine language)
        {
            _logger.LogDebug($"[SET LANGUAGE] _userData => {_userData != null} language => {language}");
            // Changes the language in memory only. The IsDefined check rejects values with no enum
            // member, which can come from the int overload's cast; those are logged and ignored.
            try
            {
                if (_userData == null)
                {
                    _logger.LogError($"[SET LANGUAGE Error] language => {language} error => User data does not exist.");
                    return;
                }

                if (!Enum.IsDefined(typeof(LanguageDefine), language))
                {
                    _logger.LogError($"[SET LANGUAGE Error] language => {language} error => Nonexistent value.");
                    return;
                }

                _userData.Language = language;
                _logger.LogInformation($"[SET LANGUAGE Success] language =>" + language);
            }
            catch (Exception e)
            {
                _logger.LogError($"[SET LANGUAGE Error] language => {language} error => " + e.Message);
            }
        }

        public void SetLanguage(int languageId)
        {
            try
            {
                // Enum.ToObject accepts any int, so a number with no LanguageDefine member reaches
                // the other overload, which logs it and leaves the language unchanged.
                SetLanguage((LanguageDefine)Enum.ToObject(typeof(LanguageDefine), languageId));
            }
            catch (Exception e)
            {
                _logger.LogError($"[SET LANGUAGE Error] languageId:{languageId} error =>" + e.Message);
            }
        }

        // ログイン情報
        public LauncherLoginProgress GetLoginProggress()
        {
            return _lancherLoginProggress;
        }

        public void SetLoginProggress(LauncherLoginProgress loginProggress)
        {
            _lancherLoginProggress = loginProggress;
        }

        // アカウント指定したファイルの存在確認
        public bool ExistUserSettingFile(string accId)
        {
            // Checks only the local disk, even when bridges are set and reads and writes go
            // through them instead.
            var filePath = _path + $"{accId}_settings";
            return File.Exists(filePath);
        }

        // デバイス固有ID
        public string GetDeviceId()
        {
            return _global?.DeviceId;
        }
        // デバイスにインストールされたBSのパス
        public string GetLauncherPath()
        {
            return _global?.LauncherPath;
        }

        // デバイス固有ID作成
        public string CreateDeviceId()
        {
            // The "N" format gives 32 hex digits with no hyphens. Each call makes a new id and
            // nothing is stored here.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// アカウント unique_id
        /// </summary>
        public string GetAccId()
        {
            return _accId;
        }

        /// <summary>
        /// アカウント情報 
        /// </summary>
        /// <param name="account"></param>
        public void SetAccountData(Account account, string launcher_id = null)
        {
            // The account is always replaced, even by null. _launcher_id changes only when a
            // non-blank value is passed, and ClearAccountData does not reset it.
            _account_data = account;
            if (!string.IsNullOrWhiteSpace(launcher_id))
            { 
                _launcher_id = launcher_id; 
            }
        }
        /// <summary>
        /// アカウント情報の取得
        /// </summary>
        /// <returns></returns>
        public Account GetAccountData()
        {
            return _account_data;
        }
        /// <summary>
        /// ソーシャル通信フラグ
        /// </summary>
        /// <param name="state"></param>
        public void SetcommunityState(CommunityState state)
        {
            _communityState = state;
        }
        /// <summary>
        /// ソーシャル通信フラグ取得
        /// </summary>
        public CommunityState GetCommunityState()
        {
            return _communityState;
        }
        /// <summary>
        /// アカウント情報読み込み中フラグ
        /// </summary>
        /// <param name="state"></param>
        public void SetAccountDataComplete(bool state)
        {
            _isAccountDataComplete = state;
        }

        // アカウント情報読み込み中フラグ
        public bool IsAccountDataComplete()
        {
            return _isAccountDataComplete;
        }
        /// <summary>
        /// コンテンツリストの保存
        /// </summary>
        /// <param name="list"></param>
        public void SetContentList(List<ContentListResponseModel.Content> list, LauncherReleasenotesInfo info = null)
        {
            // A null list is ignored and the previous list kept. Otherwise each entry becomes a
            // new ContentInfo holding only the basic fields, so details added later
            // (SetContentAddData, maintenance, login code, install dir) are lost on each refresh
            // and must be set again.
            if (list == null)
                return;
            _contentList = list.Select(x => new ContentInfo
            {
                cuid = x.cuid,
                content_id = x.content_id,
                name = x.name,
                icon_url = x.icon_url,
                list_display_name = x.list_display_name,
                banner_url = x.banner_url,
            }).ToList();
            if(_request_rereleasenotes)
            { 
                // A null info or a blank message stores null, which makes CheckNeedShowReleseNotes
                // return false.
                _releseNotes = info == null || string.IsNullOrWhiteSpace(info.message) ? null : info;
            }
            _request_rereleasenotes = false;
        }
        /// <summary>
        /// コンテンツ追加画面情報登録
        /// </summary>
        /// <param name="tabModel"></param>
        public void SetContentAddData(ContentTabResponseModel tabModel)
        {
            // Fills screen details into the cached ContentInfo in place. A cuid that is not in the
            // current content list is ignored, so this only has an effect after SetContentList.
            var data = GetContentInfo(tabModel.cuid);
            if (data != null)
            {
                data.install_img_url = tabModel.install_background_url;
                data.background_color = tabModel.background_color;
                data.logo_up_color = tabModel.logo_up_color;
                data.logo_down_color = tabModel.logo_down_color;
                data.font_color = tabModel.font_color;
                data.execute_url = tabModel.execute_url;
                data.terms = tabModel.terms;
                data.is_create_shortcut = tabModel.is_create_shortcut;
                data.support_page_url = tabModel.support_page_url;
                data.login_type = tabModel.login_type;
                data.install_permit = tabModel.install_permit;
            }
        }
        /// <summary>
        /// 指定したコンテンツ情報の取得
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public ContentInfo GetContentInfo(string cuid)
        {
            // Returns the first entry with an equal cuid, or null. The object is shared with
            // _contentList, so setting its fields changes the cache.
            return _contentList.FirstOrDefault(x => x.cuid == cuid);
        }

        /// <summary>
        /// 自動ログインフラグの取得
        /// </summary>
        public bool GetSettingsAutoLogin()
        {
            // Depends on the numeric order of LauncherLoginProgress: at Original_account_logged_on
            // or later it reads the per-account option, otherwise the device-wide global flag.
            if (GetLoginProggress() >= LauncherLoginProgress.Original_account_logged_on)
            {
                return _userData.Options.AutoLogin;
            }
            else
            {
                return _global.auto_login;
            }
        }
        /// <summary>
        /// オプション情報の保存
        /// </summary>
        /// <param name="bsOptions"></param>
        public void SetBsOptions(BsOptionSettingsModel bsOptions)
        {
            // Builds the options model from the raw options, then adds the launcher language and,
            // for each installed entry whose cuid is in the content list, its name, icon,
            // disclosure scope, shortcut flag and whether a support page URL exists. Entries with
            // unknown cuids are skipped.
            var data = new OptionSettingsModel(bsOptions);

            //言語
            data.launcher_language = GetLanguage(true).Value;

            foreach (var item in data.bs_installation_list)
            {
                var contentData = GetContentInfo(item.cuid);
                if (contentData != null)
                {
                    var userScope = GetContentDisclosureScope(item.cuid);
                    //サポート
                    bool isSupportPage = !string.IsNullOrWhiteSpace(contentData.support_page_url);
                    data.AddInstallationList(item, contentData.name, contentData.icon_url, userScope, contentData.is_create_shortcut, isSupportPage);
                }
            }
            //                       contentsフラグ   リストステータス
            //  インストール済み           ◯            ◯
            //  非インストール             ◯            ×
            //  起動していない非パブリック   ×             ×
            var bsContents = data.installation_list.Select(x => x.cuid).ToList();
            // Account contents whose cuid is not already in installation_list are added through
            // the shorter overload, with no shortcut flag, matching the table above. An unknown
            // cuid is skipped here as well.
            var contentLists = _account_content_list.Where(x => !bsContents.Contains(x.cuid)).ToList();
            foreach (var item in contentLists)
            {
                var contentData = GetContentInfo(item.cuid);
                if (contentData != null)
                {
                    var userScope = GetContentDisclosureScope(item.cuid);
                    // サポートページURLがあるのか判定
                    bool isSupportPage = !string.IsNullOrWhiteSpace(contentData.support_page_url);
                    data.AddInstallationList(item.cuid, contentData.name, contentData.icon_url, userScope, isSupportPage);
                }
            }
            _bsOprions = data;
        }
        /// <summary>
        /// オプション情報の取得
        /// </summary>
        /// <returns></returns>
        public OptionSettingsModel GetOptionSettings()
        {
            return _bsOprions;
        }

        /// <summary>
        /// ユーザーの会報公開範囲を返却する
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public DisclosureScope GetContentDisclosureScope(string cuid)
        {
            // Falls back to SocailDefine.DefaultDisclosureScope when the list is empty, the cuid
            // is missing, or its scope is unset. SingleOrDefault throws if two entries share a
            // cuid; SetAccountContent prevents that, but SetAccountContentList stores the list it
            // is given as is.
            if (_account_content_list.Count == 0)
            {
                return SocailDefine.DefaultDisclosureScope;
            }
            var data = _account_content_list.SingleOrDefault(x => x.cuid == cuid);
            if (data == null)
            {
                return SocailDefine.DefaultDisclosureScope;
            }
            if (data.disclosure_scope.HasValue)
            {
                return data.disclosure_scope.Value;
            }
            return SocailDefine.DefaultDisclosureScope;
        }

        /// <summary>
        /// インストールしているコンテンツのファイルパスを
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public string GetContentInstallLocation(string cuid)
        {
            // Returns null before SetBsOptions has run or when the cuid is not in
            // installation_list.
            if (_bsOprions == null)
            {
                return null;
            }
            var info = _bsOprions.installation_list.Where(x => x.cuid == cuid).FirstOrDefault();
            if (info == null)
            {
                return null;
            }
            return info.install_location;
        }
        /// <summary>
        /// コンテンツ利用規約の確認チェック
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public bool CheckNeedContentTermsAgree(string cuid)
        {
            // Returns true as soon as any of the content's terms was never agreed, or was agreed
            // before its terms_update_date. Example: agreed at T1, terms updated at T2 later than
            // T1, gives true. This uses terms_update_date, while GetNextContentTermsAgree compares
            // against confirm_date.
            var data = GetContentInfo(cuid);
            // 利用規約の存在確認
            if (data == null || data.terms == null || data.terms.Count == 0)
            {
                return false;
            }
            foreach (var info in data.terms)
            {
                var lastAgree = _userData.Options.contentTermsAgrees.Where(x => x.cuid == cuid && x.termsId == info.terms_id).Select(x => x.agree_date).FirstOrDefault();
                _logger.LogInformation($"[CheckNeedContentTermsAgree] cuid={cuid} termsId={info.terms_id} terms_update_date={info.terms_update_date} lastAgree={lastAgree}");
                // 未同意チェック
                if (string.IsNullOrWhiteSpace(lastAgree))
                {
                    return true;
                }
                // 規約更新チェック
                var localAgree = TimeUtility.ParseDate(lastAgree);
                var serverConfirm = TimeUtility.ParseDate(info.terms_update_date);
                if (localAgree < serverConfirm)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 個別ライセンスを一時保存しない場合
        /// </summary>
        /// <param name="cuid"></param>
        public void SetContentAgreeDate(string cuid, int termsId)
        {
            // One record per cuid and termsId pair: it is added if missing, otherwise its
            // agree_date is refreshed to now using the "u" format string. The change is saved at
            // once.
            var data = _userData.Options?.contentTermsAgrees?.Where(x => x.cuid == cuid && x.termsId == termsId).FirstOrDefault();
            // 追加
            if (data == null)
            {
                data = new ContentTermsAgree();
                data.cuid = cuid;
                data.termsId = termsId;
                data.agree_date = TimeUtility.NowString("u");
                _userData.Options.contentTermsAgrees.Add(data);
            }
            // 更新
            else
            {
                data.agree_date = TimeUtility.NowString("u");
            }
            this.WriteData();
        }
        /// <summary>
        /// ソーシャル情報を保存
        /// </summary>
        /// <param name="info"></param>
        public void SetProgressMessageInfo(ProgressMessageInfo info)
        {
            _progress_message = info;
        }

        /// <summary>
        /// ソーシャル情報を取得
        /// </summary>
        /// <returns></returns>
        public ProgressMessageInfo GetProgressMessageInfo()
        {
            return _progress_message;
        }

        /// <summary>
        /// 起動中コンテンツ保存
        /// </summary>
        /// <param name="accountContentList"></param>
        public void SetAccountContentList(List<AccountContent> accountContentList)
        {
            // Null becomes an empty list, so Count, Where and RemoveAll in other methods never see
            // null. The list is stored by reference, not copied.
            if (accountContentList != null)
                _account_content_list = accountContentList;
            else
                _account_content_list = new List<AccountContent>();

        }

        /// <summary>
        /// 起動中コンテンツ取得
        /// </summary>
        /// <returns></returns>
        public List<AccountContent> GetAccountContentList()
        {
            return _account_content_list;
        }

        public ProgressMessageInfoDisp GetProgressMessageInfoDisp(ProgressMessageInfo info, bool isMyData = false)
        {
            // With isMyData the argument is ignored and the stored own message is used instead.
            if (isMyData)
            {
                info = _progress_message;
            }
            ProgressMessageInfoDisp data = new ProgressMessageInfoDisp();
            // Returns null when there is no info or its cuid is blank. When the cuid is not in the
            // content list, it returns an object whose message and cuid are null rather than
            // returning null.
            if (info != null && !string.IsNullOrWhiteSpace(info.cuid))
            {
                var contentInfo = GetContentInfo(info.cuid);
                if (contentInfo != null)
                {
                    data.message = info.message;
                    data.cuid = info.cuid;
                    data.icon_url = contentInfo.icon_url;

                    // コンテンツ名
                    data.content_name = contentInfo.name;
                }
                // コンテンツ情報が取得できない場合 プロトコル情報流してない可能性あり
                else
                {
                    data.message = null;
                    data.cuid = null;
                }
                return data;
            }
            return null;
        }
        /// <summary>
        /// オプション設定画面を閉じた際に起動中コンテンツ取得
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<AccountContentDisp> GetAccountContentDispList(List<AccountContent> list, bool isMyData = false)
        {
            // Returns a new list in input order, dropping entries whose cuid is not in the content
            // list. Returns an empty list, never null, when there is no input.
            var result = new List<AccountContentDisp>();
            if (isMyData)
            {
                list = _account_content_list;
            }
            if (list == null || list.Count == 0)
            {
                return result;
            }
            foreach (var item in list)
            {
                var data = GetContentInfo(item.cuid);
                if (data != null)
                {
                    var disp = new AccountContentDisp
                    {
                        user_name = item.user_name,
                        disclosure_scope = item.disclosure_scope,
                        cuid = item.cuid,
                        icon_url = data.icon_url,
                        content_name = data.name,
                    };
                    result.Add(disp);
                }
            };
            return result;
        }

        public List<SimpleContentInfo> GetSimpleContentInfoList()
        {
            // Makes new SimpleContentInfo copies in content-list order, so changes to them do not
            // reach the cache.
            var simpleList = new List<SimpleContentInfo>();
            foreach(var content in _contentList)
            {
                simpleList.Add(new SimpleContentInfo{ cuid = content.cuid, icon_url = content.icon_url, name = content.name});
            }
            return simpleList;
        }
        public void SetAvatarList(List<GetUserAvatarListResponseModel.AvatarInfo> list)
        {
            // Stored sorted by avatar_id in ascending order. OrderBy is a stable sort, so entries
            // with equal ids keep their input order.
            _avatar_list = list.OrderBy(x => x.avatar_id).ToList();
        }
        public List<AvatarInfo> GetAvatarList()
        {
            return _avatar_list;
        }
        public string GetPendingAuthenticationAccId()
        {
            return _pendingAuthenticationAccId;
        }
        public void SetPendingAuthenticationAccId(string pendingAccId)
        {
            _pendingAuthenticationAccId = pendingAccId;
        }
        public List<UserSettingTheme> GetSettingsTheme()
        {
            // Returns the live list, so a caller that changes it changes _userData without saving.
            return _userData.ThemeList;
        }

        public void SetSettingsTheme(UserSettingTheme theme)
        {
            // Theme ids are kept unique. A theme whose id is already present is not added, and the
            // existing entry keeps its old values, yet the data is saved in both cases.
            if (_userData.ThemeList.All(t => t.id != theme.id))
            {
                _userData.ThemeList.Add(theme);
            }
            WriteData();
        }

        public void ResetSettingsTheme(string id)
        {
            // Removes only the first theme with that id, and does not save. UseShopItem saves
            // afterwards on both of its paths.
            var removeTheme = _userData.ThemeList.FirstOrDefault(t => t.id == id);
            if (removeTheme != null)
            {
                _userData.ThemeList.Remove(removeTheme);
            }
        }

        /// <summary>
        /// アチーブメント情報を取得
        /// <summary>
        /// <returns></returns>
        public AccountAchievementInfo GetAchievementInfo()
        {
            return _achievementInfo;
        }

        /// <summary>
        /// アチーブメント情報を保存
        /// <summary>
        public void SetAchievementInfo(AccountAchievementInfo achievementInfo)
        {
            _achievementInfo = achievementInfo;
            // Sorts the same object the caller passed, newest update_date first. DateTime.Parse
            // uses the current culture and throws FormatException on an unparsable date.
            _achievementInfo.contents = _achievementInfo.contents
                .OrderByDescending(e => DateTime.Parse(e.update_date))
                .ToList();
        }

        /// <summary>
        /// ショップ情報を取得
        /// <summary>
        public ShopInfo GetShopInfo()
        {
            return _shopInfo;
        }

        /// <summary>
        /// ショップ情報を保存
        /// <summary>
        public void SetShopInfo(ShopInfo shopInfo)
        {
            // Marks as in use every shop item whose item_id matches a saved theme id, so the shop
            // shows the currently applied themes. Themes with an empty id are skipped.
            _shopInfo = shopInfo;
            foreach (var theme in GetSettingsTheme())
            {
                if (!String.IsNullOrEmpty(theme.id))
                {
                    var ownShopItem = _shopInfo.items
                        .FirstOrDefault(n => n.item_id == theme.id);
                    if (ownShopItem != null)
                    {
                        ownShopItem.isUse = true;
                    }
                }
            }
        }

        /// <summary>
        /// ショップ表示用変数を変更
        /// <summary>
        public void ExchangeShopItem(string itemId)
        {
            // An unknown id is ignored. SingleOrDefault throws if two items share an item_id.
            var exchangeItem = _shopInfo.items
                .SingleOrDefault(n => n.item_id == itemId);
            if (exchangeItem != null)
            {
                exchangeItem.isOwn = true;
            }
        }

        /// <summary>
        /// ショップ表示用変数を変更
        /// <summary>
        public string UseShopItem(string itemId, bool isUse)
        {
            // Allows at most one item in use per content_unique_id and returns the id of an item
            // it deselected, or "". Example: A and B share content_unique_id X and A is in use;
            // selecting B clears A and its theme, saves B's theme and returns A's id. If B was
            // already in use, B itself is found, removed and added again.
            var oldItemId = "";
            var selectItem = _shopInfo.items
                .SingleOrDefault(n => n.item_id == itemId);
            if (selectItem != null)
            {
                UserSettingTheme theme = null;
                if (isUse)
                {
                    // 同じコンテンツ固有IDのアイテムがあったら選択を打ち消す
                    var removeItem = _shopInfo.items
                        .SingleOrDefault(n => n.isUse == true && n.content_unique_id == selectItem.content_unique_id);
                    if (removeItem != null)
                    {
                        removeItem.isUse = false;
                        oldItemId = removeItem.item_id;
                        ResetSettingsTheme(removeItem.item_id);
                    }
                    theme = new UserSettingTheme()
                    {
                        id = selectItem.item_id,
                        cuid = selectItem.content_unique_id,
                        BackgroundUrl = selectItem.image_url,
                        FontColor = selectItem.font_color,
                        BackgroundColor = selectItem.background_color
                    };
                    selectItem.isUse = true;
                    SetSettingsTheme(theme);
                }
                else
                {
                    selectItem.isUse = false;
                    ResetSettingsTheme(itemId);
                    // Saves here because ResetSettingsTheme does not; the select path saves
                    // through SetSettingsTheme.
                    WriteData();
                }
            }
            return oldItemId;
        }

        /// <summary>
        /// チャット利用規約合意画面必須フラグを保存
        /// <summary>
        public void SetRequiredChatTermsAgree(bool flag)
        {
            this._requiredChatTermsAgree = flag;
        }

        /// <summary>
        /// チャット利用規約合意画面必須フラグを取得
        /// <summary>
        public bool GetRequiredChatTermsAgree()
        {
            return this._requiredChatTermsAgree;
        }
        /// <summary>
        /// コンテンツがメンテナンス中かどうか
        /// <summary>
        public bool IsContentMaintenance(string cuid)
        {
            // An unknown cuid counts as not in maintenance. The flag lives on the cached
            // ContentInfo, so the next SetContentList resets it.
            var data = GetContentInfo(cuid);
            if (data == null)
            {
                return false;
            }
            return data.is_maintenance;
        }
        public void SetContentMaintenance(string cuid, bool isMaintenance)
        {
            var data = GetContentInfo(cuid);
            if (data == null)
            {
                return;
            }
            data.is_maintenance = isMaintenance;
        }

        public void SetAccountContent(AccountContent content)
        {
            // Removes any entry with the same cuid and then appends, so an updated content moves
            // to the end of the list.
            if (_account_content_list.Count > 0)
            {
                _account_content_list.RemoveAll(x => x.cuid == content.cuid);
            }
            _account_content_list.Add(content);
        }

        DateTime? IUserSettingDataHelper.GetCacheClearDate(string windowsUserName)
        {
            // An explicit interface implementation, callable only through IUserSettingDataHelper.
            // Returns null when there is no entry for this Windows user name or its date is blank;
            // _global must not be null.
            var setting = _global.windows_user_settings?.FirstOrDefault(x => x.UserName == windowsUserName);
            var objStr = setting?.CacheClearDate;
            if (string.IsNullOrWhiteSpace(objStr))
            {
                return null;
            }
            return TimeUtility.ParseDate(objStr);
        }

        public void SetDefaultContent(string cuid)
        {
            // Saved at once. Like GetDefaultContent, it needs _userData to be loaded.
            _userData.DefaultContent = cuid;
            WriteData();
        }

        public string GetDefaultContent()
        {
            return _userData.DefaultContent;
        }

        /// <summary>
        /// Uses += so each call adds another subscriber instead of replacing one. All write
        /// handlers run, but a multicast Func returns only the last handler's result. Once set,
        /// reads and writes go through these instead of files.
        /// </summary>
        public void SetBridgeServiceMethod(Action<string, string> wb, Func<string, string> rb)
        {
            this.writeBridge += wb;
            this.readBridge += rb;
        }
        public event Action<string, string> writeBridge;
        public event Func<string, string> readBridge;

        public string GetContentGroupKey()
        {
            // A null or blank key is returned as "" so callers never get null.
            if (string.IsNullOrWhiteSpace(_contentGroupKey))
            {
                return "";
            }
            return _contentGroupKey;
        }

        public void SetContentGroupKey(string key)
        {
            _contentGroupKey = key;
        }
        /// <summary>
        /// 指定通知を表示するかどうか判定
        /// </summary>
        /// <param name="toastKey"></param>
        /// <returns></returns>
        public bool IsNotificationDisp(ToastKey toastKey)
        {
            // ForceDisplay is always shown. Everything else is false until SetBsOptions has run
            // and Options exists, and false whenever the master notification_function_display
            // switch is off. All and User just mirror that switch, and unlisted keys are false.
            if (toastKey == ToastKey.ForceDisplay)
            {
                return true;
            }
            //まだ設定情報更新が入っていない場合はfalseで返却
            if (_bsOprions == null || _userData.Options == null)
            {
                return false;
            }
            var result = false;
            //通知機能全体のフラグ判定
            if (_userData.Options.notification.notification_function_display)
            {
                switch (toastKey)
                {
                    //Noritce
                    case ToastKey.FriendRequest:
                        result = _userData.Options.notification.n_friend_request_received;
                        break;
                    case ToastKey.FriendLogin:
                        result = _userData.Options.notification.n_friend_login;
                        break;
                    case ToastKey.ChatMessage:
                        result = _userData.Options.notification.n_message_reception;
                        break;
                    case ToastKey.GroupInvitation:
                        result = _userData.Options.notification.n_invite_to_chat_group;
                        break;
                    // ContentUpdate reads the installation-complete flag; the n_update_complete
                    // flag is set by SetUserSettingItem but not read here.
                    case ToastKey.ContentUpdate:
                        result = _userData.Options.notification.n_installation_complete;
                        break;
                    case ToastKey.ContentStartLauncherMinimize:
                        result = _userData.Options.notification.n_content_start_launcher_minimize;
                        break;
                    case ToastKey.PerformanceAchievement:
                        result = _userData.Options.notification.n_performance_achievement;
                        break;
                    case ToastKey.All:
                    case ToastKey.User:
                        result = _userData.Options.notification.notification_function_display;
                        break;
                    default:
                        break;
                }
            }

            return result;
        }
        /// <summary>
        /// 指定通知の音を鳴らすかどうか判定
        /// </summary>
        /// <param name="toastKey"></param>
        /// <returns></returns>
        public bool IsNotificationSound(ToastKey toastKey)
        {
            // Follows IsNotificationDisp but reads the s_ flags. There is no separate sound master
            // switch, so turning off notification_function_display silences every key except
            // ForceDisplay.
            if (toastKey == ToastKey.ForceDisplay)
            {
                return true;
            }
            //まだ設定情報更新が入っていない場合はfalseで返却
            if (_bsOprions == null || _userData.Options == null)
            {
                return false;
            }
            var result = false;
            //通知機能全体のフラグ判定
            if (_userData.Options.notification.notification_function_display)
            {
                switch (toastKey)
                {
                    //Sound
                    case ToastKey.FriendRequest:
                        result = _userData.Options.notification.s_friend_request_received;
                        break;
                    case ToastKey.FriendLogin:
                        result = _userData.Options.notification.s_friend_login;
                        break;
                    case ToastKey.ChatMessage:
                        result = _userData.Options.notification.s_message_reception;
                        break;
                    case ToastKey.GroupInvitation:
                        result = _userData.Options.notification.s_invite_to_chat_group;
                        break;
                    case ToastKey.ContentUpdate:
                        result = _userData.Options.notification.s_installation_complete;
                        break;
                    case ToastKey.ContentStartLauncherMinimize:
                        result = _userData.Options.notification.s_content_start_launcher_minimize;
                        break;
                    case ToastKey.PerformanceAchievement:
                        result = _userData.Options.notification.s_performance_achievement;
                        break;
                    case ToastKey.All:
                    case ToastKey.User:
                        result = _userData.Options.notification.notification_function_display;
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// オプション設定ビューから変更された設定を保存する
        /// </summary>
        /// <param name="model"></param>
        public bool SetUserSettingItem(UpdateSettingItem model)
        {
            // Returns true for a known target_name and false otherwise. Changes are made in memory
            // only and the caller must call WriteData. "launcher_language" returns true even when
            // SetLanguage rejects the number.
            bool result = true;
            switch (model.target_name)
            {
                case "app_quit_dialog_display":
                    _userData.Options.notification.app_quit_dialog_display = model.target_value.StringToBool();
                    break;
                case "notification_function_display":
                    _userData.Options.notification.notification_function_display = model.target_value.StringToBool();
                    break;
                //Notice
                case "n_friend_request_received":
                    _userData.Options.notification.n_friend_request_received = model.target_value.StringToBool();
                    break;
                case "n_friend_login":
                    _userData.Options.notification.n_friend_login = model.target_value.StringToBool();
                    break;
                case "n_message_reception":
                    _userData.Options.notification.n_message_reception = model.target_value.StringToBool();
                    break;
                case "n_invite_to_chat_group":
                    _userData.Options.notification.n_invite_to_chat_group = model.target_value.StringToBool();
                    break;
                case "n_installation_complete":
                    _userData.Options.notification.n_installation_complete = model.target_value.StringToBool();
                    break;
                case "n_update_complete":
                    _userData.Options.notification.n_update_complete = model.target_value.StringToBool();
                    break;
                case "n_content_start_launcher_minimize":
                    _userData.Options.notification.n_content_start_launcher_minimize = model.target_value.StringToBool();
                    break;
                case "n_performance_achievement":
                    _userData.Options.notification.n_performance_achievement = model.target_value.StringToBool();
                    break;
                //Sound
                case "s_friend_request_received":
                    _userData.Options.notification.s_friend_request_received = model.target_value.StringToBool();
                    break;
                case "s_friend_login":
                    _userData.Options.notification.s_friend_login = model.target_value.StringToBool();
                    break;
                case "s_message_reception":
                    _userData.Options.notification.s_message_reception = model.target_value.StringToBool();
                    break;
                case "s_invite_to_chat_group":
                    _userData.Options.notification.s_invite_to_chat_group = model.target_value.StringToBool();
                    break;
                case "s_installation_complete":
                    _userData.Options.notification.s_installation_complete = model.target_value.StringToBool();
                    break;
                case "s_update_complete":
                    _userData.Options.notification.s_update_complete = model.target_value.StringToBool();
                    break;
                case "s_content_start_launcher_minimize":
                    _userData.Options.notification.s_content_start_launcher_minimize = model.target_value.StringToBool();
                    break;
                case "s_performance_achievement":
                    _userData.Options.notification.s_performance_achievement = model.target_value.StringToBool();
                    break;
                //Language (the value is the LanguageDefine number of the settings page's language_list)
                case "launcher_language":
                    // int.Parse runs here, outside SetLanguage's try, so a non-numeric or
                    // out-of-range value throws out of this method.
                    SetLanguage(int.Parse(model.target_value));
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 通知設定を返却する
        /// </summary>
        /// <returns></returns>
        public NotificationSettings GetNotificationSettings()
        {
            return _userData?.Options?.notification;
        }

        /// <summary>
        /// 指定したコンテンツのインストール情報を取得
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public InstallationInfo GetContentOptionSetting(string cuid)
        {
            // Returns null when options are not built yet or no installation entry has this cuid.
            return _bsOprions?.installation_list.Where(x => x.cuid == cuid)?.FirstOrDefault();
        }

        ///<summary>
        /// コンテンツのリモートインストールフォルダの保存（cuid)
        ///</summary>
        public void SetInstallDirectory(string cuid, string dir)
        {
            var content = GetContentInfo(cuid);
            // An unknown cuid or a blank dir is ignored. The value lives on the cached ContentInfo
            // and is lost on the next SetContentList.
            if (content == null || string.IsNullOrWhiteSpace(dir))
            {
                return;
            }
            content.install_dir_name = dir;
        }

        // Launcher用の利用規約取得
        public void SetContentTermsList(string cuid, List<ContentTermsInfo> termsList)
        {
            // Only one content's pending terms are held at a time; each call replaces the previous
            // cuid and list.
            _contentTermsCuid = cuid;
            _contentTerms = termsList;
        }

        // 表示するべきコンテンツの利用規約
        public ContentTermsInfo GetNextContentTermsAgree(string cuid, int exceptTermsId = -1)
        {
            // Goes through _contentTerms in order and returns the first term, other than
            // exceptTermsId, that was never agreed or was agreed before its confirm_date; returns
            // null when none is left. The cuid argument is used for the agreement lookup and is
            // not compared with _contentTermsCuid.
            _logger.LogDebug("[GetNextContentTermsAgree] count:" + _contentTerms?.Count);
            if (_contentTerms == null || _contentTerms.Count == 0)
            {
                return null;
            }
            foreach (var termsInfo in _contentTerms)
            {
                _logger.LogDebug("[GetNextContentTermsAgree] termsInfo:" + termsInfo.terms_id);
                if (termsInfo.terms_id != exceptTermsId)
                {
                    var lastAgree = _userData.Options.contentTermsAgrees.Where(x => x.cuid == cuid && x.termsId == termsInfo.terms_id).Select(x => x.agree_date).FirstOrDefault();
                    _logger.LogDebug("[GetNextContentTermsAgree] lastAgree => " + lastAgree + "　confirm_date => " + termsInfo.confirm_date);
                    // 未同意チェック
                    if (string.IsNullOrWhiteSpace(lastAgree))
                    {
                        return termsInfo;
                    }
                    // 規約更新チェック
                    var localAgree = TimeUtility.ParseDate(lastAgree);
                    var serverConfirm = TimeUtility.ParseDate(termsInfo.confirm_date);
                    if (localAgree < serverConfirm)
                    {
                        return termsInfo;
                    }
                }
            }
            return null;
        }

        public void SetAccountContentUniqueConfigList(List<AccountContentUniqueConfig> uniqueConfig)
        {
            // Null becomes an empty list so the Where in GetAccountContentUniqueConfigList never
            // sees null.
            if (uniqueConfig == null)
            {
                _accountUniqueConfig = new List<AccountContentUniqueConfig>();
            }
            else
            {
                _accountUniqueConfig = uniqueConfig;
            }
        }
        public void SetContentUniqueConfigList(string cuid, List<ContentUniqueConfigInfo> options)
        {
            // Stored by content_id, found through the cuid in the content list; an unknown cuid is
            // ignored. An existing entry's configs are replaced, otherwise a new entry is added.
            // This list is separate from _contentList, so a content refresh keeps it, but
            // ClearAccountData empties it.
            var content = GetContentInfo(cuid);
            if (content == null)
            {
                return;
            }
            var content_id = content.content_id;
            var data = _contentUniqueConfig.FirstOrDefault(x => x.content_id == content_id);
            if (data != null)
            {
                data.configs = options;
            }
            else
            {
                _contentUniqueConfig.Add(new ContentUniqueConfig { content_id = content_id, configs = options });
            }
        }

        // 必須or初期値の設定を返す
        public List<ContentUniqueConfigInfo> GetContentUniqueConfigList(string contentId)
        {
            var data = _contentUniqueConfig.FirstOrDefault(x => x.content_id == contentId);
            if (data != null)
            {
                return data.configs;
            }
            return null;
        }

        // ユーザー選択
        public List<AccountContentUniqueConfig> GetAccountContentUniqueConfigList(string contentId = null)
        {
            // A blank id returns the live list; any other id returns a new filtered list.
            if (string.IsNullOrWhiteSpace(contentId))
            {
                return _accountUniqueConfig;
            }
            else
            {
                return _accountUniqueConfig.Where(x => x.content_id == contentId).ToList();
            }
        }

        // コンテンツ起動引数を返すcontent_unique_idは変更の可能性があるのでcuidで引っ張る
        public string GetContentStartParams(string cuid)
        {
            // Builds a space-separated argument string. For each content config, in order, it uses
            // the user's choice, found by config name and then item_name, else the item marked
            // default, else nothing. Example: the user picked an item whose start_arguments are
            // "-q high", and the next config's default is "-windowed", giving "-q high -windowed".
            // Returns null for an unknown cuid and "" when there are no configs.
            var content = GetContentInfo(cuid);
            if (content == null)
            {
                return null;
            }
            var content_id = content.content_id;
            var contentConfigs = GetContentUniqueConfigList(content_id);
            var accountConfigs = GetAccountContentUniqueConfigList(content_id);
            var result = "";

            if (contentConfigs != null && contentConfigs.Count > 0)
            {
                foreach (var config in contentConfigs)
                {
                    bool selected = false;
                    // ユーザー選択があるか？
                    var mySelect = accountConfigs.FirstOrDefault(x => x.name == config.config_name);
                    if (mySelect != null)
                    {
                        var result_user = config.items.FirstOrDefault(x => x.item_name == mySelect.value);
                        if (result_user != null)
                        {
                            // Adds a space only when something is already in result, so the string
                            // never starts with a space.
                            result += result.Length > 0 ? " " + result_user.start_arguments : result_user.start_arguments;
                            selected = true;
                        }
                    }
                    // なければデフォルト
                    if (selected == false)
                    {
                        var result_def = config.items.FirstOrDefault(x => x.is_default == true);
                        if (result_def != null)
                        {
                            result += result.Length > 0 ? " " + result_def.start_arguments : result_def.start_arguments;
                            selected = true;
                        }
                    }
                }
            }
            return result;
        }

        public string GetContentLoginCode(string cuid)
        {
            // The code lives on the cached ContentInfo, so it is null for unknown cuids and after
            // a SetContentList refresh.
            var data = GetContentInfo(cuid);
            if (data == null)
            {
                return null;
            }
            return data.code;
        }
        public void SetContentLoginCode(string cuid, string code)
        {
            var data = GetContentInfo(cuid);
            if (data == null)
            {
                return;
            }
            data.code = code;
        }
        public bool RequestRereleasenotes()
        {
            return _request_rereleasenotes;
        }
        public bool CheckNeedShowReleseNotes()
        {
            // Returns false once notes were shown in this session or when no notes with a
            // release_date are held. Otherwise it returns true if this account never recorded a
            // shown date, or if the recorded date is earlier than the server's release_date.
            if (_firstShowReleseNotes || _releseNotes == null || String.IsNullOrWhiteSpace(_releseNotes.release_date))
            {
                return false;
            }
            var lastDisplay = _userData.ShowReleseNotesDate;
            // 未表示チェック
            if (string.IsNullOrWhiteSpace(lastDisplay))
            {
                return true;
            }
            // サーバー情報更新チェック
            var localDisplay = TimeUtility.ParseDate(lastDisplay);
            var serverRelease = TimeUtility.ParseDate(_releseNotes.release_date);
            return localDisplay < serverRelease;
        }

        public void SetReleseNotesDate()
        {
            if (_releseNotes == null || String.IsNullOrWhiteSpace(_releseNotes.release_date))
            {
                return;
            }
            // The server's release_date string is stored as is, so the next check compares equal
            // dates and returns false. It is saved at once and also suppressed for this session.
            this._userData.ShowReleseNotesDate = _releseNotes.release_date;
            WriteData();
            _logger.LogInformation("[SetReleseNotesDate]" + this._userData.ShowReleseNotesDate);
            _firstShowReleseNotes = true;
        }

        public LauncherReleasenotesInfo GetReleasenotesInfo()
        {
            return _releseNotes;
        }

        public string GetLauncherId()
        {
            return _launcher_id;
        }

        public bool IsFirstStart()
        {
            return _firstStart;
        }
        public void SetFirstStart(bool isFirstStart)
        {
            _firstStart = isFirstStart;
        }
        public bool IsLanrafenMailAuth()
        {
            return _lanrafenMailAuth;
        }
        public bool IsAccountMailAuth()
        {
            return _accountMailAuth;
        }
        /// <summary>
        /// Both mail-auth flags are always set together; until the first call the second one is
        /// true and the first one is false.
        /// </summary>
        public void SetMainAuth(bool lanrafenAuth, bool accountAuth)
        {
            _lanrafenMailAuth = lanrafenAuth;
            _accountMailAuth = accountAuth;
        }
        // 通知受信時刻を記憶
        public void SetSetNoticeToastDateTime(DateTime lastTime)
        {
            // Only moves forward. It skips saving when there is no user data, for the default or
            // null account, and when the stored time is equal to or later than lastTime; each
            // forward move is saved at once.
            if (_userData == null || _accId == null || _accId == _DefaultUser || _userData.NoticeToastDateTime >= lastTime)
            {
                return;
            }

            _userData.NoticeToastDateTime = lastTime;
            this.WriteData();
            _logger.LogInformation($"[SetSetNoticeToastDateTime] update {lastTime}");
        }
    }
}
