/*
 * Holds two key and IV string pairs as static read-only fields, one pair for user settings and one
 * for the expage account id.
 */
namespace Lanrafen.Launcher.Libraries.Define
{
    public class EncryptionDefine
    {
        public static readonly string USER_SETTINGS_ENC_KEY = "YOUR_USER_SETTINGS_ENC_KEY";
        public static readonly string USER_SETTINGS_ENC_IV = "YOUR_USER_SETTINGS_ENC_IV";

        public static readonly string EXPAGE_ACCID_ENC_KEY = "EXPAGE-KEY-00000";
        public static readonly string EXPAGE_ACCID_ENC_IV = "EXPAGE-IV-000000";
    }
}
