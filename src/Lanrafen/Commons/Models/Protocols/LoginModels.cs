namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// API request of /api/login/authcode/check.
    /// </summary>
    public class CheckAuthCodeRequestModel
    {
        public string acc_id;
        public string device_id;
        public string auth_code;
    }

    /// <summary>
    /// API response of /api/login/authcode/check.
    /// </summary>
    public class CheckAuthCodeResponseModel
    {
    }

    /// <summary>
    /// API request of /api/login/url.
    /// </summary>
    public class GetAccessUrlRequestModel
    {
        public string device_id;
        public bool debug_user;
        public bool auto_login;
    }

    /// <summary>
    /// API response of /api/login/url.
    /// </summary>
    public class GetAccessUrlResponseModel
    {
        public string access_url;
        public string access_token;
        public string cache_clear_date;
    }

    /// <summary>
    /// API request of /api/login/state.
    /// </summary>
    public class GetLoginStateRequestModel
    {
        public string access_token;
    }

    /// <summary>
    /// API response of /api/login/state.
    /// </summary>
    public class GetLoginStateResponseModel
    {
        public LoginState login_state;
        public string penalty_date;
        public bool check_auth_code;
        public string acc_id;
        public string mail_address;
    }

    /// <summary>
    /// API request of /api/login/log/save.
    /// </summary>
    public class LauncherLoginLogRequestModel
    {
        public string acc_id;
        public string browser;
        public string device_id;
        public string OS;
        public int memory;
        public string processor;
        public string graphic_board;
    }

    /// <summary>
    /// API response of /api/login/log/save.
    /// </summary>
    public class LauncherLoginLogResponseModel
    {
    }

    /// <summary>
    /// API request of /api/login/authcode/sendmail.
    /// </summary>
    public class SendMailAuthCodeRequestModel
    {
        public string acc_id;
        public string device_id;
    }

    /// <summary>
    /// API response of /api/login/authcode/sendmail.
    /// </summary>
    public class SendMailAuthCodeResponseModel
    {
    }

    /// <summary>
    /// API request of /api/logout/url.
    /// </summary>
    public class ServerLogoutRequestModel
    {
        public string acc_id;
    }

    /// <summary>
    /// API response of /api/logout/url.
    /// </summary>
    public class ServerLogoutResponseModel
    {
        public string access_url;
    }
}
