namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// Settings of the user settings files.
    /// </summary>
    public static class UserSettingFileHelper
    {
        /// <summary>
        /// Whether settings files written by the launcher itself (before the bridge service takes
        /// them over) are encrypted.
        /// </summary>
        public static bool Encrypt = false;
    }
}
