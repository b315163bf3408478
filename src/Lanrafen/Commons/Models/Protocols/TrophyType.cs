/*
 * Trophy grades numbered 1 to 4, from bronze to platinum; 0 names none.
 */
namespace Lanrafen.Commons.Models.Protocols
{
    public enum TrophyType
    {
        bronze = 1,
        silver = 2,
        gold = 3,
        platinum = 4
    }
}
