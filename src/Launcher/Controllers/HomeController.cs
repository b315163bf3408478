/*
 * Main home-screen controller. Index renders the home page and binds every UI event. Once the page
 * has loaded it runs FirstInit, which loads the content list, profile, avatars and shop in that
 * order and stops at the first failure. UI events either call the server API through the protocol
 * requester, send requests to the bridge service over the pipe, or open windows and dialogs
 * through the window helper. Results reach the renderer as IPC messages through SendIpcMainWindow
 * and SendIpcSocialWindow. Server and bridge data are cached in the user settings helper, and most
 * handlers read content info and options from that cache rather than fetching again.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Launcher.Controllers
{

    public partial class HomeController : LanrafenController<HomeController>
    {
        /// <summary>
        /// Hub sender used for profile and community-state notifications; it is set once in the
        /// constructor.
        /// </summary>
        private ISignalControlHelper _signal;

        ///////////////////////////////////////////////////////////////////////////////
        /// Event Bind
        ///////////////////////////////////////////////////////////////////////////////

        private void ElectronEventBindContent()
        {
            // The argument is a content id. The bridge service is asked first whether an earlier
            // install of it was interrupted, and the answer decides between offering to resume and
            // opening the install window.
            this.OnUiEvent("open_install_window", async (value) => {
                this._logger.LogDebug("[BridgeService] send ContactInterruptRequest start ----------------------------------------");
                try
                {
                    var cuid = (string)value;
                    var data = await this._pipe.SendLauncherAction<ContactInterruptRequestModel, ContactInterruptResponseModel>(new ContactInterruptRequestModel { cuid = cuid });

                    if(data.isInterruptInfo)
                    {
                        await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                        {
                            title = this._localizer.GetString("c_confirm"),
                            message = this._localizer.GetString("c_content_ContactInterrupt_confirm"),
                            type = DialogType.Confirm,
                            level = DialogLevel.Info,
                            parent = WindowType.Main
                        }, async (select) =>
                        {
                            // Ok resumes the interrupted install through the bridge with
                            // resumption set. The task is not awaited, so the dialog callback
                            // returns at once and BsRequest handles its own errors.
                            if (select == DialogButtonSelect.Ok)
                            {
                                var task = Task.Run(async () => {
                                    await this.BsRequest(new ContentInstallRequestModel { cuid = cuid, resumption = true });
                                });
                            }
                            else
                            {
                                _logger.LogInformation("インストール中断後非再開");
                                // Any other choice opens a fresh install window. Errors are caught
                                // inside the task because nothing awaits it.
                                var task = Task.Run(async () => {
                                    try
                                    {
                                          await this._windowControlHelper.CreateInstallWindow(cuid);
                                    }
                                    catch(Exception e)
                                    {
                                        this.OutputErrorException("open_install_window", e);
                                    }
                                });
                            }
                        });
                    }
                    else
                    {
                         // With no interrupted install the install window opens directly.
                         await this._windowControlHelper.CreateInstallWindow(cuid);
                    }
                }
                catch(BsException e)
                {
                    // Bridge-service errors are passed to the common check; its result is not used
                    // here.
                    await this.CommonCheckBsExceptionAsync(e);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("ContactInterruptRequest Error", e);
                }
                finally
                {
                    this._logger.LogDebug("[BridgeService] send ContactInterruptRequest end ------------------------------------------");
                }
            });

            this.OnUiEvent("content_login_instruction", async (args) => {
                try
                {
                    var cuid = (string)args;
                    var contentInfo = this._userSettingDataHelper.GetContentInfo(cuid);
                    // A content id not in the cached list is ignored silently.
                    if(contentInfo == null)
                    {
                        // エラー
                        return;
                    }

                    // コンテンツ規約確認中
                    var isCheckTerms = this._userSettingDataHelper.CheckNeedContentTermsAgree(cuid);
                    // Content whose terms still need agreement opens the terms window instead of
                    // logging in, with the content id in the query string.
                    if(isCheckTerms == true)
                    {
                        ShowContentTerms("cuid=" + cuid);
                        return;
                    }

                    // SSO content logs in without a window: it gets an auth code from the server,
                    // hands the code to the bridge service, then records the login.
                    if(contentInfo.login_type == LoginType.SSO) 
                    {
                        // Null means maintenance or an error whose dialog was already shown by
                        // GetLanrafenAuthCode, so nothing more is reported here.
                        var code = await this.GetLanrafenAuthCode(cuid);
                        if(string.IsNullOrWhiteSpace(code))
                        {
                            // メンテナンス or エラー
                            return;
                        }
                        // BsContentLoginCcompletedRequest stores the code and passes it to the
                        // bridge service; it shows its own error dialog on failure.
                        var isCompleted = await this.BsContentLoginCcompletedRequest(cuid, code);
                        if(isCompleted)
                        {
                            this._logger.LogDebug("[Content Login] success cuid => " + cuid);
                        }
                        // The login log is sent whether or not the bridge call returned true.
                        await this.SendLogContentLogin(cuid);
                    }
                    // ログイン入力ウィンドウ
                    else if (contentInfo.login_type == LoginType.V2 || contentInfo.login_type == LoginType.V3)
                    {
                        // V2 and V3 content open a login input window; other login types do
                        // nothing here.
                        await this._windowControlHelper.CreateContentLoginWindow(cuid);
                    }
                }
                catch(Exception e)
                {
                    this.OutputErrorException("show_content_login", e);
                }
            });

            this.OnUiEvent("browser_title_play", async (args) => {
                try
                {
                    var cuid = (string)args;
                    var contentInfo = this._userSettingDataHelper.GetContentInfo(cuid);
                    // Browser titles open their execute_url in the system browser. Missing content
                    // info shows the debug error dialog on the main window instead.
                    if(contentInfo != null)
                    {
                        this._logger.LogDebug("[browser title play] URL => " + contentInfo.execute_url);
                        await Electron.Shell.OpenExternalAsync(contentInfo.execute_url);
                    }
                    else
                    {
                        await this._windowControlHelper.ShowDebugErrorDialog($"コンテンツ情報取得失敗:{cuid}", WindowType.Main);
                    }
                }
                catch(Exception e)
                {
                    this.OutputErrorException("browser_title_play", e);
                }
            });

            this.OnUiEvent("get_content_list", async (args) => {
                // Reloads the list from the server and sends it to the main window; the returned
                // tuple is not used here.
                await this.GetContentList();
            });

            this.OnUiEvent("get_content_tabs", (args) => {
                // GetContentTabs is async void, so this handler returns before the tabs arrive.
                this.GetContentTabs((string)args);
            });

            this.OnUiEvent("get_content_options", async (cuidObj) => {
                var cuid = (string)cuidObj;
                // Options are refreshed from the bridge service before being read, then sent with
                // the content id. Options can be null when no setting is stored for that id.
                var result = await this.GetContentOptions(cuid);
                var param = new ContentOptionResult { cuid = cuid, options = result };
                var json = JsonUtility.SerializeToString(param);
                this.SendIpcMainWindow("update_content_options", json);
            });

            this.OnUiEvent("bs_get_content_state", (args)=> {
                // Polling requests are dropped while polling is paused or bridge-service access is
                // stopped, so no request and no error dialog result then.
                if(this._windowControlHelper.IsPolingPause() 
                    || this._appHelper.IsStopBrigeServiceAccess())
                {
                    return;
                }
                // BsGetContentState is async void, so the handler returns before the state
                // arrives.
                this.BsGetContentState((string)args);
            });
            
            this.OnUiEvent("bs_content_update", (args) => {
                // 更新開始
                var msg = new ContentStateResultModel
                {
                    cuid = (string)args,
                    content_state = ContentState.UpdateDownloading,
                    caption = this._localizer.GetString("l_dl_wait"),
                    is_waiting = true,
                };
                
                // The main window is put into a waiting download state before the update request
                // goes out, so the UI changes before the bridge service answers.
                this.SendIpcMainWindow("content_update_start", JsonUtility.ToJson(msg));

                var request = new ContentUpdateRequestModel { cuid = (string)args };
                // Not awaited; BsRequest logs and handles its own errors.
                this.BsRequest(request);
            });

            this.OnUiEvent("bs_content_play", async (args) => {
                var cuid = (string)args;
                // The played content becomes the default, which Index uses later when it gets no
                // content id.
                this._userSettingDataHelper.SetDefaultContent(cuid);
                var request = new ContentPlayRequestModel
                {
                    cuid = cuid,
                };
                // Not awaited, so the handler returns while the play request is still running.
                this.BsRequest(request);
            });

            this.OnUiEvent("send_content_change_pause_install", async (args) => {
                try
                {
                    // Each pause event uses ContentsChangePause and differs only in the message
                    // key and the state shown while cancelling.
                    await ContentsChangePause(args, "c_content_change_pause_install", ContentState.Installing);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_install", e);
                }
            });

            this.OnUiEvent("send_content_change_pause_update", async (args) => {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_update", ContentState.Updating);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_update", e);
                }
            });

            // 準備中
            this.OnUiEvent("send_content_change_pause_preparing_uninstall", async (args) => {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_preparing_uninstall", ContentState.UnInstalling);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_preparing_uninstall", e);
                }
            });
            
            // アンインストール中
            this.OnUiEvent("send_content_change_pause_uninstalling", async (args) => {
                try
                {
                    // No pause is offered during an uninstall: an alert only informs, and its
                    // callback does nothing.
                    await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        type = DialogType.Alert,
                        title = this._localizer.GetString("c_confirm"),
                        message = this._localizer.GetString("c_content_change_pause_uninstalling"),
                        level = DialogLevel.Info,
                        parent = WindowType.Main,
                    } ,async (select) =>
                    {
                    });
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_uninstalling", e);
                }
            });
            
            this.OnUiEvent("send_content_change_pause_check", async (args) => {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_check", ContentState.Checking);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_check", e);
                }
            });

            this.OnUiEvent("send_content_change_pause_relocate", async (args) => {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_relocate", ContentState.Relocating);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_change_pause_relocate", e);
                }
            });

            this.OnUiEvent("send_create_shortcuts", async (args) => {
                try
                {
                    var contentInfo = this._userSettingDataHelper.GetContentInfo((string)args);
                    if(contentInfo == null)
                    {
                        // エラー
                        return;
                    }

                    await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = this._localizer.GetString("c_confirm"),
                        message = this._localizer.GetString("c_content_create_shortcuts", contentInfo.name),
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, (select) =>
                    {
                        // Shortcut creation needs Ok in the confirm dialog, whose message names
                        // the content.
                        if (select != DialogButtonSelect.Ok)
                        {
                            // キャンセル
                            return;
                        }

                        // 作成
                        var request = new CreateShortcutsRequestModel { cuid = (string)args };
                        this.BsRequest(request);
                    });
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_create_shortcuts", e);
                }
            });

            this.OnUiEvent("send_content_uninstall", async (args) => {
                try
                {
                    var contentInfo = this._userSettingDataHelper.GetContentInfo((string)args);
                    if(contentInfo == null)
                    {
                        // エラー
                        return;
                    }

                    await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = this._localizer.GetString("c_confirm"),
                        message = this._localizer.GetString("c_content_uninstall", contentInfo.name),
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, (select) =>
                    {
                        if (select != DialogButtonSelect.Ok)
                        {
                            // キャンセル
                            return;
                        }

                        var request = new ContentUninstallRequestModel { cuid = (string)args };
                        // The uninstall request goes out before the main window is told the
                        // uninstall started. BsRequest is not awaited, so that message does not
                        // wait for the bridge service's reply.
                        this.BsRequest(request);
                        this.SendIpcMainWindow("content_uninstall_start", (string)args);
                    });
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_uninstall", e);
                }
            });

            this.OnUiEvent("send_content_check", async (args) => {
                try
                {
                    var contentInfo = this._userSettingDataHelper.GetContentInfo((string)args);
                    if(contentInfo == null)
                    {
                        // エラー
                        return;
                    }

                    await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = this._localizer.GetString("c_confirm"),
                        message = this._localizer.GetString("c_content_check", contentInfo.name),
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, (select) =>
                    {
                        if (select != DialogButtonSelect.Ok)
                        {
                            // キャンセル
                            return;
                        }

                        var request = new ContentCheckRequestModel { cuid = (string)args };
                        // The check request is sent only on Ok and is not awaited.
                        this.BsRequest(request);
                    });
                }
                catch(Exception e)
                {
                    this.OutputErrorException("send_content_check", e);
                }
            });

            this.OnUiEvent("content_select_directory", async (args) => {

                try
                {
                    var cuid = (string)args;
                    // Settings are fetched from the bridge service first so that the install
                    // location shown and checked below is current.
                    await this._appHelper.BsGetSettings();
                    var contentInfo = this._userSettingDataHelper.GetContentInfo(cuid);
                    if(contentInfo == null)
                    {
                        // エラー
                        return;
                    }

                    // The dialog opens at the stored install location, and the same dd.directory
                    // is the starting folder of the picker when Change is pressed.
                    var dd = new DialogDisplayInfo
                    {
                        title = this._localizer.GetString("l_setting_change_installation_location"),
                        message = this._localizer.GetString("l_dialog_installation_location"),
                        type = DialogType.DirectorySelect,
                        level = DialogLevel.Info,
                        parent = WindowType.Main,
                        directory = this._userSettingDataHelper.GetContentInstallLocation(cuid)
                    };
                    await this._windowControlHelper.ShowDialog(dd, async (select, param) =>
                    {
                        // select is the pressed button and param is the directory the dialog
                        // returns with it.
                        this._logger.LogDebug("[Dialog Result] " + select.ToString() + " params => " + param);

                        if(select == DialogButtonSelect.Cancel) 
                        {
                            // キャンセル
                            return;
                        }
                        else if(select == DialogButtonSelect.Change) 
                        {
                            // 変更ボタンクリック
                            var window = this._windowControlHelper.GetWindow(WindowType.Dialog);
                            // The folder picker opens over the dialog window, and its choice is
                            // sent back to that dialog. An empty result, such as from a closed
                            // picker, sends nothing.
                            var result = await this._windowControlHelper.ShowSelectDirctoryWindow(window, dd.directory);
                            if(string.IsNullOrWhiteSpace(result)) 
                            {
                                return;
                            }

                            Electron.IpcMain.Send(window, "directory_change_result", result);
                        }
                        else if(select == DialogButtonSelect.Ok)
                        {
                            // 決定ボタンクリック

                            // 選択したディレクトリ
                            if(string.IsNullOrWhiteSpace(param))
                            {
                                return;
                            }

                            // param is the directory sent with Ok. A missing option, an empty
                            // current location, or the same path as now all end here without a
                            // request.
                            var option = this._userSettingDataHelper.GetContentOptionSetting(cuid);
                            // Check
                            if(option == null || string.IsNullOrWhiteSpace(option.install_location)
                                || param == option.install_location)
                            {
                                // 前回と同じディレクトリを選んできたから弾く
                                return;
                            }

                            // When CheckExistsDir reports a clash for the chosen path, the move is
                            // refused with an error that names the install dir name.
                            if(this._appHelper.CheckExistsDir(param, option.install_dir_name, option.install_location))
                            {
                                // 指定された場所のディレクトリが既にある
                                var msg = this._localizer.GetString("e_error_change_content_directory_exists", option.install_dir_name);
                                await this._ShowContentError(msg, false);
                                return;
                            }

                            var item = new UpdateSettingItem
                            {
                                target_name = "install_location",
                                cuid = cuid,
                                target_value = param,
                            };
                            // The move is requested like any other setting change, with
                            // target_name install_location and the new path, so its result reaches
                            // the UI through BsUpdateSetting.
                            await this.BsUpdateSetting(item);
                        }
                    });
                }
                catch(Exception e)
                {
                    this.OutputErrorException("content_select_directory", e);
                }
            });

            this.OnUiEvent("send_support_page", async (args) => {
                try
                {
                    var contentInfo = this._userSettingDataHelper.GetContentInfo((string)args);
                    // Content without a support page URL is ignored silently.
                    if(contentInfo == null || string.IsNullOrWhiteSpace(contentInfo.support_page_url))
                    {
                        return;
                    }
                    await Electron.Shell.OpenExternalAsync(contentInfo.support_page_url);
                }
                catch(Exception e)
                {
                    this.OutputErrorException("browser_open", e);
                }
            });

            // IPCからBridgeServiceで発生したコンテンツエラー(エラー型はContentsOperationErrorCode)
            this.OnUiEvent("contents_operetion_error", async (args) => {
                try
                {
                    // The argument is the JSON error report that came from the bridge service.
                    var errorData = JsonUtility.ToObj<ContentsOperationErrorRequestModel>((string)args);
                    
                    string errorMessage = null;
                    // Only three error codes have messages. Any other code leaves errorMessage
                    // null, and the check below drops the event.
                    switch (errorData.errorCode)
                    {
                        case ContentsOperationErrorCode.PlayNotFound:
                            errorMessage = this._localizer.GetString("e_content_operetion_error_PlayNotFound");
                            break;

                        case ContentsOperationErrorCode.FailedRequest:
                            errorMessage = this._localizer.GetString("e_content_operetion_error_FailedRequest");
                            break;

                        case ContentsOperationErrorCode.FailedPlay:
                            errorMessage = this._localizer.GetString("e_content_operetion_error_FailedPlay");
                            break;
                    }

                    if(string.IsNullOrWhiteSpace(errorMessage)) 
                    {
                        // Errorキーがない場合は終了
                        return;
                    }
                    
                    // Shown with the main window as parent, since isLogin is false.
                    await this._ShowContentError(errorMessage, false);    
                }
                catch(Exception e)
                {
                    this.OutputErrorException("contents_operetion_error", e);
                }
            });

            // キャッシュ削除
            this.OnUiEvent("download_cache_delete", async (args) => {
                // Cache deletion runs only on Ok; the request carries no content id.
                await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = this._localizer.GetString("c_confirm"),
                    message = this._localizer.GetString("c_download_cache_confirm"),
                    level = DialogLevel.Info,
                    parent = WindowType.Main
                }, (select) =>
                {
                    if (select != DialogButtonSelect.Ok)
                    {
                        // キャンセル
                        return;
                    }

                    var request = new DeleteCacheRequestModel();
                    this.BsRequest(request);
                });
            });
        }

        /// <summary>
        /// async void, so callers cannot wait for the window. The page is served on the launcher's
        /// own local web port, with param appended as the query string, for example "cuid="
        /// followed by the content id.
        /// </summary>
        private async void ShowContentTerms(string param)
        {
            this._logger.LogDebug("[IPC SEND] show_content_terms");
            var param_url = "http://localhost:" + BridgeSettings.WebPort + "/Terms/Content?" + param;
            await this._windowControlHelper.CreateTermsWindow(param_url);
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// IPCイベント
        ///////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// さぁーびすに要求を送信しコンテンツの状態を取得し
        /// IPCを発火させる
        /// </summary>
        /// <param name="cuid"></param>
        private async void BsGetContentState(string cuid)
        {
            try
            {
                var actionRequest = new LauncherActionRequestModel
                {
                    launcher_action = LauncherAction.ContentState,
                };
                actionRequest.parameters.Add(cuid);

                // The request carries only the content id; the bridge service answers with the
                // current state.
                var request = new ContentStateRequestModel { cuid = cuid };
                var result = await this._pipe.SendLauncherAction<ContentStateRequestModel, ContentStateResultModel>(request);

                // The maintenance flag is stored per content on every poll and is true only when
                // the state is Maintenance.
                this._userSettingDataHelper.SetContentMaintenance(cuid, result.content_state == ContentState.Maintenance);

                var json = JsonUtility.SerializeToString(result);
                // The main window receives the whole state result as JSON on update_content_state.
                this.SendIpcMainWindow("update_content_state", json);
            }
            catch(BsException be)
            {
                // Timeouts are expected while polling and are dropped silently. Other bridge
                // errors go through the common check and, when it allows, a debug dialog.
                if(be.ErrorCode == BsErrorCode.TimeOut) {
                    // ポーリング時のタイムアウトは無視する
                    return;
                }

                var canContinue = await CommonCheckBsExceptionAsync(be);
                if(!canContinue)
                {
                    return;
                }
                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + be.Message));
            }
            catch(Exception e)
            {
                this.OutputErrorException("BridgeService(BsGetContentState)", e, false);
            }
        }

        // コンテンツ一覧のオプション設定だけを取得する
        private async Task<InstallationInfo> GetContentOptions(string targetCuid)
        {
            // Refreshes settings from the bridge service so the option read next is current; each
            // call costs one bridge round trip.
            await this._appHelper.BsGetSettings();
            return this._userSettingDataHelper.GetContentOptionSetting(targetCuid);
        }

        // インストールされているコンテンツ一覧を取得
        private async Task<Tuple<bool, string>> GetContentList()
        {
            // Item1 reports success. Item2 is the launcher release-notes date, or null when there
            // are no release notes. FirstInit uses both values.
            const string api_url = "/api/content/list";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

            try
            {
                var language = this._userSettingDataHelper.GetLanguage().Value;
                var acc_id = this._userSettingDataHelper.GetAccId();
                var response = await this._protocolRequester.Request<ContentListRequestModel, ContentListResponseModel>(api_url, new ContentListRequestModel
                {
                    language = language,
                    acc_id = acc_id,
                    content_group_key = this._userSettingDataHelper.GetContentGroupKey(),
                    releasenotes = this._userSettingDataHelper.RequestRereleasenotes(),
                });

                // Both counts are logged, which assumes the response always carries both lists.
                this._logger.LogDebug($"[API] {api_url}: pc_contents => {response.pc_contents.Count} browser_contents  => {response.browser_contents.Count}");

                // The two lists are cached as one through Union, which also drops repeats by
                // default equality; the cached list keeps the server order.
                this._userSettingDataHelper.SetContentList(response.pc_contents.Union(response.browser_contents).ToList(), response.launcher_releasenotes);

                // ソート
                response.pc_contents = response.pc_contents.OrderByDescending(x => x.is_new).ThenBy(x => x.launcher_index).ToList();
                // Both lists are sorted the same way: new items first, then by launcher_index
                // ascending. For example, items (is_new false, 1), (true, 5) and (true, 2) end up
                // as (true, 2), (true, 5), (false, 1).
                response.browser_contents = response.browser_contents.OrderByDescending(x => x.is_new).ThenBy(x => x.launcher_index).ToList();

                var json = JsonUtility.SerializeToString(response);
                this.SendIpcMainWindow("update_content_list", json);

                // The release date comes through the null-conditional operator, so a missing
                // release-notes object yields null rather than an exception.
                return new Tuple<bool, string>(true, response.launcher_releasenotes?.release_date);
            }
            catch(ApiException ae)
            {
                // The check result is not needed here; the method falls through to the failure
                // tuple.
                await this.CommonCheckApiExceptionAsync(ae);
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return new Tuple<bool, string>(false, null);
        }

        /// <summary>
        /// Loads the tab layout for one content, caches it, adds parameters to the game tab URL,
        /// then sends tabs and options together to the main window. async void, so callers cannot
        /// wait for it.
        /// </summary>
        private async void GetContentTabs(string cuid)
        {
            const string api_url = "/api/content/tabs";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

            try
            {
                var acc_id = this._userSettingDataHelper.GetAccId();
                var language = this._userSettingDataHelper.GetLanguage().Value;
                var response = await this._protocolRequester.Request<ContentTabRequestModel, ContentTabResponseModel>(api_url, new ContentTabRequestModel
                {
                    cuid = cuid,
                    language = language,
                    acc_id = acc_id
                });

                this._logger.LogDebug($"[API] {api_url} tabs count => {response.tabs.Count}");
                this._userSettingDataHelper.SetContentAddData(response);
                // Unique configs are cached per content id.
                this._userSettingDataHelper.SetContentUniqueConfigList(cuid, response.unique_configs);

                //  設定データの取得
                var options = await this.GetContentOptions(cuid);

                var settings = this._userSettingDataHelper.GetSettingsTheme();
                // A theme setting for this content, if any, overrides the server background and
                // colors below.
                var theme = settings.FirstOrDefault(t => t.cuid == cuid);

                // ゲーム盤面、ゲーム説明タブにはbackgroundを追加する
                var gameTab = response.tabs.FirstOrDefault(x => x.tab_type == ContentTabType.Game);
                // Only the first Game tab gets the extra URL parameters.
                if (null != gameTab)
                {
                    // バックグラウンド画像の取得
                    var background = response.background_url;
                    // バックグラウンド上書き設定
                    if (null != theme && !string.IsNullOrEmpty(theme.BackgroundUrl))
                    {
                        // A non-empty theme background replaces the server background_url.
                        background = theme.BackgroundUrl;
                    }

                    var addData = new Dictionary<string, string>();
                    // バックグラウンド
                    if (!string.IsNullOrEmpty(background))
                    {
                        addData["background"] = background;
                    }
                    // シーン切り替え
                    if (response.login_type != LoginType.Other
                     && options != null && options.installed)
                    {
                        // The scene parameter is added only for installed content whose login type
                        // is not Other; the options can be null when nothing is stored.
                        addData["scene"] = "installed";
                    }

                    // urlにパラメータ追加
                    if (addData.Count > 0)
                    {
                        // For example, a background together with installed content adds both
                        // background and scene to the URL through AddUrlParams. With neither, the
                        // URL is left unchanged.
                        gameTab.url = StringUtility.AddUrlParams(gameTab.url, addData);
                    }
                }

                if (null != theme && !string.IsNullOrEmpty(theme.FontColor))
                {
                    // A theme font color also brings the theme's background color, even when that
                    // color is empty.
                    response.font_color = theme.FontColor;
                    response.background_color = theme.BackgroundColor;
                }

                // 設定データと一緒に返す
                var param = new ContentTabResult { content_tab = response, options = options };
                // Tabs and options travel in one message so the page can render both together.
                var json = JsonUtility.SerializeToString(param);

                this.SendIpcMainWindow("update_content_tab", json);
            }
            catch(ApiException ae)
            {
                await this.CommonCheckApiExceptionAsync(ae);
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// Returns the server-issued auth code, or null when the content is in maintenance or the
        /// request failed. In each null case a dialog has already been shown or the common check
        /// has run, so callers simply stop.
        /// </summary>
        private async Task<string> GetLanrafenAuthCode(string cuid)
        {
            const string api_url = "/api/content/generate_lanrafen_authcode";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

            try
            {
                var acc_id = this._userSettingDataHelper.GetAccId();
                var language = this._userSettingDataHelper.GetLanguage().Value;
                var response = await this._protocolRequester.Request<ContentLanrafenAuthcodeRequestModel, ContentLanrafenAuthcodeResponseModel>(
                    api_url, 
                    new ContentLanrafenAuthcodeRequestModel
                    {
                        acc_id = acc_id,
                        content_unique_id = cuid,
                    });

                this._logger.LogDebug($"[API] {api_url} is_maintenance => {response.is_maintenance}");
                if(response.is_maintenance)
                {
                    // The maintenance dialog is named after the content id; no login error is
                    // shown in this case.
                    await this._appHelper.ShowContentMaintenaceDialog(cuid);
                    return null;
                }

                return response.lanrafen_authcode;
            }
            catch(ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if(canContinue)
                {
                    // Login errors use the Sub window as dialog parent, because isLogin is true.
                    await this._ShowContentError(this._localizer.GetString("e_error_code_LoginFailed"), true);
                }
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
                await this._ShowContentError(this._localizer.GetString("e_error_code_LoginFailed"), true);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// APIへのログイン記録
        /// </summary>
        /// <param name="cuid"></param>
        /// <returns></returns>
        private async Task SendLogContentLogin(string cuid)
        {
            // The login log is best effort: failures are logged and nothing is returned to the
            // caller.
            const string api_url = "/api/content/login/log/save";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

            try
            {
                var acc_id = this._userSettingDataHelper.GetAccId();
                var response = await this._protocolRequester.Request<ContentLoginLogRequestModel, ContentLoginLogResponseModel>(
                    api_url, 
                    new ContentLoginLogRequestModel
                    {
                        content_unique_id = cuid,
                        acc_id = acc_id,
                    });

                this._logger.LogDebug($"[API] {api_url} success");
            }
            catch(ApiException ae)
            {
                // APIからのエラーメッセージチェック
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if(canContinue)
                {
                    // The error code is logged only when the common check lets processing
                    // continue.
                    this._logger.LogError("[API(" + api_url + ") Error] ErrorCode:" + ae.Message);
                }
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        private async Task<bool> BsContentLoginCcompletedRequest(string cuid, string code)
        {
            const string typename = "ContentLoginCcompletedRequestModel";
            this._logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

            try
            {
                // The code is cached per content before the bridge call, so it stays stored even
                // if the call fails.
                this._userSettingDataHelper.SetContentLoginCode(cuid, code);
                var data = new ContentLoginCcompletedRequestModel {
                    cuid = cuid,
                    code = code,
                    start_params = this._userSettingDataHelper.GetContentStartParams(cuid),
                };
                // The request also carries the stored start parameters for the content. The
                // response body is not read; completing without an exception counts as success.
                var response =  await this._pipe.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(data);

                return true;
            }
            catch(BsException be)
            {
                var canContinue = await this.CommonCheckBsExceptionAsync(be);
                if(canContinue)
                {
                    // Failures show the login error over the Sub window, and the method returns
                    // false.
                    await this._ShowContentError(this._localizer.GetString("e_error_code_LoginFailed"), true);
                }
            }
            catch (Exception e)
            {
                this.OutputErrorException("BridgeService(" + typename + ")", e);
                await this._ShowContentError(this._localizer.GetString("e_error_code_LoginFailed"), true);
            }
            finally
            {
                this._logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// Shows an error alert with the Sub window as parent when isLogin is true, otherwise the
        /// Main window. The callback does nothing, so the alert only informs.
        /// </summary>
        private async Task _ShowContentError(string msg, bool isLogin = false)
        {
            var parent = isLogin ? WindowType.Sub : WindowType.Main;
            var dd = new DialogDisplayInfo {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = parent,
                title = this._localizer["e_error_title"],
                message = msg,
            };
            await this._windowControlHelper.ShowDialog(dd, async (select) => { });
        }

        /// <summary>
        /// ローディング非同期変更用ダイアログ表示メソッド
        /// </summary>
        private async Task ContentsChangePause(object cuidObj, string resourceName, ContentState state)
        {
            // The UI argument is cast to a string content id; unknown ids end silently.
            var cuid = (string)cuidObj;
            var contentInfo = this._userSettingDataHelper.GetContentInfo(cuid);
            if (contentInfo == null)
            {
                // エラー
                return;
            }

            // ダイアログ表示
            await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = this._localizer.GetString("c_confirm"),
                message = this._localizer.GetString(resourceName, contentInfo.name),
                level = DialogLevel.Info,
                parent = WindowType.Main
            }, (select) =>
            {
                if (select != DialogButtonSelect.Ok)
                {
                    // キャンセル
                    return;
                }

                // 更新開始
                var msg = new ContentStateResultModel
                {
                    cuid = cuid,
                    content_state = state,
                    caption = "",
                    is_canceling = true,
                };
                // On Ok the main window is put into a cancelling state with the given state and an
                // empty caption before the pause request goes to the bridge service.
                this.SendIpcMainWindow("content_update_start", JsonUtility.ToJson(msg));

                // インストールキャンセル
                var request = new ContentChangePauseRequestModel { cuid = cuid };
                // Not awaited; BsRequest handles its own errors.
                this.BsRequest(request);
            });
        }

        /// <summary>
        /// Dependencies are passed to the base controller, and the logger and hub helper are also
        /// kept here.
        /// </summary>
        public HomeController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            IProtocolRequester pReq,
            ILogger<HomeController> logger,
            IBridgeServiceCommunicator pipe,
            ISignalControlHelper signal,
            ISocialDataHelper social,
            IAppHelper appHelper
            ) : base(localizer, usHelper, wcHelper, pReq ,pipe, logger, social, appHelper)
        {
            this._logger = logger;
            this._signal = signal;
        }

        /// <summary>
        /// デフォルトページ表示
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(SendMainPageDefine sendpage = SendMainPageDefine.None, string cuid = null, ContentTabType? tabtype = null)
        {
            // Each render resets the app status to Nomal.
            this._appHelper.SetAppStatus(AppStatus.Nomal);

            // ショートカットから起動の場合
            var pickCuid =  this._windowControlHelper.PickShortCutCuid();
            // A pending shortcut id only sets shortcutStart; the content shown still comes from
            // cuid or the stored default.
            var isShortCut = !string.IsNullOrWhiteSpace(pickCuid);
            
            // An explicit cuid wins; otherwise the last played content from bs_content_play is
            // used.
            cuid = cuid ?? this._userSettingDataHelper.GetDefaultContent();

            var model = new HomeModel {
                hostUrl = "http://localhost:" + BridgeSettings.WebPort,
                errorUrl = "http://localhost:" + BridgeSettings.WebPort + "/Error/Index",
                cuid = cuid,
                page = sendpage,
                tabType = tabtype,
                appVersion = this._appHelper.GetAppVersionStr(),
                shortcutStart = isShortCut,
                startAnimeSkip = !this._userSettingDataHelper.IsFirstStart(),
            };
            // startAnimeSkip was computed from the first-start flag above, so clearing it here
            // makes every later Index skip the start animation.
            this._userSettingDataHelper.SetFirstStart(false);

            // Events are bound again on each Index call.
            this.ElectronEventBind();

            var mainwindow = this._windowControlHelper.GetWindow(WindowType.Main);
            // Data loading waits until the page has finished loading, so the IPC messages sent by
            // FirstInit have a listener. The handler runs for this load only; each Index call
            // binds its own.
            System.Action onLoad = null;
            onLoad = async () =>
            {
                mainwindow.WebContents.OnDidFinishLoad -= onLoad;
                await this.FirstInit(mainwindow);
            };
            mainwindow.WebContents.OnDidFinishLoad += onLoad;

            return View(model);
        }

        /// <summary>
        /// 設定画面用ウィンドウ表示
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult Settings()
        {
            try
            {
                // Settings and TotalSettings render the same view component and differ only in the
                // mode they pass. Any exception is logged and answered with 400.
                return ViewComponent("Settings", new { mode = "All" });
            }
            catch(Exception e)
            {
                this._logger.LogError("[Settings Error]" + e.Message);
                this._logger.LogError(e.StackTrace ?? "");
                return BadRequest();
            }
        }

        /// <summary>
        /// 設定画面用ウィンドウ表示(総合課金)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult TotalSettings()
        {
            try
            {
                return ViewComponent("Settings", new { mode = "Total" });
            }
            catch(Exception e)
            {
                this._logger.LogError("[TotalSettings Error]" + e.Message);
                this._logger.LogError(e.StackTrace ?? "");
                return BadRequest();
            }
        }

        /// <summary>
        /// IPCイベントバインド
        /// </summary>
        private void ElectronEventBind()
        {
            // Content, profile and shop events are bound first, then the shared ones below.
            this.ElectronEventBindContent();
            this.ElectronEventBindProfile();
            this.ElectronEventBindShop();

            /// 設定値を取得する
            this.OnUiEvent("get_settings", (args) =>
            {
                // The argument is sent back to the main window unchanged as update_settings.
                this.SendIpcMainWindow("update_settings", (string)args);
            });

            /// 設定値を変更する
            this.OnUiEvent("bs_change_setting", async (args) =>
            {
                try
                {
                    // 設定変更
                    var setting_item = JsonUtility.ToObj<UpdateSettingItem>(args.ToString());
                    this._logger.LogDebug("[update_setting] => " + JsonUtility.ToJson(setting_item));
                    // A missing name or an empty or whitespace value ends the handler without
                    // sending any result to the UI.
                    if (setting_item == null || string.IsNullOrWhiteSpace(setting_item.target_name) || string.IsNullOrWhiteSpace(setting_item.target_value))
                    {
                        return;
                    }

                    // UserData(UI)変更
                    bool changed = this._userSettingDataHelper.SetUserSettingItem(setting_item);
                    // When SetUserSettingItem returns true the change is kept locally: WriteData
                    // persists it and the result is reported here. When it returns false the item
                    // is forwarded to the bridge service, which reports its own result.
                    if (changed)
                    {
                        // UserData変更済
                        try
                        {
                            // UserDataに値を保存
                            this._userSettingDataHelper.WriteData();
                            // The cuid from the item is echoed so the UI can match settings that
                            // belong to one content.
                            SendSettingResult(setting_item.target_name, setting_item.target_value, setting_item.cuid);
                        }
                        catch(Exception e)
                        {
                            this._logger.LogError("[update_setting Error] user setting => " + e.Message);
                            // A write failure reports failure with the same value and the common
                            // update error text.
                            SendSettingResult(setting_item.target_name, setting_item.target_value, setting_item.cuid, false, this._localizer.GetString("e_error_common_update"));
                        }
                    }
                    else
                    {
                        // さーびすへ送信
                        await this.BsUpdateSetting(setting_item);
                    }
                }
                catch(Exception e)
                {
                    // Outer errors, such as unreadable JSON, are only logged; the UI gets no
                    // result.
                    this._logger.LogError("[update_setting Error] => " + e.Message);
                }
            });

            /// ブラウザを立ち上げる
            this.OnUiEvent("browser_open", async (args) =>
            {
                try
                {
                    var url = (string)args;
                    // Only absolute http and https URLs are opened; anything else is logged as a
                    // warning and ignored.
                    if (!IsBrowserUrl(url))
                    {
                        this._logger.LogWarning("[browser_open] unsupported url => " + url);
                        return;
                    }
                    await Electron.Shell.OpenExternalAsync(url);
                }
                catch (Exception e)
                {
                    this.OutputErrorException("browser_open", e);
                }
            });

            this.OnUiEvent("show_social_window", async (args) =>
            {
                await this.ShowSocialWindow((string)args);
            });

            this.OnUiEvent("user_logout", async (args) =>
            {
                try {
                    var appNmae = this._localizer.GetString("app_name");
                    await this._windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = this._localizer.GetString("c_confirm"),
                        message = this._localizer.GetString("c_logout_confirm", appNmae),
                        type = DialogType.Confirm,
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, (select) =>
                    {
                        if (select != DialogButtonSelect.Ok)
                        {
                            // キャンセル
                            return;
                        }

                        // ログアウト実行
                        Task.Run(async () => {
                            // Logout runs on the thread pool and is not awaited, so the dialog
                            // callback returns at once.
                            await this._appHelper.Logout();
                        });
                    }, true);
                }
                catch (Exception e)
                {
                    this.OutputErrorException("user_logout", e);
                }
            });

            this.OnUiEvent("show_achievement", async (args) => {
                try {
                    _logger.LogInformation($"show_achievement args: {args != null}");
                    var cuid = args.ToString();
                    // The argument's text is used as the content id for the achievement window.
                    await _windowControlHelper.CreateAchievementWindow(cuid);
                } catch (Exception e) {
                    this.OutputErrorException("show_achievement", e);
                }
            });

            this.OnUiEvent("send_content", (arg) =>
            {
                // send_content and send_news relay their argument to the main window, and
                // send_news switches to the channel name send_content_news.
                this.SendIpcMainWindow("send_content", (string)arg);
            });

            this.OnUiEvent("send_news", (arg) =>
            {
                this.SendIpcMainWindow("send_content_news", (string)arg);
            });

            this.OnUiEvent("send_social", async (arg) => {
                // ソーシャルメンテナンスなら弾く
                var isMaintenance = await this._appHelper.IsSocailMaintenance(true);
                // While social features are in maintenance nothing is sent or opened.
                if(isMaintenance)
                {
                    return;
                }

                // An open social window is told which room to show; otherwise a new window opens
                // with the same argument as its parameter.
                if(_windowControlHelper.ExistWindow(WindowType.Social))
                {
                    this.SendIpcSocialWindow("send_room", (string)arg);
                }
                else
                {
                    await this.ShowSocialWindow((string)arg);
                }
            });

            this.OnUiEvent("show_relese_note", async (arg) =>{
                // The release notes window can also be opened on demand, without the date check
                // used in FirstInit.
                await _windowControlHelper.CreateReleseNotesWindow();
            });
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns></returns>
        private async Task FirstInit(BrowserWindow mainWindow)
        {
            // Show is called only after the content list has loaded. On failure nothing else loads
            // and Show is not called.
            var contentListResult = await this.GetContentList();
            var res = contentListResult.Item1;
            if(!res)
            {
                return;
            }
            mainWindow.Show();

            // When a release date is present, the release-notes check is bound to the end of the
            // start animation. CheckNeedShowReleseNotes decides whether the window opens, and the
            // date is recorded after it opens.
            if(res && contentListResult.Item2 != null)
            {
                // リリースノートの表示条件チェック
                this.OnUiEvent("load_anime_completed", async (arg) => {
                    if(this._userSettingDataHelper.CheckNeedShowReleseNotes())
                    {
                        await _windowControlHelper.CreateReleseNotesWindow();
                        this._userSettingDataHelper.SetReleseNotesDate();
                    }
                });
            }

            // Each later step runs only if all earlier ones returned true, so an error in the
            // profile, avatars or shop stops the chain and init_complete is never sent.
            if(res)
            {
                res = await this.GetProfile();
            }
            if(res)
            {
                // No sendIpc is passed here, so the avatar list is only cached at this point.
                res = await this.GetAvatarList();
            }
            if(res)
            {
                res = await this.GetShop();
            }
            if(res)
            {
                // After all loads, the account is marked complete again, the social badge is sent,
                // and the page is told that initialisation has finished.
                this._userSettingDataHelper.SetAccountDataComplete(true);
                this._socialDataHelper.SendIpcSocialBadge();
                this.SendIpcMainWindow("init_complete","");
            }
        }

        /// <summary>
        /// ソーシャルウィンドウ表示
        /// </summary>
        private async Task ShowSocialWindow(string param)
        {
            try
            {
                // 終了処理中
                if(this._appHelper.IsAppBeforeQuit()) {
                    // Nothing is opened while the app is quitting.
                    return;
                }

                // ソーシャルメンテナンスなら弾く
                var isMaintenance = await this._appHelper.IsSocailMaintenance(true);
                if(!isMaintenance)
                {
                    // Pending chat terms come first: the terms window opens instead of the social
                    // window.
                    if(this._userSettingDataHelper.GetRequiredChatTermsAgree() == true)
                    {
                        await _windowControlHelper.CreateSocialTermsWindow();
                    } 
                    else 
                    {
                        var sw = this._windowControlHelper.GetWindow(WindowType.Social);
                        if(sw != null)
                        {
                            // An existing social window is only focused; param is not passed to
                            // it.
                            sw.Focus();
                        }
                        else
                        {
                            sw = await _windowControlHelper.CreateSocialWindow(param);
                            if(sw != null)
                            {
                                // ソーシャルウィンドウへ遷移時にフレンド一覧表示用のデータを送信する
                                sw.WebContents.OnDidFinishLoad += () => {
                                    // Each finished load of the new window asks its page to
                                    // refresh the full friend list. The handler stays attached, so
                                    // it also runs on reloads.
                                    Electron.IpcMain.Send(sw, "req_update_social_list", SocailDefine.FriendTypeAll);
                                };
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                OutputErrorException("ShowSocialWindow", e);
            }
        }

        /// <summary>
        /// Sends any request model to the bridge service and discards the response. Exceptions are
        /// handled inside, so callers can leave the task unawaited.
        /// </summary>
        private async Task BsRequest<T>(T model)
        {
            // The runtime type name labels the start and end log lines.
            string typename = model.GetType().ToString();
            this._logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            try
            {
                var response = await this._pipe.SendLauncherAction<T, LauncherActionResponseModel>(model);
            }
            catch(BsException be)
            {
                // Service からのエラーメッセージチェック
                await this.CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                this.OutputErrorException("BsRequest(" + typename + ")", e);
            }
            finally
            {
                this._logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
        }

        /// <summary>
        /// Sends one setting change to the bridge service for the current account. On success the
        /// UI gets the new value and settings are re-read from the bridge. After an error and the
        /// common handling, a failure result with the common update message is sent.
        /// </summary>
        private async Task BsUpdateSetting(UpdateSettingItem item) {
            string typename = "BsUpdateSetting";
            this._logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            try
            {
                var param = new UpdateSettingRequestModel
                {
                    acc_id = this._userSettingDataHelper.GetAccId(),
                    update_list = new List<UpdateSettingItem>{
                        item
                    }
                };
                var response = await this._pipe.SendLauncherAction<UpdateSettingRequestModel, LauncherActionResponseModel>(param);
                
                // Success
                this.SendSettingResult(item.target_name, item.target_value, item.cuid);
                // Re-reading after success keeps the cached options in line with what the bridge
                // service now holds.
                await this._appHelper.BsGetSettings();

                return;
            }
            catch(BsException be)
            {
                // Service からのエラーメッセージチェック
                await this.CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                // Non-bridge exceptions are logged under the fixed label, then the failure result
                // below follows.
                this.OutputErrorException(typename, e);
            }
            finally
            {
                this._logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
            
            // Error
            this.SendSettingResult(item.target_name, item.target_value, item.cuid, false, this._localizer.GetString("e_error_common_update"));
        }

        /// <summary>
        /// Every setting outcome reaches the UI on the single setting_change_result channel;
        /// target_name and cuid tell the page which control to update.
        /// </summary>
        private void SendSettingResult(string target_name, string target_value, string cuid = null, bool isSuccess = true, string message = "")
        {
            try {
                var data = new SettingResult
                {
                    target_name = target_name, 
                    target_value = target_value, 
                    isSuccess = isSuccess,
                    message = message,
                    cuid = cuid,
                };
                this.SendIpcMainWindow("setting_change_result", JsonUtility.ToJson(data));
            } catch (Exception ex) {
                this.OutputErrorException($"SendSettingResult", ex);
            }
        }

        private static bool IsBrowserUrl(string url)
        {
            // For example, an absolute https address passes, while file or mailto URLs and a
            // relative path such as "/a" fail.
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void SendIpcMainWindow(string cannel, string msg)
        {
            // Messages are dropped silently when the main window is not open; SendIpcSocialWindow
            // below does the same for the social window.
            var window = _windowControlHelper.GetWindow(WindowType.Main);
            if (window != null)
            {
                Electron.IpcMain.Send(window, cannel, msg);
            }
        }

        private void SendIpcSocialWindow(string cannel, string msg)
        {
            var window = _windowControlHelper.GetWindow(WindowType.Social);
            if (window != null)
            {
                Electron.IpcMain.Send(window, cannel, msg);
            }
        }

        /// <summary>
        /// Fetches friends, pending accounts and requesting accounts in one call, and applies the
        /// chat maintenance flag from the response before caching the three lists by FriendType.
        /// Returns the response, or null after any handled error.
        /// </summary>
        private async Task<GetFriendListAllResponseModel> GetFriendAllList()
        {
            const string api_url = "/api/friend/all/list";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = this._userSettingDataHelper.GetAccId();

            try
            {
                var response = await this._protocolRequester.Request<GetFriendListAllRequestModel, GetFriendListAllResponseModel>(api_url, new GetFriendListAllRequestModel { acc_id = acc_id });

                await this._appHelper.SocialMaintenance(response.is_chat_maintenance);

                // ソーシャルデータ更新
                this._socialDataHelper.SetFriendList(FriendType.Friend, response.friend_accounts);
                this._socialDataHelper.SetFriendList(FriendType.Pending, response.pending_accounts);
                this._socialDataHelper.SetFriendList(FriendType.Requests, response.requesting_accounts);
                return response;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return null;
                }

                // The common check runs first, and the debug dialog is shown over the main window
                // only when the check lets processing continue.
                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message), WindowType.Main);
            }
            catch (Exception e)
            {
                this.OutputErrorException($"API({api_url})", e);
            }
            finally
            {
                this._logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }

            return null;
        }

        /// <summary>
        /// Caches the account's groups in the social data helper; returns true on success and false
        /// after any handled error.
        /// </summary>
        private async Task<bool> GetGroupList()
        {
            var api_url = "/api/group/list";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = this._userSettingDataHelper.GetAccId();

            try
            {
                var response = await this._protocolRequester.Request<GroupListRequestModel, GroupListResponseModel>(api_url, new GroupListRequestModel { acc_id = acc_id });

                // ソーシャルデータ更新
                this._socialDataHelper.SetGroupList(response.groups);
                return true;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message), WindowType.Main);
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
        /// Fetches pending group invitations for the account and stores them through SetGroupList
        /// with its second argument set to true; returns true on success.
        /// </summary>
        private async Task<bool> GetGroupInvitationRequests()
        {
            var api_url = "/api/group/get_invitations";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = this._userSettingDataHelper.GetAccId();

            try
            {
                var response = await this._protocolRequester.Request<GroupGetInvitationsRequestModel, GroupGetInvitationsResponseModel>(api_url, new GroupGetInvitationsRequestModel { acc_id = acc_id });

                // ソーシャルデータ更新
                this._socialDataHelper.SetGroupList(response.inviting_groups, true);
                return true;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message), WindowType.Main);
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
        /// Fetches the users with active chat messages and the unread system message count, and
        /// caches both in the social data helper; returns false after any handled error.
        /// </summary>
        private async Task<bool> GetActiveMessageUserList()
        {
            var api_url = "/api/chat/get_active_message_users";
            this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            var acc_id = this._userSettingDataHelper.GetAccId();

            try
            {
                var response = await this._protocolRequester.Request<ChatGetActiveMessageUsersRequestModel, ChatGetActiveMessageUsersResponseModel>(
                    api_url,
                    new ChatGetActiveMessageUsersRequestModel { acc_id = acc_id }
                );

                // ソーシャルデータ更新
                this._socialDataHelper.SetActiveMessageUserList(response.message_friends, response.system_unread_num);
                return true;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this
                ._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message), WindowType.Main);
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
    }
}
