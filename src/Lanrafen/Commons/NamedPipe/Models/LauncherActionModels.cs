using System.Collections.Generic;

namespace Lanrafen.Commons.NamedPipe.Models
{
    /// <summary>
    /// Bridge request: LauncherAction.ContactInterrupt.
    /// </summary>
    public class ContactInterruptRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContactInterruptRequestModel()
        {
            launcher_action = LauncherAction.ContactInterrupt;
        }
    }

    /// <summary>
    /// Bridge reply.
    /// </summary>
    public class ContactInterruptResponseModel : LauncherActionResponseModel
    {
        public bool isInterruptInfo;
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentChangePause.
    /// </summary>
    public class ContentChangePauseRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContentChangePauseRequestModel()
        {
            launcher_action = LauncherAction.ContentChangePause;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentCheck.
    /// </summary>
    public class ContentCheckRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContentCheckRequestModel()
        {
            launcher_action = LauncherAction.ContentCheck;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentInstall.
    /// </summary>
    public class ContentInstallRequestModel : LauncherActionBaseModel
    {
        public string cuid;
        public string install_dir;
        public bool resumption;

        public ContentInstallRequestModel()
        {
            launcher_action = LauncherAction.ContentInstall;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentLoginCcompleted.
    /// </summary>
    public class ContentLoginCcompletedRequestModel : LauncherActionBaseModel
    {
        public string cuid;
        public string code;
        public string start_params;
        public bool isInstallCommandCcompleted;

        public ContentLoginCcompletedRequestModel()
        {
            launcher_action = LauncherAction.ContentLoginCcompleted;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentPlay.
    /// </summary>
    public class ContentPlayRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContentPlayRequestModel()
        {
            launcher_action = LauncherAction.ContentPlay;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentState.
    /// </summary>
    public class ContentStateRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContentStateRequestModel()
        {
            launcher_action = LauncherAction.ContentState;
        }
    }

    /// <summary>
    /// Bridge reply.
    /// </summary>
    public class ContentStateResultModel : LauncherActionResponseModel
    {
        public string cuid;
        public ContentState content_state;
        public string caption;
        public bool is_waiting;
        public bool is_canceling;
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentUnInstall.
    /// </summary>
    public class ContentUninstallRequestModel : LauncherActionBaseModel
    {
        public string cuid;
        public bool isUninstallCommandCompleted;

        public ContentUninstallRequestModel()
        {
            launcher_action = LauncherAction.ContentUnInstall;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.ContentUpdate.
    /// </summary>
    public class ContentUpdateRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public ContentUpdateRequestModel()
        {
            launcher_action = LauncherAction.ContentUpdate;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.CreateShortcuts.
    /// </summary>
    public class CreateShortcutsRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public CreateShortcutsRequestModel()
        {
            launcher_action = LauncherAction.CreateShortcuts;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.DeleteCache.
    /// </summary>
    public class DeleteCacheRequestModel : LauncherActionBaseModel
    {
        public DeleteCacheRequestModel()
        {
            launcher_action = LauncherAction.DeleteCache;
        }
    }

    /// <summary>
    /// Handshake request on the pipe lanrafen-echo.
    /// </summary>
    public class EchoRequestModel
    {
        public PipeType requestPipeType;
        public int pid;
        public string filename;
        public Action action;
        public string environment;
        public string groupKey;
    }

    /// <summary>
    /// Handshake reply: the pipe the launcher serves.
    /// </summary>
    public class EchoResponseModel
    {
        public string pipeName;
    }

    /// <summary>
    /// Bridge request: LauncherAction.GetContentInstallInfo.
    /// </summary>
    public class GetContentInstallInfoRequestModel : LauncherActionBaseModel
    {
        public string cuid;

        public GetContentInstallInfoRequestModel()
        {
            launcher_action = LauncherAction.GetContentInstallInfo;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.GetSettings.
    /// </summary>
    public class GetSettingsRequestModel : LauncherActionBaseModel
    {
        public string acc_id;

        public GetSettingsRequestModel()
        {
            launcher_action = LauncherAction.GetSettings;
        }
    }

    /// <summary>
    /// Bridge reply.
    /// </summary>
    public class GetSettingsResultModel : LauncherActionResponseModel
    {
        public BsOptionSettingsModel options;
    }

    /// <summary>
    /// Every bridge request carries the action it asks for.
    /// </summary>
    public class LauncherActionBaseModel
    {
        public LauncherAction launcher_action;
    }

    /// <summary>
    /// Bridge message with its parameters as JSON strings.
    /// </summary>
    public class LauncherActionRequestModel : LauncherActionBaseModel
    {
        public List<string> parameters = new List<string>();
    }

    /// <summary>
    /// Base of every bridge reply; result_status is None on success.
    /// </summary>
    public class LauncherActionResponseModel
    {
        public string result;
        public BsErrorCode result_status;
    }

    /// <summary>
    /// Bridge request: LauncherAction.LauncherUpdate.
    /// </summary>
    public class LauncherUpdateRequestModel : LauncherActionBaseModel
    {
        public bool isLauncherUpdate;
        public bool isForceUpdate;
        public List<string> contents;

        public LauncherUpdateRequestModel()
        {
            launcher_action = LauncherAction.LauncherUpdate;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.Login.
    /// </summary>
    public class LoginRequestModel : LauncherActionBaseModel
    {
        public string acc_id;
    }

    /// <summary>
    /// Bridge request: LauncherAction.ReadTotalSetting.
    /// </summary>
    public class ReadTotalSettingRequestModel : LauncherActionBaseModel
    {
        public string targetFile;

        public ReadTotalSettingRequestModel()
        {
            launcher_action = LauncherAction.ReadTotalSetting;
        }
    }

    /// <summary>
    /// Bridge reply.
    /// </summary>
    public class ReadTotalSettingResponseModel : LauncherActionResponseModel
    {
        public string totalSetting;
    }

    /// <summary>
    /// Bridge request: LauncherAction.ServiceState.
    /// </summary>
    public class ServiceStateRequestModel : LauncherActionBaseModel
    {
        public ServiceStateRequestModel()
        {
            launcher_action = LauncherAction.ServiceState;
        }
    }

    /// <summary>
    /// Bridge reply.
    /// </summary>
    public class ServiceStateResultModel : LauncherActionResponseModel
    {
        public ServiceState serviceState;
    }

    /// <summary>
    /// Update request of a game engine content.
    /// </summary>
    public class UnityUpdateRequestModel
    {
    }

    /// <summary>
    /// Bridge request: LauncherAction.UpdateSetting.
    /// </summary>
    public class UpdateSettingRequestModel : LauncherActionBaseModel
    {
        public string acc_id;
        public List<UpdateSettingItem> update_list;

        public UpdateSettingRequestModel()
        {
            launcher_action = LauncherAction.UpdateSetting;
        }
    }

    /// <summary>
    /// Bridge request: LauncherAction.WriteUserSetting.
    /// </summary>
    public class WriteUserSettingRequestModel : LauncherActionBaseModel
    {
        public string targetFile;
        public string userData;

        public WriteUserSettingRequestModel()
        {
            launcher_action = LauncherAction.WriteUserSetting;
        }
    }
}
