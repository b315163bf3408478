/*
 * Checks for a launcher update, downloads it if one is offered, and reports the result to the
 * Unity side over the named pipe. Index renders the update window and, once its page finishes
 * loading, runs FirstInit. FirstInit asks GetVersionInfo for an update URL. If one comes back,
 * UpdateDownloadAsync streams the file to disk while sending progress to the window. Any failure
 * goes through ShowErrorDialog, whose dialog callback tells the pipe to quit and then exits the
 * Electron app. Success sends a LauncherUpdateRequestModel instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Launcher;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static Lanrafen.Commons.NamedPipe.Models.UnityUpdateRequestModel;
using Lanrafen.Launcher.ViewModels;
using ElectronNET.API;
using System.Timers;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Commons.NamedPipe;
using Lanrafen.Commons.Installer;
using ElectronNET.API.Entities;

namespace Launcher.Controllers
{
    public class LauncherUpdateController : LanrafenController<LauncherUpdateController>
    {
        /// <summary>
        /// Used as the read timer interval in milliseconds, so 60 seconds. The timer is restarted
        /// after every written chunk, so this limits the idle gap between chunks, not the total
        /// download time.
        /// </summary>
        private const int DownloadTimeoutMsec = 60000;
        private const int DownloadBufferSize = 1000000;

        public LauncherUpdateController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wcHelper, ILogger<LauncherUpdateController> logger, IProtocolRequester pReq, IBridgeServiceCommunicator pipe, ISocialDataHelper social, IAppHelper appHelper) : base(localizer, usHelper, wcHelper, pReq, pipe, logger, social, appHelper)
        {
            _logger = logger;
        }

        // GET: LauncherUpdate
        public IActionResult Index(string contents = null)
        {
            var model = new BaseLayoutModel
            {
                HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor,
                HeaderFontColor = LauncherDefaultColor.FontColor,
                window = WindowType.Update
            };

            var updateWindow = _windowControlHelper.GetWindow(WindowType.Update);
            // The handler runs for this load only; each Index call binds its own.
            System.Action onLoad = null;
            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe on its first run; FirstInit therefore runs once per page load, not on
            // later reloads.
            onLoad = async () =>
            {
                updateWindow.WebContents.OnDidFinishLoad -= onLoad;
                await FirstInit(contents);
                return;
            };
            updateWindow.WebContents.OnDidFinishLoad += onLoad;

            return View(model);
        }

        private async Task FirstInit(string contents = null)
        {
            // Quit pause is turned off for the whole check and only turned back on after Unity has
            // been notified, so error paths leave it off.
            _windowControlHelper.SetAppQuitPause(false);
            var contentList = new List<string>();
            if (!string.IsNullOrWhiteSpace(contents))
            {
                // Split keeps empty entries, so "a,,b" yields three items including an empty
                // string; a null or whitespace argument leaves the list empty.
                contentList = contents.Split(",").ToList();
            }
            _logger.LogDebug("[API] FirstInit cuids => " + string.Join("|", contentList) + "---------------------------------");

            // バージョン情報取得
            var cancelToken = new CancellationTokenSource();
            (var version, var update_url, var isVersionError) = await GetVersionInfo(cancelToken.Token);

            var isError = false;
            var isUpdate = false;
            // A non-empty URL means an update exists. An empty URL without a version error means
            // no update. An empty URL with a version error is shown as a version info error.
            if (!string.IsNullOrEmpty(update_url))
            {
                // 更新ファイルDL
                var updateFile = await UpdateDownloadAsync(update_url, cancelToken.Token);
                if (!string.IsNullOrEmpty(updateFile))
                {
                    isUpdate = true;
                    _logger.LogDebug("[API] Download Complete : " + updateFile + "  ----------------------------------------");
                }
                else
                {
                    isError = true;
                    // UpdateDownloadAsync returns an empty string for a non-OK status as well as
                    // for caught exceptions, so both end up here.
                    await ShowErrorDialog(_localizer.GetString("e_update_file_error"));
                }
            }
            else if (!isVersionError)
            {
                _logger.LogDebug("Launcher no update");
            }
            else
            {
                isError = true;
                await ShowErrorDialog(_localizer.GetString("e_version_info_error"));
            }

            // Unityへ通知
            if (!isError)
            {
                // The force flag comes only from the Electron process command line, not from the
                // version API.
                var forceUpdate = await Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ForceUpdate);
                // Unity is only told when no error occurred; on error the dialog callback quits
                // the app instead.
                _pipe.SendLauncherActionSync(new LauncherUpdateRequestModel
                {
                    isLauncherUpdate = isUpdate,
                    isForceUpdate = forceUpdate,
                    contents = contentList
                });
                _windowControlHelper.SetAppQuitPause(true);
                // After a successful download the update window stays open; it is closed only when
                // there was nothing to update.
                if (!isUpdate)
                {
                    await _windowControlHelper.CloseWindow(WindowType.Update);
                }
            }
        }

        private async Task<(string, string, bool)> GetVersionInfo(CancellationToken ct)
        {
            var isError = false;

            // The version endpoint is built from the protocol connection string in AppSettings.
            var api_url = AppSettings.Values[AppSettings.ConnectionStringsProtocol] + "/api/app/version";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                var installManager = new InstallManager();
                var res = await installManager.CheckUpdateAsync(api_url, ct);
                // The first tuple item is the version and the second the update URL; FirstInit
                // treats an empty URL as no update.
                return (res.Item1, res.Item2, isError);

            }
            catch (ApiException e)
            {
                isError = true;
                // The exception message is appended to the default error prefix to form the
                // localizer key, so the dialog text depends on the API's message matching a
                // resource key.
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message));
            }
            catch (Exception e)
            {
                isError = true;
                OutputErrorException("API(" + api_url + ")", e);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            // Reached only after a caught exception, since the try block returns on success; both
            // strings are empty so FirstInit takes the version error branch.
            return (string.Empty, string.Empty, isError);
        }

        public async Task<string> UpdateDownloadAsync(string url, CancellationToken ct)
        {

            var ret = "";
            try
            {
                _logger.LogDebug("[API] " + url + " start ----------------------------------------");

                // ファイル確認
                var fInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                // Three levels above the entry assembly's folder: for an assembly in X\a\b\c, the
                // update directory is X. A path that is too shallow gives a null Parent and lands
                // in the outer catch.
                var updateBaseDir = fInfo.Directory.Parent.Parent.Parent.FullName;
                if (!Directory.Exists(updateBaseDir))
                {
                    Directory.CreateDirectory(updateBaseDir);
                }
                // Free space is measured on the drive holding the entry assembly, which is also
                // the drive of the update directory.
                var dinfo = new DriveInfo(fInfo.Directory.Root.FullName);

                // The downloaded file is written under the starter app name in the update
                // directory, overwriting any existing file there because FileMode.Create is used.
                var filename = updateBaseDir + "\\" + AppDefine.StarterAppName; // 更新ファイル置き場

                using HttpClient httpClient = new HttpClient();
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    // ResponseHeadersRead lets the body be streamed chunk by chunk instead of
                    // buffered in memory first.
                    using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        try
                        {
                            // Any other status skips the download and leaves ret empty without
                            // showing a dialog here.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                using (var content = response.Content)
                                {
                                    using (var stream = await content.ReadAsStreamAsync())
                                    {
                                        using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                                        {
                                            // The copy loop runs on the thread pool and this
                                            // thread blocks until it ends. GetResult rethrows the
                                            // loop's exception itself, not wrapped, so the catch
                                            // blocks below can match it by type.
                                            Task.Run(async () =>
                                            {
                                                var cancellationToken = default(CancellationToken);
                                                var timeoutCancel = new CancellationTokenSource();
                                                // The caller's ct is not linked here, so only the
                                                // read timer can cancel the read and write calls.
                                                var cancelCopyTo = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancel.Token);
                                                using (var readTimer = new System.Timers.Timer())
                                                {
                                                    readTimer.Interval = DownloadTimeoutMsec;
                                                    readTimer.Elapsed += (object sender, ElapsedEventArgs e) => { timeoutCancel.Cancel(); };
                                                    readTimer.Start();

                                                    // ディスクの空き容量確認
                                                    var totalBytes = content.Headers.ContentLength;
                                                    // ContentLength is nullable. When the server sends
                                                    // no length, the comparison is false and the space
                                                    // check is skipped.
                                                    if (dinfo.AvailableFreeSpace < totalBytes)
                                                    {
                                                        await ShowErrorDialog(_localizer.GetString("e_free_space_error"));
                                                        // This IOException is caught by the IOException
                                                        // handler below, so the user sees the free space
                                                        // dialog followed by a download error dialog.
                                                        throw new IOException("e_free_space_error");
                                                    }

                                                    // ファイル書き込み
                                                    var bytesRead = 0;
                                                    var totalBytesRead = 0;
                                                    var buffer = new byte[104857600];
                                                    var updateWindow = _windowControlHelper.GetWindow(WindowType.Update);
                                                    do
                                                    {
                                                        bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancelCopyTo.Token);
                                                        // A zero-byte read marks the end of the stream and
                                                        // ends the loop.
                                                        if (bytesRead > 0)
                                                        {
                                                            try
                                                            {
                                                                await fileStream.WriteAsync(buffer, 0, bytesRead, cancelCopyTo.Token);
                                                            }
                                                            catch (IOException e)
                                                            {
                                                                await ShowErrorDialog(_localizer.GetString("e_file_save_error"), e);
                                                                throw;
                                                            }
                                                            totalBytesRead += bytesRead;
                                                            // The renderer receives the running byte count and
                                                            // the header total, which may be null when no length
                                                            // was sent.
                                                            Electron.IpcMain.Send(updateWindow, "download-progress", totalBytesRead, totalBytes);
                                                            readTimer.Stop();
                                                            // Stopping and starting the timer restarts its
                                                            // countdown, so the timeout applies only while a
                                                            // read or write is stalled.
                                                            readTimer.Start();
                                                        }
                                                    }
                                                    while (bytesRead > 0);
                                                    Electron.IpcMain.Send(updateWindow, "download-complete");
                                                }
                                            }).GetAwaiter().GetResult();
                                        }
                                    }
                                }
                                // The path is returned only when the whole loop completes without
                                // an exception.
                                ret = filename;
                            }
                        }
                        catch (HttpRequestException e)
                        {
                            await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                        }
                        catch (IOException e)
                        {
                            await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                        }
                        catch (TaskCanceledException e)
                        {
                            await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches everything not handled above, such as failures building the path,
                // creating the directory or sending the request; ret stays empty.
                OutputErrorException("API(" + url + ")", e);
            }
            finally
            {
                _logger.LogDebug("[API] " + url + " end ----------------------------------------");
            }
            return ret;
        }

        /// <summary>
        /// Logs the message, with the exception when one is given, then shows an error alert owned
        /// by the update window.
        /// </summary>
        private async Task ShowErrorDialog(string msg, Exception e = null)
        {
            if (e != null)
            {
                _logger.LogError(e, "[LauncherUpdate Error] " + msg);
            }
            else
            {
                _logger.LogError("[LauncherUpdate Error] " + msg);
            }
            var info = new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = WindowType.Update,
                title = _localizer["e_error_title"],
                message = msg
            };
            // Every error dialog ends the launcher when it is closed, whichever button is chosen.
            await _windowControlHelper.ShowDialog(info, async (select) =>
            {
                try
                {
                    _pipe.SendLauncherActionSync(new LauncherActionBaseModel
                    {
                        launcher_action = LauncherAction.Quit
                    });
                }
                catch (BsException bsEx)
                {
                    // A BsException stops the quit only when CommonCheckBsExceptionAsync returns
                    // false; other exceptions from the pipe are ignored and the app still quits.
                    var isNeturalQuit = await CommonCheckBsExceptionAsync(bsEx);
                    if (!isNeturalQuit)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Electron.App.Quit();
            });
        }
    }
}
