/*
 * Group list for the view, with an is_pending flag.
 */
using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols.Social;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.ViewModels
{
    public class GroupListModel
    {
        public bool is_pending;
        public List<GroupInfo> groups;
    }
}
