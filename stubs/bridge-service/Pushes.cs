// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// Service → launcher messages (hosts.md §1.5): LauncherActionRequestModel {launcher_action,
// parameters} sent to the pipe the launcher serves, only after its CreatedPipe was answered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Lanrafen.Commons;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    public partial class Bridge
    {
        /// <summary>
        /// Pushes to every ready launcher, or only to pid. Returns one line per launcher.
        /// </summary>
        public async Task<string> Broadcast(int? pid, LauncherAction action, string parameter)
        {
            List<LauncherInfo> targets;
            lock (_gate)
            {
                foreach (var launcher in _launchers.Values)
                {
                    launcher.gone = launcher.gone || !ProcessAlive(launcher.pid);
                }
                targets = _launchers.Values
                    .Where(l => pid.HasValue ? l.pid == pid.Value : l.created_pipe && !l.quit && !l.gone)
                    .ToList();
            }
            if (targets.Count == 0)
            {
                return pid.HasValue ? $"no launcher with pid {pid}" : "no launcher connected (none has answered CreatedPipe)";
            }
            var results = await Task.WhenAll(targets.Select(l => Push(l, action, parameter)));
            return string.Join("\n", results);
        }

        /// <summary>
        /// Pushes to the launcher that asked (pid); to every ready launcher when that one is not there.
        /// </summary>
        private async Task<string> PushOwner(int pid, LauncherAction action, string parameter)
        {
            LauncherInfo owner;
            lock (_gate)
            {
                _launchers.TryGetValue(pid, out owner);
            }
            if (owner != null && owner.created_pipe && !owner.gone)
            {
                return await Push(owner, action, parameter);
            }
            return await Broadcast(null, action, parameter);
        }

        /// <summary>
        /// One push: parameters is [parameter], or [] when parameter is null.
        /// </summary>
        private async Task<string> Push(LauncherInfo launcher, LauncherAction action, string parameter)
        {
            var request = new LauncherActionRequestModel { launcher_action = action };
            if (parameter != null)
            {
                request.parameters.Add(parameter);
            }
            var message = JsonUtility.SerializeToString(request);

            string outcome;
            await launcher.PushGate.WaitAsync();
            try
            {
                if (!launcher.created_pipe)
                {
                    outcome = "not ready (CreatedPipe not answered)";
                }
                else
                {
                    var wait = launcher.ReadyAfter - Environment.TickCount64;
                    if (wait > 0)
                    {
                        await Task.Delay((int)wait);
                    }
                    var reply = await _pipes.SendMessageFromClient(launcher.pipeName, message);
                    outcome = reply ?? "(no reply)";
                }
            }
            catch (TimeoutException)
            {
                outcome = "timeout";
            }
            catch (Exception e)
            {
                outcome = "failed: " + e.Message;
            }
            finally
            {
                launcher.PushGate.Release();
            }

            lock (_gate)
            {
                launcher.last_push = $"{action} -> {outcome}";
            }
            AddLog("push", launcher.pid, launcher.pipeName, (int)action, action.ToString(), parameter, outcome);
            Say($"[push {launcher.pid}] {(int)action} {action} {parameter} -> {outcome}");
            return $"{launcher.pid}: {(int)action} {action} -> {outcome}";
        }

        private static bool ProcessAlive(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                {
                    return !process.HasExited;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
