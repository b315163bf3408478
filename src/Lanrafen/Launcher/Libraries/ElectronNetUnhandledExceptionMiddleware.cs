using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// Logs an exception that a page request leaves unhandled, then passes it on to the error
    /// page.
    /// </summary>
    public class ElectronNetUnhandledExceptionMiddleware
    {
        private readonly RequestDelegate _next;

        public ElectronNetUnhandledExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext ctx, ILogger<ElectronNetUnhandledExceptionMiddleware> logger)
        {
            try
            {
                await _next(ctx);
            }
            catch (Exception e)
            {
                logger.LogError(e, "[Unhandled] " + ctx.Request.Path);
                throw;
            }
        }
    }
}
