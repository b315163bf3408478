/*
 * Parses enum names ignoring case and rejects undefined values such as "99"; GeByString turns a
 * failed parse into null.
 */
using System;

namespace Lanrafen.Commons
{
    public static class EnumUtility
    {
        public static bool TryParse<T>(string s, out T result) where T : struct
         => Enum.TryParse(s, true, out result) && Enum.IsDefined(typeof(T), result);

        public static T? GeByString<T>(string str) where T : struct
         => TryParse<T>(str, out T res) ? res : (T?)null;
    }
}
