namespace Lanrafen.Launcher.ViewModels
{
    /// <summary>
    /// Result of an auth code check, sent to the login page.
    /// </summary>
    public class ViewResultCheckAuthCode
    {
        public bool isSuccess;
        public string message;
        public bool inputDisabled;
    }
}
