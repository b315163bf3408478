/*
 * Starts or restarts a named Windows service through ServiceController, waiting up to 30 seconds
 * for the state each step needs.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// Windows service control (Windows only: elsewhere each call throws
    /// PlatformNotSupportedException).
    /// </summary>
    public static class ServiceControllerUtil
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts the service unless it runs; 0 when it runs afterwards.
        /// </summary>
        public static Task<int> StartAsync(string name)
        {
            // Task.Run keeps the blocking wait of up to 30 seconds off the caller's thread.
            return Task.Run(() =>
            {
                using (var service = new ServiceController(name))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, Wait);
                    }
                    // Running gives 0 and any other status gives 1; a wait that runs out throws
                    // from WaitForStatus instead.
                    return service.Status == ServiceControllerStatus.Running ? 0 : 1;
                }
            });
        }

        public static void Restart(string name)
        {
            using (var service = new ServiceController(name))
            {
                // Stop is sent only when the service is not already Stopped, and the wait lets
                // Start begin from a full stop.
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, Wait);
                }
                // Unlike StartAsync, this does not wait for Running.
                service.Start();
            }
        }
    }
}
