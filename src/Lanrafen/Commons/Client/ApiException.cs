using System;
using System.Net;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// An API answer other than 200. Message is the ErrorCode name, so callers can build the
    /// localization key "e_error_code_" + Message.
    /// </summary>
    public class ApiException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Set with 503 (maintenance).
        /// </summary>
        public MaintenanceInfo MaintenanceInfo { get; set; }

        /// <summary>
        /// Set with 400 NotPlayableVersion.
        /// </summary>
        public AppVersionInfo AppVersionInfo { get; set; }

        public ApiException(HttpStatusCode statusCode, ErrorCode errorCode) : base(errorCode.ToString())
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Builds the exception from an error answer; a body that is not an ErrorResponse gives
        /// ErrorCode.Error.
        /// </summary>
        public static ApiException FromResponse(HttpStatusCode statusCode, string body)
        {
            ErrorResponse error = null;
            try
            {
                error = JsonUtility.ToObj<ErrorResponse>(body);
            }
            catch (Exception)
            {
            }
            return new ApiException(statusCode, error?.error_code ?? ErrorCode.Error)
            {
                MaintenanceInfo = error?.maintenance_info,
                AppVersionInfo = error?.app_version_info
            };
        }
    }

    /// <summary>
    /// Body of an API answer other than 200.
    /// </summary>
    public class ErrorResponse
    {
        public ErrorCode error_code;
        public MaintenanceInfo maintenance_info;
        public AppVersionInfo app_version_info;
    }
}
