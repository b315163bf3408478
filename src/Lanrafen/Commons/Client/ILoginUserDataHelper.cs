/*
 * Declares a setter and getter pair for the logged-in account id.
 */
namespace Lanrafen.Commons.Client
{
    public interface ILoginUserDataHelper
    {
        void SetAccId(string accId);
        string GetAccId();
    }
}
