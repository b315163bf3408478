/*
 * Holds social enums for group member rank, friend edits, invitation answers, group setting
 * changes and leader changes. GroupMemberType uses the values 0, 1, 10 and 100, so numeric
 * comparison ranks Pending below Member, Member below SubLeader and SubLeader below Leader.
 */
namespace Lanrafen.Commons.Models.Protocols.Social
{
    public enum GroupMemberType
    {
        Pending = 0,
        
        Member = 1,
        
        SubLeader = 10,
        
        Leader = 100,
    }
    
    public enum FriendEditMethod
    {
        Add = 0,
        
        Delete = 1,
    }
    
    public enum GroupInvitationResponseType
    {
        Accept = 1,
        
        Reject = 2,
    }
    
    public enum GroupSettingChangeType
    {
        Icon = 1,
        
        Name = 2,
        
        Comment = 3,
        
        Member = 4,
    }
    
    public enum GroupLeaderChangeType
    {
        Leader = 1,
        
        SubLeaders = 2,
    }

}
