/*
 * Writes text to files and checks whether a path or file name avoids invalid characters and
 * Windows device names.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanrafen.Commons
{
    public static class FileUtility
    {

        #region データ書込メソッド

        /// <summary>
        /// 専用メタデータ書込メソッド
        /// </summary>
        /// <param name="datatext">書込データ</param>
        /// <param name="targetFile">対象ファイル</param>
        /// <param name="append">追記設定(デフォルト false)</param>
        /// <param name="encoding">エンコード設定(デフォルト UTF8)</param>
        public static void FileWriteData(string datatext, string targetFile, bool append = false, Encoding encoding = null)
        {
            // When no encoding is given, Encoding.UTF8 is used, and its preamble makes
            // StreamWriter put a byte order mark at the start of a new or overwritten file.
            encoding = encoding ?? Encoding.UTF8;
            using (var writer = new StreamWriter(targetFile, append, encoding))
            {
                writer.Write(datatext);
            }
        }

        public static bool IsSafePath(string path, bool isFileName)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            char[] invalidChars;
            if (isFileName) invalidChars = Path.GetInvalidFileNameChars();
            else invalidChars = Path.GetInvalidPathChars();

            // 使用不可の文字
            if (path.IndexOfAny(invalidChars) >= 0)
                return false;

            // 予約されているファイル名
            if (Regex.IsMatch(
                    path,
                    @"(^|\\|/)(CON|PRN|AUX|NUL|CLOCK\$|COM[0-9]|LPT[0-9])(\.|\\|/|$)",
                    RegexOptions.IgnoreCase))
            {
                // A reserved name only counts as a whole segment followed by a dot, a separator or
                // the end, so "aux.txt" and "dir/NUL" are rejected but "console.log" is not.
                return false;
            }

            return true;
        }

        #endregion
    }
}
