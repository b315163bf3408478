using Lanrafen.Commons.Defines;

namespace Lanrafen.Launcher.ViewModels
{
    /// <summary>
    /// Home画面モデル
    /// </summary>
    public class HomeModel
    {
        /// <summary>
        /// Cuid
        /// </summary>
        public string cuid;

        /// <summary>
        /// TAB表示情報
        /// </summary>
        public ContentTabType? tabType;

        /// <summary>
        /// コンテンツを表示するURL
        /// </summary>
        public string sendUrl;

        /// <summary>
        /// 表示しているページ
        /// </summary>
        public SendMainPageDefine page;

        /// <summary>
        /// geTOAが動作しているURL
        /// </summary>
        public string hostUrl;

        /// <summary>
        /// Error.htmlのURL
        /// </summary>
        public string errorUrl;

        /// <summary>
        /// ローンチャーのバージョン
        /// </summary>
        public string appVersion;

        /// <summary>
        /// ショートカットから起動したかどうか
        /// </summary>
        public bool shortcutStart;

        /// <summary>
        /// 起動時のアニメーションを行わない
        /// </summary>
        public bool startAnimeSkip;
    }
}
