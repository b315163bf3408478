using System;
using Lanrafen.Commons.Client;

namespace Lanrafen.Commons.NamedPipe.Models
{
    /// <summary>
    /// Service message payload: ContentsOperationError (2003), parameters[0] JSON; also re-read from BsAction messages and from the renderer (`contents_operetion_error`).
    /// </summary>
    public class ContentsOperationErrorRequestModel
    {
        public string cuid;
        public ContentsOperationErrorCode errorCode;
        public MaintenanceInfo maintenanceInfo;
        public string sendData;
    }

    /// <summary>
    /// Service message payload: GetContentInstallInfo (1012).
    /// </summary>
    public class GetContentInstallInfoResultModel
    {
        public string cuid;
        public string install_dir_name;
    }

    /// <summary>
    /// Service message payload: LauncherUpdateError (2006), parameters[0] JSON.
    /// </summary>
    public class LauncherUpdateErrorRequestModel
    {
        public string sendData;
    }

    /// <summary>
    /// Maintenance notice.
    /// </summary>
    public class MaintenanceInfo
    {
        public string Title;
        public string Message;
    }

    /// <summary>
    /// Service message payload: NotifyUpdateTotalSetting (2005) → BsAction.NotifyUpdateTotalSetting message JSON.
    /// </summary>
    public class NotifyUpdateTotalSettingModel
    {
        public string cuid;
    }

    /// <summary>
    /// Program that the launcher starts for the service.
    /// </summary>
    public class SendAppStartRequest
    {
        public string exePath;
        public string arguments;
    }

    /// <summary>
    /// Service message payload: StartContentsLauncher (2002), parameters[0] JSON.
    /// </summary>
    public class StartContentsLauncherRequestModel
    {
        public string cuid;
    }

    /// <summary>
    /// A toast: ShowToast (5001) payload or built by the launcher.
    /// </summary>
    public class ToasterModel
    {
        public ToastActionType action_type;
        public string title;
        public string body;
        public string icon;
        public int id;
        public string send_param;
        public ToastType toast_type;
        public ToastKey? toast_key;
        public bool sound;
    }

    /// <summary>
    /// Service message payload: UpdateLastAllToastTime (5002) → BsAction message JSON.
    /// </summary>
    public class UpdateLastAllToastTimeRequestModel
    {
        public DateTime NoticeToastDateTime;
    }
}
