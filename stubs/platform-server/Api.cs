// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// Web API: sign-in, account, contents, shop and achievements. Every /api/... path is a POST whose
// body is the request model in JsonUtility JSON; 200 carries the response model, 400 an ErrorResponse,
// 503 the maintenance ErrorResponse.
using System.Security.Cryptography;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;

namespace PlatformServer;

public static partial class Api
{
    /// <summary>Paths under these prefixes answer 400 SocialMaintenance while social maintenance is on.</summary>
    private static readonly string[] SocialPaths = { "/api/friend/", "/api/group/", "/api/chat/", "/api/account/friend_info" };

    /// <summary>Scheme and host of the request, e.g. http://127.0.0.1:5080.</summary>
    public static string Base(HttpContext ctx) => ctx.Request.Scheme + "://" + ctx.Request.Host;

    public static Task WriteWire(HttpContext ctx, int status, object model)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        return ctx.Response.WriteAsync(JsonUtility.SerializeToString(model));
    }

    /// <summary>Maintenance (503), launcher version (400 NotPlayableVersion) and social maintenance checks of every /api/ path.</summary>
    public static async Task Checks(HttpContext ctx, Func<Task> next, Store store)
    {
        var path = ctx.Request.Path.Value ?? "";
        if (!path.StartsWith("/api/"))
        {
            await next();
            return;
        }
        ErrorResponse error = null;
        int status = 400;
        lock (store.Sync)
        {
            var header = ctx.Request.Headers[ProtocolRequester.AppVersionHeader].ToString();
            if (store.ServerMaintenance)
            {
                status = 503;
                error = new ErrorResponse
                {
                    error_code = ErrorCode.Maintenance,
                    maintenance_info = new Lanrafen.Commons.NamedPipe.Models.MaintenanceInfo { Title = store.MaintenanceTitle, Message = store.MaintenanceMessage },
                };
            }
            else if (path != "/api/app/version" && Version.TryParse(header, out var v) && v < store.MinVersion)
            {
                error = new ErrorResponse { error_code = ErrorCode.NotPlayableVersion, app_version_info = AppVersion(store) };
            }
            else if (store.SocialMaintenance && path != "/api/friend/all/list" && SocialPaths.Any(path.StartsWith))
            {
                error = new ErrorResponse { error_code = ErrorCode.SocialMaintenance };
            }
        }
        if (error != null)
        {
            await WriteWire(ctx, status, error);
            return;
        }
        await next();
    }

    public static AppVersionInfo AppVersion(Store store)
    {
        var latest = Version.TryParse(store.Seed.App.Version, out var v) && v > store.MinVersion ? v : store.MinVersion;
        var url = store.Seed.App.UpdateUrl ?? "";
        return new AppVersionInfo { version = latest.ToString(), update_url = url.StartsWith("/") ? store.BaseUrl + url : url };
    }

    /// <summary>Maps one API path: reads TReq with JsonUtility, runs the handler under the store lock, writes its answer.</summary>
    public static void Post<TReq>(this WebApplication app, Store store, string path, Func<TReq, HttpContext, object> handler)
    {
        app.MapPost(path, async (HttpContext ctx) =>
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            object answer;
            try
            {
                var req = JsonUtility.ToObj<TReq>(string.IsNullOrWhiteSpace(body) ? "{}" : body);
                lock (store.Sync)
                {
                    answer = handler(req, ctx);
                }
            }
            catch (ApiError e)
            {
                await WriteWire(ctx, 400, new ErrorResponse { error_code = e.Code });
                return;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[api] {path} failed: {e.GetType().Name}: {e.Message}");
                await WriteWire(ctx, 400, new ErrorResponse { error_code = ErrorCode.Error });
                return;
            }
            await WriteWire(ctx, 200, answer);
        });
    }

    public static void MapAll(WebApplication app, Store store)
    {
        MapLogin(app, store);
        MapAccount(app, store);
        MapContents(app, store);
        MapFriends(app, store);
        MapGroups(app, store);
        MapChat(app, store);
    }

    // ------------------------------------------------------------------ sign-in, logout, logs

    /// <summary>Makes a fresh mail code for (acc, device) and "mails" it: a MAIL CODE line on stdout.</summary>
    public static MailCode SendMailCode(Store store, AccountSeed a, string device)
    {
        var code = new MailCode
        {
            Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
            ExpiresAt = DateTime.UtcNow.AddMinutes(Store.MailCodeMinutes),
        };
        store.MailCodes[(a.AccId, device ?? "")] = code;
        Console.WriteLine($"MAIL CODE {a.AccId} {code.Code}");
        return code;
    }

    private static void MapLogin(WebApplication app, Store store)
    {
        app.MapPost("/api/app/version", () => Results.Text(JsonUtility.SerializeToString(AppVersion(store)), "application/json; charset=utf-8"));
        // The package of the latest launcher version, at the path update_url names.
        app.MapGet("/update/{name}", (string name) =>
        {
            var latest = AppVersion(store);
            return latest.update_url.EndsWith("/update/" + name)
                ? Results.Bytes(System.Text.Encoding.UTF8.GetBytes($"Lanrafen launcher {latest.version} update package\n"), "application/octet-stream")
                : Results.NotFound();
        });

        app.Post<GetAccessUrlRequestModel>(store, "/api/login/url", (r, ctx) =>
        {
            if (string.IsNullOrWhiteSpace(r.device_id)) throw new ApiError(ErrorCode.LoginDeviceIdFraud);
            var token = Store.NewToken();
            var session = new LoginSession { DeviceId = r.device_id, AutoLogin = r.auto_login };
            // A device remembered at an earlier sign-in is signed in at once when the launcher asks for auto login.
            if (r.auto_login && store.RememberedDevices.TryGetValue(r.device_id, out var acc)) session.AccId = acc;
            store.LoginSessions[token] = session;
            return new GetAccessUrlResponseModel { access_url = $"{Base(ctx)}/login?token={token}", access_token = token, cache_clear_date = store.CacheClearDate };
        });

        app.Post<GetLoginStateRequestModel>(store, "/api/login/state", (r, ctx) =>
        {
            if (r.access_token == null || !store.LoginSessions.TryGetValue(r.access_token, out var s))
                throw new ApiError(ErrorCode.LoginUnknownAccessToken);
            if (s.AccId == null) return new GetLoginStateResponseModel { login_state = LoginState.AuthenticationFailure, check_auth_code = false };
            var a = store.Accounts[s.AccId];
            if (a.LoginPenalty == LoginState.SuspensionPenaltyIndefinitely)
                return new GetLoginStateResponseModel { login_state = LoginState.SuspensionPenaltyIndefinitely, acc_id = a.AccId };
            if (a.LoginPenalty == LoginState.SuspensionPenalty && Store.ParseU(a.PenaltyDate) > DateTime.UtcNow)
                return new GetLoginStateResponseModel { login_state = LoginState.SuspensionPenalty, acc_id = a.AccId, penalty_date = a.PenaltyDate };
            if ((a.AccountMailauth || store.Seed.LanrafenMailauth) && !s.MailVerified)
            {
                // A code stays valid until it expires or is used up; only then is a new one sent.
                if (!store.MailCodes.TryGetValue((a.AccId, s.DeviceId), out var mc) || mc.ExpiresAt < DateTime.UtcNow || mc.Tries >= Store.MailCodeMaxTries)
                    SendMailCode(store, a, s.DeviceId);
                return new GetLoginStateResponseModel
                {
                    login_state = LoginState.AuthenticationFailure, check_auth_code = true, acc_id = a.AccId, mail_address = a.MailAddress,
                };
            }
            return new GetLoginStateResponseModel { login_state = LoginState.Login, acc_id = a.AccId };
        });

        app.Post<CheckAuthCodeRequestModel>(store, "/api/login/authcode/check", (r, ctx) =>
        {
            var a = store.Other(r.acc_id, ErrorCode.LoginFailed);
            var device = r.device_id ?? "";
            if (!store.MailCodes.TryGetValue((a.AccId, device), out var mc)) throw new ApiError(ErrorCode.ExpiredLoginAuthCode);
            if (mc.Tries >= Store.MailCodeMaxTries) throw new ApiError(ErrorCode.CountOverLoginAuthCode);
            if (mc.ExpiresAt < DateTime.UtcNow) throw new ApiError(ErrorCode.ExpiredLoginAuthCode);
            if (mc.Code != r.auth_code?.Trim())
            {
                mc.Tries++;
                throw new ApiError(mc.Tries >= Store.MailCodeMaxTries ? ErrorCode.CountOverLoginAuthCode : ErrorCode.NotMatchLoginAuthCode);
            }
            store.MailCodes.Remove((a.AccId, device));
            foreach (var s in store.LoginSessions.Values.Where(s => s.AccId == a.AccId && s.DeviceId == device)) s.MailVerified = true;
            store.Log($"mail auth ok {a.AccId} {device}");
            return new CheckAuthCodeResponseModel();
        });

        app.Post<SendMailAuthCodeRequestModel>(store, "/api/login/authcode/sendmail", (r, ctx) =>
        {
            var a = store.Other(r.acc_id, ErrorCode.SendMailFailed);
            if (string.IsNullOrWhiteSpace(a.MailAddress)) throw new ApiError(ErrorCode.SendMailFailed);
            SendMailCode(store, a, r.device_id);
            return new SendMailAuthCodeResponseModel();
        });

        app.Post<LauncherLoginLogRequestModel>(store, "/api/login/log/save", (r, ctx) =>
        {
            store.Me(r.acc_id);
            store.Log($"login log {r.acc_id} device={r.device_id} os={r.OS} browser={r.browser} memory={r.memory}");
            return new LauncherLoginLogResponseModel();
        });

        app.Post<ServerLogoutRequestModel>(store, "/api/logout/url", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var token = Store.NewToken();
            store.LogoutTokens[token] = a.AccId;
            return new ServerLogoutResponseModel { access_url = $"{Base(ctx)}/logout?token={token}" };
        });

        app.Post<ContentExecuteLogRequestModel>(store, "/api/content/execute/log/save", (r, ctx) =>
        {
            store.Me(r.acc_id);
            store.Content(r.content_unique_id);
            store.Log($"execute log {r.acc_id} {r.content_unique_id} shortcut={r.from_shortcut}");
            return new ContentExecuteLogResponseModel();
        });

        app.Post<ContentLoginLogRequestModel>(store, "/api/content/login/log/save", (r, ctx) =>
        {
            store.Me(r.acc_id);
            store.Content(r.content_unique_id);
            store.Log($"content login log {r.acc_id} {r.content_unique_id}");
            return new ContentLoginLogResponseModel();
        });

        app.Post<ContentTermAgreeLogRequestModel>(store, "/api/content/term_agree/log/save", (r, ctx) =>
        {
            store.Me(r.acc_id);
            var c = store.Content(r.content_unique_id);
            if (c.Terms.All(t => t.TermsId != r.terms_id)) throw new ApiError(ErrorCode.InvalidContent);
            store.Log($"terms agree log {r.acc_id} {r.content_unique_id} {r.terms_id}");
            return new ContentTermAgreeLogResponseModel();
        });

        app.Post<ChatTermAgreeLogRequestModel>(store, "/api/chat/term_agree/log/save", (r, ctx) =>
        {
            store.Me(r.acc_id).RequiredChatTermsAgree = false;
            store.Log($"chat terms agree log {r.acc_id}");
            return new ChatTermAgreeLogResponseModel();
        });
    }

    // ------------------------------------------------------------------ account, avatars, shop, achievements

    private static void MapAccount(WebApplication app, Store store)
    {
        app.Post<GetAccountRequestModel>(store, "/api/account/info", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            return new GetAccountResponseModel
            {
                account = new Account
                {
                    acc_id = a.AccId, name = a.Name, source_url = store.AvatarUrl(a.AvatarId), avatar_id = a.AvatarId,
                    friend_code = a.FriendCode ?? "", comment = a.Comment ?? "", logout_at = a.LogoutAt,
                    community_state_disclosure = a.CommunityStateDisclosure, disclosure_scope = a.DisclosureScope,
                },
                launcher_id = a.LauncherId,
                account_content_list = store.AccountContents(a, a.AccId),
                progress_message = a.ProgressMessage ?? new ProgressMessageInfo(),
                achievementInfo = store.Achievement(a),
                required_chat_terms_agree = a.RequiredChatTermsAgree,
                unique_config = a.UniqueConfig,
                lanrafen_mailauth = store.Seed.LanrafenMailauth,
                account_mailauth = a.AccountMailauth,
                communityState = store.Display(a),
            };
        });

        app.Post<UpdateAccountRequestModel>(store, "/api/account/update", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var items = r.update_list ?? new List<UpdateAccountRequestModel.UpdateAccountItem>();
            // Every item is checked before any is applied, so a refused list changes nothing.
            foreach (var item in items) ApplyAccountItem(store, a, item, false);
            foreach (var item in items) ApplyAccountItem(store, a, item, true);
            return new UpdateAccountResponseModel();
        });

        app.Post<GetFriendAccountRequestModel>(store, "/api/account/friend_info", (r, ctx) =>
        {
            var me = store.Me(r.acc_id);
            AccountSeed t;
            if (!string.IsNullOrWhiteSpace(r.friend_code))
            {
                var code = new string(r.friend_code.Where(char.IsLetterOrDigit).ToArray());
                t = store.Accounts.Values.FirstOrDefault(x => string.Equals(x.FriendCode, code, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ApiError(ErrorCode.InvalidAccount);
            }
            else
            {
                t = store.Other(r.friend_acc_id);
            }
            return new GetFriendAccountResponseModel
            {
                account = new BaseAccount
                {
                    acc_id = t.AccId, name = t.Name, source_url = store.AvatarUrl(t.AvatarId), avatar_id = t.AvatarId,
                    friend_code = t.FriendCode ?? "", comment = t.Comment ?? "", logout_at = t.LogoutAt,
                },
                is_favorite = store.Favorites.Contains((me.AccId, t.AccId)),
                communityState = store.Display(t),
                account_content_list = store.AccountContents(t, me.AccId),
                progress_message = store.Simple(me.AccId, t).progress_message,
            };
        });

        app.Post<GetUserAvatarListRequestModel>(store, "/api/avatar/list", (r, ctx) =>
        {
            store.Me(r.acc_id);
            return new GetUserAvatarListResponseModel
            {
                avatar_list = store.Seed.Avatars.Select(v => new GetUserAvatarListResponseModel.AvatarInfo { avatar_id = v.AvatarId, source_url = store.Abs(v.SourceUrl) }).ToList(),
            };
        });

        app.Post<GetShopItemsRequestModel>(store, "/api/shop/get_items", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            return new GetShopItemsResponseModel
            {
                shopInfo = new ShopInfo
                {
                    items = store.Seed.ShopItems.Select(i => new ShopInfo.ShopItem
                    {
                        item_id = i.ItemId, price = i.Price, isOwn = a.OwnedItems.Contains(i.ItemId), isUse = false,
                        content_unique_id = i.ContentUniqueId, image_url = store.Abs(i.ImageUrl), font_color = i.FontColor, background_color = i.BackgroundColor,
                    }).ToList(),
                },
            };
        });

        app.Post<ExchangeShopItemRequestModel>(store, "/api/shop/exchange_item", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var item = store.Seed.ShopItems.FirstOrDefault(i => i.ItemId == r.item_id) ?? throw new ApiError(ErrorCode.InvalidContent);
            // ErrorCode has no coin-specific member: an owned item or too few coins is the plain Error.
            if (a.OwnedItems.Contains(item.ItemId) || a.Coins < item.Price) throw new ApiError(ErrorCode.Error);
            a.Coins -= item.Price;
            a.OwnedItems.Add(item.ItemId);
            store.Log($"exchange {a.AccId} {item.ItemId} -{item.Price} => {a.Coins}");
            return new ExchangeShopItemResponseModel { item_id = item.ItemId, coin = a.Coins };
        });

        app.Post<GetContentAchievementRequestModel>(store, "/api/achievement/get_content", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var c = store.Content(r.content_unique_id);
            return new GetContentAchievementResponseModel
            {
                content_info = store.ContentAchievement(a, c),
                trophies = c.Trophies.Select(t => new ToSignalSvAchievementRequestModel.ContentInfo
                {
                    content_unique_id = c.Cuid, game_icon_url = store.Abs(c.IconUrl), game_name = c.Name, name = t.Name,
                    to_point = store.TrophyPoint(t.TrophyType), trophy_type = t.TrophyType,
                    complete_date = a.Trophies.FirstOrDefault(e => e.TrophyId == t.TrophyId)?.CompleteDate,
                }).ToList(),
            };
        });

        app.Post<GetAchievementRequestModel>(store, "/api/achievement/get", (r, ctx) =>
        {
            return new GetAchievementResponseModel { achievementInfo = store.Achievement(store.Me(r.acc_id)) };
        });
    }

    /// <summary>Checks (apply=false) or applies (apply=true) one profile change with the AccountDefine limits.</summary>
    private static void ApplyAccountItem(Store store, AccountSeed a, UpdateAccountRequestModel.UpdateAccountItem item, bool apply)
    {
        var value = item?.value ?? "";
        switch (item?.update_type)
        {
            case AccountUpdateType.name:
                var name = value.Trim();
                if (name.Length < AccountDefine.NameMinLength || name.Length > AccountDefine.NameMaxLength) throw new ApiError(ErrorCode.AccountNameOverLimit);
                if (apply) a.Name = name;
                break;
            case AccountUpdateType.avatar_id:
                if (store.Seed.Avatars.All(v => v.AvatarId != value)) throw new ApiError(ErrorCode.AccountNotPossessionAvatar);
                if (apply) a.AvatarId = value;
                break;
            case AccountUpdateType.comment:
                if (value.Length > AccountDefine.CommentMaxLength) throw new ApiError(ErrorCode.AccountCommentOverLimit);
                if (apply) a.Comment = value;
                break;
            case AccountUpdateType.community_state_disclosure:
                if (!int.TryParse(value, out var csd) || !Enum.IsDefined(typeof(CommunityStateDisclosure), csd)) throw new ApiError(ErrorCode.CommutyStateDisclosureInvalid);
                if (apply) a.CommunityStateDisclosure = (CommunityStateDisclosure)csd;
                break;
            case AccountUpdateType.disclosure_scope:
                if (!int.TryParse(value, out var ds) || !Enum.IsDefined(typeof(DisclosureScope), ds)) throw new ApiError(ErrorCode.DisclosureScopeInvalid);
                if (apply) a.DisclosureScope = (DisclosureScope)ds;
                break;
            case AccountUpdateType.unique_config:
                AccountContentUniqueConfig cfg;
                try { cfg = JsonUtility.ToObj<AccountContentUniqueConfig>(value); }
                catch (Exception) { throw new ApiError(ErrorCode.InvalidAccount); }
                if (cfg?.content_id == null || cfg.name == null) throw new ApiError(ErrorCode.InvalidAccount);
                if (apply)
                {
                    a.UniqueConfig.RemoveAll(x => x.content_id == cfg.content_id && x.name == cfg.name);
                    a.UniqueConfig.Add(cfg);
                }
                break;
            case AccountUpdateType.mailauth:
                bool on = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                if (!on && value != "0" && !value.Equals("false", StringComparison.OrdinalIgnoreCase)) throw new ApiError(ErrorCode.MailAuthValueIsInvalid);
                if (apply) a.AccountMailauth = on;
                break;
            default:
                throw new ApiError(ErrorCode.InvalidAccount);
        }
    }

    // ------------------------------------------------------------------ contents and per-game sign-in

    private static ContentListResponseModel.Content ContentView(Store store, ContentSeed c) => new ContentListResponseModel.Content
    {
        cuid = c.Cuid, content_id = c.ContentId, name = c.Name, icon_url = store.Abs(c.IconUrl), list_display_name = c.ListDisplayName,
        banner_url = store.Abs(c.BannerUrl), is_new = c.IsNew, launcher_index = c.LauncherIndex,
    };

    private static void MapContents(WebApplication app, Store store)
    {
        app.Post<ContentListRequestModel>(store, "/api/content/list", (r, ctx) =>
        {
            store.Me(r.acc_id);
            var list = store.Contents.Values.OrderBy(c => c.LauncherIndex).ToList();
            if (!string.IsNullOrEmpty(r.content_group_key))
            {
                list = list.Where(c => c.GroupKeys.Contains(r.content_group_key)).ToList();
                if (list.Count == 0) throw new ApiError(ErrorCode.InvalidContentGroupKey);
            }
            if (list.Count == 0) throw new ApiError(ErrorCode.NoValidContent);
            return new ContentListResponseModel
            {
                pc_contents = list.Where(c => !c.IsBrowser).Select(c => ContentView(store, c)).ToList(),
                browser_contents = list.Where(c => c.IsBrowser).Select(c => ContentView(store, c)).ToList(),
                launcher_releasenotes = r.releasenotes ? store.Seed.ReleaseNotes : null,
            };
        });

        app.Post<ContentTabRequestModel>(store, "/api/content/tabs", (r, ctx) =>
        {
            store.Me(r.acc_id);
            var c = store.Content(r.cuid);
            return new ContentTabResponseModel
            {
                cuid = c.Cuid,
                tabs = c.Tabs.Select(t => new ContentTabResponseModel.TabInfo { tab_type = t.TabType, url = store.Abs(t.Url) }).ToList(),
                background_url = store.Abs(c.BackgroundUrl), install_background_url = store.Abs(c.InstallBackgroundUrl),
                login_type = c.LoginType, font_color = c.FontColor, background_color = c.BackgroundColor,
                logo_up_color = c.LogoUpColor, logo_down_color = c.LogoDownColor, execute_url = store.Abs(c.ExecuteUrl),
                terms = c.Terms.Select(t => new ContentTabResponseModel.TermsInfo { terms_id = t.TermsId, terms_update_date = t.UpdateDate }).ToList(),
                is_create_shortcut = c.IsCreateShortcut, support_page_url = store.Abs(c.SupportPageUrl), install_permit = c.InstallPermit,
                unique_configs = c.UniqueConfigs,
            };
        });

        app.Post<ContentTermsRequestModel>(store, "/api/content/terms", (r, ctx) =>
        {
            store.Me(r.acc_id);
            var c = store.Content(r.cuid);
            bool maintenance = store.ContentMaintenance.Contains(c.Cuid);
            return new ContentTermsResponseModel
            {
                cuid = c.Cuid,
                is_maintenance = maintenance,
                terms_data = maintenance ? new List<ContentTermsInfo>()
                    : c.Terms.Select(t => new ContentTermsInfo { terms_id = t.TermsId, confirm_date = t.UpdateDate, title = t.Title, text = t.Text }).ToList(),
            };
        });

        app.Post<ContentLanrafenAuthcodeRequestModel>(store, "/api/content/generate_lanrafen_authcode", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var c = store.Content(r.content_unique_id);
            if (store.ContentMaintenance.Contains(c.Cuid)) return new ContentLanrafenAuthcodeResponseModel { is_maintenance = true };
            var code = Store.NewToken();
            store.AuthCodes[(a.AccId, c.Cuid)] = code;
            return new ContentLanrafenAuthcodeResponseModel { is_maintenance = false, lanrafen_authcode = code };
        });

        app.Post<GetContentAccessUrlRequestModel>(store, "/api/content/login/url", (r, ctx) =>
        {
            var a = store.Me(r.acc_id);
            var c = store.Content(r.cuid);
            if (store.ContentMaintenance.Contains(c.Cuid)) return new GetContentAccessUrlResponseModel { is_maintenance = true };
            if (c.LoginType != LoginType.V2 && c.LoginType != LoginType.V3) throw new ApiError(ErrorCode.InvalidContent);
            var token = Store.NewToken();
            store.ContentLoginTokens[token] = (a.AccId, c.Cuid, r.auto_login);
            return new GetContentAccessUrlResponseModel { access_url = $"{Base(ctx)}/content-login?token={token}", is_maintenance = false };
        });
    }
}
