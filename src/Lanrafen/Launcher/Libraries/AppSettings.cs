using System.Collections.Generic;
using System.Linq;
using Lanrafen.Commons.Singleton;
using Microsoft.Extensions.Configuration;
using NLog.Config;
using NLog.Targets;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// Settings of each environment. Only "Local" knows its servers: the stand-ins on this
    /// machine. Other environments take their server addresses from environment variables
    /// (ConnectionStrings__Protocol and so on), which override any value here.
    /// </summary>
    public static class AppSettings
    {
        public const string ConnectionStringsProtocol = "ConnectionStrings:Protocol";
        public const string ConnectionStringsS3 = "ConnectionStrings:S3";
        public const string ConnectionStringsSignal = "ConnectionStrings:Signal";
        public const string BasicLogin = "BasicLogin";
        public const string StandAlone = "StandAlone";

        private static readonly Dictionary<string, Dictionary<string, string>> _environments = new Dictionary<string, Dictionary<string, string>>
        {
            ["Local"] = new Dictionary<string, string>
            {
                [ConnectionStringsProtocol] = "http://127.0.0.1:5080",
                [ConnectionStringsS3] = "http://127.0.0.1:5080/static/",
                [ConnectionStringsSignal] = "http://127.0.0.1:5080",
            },
        };

        /// <summary>
        /// In-memory settings of the environment.
        /// </summary>
        public static Dictionary<string, string> Get(string env)
        {
            var values = new Dictionary<string, string> { [BasicLogin] = "", [StandAlone] = "false" };
            if (env != null && _environments.TryGetValue(env, out var known))
            {
                foreach (var item in known)
                {
                    values[item.Key] = item.Value;
                }
            }
            return values;
        }

        /// <summary>
        /// The launcher's configuration as it stands (settings plus environment variables); every
        /// key of this class is present.
        /// </summary>
        public static Dictionary<string, string> Values
        {
            get
            {
                var values = new[] { ConnectionStringsProtocol, ConnectionStringsS3, ConnectionStringsSignal, BasicLogin, StandAlone }
                    .ToDictionary(k => k, k => "");
                foreach (var item in Singleton<SettingData>.Instance.configuration?.AsEnumerable() ?? Enumerable.Empty<KeyValuePair<string, string>>())
                {
                    if (item.Value != null)
                    {
                        values[item.Key] = item.Value;
                    }
                }
                return values;
            }
        }

        public static string GetKeyValue(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : "";
        }

        /// <summary>
        /// Logs to the console.
        /// </summary>
        public static LoggingConfiguration NLogBaseSettings()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(new ConsoleTarget("console"));
            return config;
        }
    }

    public static class AppSettingsExtension
    {
        /// <summary>
        /// Stand-alone mode runs without the bridge service.
        /// </summary>
        public static bool IsStandAloneMode(IConfiguration c)
        {
            return bool.TryParse(c[AppSettings.StandAlone], out var standAlone) && standAlone;
        }
    }
}
