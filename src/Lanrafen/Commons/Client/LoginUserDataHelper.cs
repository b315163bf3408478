namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// Keeps the account ID of the signed-in user in memory.
    /// </summary>
    public class LoginUserDataHelper : ILoginUserDataHelper
    {
        private string _accId;

        public void SetAccId(string accId)
        {
            _accId = accId;
        }

        public string GetAccId()
        {
            return _accId;
        }
    }
}
