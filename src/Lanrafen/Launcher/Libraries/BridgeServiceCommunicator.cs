/*
 * Connects the launcher to a bridge service over named pipes and relays messages in both
 * directions. Start repeats a handshake on the fixed pipe lanrafen-echo until it succeeds. The
 * reply names a pipe on which StartSuccess opens a server for incoming messages, while outgoing
 * requests go to that name plus _Bridge. Each incoming message goes to the handlers registered
 * through BindMessage, including OnBridgeMessage, which turns a launcher action into an
 * appInstruction call, an Electron IPC message to an open window, or app shutdown.
 * SendLauncherAction and its blocking wrappers need StartSuccess to have set the outgoing pipe
 * name first.
 */
using ElectronNET.API;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// BridgeServiceとのラッパークラス
    /// </summary>
    public class BridgeServiceCommunicator : IBridgeServiceCommunicator
    {
        public bool _bridgeServiceConnected = false;
        private ILogger<BridgeServiceCommunicator> _logger;
        private IProcessCommunicationService _service;
        private readonly IWindowControlHelper _control;
        /// <summary>
        /// Callback run at the end of each successful StartSuccess; when null, nothing is notified.
        /// </summary>
        private BridgeServiceStartCompleted bridgeServiceStartCompleted = null;

        /// <summary>
        /// Outgoing pipe name, static so every instance shares it; StartSuccess writes it and every
        /// SendLauncherAction overload reads it.
        /// </summary>
        private static string BridgePatcherPipeName = "";

        /// <summary>
        /// Receives the actions forwarded by OnBridgeMessage; it must be set through
        /// SetAppInstruction before bridge messages arrive, because most action handlers call it
        /// without a null check.
        /// </summary>
        private Action<BsAction, string> appInstruction = null;

        /// <summary>
        /// Handlers in registration order; Item1 true marks a handler whose non-null result may
        /// become the reply, false marks one whose result is ignored.
        /// </summary>
        private List<Tuple<bool, Func<LauncherActionRequestModel, LauncherActionResponseModel>>> _callbacks = new List<Tuple<bool, Func<LauncherActionRequestModel, LauncherActionResponseModel>>>();


        public BridgeServiceCommunicator(ILogger<BridgeServiceCommunicator> logger, IProcessCommunicationService service, IWindowControlHelper windowControl)
        {
            _logger = logger;
            _service = service;
            _control = windowControl;
            // Bound once, before any server starts, so a message sent right after the server is
            // up is handled.
            BindMessage(OnBridgeMessage);
        }

        public void SetBridgeServiceCompleted(BridgeServiceStartCompleted callback)
        {
            bridgeServiceStartCompleted = callback;
        }

        public void SetAppInstruction(Action<BsAction, string> callback)
        {
            appInstruction = callback;
        }

        public async Task Start(string env = "", string groupKey = "")

        {

            // The handshake is retried with no pause between attempts until StartTask reports
            // success, so a bridge that never answers keeps this task running.
            var retryFlag = true;

            do
            {
                retryFlag = await this.StartTask(env, groupKey);
            }
            while (retryFlag);

            _logger.LogDebug("[BridgeServiceCommunicator] start END");

        }

        /// <summary>
        /// Returns true to ask Start for another attempt: a timeout or any other exception,
        /// including one thrown inside StartSuccess, yields true, and only a completed handshake
        /// yields false.
        /// </summary>
        private async Task<bool> StartTask(string env = "", string groupKey = "")
        {
            _logger.LogDebug("[BridgeServiceCommunicator] start StartCommunicationBridge");
            var current = Process.GetCurrentProcess();

            try
            {
                // The echo request identifies this process by pid and executable path and asks the
                // bridge to create a pipe for the given environment and group key; the response
                // carries the pipe name used below.
                var response = await _service.SendMessageFromClient<EchoRequestModel, EchoResponseModel>("lanrafen-echo",
                    new EchoRequestModel()
                    {
                        requestPipeType = PipeType.Launcher,
                        pid = current.Id,
                        filename = current.MainModule.FileName,
                        action = Commons.NamedPipe.Models.Action.CreatePipe,
                        environment = env,
                        groupKey = groupKey
                    });
                await StartSuccess(response.pipeName);
                _logger.LogDebug("[BridgeServiceCommunicator] start SUCCESS");
                return false;
            }

            catch (System.TimeoutException)
            {
                _logger.LogError("[BridgeServiceCommunicator] start TIMEOUT");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("[BridgeServiceCommunicator] start ERROR " + ex.Message);
                _logger.LogError(ex.StackTrace);
                return true;
            }
        }

        /// <summary>
        /// For example, a reply naming pipe "abc" makes the launcher listen on "abc" and send to
        /// "abc_Bridge". The server starts before the CreatedPipe notice is sent, so a listener
        /// already exists when the bridge learns the pipe is ready. The completion callback runs
        /// only after that notice is delivered without error.
        /// </summary>
        public async Task StartSuccess(string pipeName)
        {
            BridgePatcherPipeName = pipeName + "_Bridge";
            _service.StartServer(pipeName, OnBridgeServiceMessage);

            await _service.SendMessageFromClient<LauncherActionRequestModel, LauncherActionResponseModel>(BridgePatcherPipeName, new LauncherActionRequestModel()
            {
                launcher_action = LauncherAction.CreatedPipe,
                parameters = new List<string>() { },
            });

            _logger.LogInformation("[BridgeServiceCommunicator] end => " + BridgePatcherPipeName);
            bridgeServiceStartCompleted?.Invoke();
        }

        /// <summary>
        /// Handlers are appended with no duplicate check, so binding the same function twice runs
        /// it twice per message. Set returner to true only for a handler whose result should be
        /// able to replace the default OK reply.
        /// </summary>
        public void BindMessage(Func<LauncherActionRequestModel, LauncherActionResponseModel> func, bool returner = false)
        {
            _callbacks.Add(new Tuple<bool, Func<LauncherActionRequestModel, LauncherActionResponseModel>>(returner, func));
        }

        /// <summary>
        /// Sends a request to the bridge and returns its typed reply. A reply whose result_status
        /// is not None is thrown as a BsException carrying that status, and a pipe timeout becomes
        /// a BsException with TimeOut; other exceptions pass through unchanged.
        /// </summary>
        public async Task<U> SendLauncherAction<T, U>(T req) where U : LauncherActionResponseModel
        {
            try
            {
                _logger.LogInformation("[request  Launcher => BridgeService] " + JsonUtility.ToJson(req));
                var response = await _service.SendMessageFromClient<T, U>(BridgePatcherPipeName, req);
                _logger.LogInformation("[response Launcher => BridgeService] " + JsonUtility.ToJson(response));

                if (response.result_status != BsErrorCode.None)
                {
                    throw new BsException(response.result_status);
                }

                return response;
            }
            catch (System.TimeoutException)
            {
                throw new BsException(BsErrorCode.TimeOut);
            }
        }

        /// <summary>
        /// Works like the generic overload, but builds the request here: the model is serialized to
        /// one JSON string and sent as the only parameter of the given action.
        /// </summary>
        public async Task<U> SendLauncherAction<U>(LauncherAction action, object model) where U : LauncherActionResponseModel
        {
            var param = new LauncherActionRequestModel()
            {
                launcher_action = action,
                parameters = new List<string>() { JsonUtility.SerializeToString(model) }
            };

            try
            {
                _logger.LogInformation("[request  Launcher => BridgeService] " + JsonUtility.ToJson(param));
                var response = await _service.SendMessageFromClient<LauncherActionRequestModel, U>(BridgePatcherPipeName, param);
                _logger.LogInformation("[response Launcher => BridgeService] " + JsonUtility.ToJson(response));

                if (response.result_status != BsErrorCode.None)
                {
                    throw new BsException(response.result_status);
                }

                return response;
            }
            catch (System.TimeoutException)
            {
                throw new BsException(BsErrorCode.TimeOut);
            }
        }

        /// <summary>
        /// Blocks the caller until the reply arrives; GetAwaiter().GetResult() rethrows the
        /// original exception, such as a BsException, rather than an AggregateException.
        /// </summary>
        public U SendLauncherActionSync<T, U>(T req) where U : LauncherActionResponseModel
        {
            return this.SendLauncherAction<T, U>(req).GetAwaiter().GetResult();
        }

        public LauncherActionResponseModel SendLauncherActionSync<T>(T req)
        {
            return this.SendLauncherAction<T, LauncherActionResponseModel>(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Server callback for the pipe opened in StartSuccess, and the returned JSON string is the
        /// reply. Handlers whose result is ignored run first. Then handlers allowed to reply run in
        /// registration order, and the last non-null result wins; otherwise the reply stays OK. Any
        /// exception, from parsing or from a handler, stops the remaining handlers and yields a
        /// reply with status Error and result NG.
        /// </summary>
        string OnBridgeServiceMessage(string pipeName, string message)
        {
            _logger.LogInformation("[BridgeService => Launcher] " + pipeName + " => " + message);
            var result = new LauncherActionResponseModel() { result = "OK" };

            try
            {
                var request = JsonUtility.DeserializeFromJsonString<LauncherActionRequestModel>(message);
                // Entries with no function are dropped before dispatch, so the invocations below
                // never call a null delegate.
                _callbacks.RemoveAll(n => n.Item2 == null);
                var services = _callbacks.FindAll(n => !n.Item1);
                services.ForEach(n => n.Item2.Invoke(request));

                var responsibleServices = _callbacks.FindAll(n => n.Item1);
                foreach (var service in responsibleServices)
                {
                    var response = service.Item2.Invoke(request);
                    if (response != null)
                        result = response;
                }
            }
            catch (Exception)
            {
                return JsonUtility.SerializeToString(new LauncherActionResponseModel()
                {
                    result_status = BsErrorCode.Error,
                    result = "NG"
                });
            }

            return JsonUtility.SerializeToString(result);
        }

        /// <summary>
        /// The constructor registers this as a non-replying handler, so OnBridgeServiceMessage
        /// ignores the OK model returned here. Most cases read parameters.First(), which throws on
        /// an empty list; that exception reaches OnBridgeServiceMessage and becomes an NG reply.
        /// Actions not listed have no effect.
        /// </summary>
        LauncherActionResponseModel OnBridgeMessage(LauncherActionRequestModel request)
        {
            var result = new LauncherActionResponseModel() { result = "OK" };
            _logger.LogInformation($"[BridgeService => Launcher] OnBridgeMessage action={request.launcher_action} param={request.parameters.FirstOrDefault()}");

            switch (request.launcher_action)
            {
                case LauncherAction.GetContentInstallInfo:
                    GetContentInstallInfo(request.parameters.First());
                    break;
                case LauncherAction.ContentLogin:
                    var cuid = request.parameters.First();
                    this.ContentLogin(request.launcher_action, cuid);
                    break;
                case LauncherAction.StartContentsLauncher:
                    var startRequest = JsonUtility.DeserializeFromJsonString<StartContentsLauncherRequestModel>(request.parameters.First());
                    this.ContentStartShortCut(startRequest.cuid);
                    break;
                case LauncherAction.QuitTray:
                    // Runs detached so this handler returns at once; QuitTray then waits 500 ms
                    // before quitting the app.
                    Task.Run(() => QuitTray());
                    break;
                case LauncherAction.ContentsOperationError:
                    ContentsOperationError(request.parameters.First());
                    break;
                case LauncherAction.ShowToast:
                    var toastModel = JsonUtility.DeserializeFromJsonString<ToasterModel>(request.parameters.First());
                    this._control.ReserveToast(toastModel);
                    break;
                case LauncherAction.ForceUpdateFinish:
                    ForceUpdateFinish(request.parameters.First());
                    break;
                case LauncherAction.NotifyUpdateTotalSetting:
                    NotifyUpdateTotalSetting(request.parameters.First());
                    break;
                case LauncherAction.ContentPlayCompleted:
                    ContentPlayCompleted(request.parameters.First());
                    break;
                case LauncherAction.LauncherUpdateError:
                    LauncherUpdateError(request.parameters.First());
                    break;
                case LauncherAction.UpdateLastAllToastTime:
                    UpdateLastAllToastTime(request.parameters.First());
                    break;
            }

            return result;
        }

        /// <summary>
        /// Passes the install directory payload to appInstruction first, then forwards the same
        /// payload to the install window on the update_content_volume channel, but only if that
        /// window is open.
        /// </summary>
        void GetContentInstallInfo(string result)
        {
            appInstruction(BsAction.SetInstallDirectory, result);

            var win = _control.GetWindow(WindowType.Install);
            if (win != null)
                Electron.IpcMain.Send(win, "update_content_volume", result);
        }

        /// <summary>
        /// Sends the cuid to the main window on the content_login channel; when no main window
        /// exists, the message is dropped.
        /// </summary>
        void ContentLogin(LauncherAction action, string cuid)
        {
            var win = _control.GetWindow(WindowType.Main);
            if (win != null)
                Electron.IpcMain.Send(win, "content_login", cuid);
        }

        void ContentStartShortCut(string cuid)
        {
            var win = _control.GetWindow(WindowType.Main);
            if (win != null)
                Electron.IpcMain.Send(win, "start_contents_shortcut", cuid);
        }

        async Task QuitTray()
        {
            await Task.Delay(500);
            Electron.App.Quit();
        }

        /// <summary>
        /// Parses the payload as a ContentsOperationErrorRequestModel and routes it by error code,
        /// and unlisted codes do nothing. Errors are logged here rather than rethrown, so the
        /// bridge still gets an OK reply.
        /// </summary>
        void ContentsOperationError(string result)
        {
            try
            {
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(result);

                switch (model.errorCode)
                {
                    case ContentsOperationErrorCode.Maintenance:
                        // The receiver gets the serialized maintenance info, or an empty
                        // MaintenanceInfo when it is missing, instead of the raw payload.
                        appInstruction(BsAction.Maintenance, JsonUtility.ToJson(model.maintenanceInfo ?? new MaintenanceInfo()));
                        break;
                    case ContentsOperationErrorCode.PlayNotFound:
                    case ContentsOperationErrorCode.FailedRequest:
                    case ContentsOperationErrorCode.FailedPlay:
                        // These three codes forward the raw payload to the main window, if it is
                        // open, on the contents_operetion_error channel, whose name must match the
                        // renderer's listener.
                        var win = _control.GetWindow(WindowType.Main);
                        if (win != null)
                            Electron.IpcMain.Send(win, "contents_operetion_error", result);
                        break;
                    case ContentsOperationErrorCode.FailedInstallCommand:
                        appInstruction(BsAction.InstallCommandError, result);
                        break;
                    case ContentsOperationErrorCode.FailedUninstallCommand:
                        appInstruction(BsAction.UnInstallCommandError, result);
                        break;
                    case ContentsOperationErrorCode.UnauthorizedStartApp:
                        appInstruction(BsAction.AppStart, result);
                        break;
                }
            }
            catch (Exception ex)
            {
                this._logger.LogError("[ContentsOperationError Error]" + ex.Message);
                this._logger.LogError(ex.StackTrace ?? "");
            }
        }

        void NotifyUpdateTotalSetting(string result)
        {
            // Forwards the payload unchanged as NotifyUpdateTotalSetting; ForceUpdateFinish,
            // ContentPlayCompleted and UpdateLastAllToastTime below do the same with their own
            // action.
            appInstruction(BsAction.NotifyUpdateTotalSetting, result);
        }

        void ForceUpdateFinish(string result)
        {
            appInstruction(BsAction.ForceUpdateFinish, result);
        }

        void ContentPlayCompleted(string result)
        {
            appInstruction(BsAction.PlayCompletedClose, result);
        }

        void LauncherUpdateError(string result)
        {
            try
            {
                // Only the sendData field of the parsed payload is forwarded; a payload that fails
                // to parse is logged and no instruction is sent.
                var model = JsonUtility.ToObj<LauncherUpdateErrorRequestModel>(result);
                appInstruction(BsAction.SelfLauncherUpdate, model.sendData);
            }
            catch (Exception ex)
            {
                this._logger.LogError("[LauncherUpdateError Error]" + ex.Message);
                this._logger.LogError(ex.StackTrace ?? "");
            }
        }

        void UpdateLastAllToastTime(string result)
        {
            appInstruction(BsAction.UpdateLastAllToastTime, result);
        }
    }
}
