using System;
using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.NamedPipe.Models;

namespace Lanrafen.Commons.Client
{
    /// <summary>
    /// ユーザー設定ファイルの内容です。JsonUtilityでそのまま保存されます。
    /// </summary>
    public class UserSettingModel
    {
        /// <summary>
        /// 表示言語です。
        /// </summary>
        public LanguageDefine Language;

        /// <summary>
        /// アカウントごとのオプションです。
        /// </summary>
        public UserSettingOptions Options;

        /// <summary>
        /// 使用中のテーマです。
        /// </summary>
        public List<UserSettingTheme> ThemeList = new List<UserSettingTheme>();

        /// <summary>
        /// 最後に選んだコンテンツのcuidです。
        /// </summary>
        public string DefaultContent;

        /// <summary>
        /// リリースノートを表示した日付です。
        /// </summary>
        public string ShowReleseNotesDate;

        /// <summary>
        /// 最後にトーストを受け取った日時です。
        /// </summary>
        public DateTime NoticeToastDateTime;
    }

    /// <summary>
    /// コンテンツに適用するテーマです。
    /// </summary>
    public class UserSettingTheme
    {
        /// <summary>
        /// テーマアイテムのIDです。
        /// </summary>
        public string id;

        /// <summary>
        /// テーマを適用するコンテンツのcuidです。
        /// </summary>
        public string cuid;

        /// <summary>
        /// 背景画像のURLです。
        /// </summary>
        public string BackgroundUrl;

        /// <summary>
        /// 文字色です。
        /// </summary>
        public string FontColor;

        /// <summary>
        /// 背景色です。
        /// </summary>
        public string BackgroundColor;
    }
}
