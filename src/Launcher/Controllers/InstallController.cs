/*
 * Backs the install window for one content item. Index registers the UI event handlers and builds
 * the view model from the content info in user settings, with a default install directory. When
 * the install window exists, Index also asks the bridge service for the content's install info
 * once the page has loaded. The install_start handler checks the target directory and asks for
 * confirmation. It then sends the install request to the bridge service on a background task and
 * tells the main window that the download is waiting. The install window closes once the bridge
 * service call returns without error.
 */
using System;
using System.Threading.Tasks;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

using LanguageDefine = Lanrafen.Commons.Defines.LanguageDefine;

namespace Launcher.Controllers
{
    public class InstallController : LanrafenController<InstallController>
    {
        public InstallController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            IProtocolRequester pReq,
            ILogger<InstallController> logger,
            IBridgeServiceCommunicator pipe,
            IAppHelper appHelper
        )
            : base(localizer, usHelper, wcHelper, pReq, pipe, logger, null, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index(string cuid)
        {
            // Electron event
            this.ElectronEventBind();

            // 表示用データ作成
            ContentInfo contInfo = _userSettingDataHelper.GetContentInfo(cuid);
            // The default language is fixed to LanguageDefine.ja. The header is transparent and
            // uses the content's font colour, while the page body uses the launcher default
            // colours.
            InstallIndexModel indexModel = new InstallIndexModel()
            {
                cuid = cuid,
                game_title = contInfo.name,
                default_language = LanguageDefine.ja,
                image_url = contInfo.install_img_url,
                background_color = LauncherDefaultColor.BackgroundColor,
                font_color = LauncherDefaultColor.FontColor,
                headerClass = "tp_header",
                isModal = true,
                create_shortcut = contInfo.is_create_shortcut,
                HeaderBackGroundColor = "transparent",
                HeaderFontColor = contInfo.font_color
            };
            // The default install directory is derived by the model itself after the other fields
            // are set.
            indexModel.install_dir = indexModel.GetDefaultInstallDir();

            // Without an install window, no install info request is sent at all.
            var window = this._windowControlHelper.GetWindow(WindowType.Install);
            if (window != null)
            {
                // The content size is requested only after the page has loaded, so the reply from
                // the bridge service has a page ready to receive it. The handler runs for this load
                // only.
                System.Action onLoad = null;
                onLoad = async () =>
                {
                    // onLoad is declared as null first so that the lambda can refer to itself when
                    // unsubscribing.
                    window.WebContents.OnDidFinishLoad -= onLoad;
                    await BsGetContentSize(cuid);
                };
                window.WebContents.OnDidFinishLoad += onLoad;
            }
            return View(indexModel);
        }

        /// <summary>
        /// エレクトロンのIPCバインドを行う
        /// </summary>
        private void ElectronEventBind()
        {
            // ディレクトリ選択ダイアログ
            OnUiEvent("select_directory", async (args) =>
            {
                try
                {
                    var window = this._windowControlHelper.GetWindow(WindowType.Install);

                    // An empty or whitespace argument opens the picker at ".", the current
                    // directory.
                    var curDir = string.IsNullOrWhiteSpace((string)args) ? "." : (string)args;
                    var dir = await this._windowControlHelper.ShowSelectDirctoryWindow(window, curDir);
                    // When the picker returns nothing, for example because it was cancelled, no
                    // reply is sent.
                    if (string.IsNullOrWhiteSpace(dir))
                    {
                        return;
                    }

                    // The chosen path goes back to the install window on the
                    // select-directory-reply channel.
                    Electron.IpcMain.Send(window, "select-directory-reply", dir);
                }
                catch (Exception e)
                {
                    this.OutputErrorException("select_directory", e);
                }
            });

            // インストール開始
            OnUiEvent("install_start", async (args) =>
            {
                try
                {
                    // The same deserialized model is later sent unchanged to the bridge service as
                    // the install request.
                    ContentInstallRequestModel model = JsonUtility.DeserializeFromJsonString<ContentInstallRequestModel>((string)args);
                    ContentInfo contInfo = this._userSettingDataHelper.GetContentInfo(model.cuid);
                    // An unknown cuid ends the handler silently, with no dialog.
                    if (contInfo == null)
                    {
                        return;
                    }

                    // すでに同一名のディレクトリが存在しているかを確認する
                    if (this._appHelper.CheckExistsDir(model.install_dir, contInfo.install_dir_name))
                    {
                        // エラーダイアログ 存在しています
                        await base._windowControlHelper.ShowDialog(new DialogDisplayInfo()
                        {
                            title = _localizer.GetString("c_confirm"),
                            message = string.Format(_localizer.GetString("e_error_content_directory_exists"), contInfo.install_dir_name),
                            type = DialogType.Alert,
                            level = DialogLevel.Error,
                            parent = WindowType.Install
                        }, (DialogButtonSelect select) =>
                        {
                        }, true);
                        // An existing directory of the same name stops the install after the
                        // alert; nothing is sent to the bridge service.
                        return;
                    }

                    // インストール開始
                    // 確認ダイアログ
                    await base._windowControlHelper.ShowDialog(new DialogDisplayInfo()
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = string.Format(_localizer.GetString("c_install_start_confirm"), contInfo.name),
                        type = DialogType.Confirm,
                        level = DialogLevel.Info,
                        parent = WindowType.Install
                    }, (DialogButtonSelect select) =>
                    {
                        // Only the OK button means confirm; any other choice cancels without
                        // further action.
                        if(select != DialogButtonSelect.Ok)
                        {
                            return;
                        }

                        // The install request runs on a separate task and is not awaited, so the
                        // main window notice below goes out immediately, before the bridge service
                        // answers.
                        _ = Task.Run(() => { this.BsInsContentInstall(model); });

                        // コンテンツ一覧ヘページ状態変更を通知
                        var mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
                        // The main window receives a waiting state for this cuid with the
                        // download-wait caption. When there is no main window, the install still
                        // proceeds.
                        if (mainWindow != null)
                        {
                            ContentStateResultModel stateRes = new ContentStateResultModel()
                            {
                                cuid = model.cuid,
                                caption = _localizer.GetString("l_dl_wait"),
                                is_waiting = true,
                                content_state = Lanrafen.Commons.NamedPipe.Models.ContentState.InstallDownloading
                            };
                            Electron.IpcMain.Send(mainWindow, "content_install_start", JsonUtility.ToJson(stateRes));
                        }

                    }, true);
                }
                catch (Exception e)
                {
                    // An exception raised before the confirmation dialog, such as bad JSON in
                    // args, is logged and shown as a generic error alert over the install window.
                    this.OutputErrorException("install_start", e);

                    // エラーダイアログ
                    await base._windowControlHelper.ShowDialog(new DialogDisplayInfo()
                    {
                        title = _localizer.GetString("e_error_title"),
                        message = string.Format(_localizer.GetString("e_error_code_Error")),
                        type = DialogType.Alert,
                        level = DialogLevel.Error,
                        parent = WindowType.Install
                    }, (DialogButtonSelect select) =>
                    {
                    }, true);

                }
            });
        }

        /// <summary>
        /// [ブリッジサービスへ通知] コンテンツの情報取得
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        public async Task BsGetContentSize(string cuid)
        {
            _logger.LogDebug("[BridgeService] BsGetContentSize start ----------------------------------------");
            try
            {
                // コンテンツサイズ・container名を通信する
                var res = await _pipe.SendLauncherAction<GetContentInstallInfoRequestModel, LauncherActionResponseModel>(new GetContentInstallInfoRequestModel()
                {
                    cuid = cuid
                });
            }
            catch (BsException be)
            {
                await this.CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                this.OutputErrorException("BridgeService(BsGetContentSize)", e);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] BsGetContentSize end ----------------------------------------");
            }
        }

        /// <summary>
        /// [ブリッジサービスへ通知] コンテンツのインストール
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async void BsInsContentInstall(ContentInstallRequestModel model)
        {
            _logger.LogDebug("[BridgeService] ContentInstall start ----------------------------------------");

            try
            {
                var response = await _pipe.SendLauncherAction<ContentInstallRequestModel, LauncherActionResponseModel>(model);

                // The install window closes only after the bridge service call returns without an
                // exception; on failure it stays open.
                await _windowControlHelper.CloseWindow(WindowType.Install);
            }
            catch (BsException be)
            {
                await this.CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                this.OutputErrorException("BridgeService(ContentInstall)", e);
            }

            // This end log entry is written after either outcome, because both catch blocks let
            // execution continue.
            _logger.LogDebug("[BridgeService] ContentInstall end ----------------------------------------");
        }
    }
}
