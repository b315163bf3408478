/*
 * Handles the coin shop: opening the shop window, loading the item list, and exchanging items or
 * switching them on and off. GetShop caches the server's shop info and sends it to the main window
 * together with a fixed set of localized labels. The exchange_item event reads that cached info
 * and takes one of three paths. An item not yet owned is exchanged on the server through
 * ExchangeShopItem, which records the item and updates the coin balance. An owned item in use is
 * switched off, and an owned item not in use is switched on. Each path answers the main window on
 * its own reply channel.
 */
using ElectronNET.API;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Launcher.Controllers {
    public partial class HomeController : LanrafenController<HomeController> {

        /// <summary>
        /// ショップIPCイベントバインド
        /// </summary>
        private void ElectronEventBindShop()
        {
            // ショップ表示
            this.OnUiEvent("show_shop", async (arg) =>{
                try
                {
                    // Errors from creating the window are only logged.
                    await this._windowControlHelper.CreateShopWindow();
                }
                catch(Exception e)
                {
                    this.OutputErrorException("show_shop", e);
                }
            });
            
            // コイン交換
            this.OnUiEvent("exchange_item", async (arg) => {
                try
                {
                    // The first seven characters of the argument are dropped and the rest is taken
                    // as the item id. An argument shorter than seven characters throws, and the
                    // catch below logs it.
                    var item_id = arg.ToString().Substring(7);
                    var shopInfo = this._userSettingDataHelper.GetShopInfo();

                    // 交換アイテム取得
                    var item = shopInfo.items.SingleOrDefault(n => n.item_id == item_id);
                    // An id not found in the cached shop info ends the handler with no reply.
                    // SingleOrDefault throws when two items share the id, which also lands in the
                    // catch.
                    if (item == null)
                    {
                        return;
                    }

                    //　交換していない場合
                    if ( !item.isOwn )
                    {
                        //ダイアログを閉じる
                        SendIpcMainWindow("show_exchange_dialog_reply", item_id);   
                        //コインの交換
                        await Task.Run(async () => {
                            // The exchange runs only after the dialog reply above has gone out, so
                            // that reply is sent even if the exchange then fails. The returned
                            // response, null on failure, is not checked.
                            var response = await this.ExchangeShopItem(item_id);
                        });
                        return ;
                    }

                    //　使用中の場合
                    if ( item.isUse )
                    {
                        //使わないの処理
                        var msg = _userSettingDataHelper.UseShopItem(item.item_id, false);
                        // The stop-using path replies with the item id only.
                        SendIpcMainWindow("show_unuse_dialog_reply", item_id);
                    }
                    else
                    {
                        //つかうの処理
                        var msg = _userSettingDataHelper.UseShopItem(item.item_id, true);
                        // The use path replies with both the item id and the message returned by
                        // UseShopItem. SendIpcMainWindow takes a single message, so this path
                        // calls Electron.IpcMain.Send directly.
                        var window = _windowControlHelper.GetWindow(WindowType.Main);
                        Electron.IpcMain.Send(window, "show_use_dialog_reply", item_id, msg);
                    }
                }
                catch(Exception e)
                {
                    this.OutputErrorException("exchange_item", e);
                }
            });
        }

        /// <summary>
        /// Shop情報一覧
        /// </summary>
        public async Task<bool> GetShop()
        {
            // Returns true only after the shop info has been cached and sent; FirstInit treats
            // false as the end of its init chain.
            const string api_url = "/api/shop/get_items";
            try
            {
                this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

                var acc_id = this._userSettingDataHelper.GetAccId();
                var response = await this._protocolRequester.Request<GetShopItemsRequestModel, GetShopItemsResponseModel>(api_url, new GetShopItemsRequestModel {
                    acc_id = acc_id,
                    language_type = this._userSettingDataHelper.GetLanguage().Value,
                });

                // Cached before the send so that exchange_item can later look items up by id.
                this._userSettingDataHelper.SetShopInfo(response.shopInfo);

                // The labels travel with the item data so the page needs no separate localization
                // request.
                var updateValues = new ShopModel
                {
                    info = response.shopInfo,
                    localize = GetShopLocalize(),
                };
                var result = JsonUtility.SerializeToString(updateValues);
                SendIpcMainWindow("update_shop", result);
                return true;
            }
            catch (ApiException ae)
            {
                // The common check decides the outcome. False returns at once; true shows the
                // debug dialog and falls through to false.
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return false;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message));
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
        /// コインとアイテム交換
        /// </summary>
        private async Task<ExchangeShopItemResponseModel> ExchangeShopItem(string item_id)
        {
            // Returns the server response, or null after any handled error.
            const string api_url = "/api/shop/exchange_item";
            try
            {
                this._logger.LogDebug($"[API] {api_url} start ----------------------------------------");

                var acc_id = this._userSettingDataHelper.GetAccId();
                var response = await this._protocolRequester.Request<ExchangeShopItemRequestModel, ExchangeShopItemResponseModel>(api_url, new ExchangeShopItemRequestModel { 
                    acc_id = acc_id,
                    item_id = item_id,
                });

                // The server's returned item id is recorded, then the coin balance from the
                // response replaces the cached one and the main window is updated.
                _userSettingDataHelper.ExchangeShopItem(response.item_id);
                UpdateCoin(response.coin);
                return response;
            }
            catch (ApiException ae)
            {
                var canContinue = await this.CommonCheckApiExceptionAsync(ae);
                if (!canContinue)
                {
                    return null;
                }

                await this._windowControlHelper.ShowDebugErrorDialog(this._localizer.GetString(this._default_error_prefix + ae.Message));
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
        /// コイン更新
        /// </summary>
        private void UpdateCoin(int coin) 
        {
            // Read, modify and write of the cached achievement info. Only coin changes, and the
            // whole object is sent again so the main window shows the new balance.
            var achievementInfo = this._userSettingDataHelper.GetAchievementInfo();
            achievementInfo.coin = coin;
            this._userSettingDataHelper.SetAchievementInfo(achievementInfo);

            var result = JsonUtility.SerializeToString(achievementInfo);
            SendIpcMainWindow("update_achievement", result);
        }

        /// <summary>
        /// Looks up each shop label key in the localizer and returns key-to-text pairs for the shop
        /// page. The keys must stay distinct, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, string> GetShopLocalize() {
            var localize = new Dictionary<string, string>();
            var keys = new List<string>() {
                "l_coin_detail_exchange",
                "l_coin_detail_use",
                "l_coin_detail_release",
                "l_coin_button_exchange",
                "l_coin_button_use",
                "l_coin_button_release",
                "l_coin_confirm_exchange",
                "l_coin_confirm_use",
                "l_coin_confirm_release",
                "l_coin_button_detail",
                "l_coin_detail_coincost",
            };
            foreach (var key in keys) {
                localize.Add(key, _localizer.GetString(key));
            }
            return localize;
        }
    }
}
