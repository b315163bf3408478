/*
 * Serves as the shared base for the launcher's MVC controllers. It holds the helpers each page
 * uses and the routines those pages repeat. Derived controllers pick one of two constructors, and
 * the shorter one leaves the protocol requester, bridge pipe and social helper null. Page actions
 * call OnUiEvent to bind Electron IPC channels to handlers. Those handlers send failures through
 * OutputErrorException or the common API and bridge exception checks, while GetErrorMsg turns
 * error codes into localized text.
 */
using Lanrafen.Launcher.Libraries.Helper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Launcher.Models;
using System.Diagnostics;
using System;
using System.Runtime;
using Lanrafen.Commons.Client;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Commons.NamedPipe;
using ElectronNET.API.Entities;
using ElectronNET.API;
using System.Threading.Tasks;

namespace Launcher.Controllers
{
    // ローカルサーバーが提供する動的なリソースへのアクセス制御を行います
    public class LanrafenController<T> : Controller
    {
        /// <summary>
        /// These protected fields are set by the constructors. _protocolRequester, _pipe and
        /// _socialDataHelper stay null unless the longer constructor is used, so derived code that
        /// relies on them must call that one.
        /// </summary>
        protected IUserSettingDataHelper _userSettingDataHelper;
        protected IProtocolRequester _protocolRequester;
        protected IWindowControlHelper _windowControlHelper;
        protected IBridgeServiceCommunicator _pipe;
        protected ISocialDataHelper _socialDataHelper;
        protected ILogger<T> _logger;
        protected IStringLocalizer _localizer;
        protected IAppHelper _appHelper;
        
        // 汎用のエラー情報のプレフィックス.
        protected readonly string _default_error_prefix = "e_error_code_";

        // 汎用のエラー情報が見つからない場合のフォールバック用キー.
        protected readonly string _default_error_key = "e_error_code_Error";

        public LanrafenController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<T> logger,
            IAppHelper appHelper)
        {
            _userSettingDataHelper = usHelper;
            _windowControlHelper = wcHelper;
            _logger = logger;
            // The localizer is bound to the culture in user settings at construction, so messages
            // from this instance keep that culture for the controller's lifetime.
            _localizer = localizer.WithCulture(_userSettingDataHelper.GetCultureInfo());
            _appHelper = appHelper;
            Init();
        }

        /// <summary>
        /// Runs the shorter constructor first and then stores the three extra services. Derived
        /// controllers may pass null for any of them, as the logout controller does for the social
        /// helper.
        /// </summary>
        public LanrafenController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            IProtocolRequester pReqester,
            IBridgeServiceCommunicator pipe,
            ILogger<T> logger,
            ISocialDataHelper socialHelper,
            IAppHelper appHelper) : this(localizer, usHelper, wcHelper, logger, appHelper)
        {
            _pipe = pipe;
            _protocolRequester = pReqester;
            _socialDataHelper = socialHelper;
        }

        public void Init()
        {
        }

        /// <summary>
        /// エラー表示を行います
        /// </summary>
        /// <returns></returns>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {            
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

        /// <summary>
        /// UIからのIPC通信を処理
        /// </summary>
        /// <param name="channel">IPC通信の際に指定しているキー対応する文字列</param>
        /// <param name="listener">受信をトリガーに動かす処理</param>
        protected void OnUiEvent(string channel , System.Action<object> listener)
        {
            // 同じメソッドを何度も登録するとメソッドが複数実行されるため、
            // 登録前にすでに登録されているメソッドを削除して
            // 二回以上動かないようにする
            Electron.IpcMain.RemoveAllListeners(channel);

            // Every incoming message is logged with its channel before the listener runs. The
            // payload is cast to string for that log line, so a non-string payload throws
            // InvalidCastException before the listener is reached.
            Electron.IpcMain.On(channel, (args) => {

                _logger.LogDebug("[IPC SEND] " + channel + " : " + (string)args);
                listener(args);
            });
        }

        /// <summary>
        /// 例外情報の出力を行います
        /// </summary>
        /// <param name="e">例外</param>
        protected async void OutputErrorException(string errorTitle, Exception e, bool enableShowDialog = true )
        {
            _logger.LogError("[" + errorTitle + " Error] => " + e.Message );
            _logger.LogError(e.StackTrace);

            // Logging always happens. The dialog with the message and stack trace appears only
            // when enableShowDialog is true.
            if (!enableShowDialog)
            {
                return;
            }            

            await _windowControlHelper.ShowDebugErrorDialog (e.Message + "\n" + e.StackTrace);
        }

        /// <summary>
        /// ApiExceptionの共通処理チェックを行います
        /// </summary>
        /// <param name="ae"></param>
        protected async Task<bool> CommonCheckApiExceptionAsync( ApiException ae)
        {
            // Both exception checks hand off to the app helper. Callers treat a false result as
            // the signal to stop further handling, as the shop and logout code does.
            return await _appHelper.CommonCheckApiException(ae);
        }

        protected async Task<bool> CommonCheckBsExceptionAsync(BsException bs)
        {
            return await _appHelper.CommonCheckBsExceptionAsync(bs);
        }

        /// <summary>
        /// 指定されたエラーコードから、エラーメッセージを取得して返す.
        /// </summary>
        /// <param name="errorCodeStr">エラーコード文字列. 数字は頭に0を付与.</param>
        /// <param name="defaultMsgKey">エラーが見つからない場合の代替メッセージキー.</param>
        /// <param name="prefix">
        /// i18nキーのプレフィックス.<br/>
        /// デフォルトは <c> e_error_code_ </c>
        /// </param>
        /// <returns></returns>
        protected string GetErrorMsg(
            string errorCodeStr,
            string prefix = null,
            string defaultMsgKey = null)
        {
            // A null, empty or whitespace prefix or fallback key is replaced by the class
            // defaults.
            if (string.IsNullOrWhiteSpace(prefix))
            {
                prefix = _default_error_prefix;

            }

            if (string.IsNullOrWhiteSpace(defaultMsgKey))
            {
                defaultMsgKey = _default_error_key;
            }

            // When the localizer has no entry it returns the key itself, which the equality check
            // detects. Example: errorCodeStr "0123" with the defaults gives the key
            // "e_error_code_0123". If no resource exists for it, the result equals the key, so the
            // text for "e_error_code_Error" is returned instead.
            var key = prefix + errorCodeStr;
            var msg = _localizer.GetString(key);
            if (msg == key)
            {
                msg = _localizer.GetString(defaultMsgKey);
            }

            return msg;
        }
    }
}
