using System;
using System.Threading.Tasks;
using Lanrafen.Launcher.Libraries.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// An exception a page request leaves unhandled is logged and, in debug mode, shown in the
    /// debug error dialog; then it goes on to the error page.
    /// </summary>
    public class ElectronNetUnhandledExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public ElectronNetUnhandledExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext ctx, IWindowControlHelper windowControlHelper, ILogger<ElectronNetUnhandledExceptionMiddleware> logger)
        {
            try
            {
                await _next(ctx);
            }
            catch (Exception e)
            {
                logger.LogError(e, "[Unhandled] " + ctx.Request.Path);
                _ = windowControlHelper.ShowDebugErrorDialog(ctx.Request.Path + " : " + e.Message);
                throw;
            }
        }
    }
}
