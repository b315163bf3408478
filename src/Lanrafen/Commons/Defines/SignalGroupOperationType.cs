/*
 * Lists group operation kinds numbered 1 to 8, so the default value 0 names none of them.
 */
namespace Lanrafen.Commons.Defines
{
    public enum SignalGroupOperationType
    {
        Invite = 1,

        Accept = 2,

        Reject = 3,

        Withdraw = 4,

        DeleteGroup = 5,

        ChangeLeaders = 6,

        ChangeSetting = 7,

        DeleteMember = 8,
    }
}
