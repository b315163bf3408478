using System.Collections.Generic;
using Lanrafen.Commons.Models.Protocols.Social;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// API request of /api/group/change_leaders.
    /// </summary>
    public class GroupChangeLeadersRequestModel
    {
        public string acc_id;
        public string group_id;
        public GroupLeaderChangeType leader_change_type;
        public List<string> new_leader_accids;
    }

    /// <summary>
    /// API response of /api/group/change_leaders.
    /// </summary>
    public class GroupChangeLeadersResponseModel
    {
        public GroupInfo changed_groupinfo;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/change_setting.
    /// </summary>
    public class GroupChangeSettingRequestModel
    {
        public string acc_id;
        public string group_id;
        public GroupSettingChangeType change_type;
        public string new_name;
        public string new_icon_id;
        public string new_comment;
    }

    /// <summary>
    /// API response of /api/group/change_setting.
    /// </summary>
    public class GroupChangeSettingResponseModel
    {
        public GroupInfo changed_groupinfo;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/create.
    /// </summary>
    public class GroupCreateRequestModel
    {
        public string acc_id;
        public List<string> inviting_accids;
        public string name;
        public string icon_id;
        public string comment;
    }

    /// <summary>
    /// API response of /api/group/create.
    /// </summary>
    public class GroupCreateResponseModel
    {
        public GroupInfo group_info;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/delete_group.
    /// </summary>
    public class GroupDeleteGroupRequestModel
    {
        public string acc_id;
        public string group_id;
    }

    /// <summary>
    /// API response of /api/group/delete_group.
    /// </summary>
    public class GroupDeleteGroupResponseModel
    {
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/delete_member.
    /// </summary>
    public class GroupDeleteMemberRequestModel
    {
        public string acc_id;
        public string group_id;
        public List<string> target_accids;
    }

    /// <summary>
    /// API response of /api/group/delete_member.
    /// </summary>
    public class GroupDeleteMemberResponseModel
    {
        public GroupInfo group_info;
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/get_invitations.
    /// </summary>
    public class GroupGetInvitationsRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/group/get_invitations.
    /// </summary>
    public class GroupGetInvitationsResponseModel
    {
        public List<GroupInfo> inviting_groups;
    }

    /// <summary>
    /// API request of /api/group/get_members.
    /// </summary>
    public class GroupGetMembersRequestModel
    {
        public string acc_id;
        public string group_id;
    }

    /// <summary>
    /// API response of /api/group/get_members.
    /// </summary>
    public class GroupGetMembersResponseModel
    {
        public GroupInfo group_info;
    }

    /// <summary>
    /// A chat group with its members.
    /// </summary>
    public class GroupInfo
    {
        public string group_id;
        public string name;
        public string icon_url;
        public string comment;
        public string last_message_at;
        public int un_read_num;
        public List<GroupMember> member_list;
    }

    /// <summary>
    /// API request of /api/group/invite_members.
    /// </summary>
    public class GroupInviteMembersRequestModel
    {
        public string group_id;
        public string acc_id;
        public List<string> target_accids;
    }

    /// <summary>
    /// API response of /api/group/invite_members.
    /// </summary>
    public class GroupInviteMembersResponseModel
    {
        public MessageInfo bandana_system_message;
    }

    /// <summary>
    /// API request of /api/group/list.
    /// </summary>
    public class GroupListRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/group/list.
    /// </summary>
    public class GroupListResponseModel
    {
        public List<GroupInfo> groups;
    }

    /// <summary>
    /// Member of a group.
    /// </summary>
    public class GroupMember
    {
        public SimpleAccount account;
        public GroupMemberType member_type;
    }

    /// <summary>
    /// API request of /api/group/respond_invitation.
    /// </summary>
    public class GroupRespondInvitationRequestModel
    {
        public GroupInvitationResponseType respond_type;
        public string acc_id;
        public string from_group_id;
    }

    /// <summary>
    /// API response of /api/group/respond_invitation.
    /// </summary>
    public class GroupRespondInvitationResponseModel
    {
        public MessageInfo bandana_system_message;
        public GroupInfo accepted_group_info;
    }

    /// <summary>
    /// API request of /api/group/withdraw.
    /// </summary>
    public class GroupWithdrawRequestModel
    {
        public string acc_id;
        public string group_id;
    }

    /// <summary>
    /// API response of /api/group/withdraw.
    /// </summary>
    public class GroupWithdrawResponseModel
    {
        public MessageInfo bandana_system_message;
    }
}
