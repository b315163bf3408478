/*
 * Reports an action's type, its success flag, a message text and whether a new system message
 * arrived.
 */
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.Models.Protocols;


namespace Lanrafen.Launcher.ViewModels
{
    public class AcrionResultModel
    {
        public string action_type;
        public bool is_success;
        public string message;
        public bool new_system_message ;
    }
}
