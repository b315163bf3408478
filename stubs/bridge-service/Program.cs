// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// Entry point: reads the switches, serves the pipes, prints READY, then reads commands on stdin.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lanrafen.BridgeService
{
    /// <summary>
    /// Console entry of the bridge service stand-in.
    /// </summary>
    public static class Program
    {
        private const string Usage =
@"GarneNexService.exe — stand-in for the bridge service
  --data <dir>          data folder (default: data/ beside the project)
  --phase-time <sec>    seconds per phase of an install, update, uninstall, check, relocation (default 3)
  --play-time <sec>     seconds a content stays Playing (default 5)
  --finish-toast        push a ShowToast when an install or update finishes
  --quiet               print no line per message
  --verbose             also print the ContentState / ServiceState polls";

        /// <summary>Kept so the signal handlers stay registered.</summary>
        private static PosixSignalRegistration[] _signals;

        public static int Main(string[] args)
        {
            string dataDir = null;
            double phaseSeconds = 3, playSeconds = 5;
            bool finishToast = false, quiet = false, verbose = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length:
                        dataDir = args[++i];
                        break;
                    case "--phase-time" when i + 1 < args.Length:
                        phaseSeconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--play-time" when i + 1 < args.Length:
                        playSeconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--finish-toast":
                        finishToast = true;
                        break;
                    case "--quiet":
                        quiet = true;
                        break;
                    case "--verbose":
                        verbose = true;
                        break;
                    case "--help":
                    case "-h":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown argument " + args[i]);
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            var bridge = new Bridge(dataDir ?? DefaultDataDir())
            {
                PhaseSeconds = phaseSeconds,
                PlaySeconds = playSeconds,
                FinishToast = finishToast,
                Quiet = quiet,
                Verbose = verbose,
            };
            if (!bridge.Start())
            {
                return 1;
            }
            // A stopped run takes its socket files along (a killed one leaves them: see Start).
            AppDomain.CurrentDomain.ProcessExit += (_, _) => bridge.RemoveOwnSockets();
            try
            {
                _signals = new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT, PosixSignal.SIGHUP }
                    .Select(signal => PosixSignalRegistration.Create(signal, _ => bridge.RemoveOwnSockets()))
                    .ToArray();
            }
            catch (PlatformNotSupportedException)
            {
            }
            Console.WriteLine($"READY {Bridge.EchoPipe} control={Bridge.ControlPipe} data={bridge.DataDir} pid={Environment.ProcessId} module={Path.GetFileName(Environment.ProcessPath)}");

            // Commands on stdin; with no stdin (or at its end) the service keeps serving.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "")
                {
                    Console.WriteLine(bridge.RunCommand(line));
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// data/ beside the project (its folder is recorded at build time), else beside the program.
        /// </summary>
        private static string DefaultDataDir()
        {
            var projectDir = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "ProjectDirectory")?.Value;
            if (!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir))
            {
                return Path.Combine(projectDir, "data");
            }
            return Path.Combine(AppContext.BaseDirectory, "data");
        }
    }
}
