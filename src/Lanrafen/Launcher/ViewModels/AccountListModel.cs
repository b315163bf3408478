/*
 * Lists of accounts and their content info for a given friend type, plus a filter result that
 * carries only the matching account ids.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher.Libraries.Helper;
using System.Collections.Generic;

namespace Lanrafen.Launcher.ViewModels
{
    public class AccountListModel
    {
        public FriendType friend_type;
        public List<SimpleAccount> accounts;
        public List<SimpleContentInfo> content_info_list;
    }

    public class FilterResultModel
    {
        public FriendType friend_type;
        public List<string> acc_id_list;
    }
}
