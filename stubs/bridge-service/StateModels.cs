// Stand-in for the bridge service (the Windows service GarneNexService): not the real service.
// These are the stand-in's own records. They go out as JSON (JsonUtility) in the `state` command's
// reply and in data/service.json; none of them is a wire model of the launcher.
using System.Collections.Generic;
using System.Threading;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.BridgeService
{
    /// <summary>
    /// One launcher that made the echo handshake, keyed by its process id.
    /// </summary>
    public class LauncherInfo
    {
        /// <summary>Process id the launcher sent in its EchoRequestModel.</summary>
        public int pid;

        /// <summary>The pipe the launcher serves: pushes go there.</summary>
        public string pipeName;

        /// <summary>The pipe the stand-in serves for this launcher: pipeName + "_Bridge".</summary>
        public string bridgePipeName;

        /// <summary>Main module file of the launcher, from the echo.</summary>
        public string filename;

        /// <summary>Environment name from the echo.</summary>
        public string environment;

        /// <summary>Content group key from the echo.</summary>
        public string groupKey;

        /// <summary>Account set by Login (1001), cleared by Logout (1002).</summary>
        public string acc_id;

        /// <summary>True once CreatedPipe (0) has been answered: only then is anything pushed.</summary>
        public bool created_pipe;

        /// <summary>True after Quit (1016): the launcher is leaving, so broadcasts skip it.</summary>
        public bool quit;

        /// <summary>True once the launcher's process is seen gone: broadcasts skip it.</summary>
        public bool gone;

        /// <summary>Time of the last echo ("u" format).</summary>
        public string connected_at;

        /// <summary>Outcome of the last push to this launcher.</summary>
        public string last_push;

        /// <summary>Pushes wait until this many ms (Environment.TickCount64) so the launcher has bound its handler.</summary>
        internal long ReadyAfter;

        /// <summary>Keeps this launcher's pushes in order, one at a time.</summary>
        internal readonly SemaphoreSlim PushGate = new SemaphoreSlim(1, 1);

        /// <summary>True once the server on bridgePipeName runs.</summary>
        internal bool ServerStarted;
    }

    /// <summary>
    /// What the stand-in knows of one content (cuid).
    /// </summary>
    public class ContentRecord
    {
        public string cuid;

        /// <summary>The state ContentState (1003) answers.</summary>
        public ContentState content_state;

        /// <summary>content_state's name, for people reading the state.</summary>
        public string content_state_name;

        /// <summary>Text ContentState answers as caption: the progress of a running operation.</summary>
        public string caption;

        /// <summary>True once an install finished (until an uninstall finishes).</summary>
        public bool installed;

        /// <summary>Parent folder of the content's folder.</summary>
        public string install_location;

        /// <summary>Name of the content's folder under install_location.</summary>
        public string install_dir_name;

        /// <summary>Raised by each finished update.</summary>
        public int version;

        /// <summary>Running operation: "", install, update, uninstall, check, relocate or play.</summary>
        public string operation = "";

        /// <summary>Index of the running phase of the operation.</summary>
        public int phase;

        /// <summary>Progress of the running phase, 0 to 100.</summary>
        public double progress;

        /// <summary>True while an install or update is paused (ContentChangePause).</summary>
        public bool paused;

        /// <summary>The operation that was paused: install or update.</summary>
        public string paused_operation;

        /// <summary>State to go back to when a check or a play ends or a check is paused.</summary>
        public ContentState return_state;

        /// <summary>Target folder of a running relocation.</summary>
        public string relocate_to;

        /// <summary>Game login code from ContentLoginCcompleted (1009); cleared by Logout.</summary>
        public string code;

        /// <summary>Start parameters from ContentLoginCcompleted (1009).</summary>
        public string start_params;

        /// <summary>True between a ContentPlay that pushed ContentLogin (2001) and the 1009 answer.</summary>
        public bool awaiting_login;

        /// <summary>Launcher that started the running operation: play pushes go to it.</summary>
        public int owner_pid;

        /// <summary>Last failure of an operation, if any.</summary>
        public string last_error;

        /// <summary>Time of the last change ("u" format).</summary>
        public string updated_at;
    }

    /// <summary>
    /// A setting UpdateSetting (1015) kept for the service (any name other than clear_cache_date,
    /// install_location and auto_login). cuid is null for a setting of the whole service.
    /// </summary>
    public class ServiceOption
    {
        public string cuid;
        public string name;
        public string value;
    }

    /// <summary>
    /// One message in or out: received launcher actions, echoes and pushes.
    /// </summary>
    public class LogEntry
    {
        public long seq;
        public string time;

        /// <summary>"echo", "in" (launcher → service) or "push" (service → launcher).</summary>
        public string direction;
        public int pid;
        public string pipe;
        public int launcher_action;
        public string action;

        /// <summary>The raw message (in, echo) or the parameter pushed.</summary>
        public string body;

        /// <summary>The reply sent (in, echo) or the launcher's reply or failure (push).</summary>
        public string result;
    }

    /// <summary>
    /// Reply of the `state` command.
    /// </summary>
    public class StateSnapshot
    {
        public int service_state;
        public string service_state_name;
        public string data_dir;
        public double phase_seconds;
        public double play_seconds;
        public bool finish_toast;
        public int quit_count;
        public int stop_service_count;
        /// <summary>LauncherUpdate (1018) requests that brought a downloaded launcher.</summary>
        public int launcher_update_count;
        public List<LauncherInfo> launchers;
        public List<ContentRecord> contents;
        public List<ServiceOption> options;

        /// <summary>The newest entries of the log (up to 200), oldest first.</summary>
        public List<LogEntry> log;
    }

    /// <summary>
    /// data/service.json: the contents and the kept settings.
    /// </summary>
    public class SavedService
    {
        public List<ContentRecord> contents;
        public List<ServiceOption> options;
    }

    /// <summary>
    /// Parameter of the ContentPlayCompleted (1020) push.
    /// </summary>
    public class PlayCompletedParameter
    {
        public string cuid;
    }
}
