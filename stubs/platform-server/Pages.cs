// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// Web pages: the sign-in page, the logout page, the per-game sign-in page, the chat image upload
// and its images, and the static pages under /static/.
using System.Net;
using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;
using Microsoft.AspNetCore.StaticFiles;

namespace PlatformServer;

public static class Pages
{
    public const long ImageSizeLimit = 5 * 1024 * 1024;
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif" };
    /// <summary>A 1x1 transparent PNG for every image the seed names that has no file.</summary>
    private static readonly byte[] PlaceholderPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    private static string H(string s) => WebUtility.HtmlEncode(s ?? "");

    /// <summary>A plain page; the script tells a parent frame (the launcher's page) what happened.</summary>
    private static IResult Page(string title, string body, object notice = null, int status = 200)
    {
        var script = notice == null ? "" :
            $"<script>if (window.parent !== window) window.parent.postMessage({System.Text.Json.JsonSerializer.Serialize(notice)}, '*');</script>";
        var html = $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{H(title)}</title></head>\n<body>\n<h1>{H(title)}</h1>\n{body}\n{script}\n</body></html>\n";
        return Results.Content(html, "text/html; charset=utf-8", null, status);
    }

    private static string LoginForm(string token, string error) =>
        (error == null ? "" : $"<p id=\"error\">{H(error)}</p>\n") +
        "<form method=\"post\" action=\"/login\">\n" +
        $"<input type=\"hidden\" name=\"token\" value=\"{H(token)}\">\n" +
        "<p><label>Name <input name=\"name\" autocomplete=\"username\"></label></p>\n" +
        "<p><label>Password <input name=\"password\" type=\"password\" autocomplete=\"current-password\"></label></p>\n" +
        "<p><label><input type=\"checkbox\" name=\"remember\" value=\"1\"> Keep me signed in on this device</label></p>\n" +
        "<p><button type=\"submit\">Sign in</button></p>\n</form>";

    private static string ContentLoginForm(string token, string game, string error) =>
        (error == null ? "" : $"<p id=\"error\">{H(error)}</p>\n") +
        $"<p>Sign in with your {H(game)} game account.</p>\n" +
        "<form method=\"post\" action=\"/content-login\">\n" +
        $"<input type=\"hidden\" name=\"token\" value=\"{H(token)}\">\n" +
        "<p><label>Game account <input name=\"name\" autocomplete=\"username\"></label></p>\n" +
        "<p><label>Password <input name=\"password\" type=\"password\"></label></p>\n" +
        "<p><button type=\"submit\">Sign in</button> <button type=\"submit\" name=\"cancel\" value=\"1\">Cancel</button></p>\n</form>";

    /// <summary>The per-game result as the launcher's page passes it on: JsonUtility JSON of GetContentLoginStateResponseModel.</summary>
    private static IResult ContentResult(string cuid, LoginState state, string code)
    {
        var json = JsonUtility.SerializeToString(new GetContentLoginStateResponseModel
        {
            login_state = state, error_code = GetContentLoginStateResponseModel.LoginErrorCode.None, cuid = cuid, code = code,
        });
        return Page(state == LoginState.Login ? "Game sign-in complete" : "Game sign-in cancelled",
            $"<pre id=\"content_login_state\">{H(json)}</pre>", new { type = "content_login_state", value = json });
    }

    public static void Map(WebApplication app, Store store)
    {
        // ------------------------------------------------------------ launcher sign-in (hosts.md §2.3)
        app.MapGet("/login", (string token) =>
        {
            lock (store.Sync)
            {
                if (token == null || !store.LoginSessions.TryGetValue(token, out var s)) return Page("Sign-in failed", "<p>Unknown sign-in link.</p>", null, 400);
                if (s.AccId != null)
                    return Page("Signed in", $"<p id=\"signed_in\">Signed in as {H(store.Accounts[s.AccId].Name)}.</p>", new { type = "login_state", value = "signed_in" });
                return Page("Sign in to Lanrafen", LoginForm(token, null));
            }
        });

        app.MapPost("/login", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType) return Page("Sign-in failed", "<p>Post the form.</p>", null, 400);
            var form = await ctx.Request.ReadFormAsync();
            string token = form["token"], name = form["name"], password = form["password"];
            lock (store.Sync)
            {
                if (token == null || !store.LoginSessions.TryGetValue(token, out var s)) return Page("Sign-in failed", "<p>Unknown sign-in link.</p>", null, 400);
                var a = store.Accounts.Values.FirstOrDefault(x => string.Equals(x.LoginName, name?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (a == null || string.IsNullOrEmpty(password) || a.Password != password)
                    return Page("Sign in to Lanrafen", LoginForm(token, "The name or the password is wrong."), new { type = "login_state", value = "error" });
                s.AccId = a.AccId;
                s.MailVerified = false;
                if (form["remember"] == "1" && s.DeviceId != null) store.RememberedDevices[s.DeviceId] = a.AccId;
                store.Log($"signed in {a.AccId} device={s.DeviceId}");
                return Page("Signed in", $"<p id=\"signed_in\">Signed in as {H(a.Name)}.</p>", new { type = "login_state", value = "signed_in" });
            }
        });

        app.MapGet("/logout", (string token) =>
        {
            lock (store.Sync)
            {
                if (token == null || !store.LogoutTokens.Remove(token, out var acc))
                    return Page("Sign-out failed", "<p id=\"error\">Unknown sign-out link.</p>", new { type = "logout", value = "error" }, 400);
                foreach (var t in store.LoginSessions.Where(p => p.Value.AccId == acc).Select(p => p.Key).ToList()) store.LoginSessions.Remove(t);
                foreach (var d in store.RememberedDevices.Where(p => p.Value == acc).Select(p => p.Key).ToList()) store.RememberedDevices.Remove(d);
                store.ContentLoggedIn.RemoveWhere(x => x.Acc == acc);
                store.Log($"signed out {acc}");
                return Page("Signed out", "<p id=\"signed_out\">You are signed out.</p>", new { type = "logout", value = "complete" });
            }
        });

        // ------------------------------------------------------------ per-game sign-in (V2/V3)
        app.MapGet("/content-login", (string token) =>
        {
            lock (store.Sync)
            {
                if (token == null || !store.ContentLoginTokens.TryGetValue(token, out var t)) return Page("Game sign-in failed", "<p>Unknown sign-in link.</p>", null, 400);
                if (t.Auto && store.ContentLoggedIn.Contains((t.Acc, t.Cuid))) return ContentSuccess(store, token, t.Acc, t.Cuid);
                return Page("Game sign-in", ContentLoginForm(token, store.Contents[t.Cuid].Name, null));
            }
        });

        app.MapPost("/content-login", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType) return Page("Sign-in failed", "<p>Post the form.</p>", null, 400);
            var form = await ctx.Request.ReadFormAsync();
            string token = form["token"], name = form["name"], password = form["password"];
            lock (store.Sync)
            {
                if (token == null || !store.ContentLoginTokens.TryGetValue(token, out var t)) return Page("Game sign-in failed", "<p>Unknown sign-in link.</p>", null, 400);
                if (form["cancel"] == "1")
                {
                    store.ContentLoginTokens.Remove(token);
                    return ContentResult(t.Cuid, LoginState.AuthenticationFailure, null);
                }
                var game = store.Accounts[t.Acc].Contents.FirstOrDefault(g => g.Cuid == t.Cuid && string.Equals(g.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (game == null || string.IsNullOrEmpty(game.Password) || game.Password != password)
                    return Page("Game sign-in", ContentLoginForm(token, store.Contents[t.Cuid].Name, "The game account or the password is wrong."));
                return ContentSuccess(store, token, t.Acc, t.Cuid);
            }
        });

        // ------------------------------------------------------------ chat images (posted by the social page)
        app.MapPost("/api/chat/upload_image", async (HttpContext ctx) =>
        {
            try
            {
                if (!ctx.Request.HasFormContentType) throw new ApiError(ErrorCode.ChatUploadFailed);
                var form = await ctx.Request.ReadFormAsync();
                var file = form.Files["file"] ?? form.Files.FirstOrDefault();
                byte[] data = null;
                if (file != null && file.Length <= ImageSizeLimit)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    data = ms.ToArray();
                }
                ChatImageUploadResponseModel answer;
                lock (store.Sync)
                {
                    var a = store.Me(form["acc_id"]);
                    var (penalty, date) = Api.ChatPenalty(a);
                    if (penalty != SendMessageErrorCode.None)
                    {
                        answer = new ChatImageUploadResponseModel { message_error = penalty, penalty_date = date };
                    }
                    else
                    {
                        if (!int.TryParse(form["chat_type"], out var ct)) throw new ApiError(ErrorCode.ChatTargetNotExists);
                        string target = form["target_id"];
                        Api.CheckSendTarget(store, a.AccId, (ChatType)ct, target);
                        if (file == null || file.Length == 0) throw new ApiError(ErrorCode.ChatUploadFailed);
                        var ext = Path.GetExtension(file.FileName ?? "").ToLowerInvariant();
                        if (!ImageExtensions.Contains(ext)) throw new ApiError(ErrorCode.ChatInvalidFileExtension);
                        if (data == null) throw new ApiError(ErrorCode.ChatFileSizeLimitOver);
                        var name = Store.NewToken() + ext;
                        ContentTypes.TryGetContentType(name, out var type);
                        store.Images[name] = (data, type ?? "application/octet-stream");
                        var m = store.AddMessage((ChatType)ct, a.AccId, target, $"{Api.Base(ctx)}/chat/images/{name}", MessageType.Image);
                        answer = new ChatImageUploadResponseModel { message_error = SendMessageErrorCode.None, error_code = ErrorCode.None, image_info = store.View(a.AccId, m) };
                    }
                }
                await Api.WriteWire(ctx, 200, answer);
            }
            catch (ApiError e)
            {
                await Api.WriteWire(ctx, 400, new ChatImageUploadResponseModel { error_code = e.Code });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[api] /api/chat/upload_image failed: {e.GetType().Name}: {e.Message}");
                await Api.WriteWire(ctx, 400, new ChatImageUploadResponseModel { error_code = ErrorCode.ChatUploadFailed });
            }
        });

        app.MapGet("/chat/images/{name}", (string name) =>
        {
            lock (store.Sync)
            {
                return store.Images.TryGetValue(name, out var img) ? Results.Bytes(img.Data, img.Type) : Results.NotFound();
            }
        });

        // ------------------------------------------------------------ static pages (EULA, report, content pages, art)
        app.MapGet("/static/{**path}", (string path) =>
        {
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "static"));
            var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar)) return Results.NotFound();
            var ext = Path.GetExtension(full).ToLowerInvariant();
            if (File.Exists(full))
            {
                ContentTypes.TryGetContentType(full, out var type);
                return Results.File(full, type == "text/html" ? "text/html; charset=utf-8" : type ?? "application/octet-stream");
            }
            if (ImageExtensions.Contains(ext)) return Results.Bytes(PlaceholderPng, "image/png");
            if (ext == ".html") return Page("Lanrafen", $"<p>Placeholder page for /static/{H(path)}.</p>");
            return Results.NotFound();
        });
    }

    private static IResult ContentSuccess(Store store, string token, string acc, string cuid)
    {
        var code = Store.NewToken();
        store.ContentLoginTokens.Remove(token);
        store.ContentLoggedIn.Add((acc, cuid));
        store.AuthCodes[(acc, cuid)] = code;
        store.Log($"content signed in {acc} {cuid}");
        return ContentResult(cuid, LoginState.Login, code);
    }
}
