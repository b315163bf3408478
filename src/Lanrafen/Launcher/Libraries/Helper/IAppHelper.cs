using System.Threading.Tasks;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Launcher.Libraries.Helper
{
    /// <summary>
    /// Overall launcher state. Maintenance and Error replace the normal screen. Quiting marks
    /// shutdown in progress.
    /// </summary>
    public enum AppStatus
    {
        Startup,

        TrayOnly,

        Nomal,

        Update,

        Maintenance,

        Error,

        Quiting,
    }

    /// <summary>
    /// Instructions the background service can give the UI, handled by
    /// IAppHelper.BridgeServiceAction.
    /// </summary>
    public enum BsAction
    {
        Alert,

        Maintenance,

        NotifyUpdateTotalSetting,

        /// <summary>
        /// アップデート強制終了通知を行う
        /// </summary>
        ForceUpdateFinish,

        /// <summary>
        /// インストールディレクトリの設定を促す
        /// </summary>
        SetInstallDirectory,

        /// <summary>
        /// 通常の起動を促す。
        /// </summary>
        AppStart,

        /// <summary>
        /// ランチャーのアップデートがあることをユーザーに伝える。
        /// </summary>
        SelfLauncherUpdate,

        /// <summary>
        /// コンテンツ起動と同時にランチャーを終了する。
        /// </summary>
        PlayCompletedClose,

        /// <summary>
        /// インストールのコマンド実行に失敗
        /// </summary>
        InstallCommandError,

        /// <summary>
        /// アンインストールのコマンド実行に失敗
        /// </summary>
        UnInstallCommandError,

        /// <summary>
        /// 全員へのトーストの最終送信時刻を更新する
        /// </summary>
        UpdateLastAllToastTime,
    }

    /// <summary>
    /// App-wide coordination: error handling, maintenance, tray, quit and the service link.
    /// </summary>
    public interface IAppHelper
    {
        /// <summary>
        /// The bool result tells the caller whether the shared handler already dealt with the
        /// exception.
        /// </summary>
        Task<bool> CommonCheckApiException(ApiException ae);

        Task<bool> CommonCheckBsExceptionAsync(BsException bs);

        string GetAppVersionStr();

        Task SendUpdateLauncher(string contents);

        Task FraudAccess();

        Task BridgeServiceDisconnected();

        /// <summary>
        /// When stopped, calls to the service are expected to be skipped. Check
        /// IsStopBrigeServiceAccess before sending.
        /// </summary>
        void SetBrigeServiceAccess(bool stop);

        bool IsStopBrigeServiceAccess();

        bool IsAppBeforeQuit();

        /// <summary>
        /// 指定した日付以後に更新された一時ファイルを削除するリクエストを投げる。
        /// 日付は_pingから取得した"cache.valid_after"の値。
        /// </summary>
        /// <param name="clearDateStr">yyyyMMddHHmmss</param>
        /// <returns></returns>
        Task CrearCache(string clearDateStr);

        /// <summary>
        /// Callers branch on GetAppStatus, so set the status before acting on a state change.
        /// </summary>
        void SetAppStatus(AppStatus appStatus);

        AppStatus GetAppStatus();

        /// <summary>
        /// ログイン情報を消去する
        /// </summary>
        void ClearLoginData();

        /// <summary>
        /// isMaintenance false ends the maintenance of the given type.
        /// </summary>
        Task SignalSendMaintenance(MaintenanceType maintenanceType, bool isMaintenance);

        /// <summary>
        /// BridgeServiceからの指示を受けた場合の動作
        /// </summary>
        void BridgeServiceAction(BsAction action, string message);

        /// <summary>
        /// ステータスがメンテナンス中ならばメンテナンスページに遷移させる
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        void MaintenanceMode(string title, string message);

        Task NoValidContent();

        Task SocialMaintenance(bool isMaintenance);

        /// <summary>
        /// dialogDisp controls whether a dialog is shown when social maintenance is active.
        /// </summary>
        Task<bool> IsSocailMaintenance(bool dialogDisp);

        Task Logout();

        /// <summary>
        /// BridgeServiceに対して_settingの取得を行う
        /// </summary>
        /// <returns></returns>
        Task<bool> BsGetSettings();

        /// <summary>
        /// トレイアプリ起動の保持
        /// </summary>
        /// <param name="startupTray"></param>
        void SetStartupTray(System.Action startupTray);

        /// <summary>
        /// トレイアプリを起動する
        /// </summary>
        void StartupTray();

        /// <summary>
        /// Records whether the tray has started, separately from storing the start action with
        /// SetStartupTray.
        /// </summary>
        void SetIsStartupTray(bool start);

        bool isStratupTray();

        /// <summary>
        /// ディレクトリ存在チェック
        /// </summary>
        /// <param name="path"></param>
        /// <param name="contentDirName"></param>
        /// <param name="beforePath"></param>
        /// <returns></returns>
        bool CheckExistsDir(string path, string contentDirName, string beforePath = null);

        /// <summary>
        /// アプリケーション終了
        /// </summary>
        Task<bool> QuitApp(bool forcedExecution = false);

        /// <summary>
        /// Hides the window without quitting. QuitApp is the exit path.
        /// </summary>
        Task HideApp();

        /// <summary>
        /// Shows the launcher's windows again; the counterpart of HideApp.
        /// </summary>
        void ShowApp();

        /// <summary>
        /// ContentMaintenanceダイアログの表示
        /// </summary>
        Task ShowContentMaintenaceDialog(string cuid);
    }
}
