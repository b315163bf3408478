/*
 * Keeps a registry of the launcher's Electron windows by window type, and opens, positions, shows,
 * hides and closes them, while queuing toast notifications and dialogs for display. Each Create
 * method builds its options and a local page URL and then calls CreateWindow. CreateWindow
 * serializes creation, records the window in the registry under a lock, and attaches the close,
 * move and focus handlers. Init must run first: it starts a 1-second loop that shows one toast
 * window at a time and a 20 ms loop that turns queued dialog requests into dialog windows. Child
 * windows are kept centered on their parents, and parents learn about open modals over IPC.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Nito.AsyncEx;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanrafen.Launcher.Libraries.Helper
{
    /// <summary>
    /// ウインドウ関連ヘルパー
    /// </summary>
    public class WindowControlHelper : IWindowControlHelper
    {
        /// <summary>
        /// Windowタイトル
        /// </summary>
        readonly string _windowTitle = AppDefine.AppName;

        /// <summary>
        /// ウインドウ情報
        /// </summary>
        List<WindowData> _windowIdList;

        /// <summary>
        /// ウインドウ関連ID操作用ロックオブジェクト
        /// </summary>
        readonly object _windowIdLockObj = new object();

        /// <summary>
        /// ウインドウ作成用セマフォ
        /// </summary>
        SemaphoreSlim _semCreate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// ウインドウ移動用セマフォ
        /// </summary>
        SemaphoreSlim _semMove = new SemaphoreSlim(1, 1);

        /// <summary>
        /// ロガー
        /// </summary>
        ILogger<WindowControlHelper> _logger;

        /// <summary>
        /// ユーザー設定データヘルパー
        /// </summary>
        IUserSettingDataHelper _userSettingDataHelper;

        /// <summary>
        /// ポーリング処理　一時保留フラグ
        /// </summary>
        static bool _pollingPause = false;
        /// <summary>
        /// ポーリング処理　終了フラグ
        /// </summary>
        static bool _pollingDispose = false;

        /// <summary>
        /// アプリケーションが終了状態かどうかのフラグ
        /// </summary>
        bool _appQuiting = false;

        /// <summary>
        /// シェーブルコーン起動パラメータから取得したキーの情報
        /// </summary>
        string _shortcutCuid = "";

        /// <summary>
        /// デバッグモード設定
        /// </summary>
        bool _isDebug;

        /// <summary>
        /// DevTool有効フラグ
        /// </summary>
        bool _enableDevTool;

        /// <summary>
        /// ソーシャルウインドウサイズ一時保存用
        /// </summary>
        int[] _beforeSocialWindowSize;

        /// <summary>
        /// ソーシャルチャットメイン画面OPENフラグ
        /// true: 開いている
        /// false: 閉じている
        /// </summary>
        bool _isSocailChatMainOpen = false;

        /// <summary>
        /// ソーシャルチャットメイン画面　ソーシャルチャットウインドウopen close　監視ブロック
        /// FALSE: ソーシャルチャットウインドウopen close　->　ソーシャルチャットメイン画面　表示/非表示状態　一致
        /// TRUE:  ソーシャルチャットウインドウopen close　->　ソーシャルチャットメイン画面　表示/非表示状態　不一致
        /// </summary>
        bool _isSocailChatMainModify = true;

        /// <summary>
        /// 画面ポーリング一時停止管理用
        /// </summary>
        bool _appQuitPause = false;

        /// <summary>
        /// トレイモードで起動した時に抜けるかダイアログで確認中かのフラグ
        /// true: ダイアログを出している
        /// false　：　出していない
        /// </summary>
        bool _isTrayDialog = false;

        /// <summary>
        /// トレイ格納を促すダイアログ表示中かのフラグ
        /// </summary>
        bool _isHideAppDialog = false;

        /// <summary>
        /// トースター表示最低時間(ミリ秒)
        /// </summary>
        readonly int _toasterDisplayMinMilliseconds = 10000;

        /// <summary>
        /// トースター表示リスト
        /// </summary>
        static ConcurrentQueue<ToasterModel> _toastList;

        /// <summary>
        /// サブウインドウが存在するのでトーストを予約する
        /// </summary>
        static ConcurrentQueue<ToasterModel> _reservedToasterModels;

        /// <summary>
        /// ダイアログ表示中用セマフォ
        /// </summary>
        SemaphoreSlim _dialogSemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// ダイアログ表示リスト
        /// </summary>
        readonly ConcurrentQueue<DialogModel> _dialogQueue = new ConcurrentQueue<DialogModel>();

        /// <summary>
        /// ルートウインドウタイプリスト
        /// </summary>
        static readonly ReadOnlyCollection<WindowType> _RootWindowTypes = new List<WindowType>()
        {
            WindowType.Init,
            WindowType.Login,
            WindowType.Logout, //トレイモードからログアウト
            WindowType.Main,
            WindowType.Social
        }.AsReadOnly();

        /// <summary>
        /// ソーシャルウインドウ関連のサイズ定義
        /// </summary>
        private enum SocialWindowDefaultSize
        {
            /// <summary> シェーブルコーンメイン画面以外が開いている状態でのサイズ規定値　幅 </summary>
            Width = 398,
            /// <summary> 高さ規定値　高さ </summary>
            Height = 788,
            /// <summary> ソーシャル画面開いている時の最低サイズ幅 </summary>
            MainOpenMinWidth = 1140,
            /// <summary> ソーシャル画面を開いている状態から閉じるときの押し縮めた時の処理移動量 </summary>
            ShiftPos = 60
        }
        /// <summary>
        /// トースターウインドウ関連のサイズ定義
        /// </summary>
        private enum ToasterWindowSize
        {
            /// <summary> サイズ規定値　幅 </summary>
            Width = 482,
            /// <summary> 高さ規定値　高さ </summary>
            Height = 139
        }
        /// <summary>
        /// ログインウインドウ関連のサイズ定義
        /// </summary>
        private enum LoginWindowSize
        {
            /// <summary> サイズ規定値　幅 </summary>
            Width = 486,
            /// <summary> サイズ規定値　高さ </summary>
            Height = 645
        }

        /// <summary>
        /// The toast queues are static, so building an instance replaces the queues shared by every
        /// instance with new empty ones. The registry starts empty.
        /// </summary>
        public WindowControlHelper(ILogger<WindowControlHelper> logger, IUserSettingDataHelper userSettingDataHelper)
        {
            _logger = logger;
            _userSettingDataHelper = userSettingDataHelper;
            _toastList = new ConcurrentQueue<ToasterModel>();
            _reservedToasterModels = new ConcurrentQueue<ToasterModel>();
            _windowIdList = new List<WindowData>();
        }

        /// <summary>
        /// Setting the quitting flag stops the handlers from CreateWindow from doing their work:
        /// focus forwarding, the modal-close IPC to parents, child re-centering and child
        /// minimizing.
        /// </summary>
        public void AppBeforeQuit()
        {
            this._appQuiting = true;
        }
        /// <summary>
        /// Only this method starts the polling loops and attaches the session switch handler, so no
        /// toast or dialog can appear before it runs. Calling it a second time would start a second
        /// pair of loops.
        /// </summary>
        public void Init(bool isDebug = false)
        {
            _isDebug = isDebug;
            _enableDevTool = isDebug;
            // Dev tools are also turned on when the marker file named by AppDefine exists in the
            // current working directory, even outside debug mode. _isDebug itself is not changed
            // by the file.
            if (File.Exists(@".\" + AppDefine.DevelopmentToolEnableFileName))
            {
                _enableDevTool = true;
            }
            this._logger.LogInformation("DEBUG MODE => " + _enableDevTool);

            //Display light, heavy
            Task.Run(() =>
            {
                //light
                Task l = Polling(1000, this.ShowToast);
                //heavy
                Task h = Polling(20, () =>
                {
                    //ダイアログ表示中はスルー
                    if (_dialogSemaphoreSlim.CurrentCount <= 0)
                    {
                        // A held dialog semaphore means CreateDialogWindow is still building a
                        // window, so this tick is skipped and retried 20 ms later.
                        return;
                    }
                    //データがない場合は表示操作をしない
                    if (_dialogQueue.Count == 0)
                    {
                        // An empty queue means no ShowDialog call is waiting; this is the usual
                        // idle path of the 20 ms loop.
                        return;
                    }

                    // This waits synchronously, so the loop does not tick again until
                    // CreateDialogWindow returns. That happens once the dialog page has finished
                    // loading, or when creation fails.
                    CreateDialogWindow().GetAwaiter().GetResult();
                });
            });


            // The pause flag is static, so one session event pauses or resumes both polling loops.
            // Logoff and lock pause them, logon and unlock resume them, and any other reason
            // leaves the flag unchanged.
            WinNativeAccess.OnSessionSwitch += (reason) =>
            {
                this._logger.LogDebug("on session switch " + reason);
                switch (reason)
                {
                    case SessionSwitchReason.SessionLogoff:
                        //ユーザがログオフしました。
                        _pollingPause = true;
                        break;

                    case SessionSwitchReason.SessionLogon:
                        //ユーザがログオンしました。
                        _pollingPause = false;
                        break;

                    case SessionSwitchReason.SessionLock:
                        //セッションがロックされた。
                        _pollingPause = true;
                        break;

                    case SessionSwitchReason.SessionUnlock:
                        //セッションのロックが解除されました。
                        _pollingPause = false;
                        break;
                    default:
                        break;
                }

            };

        }

        /// <summary>
        /// ポーリング ミリ秒
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <param name="callback"></param>
        async Task Polling(int milliseconds, System.Action callback)
        {

            while (!_pollingDispose)
            {
                // While paused, the interval still elapses but the callback is skipped, so a
                // resume takes effect within one interval. The callback never runs right at start;
                // the 1000 ms loop shows its first toast at least one second after Init.
                if (_pollingPause)
                {
                    await Task.Delay(milliseconds);
                    continue;
                }
                await Task.Delay(milliseconds);
                // The callback is synchronous and the next delay starts only after it returns, so
                // a slow callback stretches the interval between ticks.
                callback();
            }
        }

        /// <summary>
        /// Reports the shared pause flag, which only the session switch events change.
        /// </summary>
        public bool IsPolingPause()
        {
            return _pollingPause;
        }
        public string GetRootUrl(string addUrl)
        {
            return "http://localhost:" + BridgeSettings.WebPort + "/" + addUrl;
        }

        /// <summary>
        /// Checks only the registry, not whether Electron still has the window. Entries are removed
        /// by the OnClosed handlers that CreateWindow attaches.
        /// </summary>
        public bool ExistWindow(WindowType windowType)
        {
            lock (_windowIdLockObj)
            {
                return _windowIdList.Any(n => n.type == windowType);
            }
        }


        /// <summary>
        /// Returns null when no entry of the type is registered, or when none of its ids matches a
        /// live Electron window. With windowId -1 the first match in Electron's list order is
        /// returned. Otherwise only the window with that id is returned, and null if that id is not
        /// among this type's entries.
        /// </summary>
        public BrowserWindow GetWindow(WindowType windowType, int windowId = -1)
        {
            lock (_windowIdLockObj)
            {
                //ウインドウ存在チェック
                if (_windowIdList.All(n => n.type != windowType))
                {
                    return null;
                }
                var windowList = new List<BrowserWindow>();
                //同じタイプのモーダルウインドウは同時出すことが可能
                _windowIdList.FindAll(n => n.type == windowType).ForEach(f =>
                {
                    // Each registry entry is matched to Electron's window list by id. An entry
                    // whose window no longer exists yields no match and is skipped, not returned.
                    var win = Electron.WindowManager.BrowserWindows.Where(wid => wid.Id == f.windowId);
                    var list = win.ToList();
                    //EOLFでAnyがランタイム例外するのでExist判定チェック
                    if (!list.Any())
                    {
                        return;
                    }
                    windowList.AddRange(list);
                });

                _logger.LogDebug($">>>> [GetWindow] search => type:{windowType} windowId:{windowId} listcount:{windowList.Count()}");

                BrowserWindow result;
                // Several windows of one type can exist, because dialogs are created with
                // multipleCreate, so -1 means any one of them.
                if (windowId == -1)
                {
                    result = windowList.FirstOrDefault();
                }
                else
                {
                    result = windowList.Find(n => n.Id == windowId);
                }

                _logger.LogDebug(result != null ?
                  $">>>> [GetWindow] result => type:{windowType} w:{result.Id}" :
                  $">>>> [GetWindow] result => type:{windowType} w:null");
                return result;
            }
        }

        public IEnumerable<BrowserWindow> GetWindows()
        {
            return Electron.WindowManager.BrowserWindows;
        }

        /// <summary>
        /// The result of Enum.TryParse is ignored. A name that does not parse leaves windowType at
        /// the enum's default value, and that type is looked up instead of returning null. Parsing
        /// is case-sensitive and also accepts numeric strings.
        /// </summary>
        public BrowserWindow GetWindowByTypeName(string windowTypeName)
        {
            WindowType windowType;
            Enum.TryParse(windowTypeName, out windowType);
            _logger.LogDebug("[GetWindowByIndexD] index:" + windowTypeName + " enum:" + windowType);

            return GetWindow(windowType);
        }

        /// <summary>
        /// Removes every entry that matches both the type and the id. The Monitor lock is
        /// re-entrant, so SetWindowId can call this while already holding it.
        /// </summary>
        private void RemoveWindowId(WindowType windowType, int windowId)
        {
            lock (_windowIdLockObj)
            {
                if (_windowIdList.Any(n => n.type == windowType && n.windowId == windowId))
                {
                    _windowIdList.RemoveAll(n => n.type == windowType && n.windowId == windowId);
                }
                LogWindowList();
            }
        }

        /// <summary>
        /// Reads the list without taking the lock itself; both callers call it while they hold the
        /// registry lock.
        /// </summary>
        private void LogWindowList()
        {
            string windList = "";
            if (_windowIdList.Count == 0)
            {
                _logger.LogDebug(">>>> [WindowList] Empty");
                return;
            }
            _windowIdList.ForEach(n =>
            {
                windList += $"key={n.type}, val={n.windowId} |";
            });
            _logger.LogDebug(">>>> [WindowList]" + windList);
        }

        /// <summary>
        /// Removing first keeps at most one entry per type and id pair, so registering again
        /// replaces the recorded size. The width and height stored here are the requested sizes
        /// that GetChildWindowBounds later uses for centering. They default to 0 when a caller
        /// passes none.
        /// </summary>
        public void SetWindowId(WindowType windowType, int windowId, int width = 0, int height = 0)
        {
            lock (_windowIdLockObj)
            {
                RemoveWindowId(windowType, windowId);
                _windowIdList.Add(new WindowData()
                {
                    type = windowType,
                    windowId = windowId,
                    width = width,
                    height = height
                });
                LogWindowList();
            }
        }

        /// <summary>
        /// ウインドウ作成
        /// </summary>
        /// <param name="windowType"></param>
        /// <param name="viewPath"></param>
        /// <param name="options"></param>
        /// <param name="parentType"></param>
        /// <param name="multipleCreate"></param>
        /// <param name="sendForcus"></param>
        /// <returns></returns>
        private async Task<BrowserWindow> CreateWindow(WindowType windowType, string viewPath, BrowserWindowOptions options = null, WindowType? parentType = null, bool multipleCreate = false, bool sendForcus = true)
        {
            // Creation is serialized, so the exists check and the registration of a new window
            // cannot interleave between two callers. Every Create method, dialog and toast passes
            // through here.
            using (await _semCreate.LockAsync())
            {
                _logger.LogInformation($"[Create window] start windowType => {windowType}");
                BrowserWindow window = null;
                //作成済みチェック
                if (multipleCreate || !ExistWindow(windowType))
                {
                    if (options != null)
                    {
                        // The title is always overwritten with the app name, whatever the caller
                        // set.
                        options.Title = _windowTitle;
                    }
                    else
                    {
                        options = new BrowserWindowOptions() { Title = _windowTitle };
                    }
                    //開発者ツール
                    if (options.WebPreferences != null)
                    {
                        // Dev tools follow the Init setting, and context isolation is turned off
                        // for every window, whether or not the caller supplied WebPreferences.
                        options.WebPreferences.DevTools = _enableDevTool;
                        options.WebPreferences.ContextIsolation = false;
                    }
                    else
                    {
                        options.WebPreferences = new WebPreferences() { DevTools = _enableDevTool, ContextIsolation = false };
                    }
                    // Windows are always created hidden. Most are shown by the ReadyToShow handler
                    // below; Main and Logout get no such handler.
                    options.Show = false;
                    if (!string.IsNullOrWhiteSpace(viewPath))
                    {
                        window = await Electron.WindowManager.CreateWindowAsync(options, viewPath);
                    }
                    else
                    {
                        window = await Electron.WindowManager.CreateWindowAsync(options, "http://localhost");
                    }

                    // Registration happens before any handler is attached, so GetWindow and
                    // ExistWindow already see the window while the rest of this method runs.
                    this.SetWindowId(windowType, window.Id, options.Width, options.Height);
                    if (windowType != WindowType.Logout &&
                        windowType != WindowType.Main)
                    {
                        window.OnReadyToShow += () => window.Show();
                    }

                    // Electron.HostHook runs the named hook in the Electron host process, with the
                    // window id. It is called only when dev tools are off.
                    if (!_enableDevTool)
                    {
                        //旧launcherに入っていた
                        Electron.HostHook.Call("devtools_enabled", window.Id);
                    }


                    // The parent is the first registered window of parentType. When it is missing,
                    // only an error is logged.
                    if (parentType != null)
                    {
                        var parent = GetWindow((WindowType)parentType, -1);
                        if (parent != null)
                        {
                            window.SetParentWindow(parent);
                            if (sendForcus)
                            {
                                //親が選択中になった場合に子ウインドウを最前列に
                                window.OnFocus += () =>
                                {
                                    try
                                    {
                                        var wp = GetWindow((WindowType)parentType, -1);
                                        if (wp != null && !_appQuiting)
                                        {
                                            wp.Focus();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.LogError("[WindowControlHelperError] OnForcus error => " + e.Message);
                                        _logger.LogError(e.StackTrace);
                                    }
                                };
                            }

                            // On close the child leaves the registry, and the parent, if still
                            // open, receives modal_ctrl with show false and the child's id. This
                            // undoes the SetParentModal message that the Create methods send.
                            window.OnClosed += () =>
                            {
                                try
                                {
                                    RemoveWindowId(windowType, window.Id);
                                    var wp = this.GetWindow((WindowType)parentType, -1);
                                    if (wp != null && !_appQuiting)
                                    {
                                        var ctrl = new ModalIpcModel() { show = false, windowId = window.Id };
                                        Electron.IpcMain.Send(wp, "modal_ctrl", JsonUtility.ToJson(ctrl));
                                    }
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError("[WindowControlHelperError] OnClosed error => " + e.Message);
                                    _logger.LogError(e.StackTrace);
                                }
                            };

                            //親ウインドウの位置に合わせる
                            await SetCenterOfParentWindowFromChild(window);

                        }
                        else
                        {
                            _logger.LogError($"[CreateWindow Error] Parent Not Exist => windowType:{windowType} parent:{parentType}");
                        }
                    }
                    else if (WindowType.Dialog == windowType)
                    {
                        // A dialog with no parent clears the modal state in every other registered
                        // window when it closes. This matches the SetAllModal(true) that
                        // CreateDialogWindow sends once its page has loaded.
                        window.OnClosed += () =>
                        {
                            RemoveWindowId(windowType, window.Id);
                            //全てのモーダルウインドウを非表示にする
                            //ダイアログが表示されていて問題が発生しない箇所はモーダルウインドウがないときのみ
                            SetAllModal(false, window.Id);
                        };
                    }
                    else
                    {
                        // All other windows only leave the registry when they close.
                        window.OnClosed += () =>
                        {
                            RemoveWindowId(windowType, window.Id);
                        };
                    }

                    //トースト
                    if (WindowType.Dialog != windowType &&
                        WindowType.Toast != windowType)
                    {

                        // Only these three types re-center their children on move and resize, so a
                        // Sub or Install child of Main follows Main while it moves.
                        if (windowType == WindowType.Social ||
                            windowType == WindowType.Main ||
                            windowType == WindowType.Login
                            )
                        {

                            // rePosition is shared by this window's move, resize, minimize and
                            // restore handlers. It drops events that arrive while a re-center is
                            // running. Minimize sets it without clearing it, so moves and resizes
                            // are ignored until OnRestore clears it.
                            bool rePosition = false;
                            //親ウインドウを移動したら合わせる
                            window.OnMove += async () =>
                            {
                                if (rePosition == false)
                                {
                                    rePosition = true;
                                    using (await _semMove.LockAsync())
                                    {
                                        if (!_appQuiting)
                                        {
                                            await SetCenterOfParentWindow(window);
                                        }
                                    }
                                    rePosition = false;
                                }
                            };
                            //親ウインドウを移動したら合わせる
                            window.OnResize += async () =>
                            {
                                if (rePosition == false)
                                {
                                    rePosition = true;

                                    using (await _semMove.LockAsync())
                                    {
                                        if (!_appQuiting)
                                        {
                                            // While the social main area is open and not being
                                            // changed by ShowSocialWindowMainArea, user resizes
                                            // are saved so that reopening restores them. Resizes
                                            // made by that method itself are not saved, because it
                                            // sets the modify flag while it works.
                                            if (windowType == WindowType.Social &&
                                                _isSocailChatMainOpen == true && _isSocailChatMainModify == false)
                                            {
                                                _beforeSocialWindowSize = await window.GetSizeAsync();
                                            }

                                            await SetCenterOfParentWindow(window);
                                        }
                                    }
                                    rePosition = false;
                                }
                            };
                            //子ウインドウを最小化
                            //メインだけがターゲット
                            window.OnMinimize += async () =>
                            {
                                // Set for all three types, so re-centering stops for each of them;
                                // only Main also minimizes its child windows.
                                rePosition = true;
                                if (windowType == WindowType.Main)
                                {
                                    using (await _semMove.LockAsync())
                                    {
                                        if (_appQuiting)
                                        {
                                            return;
                                        }
                                        var childs = await window.GetChildWindowsAsync();
                                        foreach (var cw in childs)
                                        {
                                            cw.Minimize();
                                        }
                                    }
                                }
                            };
                            // The maximize state is reported to the page on act_window_max_result,
                            // with the argument maximize or unmaximize.
                            window.OnMaximize += () =>
                            {
                                Electron.IpcMain.Send(window, "act_window_max_result", "maximize");
                            };
                            window.OnUnmaximize += () =>
                            {
                                Electron.IpcMain.Send(window, "act_window_max_result", "unmaximize");
                            };
                            window.OnRestore += () =>
                            {
                                rePosition = false;
                            };
                        }

                        // For these three types the host runs set_new_window_event with the window
                        // id.
                        if (windowType == WindowType.Main ||
                            windowType == WindowType.Sub ||
                            windowType == WindowType.Login)
                        {
                            Electron.HostHook.Call("set_new_window_event", window.Id);
                        }

                    }
                }
                else
                {
                    // Reuse path: the registered window of this type is navigated to viewPath.
                    // Null is returned when the registry has the type but Electron no longer has
                    // the window.
                    window = GetWindow(windowType);
                    if (window == null)
                    {
                        return null;
                    }
                    window.LoadURL(viewPath);
                }

                return window;
            }
        }

        /// <summary>
        /// ウインドウのサイズを取得する
        /// サイズ設定変更が再起動が必要な変更対象のウインドウに対して
        /// 再起動中の状態で位置あわせの処理が動作しないための
        /// 再起動後のウインドウサイズを取得するための処置
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        private async Task<Rectangle> GetChildWindowBounds(BrowserWindow window)
        {
            //Get Child Window Bounds(size/position)
            Rectangle childBounds = await window.GetBoundsAsync();
            // The position comes from Electron, but the width and height are replaced by those
            // recorded in the registry at creation. A window whose real size differs for a while
            // is still centered by its intended size. A window that is not in the registry keeps
            // its real size.
            lock (_windowIdLockObj)
            {
                if (_windowIdList.Any(n => n.windowId == window.Id))
                {
                    var cr = _windowIdList.FirstOrDefault(x => x.windowId == window.Id);
                    //再起動中の位置がずれる要因
                    if (cr.windowId == window.Id)
                    {
                        childBounds.Width = cr.width;
                        childBounds.Height = cr.height;
                    }
                }
                return childBounds;
            }
        }

        /// <summary>
        /// Window フォーカスあわせ
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        private async Task SetCenterOfParentWindow(BrowserWindow window)
        {
            // Each child is centered on this window, then its own children on it, depth first.
            // Example: a parent at (100, 50) sized 1400x788 and a child of 486x645 give X = 100 +
            // trunc(914 / 2) = 557 and Y = 50 + trunc(143 / 2.0) = 121. A child wider than its
            // parent gets a negative offset truncated toward zero, e.g. (400 - 486) / 2.0 = -43.
            try
            {
                //子ウインドウ取得
                var cwList = await window.GetChildWindowsAsync();

                if (cwList.Count <= 0)
                {
                    return;
                }
                //親ウインドウのサイズ取得( X,Y)位置(W,H)サイズ
                var pBounds = await window.GetBoundsAsync();
                foreach (BrowserWindow ch in cwList)
                {
                    var childBounds = await GetChildWindowBounds(ch);
                    //子ウインドウの座標を親ウインドウ中央に合わせる

                    childBounds.X = (int)Math.Truncate(((pBounds.Width - childBounds.Width) / 2.0)) + pBounds.X;
                    childBounds.Y = (int)Math.Truncate(((pBounds.Height - childBounds.Height) / 2.0)) + pBounds.Y;
                    ch.SetBounds(childBounds);

                    //レイヤー構造がある場合ChildWindowのさらにChildWindow最下層以外の場合
                    //ChildWindowも親ウインドウをした位置合わせが必要
                    await SetCenterOfParentWindow(ch);
                }
            }
            catch (Exception e)
            {
                // Any error is logged and ends the whole pass, so later children keep their
                // current positions.
                _logger.LogError("---SetCenterOfParentWindow Error = > " + e.Message);
                _logger.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// Window フォーカスあわせ
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        private async Task SetCenterOfParentWindowFromChild(BrowserWindow window)
        {
            // Uses the same centering arithmetic as SetCenterOfParentWindow, but for one child
            // against its own parent, without going down to grandchildren. CreateWindow calls it
            // right after parenting a new child.
            if (window == null)
            {
                return;
            }
            try
            {
                //親ウインドウ取得
                var p = await window.GetParentWindowAsync();

                // A window with no parent stays where Electron placed it.
                if (p == null)
                {
                    return;
                }
                var pBounds = await p.GetBoundsAsync();
                var childBounds = await GetChildWindowBounds(window);
                //子ウインドウの座標を親ウインドウ中央に合わせる
                childBounds.X = (int)Math.Truncate(((pBounds.Width - childBounds.Width) / 2.0)) + pBounds.X;
                childBounds.Y = (int)Math.Truncate(((pBounds.Height - childBounds.Height) / 2.0)) + pBounds.Y;
                window.SetBounds(childBounds);
            }
            catch (Exception e)
            {
                _logger.LogError("SetCenterOfParentWindowFromChild Error = > " + e.Message);
                _logger.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// The init window has the same 486x645 size as the login window. Closing it quits the app
        /// unless SetAppQuitPause(true) is in effect. In the paused case the quitting flag is
        /// cleared instead, so the handlers that check it act again.
        /// </summary>
        public async Task<BrowserWindow> CreateInitWindow()
        {
            var op = new BrowserWindowOptions()
            {
                Width = 486,
                Height = 645,
                Frame = false,
                Resizable = false,
            };
            var url = GetRootUrl("Init/Index");
            var w = await CreateWindow(WindowType.Init, url, op);
            w.OnClosed += () =>
            {
                if (_appQuitPause == false)
                {
                    _logger.LogDebug($"[INIT CLOSE] _appQuitPause => {_appQuitPause}");
                    Electron.App.Quit();
                }
                else
                {
                    _appQuiting = false;
                }
            };
            return w;
        }
        /// <summary>
        /// logout selects the Logout page and window type. CreateWindow attaches no ReadyToShow
        /// handler for Logout, so that window stays hidden until something shows it, for example
        /// ShowWindow.
        /// </summary>
        public async Task<BrowserWindow> CreateLoginWindow(bool logout = false)
        {

            var op = new BrowserWindowOptions()
            {
                Width = (int)LoginWindowSize.Width,
                Height = (int)LoginWindowSize.Height,
                Frame = false,
                Resizable = false,
            };

            var pagename = "Login";
            WindowType wType = WindowType.Login;

            if (logout)
            {
                pagename = "Logout";
                wType = WindowType.Logout;
                op.Show = false;
            }
            var url = GetRootUrl(pagename + "/Index");
            return await CreateWindow(wType, url, op);
        }

        /// <summary>
        /// コンタクトログイン画面
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public async Task<BrowserWindow> CreateContentLoginWindow(string cuid)
        {
            // Returns null for a blank cuid, or when any Sub window is already registered, so this
            // path never opens a second Sub window.
            if (string.IsNullOrWhiteSpace(cuid))
            {
                return null;
            }
            //サブウインドウの多重起動禁止
            if (ExistWindow(WindowType.Sub))
            {
                return null;
            }

            var url = GetRootUrl("ContentLogin/Index?cuid=" + cuid);
            var op = new BrowserWindowOptions()
            {
                Width = (int)LoginWindowSize.Width,
                Height = (int)LoginWindowSize.Height,
                Frame = false,
                Resizable = false,
                Modal = true
            };
            // Opened as a Sub child of Main, with sendForcus false, so focusing it does not hand
            // focus to Main.
            var w = await CreateWindow(WindowType.Sub, url, op, WindowType.Main, false, false);

            //コンタクトログイン時のモーダル起動処理が後からきて親の表示が前後することがあるので
            //ウインドウ生成終了後に再度親子のモーダル設定を入れる
            if (w != null)
            {
                SetParentModal(WindowType.Main, w.Id);
            }

            return w;
        }

        /// <summary>
        /// メイン画面を表示する。
        /// </summary>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateMainWindow(string loadUrl = "")
        {
            // An explicit loadUrl wins. Otherwise a stored shortcut cuid is passed as a query. The
            // cuid is only read here, not cleared; PickShortCutCuid clears it.
            if (string.IsNullOrWhiteSpace(loadUrl))
            {
                if (string.IsNullOrWhiteSpace(_shortcutCuid))
                {
                    loadUrl = GetRootUrl("Home/Index");
                }
                else
                {

                    loadUrl = GetRootUrl("Home/Index?cuid=" + _shortcutCuid);
                }
            }
            var op = new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 1400,
                Height = 788,
                MinWidth = 1400,
                MinHeight = 788,
                Frame = false
            };
            // The minimum size is clamped to the primary display's work area, while the initial
            // 1400x788 is kept. For example, a 1366x728 work area gives a 1366x728 minimum.
            await SetMinimumSize(op);
            // Main gets no ReadyToShow handler in CreateWindow, so it comes back hidden.
            return await CreateWindow(WindowType.Main, viewPath: loadUrl, options: op);
        }


        /// <summary>
        /// インストール
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public async Task<BrowserWindow> CreateInstallWindow(string cuid)
        {
            // Returns null for a blank cuid or when an Install window is already open. Install is
            // its own type, so it can exist next to an open Sub window.
            if (string.IsNullOrWhiteSpace(cuid) || ExistWindow(WindowType.Install))
            {
                return null;
            }
            var url = GetRootUrl($"Install/Index?cuid=" + cuid);

            var op = new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 820,
                Height = 578,
                Frame = false,
                Resizable = false,
                Maximizable = false,
                Transparent = true,
                Modal = true,
                Movable = false
            };
            // Leaves sendForcus at its default of true, so focusing the install window moves focus
            // to Main.
            var w = await CreateWindow(WindowType.Install, url, op, WindowType.Main);
            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }

            return w;
        }

        /// <summary>
        /// ソーシャルチャットウインドウを作成します
        /// </summary>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateSocialWindow(string param = "")
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                param = GetRootUrl("Social/Index");
            }
            var op = new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = (int)SocialWindowDefaultSize.Width,
                Height = (int)SocialWindowDefaultSize.Height,
                Frame = false,
                Resizable = true//親画面リサイズ時の親追従が必要
            };

            // Reads Main's bounds, so Main is expected to be open. The window is placed 60 px
            // right of and below Main's top-left corner. For example, Main at (-100, 20) gives X =
            // -40, clamped to 0, and Y = 80.
            var mainBounds = await GetWindow(WindowType.Main).GetBoundsAsync();
            op.X = mainBounds.X + (int)SocialWindowDefaultSize.ShiftPos;
            op.Y = mainBounds.Y + (int)SocialWindowDefaultSize.ShiftPos;

            if (op.X < 0)
                op.X = 0;
            if (op.Y < mainBounds.Y)
                op.Y = 0;

            // Only the height is restored from the saved size. The width starts at the 398 px
            // panel width, because the main area is marked closed below.
            if (_beforeSocialWindowSize != null)
            {
                op.Height = _beforeSocialWindowSize[1];
            }
            _isSocailChatMainOpen = false;

            return await CreateWindow(WindowType.Social, viewPath: param, op);
        }
        /// <summary>
        /// シェーブルコーンメイン部分の表示/非表示状態
        /// </summary>
        /// <param name="open">true 表示 / false 非表示</param>
        /// <returns></returns>
        public async Task ShowSocialWindowMainArea(bool open)
        {
            // A call that asks for the current state does nothing, so the size saving and resizing
            // below run only on a real open or close switch.
            if (_isSocailChatMainOpen == open)
            {
                return;
            }

            // While the modify flag is set, the Social window's resize handler stores no sizes, so
            // resizes made here are not taken as the user's choice.
            _isSocailChatMainModify = true;
            try
            {
                var window = GetWindow(WindowType.Social);
                if (window == null)
                {
                    return;
                }
                var windowSize = await window.GetSizeAsync();

                _logger.LogDebug("========= [ShowSocialWindowMainArea]=============");
                _logger.LogDebug($"[ShowSocialWindowMainArea] width=>{windowSize[0]} height=>{windowSize[1]}");
                _logger.LogDebug($"[ShowSocialWindowMainArea] isOpen=>{ _isSocailChatMainOpen}");

                // On the first switch with no saved size, the open width defaults to 1140 and the
                // current height is kept.
                if (_beforeSocialWindowSize == null)
                {
                    _beforeSocialWindowSize = new int[] { (int)SocialWindowDefaultSize.MainOpenMinWidth, windowSize[1], };
                }

                var display = await Electron.Screen.GetPrimaryDisplayAsync();
                var maxWidth = display.WorkArea.Width;


                // Opening raises the minimum to 1140x788, clamped to the work area. It allows
                // maximize and full screen up to the work area, then animates to the saved size.
                if (open)
                {
                    if (_isSocailChatMainOpen == true)// sideしかない場合にopen動作すると画面が狂うから
                    {
                        return;
                    }

                    _logger.LogDebug($"[ShowSocialWindowMainArea] Open width =>{_beforeSocialWindowSize[0]} height => {windowSize[1]}");

                    //フルスクリーンにした時に表示サイズが安定しないので一旦アクティブにする
                    await SetMinimumSize(window, (int)SocialWindowDefaultSize.MainOpenMinWidth, (int)SocialWindowDefaultSize.Height);
                    window.SetFullScreenable(true);
                    window.SetMaximizable(true);
                    window.SetMaximumSize(display.WorkArea.Width, display.WorkArea.Height);
                    window.SetSize(_beforeSocialWindowSize[0], _beforeSocialWindowSize[1], true);
                    _isSocailChatMainOpen = true;

                }
                else
                {
                    //閉じる
                    if (_isSocailChatMainOpen)
                    {
                        //開いている状態で非表示にするので
                        //サイズを保存しておく
                        //閉じている最小以外のサイズ
                        _beforeSocialWindowSize = windowSize;
                    }

                    //最大化を戻す
                    bool maximized = await window.IsMaximizedAsync();
                    // The size to restore was read before unmaximizing, so a maximized window's
                    // full size is what the next open brings back.
                    if (maximized)
                    {
                        window.Unmaximize();
                    }

                    //左画面外にはみ出していたら左にまで戻す
                    var p = await window.GetPositionAsync();
                    // Only a left overflow is corrected; the vertical position is kept.
                    if (p[0] < 0)
                    {
                        window.SetPosition(0, p[1]);
                    }
                    _logger.LogDebug($"[ShowSocialWindowMainArea] Close pos.x =>{p[0]} pox.y => {p[1]}");

                    //フルスクリーンを封印する
                    window.SetFullScreenable(false);
                    window.SetMaximizable(false);
                    // The window is then held to 398 px wide, with any height up to the work area,
                    // and keeps its current height.
                    await SetMinimumSize(window, (int)SocialWindowDefaultSize.Width, (int)SocialWindowDefaultSize.Height);
                    window.SetMaximumSize((int)SocialWindowDefaultSize.Width, display.WorkArea.Height);
                    window.SetSize((int)SocialWindowDefaultSize.Width, windowSize[1], true);
                    _isSocailChatMainOpen = false;

                }

            }
            catch (Exception e)
            {
                // A failure is logged as a warning, and the state flag keeps its previous value.
                _logger.LogWarning("ShowSocialWindowMainArea Error:" + e.Message);
                _logger.LogWarning(e.StackTrace);
            }

            // Cleared after a completed switch or a logged error.
            _isSocailChatMainModify = false;
        }
        /// <summary>
        /// ウインドウの最小サイズを設定する
        /// </summary>
        /// <param name="w"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private async Task SetMinimumSize(BrowserWindow w, int width, int height)
        {
            // Takes the smaller of the request and the work area in each dimension. For example,
            // 1140x788 on a 1280x720 work area becomes 1140x720.
            var display = await Electron.Screen.GetPrimaryDisplayAsync();
            int fw = display.WorkArea.Width < width ? display.WorkArea.Width : width;
            int fh = display.WorkArea.Height < height ? display.WorkArea.Height : height;
            w.SetMinimumSize(fw, fh);
        }

        /// <summary>
        /// 利用可能サイズ以上の場合は利用可能サイズの最大Windowサイズに再定義する
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        private async Task SetMinimumSize(BrowserWindowOptions op)
        {
            // Changes only MinWidth and MinHeight; Width and Height stay as given, so the window
            // may still start larger than the work area.
            var display = await Electron.Screen.GetPrimaryDisplayAsync();
            if (display.WorkArea.Width < op.MinWidth)
            {
                op.MinWidth = display.WorkArea.Width;
            }
            if (display.WorkArea.Height < op.MinHeight)
            {
                op.MinHeight = display.WorkArea.Height;
            }
        }

        /// <summary>
        /// トーストのデータをDequeue：取得して削除する
        /// </summary>
        /// <returns></returns>
        public ToasterModel GetNextToastData()
        {
            // Removes and returns the oldest toast that ShowToast queued for display, or null when
            // none is queued. Until the queued toast is taken, the polling path does not take a
            // new reserved toast.
            if (_toastList.TryDequeue(out var data))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// ウインドウ表示
        /// </summary>
        /// <param name="windowTypes"></param>
        public void ShowWindow(List<WindowType> windowTypes = null)
        {
            // A null or empty list means every registered type. A type registered twice appears
            // twice, and GetWindow returns its first window each time, so this method never shows
            // the other windows of that type.
            lock (_windowIdLockObj)
            {
                var list = windowTypes != null ? new List<WindowType>(windowTypes) : new List<WindowType>();

                if (list.Count == 0)
                {
                    foreach (var t in _windowIdList)
                    {
                        list.Add(t.type);
                    }
                }

                foreach (var w in list)
                {
                    var window = GetWindow(w);
                    window?.Show();
                }
            }
        }

        /// <summary>
        /// ウインドウ非表示
        /// </summary>
        /// <param name="windowTypes"></param>
        public void HideWindow(List<WindowType> windowTypes = null)
        {
            lock (_windowIdLockObj)
            {
                var list = windowTypes != null ? new List<WindowType>(windowTypes) : new List<WindowType>();

                if (list.Count == 0)
                {
                    foreach (var t in _windowIdList)
                    {
                        list.Add(t.type);
                    }
                }

                foreach (var w in list)
                {
                    // Toast windows are skipped, so a visible notification stays while the other
                    // windows are hidden.
                    if (w == WindowType.Toast)
                    {
                        continue;
                    }
                    var window = GetWindow(w);
                    window?.Hide();
                }

            }
        }

        /// <summary>
        /// ウインドウクローズ rawなclose
        /// </summary>
        /// <param name="windowTypes"></param>
        private void CloseWindow(List<WindowType> windowTypes = null, int windowId = -1)
        {
            lock (_windowIdLockObj)
            {
                var list = windowTypes != null ? new List<WindowType>(windowTypes) : new List<WindowType>();
                if (list.Count == 0)
                {
                    foreach (var t in _windowIdList)
                    {
                        list.Add(t.type);
                    }
                }
                foreach (var w in list)
                {
                    // With windowId -1 the first window of each type is closed. With a specific
                    // id, only a type that owns that id closes anything. This overload does not
                    // ask whether the window is closable.
                    var window = GetWindow(w, windowId);
                    window?.Close();
                }
            }
        }

        /// <summary>
        /// ウインドウのクローズキャンセル対応
        /// </summary>
        /// <param name="windowType"></param>
        /// <param name="windowId"></param>
        /// <returns></returns>
        public async Task CloseWindow(WindowType windowType, int windowId = -1)
        {
            // Asks Electron whether the window is closable and leaves it open otherwise. A missing
            // window is ignored.
            var window = GetWindow(windowType, windowId);

            if (window == null)
            {
                return;
            }
            bool closeable = await window.IsClosableAsync();

            _logger.LogDebug($"[window closeable] {windowType} {windowId} => {closeable}");
            if (closeable)
            {
                window.Close();
            }
        }

        /// <summary>
        /// トーストページ表示用ウインドウの作成
        /// </summary>
        /// <returns></returns>
        private async Task<BrowserWindow> CreateToasterWindow()
        {
            // Created at (0, 0) and moved to the screen corner by ShowToast. Without
            // multipleCreate, an existing Toast window would be navigated again rather than a
            // second one opened.
            return await CreateWindow(WindowType.Toast, GetRootUrl("Toast/Index"), new BrowserWindowOptions()
            {
                Height = (int)ToasterWindowSize.Height,
                Width = (int)ToasterWindowSize.Width,
                Resizable = false,
                Fullscreen = false,
                Transparent = true,
                Frame = false,
                X = 0,
                Y = 0,
                AlwaysOnTop = true
            });
        }

        /// <summary>
        /// トーストを表示する
        /// トースター表示リストにデータがない場合：なにもしない
        /// </summary>
        private void ShowToast()
        {
            // Polling tick: it returns when both queues are empty or a toast window is still open,
            // so this path puts at most one toast on screen.
            if (_reservedToasterModels.Count <= 0 && _toastList.Count <= 0)
            {
                return;
            }
            //すでに発行中のトースターがある場合
            {
                var toastwindow = GetWindow(WindowType.Toast);
                if (toastwindow != null)
                {
                    return;
                }
            }

            // A reserved toast is taken only when the display queue is empty, that is after
            // GetNextToastData has handed out the previous toast. Otherwise null is passed and
            // that call ends at once. The task is not awaited, so the tick returns while the toast
            // runs its course.
            _ = ShowToast(_toastList.Count <= 0 && _reservedToasterModels.TryDequeue(out var reserved) ? reserved : null);
        }

        /// <summary>
        /// トースター表示用のウインドウを作成して表示する
        /// </summary>
        /// <param name="data">トースト通知情報</param>
        private async Task ShowToast(ToasterModel data)
        {
            try
            {
                // A toast without a key is dropped without sound.
                if (data == null || data.toast_key == null)
                {
                    return;
                }
                // User settings decide per key whether to show the toast and whether to play the
                // sound. The model's own sound value is overwritten, so the sound=true set by
                // ReserveSystemToast is replaced here.
                bool disp = _userSettingDataHelper.IsNotificationDisp(data.toast_key.Value);
                data.sound = _userSettingDataHelper.IsNotificationSound(data.toast_key.Value);

                // A notification the user has hidden can still play its sound.
                if (!disp)
                {
                    if (data.sound == true)
                    {
                        SoundController.PlaySoundAlias("Notification.Default");
                    }
                    return;
                }

                // Enqueued before the window is created; GetNextToastData hands it out from this
                // queue.
                _toastList.Enqueue(data);

                var toastwindow = await CreateToasterWindow();
                if (toastwindow == null)
                {
                    _logger.LogWarning("Toaster window not found");
                    return;
                }
                //表示中のウインドウだけを消すように表示ウインドウのidを消さなように取っておく
                WindowData windowData;
                lock (_windowIdLockObj)
                {
                    windowData = _windowIdList.FirstOrDefault(x => x.type == WindowType.Toast);
                }

                var d = await Electron.Screen.GetPrimaryDisplayAsync();
                Rectangle r = d.WorkArea;

                // The toast goes to the bottom-right corner of the primary work area. For example,
                // a 1920x1040 work area starting at (0, 0) gives (1920 - 482, 1040 - 139) = (1438,
                // 901). The work area's X and Y shift the toast when the area does not start at 0.
                toastwindow.ShowInactive();
                //アクティブ化すると　下にあるウインドウがアクティブ化するので　ON TOPで表示しているのでShowInactiveで表示
                toastwindow.SetPosition(r.Width - (int)ToasterWindowSize.Width + r.X, r.Height - (int)ToasterWindowSize.Height + r.Y, false);

                if (data != null && data.sound == true)
                {
                    SoundController.PlaySoundAlias("Notification.Default");
                }
                _logger.LogDebug($"display toast " + r.X + " " + r.Y + " " + r.Width + " " + r.Height);

                // The toast stays at least 10000 ms and then closes through the closable check. No
                // other toast opens meanwhile, because the polling tick sees the Toast window.
                await Task.Delay(_toasterDisplayMinMilliseconds);

                //トースターの終了処理
                await CloseWindow(WindowType.Toast, windowData.windowId);
            }
            catch (Exception e)
            {
                _logger.LogWarning("ShowToast Error:" + e.Message);
            }
        }

        /// <summary>
        /// Reserved toasts are shown by the 1-second polling loop, one at a time and in order, each
        /// after the display queue has emptied.
        /// </summary>
        public void ReserveToast(ToasterModel data)
        {
            _reservedToasterModels.Enqueue(data);
        }

        /// <summary>
        /// システムトーストを予約します。
        /// </summary>
        /// <param name="body">本文</param>
        public void ReserveSystemToast(string body, ToastKey? toastKey = null)
        {
            // With no key given, a system toast uses ToastKey.All, id 0 and the NotSend action
            // type, so its visibility follows the setting for that key.
            _logger.LogDebug("ReserveSystemToast " + body);
            ReserveToast(new ToasterModel()
            {
                action_type = ToastActionType.NotSend,
                title = AppDefine.AppName,
                body = body,
                icon = SocailDefine.BANDANA_ICON_URL,
                id = 0,
                send_param = "1",
                toast_type = ToastType.General,
                toast_key = toastKey == null ? ToastKey.All : (ToastKey)toastKey,
                sound = true
            });
        }

        /// <summary>
        /// 規約画面を表示
        /// </summary>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateTermsWindow(string loadUrl)
        {
            // A blank loadUrl falls back to Terms/Content. An open Sub window blocks a second one,
            // and null is returned.
            if (string.IsNullOrWhiteSpace(loadUrl))
            {
                loadUrl = GetRootUrl("Terms/Content");
            }
            //サブウインドウの多重起動禁止
            if (ExistWindow(WindowType.Sub))
            {
                return null;
            }

            var op = new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 470,
                Height = 396,
                Frame = false,
                Resizable = false,
                Maximizable = false,
                Modal = true,
                Movable = false
            };
            var w = await CreateWindow(WindowType.Sub, viewPath: loadUrl, op, WindowType.Main);
            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }

            return w;
        }

        /// <summary>
        /// ソーシャルチャットの規約表示ウインドウを表示する。
        /// </summary>
        /// <returns></returns>
        public async Task<BrowserWindow> CreateSocialTermsWindow()
        {
            var url = GetRootUrl("Terms/Chat");

            //サブウインドウの多重起動禁止
            if (ExistWindow(WindowType.Sub))
            {
                return null;
            }

            // UseContentSize makes 537x292 the size of the page content rather than of the outer
            // window.
            var op = new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 537,
                Height = 292,
                Frame = false,
                Resizable = false,
                Maximizable = false,
                Modal = true,
                Movable = false,
                UseContentSize = true
            };

            var w = await CreateWindow(WindowType.Sub, viewPath: url, op, WindowType.Main);
            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }
            return w;
        }



        /// <summary>
        /// ダイアログページ表示用ウインドウの作成
        /// </summary>
        /// <returns></returns>
        private async Task<BrowserWindow> CreateDialogWindow()
        {
            // Holds the dialog semaphore for the whole build, and the 20 ms loop skips its ticks
            // while it is held. The head of the queue is read with First, not removed;
            // GetDialogData removes it.
            using (await _dialogSemaphoreSlim.LockAsync())
            {
                // First would throw on an empty queue; the polling caller checks that the queue is
                // non-empty before calling.
                DialogModel model = _dialogQueue.First();
                _logger.LogDebug("[OPEN DIALOG] " + JsonUtility.ToJson(model.displayInfo));

                if (!string.IsNullOrWhiteSpace(model.displayInfo.controlId))
                {
                    NotificationSettings n = _userSettingDataHelper.GetNotificationSettings();

                    switch (model.displayInfo.controlId)
                    {
                        case "app_quit_dialog_display":
                            // A quit dialog the user has turned off is taken from the queue
                            // without being shown and answered with Ok, as if it had been
                            // confirmed, so its caller stops waiting.
                            if (n.app_quit_dialog_display == false)
                            {
                                //ダイアログデータを消しておく
                                GetDialogData();
                                SetHideAppDialogFlag(false);
                                model.OnClick(model.Id, DialogButtonSelect.Ok, null);
                                return null;
                            }
                            break;
                        default:
                            break;
                    }
                }

                BrowserWindow dw = null;
                try
                {
                    string url = GetRootUrl("Dialog/Index");

                    // The height is 305 for debug error dialogs, 270 for CheckBoxConfirm and 240
                    // otherwise; the width is fixed at 482.
                    int height = 240;
                    if (model.displayInfo.isDebug)
                    {
                        //暗号化解除の場合
                        height = 305;
                    }
                    else
                    {
                        if (model.displayInfo.type == DialogType.CheckBoxConfirm)
                        {
                            height = 270;
                        }
                    }

                    // A dialog with a parent is modal to it, fixed in place and kept off the
                    // taskbar. One without a parent is movable and not modal. multipleCreate lets
                    // several dialog windows exist at once.
                    dw = await CreateWindow(WindowType.Dialog, url, new BrowserWindowOptions()
                    {
                        BackgroundColor = "#d1d1d1",
                        Width = 482,
                        Height = height,
                        Resizable = false,
                        Fullscreenable = false,
                        Maximizable = false,
                        Frame = false,
                        Show = false,
                        Modal = model.displayInfo.parent != null ? true : false,
                        Movable = model.displayInfo.parent == null ? true : false,
                        SkipTaskbar = model.displayInfo.parent != null ? true : false
                    }, model.displayInfo.parent, true);

                    if (dw == null)
                    {
                        _logger.LogDebug("[OPEN DIALOG Error]");
                        return dw;
                    }

                    // A quit dialog ends the app when it closes, unless SetAppQuitPause(true) is
                    // in effect at that moment.
                    if (model.displayInfo.appQuit == true)
                    {
                        dw.OnClosed += () =>
                        {
                            _logger.LogDebug($"[DIALOG CLOSE] _appQuitPause => {_appQuitPause}");
                            if (_appQuitPause == false)
                            {
                                Electron.App.Quit();
                            }
                        };
                    }

                    if (!string.IsNullOrWhiteSpace(model.displayInfo.controlId))
                    {
                        switch (model.displayInfo.controlId)
                        {
                            // When it closes, tray_dialog clears the tray dialog flag and
                            // app_quit_dialog_display clears the hide-app flag.
                            case "tray_dialog":
                                dw.OnClosed += () =>
                                {
                                    _logger.LogDebug("[DIALOG CLOSE] tray_dialog");
                                    SetTrayDialogFlag(false);
                                };
                                break;
                            case "app_quit_dialog_display":
                                dw.OnClosed += () =>
                            {
                                _logger.LogDebug("[DIALOG CLOSE] app_quit_dialog_display");
                                SetHideAppDialogFlag(false);
                            };
                                break;
                            default:
                                break;
                        }
                    }

                    // The method waits until the page has loaded. By then the window id is on the
                    // model and the modal IPC has gone out, before the semaphore is released and
                    // the polling loop moves on.
                    AsyncAutoResetEvent r = new AsyncAutoResetEvent(false);
                    // Stored so that ShowDialog's click handler closes exactly this dialog window.
                    model.WindowId = dw.Id;
                    dw.WebContents.OnDidFinishLoad += () =>
                    {
                        // With a parent, only that parent learns about the modal; without one,
                        // every other registered window receives modal_ctrl with show true.
                        if (model.displayInfo.parent != null)
                        {
                            SetParentModal((WindowType)model.displayInfo.parent, dw.Id);
                        }
                        else
                        {
                            //全てのモーダルウインドウを非表示にする
                            //ダイアログが表示されていて問題が発生しない箇所はモーダルウインドウがないときのみ
                            SetAllModal(true, dw.Id);
                        }
                        r.Set();
                    };
                    await r.WaitAsync();

                }
                catch (Exception e)
                {
                    // An error is logged, and the window is still returned, which may be null.
                    _logger.LogError("[DIALOG ERROR] " + e.Message);
                    _logger.LogError("[DIALOG ERROR] " + e.StackTrace);
                }
                return dw;
            }
        }

        /// <summary>
        /// 次のダイアログデータの取得
        /// </summary>
        /// <returns></returns>
        public DialogModel GetDialogData()
        {
            // Removes and returns the head of the queue, the same model CreateDialogWindow read,
            // or null when the queue is empty. The count check and TryDequeue are separate steps,
            // so TryDequeue can still fail and give null.
            if (_dialogQueue.Count > 0)
            {
                if (!_dialogQueue.TryDequeue(out DialogModel data))
                {
                    return null;
                }
                return data;
            }
            return null;
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        /// <param name="info">表示引数</param>
        /// <param name="OnClick">ボタン押下時コールバック</param>
        /// <returns></returns>
        public async Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect, string> OnClick, bool closeDialog = true)
        {
            // Queues the request for the 20 ms loop. The method then waits until model.OnClick is
            // called with Ok or Cancel.
            var model = new DialogModel(info);
            _dialogQueue.Enqueue(model);

            bool isEnd = false;
            // The caller's callback runs for every button before any filtering, so it also sees
            // the buttons that keep the dialog open.
            model.OnClick = async (modelId, type, args) =>
            {
                //ここが一番先に走ります。
                OnClick(type, args);
                _logger.LogDebug($"[ShowDialog] type={type}  args => {args}");

                // Buttons other than Ok and Cancel leave the dialog open and this method still
                // waiting.
                if (type != DialogButtonSelect.Ok &&
                    type != DialogButtonSelect.Cancel)
                {
                    return;
                }

                //検索条件保存用ダイアログのみの処理
                if (type == DialogButtonSelect.Ok &&
                    info.type == DialogType.CheckBoxConfirm &&
                    !string.IsNullOrWhiteSpace(args))
                {
                    // Ok on a CheckBoxConfirm dialog carries a JSON UpdateSettingItem in args. It
                    // is applied to user settings and written only when SetUserSettingItem reports
                    // a change. A parse or write error is logged, and the dialog still closes.
                    try
                    {
                        UpdateSettingItem receiveData = JsonUtility.ToObj<UpdateSettingItem>(args);
                        bool changed = _userSettingDataHelper.SetUserSettingItem(receiveData);
                        if (changed)
                        {
                            _userSettingDataHelper.WriteData();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "[ShowDialog Update UserSetting Error]");
                    }
                }

                // With closeDialog false the dialog window is not closed here, even though the
                // wait ends.
                if (closeDialog)
                {
                    await this.CloseWindow(WindowType.Dialog, model.WindowId);
                }
                // Listeners are removed before isEnd is set, so the waiting loop ends only after
                // this cleanup.
                model.RemoveListeners();
                isEnd = true;
            };

            // This method only returns after Ok or Cancel, checking every 25 ms.
            while (!isEnd)
            {
                await Task.Delay(25);
            }
            await Task.CompletedTask;
        }
        /// <summary>
        /// ダイアログ表示
        /// </summary>
        /// <param name="info">表示引数</param>
        /// <param name="OnClick">ボタン押下時コールバック</param>
        /// <returns></returns>
        public async Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect> OnClick, bool closeDialog = true)
        {
            // Same flow as the overload above, except that the callback receives only the button;
            // args are still used for the CheckBoxConfirm settings update.
            var model = new DialogModel(info);
            _dialogQueue.Enqueue(model);

            bool isEnd = false;
            model.OnClick = async (modelId, type, args) =>
            {
                //ここが一番先に走ります。
                OnClick(type);
                _logger.LogDebug($"[ShowDialog] type={type}  args => {args}");

                if (type != DialogButtonSelect.Ok &&
                    type != DialogButtonSelect.Cancel)
                {
                    return;
                }

                //検索条件保存用ダイアログのみの処理
                if (type == DialogButtonSelect.Ok &&
                    info.type == DialogType.CheckBoxConfirm &&
                    !string.IsNullOrWhiteSpace(args))
                {
                    try
                    {
                        UpdateSettingItem receiveData = JsonUtility.ToObj<UpdateSettingItem>(args);
                        bool changed = _userSettingDataHelper.SetUserSettingItem(receiveData);
                        if (changed)
                        {
                            _userSettingDataHelper.WriteData();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "[ShowDialog Update UserSetting Error]");
                    }
                }

                if (closeDialog)
                {
                    await this.CloseWindow(WindowType.Dialog, model.WindowId);
                }
                model.RemoveListeners();
                isEnd = true;
            };

            while (!isEnd)
            {
                await Task.Delay(25);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// ディレクトリ指定ウインドウを表示します。
        /// </summary>
        /// <param name="window">押下したウインドウ</param>
        /// <param name="defaultLocation">利用デフォルトディレクトリ</param>
        /// <returns>取得ディレクトリパス</returns>
        public async Task<string> ShowSelectDirctoryWindow(BrowserWindow window, string defaultLocation)
        {
            // Returns null when no owner window is given, and an empty string when the dialog
            // returns no path. Otherwise it returns the first selected directory.
            if (window == null)
            {
                return null;
            }
            OpenDialogOptions op = new OpenDialogOptions()
            {
                Properties = new OpenDialogProperty[] { OpenDialogProperty.openDirectory },
                DefaultPath = defaultLocation
            };
            var s = await Electron.Dialog.ShowOpenDialogAsync(window, op);
            var dirPath = string.Empty;
            if (s.Length > 0)
            {
                dirPath = s[0];
            }
            return dirPath;
        }

        /// <summary>
        /// デバッグ時のみエラーダイアログを表示する関数
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        /// <param name="parent">親ウインドウ</param>
        /// <returns></returns>
        public async Task ShowDebugErrorDialog(string message, WindowType? parent = null)
        {
            try
            {
                // Only shown in debug mode; this runs after the dialog has been shown and closed
                // by Ok or Cancel.
                if (!_isDebug)
                {
                    return;
                }

                // isDebug makes CreateDialogWindow use the taller 305 px layout, and the empty
                // callback ignores which button was pressed.
                var d = new DialogDisplayInfo
                {
                    title = "[DEBUG] Error",
                    message = message,
                    level = DialogLevel.Error,
                    type = DialogType.Alert,
                    parent = parent,
                    isDebug = true
                };
                await ShowDialog(d, (select) => { });
            }
            catch (Exception e)
            {
                _logger.LogError("[ShowDebugErrorDialog Error] error => " + e.Message);
                _logger.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// 親ウインドウがモーダル状態を制御するためのIPCセット
        /// </summary>
        /// <param name="parentType"></param>
        /// <param name="windowId"></param>
        private void SetParentModal(WindowType parentType, int windowId)
        {
            //モーダル操作
            var wp = GetWindow(parentType);
            // Tells the first registered window of parentType, on modal_ctrl, that the window with
            // windowId is open as its modal. Nothing is sent when no such parent exists.
            if (wp != null)
            {
                var ctrl = new ModalIpcModel() { show = true, windowId = windowId };
                Electron.IpcMain.Send(wp, "modal_ctrl", JsonUtility.ToJson(ctrl));
            }
        }

        /// <summary>
        /// 全てのモーダルウインドウを表示/非表示にする
        /// </summary>
        /// <param name="show"></param>
        private void SetAllModal(bool show, int windowId)
        {
            // Serialized once and sent to every registered window except windowId itself, which is
            // the dialog that triggered it. Entries without a live window are skipped, because
            // GetWindow returns null for them.
            var ctrl = new ModalIpcModel() { show = show, windowId = windowId };
            String ct = JsonUtility.ToJson(ctrl);
            lock (_windowIdLockObj)
            {
                foreach (WindowData wid in _windowIdList)
                {
                    //ウインドウIDが一致しない場合
                    if (wid.windowId != windowId)
                    {
                        //モーダル操作
                        var ctrlw = GetWindow(wid.type, wid.windowId);
                        if (ctrlw != null)
                        {
                            Electron.IpcMain.Send(ctrlw, "modal_ctrl", ct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ランチャーに更新が入った場合のアップデート画面のモードに切り替える。
        /// アップデート画面が起動していない場合はアップデート画面を起動する
        /// </summary>
        /// <returns></returns>
        public async Task LauncherUpdateMode(string contents = null)
        {
            // contents is appended as contents=value, without escaping; null adds no query. If an
            // Update window already exists, CreateWindow navigates it to the new URL instead of
            // opening another.
            string param = null;
            if (contents != null)
            {
                param = "contents=" + contents;
            }
            await CreateLauncherUpdateWindow(param);
        }

        /// <summary>
        /// BNOランチャー更新ウインドウを起動する。
        /// </summary>
        /// <returns></returns>
        public async Task<BrowserWindow> CreateLauncherUpdateWindow(string addParam = null)
        {
            var url = GetRootUrl("LauncherUpdate/Index");
            if (addParam != null)
            {
                url = url + "?" + addParam;
            }
            // Existence is checked before CreateWindow, so handlers are attached only to a newly
            // created window.
            var isReused = ExistWindow(WindowType.Update);
            var w = await CreateWindow(WindowType.Update, url, new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 850,
                Height = 536,
                MinWidth = 850,
                MinHeight = 536,
                Resizable = false,
                Maximizable = false,
                Frame = false,
            });
            // A window that already existed was only navigated; its handlers are already bound.
            if (isReused)
            {
                return w;
            }

            // Once the update window is ready to show, the first window of each root type (init,
            // login, logout, main and social) is closed.
            w.OnReadyToShow += () =>
            {
                RootWindowClose();
            };
            // Closing the update window quits the app unless the quit pause is set.
            w.OnClosed += () =>
            {
                if (_appQuitPause == false)
                {
                    _logger.LogDebug($"[UPDATE CLOSE] _appQuitPause => {_appQuitPause}");
                    Electron.App.Quit();
                }
            };
            return w;
        }

        /// <summary>
        /// 実績画面を表示する。
        /// </summary>
        /// <param name="cuid">コンテンツキー</param>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateAchievementWindow(string cuid = "")
        {
            var url = GetRootUrl("Achievement/Index");

            // A cuid switches to the detail page and is passed as content_unique_id.
            if (!string.IsNullOrEmpty(cuid))
            {
                url = GetRootUrl("Achievement/ContentDetail?content_unique_id=" + cuid);
            }

            // There is no ExistWindow guard here: if a Sub window is open, CreateWindow loads this
            // URL into it, and SetParentModal is sent again for that window.
            var w = await CreateWindow(WindowType.Sub, url, new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 1108,
                Height = 760,
                Frame = false,
                Resizable = false,
                Maximizable = false,
                Modal = true,
                Movable = false
            }, WindowType.Main);
            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }

            return w;
        }

        /// <summary>
        /// ショップ画面を表示する。
        /// </summary>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateShopWindow()
        {
            var url = GetRootUrl("Shop/Index");

            // Handles Sub windows like CreateAchievementWindow: an open Sub window is navigated to
            // the shop page instead of a new one opening.
            var w = await CreateWindow(WindowType.Sub, url, new BrowserWindowOptions()
            {
                TitleBarStyle = TitleBarStyle.hidden,
                Width = 1070,
                Height = 760,
                Frame = false,
                Resizable = false,
                Maximizable = false,
                Modal = true,
                Movable = false
            }, WindowType.Main);

            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }
            return w;
        }

        /// <summary>
        /// ルートウインドウを閉じる
        /// </summary>
        public void RootWindowClose()
        {
            // Closes the first window of each root type without the closable check; a type with no
            // window is skipped.
            CloseWindow(_RootWindowTypes.ToList());
        }

        /// <summary>
        /// ルートウインドウ展開中かどうかのフラグ
        /// </summary>
        /// <returns></returns>
        public bool HasRootWindow()
        {
            lock (_windowIdLockObj)
            {
                // True when the registry holds any of the five root types, whether or not those
                // windows are visible.
                var l = _RootWindowTypes.ToList();
                return _windowIdList.Any(x => l.Contains(x.type));
            }
        }

        /// <summary>
        /// 画面ポーリング一時停止管理
        /// </summary>
        /// <param name="pause"></param>
        public void SetAppQuitPause(bool pause)
        {
            // The init, update and quit-dialog close handlers read this when their window closes;
            // true keeps the app running.
            _appQuitPause = pause;
        }

        /// <summary>
        /// トレイダイアログ実態 OR 表示中フラグ
        /// </summary>
        /// <returns></returns>
        public bool IsTrayDialogFlag()
        {
            // Set only through SetTrayDialogFlag; CreateDialogWindow clears it when a tray_dialog
            // window closes.
            return _isTrayDialog;
        }

        /// <summary>
        /// トレイダイアログ実態 OR 表示中フラグ
        /// </summary>
        /// <returns></returns>
        public void SetTrayDialogFlag(bool disp)
        {
            _isTrayDialog = disp;
        }

        /// <summary>
        /// トレイ格納を促すためのダイアログフラグを返す
        /// </summary>
        /// <returns></returns>
        public bool IsHideAppDialogFlag()
        {
            // Cleared when an app_quit_dialog_display dialog closes, or when it is skipped because
            // the user has turned it off.
            return _isHideAppDialog;
        }

        /// <summary>
        /// トレイ格納を促すためのダイアログフラグを設定する
        /// </summary>
        /// <returns></returns>
        public void SetHideAppDialogFlag(bool disp)
        {
            _isHideAppDialog = disp;
        }

        /// <summary>
        /// シェーブルコーンコンテンツ情報をショートカットから取得して記憶しておく
        /// </summary>
        /// <param name="cuid"></param>
        public void SetShortCutCuid(string cuid)
        {
            // Stored for CreateMainWindow, which adds it to Main's URL while it is non-empty.
            _shortcutCuid = cuid;
        }

        /// <summary>
        /// メイン画面を開くときに取得したショートカット情報を渡して空にする
        /// </summary>
        /// <returns></returns>
        public string PickShortCutCuid()
        {
            // Returns the stored cuid and clears it, so each value is handed out once;
            // CreateMainWindow reads the field without clearing it.
            var s = _shortcutCuid;
            _shortcutCuid = "";
            return s;
        }

        /// <summary>
        /// リリースノート画面を表示する。
        /// </summary>
        /// <returns>作成したWindow</returns>
        public async Task<BrowserWindow> CreateReleseNotesWindow()
        {
            var url = GetRootUrl("ReleseNotes/Index");
            // A Sub child of Main with sendForcus false, like the content login window, so focus
            // stays on the notes window. There is no ExistWindow guard, so an open Sub window is
            // navigated here instead.
            var w = await CreateWindow(WindowType.Sub, url, new BrowserWindowOptions()
            {
                Width = 640,
                Height = 645,
                Frame = false,
                Resizable = false,
                Modal = true
            }, WindowType.Main, false, false);

            if (w != null)
            {
                //通常ウインドウはモーダルとして停止しない時
                SetParentModal(WindowType.Main, w.Id);
            }
            return w;
        }

        /// <summary>
        /// 管理用ウインドウ情報
        /// </summary>
        struct WindowData
        {
            /// <summary>
            /// Each entry holds the type a window was opened as, its Electron id and the size
            /// requested at creation. As a struct, FirstOrDefault returns an all-zero value when
            /// nothing matches.
            /// </summary>
            public WindowType type;
            public int windowId;
            public int width;
            public int height;
        }
    }
}
