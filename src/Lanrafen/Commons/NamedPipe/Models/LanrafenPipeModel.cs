namespace Lanrafen.Commons.NamedPipe.Models
{
    /// <summary>
    /// Chooses both the peer and whether messages are serialized. Echo sends the text as-is.
    /// </summary>
    public enum PipeType
    {
        /// <summary>
        ///エコーテストのみ、シリアル化なし
        /// </summary>
        Echo,

        /// <summary>
        ///パッチャーとランチャーの通信
        /// </summary>
        Runner,

        /// <summary>
        ///パッチャーBridgeServer通信
        /// </summary>
        Launcher
    }

    /// <summary>
    /// This is an enum named Action. Files that import this namespace and System still resolve
    /// Action&lt;...&gt; to the delegate, because this enum is not generic.
    /// </summary>
    public enum Action
    {
        Echo,

        CreatePipe,

        CreatedPipe,
    }

    public enum PatcherAction
    {
        /// <summary>
        /// Pipe作成完了
        /// </summary>
        CreatedPipe,

        /// <summary>
        /// ファイルダウンロード要求
        /// </summary>
        ExecuteDownload,

        /// <summary>
        /// ダウンロード完了
        /// </summary>
        DownloadFinished,

        /// <summary>
        /// ファイルインストール要求
        /// </summary>
        ExecuteInstall
    }

    /// <summary>
    /// The numeric value is the wire command. The first three members have implicit values 0, 1 and
    /// 2, and the later blocks are pinned: 1xxx are launcher requests, 2xxx are notices from the
    /// service, 3xxx tray start, 4xxx setting update, 5xxx toasts, 6xxx tray quit. Adding a member
    /// without a value after one of the blocks continues that block's numbering, for example one
    /// added after ContentPlayCompleted would get 1021 and clash with ServiceState. Always give new
    /// members an explicit value.
    /// </summary>
    public enum LauncherAction
    {
        /// <summary>
        /// Pipe作成完了
        /// </summary>
        CreatedPipe,

        /// <summary>
        /// シンプル設定読み込み要求
        /// </summary>
        ReadTotalSetting,

        /// <summary>
        /// ユーザー設定書き込み要求
        /// </summary>
        WriteUserSetting,

        /// <summary>
        /// ログイン要求
        /// </summary>
        Login = 1001,

        /// <summary>
        /// ログアウト要求
        /// </summary>
        Logout = 1002,

        /// <summary>
        /// コンテンツ状態取得要求
        /// </summary>
        ContentState = 1003,

        /// <summary>
        /// コンテンツインストール要求
        /// </summary>
        ContentInstall = 1004,

        /// <summary>
        /// コンテンツアップデート要求
        /// </summary>
        ContentUpdate = 1005,

        /// <summary>
        /// コンテンツアンインストール要求
        /// </summary>
        ContentUnInstall = 1006,

        /// <summary>
        /// コンテンツ一時停止要求
        /// </summary>
        ContentChangePause = 1007,

        /// <summary>
        /// コンテンツ操作キャンセル要求
        /// </summary>
        ContentChangeCancel = 1008,

        /// <summary>  
        /// コンテンツログイン準備完了通知
        /// </summary>
        ContentLoginCcompleted = 1009,

        /// <summary>　　　　　　　　
        /// コンテンツプレイ要求
        /// </summary> 
        ContentPlay = 1010,

        /// <summary>
        /// コンテンツ検証要求
        /// </summary>
        ContentCheck = 1011,

        /// <summary>
        /// コンテンツ更新ファイルリスト要求
        /// </summary>
        GetContentInstallInfo = 1012,

        /// <summary>
        /// ショートカット作成要求
        /// </summary>
        CreateShortcuts = 1013,

        /// <summary>
        /// 設定取得
        /// </summary>
        GetSettings = 1014,

        /// <summary>
        /// ユーザ設定更新要求
        /// </summary>
        UpdateSetting = 1015,

        /// <summary>
        /// アプリケーション終了要求
        /// </summary>
        Quit = 1016,

        /// <summary>
        /// Launcher初期化完了
        /// </summary>
        LauncherInitialized = 1017,

        /// <summary>
        /// Launcherアップデート
        /// </summary>
        LauncherUpdate = 1018,

        /// <summary>
        /// コンテンツダウンロード再開要求
        /// </summary>
        ContentChangeResume = 1019,

        /// <summary>
        /// プレイ終了通知
        /// </summary>
        ContentPlayCompleted = 1020,

        /// <summary>
        /// サービス状態取得
        /// </summary>
        ServiceState = 1021,

        /// <summary>
        /// サービス停止
        /// </summary>
        StopService = 1022,

        /// <summary>
        /// 中断リクエストの受取
        /// </summary>
        ContactInterrupt = 1023,

        /// <summary>
        /// キャッシュ削除
        /// </summary>
        DeleteCache = 1024,

        /// <summary>
        /// コンテンツログイン要求
        /// </summary>
        ContentLogin = 2001,

        /// <summary>
        /// コンテンツランチャー起動要求
        /// </summary>
        StartContentsLauncher = 2002,

        /// <summary>
        /// コンテンツ操作でエラー発生通知
        /// </summary>
        ContentsOperationError = 2003,

        /// <summary>
        /// アップデート強制終了通知
        /// </summary>
        ForceUpdateFinish = 2004,

        /// <summary>
        /// 必要な情報を更新通知
        /// </summary>
        NotifyUpdateTotalSetting = 2005,

        /// <summary>
        /// ランチャーアップデートエラー通知
        /// </summary>
        LauncherUpdateError = 2006,

        /// <summary>
        /// 中断リクエスト
        /// </summary>
        ResponseInterrupt = 2007,

        /// <summary>
        /// コンテンツ操作トレイ起動
        /// </summary>
        StartContentsTray = 3001,

        /// <summary>
        /// 設定更新
        /// </summary>
        UpdateTotalSetting = 4001,
        /// <summary>
        /// Toast commands use the 5xxx range. UpdateLastAllToastTime pairs with
        /// BsAction.UpdateLastAllToastTime.
        /// </summary>
        ShowToast = 5001,
        UpdateLastAllToastTime = 5002,

        /// <summary>
        /// トレイの終了
        /// </summary>
        QuitTray = 6001,
    }

    /// <summary>
    /// エラーコード定義
    /// </summary>
    public enum ContentsOperationErrorCode
    {
        /// <summary>
        /// エラー無し
        /// </summary>
        None = 0,

        /// <summary>
        /// プレイファイルが存在しない。
        /// </summary>
        PlayNotFound = 1,

        /// <summary>
        /// メンテナンス中
        /// </summary>
        Maintenance = 2,

        /// <summary>
        /// アプリ起動許可がされていないもの。
        /// </summary>
        UnauthorizedStartApp = 3,

        /// <summary>
        /// インストールのコマンド実行に失敗
        /// </summary>
        FailedInstallCommand = 4,

        /// <summary>
        /// リクエスト失敗
        /// </summary>
        FailedRequest = 5,

        /// <summary>
        /// プレイ失敗
        /// </summary>
        FailedPlay = 6,

        /// <summary>
        /// アンインストールのコマンド実行に失敗
        /// </summary>
        FailedUninstallCommand = 7
    }

    /// <summary>
    /// ランチャーアップデート時のエラーコード定義
    /// </summary>
    public enum LauncherUpdateErrorCode
    {
        /// <summary>
        /// エラー無し
        /// </summary>
        None = 0,

        /// <summary>
        /// アプリ起動許可がされていないもの。
        /// </summary>
        UnauthorizedStartApp = 3
    }

    /// <summary>
    /// サービスの状態（実行中の処理）
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// 待機中
        /// </summary>
        Standby = 0,

        /// <summary>
        /// インストール・更新中
        /// </summary>
        InstallingUpdating = 1,

        /// <summary>
        /// アンインストール中
        /// </summary>
        UnInstalling = 2,

        /// <summary>
        /// 再配置中
        /// </summary>
        Relocating = 3,

        /// <summary>
        /// Windowsサービス未登録
        /// </summary>
        NotRegistered = 4,

        /// <summary>
        /// Windowsサービス登録済み（未起動）
        /// </summary>
        Registered = 5
    }

    /// <summary>
    /// エラーコード定義
    /// </summary>
    public enum BsErrorCode
    {
        /// <summary>
        /// エラー無し
        /// </summary>
        None = 0,

        /// <summary>
        /// 通常のエラー
        /// </summary>
        Error = 1,

        /// <summary>
        /// タイムアウト
        /// </summary>
        TimeOut = 2,

        /// <summary>
        /// ログイン要求されている
        /// </summary>
        LoginRequired = 1000,

        /// <summary>
        /// 現在メンテナンス中です
        /// </summary>
        Maintenance = 2000,

        /// <summary>
        /// コンテンツに関するメンテナンス
        /// </summary>
        ContentMaintenance = 2001
    }

    /// <summary>
    /// <para>- コンテンツのステータス</para>
    /// <para>・C#のみで利用する。</para>
    /// <para></para>
    /// <para>- 未対応状態「何もやっていない。」</para>
    /// <para>NotInstalled</para>
    /// <para></para>
    /// <para>- コンテンツ管理「何にも動いていない状態」</para>
    /// <para>Standby</para>
    /// <para></para>
    /// <para>- アップデート必要</para>
    /// <para>UpdateRequired</para>
    /// <para></para>
    /// <para>- アップデート中</para>
    /// <para>Updating</para>
    /// <para>-アップデートダウンロード中</para>
    /// <para>UpdateDownloading</para>
    /// <para></para>
    /// <para>- インストール中</para>
    /// <para>Installing</para>
    /// <para> -インストールダウンロード中</para>
    /// <para>InstallDownloading</para>
    /// <para></para>
    /// <para>- アンインストール作業中</para>
    /// <para>PreparingUnInstall</para>
    /// <para></para>
    /// <para>- アンインストール中</para>
    /// <para>UnInstalling</para>
    /// <para></para>
    /// <para>- 起動中</para>
    /// <para>Playing</para>
    /// <para></para>
    /// <para>- 再配置中</para>
    /// <para>Relocating</para>
    /// <para></para>
    /// <para>- 検証中</para>
    /// <para>Checking</para>
    /// </summary>
    public enum ContentState
    {
        /// <summary> 未対応 </summary>
        NotInstalled = 0,
        /// <summary> コンテンツ管理情報の編集可能 </summary>
        Standby = 1,
        /// <summary> アップデートが必要 </summary>
        UpdateRequired = 2,
        /// <summary> アップデート中 </summary>
        Updating = 3,
        /// <summary> アップデートダウンロード中 </summary>
        UpdateDownloading = 4,
        /// <summary> インストール中 </summary>
        Installing = 5,
        /// <summary> インストールダウンロード中 </summary>
        InstallDownloading = 6,
        /// <summary> アンインストール作業中 </summary>
        PreparingUnInstall = 7,
        /// <summary> アンインストール中 </summary>
        UnInstalling = 8,
        /// <summary> 起動中 </summary>
        Playing = 9,
        /// <summary> 再配置中 </summary>
        Relocating = 10,
        /// <summary> 検証中 </summary>
        Checking = 11,
        /// <summary> メンテナンス中 </summary>
        Maintenance = 12
    }

    /// <summary>
    /// <para>- コンテンツに対して指示する内容の範囲</para>
    /// <para>・C#のみで利用する。</para>
    /// <para></para>
    /// <para>- ダウンロードの開始指示。（未対応の場合）</para>
    /// <para>Download</para>
    /// <para></para>
    /// <para>- インストール。（未対応の場合・アップデートの場合）</para> 
    /// <para>Install</para>
    /// <para></para>
    /// <para>- アンインストール</para>
    /// <para>UnInstall</para>
    /// <para></para>
    /// <para>- 何らかの作業のキャンセル指示</para>
    /// <para>Cancel</para>
    /// </summary>
    public enum ContentChangeType
    {
        /// <summary> コンテンツ取得の指示 </summary>
        Download = 0,

        /// <summary> コンテンツインストールの指示 </summary>
        Install = 1,

        /// <summary> コンテンツアンインストールの指示 </summary>
        UnInstall = 2,

        /// <summary> コンテンツ変更処理キャンセルの指示 </summary>
        Cancel = 3
    }

    /// <summary>
    /// 汎用情報
    /// </summary>
    public struct ExecuteDownloadParameter
    {
        /// <summary>
        /// Version fields are strings. An empty old_version is the case to check for a first
        /// download.
        /// </summary>
        public string content_id;
        public string old_version;
        public string new_version;
    }
}
