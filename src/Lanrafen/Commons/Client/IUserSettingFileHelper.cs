using Lanrafen.Commons.Defines;
using System.Globalization;

namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// Per-account user settings file: the display language, the culture derived from it, and the
    /// account ID.
    /// </summary>
    public interface IUserSettingFileHelper
    {
        /// <summary>
        /// 言語設定を取得する
        /// </summary>
        /// <returns></returns>
        LanguageDefine? GetLanguage(bool returnDefaultValueIfEmpty = false);

        /// <summary>
        /// CultureInfoを取得する
        /// </summary>
        /// <returns></returns>
        CultureInfo GetCultureInfo();

        /// <summary>
        /// アカウントIDを取得する
        /// </summary>
        /// <returns></returns>
        string GetAccId();

        /// <summary>
        /// 言語設定を書き換える
        /// </summary>
        /// <param name="language"></param>
        void SetLanguage(LanguageDefine language);

        /// <summary>
        /// 言語設定を書き換える
        /// </summary>
        /// <param name="languageId"></param>
        void SetLanguage(int languageId);

        /// <summary>
        /// アカウントIDからユーザー設定を読み込む
        /// </summary>
        /// <param name="accId"></param>
        /// <returns></returns>
        bool LoadSettingFileByAccId(string accId);

        /// <summary>
        /// ファイルを指定してユーザー設定を読み込む
        /// </summary>
        /// <param name="path"></param>
        /// <param name="accId"></param>
        void LoadSettingFile(string path, string accId);

        /// <summary>
        /// ユーザー設定ファイルを初期値で作る
        /// </summary>
        /// <param name="accId"></param>
        /// <param name="userSetting"></param>
        void CreateUserSettings(string accId, UserSettingModel userSetting);

        /// <summary>
        /// ファイルからユーザー設定を読み込む
        /// </summary>
        /// <returns></returns>
        bool LoadData();

        /// <summary>
        /// データをファイルに書き込む
        /// </summary>
        void WriteData();

        /// <summary>
        /// ユーザー設定ファイルが存在するか調べる
        /// </summary>
        /// <param name="accId"></param>
        /// <returns></returns>
        bool ExistUserSettingFile(string accId);
    }
}
