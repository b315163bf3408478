/*
 * Wraps a localizer so that each lookup switches CurrentUICulture to one fixed culture for that
 * call and then puts the previous culture back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// IStringLocalizer.WithCulture, which ASP.NET Core 5 removed: a localizer that looks its texts
    /// up in one culture, whatever the current thread's culture is.
    /// </summary>
    public static class StringLocalizerExtensions
    {
        public static IStringLocalizer WithCulture(this IStringLocalizer localizer, CultureInfo culture)
        {
            return new CultureStringLocalizer(localizer, culture);
        }

        private class CultureStringLocalizer : IStringLocalizer
        {
            private readonly IStringLocalizer _inner;
            private readonly CultureInfo _culture;

            public CultureStringLocalizer(IStringLocalizer inner, CultureInfo culture)
            {
                _inner = inner;
                _culture = culture;
            }

            public LocalizedString this[string name] => InCulture(() => _inner[name]);

            public LocalizedString this[string name, params object[] arguments] => InCulture(() => _inner[name, arguments]);

            /// <summary>
            /// ToList runs the enumeration inside InCulture, since a lazy sequence would otherwise
            /// be read later under the caller's culture.
            /// </summary>
            public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => InCulture(() => _inner.GetAllStrings(includeParentCultures).ToList());

            private T InCulture<T>(Func<T> lookup)
            {
                var current = CultureInfo.CurrentUICulture;
                // The change affects only the current execution context, so other requests keep
                // their own culture.
                CultureInfo.CurrentUICulture = _culture;
                try
                {
                    return lookup();
                }
                finally
                {
                    // Runs in finally, so the culture is restored even when the lookup throws, and
                    // the swap never reaches the caller.
                    CultureInfo.CurrentUICulture = current;
                }
            }
        }
    }
}
