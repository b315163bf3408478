/*
 * Settings page model plus the option and installation models it holds. SettingsModel builds its
 * language and download-speed drop-down items from the enums and offers helpers for the checked
 * and selected attributes. OptionSettingsModel and InstallationInfo copy the public fields of
 * their bridge-service base objects by reflection and add launcher-side data. InstallationInfo
 * marks content copied from a bridge-service installation record as installed, and content built
 * from a cuid alone as not installed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Rendering;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using static Lanrafen.Commons.Models.Protocols.GetUserAvatarListResponseModel;

namespace Lanrafen.Launcher.ViewModels
{
    public class SettingsModel
    {
        public UserSettingsModel user;
        public OptionSettingsModel options;
        public List<SelectListItem> language_list;
        public List<SelectListItem> download_speed_list;
        public List<AvatarInfo> iconList;
        public string ruleUrl;
        public string privacyUrl;
        public string launcheId;
        public bool account_mailauth;
        public bool lanrafen_mailauth;

        public SettingsModel()
        {
            language_list = new List<SelectListItem>();
            // One item per LanguageDefine value: Value is the numeric value as a string and Text
            // is the enum name, in the order Enum.GetValues gives them.
            foreach (LanguageDefine lang in Enum.GetValues(typeof(LanguageDefine)))
            {
                language_list.Add(new SelectListItem { Value = ((int)lang).ToString(), Text = lang.ToString() });
            }
            // One item per DownloadSpeed value, built the same way (Value is the bytes per second).
            download_speed_list = new List<SelectListItem>();
            foreach (DownloadSpeed speed in Enum.GetValues(typeof(DownloadSpeed)))
            {
                download_speed_list.Add(new SelectListItem { Value = ((int)speed).ToString(), Text = speed.ToString() });
            }
        }

        /// <summary>
        /// Return the HTML attribute word or an empty string, so the result can be written straight
        /// into a tag.
        /// </summary>
        public string IsChecked(bool check)
        {
            if (check) return "checked";
            return "";
        }

        public string IsSelected(bool selected)
        {
            if (selected) return "selected";
            return "";
        }
    }

    public class OptionSettingsModel : BsOptionSettingsModel
    {
        public LanguageDefine launcher_language;
        public List<InstallationInfo> installation_list = new List<InstallationInfo>();

        /// <summary>
        /// Copies each public field of the parent's runtime type onto this object. SetValue needs
        /// this object to be an instance of each field's declaring type, which holds for fields
        /// declared on BsOptionSettingsModel or its bases. Reference-type field values end up
        /// shared with the parent, and launcher_language stays at its default.
        /// </summary>
        public OptionSettingsModel(BsOptionSettingsModel parent)
        {
            FieldInfo[] fields = parent.GetType().GetFields();
            foreach (FieldInfo f in fields)
            {
                System.Reflection.FieldInfo receive = parent.GetType().GetField(f.Name);
                receive.SetValue(this, f.GetValue(parent));
            }
        }

        /// <summary>
        /// Adds an installed content: its bridge-service record plus display data.
        /// </summary>
        public void AddInstallationList(BsInstallationInfo bsInfo, String content_name, String icon_url, DisclosureScope disclosure_scope, bool is_create_shortcut, bool has_support_page)
        {
            installation_list.Add(new InstallationInfo(bsInfo, content_name, icon_url, disclosure_scope, is_create_shortcut, has_support_page));
        }
        /// <summary>
        /// Adds a content that is not installed and is known only by its cuid; is_create_shortcut
        /// stays false.
        /// </summary>
        public void AddInstallationList(String cuid, String content_name, String icon_url, DisclosureScope disclosure_scope, bool has_support_page)
        {
            installation_list.Add(new InstallationInfo(cuid, content_name, icon_url, disclosure_scope, has_support_page));
        }
    }

    public class InstallationInfo : BsInstallationInfo
    {
        public DisclosureScope disclosure_scope;                     // コンテンツの公開範囲
        public String content_name;
        public String icon_url;
        public bool is_create_shortcut;
        public bool has_support_page;
        public bool installed;

        /// <summary>
        /// Leaves every field at its default, including installed as false.
        /// </summary>
        public InstallationInfo()
        {
        }

        /// <summary>
        /// Same reflection copy as OptionSettingsModel, followed by the display fields; installed
        /// is set to true.
        /// </summary>
        public InstallationInfo(BsInstallationInfo parent, String content_name, String icon_url, DisclosureScope disclosure_scope, bool is_create_shortcut, bool has_support_page)
        {
            FieldInfo[] fields = parent.GetType().GetFields();
            foreach (FieldInfo f in fields)
            {
                System.Reflection.FieldInfo receive = parent.GetType().GetField(f.Name);
                receive.SetValue(this, f.GetValue(parent));
            }

            this.content_name = content_name;
            this.icon_url = icon_url;
            this.disclosure_scope = disclosure_scope;
            this.is_create_shortcut = is_create_shortcut;
            this.has_support_page = has_support_page;
            installed = true;
        }
        public InstallationInfo(String cuid, String content_name, String icon_url, DisclosureScope disclosure_scope, bool has_support_page)
        {
            this.cuid = cuid;
            this.content_name = content_name;
            this.icon_url = icon_url;
            this.disclosure_scope = disclosure_scope;
            this.has_support_page = has_support_page;
            installed = false;
        }
    }

    public class UserSettingsModel
    {
        public Account account;
        public CommunityState communityState;
        public NotificationSettings notification;
    }
}
