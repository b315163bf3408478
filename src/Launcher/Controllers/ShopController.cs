/*
 * Drives the shop sub-window, showing items and the coin balance from cached user settings. It
 * reacts to UI messages to close the window, confirm and run item exchanges, and switch whether an
 * owned item is in use. Both item handlers look items up in the cached shop info. An exchange goes
 * to the server through ExchangeShopItem, which writes the exchanged item and new coin count back
 * to user settings and pushes the achievement data to the main and sub windows. Replies sent to
 * the sub window unlock the page's buttons.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Launcher.Models;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanrafen.Commons;

namespace Launcher.Controllers
{
    /// <summary>
    /// ショップコントローラー
    /// </summary>
    public class ShopController : LanrafenController<ShopController>
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="localizer"></param>
        /// <param name="usHelper"></param>
        /// <param name="wcHelper"></param>
        /// <param name="logger"></param>
        /// <param name="pReq"></param>
        /// <param name="pipe"></param>
        public ShopController(
            IStringLocalizer<Lanrafen.Launcher.Resources.SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<ShopController> logger,
            IProtocolRequester pReq,
            IBridgeServiceCommunicator pipe,
            ISocialDataHelper social,
            IAppHelper appHelper) : base(localizer, usHelper, wcHelper, pReq, pipe, logger, social, appHelper)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each call rebinds the four channels, and OnUiEvent drops earlier handlers first, so
        /// reopening the shop does not duplicate them. The use_item handler does nothing.
        /// </summary>
        public IActionResult Index()
        {
            /**
            * 閉じる
            */
            OnUiEvent("close_window", async (args) => {

                try
                {
                    // Only closes the sub window. Failures are logged and shown through
                    // OutputErrorException.
                    await _windowControlHelper.CloseWindow(WindowType.Sub);

                }
                catch (Exception e)
                {
                    // ランチャー側の例外
                    OutputErrorException("close_window", e);                    
                }
            });

            /**
            * 交換の確認
            */
            OnUiEvent("show_exchange_dialog", async (args) => {

                try
                {
                    // Drops the first seven characters of the payload to get the item id; for
                    // example, a 12-character payload yields its last 5 characters. A payload
                    // shorter than seven characters throws ArgumentOutOfRangeException, which the
                    // catch below logs and shows.
                    var item_id = ((string)args).Substring(7);

                    _logger.LogDebug("[ShopController] args : " + item_id);

                    // ショップ情報までしか取得できていない,交換済みはisExchange
                    var shopInfo = _userSettingDataHelper.GetShopInfo();

                    // 選択したアイテムを検索
                    var select_item = shopInfo.items.SingleOrDefault(n => n.item_id == item_id);

                    // SingleOrDefault gives null when no item matches, and the handler then
                    // returns silently. Two items with the same id would instead throw
                    // InvalidOperationException, which ends in the catch.
                    if (select_item == null)
                    {
                        return;
                    }

                    // 交換済みではないアイテムの場合交換ダイアログ表示
                    if (!select_item.isOwn)
                    {
                        // 交換確認ダイアログ表示
                        await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
                        {
                            title = _localizer.GetString("c_confirm"),
                            message = "交換しますか？",
                            type = DialogType.Confirm,
                            level = DialogLevel.Info,
                            parent = WindowType.Sub,
                        }, (DialogButtonSelect select) => {

                            // Any choice other than OK leaves the item untouched. On OK the sub
                            // window is told first, then the exchange runs on the thread pool
                            // without being awaited, so the dialog callback returns before the
                            // server replies.
                            if (select != DialogButtonSelect.Ok)
                            {
                                return;                                
                            }

                            var window = _windowControlHelper.GetWindow(WindowType.Sub);

                            // 交換ボタンをロック解除する
                            Electron.IpcMain.Send(window, "show_exchange_dialog_reply", item_id);

                            // 交換をリクエスト
                            Task.Run(async () => {
                                // ExchangeShopItem catches its own exceptions and returns null on
                                // failure. The result is not used here, because the coin and item
                                // updates happen inside that method.
                                var ret = await ExchangeShopItem(item_id);                                
                            });
                        }, true);

                    // 交換済みのアイテムの場合、設定ダイアログ表示
                    } else
                    {
                        // 交換確認ダイアログ表示
                        await _windowControlHelper.ShowDialog(new DialogDisplayInfo()
                        {
                            title = _localizer.GetString("c_confirm"),
                            message = select_item.isUse ? "解除しますか？" : "使用しますか？",
                            type = DialogType.Confirm,
                            level = DialogLevel.Info,
                            parent = WindowType.Sub,

                        }, (DialogButtonSelect select) => {

                            // Any choice other than OK does nothing. On OK the item's use state
                            // flips: an item in use is released, otherwise it is put to use, and
                            // the sub window gets the matching reply.
                            if (select != DialogButtonSelect.Ok)
                            {
                                return;                                
                            }

                            var window = _windowControlHelper.GetWindow(WindowType.Sub);
                            string oldItemId;

                            // 使用中の場合は解除する,未使用の場合は使用する
                            if (select_item.isUse)
                            {
                                // ボタンロック解除
                                oldItemId = _userSettingDataHelper.UseShopItem(select_item.item_id, false);
                                Electron.IpcMain.Send(window, "show_unuse_dialog_reply", item_id);

                            }
                            else
                            {
                                // ボタンロック解除
                                oldItemId = _userSettingDataHelper.UseShopItem(select_item.item_id, true);
                                // The id returned by UseShopItem goes out as a second argument
                                // with the use reply, while the release reply carries only the
                                // item id.
                                Electron.IpcMain.Send(window, "show_use_dialog_reply", item_id, oldItemId);
                            }

                        }, true);
                    }

                } catch (Exception e)
                {
                    // ランチャー側の例外
                    OutputErrorException("show_exchange_dialog", e);                    
                }
            });

            /**
             * アイテムの交換
             */
            OnUiEvent("exchange_item", async (args) => {

                try
                {
                    var item_id = ((string)args).Substring(7);

                    _logger.LogDebug("[ShopController] args : " + item_id);

                    // ショップ情報までしか取得できていない,交換済みはisExchange
                    var shopInfo = _userSettingDataHelper.GetShopInfo();

                    // 交換したアイテムを検索
                    var select_item = shopInfo.items.SingleOrDefault(n => n.item_id == item_id);

                    if (select_item == null)
                    {
                        return;
                    }

                    // Follows the same branches as show_exchange_dialog without a confirmation
                    // dialog. Here the exchange is awaited, so the handler finishes only after the
                    // request completes.
                    if (!select_item.isOwn)
                    {
                        var window = _windowControlHelper.GetWindow(WindowType.Sub);

                        // ボタンロック解除
                        Electron.IpcMain.Send(window, "show_exchange_dialog_reply", item_id);

                        await Task.Run(async () => {
                            var ret = await ExchangeShopItem(item_id);
                        });

                    } else
                    {
                        var window = _windowControlHelper.GetWindow(WindowType.Sub);
                        string oldItemId;

                        // 使用中の場合は解除する,未使用の場合は使用する
                        if (select_item.isUse)
                        {
                            oldItemId = _userSettingDataHelper.UseShopItem(select_item.item_id, false);
                            Electron.IpcMain.Send(window, "show_unuse_dialog_reply", item_id);

                        }
                        else
                        {
                            oldItemId = _userSettingDataHelper.UseShopItem(select_item.item_id, true);
                            Electron.IpcMain.Send(window, "show_use_dialog_reply", item_id, oldItemId);
                        }

                    }

                }
                catch (Exception e)
                {
                    // ランチャー側の例外
                    OutputErrorException("exchange_item", e);
                }
            });

            /**
             * アイテムの使用
             */
            OnUiEvent("use_item", (args) => {
            });

            // viewModel
            var viewModel = new ShopModel()
            {
                isModal = true,
                useHeader = false,
                coin = _userSettingDataHelper.GetAchievementInfo().coin,
                info = _userSettingDataHelper.GetShopInfo()
            };


            // The coin count and item list come from values already cached in user settings, not
            // from a new request.
            return View(viewModel);
        }

        // ショップ一覧取得
        private async Task<GetShopItemsResponseModel> GetShop()
        {
            // Requests the item list for the current account and language, caches ret.shopInfo in
            // user settings, and returns the response. Every failure path returns null.
            string api_url = "/api/shop/get_items";

            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var accId = _userSettingDataHelper.GetAccId();

                var ret = await _protocolRequester.Request<GetShopItemsRequestModel, GetShopItemsResponseModel>(api_url,
                        new GetShopItemsRequestModel() { acc_id = accId, language_type = _userSettingDataHelper.GetLanguage(true).Value },
                        null);

                _userSettingDataHelper.SetShopInfo(ret.shopInfo);

                return ret;

            }
            catch (ApiException ae)
            {
                // 共通処理
                var ret = await CommonCheckApiExceptionAsync(ae);
                // A false result returns null at once. A true result leads to a debug dialog
                // showing the text localized from the error prefix plus ae.Message, and null is
                // returned after it.
                if (!ret)
                {
                    return null;
                }

                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + ae.Message));

            }
            catch (Exception e)
            {
                // ランチャー側の例外
                OutputErrorException("API(" + api_url + ")", e);                
            }
            finally
            {
                // The end line is logged on every path, including the early return.
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return null;
        }


        // アイテム交換
        private async Task<ExchangeShopItemResponseModel> ExchangeShopItem(string item_id)
        {
            // Sends the exchange for the current account. It then marks the item id returned by
            // the server as exchanged in user settings and applies the returned coin count through
            // UpdateCoin. Errors are handled as in GetShop and yield null.
            string api_url = "/api/shop/exchange_item";

            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var accId = _userSettingDataHelper.GetAccId();

                var ret = await _protocolRequester.Request<ExchangeShopItemRequestModel, ExchangeShopItemResponseModel>(api_url,
                        new ExchangeShopItemRequestModel() { acc_id = accId, item_id = item_id },null);

                // サーバー保存情報を更新する
                _userSettingDataHelper.ExchangeShopItem(ret.item_id);

                // コインの更新
                UpdateCoin(ret.coin);

                return ret;

            }
            catch (ApiException ae)
            {
                // 共通処理
                var ret = await CommonCheckApiExceptionAsync(ae);
                if (!ret)
                {
                    return null;
                }

                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + ae.Message));

            }
            catch (Exception e)
            {
                // ランチャー側の例外
                OutputErrorException("API(" + api_url + ")", e);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return null;
        }

        // コインの更新を行います
        private void UpdateCoin(int coin)
        {
            // Reads the cached achievement data, replaces only its coin count and stores it back,
            // so the other achievement fields keep their cached values.
            var achievement = _userSettingDataHelper.GetAchievementInfo();
            achievement.coin = coin;

            // ローカル情報の更新
            _userSettingDataHelper.SetAchievementInfo(achievement);

            // The whole achievement object is serialized once, and the same JSON goes to both
            // windows.
            var serializeStr = JsonUtility.SerializeToString(achievement);

            // メインウインドに反映
            BrowserWindow mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
            // Either window may be absent, so each one is updated only when GetWindow returns it.
            if (mainWindow != null)
            {
                Electron.IpcMain.Send(mainWindow, "update_achievement", serializeStr);
            }

            // サブ画面に反映
            BrowserWindow subWindow = _windowControlHelper.GetWindow(WindowType.Sub);
            if (subWindow != null)
            {
                Electron.IpcMain.Send(subWindow, "update_achievement", serializeStr);
            }
        }

    }
}
