/*
 * Checks two shell rules in-process with no launcher running. AppHelper.CommonCheckApiException is
 * built over Recorder proxies that log every call, and the tests check how it answers each status
 * and error code. Startup's private shortcut parser is called by reflection to see how it splits a
 * key. The localiser returns each key as its text, so a dialog's message names the text it would
 * show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.NamedPipe.Models;
using Lanrafen.Launcher;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Launcher.Models;
using Lanrafen.Launcher.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The shell's rules that every API call and shortcut start rest on.
    /// </summary>
    public class ShellRuleTests
    {
        /// <summary>
        /// Each row gives the status, the code, whether the caller may go on, and the expected
        /// dialog message, or null for none. Only the Maintenance row shows server text: the
        /// maintenance message.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.OK, ErrorCode.None, true, null)]
        [InlineData(HttpStatusCode.ServiceUnavailable, ErrorCode.Maintenance, false, "Back at noon")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.NotPlayableVersion, false, "c_launcher_update_alert")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.SocialMaintenance, false, null)]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.InvalidContentGroupKey, false, "c_no_valid_content_confirm")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.NoValidContent, false, "c_no_valid_content_confirm")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.FraudAccess, false, "c_fraud_access_confirm")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.InvalidSession, false, "c_invalid_session_logout_confirm")]
        [InlineData(HttpStatusCode.BadRequest, ErrorCode.LoginFailed, true, null)]
        [InlineData(HttpStatusCode.InternalServerError, ErrorCode.Error, false, "c_fraud_access_confirm")]
        public async Task CommonCheckApiException_GoesOnOnlyFor200AndOrdinary400s_ElseShowsItsDialog(HttpStatusCode status, ErrorCode code, bool goOn, string message)
        {
            var windows = Recorder.Create<IWindowControlHelper>();
            var social = Recorder.Create<ISocialDataHelper>();
            // Every dependency is a Recorder, so all calls are logged and answered with defaults.
            var helper = new AppHelper(NullLogger<IAppHelper>.Instance, new KeyLocalizer(), Recorder.Create<IBridgeServiceCommunicator>(),
                Recorder.Create<IUserSettingDataHelper>(), windows, Recorder.Create<ISignalControlHelper>(), social, Recorder.Create<IProtocolRequester>());
            var error = new ApiException(status, code) { MaintenanceInfo = new MaintenanceInfo { Title = "Maintenance", Message = "Back at noon" } };

            Assert.Equal(goOn, await helper.CommonCheckApiException(error));

            // Polled so that a ShowDialog made after the await returns is still counted: exactly
            // one dialog when a message is expected, none otherwise.
            Assert.True(LauncherRun.Eventually(() => windows.Calls("ShowDialog").Count() == (message == null ? 0 : 1), 5));
            Assert.Equal(message, windows.Calls("ShowDialog").Select(c => ((DialogDisplayInfo)c[0]).message).SingleOrDefault());
            // Only the SocialMaintenance row turns the social IPC off, through
            // SetEnableSocialIpc(false).
            Assert.Equal(code == ErrorCode.SocialMaintenance, social.Calls("SetEnableSocialIpc").Any(c => (bool)c[0] == false));
        }

        [Theory]
        [InlineData("lanrafen://ALPHA0001/Staging/demo", "ALPHA0001", "Staging", "demo")]
        [InlineData("lanrafen://ALPHA0001", "ALPHA0001", "production", "")]
        [InlineData("lanrafen://ALPHA0001//demo", "ALPHA0001", "production", "demo")]
        [InlineData("lanrafen://", "", "production", "")]
        public void ShortcutKey_SplitsAfterThePrefixIntoCuidEnvironmentAndGroupKey(string key, string cuid, string env, string groupKey)
        {
            // Slot 0 holds the key; slots 1 to 3 receive the method's three out values, which
            // reflection writes back into this array.
            var args = new object[] { key, null, null, null };
            typeof(Startup).GetMethod("ParseShortCurUrl", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(Startup)), args);

            Assert.Equal(new object[] { cuid, env, groupKey }, args.Skip(1));
        }

        /// <summary>
        /// Texts are their keys, so a test sees which text a dialog shows.
        /// </summary>
        private class KeyLocalizer : IStringLocalizer<SharedResource>
        {
            /// <summary>
            /// Both indexers ignore any arguments and return the key as the value.
            /// </summary>
            public LocalizedString this[string name] => new LocalizedString(name, name);

            public LocalizedString this[string name, params object[] arguments] => new LocalizedString(name, name);

            public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => Enumerable.Empty<LocalizedString>();
        }

        /// <summary>
        /// Stands in for a helper interface: records each call and answers with nothing (a done task,
        /// default values, the ja culture).
        /// </summary>
        public class Recorder : DispatchProxy
        {
            private readonly List<(string name, object[] args)> _calls = new List<(string, object[])>();

            /// <summary>
            /// DispatchProxy builds a class that implements T and derives from Recorder, so the
            /// result can be cast back to reach Calls.
            /// </summary>
            public static T Create<T>() => DispatchProxy.Create<T, Recorder>();

            public IEnumerable<object[]> Calls(string name)
            {
                lock (_calls)
                {
                    // Copied under the lock, so the caller can enumerate the copy while other
                    // threads keep adding calls.
                    return _calls.Where(c => c.name == name).Select(c => c.args).ToList();
                }
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (_calls)
                {
                    _calls.Add((method.Name, args));
                }
                // The answer depends only on the return type; for example, Task<bool> gives a
                // finished task holding false.
                var type = method.ReturnType;
                if (type == typeof(CultureInfo))
                {
                    return new CultureInfo("ja");
                }
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    // Task.FromResult is made generic for the awaited type and given that type's
                    // default.
                    return typeof(Task).GetMethod("FromResult").MakeGenericMethod(result).Invoke(null, new[] { Default(result) });
                }
                return Default(type);
            }

            /// <summary>
            /// Value types get their zero value; reference types and void get null.
            /// </summary>
            private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    internal static class RecorderExtensions
    {
        /// <summary>
        /// The recorded calls of a helper made by Recorder.Create.
        /// </summary>
        public static IEnumerable<object[]> Calls(this object fake, string name) => ((ShellRuleTests.Recorder)fake).Calls(name);
    }
}
