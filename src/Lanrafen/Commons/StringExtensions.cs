using System;

namespace Lanrafen.Commons
{
    public static class StringExtensions
    {
        /// <summary>
        /// "true" (any case) or "1" is true; anything else is false.
        /// </summary>
        public static bool StringToBool(this string s)
        {
            return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }

        /// <summary>
        /// Turns the two characters \n of a text resource into a real line break.
        /// </summary>
        public static string ReplaceToRawNewLine(this string s)
        {
            return s?.Replace("\\n", "\n");
        }
    }
}
