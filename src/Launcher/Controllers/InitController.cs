/*
 * Shows the launcher's initial page after making sure the bridge service is running. Index scans
 * the local process list for the service executable by file name. Only when no such process is
 * found does it ask the service controller to start the service, logging whether the start
 * returned zero. A failed start is logged and the page is still rendered, so Index returns the
 * view in every case.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Resources;
using Lanrafen.Launcher.ViewModels;

namespace Launcher.Controllers
{
    public class InitController : LanrafenController<InitController>
    {
        public InitController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<InitController> logger,
            IBridgeServiceCommunicator pipe,
            IAppHelper appHelper
        )
        : base(localizer, usHelper, wHelper, pReq, pipe, logger, null, appHelper)
        {
            _logger = logger;
        }

        public async Task<IActionResult> Index()
        {
            if (!IsServiceProcessStarting())
            {
                try
                {
                    // A result of 0 is logged as success; the value is not used in any other way.
                    int result = await ServiceControllerUtil.StartAsync(AppDefine.BridgeServiceName);
                    _logger.LogInformation(string.Format("[service_start] success={0}", result == 0));
                }
                catch (Exception e)
                {
                    this.OutputErrorException("service_start", e);
                }
            }


            var model = new InitModel();
            return View(model);
        }

        /// <summary>
        /// PC上で相手サービスプロセスが起動中かを確認する
        /// </summary>
        /// <returns>true:起動中、false:起動していない</returns>
        private bool IsServiceProcessStarting()
        {
            try
            {
                // Both sides are lower-cased and only the main module's file name is compared, so
                // the executable matches wherever it is installed and however its name is cased.
                string name = "GarneNexService.exe";
                name = name.ToLower();

                var processList = System.Diagnostics.Process.GetProcesses();
                foreach (var process in processList)
                {
                    // Each Process object is disposed at the end of its loop iteration, including
                    // when a match returns early.
                    using var disposedProcess = process;
                    String modulePath;
                    try
                    {
                        // MainModule throws Win32Exception (or, off Windows, is null) for processes
                        // this user cannot inspect; those are skipped as if they had no path.
                        modulePath = process.MainModule?.FileName ?? "";
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // MainModuleが取得できない場合は無視する
                        modulePath = "";
                    }
                    if (0 < modulePath.Length)
                    {
                        modulePath = Path.GetFileName(modulePath);
                        if (name.Equals(modulePath.ToLower()))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // Any failure while listing processes counts as not running, which makes Index try
                // to start the service.
                _logger.LogError(e, "[IsServiceProcessStarting Error]");
                return false;
            }
        }
    }
}
