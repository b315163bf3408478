using Microsoft.AspNetCore.Hosting;

namespace Lanrafen.Commons
{
    /// <summary>
    /// Ocean拡張用 Extension
    /// </summary>
    public static class LanrafenHostingEnvironmentExtensions
    {
        /// <summary>
        /// ローンチャーがlocalモードで動いているか
        /// isDevelopment＝trueでもIUserSettingFileHelperはlocalではない場合があるため注意して使用すること
        /// </summary>
        public static bool IsLocal(this IWebHostEnvironment hostingEnvironment) => hostingEnvironment.EnvironmentName == "Local";
    }
}
