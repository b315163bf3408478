using Lanrafen.Commons.Defines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanrafen.Launcher.ViewModels
{
    public class InstallIndexModel : BaseLayoutModel
    {
        /// <summary>
        /// Never assigned here, so it stays false unless set elsewhere in this class.
        /// </summary>
        private bool isDebug;

        /// <summary>
        /// 対応言語一覧
        /// </summary>
        public List<LanguageItem> language_list = new List<LanguageItem>
        {
            new LanguageItem{ language_id = (int)LanguageDefine.ja , name = "Japanese"},
            new LanguageItem{ language_id = (int)LanguageDefine.en , name = "English"},
        };

        /// <summary>
        /// 選択されている言語一覧
        /// </summary>
        public List<LanguageItem> language_files;

        /// <summary>
        /// 既定の言語
        /// </summary>
        public LanguageDefine default_language;

        /// <summary>
        /// 保存するディレクトリ
        /// </summary>
        public string install_dir;

        /// <summary>
        /// 自動アップデートを行うかどうか
        /// </summary>
        public bool auto_update;

        /// <summary>
        /// ショートカットを作成するかどうか
        /// </summary>
        public bool create_shortcut;

        /// <summary>
        /// インストールするコンテンツ情報
        /// </summary>
        public string cuid;
        public string game_title;
        public string image_url;
        public double install_size;
        public string background_color;
        public string font_color;

        /// <summary>
        /// Returns the HTML attribute text, or an empty string so that nothing is rendered.
        /// </summary>
        public string isChecked(bool check)
        {
            if (check) return "checked";
            return "";
        }

        public string GetLanguageName(LanguageDefine lang)
        {
            // Returns null for a language with no entry in language_list, such as any value other
            // than 0 or 1.
            return language_list.FirstOrDefault(x => x.language_id == (int)lang)?.name;
        }

        public string GetDefaultInstallDir()
        {
            if (isDebug) return "C:\\GarneNex\\Games";
            // With SystemDrive set to "C:" this gives "C:\GarneNexGames". If the variable is
            // missing, null concatenates as empty and gives "\GarneNexGames".
            return System.Environment.GetEnvironmentVariable("SystemDrive") + "\\GarneNexGames";
        }
    }

    public class LanguageItem
    {
        public int language_id;
        public string name;
        public bool selected;
        public bool main;
    }
}
