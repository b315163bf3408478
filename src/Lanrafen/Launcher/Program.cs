using ElectronNET.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Lanrafen.Launcher
{
    /// <summary>
    /// Entry point: the web host inside Electron (ElectronNET).
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// Startup takes a logger, which the generic host does not hand to a Startup constructor,
        /// so Startup is built here.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole());
            return Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => webBuilder
                    .UseElectron(args)
                    .UseStartup(context => new Startup(loggerFactory.CreateLogger<Startup>(), context.HostingEnvironment)));
        }
    }
}
