using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.Libraries.Helper
{
    /// <summary>
    /// <para>コンテンツ情報を取得する際に使用するクラスです。</para>
    /// COFIDIS拡張スキーマのcuidのみ適用
    /// </summary>
    public class ContentInfo
    {
        /// <summary>
        /// コンテンツ固有の識別子情報です。
        /// </summary>
        public string cuid;

        /// <summary>
        /// コンテンツの識別子情報です。
        /// </summary>
        public string content_id;

        /// <summary>
        /// コンテンツ名です
        /// </summary>
        public string name;

        /// <summary>
        /// コンテンツ一覧表示用に使用されるコンテンツ名です。
        /// </summary>
        public string list_display_name;

        /// <summary>
        /// コンテンツインストール画像の URL です。
        /// </summary>
        public string install_img_url;

        /// <summary>
        /// コンテンツ一覧表示用のアイコンの URL です。
        /// </summary>
        public string icon_url;

        /// <summary>
        /// コンテンツ背景色です。
        /// </summary>
        public string background_color;

        /// <summary>
        /// コンテンツロゴ上色です。
        /// </summary>
        public string logo_up_color;

        /// <summary>
        /// コンテンツロゴ下色です。
        /// </summary>
        public string logo_down_color;

        /// <summary>
        /// コンテンツ文字色です。
        /// </summary>
        public string font_color;

        /// <summary>
        /// コンテンツ起動 URL です。
        /// </summary>
        public string execute_url;

        /// <summary>
        ///  利用規約のリストです。
        /// </summary>
        public List<ContentTabResponseModel.TermsInfo> terms;

        /// <summary>
        /// デスクトップショートカットを作成するかのフラグです。
        /// </summary>
        public bool is_create_shortcut;

        /// <summary>
        /// サポートページ  URL です。
        /// </summary>
        public string support_page_url;

        /// <summary>
        /// ログイン方式です。
        /// </summary>
        public LoginType login_type;

        /// <summary>
        /// パッチ画像 URL です。
        /// </summary>
        public string banner_url;

        /// <summary>
        /// メンテナンス状態かどうかです。
        /// </summary>
        public bool is_maintenance;

        /// <summary>
        /// インストールフォルダ名です。
        /// </summary>
        public string install_dir_name;

        /// <summary>
        /// インストール許可です。
        /// </summary>
        public bool install_permit;

        /// <summary>
        /// pc版の起動コードです。
        /// </summary>
        public string code;
    }

    /// <summary>
    /// <para>コンテンツ情報を取得する際に使用するクラスです。</para>
    /// SimpleContentInfo用
    /// </summary>
    public class SimpleContentInfo
    {
        /// <summary>
        /// コンテンツ固有の識別子情報です。
        /// </summary>
        public string cuid;

        /// <summary>
        /// コンテンツ名です
        /// </summary>
        public string name;

        /// <summary>
        /// コンテンツ一覧表示用のアイコンの URL です。
        /// </summary>
        public string icon_url;
    }
}
