/*
 * Request and result shapes for settings changes, language changes, and content tab or option data
 * exchanged with the views.
 */
using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.ViewModels
{
    public class SettingResult
    {
        // 変更する対象の名前
        public string target_name;

        // 変更する対象の値
        public string target_value;

        // 変更が成功したかどうか
        public bool isSuccess;

        // エラー時のメッセージ
        public string message;

        // cuidが送られた場合は設定する
        public string cuid;
    }

    /// <summary>
    /// 言語変更リクエスト
    /// </summary>
    public class ChangeLanguageRequest
    {
        public LanguageDefine language;
        public string send_cuid;
        public ContentTabType tab_type;
    }

    /// <summary>
    /// Pairs a content tab response with that content's installation options.
    /// </summary>
    public class ContentTabResult
    {
        public ContentTabResponseModel content_tab;
        public InstallationInfo options;
    }

    /// <summary>
    /// Installation options for one content, keyed by cuid.
    /// </summary>
    public class ContentOptionResult
    {
        public string cuid;
        public InstallationInfo options;
    }
    /// <summary>
    /// Wraps the account content list in a single object.
    /// </summary>
    public class SendAccountContentList
    {
        public List<AccountContentDisp> account_content_list;
    }
}
